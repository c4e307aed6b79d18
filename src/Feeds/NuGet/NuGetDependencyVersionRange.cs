/*
 * Parses a NuGet-style dependency version range string into optional minimum and maximum bounds
 * with exclusivity flags. It tests candidate versions against those bounds and renders the range
 * back as NuGet notation or as readable text. Null or blank input leaves both bounds null, so
 * every version matches. Bounds stay strings until ContainsVersion parses them through the
 * candidate's ParseSame. RequireExplicitMinVersion turns a bare minimum into an exact pin.
 */
using System;

namespace Privobex.AlreFen.Feeds.NuGet;

[Serializable]
public sealed class NuGetDependencyVersionRange : IFormattable
{
    public NuGetDependencyVersionRange(string versionRange)
    {
        if (string.IsNullOrWhiteSpace(versionRange))
            return;

        // One part is a single version, two parts are a range, and more parts throw; "[1.0,2.0)"
        // splits into "[1.0" and "2.0)".
        var parts = versionRange.Split(',');

        // exact version
        if (parts.Length == 1)
        {
            parts[0] = parts[0].Trim();

            // if exact version is enclosed in brackets, it's explicit
            if (parts[0].StartsWith("[") && parts[0].EndsWith("]"))
            {
                // "[1.2.3]" gives MinVersion and MaxVersion both "1.2.3", with both exclusivity
                // flags left false.
                this.MinVersion = parts[0][1..^1];
                this.MaxVersion = this.MinVersion;
                this.IsMinVersionExplicit = true;
                return;
            }

            // A bare "1.2.3" is a minimum only, with no maximum, marked not explicit so
            // RequireExplicitMinVersion can pin it later.
            this.MinVersion = parts[0];
            this.IsMinVersionExplicit = false;
        }
        // range
        else if (parts.Length == 2)
        {
            parts[0] = parts[0].Trim();
            parts[1] = parts[1].Trim();
            this.IsMinVersionExplicit = true;

            // Only the first character decides exclusivity, while TrimStart removes every leading
            // bracket; an empty side such as "(,2.0]" leaves MinVersion null, meaning unbounded.
            this.IsMinVersionExclusive = parts[0].StartsWith("(");
            var minVersionString = parts[0].TrimStart('(', '[');
            if (!string.IsNullOrWhiteSpace(minVersionString))
                this.MinVersion = minVersionString.Trim();

            // Tracing "[1.0,2.0)": minimum "1.0" inclusive, maximum "2.0" exclusive.
            this.IsMaxVersionExclusive = parts[1].EndsWith(")");
            var maxVersionString = parts[1].TrimEnd(')', ']');
            if (!string.IsNullOrWhiteSpace(maxVersionString))
                this.MaxVersion = maxVersionString.Trim();
        }
        else
        {
            throw new ArgumentException("Invalid version range.");
        }
    }

    private NuGetDependencyVersionRange()
    {
    }

    public string MinVersion { get; private set; }
    public string MaxVersion { get; private set; }
    public bool IsMinVersionExclusive { get; private set; }
    public bool IsMaxVersionExclusive { get; private set; }
    /// <summary>
    /// Both bounds are null after blank input or a range with two empty sides such as "(,)".
    /// </summary>
    public bool IsLatestVersion => this.MinVersion == null && this.MaxVersion == null;
    public bool IsMinVersionExplicit { get; private set; }

    public override string ToString() => this.ToFriendlyString();
    public string ToString(string format)
    {
        if (string.IsNullOrEmpty(format))
            format = "G";
        switch (format)
        {
            case "G": return this.ToFriendlyString();
            case "N": return this.ToNuGetString();
            default: throw new FormatException("The format string " + format + " is not supported.");
        }
    }
    /// <summary>
    /// The format provider is ignored; only "G" (friendly) and "N" (NuGet notation) work, and null
    /// or empty falls back to "G".
    /// </summary>
    string IFormattable.ToString(string format, IFormatProvider formatProvider) => this.ToString(format);

    public bool ContainsVersion(NuGetVersion version)
    {
        if (version == null)
            throw new ArgumentNullException(nameof(version));
        if (this.IsLatestVersion)
            return true;
        NuGetVersion minVersion = null;
        NuGetVersion maxVersion = null;
        if (!string.IsNullOrEmpty(this.MinVersion))
            minVersion = version.ParseSame(this.MinVersion);
        if (!string.IsNullOrEmpty(this.MaxVersion))
            maxVersion = version.ParseSame(this.MaxVersion);
        // Each bound passes when absent or when its comparison holds, strict if exclusive; for
        // "[1.0,2.0)", 1.0 passes and 2.0 fails.
        return (minVersion == null || (this.IsMinVersionExclusive && version > minVersion || !this.IsMinVersionExclusive && version >= minVersion)) && (maxVersion == null || (this.IsMaxVersionExclusive && version < maxVersion || !this.IsMaxVersionExclusive && version <= maxVersion));
    }

    public NuGetDependencyVersionRange RequireExplicitMinVersion()
    {
        // Explicit ranges and ranges without a minimum come back unchanged; otherwise the private
        // constructor builds an inclusive pin on the minimum.
        if (!this.IsMinVersionExplicit && !string.IsNullOrEmpty(this.MinVersion))
        {
            return new NuGetDependencyVersionRange()
            {
                MinVersion = this.MinVersion,
                MaxVersion = this.MinVersion,
                IsMaxVersionExclusive = false,
                IsMinVersionExclusive = false,
                IsMinVersionExplicit = true
            };
        }

        return this;
    }

    private string ToNuGetString()
    {
        if (this.IsLatestVersion)
            return string.Empty;
        // Equal bounds render as "[x]"; a missing maximum renders as a bare version, which
        // reparses as a minimum-only range.
        if (this.MinVersion == this.MaxVersion)
            return "[" + this.MinVersion + "]";
        if (this.MaxVersion == null)
            return this.MinVersion;
        // A missing minimum gives an open prefix, so an exclusive maximum "2.0" renders "(,2.0)".
        return this.MinVersion != null ? string.Format("{0}{1},{2}{3}", this.IsMinVersionExclusive ? '(' : '[', this.MinVersion, this.MaxVersion, this.IsMaxVersionExclusive ? ')' : ']') : "(," + this.MaxVersion + (this.IsMaxVersionExclusive ? ")" : "]");
    }

    private string ToFriendlyString()
    {
        if (this.IsLatestVersion)
            return "Latest Version";
        if (this.MinVersion == this.MaxVersion)
            return "x = " + this.MinVersion;
        if (this.MaxVersion == null)
            return this.MinVersion + " ≤ x";
        // "[1.0,2.0)" renders as "1.0 ≤ x < 2.0".
        return this.MinVersion != null ? string.Format("{0} {1} x {2} {3}", this.MinVersion, this.IsMinVersionExclusive ? '<' : '≤', this.IsMaxVersionExclusive ? '<' : '≤', this.MaxVersion) : "x " + (this.IsMaxVersionExclusive ? "<" : "≤") + " " + this.MaxVersion;
    }
}
