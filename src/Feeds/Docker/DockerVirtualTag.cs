/*
 * Represents a version selector such as "latest", "latest-unstable", "3" or "3.2" as a major/minor
 * pair, where -1 marks a part left open. TryParse maps text to that pair, MatchesVersion tests a
 * SemanticVersion2 against it, and ordering compares major first, then minor. Equality uses both
 * numbers, while the hash uses only the major.
 */
using System;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Privobex.AlreFen.Feeds.Docker;

public readonly struct DockerVirtualTag : IEquatable<DockerVirtualTag>, IComparable<DockerVirtualTag>
{
    /// <summary>
    /// Accepts one or two dot-separated decimal numbers without leading zeros, such as "3" or
    /// "3.10"; "03" and "3.2.1" are rejected.
    /// </summary>
    private static readonly Regex VirtualTagRegex = new Regex(
        @"^(?<1>0|[1-9][0-9]*)(\.(?<2>0|[1-9][0-9]*))?$",
        RegexOptions.Compiled | RegexOptions.ExplicitCapture
    );

    /// <summary>
    /// Both have major -1 but differ in minor (0 versus -1), which is how ToString and
    /// MatchesVersion tell them apart.
    /// </summary>
    public static readonly DockerVirtualTag Latest = new DockerVirtualTag(-1, 0);
    public static readonly DockerVirtualTag LatestUnstable = new DockerVirtualTag(-1, -1);

    public DockerVirtualTag(BigInteger major)
        : this(major, -1)
    {
    }

    public DockerVirtualTag(BigInteger major, BigInteger minor)
    {
        this.Major = major;
        this.Minor = minor;
    }

    public static bool operator ==(DockerVirtualTag tag1, DockerVirtualTag tag2) => tag1.Equals(tag2);
    public static bool operator !=(DockerVirtualTag tag1, DockerVirtualTag tag2) => !tag1.Equals(tag2);
    public static bool operator <(DockerVirtualTag tag1, DockerVirtualTag tag2) => tag1.CompareTo(tag2) < 0;
    public static bool operator >(DockerVirtualTag tag1, DockerVirtualTag tag2) => tag1.CompareTo(tag2) > 0;
    public static bool operator <=(DockerVirtualTag tag1, DockerVirtualTag tag2) => tag1.CompareTo(tag2) <= 0;
    public static bool operator >=(DockerVirtualTag tag1, DockerVirtualTag tag2) => tag1.CompareTo(tag2) >= 0;

    public BigInteger Major { get; }
    public BigInteger Minor { get; }

    public static bool TryParse(string s, out DockerVirtualTag virtualTag)
    {
        virtualTag = default;

        if (string.IsNullOrWhiteSpace(s))
            return false;

        if (string.Equals("latest", s, StringComparison.OrdinalIgnoreCase))
        {
            virtualTag = Latest;
            return true;
        }

        if (string.Equals("latest-unstable", s, StringComparison.OrdinalIgnoreCase))
        {
            virtualTag = LatestUnstable;
            return true;
        }

        var match = VirtualTagRegex.Match(s);
        if (!match.Success)
            return false;

        var major = BigInteger.Parse(match.Groups[1].Value);
        // With no minor group, minor stays -1, so "3" parses to (3, -1) and matches any stable 3.x
        // release.
        var minor = BigInteger.MinusOne;
        if (match.Groups[2].Success)
            minor = BigInteger.Parse(match.Groups[2].Value);

        virtualTag = new DockerVirtualTag(major, minor);
        return true;
    }

    public bool MatchesVersion(SemanticVersion2 v)
    {
        if (v == null)
            return false;

        // Only LatestUnstable accepts prereleases; every other tag rejects them below.
        if (this == LatestUnstable)
            return true;

        if (v.Prerelease != null)
            return false;

        // For example, (3, -1) matches 3.4.0 because the majors are equal and the minor is open,
        // (3, 2) rejects 3.4.0, and Latest (-1, 0) matches any stable version.
        return
            this.Major == -1
            || (this.Major == v.Major && (this.Minor == v.Minor || this.Minor == -1));
    }

    /// <summary>
    /// Because -1 sorts below zero, LatestUnstable orders before Latest, and both order before
    /// every parsed numeric tag.
    /// </summary>
    public int CompareTo(DockerVirtualTag other)
    {
        var majorComp = this.Major.CompareTo(other.Major);
        if (majorComp == 0)
            return this.Minor.CompareTo(other.Minor);
        else
            return majorComp;
    }
    public bool Equals(DockerVirtualTag other) => Major == other.Major && Minor == other.Minor;
    public override bool Equals(object obj) => obj is DockerVirtualTag tag && Equals(tag);
    public override int GetHashCode() => Major.GetHashCode();

    public override string ToString()
    {
        if (this.Major == -1 && this.Minor == 0)
            return "latest";
        if (this.Major == -1 && this.Minor == -1)
            return "latest-unstable";
        if (this.Minor == -1)
            return this.Major.ToString();
        return this.Major.ToString() + "." + this.Minor.ToString();
    }
}
