using System.Collections.Immutable;
using System.Text.Json;

namespace Privobex.AlreFen.Feeds.Conda;

/// <summary>
/// Contains information a channel data file
/// </summary>
public sealed class CondaChannelPackageInfo
{
    /// <summary>
    /// The subdirs list is stored by reference, so later merges change the caller's list as well.
    /// </summary>
    public CondaChannelPackageInfo(CondaPackageManifest metadata, List<string> subdirs)
    {
        this.Name = metadata.Name;
        this.ActivateD = metadata.ActivateD;
        this.DeactivateD = metadata.DeactivateD;
        this.BinaryPrefix = metadata.BinaryPrefix;
        this.TextPrefix = metadata.TextPrefix;
        this.Description = metadata.Description;
        this.DevUrl = metadata.DevUrl;
        this.DocSourceUrl = metadata.DocSourceUrl;
        this.DocUrl = metadata.DocUrl;
        this.Home = metadata.Home;
        this.IconHash = metadata.IconHash;
        this.License = metadata.License;
        this.PostLink = metadata.PostLink;
        this.PreLink = metadata.PreLink;
        this.PreUnlink = metadata.PreUnlink;
        this.RunExports = metadata.RunExports;
        this.SourceGitUrl = metadata.SourceGitUrl;
        this.SourceUrl = metadata.SourceUrl;
        this.Summary = metadata.Summary;
        this.Timestamp = metadata.Timestamp;
        this.Version = metadata.Version.ToString();
        this.IconLength = metadata.IconSize;
        this.Subdirs = subdirs;
    }

    /// <summary>
    /// Columns are read by position, so the query must return them in exactly this order: name,
    /// flags, description, dev URLs, and so on up to subdirs at 16.
    /// </summary>
    internal CondaChannelPackageInfo(System.Data.SQLite.SQLiteDataReader reader)
    {
        this.Name = reader.GetString(0);
        // Column 1 packs the seven boolean script and prefix flags into one integer; they are
        // unpacked at the end.
        var flags = (ChannelFlags)reader.GetInt32(1);
        this.Description = GetString(reader, 2);
        // Dev URLs are stored as one comma-joined string, so a URL containing a comma would be
        // split apart.
        this.DevUrl = reader.IsDBNull(3) ? [] : reader.GetString(3).Split(',').ToImmutableArray();
        this.DocSourceUrl = GetString(reader, 4);
        this.DocUrl = GetString(reader, 5);
        this.Home = GetString(reader, 6);
        if (!reader.IsDBNull(7))
        {
            // A failure reading the icon blob is ignored and leaves IconHash null rather than
            // failing the whole row.
            try
            {
                using var stream = reader.GetStream(7);
                using var ms = new MemoryStream();
                stream.CopyTo(ms);
                this.IconHash = ms.ToArray();
            }
            catch
            {
            }
        }
        this.IconUrl = GetString(reader, 8);
        this.License = GetString(reader, 9);
        // Unlike the icon, malformed run_exports JSON throws and aborts reading this row.
        if (!reader.IsDBNull(10))
        {
            using var stream = reader.GetStream(10);
            using var doc = JsonDocument.Parse(stream);
            this.RunExports = CondaPackageManifest.ParseRunExports(doc.RootElement);
        }
        this.SourceGitUrl = GetString(reader, 11);
        this.SourceUrl = GetString(reader, 12);
        this.Summary = GetString(reader, 13);
        // A missing timestamp becomes 0, not null.
        this.Timestamp = reader.IsDBNull(14) ? 0 : reader.GetInt64(14);
        this.Version = reader.GetString(15);
        // Subdirs must be non-null; an empty string yields a list with one empty entry.
        this.Subdirs = new List<string>(reader.GetString(16).Split(','));
        this.ActivateD = flags.HasFlag(ChannelFlags.ActivateD);
        this.DeactivateD = flags.HasFlag(ChannelFlags.DeactivateD);
        this.BinaryPrefix = flags.HasFlag(ChannelFlags.BinaryPrefix);
        this.TextPrefix = flags.HasFlag(ChannelFlags.TextPrefix);
        this.PostLink = flags.HasFlag(ChannelFlags.PostLink);
        this.PreLink = flags.HasFlag(ChannelFlags.PreLink);
        this.PreUnlink = flags.HasFlag(ChannelFlags.PreUnlink);
    }

    /// <summary>
    /// Gets the package name.
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Gets whether the activate.d file exists.
    /// </summary>
    public bool ActivateD { get; }
    /// <summary>
    /// Gets whether the deactivate.d file exists.
    /// </summary>
    public bool DeactivateD { get; }
    /// <summary>
    /// Gets whether the package contains binary placeholders.
    /// </summary>
    public bool BinaryPrefix { get; }
    /// <summary>
    /// Gets whether the package contains text placeholders.
    /// </summary>
    public bool TextPrefix { get; }
    /// <summary>
    /// Gets the package description.
    /// </summary>
    public string Description { get; }
    /// <summary>
    /// Gets a list of discussion URLs, if present.
    /// </summary>
    public ImmutableArray<string> DevUrl { get; }
    /// <summary>
    /// Gets a URL to the documentation source, if present.
    /// </summary>
    public string DocSourceUrl { get; }
    /// <summary>
    /// Gets a URL to the documentation, if present.
    /// </summary>
    public string DocUrl { get; }
    /// <summary>
    /// Gets the home URL, if present.
    /// </summary>
    public string Home { get; }
    /// <summary>
    /// Gets the SHA256 hash of the icon data, if it exists.
    /// </summary>
    public byte[] IconHash { get; }
    /// <summary>
    /// Gets the icon URL, if present.
    /// </summary>
    public string IconUrl { get; }
    /// <summary>
    /// Gets the package license, if present.
    /// </summary>
    public string License { get; }
    /// <summary>
    /// Gets whether post-link.bat[sh] exists.
    /// </summary>
    public bool PostLink { get; }
    /// <summary>
    /// Gets whether pre-link.bat[sh] exists.
    /// </summary>
    public bool PreLink { get; }
    /// <summary>
    /// Gets whether pre-unlink.bat[sh] exists.
    /// </summary>
    public bool PreUnlink { get; }
    /// <summary>
    /// Gets the run_exports information object if it exists.
    /// </summary>
    public Dictionary<string, Dictionary<string, string[]>> RunExports { get; }
    /// <summary>
    /// Gets the source git URL, if present.
    /// </summary>
    public string SourceGitUrl { get; }
    /// <summary>
    /// Gets the source URL, if present.
    /// </summary>
    public string SourceUrl { get; }
    /// <summary>
    /// Gets the package summary.
    /// </summary>
    public string Summary { get; }
    /// <summary>
    /// Gets the package timestamp.
    /// </summary>
    public long Timestamp { get; }
    /// <summary>
    /// Gets the package version.
    /// </summary>
    public string Version { get; }
    /// <summary>
    /// Gets or sets the list of subdirs that contain this package.
    /// </summary>
    public List<string> Subdirs { get; set; }
    /// <summary>
    /// Gets the length of the icon file,
    /// </summary>
    public int? IconLength { get; }

    /// <summary>
    /// Maps database NULL to a C# null for the optional text columns.
    /// </summary>
    private static string? GetString(System.Data.SQLite.SQLiteDataReader reader, int ordinal) => reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
}
