using System;
using System.IO;
using System.Linq;
using System.Data.Common;
using System.Collections.Generic;
using Privobex.Security;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Serialization;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.AlreFen.Feeds.Docker;
using Privobex.AlreFen.Feeds.NuGet;
#nullable disable
namespace Privobex.AlreFen.Data
{
    public static class Tables
    {
        public class Packages_FeedSync
        {
            public byte[] MD5 { get; set; }
            public byte[] SHA1 { get; set; }
            public byte[] SHA256 { get; set; }
            public byte[] SHA512 { get; set; }
            public bool MatchesHash(byte[] hash)
            {
                if (AH.Equals(this.Package_Hash, hash))
                    return true;
                return (hash != null ? hash.Length : 0) switch
                {
                    64 => AH.Equals(hash, this.SHA512),
                    32 => AH.Equals(hash, this.SHA256),
                    20 => AH.Equals(hash, this.SHA1),
                    16 => AH.Equals(hash, this.MD5),
                    _ => false,
                };
            }
            public int Feed_Id { get; set; }
            public required string File_Type { get; set; }
            public required string Group_Name { get; set; }
            public required byte[] Package_Hash { get; set; }
            public required string Package_Name { get; set; }
            public DateTime Updated_Date { get; set; }
            public required string Version_Text { get; set; }
        }
        public class DockerRepositories_Extended
        {
            public bool IsRemote => this.DockerRepository_Id == 0;
            public bool IsLocal => this.Cached_Indicator != YNIndicator.True && this.IsRemote == false;
            public YNIndicator? Cached_Indicator { get; set; }
            public int DockerRepository_Id { get; set; }
            public int? Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public string FullDescription_Text { get; set; }
            public int? HelmChartCount { get; set; }
            public int? Image_Count { get; set; }
            public string Latest_Canonical_Tag_Name { get; set; }
            public int? Latest_DockerImage_Id { get; set; }
            public DateTime? Latest_Published_Date { get; set; }
            public string Latest_Tag_Name { get; set; }
            public DateTime? Modified_Date { get; set; }
            public required string Repository_Name { get; set; }
            public string RepositoryIcon_Url { get; set; }
            public string ShortDescription_Text { get; set; }
            public DateTime? Updated_Date { get; set; }
        }
        public class DockerRepositoryTags_Extended : IFeedInfo
        {
            public bool IsRemote => this.DockerImage_Id == default;
            public bool IsLocal => this.Cached_Indicator != YNIndicator.True && this.IsRemote == false;
            public YNIndicator Active_Indicator { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public string Canonical_Tag_Name { get; set; }
            public string Comments_Text { get; set; }
            public DateTime? Created_Date { get; set; }
            public string CreatedBy_User_Name { get; set; }
            public int DockerImage_Id { get; set; }
            public long? DockerImage_Size { get; set; }
            public int DockerRepository_Id { get; set; }
            public int Download_Count { get; set; }
            public string Feed_Description { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public int? HelmChartCount { get; set; }
            public required string Image_Digest { get; set; }
            public DateTime Published_Date { get; set; }
            public required string Repository_Name { get; set; }
            public required string Tag_Name { get; set; }
        }
        public class DockerBlobs
        {
            private readonly Lazy<DockerDigest> digestLazy;
            public DockerBlobs()
            {
                this.digestLazy = new Lazy<DockerDigest>(() => DockerDigest.TryParse(this.Blob_Digest));
            }
            public DockerDigest Digest => this.digestLazy.Value;
            public required string Blob_Digest { get; set; }
            public long Blob_Size { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public int DockerBlob_Id { get; set; }
            public int Download_Count { get; set; }
            public int? Feed_Id { get; set; }
            public DateTime? LastRequested_Date { get; set; }
            public DateTime? LastScan_Date { get; set; }
            public string MediaType_Name { get; set; }
        }
        public class DockerImages_Extended
        {
            private DockerManifest manifest;
            public bool IsRemote => this.DockerImage_Id == 0;
            public bool IsLocal => this.Cached_Indicator != YNIndicator.True && this.IsRemote == false;
            public DockerDigest ImageDigest => DockerDigest.TryParse(this.Image_Digest);
            public DockerDigest ContainerConfigBlobDigest => DockerDigest.TryParse(this.ContainerConfigBlob_Digest);
            public DockerManifest Manifest
            {
                get
                {
                    if (this.manifest != null)
                        return this.manifest;
                    if (this.ManifestJson_Bytes == null || this.ManifestJson_Bytes.Length == 0)
                        return null;
                    using var stream = new MemoryStream(this.ManifestJson_Bytes);
                    this.manifest = DockerManifest.Load(stream);
                    return this.manifest;
                }
                set => this.manifest = value;
            }
            public string BlobInfo_Configuration { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public string Canonical_Tag_Name { get; set; }
            public string ContainerConfigBlob_Digest { get; set; }
            public int? ContainerConfigBlob_Id { get; set; }
            public int DockerImage_Id { get; set; }
            public int DockerRepository_Id { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public int HelmChartCount { get; set; }
            public required string Image_Digest { get; set; }
            public string ImageType_Code { get; set; }
            public DateTime? LastDownload_Date { get; set; }
            public DateTime? LastScan_Date { get; set; }
            public required byte[] ManifestJson_Bytes { get; set; }
            public DateTime Published_Date { get; set; }
            public required string Repository_Name { get; set; }
        }
        public class DockerImages_Slim
        {
            public byte[] ComputeMetadataHash()
            {
                using var stream = new MemoryStream();
                using (var bw = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, leaveOpen: true))
                {
                    bw.Write(this.Image_Digest);
                    bw.Write(this.ContainerConfigBlob_Digest ?? string.Empty);
                }
                stream.Position = 0;
                var sha = HashFactory.GetSHA512();
                using (sha)
                {
                    return sha.ComputeHash(stream);
                }
            }
            public string Canonical_Tag_Name { get; set; }
            public string ContainerConfigBlob_Digest { get; set; }
            public int DockerImage_Id { get; set; }
            public int DockerRepository_Id { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Image_Digest { get; set; }
            public DateTime Published_Date { get; set; }
        }

        public class ApiKeys : IApiKeyData
        {
            public Privobex.AlreFen.ApiKeys.ApiKey ApiKey => (this.ApiKey_Configuration.IsValid) ? this.ApiKey_Configuration.Value : null;
            string IApiKeyData.ApiKey_Configuration => this.ApiKey_Configuration.WriteToXml();
            public byte[] ApiKey_Bytes { get; set; }
            public required Persisted<Privobex.AlreFen.ApiKeys.ApiKey> ApiKey_Configuration { get; set; }
            public string ApiKey_Description { get; set; }
            public int ApiKey_Id { get; set; }
            public string ApiKey_Name { get; set; }
            public string ApiKey_Text { get; set; }
            public DateTime? Expiration_Date { get; set; }
            public DateTime? LastUsed_Date { get; set; }
        }
        public class ApiKeyTasks : TableTypes.IApiKeyTaskEntry, ITableValuedInput
        {
            public int ApiKey_Id { get; set; }
            public int ApiKeyTask_Id { get; set; }
            public int? Feed_Id { get; set; }
            public int? FeedGroup_Id { get; set; }
            public int Task_Id { get; set; }
        }
        public class Feeds : IAlreFenLogContext, IFeedInfo
        {
            int? IAlreFenLogContext.FeedId => (int?)this.Feed_Id;
            int? IAlreFenLogContext.ConnectorId => null;
            private Privobex.AlreFen.Feeds.FeedConfig config;
            public Privobex.AlreFen.Feeds.FeedType? FeedType => Data.Domains.FeedTypes.ToFeedType(this.FeedType_Name);
            public Privobex.AlreFen.Feeds.FeedConfig FeedConfiguration => this.config ?? (this.config = (Privobex.Serialization.Persistence.TryDeserializeFromPersistedObjectXml<Privobex.AlreFen.Feeds.FeedConfig>(this.FeedConfiguration_Xml, out var c, true) ? c : null) ?? new Privobex.AlreFen.Feeds.FeedConfig());
            public YNIndicator Active_Indicator { get; set; }
            public YNIndicator? AllowNoncompliant_Indicator { get; set; }
            public YNIndicator? AllowUnassessedVulnerabilities_Indicator { get; set; }
            public YNIndicator? AllowUnknownLicenses_Indicator { get; set; }
            public YNIndicator Cache_Connectors_Indicator { get; set; }
            public string DropPath_Text { get; set; }
            public string Feed_Description { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public string FeedConfiguration_Xml { get; set; }
            public int? FeedGroup_Id { get; set; }
            public string FeedPathOverride_Text { get; set; }
            public int? FeedState_Number { get; set; }
            public required string FeedType_Name { get; set; }
            public DateTime? LastPackageUpdate_Date { get; set; }
            public DateTime? LastPolicyUpdate_Date { get; set; }
            public DateTime? LastSync_Date { get; set; }
            public string PackageStoreConfiguration_Xml { get; set; }
            public string ReplicationConfiguration_Xml { get; set; }
        }
        public class FeedPackageVersions_Extended : IFeedInfo, IPackageVersionTable<FeedPackageVersions_Extended>, IPackageVersionTable, IPackageVersionId
        {
            public bool IsDeprecated => (bool)this.Deprecated_Indicator.GetValueOrDefault();
            public static FeedPackageVersions_Extended GetRow(int feedId, PackageVersionId id, DB.Context db = null)
            {
                return (db ?? DB.Context.Default).FeedPackageVersions_GetPackageVersion((int?)feedId, id.Id, id.Name.Type, id.Name.Group, id.Name.Name, id.Version, id.Qualifier);
            }
            public static IEnumerable<FeedPackageVersions_Extended> EnumerateRows(int feedId, PackageNameId nameId = null, string version = null, DB.Context db = null)
            {
                return EnumerateRows(feedId, nameId?.Type, nameId?.Id, nameId?.Group, nameId?.Name, version, db);
            }
            public static IEnumerable<FeedPackageVersions_Extended> EnumerateRows(int feedId, string type, int? nameId = null, string group = null, string name = null, string version = null, DB.Context db = null)
            {
                var rows = (db ?? DB.Context.Default).FeedPackageVersions_GetPackageVersions((int?)feedId, nameId, type, group, name);
                if (string.IsNullOrEmpty(version))
                {
                    return rows;
                }
                else
                {
                    return rows.Where(r => string.Equals(r.Package_Version, version, StringComparison.OrdinalIgnoreCase));
                }
            }
            public static IEnumerable<FeedPackageVersions_Extended> EnumerateLatestVersionRows(int feedId, bool stableOnly = false, string searchTerm = null, DB.Context db = null)
            {
                return (db ?? DB.Context.Default).FeedPackageVersions_GetLatestPackageVersions((int?)feedId, (YNIndicator)stableOnly, searchTerm);
            }
            public YNIndicator? Allow_Indicator { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public YNIndicator? Deprecated_Indicator { get; set; }
            public string DeprecationReason_Text { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public string FileName_Text { get; set; }
            public byte[] Hash_MD5_Bytes { get; set; }
            public byte[] Hash_SHA1_Bytes { get; set; }
            public byte[] Hash_SHA256_Bytes { get; set; }
            public byte[] Hash_SHA512_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public byte[] Manifest_Bytes { get; set; }
            public string Origin_Url { get; set; }
            public required string Package_Name { get; set; }
            public long Package_Size { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public string PublishedBy_User_Name { get; set; }
            public string Qualifier_Text { get; set; }
            public long Total_Download_Count { get; set; }
        }
        public class ApkFeedPackageVersions_Extended : IFeedInfo, IPackageVersionTable<ApkFeedPackageVersions_Extended>, IPackageVersionTable, IPackageVersionId
        {
            public static ApkFeedPackageVersions_Extended GetRow(int feedId, PackageVersionId id, DB.Context db = null)
            {
                return (db ?? DB.Context.Default).Apk_GetPackageVersion((int?)feedId, id.Id, id.Name.Type, id.Name.Group, id.Name.Name, id.Version, id.Qualifier);
            }
            public static IEnumerable<ApkFeedPackageVersions_Extended> EnumerateRows(int feedId, PackageNameId nameId = null, string version = null, DB.Context db = null)
            {
                var rows = (db ?? DB.Context.Default).Apk_GetPackageVersions((int?)feedId, nameId?.Id, nameId?.Type, nameId?.Group, nameId?.Name);
                if (string.IsNullOrEmpty(version))
                {
                    return rows;
                }
                else
                {
                    return rows.Where(r => string.Equals(r.Package_Version, version, StringComparison.OrdinalIgnoreCase));
                }
            }
            public static IEnumerable<ApkFeedPackageVersions_Extended> EnumerateLatestVersionRows(int feedId, bool stableOnly = false, string searchTerm = null, DB.Context db = null)
            {
                return (db ?? DB.Context.Default).Apk_GetLatestPackageVersions((int?)feedId, (YNIndicator)stableOnly, searchTerm);
            }
            public YNIndicator? Allow_Indicator { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public byte[] Checksum_Bytes { get; set; }
            public YNIndicator? Deprecated_Indicator { get; set; }
            public string DeprecationReason_Text { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public string FileName_Text { get; set; }
            public byte[] Hash_MD5_Bytes { get; set; }
            public byte[] Hash_SHA1_Bytes { get; set; }
            public byte[] Hash_SHA256_Bytes { get; set; }
            public byte[] Hash_SHA512_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator LatestAbsoluteVersion_Indicator { get; set; }
            public YNIndicator LatestStableVersion_Indicator { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public byte[] Manifest_Bytes { get; set; }
            public string Origin_Url { get; set; }
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public long Package_Size { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public string PublishedBy_User_Name { get; set; }
            public string Qualifier_Text { get; set; }
            public long Total_Download_Count { get; set; }
        }
        public class MavenFeedPackageVersions_Extended : IFeedInfo, IPackageVersionTable<MavenFeedPackageVersions_Extended>, IPackageVersionTable, IPackageVersionId
        {
            public static MavenFeedPackageVersions_Extended GetRow(int feedId, PackageVersionId id, DB.Context db = null)
            {
                return (db ?? DB.Context.Default).Maven_GetPackageVersion((int?)feedId, id.Id, id.Name.Type, id.Name.Group, id.Name.Name, id.Version, id.Qualifier);
            }
            public static IEnumerable<MavenFeedPackageVersions_Extended> EnumerateRows(int feedId, PackageNameId nameId = null, string version = null, DB.Context db = null)
            {
                return EnumerateRows(feedId, nameId?.Type, nameId?.Id, nameId?.Group, nameId?.Name, version, db);
            }
            public static IEnumerable<MavenFeedPackageVersions_Extended> EnumerateRows(int feedId, string type, int? nameId = null, string group = null, string name = null, string version = null, DB.Context db = null)
            {
                var rows = (db ?? DB.Context.Default).Maven_GetPackageVersions((int?)feedId, nameId, type, group, name);
                if (string.IsNullOrEmpty(version))
                {
                    return rows;
                }
                else
                {
                    return rows.Where(r => string.Equals(r.Package_Version, version, StringComparison.OrdinalIgnoreCase));
                }
            }
            public static IEnumerable<MavenFeedPackageVersions_Extended> EnumerateLatestVersionRows(int feedId, bool stableOnly = false, string searchTerm = null, DB.Context db = null)
            {
                return (db ?? DB.Context.Default).Maven_GetLatestPackageVersions((int?)feedId, (YNIndicator)stableOnly, searchTerm);
            }
            public YNIndicator? Allow_Indicator { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public YNIndicator? Deprecated_Indicator { get; set; }
            public string DeprecationReason_Text { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public string FileName_Text { get; set; }
            public byte[] Hash_MD5_Bytes { get; set; }
            public byte[] Hash_SHA1_Bytes { get; set; }
            public byte[] Hash_SHA256_Bytes { get; set; }
            public byte[] Hash_SHA512_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public byte[] Manifest_Bytes { get; set; }
            public string Origin_Url { get; set; }
            public required string Package_Name { get; set; }
            public long Package_Size { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public byte[] PomFile_Manifest_Bytes { get; set; }
            public int? PomFile_PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public string PublishedBy_User_Name { get; set; }
            public string Qualifier_Text { get; set; }
            public long Total_Download_Count { get; set; }
        }
        public class CondaFeedPackageVersions_Extended : IFeedInfo, IPackageVersionTable<CondaFeedPackageVersions_Extended>, IPackageVersionTable, IPackageVersionId
        {
            public static IEnumerable<CondaFeedPackageVersions_Extended> EnumerateLatestVersionRows(int feedId, bool stableOnly = false, string searchTerm = null, DB.Context db = null)
            {
                return (db ?? DB.Context.Default).Conda_GetLatestPackageVersions((int?)feedId, (YNIndicator)stableOnly, searchTerm);
            }
            public static IEnumerable<CondaFeedPackageVersions_Extended> EnumerateRows(int feedId, PackageNameId nameId = null, string version = null, DB.Context db = null)
            {
                return (db ?? DB.Context.Default).Conda_GetPackages((int?)feedId, nameId?.Name, version);
            }
            public static CondaFeedPackageVersions_Extended GetRow(int feedId, PackageVersionId id, DB.Context db = null)
            {
                return (db ?? DB.Context.Default).Conda_GetPackageVersion((int?)feedId, id.Id, id.Name.Type, id.Name.Group, id.Name.Name, id.Version, id.Qualifier);
            }
            public string GetSubdir() => this.GetPUrl().Qualifier["subdir"];
            public YNIndicator? Allow_Indicator { get; set; }
            public int Build_Number { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public YNIndicator? Deprecated_Indicator { get; set; }
            public string DeprecationReason_Text { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public string FileName_Text { get; set; }
            public byte[] Hash_MD5_Bytes { get; set; }
            public byte[] Hash_SHA1_Bytes { get; set; }
            public byte[] Hash_SHA256_Bytes { get; set; }
            public byte[] Hash_SHA512_Bytes { get; set; }
            public int? Icon_Size { get; set; }
            public byte[] IconHash_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public byte[] Manifest_Bytes { get; set; }
            public string Origin_Url { get; set; }
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public long Package_Size { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public string PublishedBy_User_Name { get; set; }
            public string Qualifier_Text { get; set; }
            public long Total_Download_Count { get; set; }
        }
        public class NuGetFeedPackageVersions_Extended : IFeedInfo, IPackageVersionTable<NuGetFeedPackageVersions_Extended>, IPackageVersionTable, IPackageVersionId
        {
            public static IEnumerable<NuGetFeedPackageVersions_Extended> EnumerateLatestVersionRows(int feedId, bool stableOnly = false, string searchTerm = null, DB.Context db = null)
            {
                var rows = stableOnly ? (db ?? DB.Context.Default).NuGet_GetLatestStablePackages(feedId) : (db ?? DB.Context.Default).NuGet_GetLatestPackages(feedId);
                if (!string.IsNullOrWhiteSpace(searchTerm))
                    rows = rows.Where(p => p.Package_Name.Contains(searchTerm, StringComparison.OrdinalIgnoreCase));
                return rows;
            }
            public static IEnumerable<NuGetFeedPackageVersions_Extended> EnumerateRows(int feedId, PackageNameId nameId = null, string version = null, DB.Context db = null)
            {
                if (nameId != null)
                {
                    var allRows = (db ?? DB.Context.Default).NuGet_GetPackage((int?)feedId, nameId?.Name, version);
                    if (string.IsNullOrEmpty(version))
                        return allRows;
                    var exactRow = allRows.FirstOrDefault();
                    if (exactRow != null)
                        return [exactRow];
                    var parsedVersion = PackageVersion<NuGetVersion>.Parse(version, null);
                    return (db ?? DB.Context.Default).NuGet_GetPackage((int?)feedId, nameId?.Name, null)
                        .Where(v => PackageVersion<NuGetVersion>.Parse(v.Package_Version, null) == parsedVersion);
                }
                else
                {
                    return (db ?? DB.Context.Default).NuGet_GetPackages((int?)feedId, null);
                }
            }
            public static NuGetFeedPackageVersions_Extended GetRow(int feedId, PackageVersionId id, DB.Context db = null)
            {
                return EnumerateRows(feedId, id.Name, id.Version, db).FirstOrDefault();
            }
            public bool IsDeprecated => (bool)this.Deprecated_Indicator.GetValueOrDefault();
            public YNIndicator? Allow_Indicator { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public YNIndicator? Deprecated_Indicator { get; set; }
            public string DeprecationReason_Text { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public string FileName_Text { get; set; }
            public byte[] Hash_MD5_Bytes { get; set; }
            public byte[] Hash_SHA1_Bytes { get; set; }
            public byte[] Hash_SHA256_Bytes { get; set; }
            public byte[] Hash_SHA512_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator LatestAbsoluteVersion_Indicator { get; set; }
            public YNIndicator LatestStableVersion_Indicator { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public byte[] Manifest_Bytes { get; set; }
            public string Origin_Url { get; set; }
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public long Package_Size { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public string PublishedBy_User_Name { get; set; }
            public string Qualifier_Text { get; set; }
            public YNIndicator Source_Indicator { get; set; }
            public YNIndicator Symbols_Indicator { get; set; }
            public string TargetFrameworks_Text { get; set; }
            public long Total_Download_Count { get; set; }
        }
        public class UniversalFeedPackageVersions_Extended : IFeedInfo, IPackageVersionTable<UniversalFeedPackageVersions_Extended>, IPackageVersionTable, IPackageVersionId
        {

            static IEnumerable<UniversalFeedPackageVersions_Extended> IPackageVersionTable<UniversalFeedPackageVersions_Extended>.EnumerateLatestVersionRows(int feedId, bool stableOnly, string searchTerm, DB.Context db)
            {
                return (db ?? DB.Context.Default).Universal_GetLatestPackageVersions((int?)feedId, (YNIndicator)stableOnly, searchTerm);
            }

            static IEnumerable<UniversalFeedPackageVersions_Extended> IPackageVersionTable<UniversalFeedPackageVersions_Extended>.EnumerateRows(int feedId, PackageNameId nameId, string version, DB.Context db)
            {
                return (db ?? DB.Context.Default).Universal_GetPackageVersions((int?)feedId, AH.CoalesceString(nameId?.Group, "*"), nameId?.Name, version);
            }

            static UniversalFeedPackageVersions_Extended IPackageVersionTable<UniversalFeedPackageVersions_Extended>.GetRow(int feedId, PackageVersionId id, DB.Context db)
            {
                return (db ?? DB.Context.Default).Universal_GetPackageVersion((int?)feedId, id.Id, id.Name.Type, id.Name.Group, id.Name.Name, id.Version, id.Qualifier);
            }
            public YNIndicator? Allow_Indicator { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public DateTime? Constructed_Date { get; set; }
            public YNIndicator? Deprecated_Indicator { get; set; }
            public string DeprecationReason_Text { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public string FileName_Text { get; set; }
            public byte[] Hash_MD5_Bytes { get; set; }
            public byte[] Hash_SHA1_Bytes { get; set; }
            public byte[] Hash_SHA256_Bytes { get; set; }
            public byte[] Hash_SHA512_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public byte[] Manifest_Bytes { get; set; }
            public string Origin_Url { get; set; }
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public long Package_Size { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public string PackageGroup_Name_Lower { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public string PublishedBy_User_Name { get; set; }
            public string Qualifier_Text { get; set; }
            public long Total_Download_Count { get; set; }
            public YNIndicator Virtual_Indicator { get; set; }
        }
        public class DashboardFeeds : IFeedInfo
        {
            public YNIndicator Active_Indicator { get; set; }
            public long? Cache_Size { get; set; }
            public YNIndicator ErrorsDetected_Indicator { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public long? Feed_Size { get; set; }
            public string FeedConfiguration_Xml { get; set; }
            public required string FeedType_Name { get; set; }
            public int? Package_Count { get; set; }
            public long? Package_Download_Count { get; set; }
            public int? Version_Count { get; set; }
            public YNIndicator WarningsDetected_Indicator { get; set; }
        }
        public class DashboardPackages_Latest : IFeedInfo
        {
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public string Group_Id { get; set; }
            public required string Package_Id { get; set; }
            public DateTime? Published_Date { get; set; }
            public required string Version_Text { get; set; }
        }
        public class ScheduledTasks_Extended : IFeedInfo
        {
            int IFeedInfo.Feed_Id => this.Feed_Id.GetValueOrDefault();
            public YNIndicator Active_Indicator { get; set; }
            public string Connector_FeedType_Name { get; set; }
            public int? Connector_Id { get; set; }
            public string Connector_Name { get; set; }
            public string Connector_Url { get; set; }
            public required string CronExpression_Text { get; set; }
            public YNIndicator? Feed_Active_Indicator { get; set; }
            public int? Feed_Id { get; set; }
            public string Feed_Name { get; set; }
            public string FeedType_Name { get; set; }
            public int? LastExecution_Id { get; set; }
            public string LastExecution_RunState_Code { get; set; }
            public DateTime? LastExecution_Start_Date { get; set; }
            public string LastExecution_Status_Code { get; set; }
            public int ScheduledTask_Id { get; set; }
            public required string ScheduledTaskType_Code { get; set; }
        }
        public class AssessmentTypes
        {
            public CVSSRange? AutoAssessRange => !CVSSRange.TryParse(this.AutoAssess_CVSS_Range, out var result) ? null : result;
            public int AssessmentType_Id { get; set; }
            public required string AssessmentType_Name { get; set; }
            public string AutoAssess_CVSS_Range { get; set; }
            public YNIndicator BlockDownload_Indicator { get; set; }
            public int? Custom_Color { get; set; }
            public int? Expiration_Days { get; set; }
            public required string Severity_Code { get; set; }
        }
        public class Projects
        {
            public Privobex.AlreFen.Projects.ProjectConfiguration GetConfiguration() => Privobex.AlreFen.Projects.ProjectConfiguration.FromData(this);
            public string Project_Configuration { get; set; }
            public string Project_Description { get; set; }
            public int Project_Id { get; set; }
            public required string Project_Name { get; set; }
            public string Project_Owner { get; set; }
        }
        public class FeedPackageVersions_WithAnalysis : IPackageVersionId
        {
            public YNIndicator? Allow_Indicator { get; set; }
            public DateTime? Analysis_Date { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public YNIndicator? Deprecated_Indicator { get; set; }
            public string DeprecationReason_Text { get; set; }
            public string Detail_Text { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public string Qualifier_Text { get; set; }
            public string Result_Code { get; set; }
        }
        public class FeedPackageVersions_Retention : IPackageVersionId
        {
            public YNIndicator Cached_Indicator { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public YNIndicator HasUsageData_Indicator { get; set; }
            public DateTime? LastAnalyzed_Date { get; set; }
            public DateTime LastUsed_Date { get; set; }
            public required string Package_Name { get; set; }
            public long Package_Size { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public string Qualifier_Text { get; set; }
            public DateTime? Usage_LatestRemoved_Date { get; set; }
            public YNIndicator? UsedByActiveBuild_Indicator { get; set; }
        }
        public class DockerImages_Packages : IPackageVersionId
        {
            public required string DatabasePath_Text { get; set; }
            public int DockerImage_Id { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public string Qualifier_Text { get; set; }
        }
        public class FeedReplications
        {
            private readonly Lazy<ReplicationConfiguration> config;
            public FeedReplications()
            {
                this.config = new Lazy<ReplicationConfiguration>(this.GetConfig);
            }
            public ReplicationConfiguration Configuration => this.config.Value;
            private ReplicationConfiguration GetConfig()
            {
                if(!string.IsNullOrWhiteSpace(this.FeedReplication_Configuration) && Privobex.Serialization.Persistence.TryDeserializeFromPersistedObjectXml<ReplicationConfiguration>(this.FeedReplication_Configuration, out var result, false))
                    return result;
                return null;
            }
            public YNIndicator Draft_Indicator { get; set; }
            public string FeedReplication_Configuration { get; set; }
            public int FeedReplication_Id { get; set; }
            public DateTime? LastRun_Date { get; set; }
            public required string ModifiedBy_User { get; set; }
            public DateTime ModifiedOn_Date { get; set; }
        }
        public class ProjectBuildSboms
        {
            private readonly Lazy<CycloneDX.Models.Bom> bom;
            public ProjectBuildSboms()
            {
                this.bom = new Lazy<CycloneDX.Models.Bom>(GetBom);
            }
            public CycloneDX.Models.Bom Bom => this.bom.Value;
            private CycloneDX.Models.Bom GetBom()
            {
                if (this.OriginalSbom_Bytes == null || this.OriginalSbom_Bytes.Length == 0)
                    return null;
                using (var ms = new MemoryStream(this.OriginalSbom_Bytes, writable: false))
                using (var sr = new System.IO.Compression.BrotliStream(ms, System.IO.Compression.CompressionMode.Decompress))
                {
                    return this.Format_Code switch
                    {
                        "X" => CycloneDX.Xml.Serializer.Deserialize(sr),
                        "J" => CycloneDX.Json.Serializer.DeserializeAsync(sr).GetAwaiter().GetResult(),
                        _ => null
                    };
                }
            }
            public required string Format_Code { get; set; }
            public required byte[] OriginalSbom_Bytes { get; set; }
            public int ProjectBuild_Id { get; set; }
            public int ProjectBuildSbom_Id { get; set; }
            public DateTime Upload_Date { get; set; }
        }
        public class ProjectBuildStages
        {
            private Privobex.AlreFen.Projects.BuildStageConfiguration config;
            public Privobex.AlreFen.Projects.BuildStageConfiguration Configuration => this.config ?? (this.config = (Privobex.Serialization.Persistence.TryDeserializeFromPersistedObjectXml<Privobex.AlreFen.Projects.BuildStageConfiguration>(this.ProjectBuildStage_Configuration, out var c, true) ? c : null) ?? new Privobex.AlreFen.Projects.BuildStageConfiguration());
            public string ProjectBuildStage_Configuration { get; set; }
            public int ProjectBuildStage_Id { get; set; }
            public required string ProjectBuildStage_Name { get; set; }
        }
        public class ProjectBuilds_Extended
        {
            private Privobex.AlreFen.Projects.ProjectReleaseConfiguration config;
            public Privobex.AlreFen.Projects.ProjectReleaseConfiguration Configuration => this.config ?? (this.config = (Privobex.Serialization.Persistence.TryDeserializeFromPersistedObjectXml<Privobex.AlreFen.Projects.ProjectReleaseConfiguration>(this.ProjectBuild_Configuration, out var c, true) ? c : null) ?? new Privobex.AlreFen.Projects.ProjectReleaseConfiguration());
            public required string Build_Number { get; set; }
            public required string BuildStatus_Code { get; set; }
            public DateTime Created_Date { get; set; }
            public int IssueCount { get; set; }
            public DateTime? LastAnalyzed_Date { get; set; }
            public string LastAnalyzed_Result_Code { get; set; }
            public int LicenseCount { get; set; }
            public int PackageCount { get; set; }
            public string Project_Description { get; set; }
            public int Project_Id { get; set; }
            public required string Project_Name { get; set; }
            public string ProjectBuild_Configuration { get; set; }
            public int ProjectBuild_Id { get; set; }
            public required string ProjectBuildStage_Name { get; set; }
            public string Release_Number { get; set; }
            public int Unresolved_Issue_Count { get; set; }
            public DateTime Updated_Date { get; set; }
            public int Vulnerability_Count { get; set; }
        }
        public class PgvdVulnerabilities_Extended : IComparable<PgvdVulnerabilities_Extended>, IEqualityComparer<PgvdVulnerabilities_Extended>
        {
            public int CompareTo(PgvdVulnerabilities_Extended other) => this.PgvdId_Text.CompareTo(other.PgvdId_Text);
            bool IEqualityComparer<PgvdVulnerabilities_Extended>.Equals(PgvdVulnerabilities_Extended x, PgvdVulnerabilities_Extended y) => x.PgvdId_Text == y.PgvdId_Text;
            int IEqualityComparer<PgvdVulnerabilities_Extended>.GetHashCode(PgvdVulnerabilities_Extended obj) => obj.PgvdId_Text.GetHashCode();
            public Privobex.Security.Scoring.CvssScore CvssScore => Privobex.Security.Scoring.CvssScore.TryParse(this.CVSSScore_Text, out var score) ? score : null;

            public string AssessedBy_User_Name { get; set; }
            public DateTime? Assessment_Date { get; set; }
            public YNIndicator AssessmentOverridden_Indicator { get; set; }
            public int? AssessmentType_Id { get; set; }
            public string AssessmentType_Name { get; set; }
            public string AutoAssess_CVSS_Range { get; set; }
            public YNIndicator? BlockDownload_Indicator { get; set; }
            public int? Custom_Color { get; set; }
            public string CveId_Text { get; set; }
            public string CVSSScore_Csv { get; set; }
            public string CVSSScore_Text { get; set; }
            public string Details_Text { get; set; }
            public required string Ecosystem_Name { get; set; }
            public DateTime? Expiry_Date { get; set; }
            public required string External_Id { get; set; }
            public DateTime Modified_Date { get; set; }
            public int Pgvd_Id { get; set; }
            public int? PgvdAssessments_Id { get; set; }
            public string PgvdId_Text { get; set; }
            public DateTime? Published_Date { get; set; }
            public decimal? Score { get; set; }
            public string ScoreSeverity_Text { get; set; }
            public string Severity_Code { get; set; }
            public string Summary_Text { get; set; }
            public DateTime? Withdrawn_Date { get; set; }
        }
        public class PgvdPackageNames_Extended : IPackageNameId
        {
            public Privobex.Security.AffectedVersionRange AffectedVersions => Privobex.Security.AffectedVersionRange.Parse(this.AffectedVersions_Text ?? "*");
            public string AffectedVersions_Text { get; set; }
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public string PackageGroup_Name { get; set; }
            public string PackageGroup_Name_Lower { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int Pgvd_Id { get; set; }
        }
        public class RMetadataPackageVersions_Extended : IPackageNameId
        {
            public DateTime LastSearch_Date { get; set; }
            public required string LastSearchResult_Code { get; set; }
            public required string Latest_Version { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public Persisted<Privobex.AlreFen.RMetadata.RPackageInfo>? PackageInfo_Configuration { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int RMetadataProvider_Id { get; set; }
        }
        public class PackageNameIds : IPackageNameId
        {
            public required string Package_Name { get; set; }
            public required string Package_Name_Lower { get; set; }
            public string PackageGroup_Name { get; set; }
            public string PackageGroup_Name_Lower { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
        }
        public class LicensePackageNameIds_Extended : IPackageNameId
        {
            public int License_Id { get; set; }
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public string PackageGroup_Name { get; set; }
            public string PackageGroup_Name_Lower { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
        }
        public class PackageVersionIds_Extended : IPackageVersionId
        {
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public string PackageGroup_Name_Lower { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public string Qualifier_Text { get; set; }
        }
        public class ProjectBuildPackages_Extended : IPackageVersionId
        {
            public DateTime? Analysis_Date { get; set; }
            public required string Build_Number { get; set; }
            public string Detail_Text { get; set; }
            public DateTime? LastAnalyzed_Date { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public int Project_Id { get; set; }
            public required string Project_Name { get; set; }
            public int ProjectBuild_Id { get; set; }
            public string Qualifier_Text { get; set; }
            public string Release_Number { get; set; }
            public required string Result_Code { get; set; }
        }
        public class ProjectIssues_Extended : IPackageVersionId
        {
            int IPackageVersionId.PackageVersion_Id => this.PackageVersion_Id.GetValueOrDefault();
            public string Build_Number { get; set; }
            public DateTime CreatedOn_Date { get; set; }
            public string Detail_Text { get; set; }
            public int Issue_Sequence { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int? PackageVersion_Id { get; set; }
            public int Project_Id { get; set; }
            public required string Project_Name { get; set; }
            public string Project_Owner { get; set; }
            public int? ProjectBuild_Id { get; set; }
            public string Qualifier_Text { get; set; }
            public string Release_Number { get; set; }
            public DateTime? ResolvedOn_Date { get; set; }
        }
        public class LicensePackageVersionIds_Extended : IPackageVersionId
        {
            public int License_Id { get; set; }
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public string PackageGroup_Name_Lower { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public string Qualifier_Text { get; set; }
        }
        public class LicenseFiles
        {
            private readonly Lazy<HexString> hash;
            public LicenseFiles()
            {
                this.hash = new Lazy<HexString>(() => new HexString(this.File_Hash_Bytes));
            }
            public HexString FileHash => this.hash.Value;
            public required byte[] File_Contents_Bytes { get; set; }
            public required string File_Description_Text { get; set; }
            public required byte[] File_Hash_Bytes { get; set; }
            public int License_Id { get; set; }
        }
        public class ApiKeyAccessLogs
        {
            public required string ApiKey_Text { get; set; }
            public int ApiKeyAccessLog_Id { get; set; }
            public byte[] Request_Body { get; set; }
            public DateTime Request_Date { get; set; }
            public required string Request_Ip_Address { get; set; }
            public required string Request_Method { get; set; }
            public required string Request_Url { get; set; }
            public byte[] Response_Body { get; set; }
            public int Response_StatusCode { get; set; }
        }
        public class ApkFeedPackageVersions
        {
            public byte[] Checksum_Bytes { get; set; }
            public int Feed_Id { get; set; }
            public int PackageVersion_Id { get; set; }
        }
        public class AssetDirectories
        {
            public YNIndicator Active_Indicator { get; set; }
            public YNIndicator? AllowNoncompliant_Indicator { get; set; }
            public YNIndicator? AllowUnassessedVulnerabilities_Indicator { get; set; }
            public YNIndicator? AllowUnknownLicenses_Indicator { get; set; }
            public YNIndicator Cache_Connectors_Indicator { get; set; }
            public string DropPath_Text { get; set; }
            public string Feed_Description { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public string FeedConfiguration_Xml { get; set; }
            public int? FeedGroup_Id { get; set; }
            public string FeedPathOverride_Text { get; set; }
            public int? FeedState_Number { get; set; }
            public required string FeedType_Name { get; set; }
            public DateTime? Last_Modified_Date { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public DateTime? LastPackageUpdate_Date { get; set; }
            public DateTime? LastPolicyUpdate_Date { get; set; }
            public DateTime? LastSync_Date { get; set; }
            public string PackageStoreConfiguration_Xml { get; set; }
            public string ReplicationConfiguration_Xml { get; set; }
            public int? Total_AssetItem_Count { get; set; }
            public long? Total_AssetItem_Size { get; set; }
        }
        public class AssetItemMetadata
        {
            public int AssetItem_Id { get; set; }
            public bool IncludeInResponseHeader_Boolean { get; set; }
            public required string Key_Name { get; set; }
            public required string Value_Text { get; set; }
        }
        public class AssetItemOldVersions
        {
            public int AssetItem_Id { get; set; }
            public long AssetItem_Size { get; set; }
            public int AssetItemOldVersion_Id { get; set; }
            public DateTime Deleted_Date { get; set; }
            public required string DeletedBy_User_Name { get; set; }
            public DateTime Modified_Date { get; set; }
            public string ModifiedBy_User_Name { get; set; }
            public required byte[] SHA256Hash_Bytes { get; set; }
        }
        public class AssetItems
        {
            public int AssetItem_Id { get; set; }
            public string AssetItem_Lower_Name { get; set; }
            public required string AssetItem_Name { get; set; }
            public long? AssetItem_Size { get; set; }
            public string CacheConfiguration_XML { get; set; }
            public string ContentType_Text { get; set; }
            public DateTime Created_Date { get; set; }
            public string CreatedBy_User_Name { get; set; }
            public DateTime? Deleted_Date { get; set; }
            public YNIndicator Directory_Indicator { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public byte[] MD5Hash_Bytes { get; set; }
            public DateTime? Modified_Date { get; set; }
            public string ModifiedBy_User_Name { get; set; }
            public int? Parent_AssetItem_Id { get; set; }
            public byte[] SHA1Hash_Bytes { get; set; }
            public byte[] SHA256Hash_Bytes { get; set; }
            public byte[] SHA512Hash_Bytes { get; set; }
        }
        public class AssetItems_Extended
        {
            public int AssetItem_Id { get; set; }
            public string AssetItem_Lower_Name { get; set; }
            public required string AssetItem_Name { get; set; }
            public long? AssetItem_Size { get; set; }
            public string CacheConfiguration_XML { get; set; }
            public string ContentType_Text { get; set; }
            public DateTime Created_Date { get; set; }
            public string CreatedBy_User_Name { get; set; }
            public DateTime? Deleted_Date { get; set; }
            public YNIndicator Directory_Indicator { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public byte[] MD5Hash_Bytes { get; set; }
            public DateTime? Modified_Date { get; set; }
            public string ModifiedBy_User_Name { get; set; }
            public int? Parent_AssetItem_Id { get; set; }
            public byte[] SHA1Hash_Bytes { get; set; }
            public byte[] SHA256Hash_Bytes { get; set; }
            public byte[] SHA512Hash_Bytes { get; set; }
        }
        public class AssetItems_SearchResults
        {
            public int AssetItem_Id { get; set; }
            public string AssetItem_Lower_Name { get; set; }
            public required string AssetItem_Name { get; set; }
            public long? AssetItem_Size { get; set; }
            public string CacheConfiguration_XML { get; set; }
            public required string Canonical_AssetItem_Path { get; set; }
            public string ContentType_Text { get; set; }
            public DateTime Created_Date { get; set; }
            public string CreatedBy_User_Name { get; set; }
            public DateTime? Deleted_Date { get; set; }
            public YNIndicator Directory_Indicator { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public string Inhereted_CacheConfiguration_Xml { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public byte[] MD5Hash_Bytes { get; set; }
            public DateTime? Modified_Date { get; set; }
            public string ModifiedBy_User_Name { get; set; }
            public int? Parent_AssetItem_Id { get; set; }
            public byte[] SHA1Hash_Bytes { get; set; }
            public byte[] SHA256Hash_Bytes { get; set; }
            public byte[] SHA512Hash_Bytes { get; set; }
        }
        public class BowerPackages
        {
            public int Feed_Id { get; set; }
            public int Hit_Count { get; set; }
            public DateTime? LastRequested_Date { get; set; }
            public required string Package_Name { get; set; }
            public required string Repository_Url { get; set; }
        }
        public class ChunkedUploadParts
        {
            public DateTime Completed_Date { get; set; }
            public int Feed_Id { get; set; }
            public int Part_Index { get; set; }
            public long Part_Size { get; set; }
            public required string Upload_Id { get; set; }
        }
        public class ChunkedUploads
        {
            public byte[] AdditionalData_Bytes { get; set; }
            public long? BytesReceived_Count { get; set; }
            public long Expected_Length { get; set; }
            public int Feed_Id { get; set; }
            public DateTime? LatestChunkReceived_Date { get; set; }
            public long Part_Size { get; set; }
            public int? PartsReceived_Count { get; set; }
            public DateTime Started_Date { get; set; }
            public required string Upload_Id { get; set; }
        }
        public class ClusterNodes2
        {
            public int ClusterNode_Id { get; set; }
            public DateTime LastUpdated_Date { get; set; }
            public YNIndicator Live_Indicator { get; set; }
            public string MessengerEndpointAddress_Text { get; set; }
            public string Node_Configuration { get; set; }
            public required string Node_Name { get; set; }
            public required string NodeType_Code { get; set; }
            public YNIndicator Primary_Indicator { get; set; }
        }
        public class CondaFeedPackageVersions
        {
            public int Build_Number { get; set; }
            public int Feed_Id { get; set; }
            public int? Icon_Size { get; set; }
            public byte[] IconHash_Bytes { get; set; }
            public int PackageVersion_Id { get; set; }
        }
        public class CondaPackages
        {
            public required string ArchiveType_Code { get; set; }
            public int Build_Number { get; set; }
            public required string Build_Text { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public int CondaPackage_Id { get; set; }
            public string Description_Text { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public int? Icon_Size { get; set; }
            public byte[] IconHash_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator Latest_Indicator { get; set; }
            public required byte[] MD5Hash_Bytes { get; set; }
            public required byte[] Metadata_Bytes { get; set; }
            public required string Package_Name { get; set; }
            public long Package_Size { get; set; }
            public DateTime Published_Date { get; set; }
            public required byte[] SHA1Hash_Bytes { get; set; }
            public required byte[] SHA256Hash_Bytes { get; set; }
            public required string Subdir_Name { get; set; }
            public string Summary_Text { get; set; }
            public required string Version_Text { get; set; }
        }
        public class Configuration
        {
            public required string Key_Name { get; set; }
            public required string Value_Text { get; set; }
        }
        public class ConnectorIndexFiles
        {
            public int Connector_Id { get; set; }
            public string LastStatus_Text { get; set; }
            public YNIndicator Locked_Indicator { get; set; }
            public required string Machine_Name { get; set; }
            public DateTime Updated_Date { get; set; }
        }
        public class ConnectorResponses
        {
            public int Connector_Id { get; set; }
            public int ConnectorResponse_Id { get; set; }
            public required byte[] Content_Bytes { get; set; }
            public int Content_Length { get; set; }
            public required string Content_Type { get; set; }
            public DateTime LastUsed_Date { get; set; }
            public DateTime Populated_Date { get; set; }
            public int Request_Count { get; set; }
            public required byte[] Request_Hash { get; set; }
            public required byte[] Request_Url { get; set; }
        }
        public class ConnectorResponses_Slim
        {
            public int Connector_Id { get; set; }
            public int ConnectorResponse_Id { get; set; }
            public int Content_Length { get; set; }
            public required string Content_Type { get; set; }
            public DateTime LastUsed_Date { get; set; }
            public DateTime Populated_Date { get; set; }
            public int Request_Count { get; set; }
            public required byte[] Request_Hash { get; set; }
            public required byte[] Request_Url { get; set; }
        }
        public class Connectors
        {
            public int Connector_Id { get; set; }
            public required string Connector_Name { get; set; }
            public required string Connector_Url { get; set; }
            public string ConnectorConfiguration_Xml { get; set; }
            public required string FeedType_Name { get; set; }
            public DateTime? IndexUpdated_Date { get; set; }
            public DateTime? LastTest_Date { get; set; }
            public long? Package_Count { get; set; }
            public required string Status_Code { get; set; }
        }
        public class ContainerUsage
        {
            public int Container_Id { get; set; }
            public required string Container_Name { get; set; }
            public required string ContainerStatus_Code { get; set; }
            public DateTime Created_Date { get; set; }
            public string Details_Url { get; set; }
            public required string Image_Id { get; set; }
            public int PackageContainerScanner_Id { get; set; }
            public required string Server_Name { get; set; }
            public DateTime Updated_Date { get; set; }
        }
        public class Credentials
        {
            public YNIndicator AllowFunctionAccess_Indicator { get; set; }
            public required string Configuration_Xml { get; set; }
            public int Credential_Id { get; set; }
            public required string Credential_Name { get; set; }
            public string CredentialType_Name { get; set; }
        }
        public class CustomLanguages
        {
            public YNIndicator Active_Indicator { get; set; }
            public required string Culture_Name { get; set; }
            public int CustomLanguage_Id { get; set; }
            public required string CustomLanguage_Xml { get; set; }
            public required string Language_Name { get; set; }
        }
        public class CustomLanguages_Extended
        {
            public YNIndicator Active_Indicator { get; set; }
            public required string Culture_Name { get; set; }
            public int CustomLanguage_Id { get; set; }
            public required string CustomLanguage_Xml { get; set; }
            public required string Language_Name { get; set; }
        }
        public class CustomLanguages_Slim
        {
            public YNIndicator Active_Indicator { get; set; }
            public required string Culture_Name { get; set; }
            public int CustomLanguage_Id { get; set; }
            public required string Language_Name { get; set; }
        }
        public class DashboardPackages_Largest
        {
            public int Feed_Id { get; set; }
            public string Group_Id { get; set; }
            public required string Latest_Version { get; set; }
            public required string Package_Id { get; set; }
            public string Package_Name { get; set; }
            public long? Total_Downloads { get; set; }
            public long? Total_Size { get; set; }
        }
        public class DatabaseInfo_Extended
        {
            public string Collation_Name { get; set; }
            public required string Database_Name { get; set; }
            public int? IsAutoUpdateStatsOn { get; set; }
            public int? IsReadCommittedSnapshotOn { get; set; }
            public int? RecoveryModel { get; set; }
            public string RecoveryModelDesc_Text { get; set; }
            public string ServerVersion_Text { get; set; }
        }
        public class DebianPackages
        {
            public required string Architecture_Name { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public required string Component_Name { get; set; }
            public int DebianPackage_Id { get; set; }
            public string Description_Text { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public required string Package_Name { get; set; }
            public long? Package_Size { get; set; }
            public byte[] PackageMetadata_Bytes { get; set; }
            public byte[] PackageSha256_Bytes { get; set; }
            public byte[] PackageSha512_Bytes { get; set; }
            public DateTime Published_Date { get; set; }
            public required string Version_Text { get; set; }
        }
        public class DeletedPackages
        {
            public DateTime DeletedOn_Date { get; set; }
            public int Feed_Id { get; set; }
            public required byte[] File_Type { get; set; }
            public required byte[] Group_Name { get; set; }
            public required byte[] Package_Name { get; set; }
            public required byte[] Version_Text { get; set; }
        }
        public class DeletedPackages23
        {
            public DateTime DeletedOn_Date { get; set; }
            public int Feed_Id { get; set; }
            public int PackageVersion_Id { get; set; }
        }
        public class Docker_Diffs
        {
            public required string DiffType_Code { get; set; }
            public required string Item_Name { get; set; }
            public DateTime? Modified_Date { get; set; }
            public string Scope_Name { get; set; }
        }
        public class DockerBlobInfos
        {
            public required string BlobInfo_Configuration { get; set; }
            public int DockerBlob_Id { get; set; }
        }
        public class DockerBlobPackages
        {
            public required string DatabasePath_Text { get; set; }
            public int DockerBlob_Id { get; set; }
            public int PackageVersion_Id { get; set; }
        }
        public class DockerBlobs_Extended
        {
            public required string Blob_Digest { get; set; }
            public long Blob_Size { get; set; }
            public string BlobInfo_Configuration { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public int DockerBlob_Id { get; set; }
            public int Download_Count { get; set; }
            public int? Feed_Id { get; set; }
            public DateTime? LastRequested_Date { get; set; }
            public DateTime? LastScan_Date { get; set; }
            public string MediaType_Name { get; set; }
        }
        public class DockerBlobs_Usage
        {
            public required string Blob_Digest { get; set; }
            public int DockerBlob_Id { get; set; }
            public int DockerImage_Id { get; set; }
            public int DockerRepository_Id { get; set; }
            public int Feed_Id { get; set; }
            public required string Image_Digest { get; set; }
            public required string Repository_Name { get; set; }
        }
        public class DockerBlobUploads
        {
            public byte[] AdditionalData_Bytes { get; set; }
            public long BytesReceived_Count { get; set; }
            public int DockerBlobUpload_Id { get; set; }
            public int? Feed_Id { get; set; }
            public byte[] HashState_Bytes { get; set; }
            public DateTime LatestChunkReceived_Date { get; set; }
            public required string Upload_Id { get; set; }
        }
        public class DockerImageAnalyses
        {
            public DateTime Analysis_Date { get; set; }
            public string Detail_Text { get; set; }
            public int DockerImage_Id { get; set; }
            public required string Result_Code { get; set; }
        }
        public class DockerImageLayers
        {
            public int DockerBlob_Id { get; set; }
            public int DockerImage_Id { get; set; }
            public int Layer_Sequence { get; set; }
        }
        public class DockerImageLayers_Extended
        {
            public required string Blob_Digest { get; set; }
            public long Blob_Size { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public int DockerBlob_Id { get; set; }
            public int DockerImage_Id { get; set; }
            public int DockerRepository_Id { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public DateTime? LastRequested_Date { get; set; }
            public int Layer_Sequence { get; set; }
            public string MediaType_Name { get; set; }
            public required string Repository_Name { get; set; }
        }
        public class DockerImages
        {
            public YNIndicator Cached_Indicator { get; set; }
            public string Canonical_Tag_Name { get; set; }
            public int? ContainerConfigBlob_Id { get; set; }
            public int DockerImage_Id { get; set; }
            public int DockerRepository_Id { get; set; }
            public int Download_Count { get; set; }
            public required string Image_Digest { get; set; }
            public string ImageType_Code { get; set; }
            public DateTime? LastDownload_Date { get; set; }
            public required byte[] ManifestJson_Bytes { get; set; }
            public DateTime Published_Date { get; set; }
        }
        public class DockerImages_PotentialBaseImages
        {
            public int Base_DockerImage_Id { get; set; }
            public int Base_Feed_Id { get; set; }
            public required string Base_Image_Digest { get; set; }
            public required string Base_Repository_Name { get; set; }
            public int DockerImage_Id { get; set; }
            public required string Image_Digest { get; set; }
            public int? Max_LayerMatch_Sequence { get; set; }
            public required string Repository_Name { get; set; }
        }
        public class DockerImages_Retention
        {
            public YNIndicator Cached_Indicator { get; set; }
            public int DockerImage_Id { get; set; }
            public int DockerRepository_Id { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public YNIndicator? HasActiveUsage_Indicator { get; set; }
            public required string Image_Digest { get; set; }
            public long? Image_Size { get; set; }
            public DateTime? LastUsed_Date { get; set; }
            public required byte[] ManifestJson_Bytes { get; set; }
            public required string Repository_Name { get; set; }
            public DateTime? Usage_LatestRemoved_Date { get; set; }
        }
        public class DockerImageStats_ForPublishing
        {
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Image_Digest { get; set; }
            public DateTime? LastDownload_Date { get; set; }
        }
        public class DockerRepositories
        {
            public int DockerRepository_Id { get; set; }
            public int Feed_Id { get; set; }
            public string FullDescription_Text { get; set; }
            public DateTime? Modified_Date { get; set; }
            public required string Repository_Name { get; set; }
            public string RepositoryIcon_Url { get; set; }
            public string ShortDescription_Text { get; set; }
        }
        public class DockerRepositories_Slim
        {
            public int DockerRepository_Id { get; set; }
            public int Feed_Id { get; set; }
            public DateTime? Modified_Date { get; set; }
            public required string Repository_Name { get; set; }
        }
        public class DockerRepositoryTags
        {
            public string Comments_Text { get; set; }
            public DateTime? Created_Date { get; set; }
            public string CreatedBy_User_Name { get; set; }
            public int DockerImage_Id { get; set; }
            public int DockerRepository_Id { get; set; }
            public required string Tag_Name { get; set; }
        }
        public class DockerRepositoryTags_Retention
        {
            public int DockerImage_Id { get; set; }
            public int DockerRepository_Id { get; set; }
            public int Feed_Id { get; set; }
            public YNIndicator ReferencedByHelmChart_Indicator { get; set; }
            public required string Tag_Name { get; set; }
        }
        public class DockerRepositoryTags_Slim
        {
            public string Comments_Text { get; set; }
            public DateTime? Created_Date { get; set; }
            public int DockerImage_Id { get; set; }
            public int Feed_Id { get; set; }
            public required string Tag_Name { get; set; }
        }
        public class EdgeNodeDockerImageStats
        {
            public int DockerImage_Id { get; set; }
            public long Download_Count { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public int ReplicationClient_Id { get; set; }
        }
        public class EdgeNodePackageVersionStats
        {
            public long Download_Count { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public int PackageVersion_Id { get; set; }
            public int ReplicationClient_Id { get; set; }
        }
        public class EdgeNodePackageVersionStats_Extended
        {
            public string Client_Name { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public string InstanceCategory_Name { get; set; }
            public string InstanceSubcategory_Name { get; set; }
            public required string IPAddress_Text { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public int PackageVersion_Id { get; set; }
            public int ReplicationClient_Id { get; set; }
        }
        public class EventOccurrences
        {
            public string Details_Xml { get; set; }
            public required string Event_Code { get; set; }
            public int EventOccurrence_Id { get; set; }
            public int? Feed_Id { get; set; }
            public DateTime Occurrence_Date { get; set; }
            public int? PackageVersion_Id { get; set; }
            public required string User_Name { get; set; }
        }
        public class EventOccurrences_Users
        {
            public int? EventOccurrence_Count { get; set; }
            public required string User_Name { get; set; }
        }
        public class EventTypes
        {
            public required string Event_Code { get; set; }
            public required string Event_Description { get; set; }
        }
        public class Executions
        {
            public string CanceledBy_User_Name { get; set; }
            public DateTime? CanceledOn_Date { get; set; }
            public int? Connector_Id { get; set; }
            public required string CreatedBy_User_Name { get; set; }
            public DateTime CreatedOn_Date { get; set; }
            public DateTime? End_Date { get; set; }
            public string Execution_Configuration { get; set; }
            public int Execution_Id { get; set; }
            public required string ExecutionMode_Code { get; set; }
            public required string ExecutionRunState_Code { get; set; }
            public required string ExecutionStatus_Code { get; set; }
            public string ExecutionType_Name { get; set; }
            public int? Feed_Id { get; set; }
            public int? FeedReplication_Id { get; set; }
            public int? ScheduledTask_Id { get; set; }
            public DateTime Start_Date { get; set; }
        }
        public class Executions_Extended
        {
            public string CanceledBy_User_Name { get; set; }
            public DateTime? CanceledOn_Date { get; set; }
            public int? Connector_Id { get; set; }
            public string Connector_Name { get; set; }
            public string Connector_Url { get; set; }
            public required string CreatedBy_User_Name { get; set; }
            public DateTime CreatedOn_Date { get; set; }
            public DateTime? End_Date { get; set; }
            public string Execution_Configuration { get; set; }
            public int Execution_Id { get; set; }
            public required string ExecutionMode_Code { get; set; }
            public required string ExecutionRunState_Code { get; set; }
            public required string ExecutionStatus_Code { get; set; }
            public string ExecutionType_Name { get; set; }
            public int? Feed_Id { get; set; }
            public string Feed_Name { get; set; }
            public int? FeedReplication_Id { get; set; }
            public string FeedType_Name { get; set; }
            public int? ScheduledTask_Id { get; set; }
            public string ScheduledTaskType_Code { get; set; }
            public DateTime Start_Date { get; set; }
        }
        public class FeedAlternateNames
        {
            public required string Alternate_Feed_Name { get; set; }
            public int Feed_Id { get; set; }
        }
        public class FeedConnectors
        {
            public int Connector_Id { get; set; }
            public int Feed_Id { get; set; }
            public int Sequence_Number { get; set; }
        }
        public class FeedConnectors_Extended
        {
            public int Connector_Id { get; set; }
            public required string Connector_Name { get; set; }
            public required string Connector_Url { get; set; }
            public string ConnectorConfiguration_Xml { get; set; }
            public YNIndicator Feed_Active_Indicator { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public DateTime? IndexUpdated_Date { get; set; }
            public DateTime? LastTest_Date { get; set; }
            public long? Package_Count { get; set; }
            public int Sequence_Number { get; set; }
            public required string Status_Code { get; set; }
        }
        public class FeedGroups
        {
            public required string CreatedBy_User_Name { get; set; }
            public DateTime CreatedOn_Date { get; set; }
            public int FeedGroup_Id { get; set; }
            public required string FeedGroup_Name { get; set; }
        }
        public class FeedHealthReports
        {
            public DateTime Created_Date { get; set; }
            public YNIndicator ErrorsDetected_Indicator { get; set; }
            public int Feed_Id { get; set; }
            public required Persisted<Privobex.AlreFen.Feeds.HealthCheck.FeedHealthInfo> Report_Xml { get; set; }
            public YNIndicator WarningsDetected_Indicator { get; set; }
        }

        [Obsolete("FeedPackageAccessRules is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class FeedPackageAccessRules
        {
            public int Feed_Id { get; set; }
            public required string PackageAccessRule_Configuration { get; set; }
            public required string PackageAccessRule_Name { get; set; }
            public int Sequence_Number { get; set; }
        }
        public class FeedPackageContainerScanners
        {
            public int Feed_Id { get; set; }
            public int PackageContainerScanner_Id { get; set; }
        }

        [Obsolete("FeedPackageFilters is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class FeedPackageFilters
        {
            public int Feed_Id { get; set; }
            public required string PackageFilter_Configuration { get; set; }
            public required string PackageFilter_Name { get; set; }
            public int Sequence_Number { get; set; }
        }
        public class FeedPackages
        {
            public int Feed_Id { get; set; }
            public required string Latest_Package_Version { get; set; }
            public string LatestStable_Package_Version { get; set; }
            public int PackageName_Id { get; set; }
            public long Total_Download_Count { get; set; }
        }
        public class FeedPackages_Orphaned
        {
            public int Feed_Id { get; set; }
            public required string Package_Name { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
        }
        public class FeedPackageStats
        {
            public int Feed_Id { get; set; }
            public int PackageName_Id { get; set; }
            public long Total_Download_Count { get; set; }
        }
        public class FeedPackageVersionAnalyses
        {
            public DateTime Analysis_Date { get; set; }
            public string Detail_Text { get; set; }
            public int Feed_Id { get; set; }
            public int PackageVersion_Id { get; set; }
            public required string Result_Code { get; set; }
        }
        public class FeedPackageVersionAnalyses_Stats
        {
            public int Feed_Id { get; set; }
            public int? PackageVersion_Count { get; set; }
            public required string Result_Code { get; set; }
        }
        public class FeedPackageVersions
        {
            public YNIndicator? Allow_Indicator { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public YNIndicator? Deprecated_Indicator { get; set; }
            public string DeprecationReason_Text { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public string FileName_Text { get; set; }
            public byte[] Hash_MD5_Bytes { get; set; }
            public byte[] Hash_SHA1_Bytes { get; set; }
            public byte[] Hash_SHA256_Bytes { get; set; }
            public byte[] Hash_SHA512_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public byte[] Manifest_Bytes { get; set; }
            public string Origin_Url { get; set; }
            public long Package_Size { get; set; }
            public string PackageData_Xml { get; set; }
            public int PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public string PublishedBy_User_Name { get; set; }
        }
        public class FeedPackageVersions_ExtendedWithMaven
        {
            public YNIndicator? Allow_Indicator { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public YNIndicator? Deprecated_Indicator { get; set; }
            public string DeprecationReason_Text { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedType_Name { get; set; }
            public string FileName_Text { get; set; }
            public byte[] Hash_MD5_Bytes { get; set; }
            public byte[] Hash_SHA1_Bytes { get; set; }
            public byte[] Hash_SHA256_Bytes { get; set; }
            public byte[] Hash_SHA512_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public byte[] Manifest_Bytes { get; set; }
            public string Origin_Url { get; set; }
            public string Package_Name { get; set; }
            public long Package_Size { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int? PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int? PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public string PublishedBy_User_Name { get; set; }
            public string Qualifier_Text { get; set; }
            public long Total_Download_Count { get; set; }
        }
        public class FeedPackageVersions_Noncanonical
        {
            public int? Canonical_PackageName_Id { get; set; }
            public int Feed_Id { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public string Qualifier_Text { get; set; }
        }
        public class FeedPackageVersions_Qualifiers
        {
            public int Feed_Id { get; set; }
            public string Qualifier_Text { get; set; }
        }
        public class FeedPackageVersionStats
        {
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public int PackageVersion_Id { get; set; }
        }
        public class FeedPackageVersionStats_ForPublishing
        {
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public string Qualifier_Text { get; set; }
        }
        public class FeedPolicies
        {
            public int Feed_Id { get; set; }
            public int Policy_Id { get; set; }
        }

        [Obsolete("FeedRetentionRules is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class FeedRetentionRules
        {
            public YNIndicator DeleteCached_Indicator { get; set; }
            public string DeletePackageIds_Csv { get; set; }
            public YNIndicator DeletePrereleaseVersions_Indicator { get; set; }
            public string DeleteVersions_Csv { get; set; }
            public int Feed_Id { get; set; }
            public int? KeepConsumedWithin_Days { get; set; }
            public YNIndicator? KeepIfActivelyConsumed_Indicator { get; set; }
            public string KeepPackageIds_Csv { get; set; }
            public int? KeepPackageUsageRemoved_Days { get; set; }
            public int? KeepUsedWithin_Days { get; set; }
            public int? KeepVersions_Count { get; set; }
            public string KeepVersions_Csv { get; set; }
            public int Sequence_Number { get; set; }
            public YNIndicator SizeExclusive_Indicator { get; set; }
            public long? SizeTrigger_KBytes { get; set; }
            public int? TriggerDownload_Count { get; set; }
        }
        public class FeedRetentionRules_Extended
        {
            public YNIndicator Active_Indicator { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public required string FeedRetention_Configuration { get; set; }
            public required string FeedType_Name { get; set; }
            public int? LastDeleted_Count { get; set; }
            public DateTime? LastDeleted_Date { get; set; }
            public int? LastDeleted_Execution_Id { get; set; }
            public string LastDeleted_ExecutionRunState_Code { get; set; }
            public string LastDeleted_ExecutionStatus_Code { get; set; }
            public string ModifiedBy_User_Name { get; set; }
            public DateTime? ModifiedOn_Date { get; set; }
            public int Sequence_Number { get; set; }
        }
        public class FeedRetentionRules23
        {
            public YNIndicator Active_Indicator { get; set; }
            public int Feed_Id { get; set; }
            public required string FeedRetention_Configuration { get; set; }
            public int? LastDeleted_Count { get; set; }
            public DateTime? LastDeleted_Date { get; set; }
            public int? LastDeleted_Execution_Id { get; set; }
            public string ModifiedBy_User_Name { get; set; }
            public DateTime? ModifiedOn_Date { get; set; }
            public int Sequence_Number { get; set; }
        }
        public class FeedUsageInstructions
        {
            public int Feed_Id { get; set; }
            public int FeedUsageInstruction_Id { get; set; }
            public required string FeedUsageInstruction_Instructions { get; set; }
            public required string FeedUsageInstruction_Name { get; set; }
        }

        [Obsolete("FeedVulnerabilitySources is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class FeedVulnerabilitySources
        {
            public int Feed_Id { get; set; }
            public int VulnerabilitySource_Id { get; set; }
        }
        public class Groups
        {
            public required string Group_Name { get; set; }
        }
        public class HelmChartDockerImages
        {
            public int Chart_Feed_Id { get; set; }
            public required string Chart_Name { get; set; }
            public required string Chart_Version_Text { get; set; }
            public int? DockerFeed_Id { get; set; }
            public int? DockerRepository_Id { get; set; }
            public int HelmChartDockerImages_Id { get; set; }
            public required string Repository_Name { get; set; }
            public required string Tag_Name { get; set; }
        }
        public class HelmChartDockerImages_Extended
        {
            public YNIndicator Cached_Indicator { get; set; }
            public required string Chart_Name { get; set; }
            public long Chart_Size { get; set; }
            public int? Docker_Feed_Id { get; set; }
            public int? DockerRepository_Id { get; set; }
            public long Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public byte[] Hash_SHA256_Bytes { get; set; }
            public int HelmChartDockerImages_Id { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public byte[] Manifest_Bytes { get; set; }
            public string Package_Name_Lower { get; set; }
            public int PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public string Repository_Name { get; set; }
            public string Tag_Name { get; set; }
            public required string Version_Text { get; set; }
        }
        public class HelmChartDockerImages23
        {
            public int Chart_Feed_Id { get; set; }
            public int Chart_PackageVersion_Id { get; set; }
            public int? DockerFeed_Id { get; set; }
            public int? DockerRepository_Id { get; set; }
            public int HelmChartDockerImages_Id { get; set; }
            public required string Repository_Name { get; set; }
            public required string Tag_Name { get; set; }
        }
        public class HelmCharts
        {
            public YNIndicator Cached_Indicator { get; set; }
            public required string Chart_Name { get; set; }
            public long Chart_Size { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public required byte[] ManifestYaml_Bytes { get; set; }
            public DateTime Published_Date { get; set; }
            public required byte[] SHA256Hash_Bytes { get; set; }
            public required string Version_Text { get; set; }
        }
        public class LicensePackageNameIds
        {
            public int License_Id { get; set; }
            public int PackageName_Id { get; set; }
        }
        public class LicensePackageVersionIds
        {
            public int License_Id { get; set; }
            public int PackageVersion_Id { get; set; }
        }

        [Obsolete("LicenseRules is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class LicenseRules
        {
            public YNIndicator Allow_Indicator { get; set; }
            public int? Feed_Id { get; set; }
            public int License_Id { get; set; }
            public int LicenseRule_Id { get; set; }
        }
        public class Licenses
        {
            public required string External_Id { get; set; }
            public int License_Id { get; set; }
            public required string Title_Text { get; set; }
        }
        public class Licenses_Extended
        {
            public required string External_Id { get; set; }
            public int License_Id { get; set; }
            public required string Title_Text { get; set; }
        }
        public class Licenses_Usage
        {
            public required string External_Id { get; set; }
            public int License_Id { get; set; }
            public required string Title_Text { get; set; }
            public int? TotalRules_Count { get; set; }
            public int? UsedByBuilds_Count { get; set; }
            public int? UsedByPackage_Count { get; set; }
            public int? UsedByProjects_Count { get; set; }
        }
        public class LicenseSpdxIds
        {
            public int License_Id { get; set; }
            public required string SpdxId_Text { get; set; }
        }
        public class LicenseUrls
        {
            public int License_Id { get; set; }
            public required string License_Url { get; set; }
        }
        public class LogMessages
        {
            public string Category_Name { get; set; }
            public int? Connector_Id { get; set; }
            public byte[] Details_Bytes { get; set; }
            public int? Feed_Id { get; set; }
            public DateTime Logged_Date { get; set; }
            public int LogMessage_Id { get; set; }
            public int Message_Level { get; set; }
            public required string Message_Text { get; set; }
            public YNIndicator Read_Indicator { get; set; }
        }
        public class LogMessages_Categories
        {
            public string Category_Name { get; set; }
        }
        public class LogMessages_Extended
        {
            public string Category_Name { get; set; }
            public int? Connector_Id { get; set; }
            public string Connector_Name { get; set; }
            public string Connector_Url { get; set; }
            public string ConnectorType_Name { get; set; }
            public byte[] Details_Bytes { get; set; }
            public int? Feed_Id { get; set; }
            public string Feed_Name { get; set; }
            public string FeedType_Name { get; set; }
            public DateTime Logged_Date { get; set; }
            public int LogMessage_Id { get; set; }
            public int Message_Level { get; set; }
            public required string Message_Text { get; set; }
            public YNIndicator Read_Indicator { get; set; }
        }
        public class MavenArtifactFiles
        {
            public YNIndicator Cached_Indicator { get; set; }
            public int Download_Count { get; set; }
            public required byte[] File_MD5_Bytes { get; set; }
            public required byte[] File_SHA1_Bytes { get; set; }
            public byte[] File_SHA256_Bytes { get; set; }
            public byte[] File_SHA512_Bytes { get; set; }
            public long File_Size { get; set; }
            public required string File_Type { get; set; }
            public string FileName_Text { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public int MavenArtifact_Id { get; set; }
            public DateTime Updated_Date { get; set; }
            public required string Version_Text { get; set; }
        }
        public class MavenArtifactFiles_Extended
        {
            public required string ArtifactId_Text { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required byte[] File_MD5_Bytes { get; set; }
            public required byte[] File_SHA1_Bytes { get; set; }
            public byte[] File_SHA256_Bytes { get; set; }
            public byte[] File_SHA512_Bytes { get; set; }
            public long File_Size { get; set; }
            public required string File_Type { get; set; }
            public string FileName_Text { get; set; }
            public required string GroupId_Text { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public DateTime Updated_Date { get; set; }
            public required string Version_Text { get; set; }
        }
        public class MavenArtifactFiles_Names
        {
            public required string ArtifactId_Text { get; set; }
            public required string File_Type { get; set; }
            public required string GroupId_Text { get; set; }
            public required string Version_Text { get; set; }
        }
        public class MavenArtifacts
        {
            public required string ArtifactId_Text { get; set; }
            public byte[] Description_Text { get; set; }
            public int Feed_Id { get; set; }
            public required string GroupId_Text { get; set; }
            public required string LatestVersion_Text { get; set; }
            public int MavenArtifact_Id { get; set; }
            public string Name_Text { get; set; }
            public string ReleaseVersion_Text { get; set; }
        }
        public class MavenArtifacts_Extended
        {
            public required string ArtifactId_Text { get; set; }
            public byte[] Description_Text { get; set; }
            public int? Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string GroupId_Text { get; set; }
            public required string LatestVersion_Text { get; set; }
            public string Name_Text { get; set; }
            public string ReleaseVersion_Text { get; set; }
            public DateTime? Updated_Date { get; set; }
        }
        public class MavenArtifacts_Versions
        {
            public required string Version_Text { get; set; }
        }
        public class MavenFeedPackageReleaseVersions
        {
            public int Feed_Id { get; set; }
            public int PackageName_Id { get; set; }
            public required string Release_Version { get; set; }
        }
        public class NotifierDispatches
        {
            public byte[] Details_Bytes { get; set; }
            public DateTime Dispatch_Date { get; set; }
            public int Notifier_Id { get; set; }
            public int NotifierDispatch_Id { get; set; }
            public required string Result_Code { get; set; }
        }
        public class Notifiers
        {
            public YNIndicator Active_Indicator { get; set; }
            public required string CreatedBy_User_Name { get; set; }
            public DateTime CreatedOn_Date { get; set; }
            public int? Feed_Id { get; set; }
            public required string ModifiedBy_User_Name { get; set; }
            public DateTime ModifiedOn_Date { get; set; }
            public required string Notifier_Configuration { get; set; }
            public int Notifier_Id { get; set; }
        }
        public class Notifiers_Extended
        {
            public YNIndicator Active_Indicator { get; set; }
            public required string CreatedBy_User_Name { get; set; }
            public DateTime CreatedOn_Date { get; set; }
            public int? Feed_Id { get; set; }
            public string Feed_Name { get; set; }
            public string FeedType_Name { get; set; }
            public byte[] Last_Details_Bytes { get; set; }
            public DateTime? Last_Dispatch_Date { get; set; }
            public int? Last_Dispatch_Id { get; set; }
            public string Last_Result_Code { get; set; }
            public required string ModifiedBy_User_Name { get; set; }
            public DateTime ModifiedOn_Date { get; set; }
            public required Persisted<Privobex.AlreFen.Notifiers.Notifier> Notifier_Configuration { get; set; }
            public int Notifier_Id { get; set; }
        }
        public class NpmFeedPackageTags
        {
            public DateTime? Deleted_Date { get; set; }
            public int Feed_Id { get; set; }
            public DateTime Modified_Date { get; set; }
            public int PackageName_Id { get; set; }
            public required string Tag_Name { get; set; }
            public required string Tag_Version { get; set; }
        }
        public class NpmFeedPackageTags_Extended
        {
            public DateTime? Deleted_Date { get; set; }
            public int Feed_Id { get; set; }
            public DateTime Modified_Date { get; set; }
            public required string Package_Name { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string Tag_Name { get; set; }
            public required string Tag_Version { get; set; }
        }
        public class NpmPackages
        {
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public int Package_Id { get; set; }
            public required string Package_Name { get; set; }
            public required string Scope_Name { get; set; }
        }
        public class NpmPackageTags
        {
            public int Package_Id { get; set; }
            public required string Tag_Name { get; set; }
            public required string Tag_Version { get; set; }
        }
        public class NpmPackageVersions
        {
            public YNIndicator Cached_Indicator { get; set; }
            public int Download_Count { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public int Package_Id { get; set; }
            public long? Package_Size { get; set; }
            public required byte[] PackageHash_Bytes { get; set; }
            public required byte[] PackageJson_Bytes { get; set; }
            public DateTime Published_Date { get; set; }
            public byte[] SHA512Hash_Bytes { get; set; }
            public required string Version_Text { get; set; }
        }
        public class NuGetFeedPackageVersions
        {
            public int Feed_Id { get; set; }
            public int PackageVersion_Id { get; set; }
            public YNIndicator Source_Indicator { get; set; }
            public YNIndicator Symbols_Indicator { get; set; }
            public string TargetFrameworks_Text { get; set; }
        }
        public class NuGetPackagesV2
        {
            public int Feed_Id { get; set; }
            public string LatestStableVersion_Text { get; set; }
            public string LatestVersion_Text { get; set; }
            public int NuGetPackageV2_Id { get; set; }
            public required string Package_Id { get; set; }
        }
        public class NuGetPackagesV2_PackageIds
        {
            public int Feed_Id { get; set; }
            public required string Package_Name { get; set; }
        }
        public class NuGetPackageSymbols23
        {
            public int Feed_Id { get; set; }
            public required string Package_SymbolFilePath_Text { get; set; }
            public int PackageVersion_Id { get; set; }
            public int Symbol_Age { get; set; }
            public required byte[] Symbol_Id { get; set; }
            public required string SymbolFileName_Text { get; set; }
        }
        public class NuGetPackageSymbols23_Extended
        {
            public int Feed_Id { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_SymbolFilePath_Text { get; set; }
            public required string Package_Version { get; set; }
            public int PackageVersion_Id { get; set; }
            public int Symbol_Age { get; set; }
            public required byte[] Symbol_Id { get; set; }
            public required string SymbolFileName_Text { get; set; }
        }
        public class NuGetPackageSymbolsV2
        {
            public int Feed_Id { get; set; }
            public int NuGetPackageV2_Id { get; set; }
            public required string Package_SymbolFilePath_Text { get; set; }
            public required string Package_Version_Text { get; set; }
            public int Symbol_Age { get; set; }
            public required byte[] Symbol_Id { get; set; }
            public required string SymbolFileName_Text { get; set; }
        }
        public class NuGetPackageVersionsV2
        {
            public YNIndicator Cached_Indicator { get; set; }
            public int Download_Count { get; set; }
            public required string FullVersion_Text { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public int NuGetPackageV2_Id { get; set; }
            public required byte[] Nuspec_Bytes { get; set; }
            public long Package_Size { get; set; }
            public required byte[] PackageHash_SHA1_Bytes { get; set; }
            public required byte[] PackageHash_SHA512_Bytes { get; set; }
            public DateTime Published_Date { get; set; }
            public YNIndicator Source_Indicator { get; set; }
            public YNIndicator Symbols_Indicator { get; set; }
            public string TargetFrameworks_Text { get; set; }
            public required string Version_Text { get; set; }
        }
        public class NuGetSymbolPackages
        {
            public int NuGetPackageV2_Id { get; set; }
            public long Package_Size { get; set; }
            public DateTime Published_Date { get; set; }
            public required string Version_Text { get; set; }
        }
        public class NuGetSymbolPackageVersions23
        {
            public int Feed_Id { get; set; }
            public long Package_Size { get; set; }
            public int PackageVersion_Id { get; set; }
            public DateTime Published_Date { get; set; }
        }
        public class PackageContainerScanners
        {
            public required string Configuration_Xml { get; set; }
            public DateTime? LastScan_Date { get; set; }
            public string LastScan_Error_Text { get; set; }
            public string LastScan_Status { get; set; }
            public int PackageContainerScanner_Id { get; set; }
        }
        public class PackageDeployments
        {
            public required string Application_Name { get; set; }
            public required string DeployedBy_User_Name { get; set; }
            public DateTime Deployment_Date { get; set; }
            public string DeploymentTarget_Name { get; set; }
            public string Description_Text { get; set; }
            public int Feed_Id { get; set; }
            public string Group_Name { get; set; }
            public required string Package_Name { get; set; }
            public int PackageDeployment_Id { get; set; }
            public string Url_Text { get; set; }
            public required string Version_Text { get; set; }
        }
        public class PackageDownloads
        {
            public DateTime Download_Date { get; set; }
            public required string Feed_Name { get; set; }
            public required string IP_Address { get; set; }
            public required string Package_Id { get; set; }
            public required string User_Name { get; set; }
            public required string UserAgent_Name { get; set; }
            public required string Version_Text { get; set; }
        }
        public class PackageIds
        {
            public int Package_Id { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Name_Lower { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public string PackageGroup_Name_Lower { get; set; }
            public required string PackageType_Name { get; set; }
            public string Qualifier_Text { get; set; }
        }
        public class PackageInstallInstructions
        {
            public int Feed_Id { get; set; }
            public int PackageInstallInstruction_Id { get; set; }
            public required string PackageInstallInstruction_Instructions { get; set; }
            public required string PackageInstallInstruction_Name { get; set; }
        }
        public class PackageLicenses
        {
            public int License_Id { get; set; }
            public int Package_Id { get; set; }
        }
        public class PackageLicenses_Extended
        {
            public required string External_Id { get; set; }
            public int License_Id { get; set; }
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public required string Package_Version { get; set; }
            public string PackageGroup_Name { get; set; }
            public string PackageGroup_Name_Lower { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public string Qualifier_Text { get; set; }
            public required string Title_Text { get; set; }
        }
        public class PackageLicenses23
        {
            public int License_Id { get; set; }
            public int PackageVersion_Id { get; set; }
        }
        public class PackagePromotions
        {
            public string Comments_Text { get; set; }
            public int From_Feed_Id { get; set; }
            public string Group_Name { get; set; }
            public string New_Version_Text { get; set; }
            public required string Package_Name { get; set; }
            public int PackagePromotion_Id { get; set; }
            public DateTime Promoted_Date { get; set; }
            public required string PromotedBy_User_Name { get; set; }
            public int To_Feed_Id { get; set; }
            public required string Version_Text { get; set; }
        }
        public class PackagePromotions_Extended
        {
            public string Comments_Text { get; set; }
            public int From_Feed_Id { get; set; }
            public required string From_Feed_Name { get; set; }
            public required string From_FeedType_Name { get; set; }
            public string Group_Name { get; set; }
            public string New_Version_Text { get; set; }
            public required string Package_Name { get; set; }
            public int PackagePromotion_Id { get; set; }
            public DateTime Promoted_Date { get; set; }
            public required string PromotedBy_User_Name { get; set; }
            public int To_Feed_Id { get; set; }
            public required string To_Feed_Name { get; set; }
            public required string Version_Text { get; set; }
        }
        public class PackagesSlim_Combined
        {
            public int Feed_Id { get; set; }
            public required string FeedType_Name { get; set; }
            public string Group_Name { get; set; }
            public string Package_Name { get; set; }
            public string Version_Text { get; set; }
        }
        public class PackageUsage
        {
            public string Details_Url { get; set; }
            public DateTime? Installed_Date { get; set; }
            public string Package_Group_Id { get; set; }
            public string Package_Name { get; set; }
            public string Package_Version { get; set; }
            public int? PackageContainerScanner_Id { get; set; }
            public required string PackageStatus_Code { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageUsage_Id { get; set; }
            public DateTime? Removed_Date { get; set; }
            public required string Server_Name { get; set; }
            public DateTime Updated_Date { get; set; }
        }
        public class PackageUsage_Extended
        {
            public string Details_Url { get; set; }
            public DateTime? Installed_Date { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Version { get; set; }
            public int? PackageContainerScanner_Id { get; set; }
            public string PackageGroup_Name { get; set; }
            public int PackageName_Id { get; set; }
            public required string PackageStatus_Code { get; set; }
            public required string PackageType_Name { get; set; }
            public int PackageUsage_Id { get; set; }
            public int PackageVersion_Id { get; set; }
            public string Qualifier_Text { get; set; }
            public DateTime? Removed_Date { get; set; }
            public required string Server_Name { get; set; }
            public DateTime Updated_Date { get; set; }
        }
        public class PackageUsage23
        {
            public string Details_Url { get; set; }
            public DateTime? Installed_Date { get; set; }
            public int? PackageContainerScanner_Id { get; set; }
            public required string PackageStatus_Code { get; set; }
            public int PackageUsage_Id { get; set; }
            public int PackageVersion_Id { get; set; }
            public DateTime? Removed_Date { get; set; }
            public required string Server_Name { get; set; }
            public DateTime Updated_Date { get; set; }
        }
        public class PackageVersionIds
        {
            public required string Package_Version { get; set; }
            public int PackageName_Id { get; set; }
            public int PackageVersion_Id { get; set; }
            public string Qualifier_Text { get; set; }
        }

        [Obsolete("PackageVulnerabilities is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class PackageVulnerabilities
        {
            public int Package_Id { get; set; }
            public int Vulnerability_Id { get; set; }
        }

        [Obsolete("PackageVulnerabilities23 is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class PackageVulnerabilities23
        {
            public int PackageVersion_Id { get; set; }
            public int Vulnerability_Id { get; set; }
        }

        [Obsolete("PgvcIndexPackages is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class PgvcIndexPackages
        {
            public required string AffectedVersions_Text { get; set; }
            public required string Package_Name { get; set; }
            public int PgvcVulnerability_Id { get; set; }
        }

        [Obsolete("PgvcVulnerabilities is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class PgvcVulnerabilities
        {
            public string CveId_Text { get; set; }
            public string CVSSScore_Text { get; set; }
            public string Details_Text { get; set; }
            public required string Ecosystem_Text { get; set; }
            public required string External_Id { get; set; }
            public DateTime Modified_Date { get; set; }
            public int PgvcVulnerability_Id { get; set; }
            public DateTime? Published_Date { get; set; }
            public string Summary_Text { get; set; }
            public DateTime? Withdrawn_Date { get; set; }
        }
        public class PgvdAssessments
        {
            public required string AssessedBy_User_Name { get; set; }
            public DateTime Assessment_Date { get; set; }
            public int AssessmentType_Id { get; set; }
            public DateTime? Expiry_Date { get; set; }
            public int Pgvd_Id { get; set; }
            public int PgvdAssessments_Id { get; set; }
            public int? Policy_Id { get; set; }
            public int? Project_Id { get; set; }
        }
        public class PgvdAssessments_Extended
        {
            public required string AssessedBy_User_Name { get; set; }
            public DateTime Assessment_Date { get; set; }
            public int AssessmentType_Id { get; set; }
            public string AssessmentType_Name { get; set; }
            public string AutoAssess_CVSS_Range { get; set; }
            public YNIndicator? BlockDownload_Indicator { get; set; }
            public int? Custom_Color { get; set; }
            public DateTime? Expiry_Date { get; set; }
            public int Pgvd_Id { get; set; }
            public int PgvdAssessments_Id { get; set; }
            public int? Policy_Id { get; set; }
            public int? Project_Id { get; set; }
            public string Severity_Code { get; set; }
        }
        public class PgvdComments
        {
            public DateTime Comment_Date { get; set; }
            public int Comment_Sequence { get; set; }
            public required string Comment_Text { get; set; }
            public required string Comment_User_Name { get; set; }
            public int Pgvd_Id { get; set; }
        }
        public class PgvdPackageNames
        {
            public string AffectedVersions_Text { get; set; }
            public int PackageName_Id { get; set; }
            public int Pgvd_Id { get; set; }
        }
        public class PgvdVulnerabilities
        {
            public string CveId_Text { get; set; }
            public string CVSSScore_Csv { get; set; }
            public string CVSSScore_Text { get; set; }
            public string Details_Text { get; set; }
            public required string Ecosystem_Name { get; set; }
            public required string External_Id { get; set; }
            public DateTime Modified_Date { get; set; }
            public int Pgvd_Id { get; set; }
            public string PgvdId_Text { get; set; }
            public DateTime? Published_Date { get; set; }
            public decimal? Score { get; set; }
            public string Summary_Text { get; set; }
            public DateTime? Withdrawn_Date { get; set; }
        }
        public class PgvdVulnerabilities_Statistics_Assessments
        {
            public int? Assessed_Count { get; set; }
            public int? Expired_Count { get; set; }
            public int? ExpiresInTwoWeeks_Count { get; set; }
            public int? Unassessed_Count { get; set; }
        }
        public class PgvdVulnerabilities_Statistics_AssessmentTypes
        {
            public int? AssessmentType_Count { get; set; }
            public int AssessmentType_Id { get; set; }
            public required string AssessmentType_Name { get; set; }
            public string AutoAssess_CVSS_Range { get; set; }
            public YNIndicator BlockDownload_Indicator { get; set; }
            public int? Custom_Color { get; set; }
            public int? Expiration_Days { get; set; }
            public required string Severity_Code { get; set; }
        }
        public class PgvdVulnerabilities_Statistics_Severity
        {
            public int? ScoreSeverity_Count { get; set; }
            public string ScoreSeverity_Text { get; set; }
        }
        public class Policies
        {
            public DateTime? LastUpdated_Date { get; set; }
            public string LastUpdated_User { get; set; }
            public string OtherRules_Configuration { get; set; }
            public int Policy_Id { get; set; }
            public required string Policy_Name { get; set; }
            public string PriorityOverride_Code { get; set; }
        }
        public class PolicyAssessmentTypeRules
        {
            public int AssessmentType_Id { get; set; }
            public int Policy_Id { get; set; }
            public required string Rule_Code { get; set; }
        }
        public class PolicyExceptions
        {
            public int Policy_Id { get; set; }
            public required Persisted<Privobex.AlreFen.Policies.PolicyExceptionInfo> PolicyException_Configuration { get; set; }
            public int PolicyException_Id { get; set; }
        }
        public class PolicyLicenseRules
        {
            public int License_Id { get; set; }
            public int Policy_Id { get; set; }
            public required string Rule_Code { get; set; }
        }
        public class Privileges
        {
            public int? Feed_Id { get; set; }
            public int? FeedGroup_Id { get; set; }
            public required string Principal_Name { get; set; }
            public required string PrincipalType_Code { get; set; }
            public int Privilege_Id { get; set; }
            public required string PrivilegeType_Code { get; set; }
            public int Role_Id { get; set; }
            public int? UserDirectory_Id { get; set; }
        }
        public class Privileges_Extended
        {
            public int? Feed_Id { get; set; }
            public string Feed_Name { get; set; }
            public int? FeedGroup_Id { get; set; }
            public string FeedGroup_Name { get; set; }
            public required string Principal_Name { get; set; }
            public required string PrincipalType_Code { get; set; }
            public int Privilege_Id { get; set; }
            public required string PrivilegeType_Code { get; set; }
            public int Role_Id { get; set; }
            public required string Role_Name { get; set; }
        }
        public class AlreFenLicensingViolations
        {
            public string ConnectedFrom_IP { get; set; }
            public string ConnectedFrom_UserAgent { get; set; }
            public string ConnectedTo_Url { get; set; }
            public int? Connector_Id { get; set; }
            public int Feed_Id { get; set; }
            public DateTime LastModified_Date { get; set; }
            public required byte[] Lookup_Hash { get; set; }
            public int Violation_Count { get; set; }
            public int Violation_Id { get; set; }
        }
        public class AlreFenLicensingViolations_Extended
        {
            public string ConnectedFrom_IP { get; set; }
            public string ConnectedFrom_UserAgent { get; set; }
            public string ConnectedTo_Url { get; set; }
            public int? Connector_Id { get; set; }
            public string Connector_Name { get; set; }
            public int Feed_Id { get; set; }
            public required string Feed_Name { get; set; }
            public DateTime LastModified_Date { get; set; }
            public int Violation_Count { get; set; }
            public int Violation_Id { get; set; }
        }
        public class AlreFenPackages
        {
            public string Description_Text { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string Group_Name { get; set; }
            public string IconUrl_Text { get; set; }
            public required string LatestVersion_Text { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public required string Package_Name { get; set; }
            public int AlreFenPackage_Id { get; set; }
            public string ShortDescription_Text { get; set; }
            public string Title_Text { get; set; }
        }
        public class AlreFenPackageVersions
        {
            public YNIndicator Cached_Indicator { get; set; }
            public DateTime? Constructed_Date { get; set; }
            public int Download_Count { get; set; }
            public YNIndicator Listed_Indicator { get; set; }
            public long Package_Size { get; set; }
            public required byte[] PackageHash_Bytes { get; set; }
            public required byte[] PackageMetadata_Bytes { get; set; }
            public int AlreFenPackage_Id { get; set; }
            public DateTime Published_Date { get; set; }
            public required string Version_Text { get; set; }
            public YNIndicator Virtual_Indicator { get; set; }
        }
        public class ProjectBuildComments
        {
            public int Comment_Sequence { get; set; }
            public required string Comment_Text { get; set; }
            public required string CommentedBy_User_Name { get; set; }
            public DateTime CommentedOn_Date { get; set; }
            public int ProjectBuild_Id { get; set; }
        }
        public class ProjectBuildPackages
        {
            public DateTime? Analysis_Date { get; set; }
            public string Detail_Text { get; set; }
            public int PackageVersion_Id { get; set; }
            public int ProjectBuild_Id { get; set; }
            public required string Result_Code { get; set; }
        }
        public class ProjectBuildPackages_Feeds
        {
            public int? Feed_Id { get; set; }
            public int PackageVersion_Id { get; set; }
            public int ProjectBuild_Id { get; set; }
        }
        public class ProjectBuilds
        {
            public required string Build_Number { get; set; }
            public required string BuildStatus_Code { get; set; }
            public DateTime Created_Date { get; set; }
            public DateTime? LastAnalyzed_Date { get; set; }
            public string LastAnalyzed_Result_Code { get; set; }
            public int Project_Id { get; set; }
            public string ProjectBuild_Configuration { get; set; }
            public int ProjectBuild_Id { get; set; }
            public required string ProjectBuildStage_Name { get; set; }
            public string Release_Number { get; set; }
            public DateTime Updated_Date { get; set; }
            public int Vulnerability_Count { get; set; }
        }
        public class ProjectFeeds
        {
            public int Feed_Id { get; set; }
            public int Project_Id { get; set; }
        }
        public class ProjectIssues
        {
            public DateTime CreatedOn_Date { get; set; }
            public string Detail_Text { get; set; }
            public int Issue_Sequence { get; set; }
            public int? PackageVersion_Id { get; set; }
            public int Project_Id { get; set; }
            public int? ProjectBuild_Id { get; set; }
            public DateTime? ResolvedOn_Date { get; set; }
        }
        public class ProjectPolicies
        {
            public int Policy_Id { get; set; }
            public int Project_Id { get; set; }
        }

        [Obsolete("ProjectReleaseComments is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class ProjectReleaseComments
        {
            public int Comment_Sequence { get; set; }
            public required string Comment_Text { get; set; }
            public required string CommentedBy_User_Name { get; set; }
            public DateTime CommentedOn_Date { get; set; }
            public int ProjectRelease_Id { get; set; }
        }

        [Obsolete("ProjectReleaseIssues23 is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class ProjectReleaseIssues23
        {
            public DateTime CreatedOn_Date { get; set; }
            public int Issue_Sequence { get; set; }
            public required string IssueType_Code { get; set; }
            public int? License_Id { get; set; }
            public int? MostRecent_PackageVersion_Id { get; set; }
            public int PackageVersion_Id { get; set; }
            public int ProjectRelease_Id { get; set; }
            public string ResolvedBy_User_Name { get; set; }
            public DateTime? ResolvedOn_Date { get; set; }
            public int? Vulnerability_Id { get; set; }
        }

        [Obsolete("ProjectReleasePackages23 is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class ProjectReleasePackages23
        {
            public int PackageVersion_Id { get; set; }
            public int ProjectRelease_Id { get; set; }
        }

        [Obsolete("ProjectReleases is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class ProjectReleases
        {
            public YNIndicator Inactive_Indicator { get; set; }
            public DateTime? LastAnalyzed_Date { get; set; }
            public int Project_Id { get; set; }
            public string ProjectRelease_Configuration { get; set; }
            public int ProjectRelease_Id { get; set; }
            public required string Version_Number { get; set; }
        }

        [Obsolete("ProjectReleaseSboms is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class ProjectReleaseSboms
        {
            public required string Format_Code { get; set; }
            public required byte[] OriginalSbom_Bytes { get; set; }
            public int ProjectRelease_Id { get; set; }
            public int ProjectReleaseSbom_Id { get; set; }
            public DateTime Upload_Date { get; set; }
        }
        public class Projects_WithLatestBuild
        {
            public int? Active_Build_Count { get; set; }
            public string Latest_Build_Number { get; set; }
            public string Latest_BuildStage_Name { get; set; }
            public DateTime? Latest_LastAnalyzed_Date { get; set; }
            public string Latest_LastAnalyzed_Result_Code { get; set; }
            public int? Latest_ProjectBuild_Id { get; set; }
            public int? Latest_Total_Issue_Count { get; set; }
            public int? Latest_Unresolved_Issue_Count { get; set; }
            public int? Latest_Vulnerability_Count { get; set; }
            public string Project_Configuration { get; set; }
            public string Project_Description { get; set; }
            public int Project_Id { get; set; }
            public required string Project_Name { get; set; }
            public string Project_Owner { get; set; }
            public int? Total_Build_Count { get; set; }
            public int? Unassessed_Build_Count { get; set; }
        }
        public class PypiPackages
        {
            public YNIndicator Cached_Indicator { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public required string File_Name { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public required byte[] MD5Hash_Bytes { get; set; }
            public required string Package_Name { get; set; }
            public long Package_Size { get; set; }
            public required byte[] PackageMetadata_Bytes { get; set; }
            public DateTime Published_Date { get; set; }
            public required byte[] SHA1Hash_Bytes { get; set; }
            public required byte[] SHA256Hash_Bytes { get; set; }
            public required byte[] SHA512Hash_Bytes { get; set; }
            public string Summary_Text { get; set; }
            public required string Version_Text { get; set; }
        }
        public class ReplicationClients
        {
            public string Client_Name { get; set; }
            public YNIndicator? Completed_Indicator { get; set; }
            public YNIndicator EdgeNode_Indicator { get; set; }
            public YNIndicator Error_Indicator { get; set; }
            public string ExecutionLog_Url { get; set; }
            public int Feed_Id { get; set; }
            public string InstanceCategory_Name { get; set; }
            public string InstanceSubcategory_Name { get; set; }
            public required string IPAddress_Text { get; set; }
            public DateTime? LastConnection_Date { get; set; }
            public DateTime? LastEvent_Date { get; set; }
            public string LastEvent_Text { get; set; }
            public string LastSpokeExecution_XML { get; set; }
            public int ReplicationClient_Id { get; set; }
            public string Status_Text { get; set; }
            public string UserAgent_Text { get; set; }
        }
        public class RMetadataPackages
        {
            public DateTime LastSearch_Date { get; set; }
            public required string LastSearchResult_Code { get; set; }
            public string Latest_Stable_Version { get; set; }
            public required string Latest_Version { get; set; }
            public int PackageName_Id { get; set; }
            public int RMetadataProvider_Id { get; set; }
        }
        public class RMetadataPackageVersions
        {
            public required string Package_Version { get; set; }
            public string PackageInfo_Configuration { get; set; }
            public int PackageName_Id { get; set; }
            public int RMetadataProvider_Id { get; set; }
        }
        public class RMetadataProviders
        {
            public required string PackageType_Name { get; set; }
            public required string RMetadataProvider_Configuration { get; set; }
            public int RMetadataProvider_Id { get; set; }
            public required string Url_Text { get; set; }
        }
        public class RMetadataProviders_Extended
        {
            public DateTime? LastSearch_Date { get; set; }
            public required string PackageType_Name { get; set; }
            public int Result_Count { get; set; }
            public required Persisted<Privobex.AlreFen.RMetadata.RMetadataProviderConfig> RMetadataProvider_Configuration { get; set; }
            public int RMetadataProvider_Id { get; set; }
            public required string Url_Text { get; set; }
        }
        public class Roles
        {
            public YNIndicator FeedScopable_Indicator { get; set; }
            public string Role_Description { get; set; }
            public int Role_Id { get; set; }
            public required string Role_Name { get; set; }
        }
        public class RoleTasks
        {
            public int Role_Id { get; set; }
            public int Task_Id { get; set; }
        }
        public class RoleTasks_Extended
        {
            public string Role_Description { get; set; }
            public int Role_Id { get; set; }
            public required string Role_Name { get; set; }
            public int Task_Id { get; set; }
            public required string Task_Name { get; set; }
        }
        public class RpmPackages
        {
            public required string Architecture_Name { get; set; }
            public int Feed_Id { get; set; }
            public int? LatestPackageVersion_Id { get; set; }
            public required string Package_Name { get; set; }
            public int RpmPackage_Id { get; set; }
        }
        public class RpmPackageVersions
        {
            public int Download_Count { get; set; }
            public string FullVersion_Text { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public required string Local_FileName_Text { get; set; }
            public required byte[] Metadata_Bytes { get; set; }
            public long Package_Size { get; set; }
            public DateTime Published_Date { get; set; }
            public int RpmPackage_Id { get; set; }
            public int RpmPackageVersion_Id { get; set; }
            public required byte[] SHA1_Bytes { get; set; }
            public required byte[] SHA256_Bytes { get; set; }
            public string Summary_Text { get; set; }
            public required string UniqueVersion_Text { get; set; }
        }
        public class RpmRepositoryData
        {
            public long Data_Size { get; set; }
            public required string DataType_Name { get; set; }
            public DateTime? DirtySince_Date { get; set; }
            public int Feed_Id { get; set; }
            public DateTime Generated_Date { get; set; }
            public long Open_Data_Size { get; set; }
            public required byte[] Open_SHA256_Bytes { get; set; }
            public int Revision_Number { get; set; }
            public required byte[] SHA256_Bytes { get; set; }
        }
        public class RubyGemFeedPackages
        {
            public string BugTracker_Url { get; set; }
            public string Documentation_Url { get; set; }
            public int Feed_Id { get; set; }
            public string Homepage_Url { get; set; }
            public string MailingList_Url { get; set; }
            public int PackageName_Id { get; set; }
            public string Project_Url { get; set; }
            public string SourceCode_Url { get; set; }
            public string Wiki_Url { get; set; }
        }
        public class RubyGemFeedPackages_Extended
        {
            public string BugTracker_Url { get; set; }
            public string Documentation_Url { get; set; }
            public int Feed_Id { get; set; }
            public string Homepage_Url { get; set; }
            public string MailingList_Url { get; set; }
            public required string Package_Name { get; set; }
            public string Package_Name_Lower { get; set; }
            public int PackageName_Id { get; set; }
            public string Project_Url { get; set; }
            public string SourceCode_Url { get; set; }
            public long Total_Download_Count { get; set; }
            public string Wiki_Url { get; set; }
        }
        public class RubyGems
        {
            public string BugTracker_Url { get; set; }
            public string Documentation_Url { get; set; }
            public int Feed_Id { get; set; }
            public int Gem_Id { get; set; }
            public required string Gem_Name { get; set; }
            public string Homepage_Url { get; set; }
            public string LatestVersion_Text { get; set; }
            public string MailingList_Url { get; set; }
            public string Project_Url { get; set; }
            public string SourceCode_Url { get; set; }
            public string Summary_Text { get; set; }
            public string Wiki_Url { get; set; }
        }
        public class RubyGemVersions
        {
            public YNIndicator Active_Indicator { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public int Download_Count { get; set; }
            public int Gem_Id { get; set; }
            public long Gem_Size { get; set; }
            public required byte[] GemHash_Bytes { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public required byte[] Metadata_Bytes { get; set; }
            public required string Platform_Text { get; set; }
            public DateTime Published_Date { get; set; }
            public required string Version_Text { get; set; }
        }
        public class ScheduledTasks
        {
            public YNIndicator Active_Indicator { get; set; }
            public int? Connector_Id { get; set; }
            public required string CronExpression_Text { get; set; }
            public int? Feed_Id { get; set; }
            public int ScheduledTask_Id { get; set; }
            public required string ScheduledTaskType_Code { get; set; }
        }
        public class ScopedExecutionLogEntries
        {
            public int Execution_Id { get; set; }
            public DateTime LogEntry_Date { get; set; }
            public int LogEntry_Level { get; set; }
            public int LogEntry_Sequence { get; set; }
            public required byte[] LogEntry_Text { get; set; }
            public int Scope_Sequence { get; set; }
        }
        public class ScopedExecutionLogs
        {
            public DateTime? End_Date { get; set; }
            public int Execution_Id { get; set; }
            public int? HighestLogEntry_Level { get; set; }
            public int? Parent_Scope_Sequence { get; set; }
            public required byte[] Scope_Name { get; set; }
            public int Scope_Sequence { get; set; }
            public DateTime Start_Date { get; set; }
        }
        public class Tasks
        {
            public YNIndicator Feed_Scopeable_Indicator { get; set; }
            public int Task_Id { get; set; }
            public required string Task_Name { get; set; }
        }
        public class TemporaryFiles
        {
            public byte[] Content_Bytes { get; set; }
            public required string File_Name { get; set; }
            public required string ModifiedBy_User_Name { get; set; }
            public DateTime ModifiedOn_Date { get; set; }
        }
        public class UniversalFeedPackageVersions
        {
            public DateTime? Constructed_Date { get; set; }
            public int Feed_Id { get; set; }
            public int PackageVersion_Id { get; set; }
            public YNIndicator Virtual_Indicator { get; set; }
        }
        public class UserConfiguration
        {
            public required string Key_Name { get; set; }
            public required string User_Name { get; set; }
            public required string Value_Text { get; set; }
        }
        public class UserDirectories
        {
            public YNIndicator Enabled_Indicator { get; set; }
            public required string UserDirectory_Configuration { get; set; }
            public int UserDirectory_Id { get; set; }
            public required string UserDirectory_Name { get; set; }
        }
        public class UserGroups
        {
            public required string Group_Name { get; set; }
            public required string User_Name { get; set; }
        }
        public class Users
        {
            public required string Display_Name { get; set; }
            public string Email_Address { get; set; }
            public byte[] Password_Bytes { get; set; }
            public byte[] Salt_Bytes { get; set; }
            public required string User_Name { get; set; }
        }
        public class Variables
        {
            public YNIndicator EvaluateVariables_Indicator { get; set; }
            public int? Feed_Id { get; set; }
            public YNIndicator Sensitive_Indicator { get; set; }
            public required string ValueType_Code { get; set; }
            public int Variable_Id { get; set; }
            public required string Variable_Name { get; set; }
            public required byte[] Variable_Value { get; set; }
        }
        public class VsixPackages
        {
            public string Author_Text { get; set; }
            public int Build_Number { get; set; }
            public YNIndicator Cached_Indicator { get; set; }
            public string Description_Text { get; set; }
            public required string DisplayName_Text { get; set; }
            public int Download_Count { get; set; }
            public int Feed_Id { get; set; }
            public string Icon_Path { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
            public int Major_Number { get; set; }
            public required byte[] Manifest_Bytes { get; set; }
            public int Minor_Number { get; set; }
            public required string Package_Id { get; set; }
            public long Package_Size { get; set; }
            public required byte[] PackageHash_Bytes { get; set; }
            public string PreviewImage_Path { get; set; }
            public DateTime Published_Date { get; set; }
            public int Revision_Number { get; set; }
            public string Tags_Csv { get; set; }
        }

        [Obsolete("Vulnerabilities is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class Vulnerabilities
        {
            public string AssessedBy_User_Name { get; set; }
            public DateTime? Assessment_Date { get; set; }
            public int? AssessmentType_Id { get; set; }
            public string Blob_Digest { get; set; }
            public required string Description_Text { get; set; }
            public string External_Id { get; set; }
            public int? Feed_Id { get; set; }
            public string FeedType_Name { get; set; }
            public string Package_Name { get; set; }
            public string Package_Versions { get; set; }
            public decimal? Score { get; set; }
            public required string Title_Text { get; set; }
            public int Vulnerability_Id { get; set; }
            public int? VulnerabilitySource_Id { get; set; }
        }

        [Obsolete("VulnerabilityComments is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class VulnerabilityComments
        {
            public required string Comment_Text { get; set; }
            public required string CommentedBy_User_Name { get; set; }
            public DateTime CommentedOn_Date { get; set; }
            public int Vulnerability_Id { get; set; }
            public int VulnerabilityComment_Id { get; set; }
        }

        [Obsolete("VulnerabilitySources is not in the schema.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public class VulnerabilitySources
        {
            public required string Configuration_Xml { get; set; }
            public int VulnerabilitySource_Id { get; set; }
            public required string VulnerabilitySource_Name { get; set; }
        }
        public class Webhooks
        {
            public YNIndicator? Active_Indicator { get; set; }
            public string Condition_Text { get; set; }
            public required byte[] Content_Bytes { get; set; }
            public required string EventType_Name { get; set; }
            public int? Feed_Id { get; set; }
            public required byte[] Headers_Bytes { get; set; }
            public required string Method_Name { get; set; }
            public required string Target_Url { get; set; }
            public int Webhook_Id { get; set; }
            public string Webhook_Name { get; set; }
        }
    }
}
