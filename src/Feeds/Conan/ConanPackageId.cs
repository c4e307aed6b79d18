using System.Diagnostics.CodeAnalysis;

namespace Privobex.AlreFen.Feeds.Conan;

/// <summary>
/// A Conan recipe reference: name/version[@user/channel]. A missing user or channel is null ("_" in paths and references).
/// In a package URL the name and version are the name and version, and user/channel are the group ("user/channel"), absent when both are missing.
/// </summary>
/// <remarks>
/// Formats: default (and "G") gives "name/version" or "name/version@user/channel"; "U" gives the path form of the v2 REST API,
/// "name/version/user/channel" with "_" for a missing user or channel.
/// </remarks>
public sealed class ConanPackageId : IEquatable<ConanPackageId>, IFormattable
{
    public ConanPackageId(string name, string version, string? user = null, string? channel = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        ArgumentException.ThrowIfNullOrEmpty(version);
        this.Name = name;
        this.Version = version;
        this.User = NullIfPlaceholder(user);
        this.Channel = NullIfPlaceholder(channel);
    }
    public ConanPackageId(PackageVersionId purl)
        : this(purl.Name.Name, purl.Version, SplitGroup(purl.Name.Group).User, SplitGroup(purl.Name.Group).Channel)
    {
    }

    public string Name { get; }
    public string Version { get; }
    public string? User { get; }
    public string? Channel { get; }

    /// <summary>
    /// Parses "name/version", "name/version@user/channel" or "name/version@user"; a trailing "#revision" is ignored.
    /// </summary>
    public static ConanPackageId Parse(string s)
    {
        if (!TryParse(s, out var id))
            throw new FormatException($"Invalid Conan reference: {s}");
        return id;
    }
    public static bool TryParse(string? s, [NotNullWhen(true)] out ConanPackageId? id)
    {
        id = null;
        if (string.IsNullOrWhiteSpace(s))
            return false;

        s = s.Trim().Trim('"');
        int hash = s.IndexOf('#');
        if (hash >= 0)
            s = s[..hash];

        string? user = null, channel = null;
        int at = s.IndexOf('@');
        if (at >= 0)
        {
            var uc = s[(at + 1)..].Split('/');
            if (uc.Length > 2)
                return false;
            user = uc[0];
            channel = uc.Length > 1 ? uc[1] : null;
            s = s[..at];
        }

        var nv = s.Split('/');
        if (nv.Length != 2 || nv[0].Length == 0 || nv[1].Length == 0)
            return false;

        id = new ConanPackageId(nv[0], nv[1], user, channel);
        return true;
    }

    public PackageNameId ToPackageNameId()
    {
        string? group = this.User == null && this.Channel == null ? null : $"{this.User ?? "_"}/{this.Channel ?? "_"}";
        return new PackageNameId(FeedType.Conan, this.Name, group);
    }

    public bool Equals(ConanPackageId? other)
    {
        return other is not null
            && this.Name == other.Name
            && this.Version == other.Version
            && this.User == other.User
            && this.Channel == other.Channel;
    }
    public override bool Equals(object? obj) => this.Equals(obj as ConanPackageId);
    public override int GetHashCode() => HashCode.Combine(this.Name, this.Version, this.User, this.Channel);

    public override string ToString() => this.ToString(null, null);
    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        if (format == "U")
            return $"{this.Name}/{this.Version}/{this.User ?? "_"}/{this.Channel ?? "_"}";

        if (this.User == null && this.Channel == null)
            return $"{this.Name}/{this.Version}";

        return $"{this.Name}/{this.Version}@{this.User ?? "_"}/{this.Channel ?? "_"}";
    }

    private static string? NullIfPlaceholder(string? s) => string.IsNullOrEmpty(s) || s == "_" ? null : s;
    private static (string? User, string? Channel) SplitGroup(string? group)
    {
        if (string.IsNullOrEmpty(group))
            return (null, null);

        int slash = group.IndexOf('/');
        return slash < 0 ? (group, null) : (group[..slash], group[(slash + 1)..]);
    }
}
