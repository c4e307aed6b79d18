using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Privobex.AlreFen.Feeds.RubyGems;

/// <summary>
/// Represents a line in the info reference file.
/// </summary>
public sealed class RubyGemInfo : IEquatable<RubyGemInfo>, IComparable<RubyGemInfo>
{
    private readonly int platformStart;
    private readonly int platformLength;

    private RubyGemInfo(RubyGemVersion version, string text, int platformStart, int platformLength)
    {
        this.Version = version;
        this.Text = text;
        this.platformStart = platformStart;
        this.platformLength = platformLength;
    }

    /// <summary>
    /// Gets the version of the info line.
    /// </summary>
    public RubyGemVersion Version { get; }
    /// <summary>
    /// Gets the platform of the info line or "ruby" if none.
    /// </summary>
    public ReadOnlySpan<char> Platform => platformLength > 0 ? this.Text.AsSpan(this.platformStart, this.platformLength) : "ruby";
    /// <summary>
    /// Gets the whole gem information line.
    /// </summary>
    public string Text { get; }

    /// <summary>
    /// Parses a string as a info line.
    /// </summary>
    /// <param name="s">The text to parse.</param>
    /// <param name="info">The matched <see cref="RubyGemInfo"/> line or null if not a match.</param>
    /// <returns><c>true</c> if <paramref name="s"/> could be parsed; otherwise <c>false</c>.</returns>
    public static bool TryParse(string? s, [MaybeNullWhen(false)] out RubyGemInfo info)
    {
        if (string.IsNullOrEmpty(s))
        {
            info = null;
            return false;
        }

        // The version token is everything before the first space. A line without a space, or one
        // starting with a space, is not a match.
        var index = s.IndexOf(' ');
        if (index > 0)
        {
            var version = s.AsSpan(0, index);

            // The first '-' splits off the platform: "1.2.0-java" gives version 1.2.0 and platform
            // java. A trailing '-' leaves an empty platform, which is reported as "ruby".
            index = version.IndexOf('-');
            if (index >= 0)
            {
                var platformIndex = index + 1;
                var platformLength = version.Length - platformIndex;
                info = new RubyGemInfo(RubyGemVersion.Parse(version[..index]), s, platformIndex, platformLength);
            }
            else
            {
                info = new RubyGemInfo(RubyGemVersion.Parse(version), s, 0, 0);
            }

            return true;
        }

        info = null;
        return false;
    }
    /// <summary>
    /// Parses a string as a info line.
    /// </summary>
    /// <param name="s">The text to parse.</param>
    /// <returns>Line info or null if not a match.</returns>
    public static RubyGemInfo? ParseCompact(string? s)
    {
        return TryParse(s, out var info) ? info : null;
    }
    /// <summary>
    /// Creates a info line from a gem.
    /// </summary>
    /// <param name="gem">The gem to use.</param>
    /// <returns>The created info line.</returns>
    public static RubyGemInfo? Compact(IRubyGemPackage gem)
    {
        var sb = new StringBuilder();

        // The line looks like "1.0.0-java rake:>= 0|checksum:abc". The platform is omitted for
        // "ruby", and the requirement is omitted when it is ">= 0".
        sb.Append($"{gem.Version}");
        if (!string.IsNullOrEmpty(gem.Platform) && gem.Platform != "ruby")
            sb.Append($"-{gem.Platform}");

        sb.Append(' ');

        var first = true;

        foreach (var dependency in gem.RuntimeDependencies ?? Array.Empty<RubyGemPackageDependency>())
        {
            if (!first)
                sb.Append(',');
            else
                first = false;

            sb.Append($"{dependency.DisplayName}:{dependency.DisplayVersion:&}");
        }

        sb.Append($"|checksum:{gem.Hash.ToString()}");

        if (gem.RubyVersion != ">= 0")
            sb.Append($",ruby:{gem.RubyVersion}");
        if (gem.RubyGemsVersion != ">= 0")
            sb.Append($",rubygems:{gem.RubyGemsVersion}");

        // The built text is parsed back so that Version and Platform come from the same text that
        // is stored.
        return RubyGemInfo.ParseCompact(sb.ToString());
    }

    public int CompareTo(RubyGemInfo? other)
    {
        // Lines sort by version, then by platform ignoring case. This matches Equals and
        // GetHashCode.
        var c = this.Version.CompareTo(other?.Version);
        if (c == 0 && other != null)
            c = this.Platform.CompareTo(other.Platform, StringComparison.OrdinalIgnoreCase);

        return c;
    }
    public bool Equals(RubyGemInfo? other)
    {
        return other != null && this.Version.Equals(other.Version) && this.Platform.Equals(other.Platform, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Determines whether the specified System.Object is equal to the current System.Object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// <c>true</c> if the specified object is equal to the current
    /// object; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj) => this.Equals(obj as RubyGemInfo);
    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object" />.
    /// </returns>
    public override int GetHashCode() => HashCode.Combine(this.Version, string.GetHashCode(this.Platform, StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString() => this.Text;
}
