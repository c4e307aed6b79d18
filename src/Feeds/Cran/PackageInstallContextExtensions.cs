/*
 * Reads and writes a path and extension in a package install context's Data dictionary, under the
 * keys "Path" and "Extension".
 */
using Privobex.Configuration;
using Privobex.UPack;

namespace Privobex.AlreFen.Feeds.Cran;

public static class PackageInstallContextExtensions
{
    /// <summary>
    /// Returns null when the key is absent or its value is not a string.
    /// </summary>
    public static string? GetPath(this PackageInstallContext context) =>
        context.Data.TryGetValue("Path", out var value) ? value as string : null;
    public static string? GetExtension(this PackageInstallContext context) =>
        context.Data.TryGetValue("Extension", out var value) ? value as string : null;
    /// <summary>
    /// Overwrites any existing values and returns the same context for chaining.
    /// </summary>
    public static PackageInstallContext WithPathAndExtension(this PackageInstallContext context, string path, string extension)
    {
        context.Data["Path"] = path;
        context.Data["Extension"] = extension;
        return context;
    }
}
