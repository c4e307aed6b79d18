/*
 * A read-only view of an asset or directory, built from a database row plus its container path,
 * user metadata and an inherited cache configuration string. Hash bytes are wrapped as hex strings
 * only when they are present. The effective cache configuration is parsed lazily from two XML
 * strings.
 */
using static Privobex.AlreFen.Data.Tables;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Assets;
public sealed class AssetItem
{
    internal AssetItem(AssetItems_Extended a, string? containerPath, IList<AssetItemMetadata>? metadata = null, string? activeCacheConfiguration = null)
    {
        this.Id = a.AssetItem_Id;
        this.Name = a.AssetItem_Name!;
        this.Size = a.AssetItem_Size;
        this.ContentType = a.ContentType_Text;
        this.MD5 = a.MD5Hash_Bytes != null ? new(a.MD5Hash_Bytes) : null;
        this.SHA1 = a.SHA1Hash_Bytes != null ? new(a.SHA1Hash_Bytes) : null;
        this.SHA256 = a.SHA256Hash_Bytes != null ? new(a.SHA256Hash_Bytes) : null;
        this.SHA512 = a.SHA512Hash_Bytes != null ? new(a.SHA512Hash_Bytes) : null;
        this.DownloadCount = a.Download_Count;
        // Dates are stored without an offset and are read as UTC.
        this.LastDownloaded = a.LastDownloaded_Date.HasValue ? new(a.LastDownloaded_Date.Value, TimeSpan.Zero) : null;
        this.Modified = a.Modified_Date.HasValue ? new(a.Modified_Date.Value, TimeSpan.Zero) : null;
        this.Deleted = a.Deleted_Date.HasValue ? new(a.Deleted_Date.Value, TimeSpan.Zero) : null;
        this.Created = new(a.Created_Date, TimeSpan.Zero);
        this.IsDirectory = a.Directory_Indicator;
        this.ParentId = a.Parent_AssetItem_Id;
        this.ContainerPath = containerPath;
        this.CacheConfigurationXML = a.CacheConfiguration_XML ?? null;
        this.ActiveCacheConfigurationXML = activeCacheConfiguration;

        // Null and empty metadata both give an empty collection, so callers never see null.
        this.UserMetadata = (metadata != null && metadata.Count > 0) ? (IReadOnlyCollection<AssetItemMetadata>)metadata : [];

        // This runs on the first access to Value and uses whatever the two settable XML properties
        // hold at that moment. The item's own configuration wins, the active one is the fallback,
        // and the result is null if neither deserializes.
        this.CacheConfigutration = new Lazy<CacheConfiguration?>(() => 
        {
            if (Persistence.TryDeserializeFromPersistedObjectXml(this.CacheConfigurationXML, out CacheConfiguration? cacheConfiguration, true))
                return cacheConfiguration;
            if (Persistence.TryDeserializeFromPersistedObjectXml(this.ActiveCacheConfigurationXML, out CacheConfiguration? activeCacheConfiguration, true))
                return activeCacheConfiguration;

            return null;
        });

    }
    public int Id { get; }
    public string? ContainerPath { get; }
    public string Name { get; }
    /// <summary>
    /// Joins the container path and the name with '/', and a null path counts as empty.
    /// </summary>
    public string FullName => Privobex.IO.PathEx.Combine('/', this.ContainerPath ?? string.Empty, this.Name);
    public long? Size { get; }
    public string? ContentType { get; }
    public HexString? MD5 { get; }
    public HexString? SHA1 { get; }
    public HexString? SHA256 { get; }
    public HexString? SHA512 { get; }
    public int DownloadCount { get; }
    public DateTimeOffset? LastDownloaded { get; }
    public DateTimeOffset? Modified { get; }
    public DateTimeOffset? Deleted { get; }
    public DateTimeOffset Created { get; }
    public bool IsDirectory { get; }
    public int? ParentId { get; }
    public string? CacheConfigurationXML { get; set; }
    public string? ActiveCacheConfigurationXML { get; set; }
    public Lazy<CacheConfiguration?> CacheConfigutration { get; private set; }
    public IReadOnlyCollection<AssetItemMetadata> UserMetadata { get; }
}
