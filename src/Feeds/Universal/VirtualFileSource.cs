using System.IO;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Universal;

/// <summary>
/// Represents a source of a virtual file.
/// </summary>
public sealed class VirtualFileSource : VirtualPackageContentSource
{
    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualFileSource"/> class.
    /// </summary>
    /// <param name="url">Absolute URL of the source.</param>
    /// <exception cref="ArgumentNullException"> The <paramref name="url"/> argument is null.</exception>
    /// <exception cref="InvalidDataException"> The <paramref name="url"/> argument is not prefixed by http:// or https://.</exception>
    public VirtualFileSource(string url)
    {
        // An empty string is reported as ArgumentNullException too.
        if (string.IsNullOrEmpty(url))
            throw new ArgumentNullException(nameof(url));
        // Only the scheme prefix is checked; the rest of the URL is not parsed. Hash is always
        // null for sources built from a string.
        if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("\"source\" on virtual file object must start with \"http://\" or \"https://\".");

        this.Url = url;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualFileSource"/> class.
    /// </summary>
    /// <param name="obj">JSON object containing the source.</param>
    /// <exception cref="ArgumentNullException"> The <paramref name="obj"/> argument is null.</exception>
    /// <exception cref="InvalidDataException"> The url property is missing or not prefixed by http:// or https://.</exception>
    public VirtualFileSource(JObject obj)
    {
        if (obj is null)
            throw new ArgumentNullException(nameof(obj));

        // Hash is optional and stays null when absent.
        this.Url = (string)obj.Property("url");
        this.Hash = (string)obj.Property("hash");

        // A whitespace-only URL is rejected before the prefix check.
        if (string.IsNullOrWhiteSpace(this.Url))
            throw new InvalidDataException("\"url\" property must be defined on virtual file source object.");
        if (!this.Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !this.Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("\"source\" property on virtual source object must start with \"http://\" or \"https://\".");
    }

    /// <summary>
    /// Gets the hash of the file, if known and applicable.
    /// </summary>
    public override string Hash { get; }
    /// <summary>
    /// Gets the file URL.
    /// </summary>
    public override string Url { get; }
}
