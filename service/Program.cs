/*
 * Starts the core from the command line. "inedosql" hands the remaining arguments to the schema
 * updater and returns its exit code. "run" builds one stop token, loads configuration and, when
 * the embedded database is enabled, creates or starts it and runs its change scripts. It then
 * waits until the database answers, sets up proxy and extensions, and starts the internal
 * messenger. Last, it runs the execution dispatcher, the scheduled-task scheduler and the
 * container scan runner together until the token is cancelled.
 */
using System.Runtime.InteropServices;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Data.Embedded;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Extensions.PackageContainerScanners;
using Privobex.AlreFen.Messaging;
using Privobex.AlreFen.ScheduledTasks;
using Privobex.DbUpdater;

// The program that starts the core: `AlreFen run [--mode=...]` runs the service part;
// `AlreFen inedosql update <scripts.zip> --platform=pgsql --connection-string=<cs>` installs the schema
// (EmbeddedDatabaseMan.ExecuteChangeScriptsAsync runs the program with these arguments).
if (args.Length > 0 && args[0] == "inedosql")
    return await ChangeScriptUpdater.RunCommandLineAsync(args[1..]);

// Any other first argument, and no arguments at all, prints usage and exits with 2.
if (args.Length == 0 || args[0] != "run")
{
    Console.Error.WriteLine("Usage: AlreFen run [--mode=...] | AlreFen inedosql update <SqlScriptsPostgres.zip> --platform=pgsql --connection-string=<cs>");
    return 2;
}

// Cancelling this one source ends all three loops at the bottom; it fires on the restart token, on
// Ctrl+C or on SIGTERM.
using var stop = CancellationTokenSource.CreateLinkedTokenSource(RestartMan.RestartToken);
// Setting Cancel keeps the process from being killed at once, so the shutdown path below runs; the
// SIGTERM handler does the same.
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Cancel(); });

try
{
    SharedConfig.Initialize();
    AlreFenSdkConfig.Initialize(() => new HttpClient());

    // A connection string naming the embedded database (127.0.0.1, port 5728) with no cluster yet: create it first.
    if (SharedConfig.EmbeddedDatabaseEnabled && !EmbeddedDatabaseMan.IsConfigured)
    {
        Console.WriteLine("Initializing the embedded database in " + EmbeddedDatabaseMan.DataDirectory + "...");
        // If initialization fails, only its process output is printed and startup goes on to the
        // checks below.
        var init = await EmbeddedDatabaseMan.InitializeDatabaseAsync();
        if (init.Succeeded)
        {
            // The new connection string is stored before the server is started and the AlreFen
            // database is created in it.
            SharedConfig.AddPostgreSqlConnection(init.ConnectionString!);
            await EmbeddedDatabaseMan.StartDatabaseAsync();
            await EmbeddedDatabaseMan.CreateAlreFenDatabaseAsync(init.ConnectionString!);
        }
        else
            Print(init.ProcessOutput);
    }

    if (SharedConfig.EmbeddedDatabaseEnabled && EmbeddedDatabaseMan.IsConfigured)
    {
        // Any status other than OK leads to a start attempt.
        if (await EmbeddedDatabaseMan.GetDatabaseStatusAsync() != EmbeddedDatabaseStatus.OK)
        {
            Console.WriteLine("Starting the embedded database...");
            await EmbeddedDatabaseMan.StartDatabaseAsync();
        }
        // Change scripts run on every start with the embedded database; a nonzero exit code goes
        // to DatabaseMan.ChangeScriptError.
        var update = await EmbeddedDatabaseMan.ExecuteChangeScriptsAsync(SharedConfig.PostgresConnectionString);
        Print(update);
        if (update.ExitCode != 0)
            DatabaseMan.ChangeScriptError();
    }

    Console.WriteLine("Checking the database connection...");
    // Rechecked every 5 seconds while unavailable; cancelling during the delay throws
    // OperationCanceledException, which the catch below turns into a normal exit.
    await DatabaseMan.CheckConnectionWithRetryAsync(stop.Token);
    while (DatabaseMan.DatabaseUnavailable && !stop.IsCancellationRequested)
    {
        Console.Error.WriteLine("Database error: " + DatabaseMan.DatabaseError?.Message);
        await Task.Delay(5000, stop.Token);
        await DatabaseMan.CheckConnectionWithRetryAsync(stop.Token);
    }

    AlreFenConfig.Proxy.EnsureConfigured();
    // Without a configured common cache path, a folder under the temp path is used.
    ExtensionsManager.SetEnvironmentConfiguration(AlreFenConfig.Extensions.ExtensionsPath, AlreFenConfig.Extensions.CommonCachePath ?? Path.Combine(Path.GetTempPath(), "AlreFenExtensions"), AlreFenConfig.Extensions.BuiltInExtensionsPath);
    await ExtensionsManager.WaitForInitializationAsync();

    var messenger = MessengerConfig.GetInternalServer();
    // Handlers are registered before the messenger starts.
    ExecutionDispatcher.RegisterHandlers(messenger);
    messenger.Start();

    // Executions still marked running are failed before the dispatcher starts, since this process
    // has started none yet.
    DB.Executions_FailRunningExecutions();
    Console.WriteLine("AlreFen service is ready and waiting for executions (Ctrl+C to stop).");
    // Only a cancellation caused by stop is swallowed; any other exception from these loops leaves
    // the program unhandled.
    await Task.WhenAll(ExecutionDispatcher.RunAsync(stop.Token), ScheduledTaskScheduler.RunAsync(stop.Token), PackageContainerScanRunner.RunAsync(stop.Token));
}
catch (OperationCanceledException) when (stop.IsCancellationRequested)
{
}
Console.WriteLine("AlreFen service stopped.");
return 0;

static void Print(ProcessOutput output)
{
    // Each line goes to standard error or standard output by its Error flag.
    foreach (var line in output.Lines)
        (line.Error ? Console.Error : Console.Out).WriteLine(line.Text);
}
