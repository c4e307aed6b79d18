/*
 * Derives hosting facts from the command-line arguments and ends the process when a restart is
 * requested, first cancelling RestartToken if a supervisor process id was passed.
 */
namespace Privobex.AlreFen;

public static class RestartMan
{
    private static readonly CancellationTokenSource cancellationRequest = new();

    public static bool SingleProcessMode
    {
        get
        {
            var args = Environment.GetCommandLineArgs();
            // True only with "run" plus either --mode=both or no --mode argument at all.
            return args.Contains("run") && (args.Contains("--mode=both") || !args.Any(a => a.StartsWith("--mode=")));
        }
    }
    public static bool IsSupervisorAvailable { get; } = Environment.GetCommandLineArgs().Any(a => a.StartsWith("--supervisorPid=", StringComparison.OrdinalIgnoreCase));
    public static bool IISHosted { get; } = Environment.GetCommandLineArgs().Contains("iis-hosted", StringComparer.OrdinalIgnoreCase);
    public static CancellationToken RestartToken => cancellationRequest.Token;

    public static void RestartProcess()
    {
        if (IsSupervisorAvailable)
        {
            // Listeners on RestartToken are signalled first, and the exit follows five seconds
            // later; without a supervisor the process exits at once.
            cancellationRequest.Cancel();
            Task.Delay(5000).ContinueWith(t => Environment.Exit(0));
        }
        else
        {
            Environment.Exit(0);
        }
    }
}
