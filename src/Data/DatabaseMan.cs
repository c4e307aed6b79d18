/*
 * Tracks whether the database can be reached and keeps the last error in two static properties
 * that the other methods read and update. The two check entry points share one private routine
 * that probes the database and, in retry mode, tries again once a second. The wait method runs
 * that check when a reinitialize message arrives and polls the flag until the database is
 * available or the wait is cancelled. A schema update failure can also mark the database
 * unavailable.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.AlreFen.Messaging;
using Privobex.Serialization;
using Privobex.ServiceMessaging;

#nullable enable

namespace Privobex.AlreFen.Data;

public static class DatabaseMan
{
    /// <summary>
    /// Process-wide state. A successful probe sets it false with no error; a failed probe or a
    /// schema error sets it true.
    /// </summary>
    public static bool DatabaseUnavailable { get; private set; }
    public static Exception? DatabaseError { get; private set; }

    [SlimSerializable]
    private sealed class ReinitializeServiceMessage() : ServiceMessage;

    public static void CheckConnection() => DatabaseMan.CheckConnection(asyncWithRetryMode: false, CancellationToken.None);

    public static Task CheckConnectionWithRetryAsync(CancellationToken cancellationToken) => DatabaseMan.CheckConnection(asyncWithRetryMode: true, cancellationToken);

    private static async Task CheckConnection(bool asyncWithRetryMode, CancellationToken cancellationToken)
    {
        // With neither connection string set, a platform-specific error is recorded. The probe
        // loop still runs, and its result then replaces these values.
        if (string.IsNullOrWhiteSpace(SharedConfig.ConnectionString) && string.IsNullOrWhiteSpace(SharedConfig.PostgresConnectionString))
        {
            DatabaseMan.DatabaseUnavailable = true;
            if (OperatingSystem.IsLinux())
                DatabaseMan.DatabaseError = new ApplicationException("ConnectionString missing; make sure to configure a ALREFEN_SQL_CONNECTION_STRING or ALREFEN_POSTGRES_CONNECTION_STRING environment variable.");
            else
                DatabaseMan.DatabaseError = new ApplicationException("ConnectionString missing; make sure to set the value in " + SharedConfig.ConfigurationFilePath);
        }

        // The counter runs from 0 to 5, so retry mode makes at most six attempts. Sync mode stops
        // after the first attempt.
        for (int i = 0; i <= 5; ++i)
        {
            try
            {
                // Reading a configuration value is the connectivity probe; its result is ignored.
                DB.Configuration_GetValue("1000");
                DatabaseMan.DatabaseUnavailable = false;
                DatabaseMan.DatabaseError = null;
                break;
            }
            catch (Exception ex)
            {
                DatabaseMan.DatabaseUnavailable = true;
                DatabaseMan.DatabaseError = ex;
                // Only a DbException counts as worth retrying. Any other exception ends the check
                // with that error recorded.
                if (!(ex is DbException))
                    return;
                Logger.Log(MessageLevel.Warning, "Cannot connect to database; will retry in 1 second... Full error: " + ex.Message, "Service", ex.ToString(), ex);
            }
            // If cancellation happens during the delay, Task.Delay throws, and the exception
            // leaves the method.
            if (asyncWithRetryMode && !cancellationToken.IsCancellationRequested)
                await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
            else
                break;
        }
    }

    public static async Task WaitForServiceReinitializationAsync(CancellationToken cancellationToken)
    {
        // On Linux the process-wide internal messenger is shared, so only the pipe server is disposed.
        var shared = OperatingSystem.IsLinux();
        // On non-Linux platforms, a dedicated pipe server is created with a key built from a
        // string padded to 32 characters.
        ServiceMessenger reinitializeServiceMessenger = shared ? MessengerConfig.GetInternalServer() : ServiceMessenger.CreateServer("pipe://alrefen-dbless-ctrl", () => new EncryptionKey(Privobex.PrivobexLib.UTF8Encoding.GetBytes("PIPE_KEY_PLACEHOLDER".PadRight(32, '~'))));
        // A null using variable is allowed, so only the server created here is disposed when the
        // method exits.
        using var ownMessenger = shared ? null : reinitializeServiceMessenger;
        reinitializeServiceMessenger.AddHandler<DatabaseMan.ReinitializeServiceMessage>(m =>
        {
            DatabaseMan.CheckConnection();
            // Disposing the pipe server from inside the handler stops further messages once one recheck has run.
            if (!shared)
                reinitializeServiceMessenger.Dispose();
        });
        reinitializeServiceMessenger.Start();
        // Polls once a second; the loop ends after a successful recheck clears the flag.
        while (DatabaseMan.DatabaseUnavailable && !cancellationToken.IsCancellationRequested)
            await Task.Delay(1000, cancellationToken);
    }

    /// <summary>
    /// The flag stays set until a later check succeeds.
    /// </summary>
    public static void ChangeScriptError()
    {
        DatabaseMan.DatabaseUnavailable = true;
        DatabaseMan.DatabaseError = new Exception("An error occurred updating the database schema.");
    }
}
