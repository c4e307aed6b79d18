using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

/// <summary>
/// Describes a package source of a Vagrant external content file.
/// </summary>
/// <param name="Group">Group to which the package belongs.</param>
/// <param name="Name">Name of the package.</param>
/// <param name="Version">Version of the package.</param>
/// <param name="Hash">SHA-1 hash in hex of the file contents.</param>
/// <param name="PackagePath">File path in hte specified package.</param>
public sealed record VPackContentPackageSourceData(string? Group, [property: JsonRequired] string Name, [property: JsonRequired] string Version, string? Hash, string? PackagePath) : VPackContentSourceData(Hash)
{
    internal static VPackContentPackageSourceData Parse(string value)
    {
        var nameStart = value.AsSpan();
        // The last colon splits off the version, so "grp/pkg:1.2.0" gives version "1.2.0"; no
        // colon is a format error.
        var versionSeparatorIndex = nameStart.LastIndexOf(':');
        if (versionSeparatorIndex == -1)
            throw new JsonException($"Source has an invalid format (expected \"group/name:version\"): {nameStart}");

        // The last slash ends the group; with no slash the name starts at index 0 and the group is
        // null. A slash after the last colon would make the name range invalid and throw.
        var groupSeparatorIndex = nameStart.LastIndexOf('/');

        var version = nameStart[(versionSeparatorIndex + 1)..];
        var group = groupSeparatorIndex == -1 ? null : nameStart[..groupSeparatorIndex];
        var name = nameStart[(groupSeparatorIndex + 1)..versionSeparatorIndex];

        // Hash and PackagePath are never set from this short string form.
        return new VPackContentPackageSourceData(group.ToString(), name.ToString(), version.ToString(), null, null);
    }
}
