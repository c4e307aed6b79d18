namespace Privobex.AlreFen.Feeds.Rpm;

/// <summary>
/// Represents an RPM version
/// </summary>
public interface IRpmPackage : IStandardCanonicalPackageMetadata
{
    /// <summary>
    /// Gets the arch of the RPM.
    /// </summary>
    string Arch { get; }
    /// <summary>
    /// Gets an associated URL used by the RPM.
    /// </summary>
    string? Url { get; }
    /// <summary>
    /// Gets the name of the user who built the RPM.
    /// </summary>
    string? Packager { get; }
    /// <summary>
    /// Gets the installed size in bytes.
    /// </summary>
    long? InstalledSize { get; }
    /// <summary>
    /// Gets the archive size in bytes.
    /// </summary>
    long? ArchiveSize { get; }
    /// <summary>
    /// Gets the byte position of the start of the header section, which contains metadata about the package.
    /// </summary>
    long HeaderStart { get; }
    /// <summary>
    /// Gets the byte position of the position in the RPM file where the header section ends and the metadata begins
    /// </summary>
    long HeaderEnd { get; }
    /// <summary>
    /// Gets the time when this package was built.
    /// </summary>
    DateTime? BuildTime { get; }
    /// <summary>
    /// Gets the vendor of the RPM.
    /// </summary>
    string? Vendor { get; }
    /// <summary>
    /// Gets the group of the RPM.
    /// </summary>
    string? Group { get; }
    /// <summary>
    /// Gets the host that the RPM was built on.
    /// </summary>
    string? BuildHost { get; }
    /// <summary>
    /// Gets the source RPM file name.
    /// </summary>
    string? SourceRpm { get; }
    /// <summary>
    /// Gets the raw, unsummarized description.
    /// </summary>
    string? RawDescription { get; }
    /// <summary>
    /// Gets the license that applies to the RPM.
    /// </summary>
    string? License { get; }
    /// <summary>
    /// Gets a list of other packages that are required to use this RPM.
    /// </summary>
    IEnumerable<RpmItemInfo> Provides { get; }
    /// <summary>
    /// Gets a list of other packages that are required to build from this RPM.
    /// </summary>
    IEnumerable<RpmItemInfo> Requires { get; }
    /// <summary>
    /// Gets a list of other packages that are obsoleted by this RPM.
    /// </summary>
    IEnumerable<RpmItemInfo> Obsoletes { get; }
    /// <summary>
    /// Gets a list of other packages that are conflicted by this RPM.
    /// </summary>
    IEnumerable<RpmItemInfo> Conflicts { get; }
    /// <summary>
    /// Gets a list of files that this RPM installs.
    /// </summary>
    IEnumerable<RpmFileInfo> Files { get; }
    /// <summary>
    /// Gets a list of other files passed to the build script.
    /// </summary>
    IEnumerable<RpmFileInfo> InclusedFiles { get; }
    /// <summary>
    /// Gets the changelog of the RPM.
    /// </summary>
    IEnumerable<RpmChangeLogEntry> ChangeLog { get; }

    FormattedText? IStandardCanonicalPackageMetadata.Description
    {
        get
        {
            if (string.IsNullOrEmpty(this.RawDescription))
            {
                return null;
            }

            return new(this.RawDescription, TextFormat.Text);
        }
    }
    IReadOnlyCollection<BrowsablePackageDependencyGroup> IStandardCanonicalPackageMetadata.DependencyGroups
    {
        get
        {
            // Only Requires and Provides are shown. Obsoletes and Conflicts are not listed as
            // dependency groups.
            return
            [
                new BrowsablePackageDependencyGroup("Requires", this.Requires.Select(d => new Dependency(d))),
                new BrowsablePackageDependencyGroup("Provides", this.Provides.Select(d => new Dependency(d)))
            ];
        }
    }
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayProperties => GetIfNotNull("Url", this.Url, TextFormat.Text);
    IReadOnlyList<TitledItem<FormattedText>> IStandardCanonicalPackageMetadata.DisplayBlocks
    {
        get
        {
            return GetIfNotNull(
                "Change Log",
                string.Join(Environment.NewLine, this.ChangeLog.OrderByDescending(c => c.Timestamp).Select(c => c.Text)),
                TextFormat.Markdown
            );
        }
    }
    /// <summary>
    /// The file name follows the form name-version.arch.rpm. The version comes from the Version
    /// member's ToString, which this interface inherits.
    /// </summary>
    string IStandardCanonicalPackageMetadata.FileName => $"{this.Name}-{this.Version}.{this.Arch}.rpm";
    string IStandardCanonicalPackageMetadata.DownloadUrl => $"packages/{this.Arch}/{this.Name}/{this.Name}-{this.Version}.{this.Arch}.rpm";

    private static IReadOnlyList<TitledItem<FormattedText>> GetIfNotNull(string title, string? value, TextFormat format)
    {
        // A whitespace-only value is treated as missing, so no empty block or property is
        // displayed.
        if (string.IsNullOrWhiteSpace(value))
            return [];
        else
            return [new(title, new FormattedText(value, format))];
    }

    private sealed class Dependency(RpmItemInfo item) : BrowsablePackageDependency
    {
        public override string DisplayName => item.Name;
        public override string DisplayVersion => item.Version ?? string.Empty;
    }
}
