using System.IO;
using System.Text;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Docker;

/// <summary>
/// Contains information about a Docker blob of the OCI manifest type.
/// </summary>
public sealed class DockerBlobInfo
{
    /// <summary>
    /// Gets or sets the operating system name.
    /// </summary>
    [Persistent]
    public string? PrettyName { get; set; }
    /// <summary>
    /// Gets or sets the short operating system name.
    /// </summary>
    [Persistent]
    public string? Name { get; set; }
    /// <summary>
    /// Gets or sets the operating system version.
    /// </summary>
    [Persistent]
    public string? Version { get; set; }
    /// <summary>
    /// Gets or sets the operating system version code name.
    /// </summary>
    [Persistent]
    public string? VersionCodename { get; set; }
    /// <summary>
    /// Gets or sets the operating system ID.
    /// </summary>
    [Persistent]
    public string? Id { get; set; }
    /// <summary>
    /// Gets or sets the operating system ID-like value.
    /// </summary>
    [Persistent]
    public string? IdLike { get; set; }

    /// <summary>
    /// Reads operating system information from the file stream.
    /// </summary>
    /// <param name="source">Stream containing the /etc/os-release file contents.</param>
    /// <returns>OS information.</returns>
    public static DockerBlobInfo FromOSReleaseFile(Stream source)
    {
        // Keys that are not in the file leave their properties null.
        var data = ReadOSReleaseFile(source);
        return new DockerBlobInfo
        {
            PrettyName = data.GetValueOrDefault("PRETTY_NAME"),
            Name = data.GetValueOrDefault("NAME"),
            Version = data.GetValueOrDefault("VERSION"),
            VersionCodename = data.GetValueOrDefault("VERSION_CODENAME"),
            Id = data.GetValueOrDefault("ID"),
            IdLike = data.GetValueOrDefault("ID_LIKE")
        };
    }

    /// <summary>
    /// Parses KEY=value lines into a dictionary. Blank lines, comment lines and lines without '='
    /// are skipped, and a repeated key keeps its last value.
    /// </summary>
    private static Dictionary<string, string> ReadOSReleaseFile(Stream source)
    {
        var data = new Dictionary<string, string>();

        // leaveOpen keeps the caller's stream usable after the reader is disposed. The bufferSize
        // of -1 selects the default, and byte order marks are detected.
        using var reader = new StreamReader(source, PrivobexLib.UTF8Encoding, true, -1, leaveOpen: true);
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            // Lines beginning with "#" shall be ignored as comments.
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith('#'))
                continue;

            // Splitting at the first '=' only, so an '=' inside the value is kept.
            var pair = line.Split('=', 2);
            if (pair.Length == 2)
            {
                // Variable assignment values must be enclosed in double or single quotes if they include spaces, semicolons or other special characters outside of A–Z,
                // a–z, 0–9. Shell special characters ("$", quotes, backslash, backtick) must be escaped with backslashes, even when quoted.
                var value = pair[1].StartsWith('"') && pair[1].EndsWith('"')
                    ? pair[1][1..^1]
                    : pair[1];
                data[pair[0]] = value;
            }
        }

        return data;
    }
}
