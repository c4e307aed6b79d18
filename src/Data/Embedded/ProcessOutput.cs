/*
 * Process output is kept as text lines, each flagged as error or not, together with the exit code.
 */
using System.Collections.Immutable;

namespace Privobex.AlreFen.Data.Embedded;

public readonly record struct ProcessOutputLine(string Text, bool Error = false);

public sealed record ProcessOutput(ImmutableArray<ProcessOutputLine> Lines, int ExitCode);
