using System.IO;
using Privobex.Serialization;
using Privobex.UPack;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Universal;

/// <summary>
/// Represents a source of a universal package to include in a virtual package.
/// </summary>
public sealed class VirtualPackageSource : VirtualPackageContentSource
{
    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualPackageSource"/> class.
    /// </summary>
    /// <param name="obj">JSON object.</param>
    /// <exception cref="ArgumentNullException"> The <paramref name="obj"/> argument is null.</exception>
    public VirtualPackageSource(JObject obj)
    {
        if (obj is null)
            throw new ArgumentNullException(nameof(obj));

        // An empty group and an empty package path are normalized to null.
        this.Group = AH.NullIf((string)obj.Property("group"), string.Empty);
        this.Name = (string)obj.Property("name");
        this.Version = (string)obj.Property("version");
        this.Hash = (string)obj.Property("hash");
        this.PackagePath = AH.NullIf((string)obj.Property("packagePath"), string.Empty);

        this.Validate();
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualPackageSource"/> class.
    /// </summary>
    /// <param name="id">String describing a package, like "group/name:1.0.0", or an absolute http:// or https:// URL.</param>
    /// <exception cref="ArgumentNullException"> The <paramref name="id"/> argument is null.</exception>
    public VirtualPackageSource(string id)
    {
        // An empty string is reported as ArgumentNullException too.
        if (string.IsNullOrEmpty(id))
            throw new ArgumentNullException(nameof(id));

        if (id.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || id.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            this.Url = id;
        }

        // The string is split at the first colon only, so "g/n:1.0.0:x" gives the version
        // "1.0.0:x". Without a colon, Version stays null and Validate rejects the named package.
        var parts = id.Split(new[] { ':' }, 2);

        if (parts.Length == 2)
            this.Version = parts[1];

        var upackParts = UniversalPackageId.Parse(parts[0]);

        // An empty group stays null, matching the JSON constructor.
        if (!string.IsNullOrEmpty(upackParts.Group))
            this.Group = upackParts.Group;

        this.Name = upackParts.Name;

        this.Validate();
    }

    /// <summary>
    /// Gets the package group, if any.
    /// </summary>
    public string Group { get; }
    /// <summary>
    /// Gets the package name.
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Gets the package version.
    /// </summary>
    public string Version { get; }
    /// <summary>
    /// Gets the package hash.
    /// </summary>
    public override string Hash { get; }
    /// <summary>
    /// Gets the source package directory.
    /// </summary>
    public string PackagePath { get; }
    /// <summary>
    /// Gets the absolute URL of the package.
    /// </summary>
    public override string Url { get; }

    /// <summary>
    /// Either a name or a URL is required, and a name also requires a version. A URL alone needs no
    /// version. The version is only checked as non-blank here; it is parsed when the content is
    /// fetched.
    /// </summary>
    private void Validate()
    {
        if (string.IsNullOrWhiteSpace(this.Name) && string.IsNullOrWhiteSpace(this.Url))
            throw new InvalidDataException("\"name\" or \"url\" property must be defined on virtual package source object.");
        if (!string.IsNullOrWhiteSpace(this.Name) && string.IsNullOrWhiteSpace(this.Version))
            throw new InvalidDataException("Missing required \"version\" property on virtual package source object.");
    }
}
