/*
 * Holds a setup process's output and connection string; exit code zero counts as success.
 */
namespace Privobex.AlreFen.Data.Embedded;

public sealed record InitializeDbResults(ProcessOutput ProcessOutput, string? ConnectionString)
{
    public bool Succeeded => this.ProcessOutput.ExitCode == 0;
}
