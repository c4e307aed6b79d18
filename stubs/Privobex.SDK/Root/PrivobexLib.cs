// Stand-in for the maker's SDK: Privobex.PrivobexLib (written from its callers in src/).
using System.Reflection;
using System.Runtime.InteropServices;

namespace Privobex;

public static class PrivobexLib
{
    public static readonly System.Text.Encoding UTF8Encoding = new System.Text.UTF8Encoding(false);

    public static Task NullTask => Task.CompletedTask;

    public static T[] EmptyArray<T>() => Array.Empty<T>();

    public static string ApplicationName => Assembly.GetEntryAssembly()?.GetName().Name ?? "AlreFen";

    public static Version? ApplicationVersion => Assembly.GetEntryAssembly()?.GetName().Version;

    public static async Task<string> GetFriendlyOSNameAsync()
    {
        if (OperatingSystem.IsLinux() && File.Exists("/etc/os-release"))
        {
            foreach (var line in await File.ReadAllLinesAsync("/etc/os-release").ConfigureAwait(false))
            {
                if (line.StartsWith("PRETTY_NAME=", StringComparison.Ordinal))
                    return line["PRETTY_NAME=".Length..].Trim('"');
            }
        }
        return RuntimeInformation.OSDescription;
    }
}
