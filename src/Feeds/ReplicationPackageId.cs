using System;
using System.Text;

#nullable enable

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// General identifier used when functions perform differing logic for specific package types.
/// </summary>
/// <param name="group">Group of the package.</param>
/// <param name="name">Name of the package.</param>
/// <param name="version">Version of the package.</param>
/// <param name="fileType">Extension for file package types that support them.</param>
public sealed class ReplicationPackageId(string? group, string name, string version, string? fileType = null)
{
    public string? Group { get; } = group;
    /// <summary>
    /// An empty name throws ArgumentNullException just as null does. The same applies to Version.
    /// </summary>
    public string Name { get; } = string.IsNullOrEmpty(name) ? throw new ArgumentNullException(nameof(name)) : name;
    public string Version { get; } = string.IsNullOrEmpty(version) ? throw new ArgumentNullException(nameof(version)) : version;
    public string? FileType { get; } = fileType;

    /// <summary>
    /// Group "g", name "n", version "1.0" and file type ".zip" give "g/n-1.0.zip". FileType is
    /// appended with no separator.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();

        if (!string.IsNullOrWhiteSpace(this.Group))
        {
            builder.Append(this.Group);
            builder.Append('/');
        }

        builder.Append(this.Name);
        builder.Append('-');
        builder.Append(this.Version);

        if (!string.IsNullOrWhiteSpace(this.FileType))
            builder.Append(this.FileType);

        return builder.ToString();
    }
}
