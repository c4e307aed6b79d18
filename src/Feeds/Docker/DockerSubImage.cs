/*
 * Turns one entry of a JSON image list into an immutable sub-image record. It reads media type,
 * digest and size from the entry itself, and architecture, operating system and the optional
 * variant, version and feature lists from the entry's nested platform object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds.Docker;

[Serializable]
public sealed class DockerSubImage
{
    public string MediaType { get; private set; }
    public DockerDigest Digest { get; private set; }
    public long? Size { get; private set; }
    public string Architecture { get; private set; }
    public string Variant { get; private set; }
    /// <summary>
    /// This is never null after Parse, because an absent features array becomes an empty read-only
    /// collection; OSFeatures is filled the same way.
    /// </summary>
    public ReadOnlyCollection<string> Features { get; private set; }
    public string OperatingSystem { get; private set; }
    public string OSVersion { get; private set; }
    public ReadOnlyCollection<string> OSFeatures { get; private set; }

    internal static DockerSubImage Parse(JObject obj)
    {
        // The platform, mediaType, digest, architecture and os properties are read without null
        // checks, so an entry lacking any of them throws instead of yielding a partial record.
        var platformInfo = (JObject)obj.Property("platform").Value;
        return new DockerSubImage
        {
            MediaType = (string)obj.Property("mediaType").Value,
            Digest = DockerDigest.Parse((string)obj.Property("digest").Value),
            Size = (long?)obj.Property("size")?.Value,
            Architecture = (string)platformInfo.Property("architecture").Value,
            Variant = (string)platformInfo.Property("variant")?.Value,
            Features = Array.AsReadOnly(platformInfo.Property("features")?.Value?.Values<string>()?.ToArray() ?? new string[0]),
            OperatingSystem = (string)platformInfo.Property("os").Value,
            OSVersion = (string)platformInfo.Property("os.version")?.Value,
            OSFeatures = Array.AsReadOnly(platformInfo.Property("os.features")?.Value?.Values<string>()?.ToArray() ?? new string[0])
        };
    }
}
