/*
 * Stores VSIX packages and maps them to storage and API URLs. Database rows become
 * LocalVsixPackage objects that read their metadata from the package manifest. Those objects call
 * back into the feed to build icon and preview-image URLs. P-URLs resolve to a per-package folder
 * holding one .vsix file per version. The static GetVsixFeed factories load a feed row by ID or by
 * name.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Executions.FeedDownloaders;

namespace Privobex.AlreFen.Feeds.Vsix;

/// <summary>
/// Stores VSIX packages.
/// </summary>
public sealed class VsixFeed : StandardCanonicalPackageFeed<FeedPackageVersions_Extended, VsixVersion, VsixManifest, IVsixPackage, VsixConnector>, IDropPathFeed
{
    /// <summary>
    /// Initializes a new <see cref="VsixFeed"/> instance.
    /// </summary>
    /// <param name="f">Feed row from database.</param>
    /// <param name="externalDbContext">Database context to use an external transaction (or null to use a new context).</param>
    public VsixFeed(Data.Tables.Feeds f, Context? externalDbContext = null) : base(f, externalDbContext)
    {
    }

    /// <summary>
    /// Only .vsix files are treated as package files for this feed type.
    /// </summary>
    public override IEnumerable<string> PackageFileExtensions => [".vsix"];
    public override string PUrlPackageType => "vsix";
    public override bool SupportsPackageFileAccess => true;
    public override Type FeedDownloadExecutionType => typeof(VsixFeedDownloadExecution);
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.VsixLibrary;
    public override bool IsDevFeedType => false;
    public override bool SupportsVulnerabilities => base.SupportsVulnerabilities;
    protected override bool ShowTitleInsteadOfName => true;
    protected override bool HasMultipleFilesPerPackage => false;
    /// <summary>
    /// The feed's API is served as an Atom document under the feed's base URL.
    /// </summary>
    public override string ApiEndpointUrl => this.AlreFenBaseUrl + "atom.xml";
    protected override PackageFileArchiveType ArchiveType => PackageFileArchiveType.Zip;
    protected override IVsixPackage GetLocalPackage(FeedPackageVersions_Extended row) => new LocalVsixPackage(row, this);
    /// <summary>
    /// Uses the P-URL's name and version strings directly, so the path keeps the version exactly as
    /// written in the P-URL.
    /// </summary>
    protected override string GetStoragePath(PackageVersionId purl) => GetStoragePath(purl.Name.Name!, purl.Version);

    /// <summary>
    /// Creates a P-URL from a package ID and version.
    /// </summary>
    /// <param name="id">Package ID.</param>
    /// <param name="version">Package version.</param>
    /// <returns>Package P-URL.</returns>
    public static PackageVersionId CreatePUrl(string id, PackageVersion<VsixVersion> version) => new(new PackageNameId(FeedType.Vsix, id), version.ToString());

    /// <summary>
    /// Gets a VSIX feed.
    /// </summary>
    /// <param name="feedId">Feed ID.</param>
    /// <returns>VSIX feed, or null if it could not be found.</returns>
    public static VsixFeed? GetVsixFeed(int feedId)
    {
        // Null means no feed row matched the ID; no feed-type check is made here before
        // constructing.
        var row = DB.Feeds_GetFeed(Feed_Id: feedId);
        if (row == null)
            return null;

        return new VsixFeed(row);
    }
    /// <summary>
    /// Gets a VSIX feed.
    /// </summary>
    /// <param name="feedName">Feed name.</param>
    /// <returns>VSIX feed, or null if it could not be found.</returns>
    public static VsixFeed? GetVsixFeed(string feedName)
    {
        var row = DB.Feeds_GetFeed(Feed_Name: feedName);
        if (row == null)
            return null;

        return new VsixFeed(row);
    }

    public string GetPackageIconUrl(IVsixPackage package) => GetImageUrl(package.IconPath, "icons", package.Name, package.Version);
    public string? GetPackagePreviewImageUrl(IVsixPackage package) => GetImageUrl(package.PreviewImagePath, "preview-images", package.Name, package.Version);
    /// <summary>
    /// The package name is escaped because it becomes a path segment, while the version is inserted
    /// through its string form.
    /// </summary>
    public string GetPackageDownloadUrl(IVsixPackage package) => this.RelativeFeedApiUrl + "downloads/" + Uri.EscapeDataString(package.Name) + "/" + package.Version;

    /// <summary>
    /// Returns null for a blank path, returns absolute http/https paths unchanged, and otherwise
    /// builds a feed-relative URL from the image type, package ID and version. The relative image
    /// path itself does not appear in the result. For example, "icons" with ID "My Ext" and version
    /// 1.0 gives "{RelativeFeedApiUrl}icons/My%20Ext/1.0".
    /// </summary>
    private string? GetImageUrl(string? imagePath, string imageType, string packageId, PackageVersion packageVersion)
    {
        if (string.IsNullOrWhiteSpace(imagePath))
            return null;

        if (imagePath.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || imagePath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return imagePath;

        return $"{this.RelativeFeedApiUrl}{imageType}/{Uri.EscapeDataString(packageId)}/{packageVersion}";
    }

    /// <summary>
    /// Name "Foo.Bar" with version "1.2.0" gives "Foo.Bar/Foo.Bar-1.2.0.vsix".
    /// </summary>
    private static string GetStoragePath(string name, string version) => $"{name}/{name}-{version}.vsix";

    private class LocalVsixPackage(FeedPackageVersions_Extended row, VsixFeed feed) : StandardLocalPackageMetadata(row), IVsixPackage
    {
        VsixManifest IVsixPackage.Manifest => this.Manifest;

        public FormattedText? Description => this.Manifest.Description == null ? null : new FormattedText(this.Manifest.Description, TextFormat.Text);
        public override string Summary => this.Manifest.Description ?? string.Empty;
        public ReadOnlyCollection<string> Tags => this.Manifest.Tags;
        /// <summary>
        /// Empty manifest values become null, so GetImageUrl returns null rather than building a
        /// URL for a missing image.
        /// </summary>
        public string? IconPath => AH.NullIf(this.Manifest.Icon, string.Empty);
        public string? PreviewImagePath => AH.NullIf(this.Manifest.PreviewImage, string.Empty);
        public string? Title => this.Manifest.DisplayName;
        /// <summary>
        /// The preview image is preferred. The icon URL is used only when the preview URL is null.
        /// </summary>
        public override string IconUrl => feed.GetPackagePreviewImageUrl(this) ?? feed.GetPackageIconUrl(this);

        /// <summary>
        /// "Tags" matches case-insensitively and returns the tags joined with ", ". Any other name
        /// is looked up case-sensitively as a public property of VsixManifest. The lookup returns
        /// false when no such property exists or its value is null.
        /// </summary>
        public override bool TryGetProperty(string? name, [MaybeNullWhen(false)] out object? value)
        {
            if (string.Equals(name, "Tags", StringComparison.OrdinalIgnoreCase))
            {
                value = string.Join(", ", this.Tags);
                return true;
            }

            var prop = typeof(VsixManifest).GetProperty(name!);
            value = prop?.GetValue(this.Manifest)?.ToString();
            return value is not null;
        }
    }
}
