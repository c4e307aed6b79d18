/*
 * Converts in-memory row objects into SqlDataRecord rows with fixed column layouts, so that
 * collections of rows can be handed on as table-valued input. Each interface pairs a set of
 * read-only properties with one private static SqlMetaData array and an explicit
 * ITableValuedInput.ToSqlDataRecord implementation, which builds a new record from that array and
 * fills it column by column. The matching class beside each interface only holds settable
 * properties and inherits the conversion unchanged. Nullable properties become DBNull when unset,
 * and non-nullable ones are written directly.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient.Server;
using Privobex.Data;
using System.Runtime.CompilerServices;
using System.Data.SqlTypes;

namespace Privobex.AlreFen.Data
{
#nullable enable
    /// <summary>
    /// Nesting groups every row shape under one static class. Each interface owns its column
    /// layout, so a new row type needs only an interface with properties, metadata and
    /// ToSqlDataRecord, plus a plain class that implements it.
    /// </summary>
    public static class TableTypes
    {
        /// <summary>
        /// Row whose first two id columns may each be absent, while Task_Id is always written as a
        /// value.
        /// </summary>
        public interface IApiKeyTaskEntry : ITableValuedInput
        {
            int? Feed_Id { get; }
            int? FeedGroup_Id { get; }
            int Task_Id { get; }

            /// <summary>
            /// Interface static fields are created once per interface, so every record built from
            /// this type shares one metadata array. The order of entries fixes the ordinals 0, 1, 2
            /// that ToSqlDataRecord writes to. Reordering or inserting here without shifting every
            /// Set call below would put values in the wrong columns or fail the type check for that
            /// ordinal.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Feed_Id", SqlDbType.Int),
                new SqlMetaData("FeedGroup_Id", SqlDbType.Int),
                new SqlMetaData("Task_Id", SqlDbType.Int)
            ];
            /// <summary>
            /// Implemented explicitly inside the interface, so the method is reachable only through
            /// an ITableValuedInput reference and never as a public member of ApiKeyTaskEntry. Each
            /// call allocates a fresh record, so records returned by earlier calls are not
            /// overwritten.
            /// </summary>
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // A null id becomes SQL NULL rather than 0. For example, Feed_Id = null with
                // FeedGroup_Id = 7 yields (NULL, 7, Task_Id). The null check has already passed,
                // so GetValueOrDefault only unwraps the value and its default is never used.
                if (Feed_Id is not null)
                    rec.SetInt32(0, Feed_Id.GetValueOrDefault());
                else
                    rec.SetDBNull(0);
                if (FeedGroup_Id is not null)
                    rec.SetInt32(1, FeedGroup_Id.GetValueOrDefault());
                else
                    rec.SetDBNull(1);
                // Task_Id is a non-nullable int, so an unset property is sent as 0, not NULL.
                rec.SetInt32(2, Task_Id);
                return rec;
            }
        }

        /// <summary>
        /// Mutable carrier with no logic of its own, because record building comes from the
        /// interface's default implementation.
        /// </summary>
        public class ApiKeyTaskEntry : IApiKeyTaskEntry
        {
            public int? Feed_Id { get; set; }
            public int? FeedGroup_Id { get; set; }
            public int Task_Id { get; set; }
        }

        /// <summary>
        /// Key and text pair with a flag. Both strings are written without a null check.
        /// </summary>
        public interface IAssetItemMetadataEntry : ITableValuedInput
        {
            string Key_Name { get; }
            string Value_Text { get; }
            bool IncludeInResponseHeader_Boolean { get; }

            /// <summary>
            /// Key_Name is limited to 50 non-Unicode characters. Value_Text uses -1, which
            /// SqlMetaData treats as MAX length, so it holds Unicode text of unbounded size.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Key_Name", SqlDbType.VarChar, 50),
                new SqlMetaData("Value_Text", SqlDbType.NVarChar, -1),
                new SqlMetaData("IncludeInResponseHeader_Boolean", SqlDbType.Bit)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // No DBNull branch exists for these two columns, unlike the nullable columns
                // elsewhere in this file. Callers are expected to supply non-null strings,
                // matching the non-nullable declarations.
                rec.SetString(0, Key_Name);
                rec.SetString(1, Value_Text);
                // Bit column: true is stored as 1 and false as 0. An unset flag on
                // AssetItemMetadataEntry defaults to false.
                rec.SetBoolean(2, IncludeInResponseHeader_Boolean);
                return rec;
            }
        }

        public class AssetItemMetadataEntry : IAssetItemMetadataEntry
        {
            /// <summary>
            /// The required modifier makes object initializers assign both strings, which backs the
            /// no-null-check writes in ToSqlDataRecord.
            /// </summary>
            public required string Key_Name { get; set; }
            public required string Value_Text { get; set; }
            public bool IncludeInResponseHeader_Boolean { get; set; }
        }

        /// <summary>
        /// Row with server, container and image identifiers, an optional details link, a status
        /// code and a creation time.
        /// </summary>
        public interface IContainerUsageEntry : ITableValuedInput
        {
            string Server_Name { get; }
            string Container_Name { get; }
            string Image_Id { get; }
            string? Details_Url { get; }
            string ContainerStatus_Code { get; }
            DateTime Created_Date { get; }

            /// <summary>
            /// Server_Name is NVarChar and keeps Unicode text, while the other text columns are
            /// non-Unicode VarChar with the widths shown here.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Server_Name", SqlDbType.NVarChar, 250),
                new SqlMetaData("Container_Name", SqlDbType.VarChar, 200),
                new SqlMetaData("Image_Id", SqlDbType.VarChar, 128),
                new SqlMetaData("Details_Url", SqlDbType.VarChar, 256),
                new SqlMetaData("ContainerStatus_Code", SqlDbType.VarChar, 16),
                new SqlMetaData("Created_Date", SqlDbType.DateTime)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, Server_Name);
                rec.SetString(1, Container_Name);
                rec.SetString(2, Image_Id);
                // Details_Url is the only optional column in this row. A null value becomes SQL
                // NULL instead of an empty string.
                if (Details_Url is not null)
                    rec.SetString(3, Details_Url);
                else
                    rec.SetDBNull(3);
                rec.SetString(4, ContainerStatus_Code);
                // The SQL datetime type covers a narrower range than .NET DateTime and rounds to
                // about 1/300 of a second. An unset Created_Date holds default(DateTime), which
                // lies below that range, so callers must assign a real timestamp.
                rec.SetDateTime(5, Created_Date);
                return rec;
            }
        }

        /// <summary>
        /// Only Details_Url can be left out. Created_Date is not marked required but is still
        /// written unconditionally.
        /// </summary>
        public class ContainerUsageEntry : IContainerUsageEntry
        {
            public required string Server_Name { get; set; }
            public required string Container_Name { get; set; }
            public required string Image_Id { get; set; }
            public string? Details_Url { get; set; }
            public required string ContainerStatus_Code { get; set; }
            public DateTime Created_Date { get; set; }
        }

        /// <summary>
        /// Two-column row of a path string and a version id, with both columns always written.
        /// </summary>
        public interface IDockerBlobPackageEntry : ITableValuedInput
        {
            string DatabasePath_Text { get; }
            int PackageVersion_Id { get; }

            /// <summary>
            /// The path is capped at 200 non-Unicode characters.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("DatabasePath_Text", SqlDbType.VarChar, 200),
                new SqlMetaData("PackageVersion_Id", SqlDbType.Int)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, DatabasePath_Text);
                rec.SetInt32(1, PackageVersion_Id);
                return rec;
            }
        }

        public class DockerBlobPackageEntry : IDockerBlobPackageEntry
        {
            public required string DatabasePath_Text { get; set; }
            public int PackageVersion_Id { get; set; }
        }

        /// <summary>
        /// Row with an optional repository name, an image digest and a publish time.
        /// </summary>
        public interface IDockerImageDiffEntry : ITableValuedInput
        {
            string? Repository_Name { get; }
            string Image_Digest { get; }
            DateTime Published_Date { get; }

            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Repository_Name", SqlDbType.VarChar, 255),
                new SqlMetaData("Image_Digest", SqlDbType.VarChar, 128),
                new SqlMetaData("Published_Date", SqlDbType.DateTime)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // Repository_Name is nullable here, although the same column name is required in
                // DockerRepositoryDiffEntry and DockerTagDiffEntry. A null value becomes SQL NULL.
                if (Repository_Name is not null)
                    rec.SetString(0, Repository_Name);
                else
                    rec.SetDBNull(0);
                rec.SetString(1, Image_Digest);
                // Published_Date is non-nullable, so it is always sent. The default value falls
                // outside the SQL datetime range noted for Created_Date above.
                rec.SetDateTime(2, Published_Date);
                return rec;
            }
        }

        public class DockerImageDiffEntry : IDockerImageDiffEntry
        {
            public string? Repository_Name { get; set; }
            public required string Image_Digest { get; set; }
            public DateTime Published_Date { get; set; }
        }

        /// <summary>
        /// Smallest repository row: a name plus a modification time, both written without null
        /// handling.
        /// </summary>
        public interface IDockerRepositoryDiffEntry : ITableValuedInput
        {
            string Repository_Name { get; }
            DateTime Modified_Date { get; }

            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Repository_Name", SqlDbType.VarChar, 255),
                new SqlMetaData("Modified_Date", SqlDbType.DateTime)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, Repository_Name);
                rec.SetDateTime(1, Modified_Date);
                return rec;
            }
        }

        public class DockerRepositoryDiffEntry : IDockerRepositoryDiffEntry
        {
            public required string Repository_Name { get; set; }
            public DateTime Modified_Date { get; set; }
        }

        /// <summary>
        /// Tag row keyed by repository, tag and digest, with an optional creation time.
        /// </summary>
        public interface IDockerTagDiffEntry : ITableValuedInput
        {
            string Repository_Name { get; }
            string Tag_Name { get; }
            string Image_Digest { get; }
            DateTime? Created_Date { get; }

            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Repository_Name", SqlDbType.VarChar, 255),
                new SqlMetaData("Tag_Name", SqlDbType.VarChar, 255),
                new SqlMetaData("Image_Digest", SqlDbType.VarChar, 128),
                new SqlMetaData("Created_Date", SqlDbType.DateTime)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, Repository_Name);
                rec.SetString(1, Tag_Name);
                rec.SetString(2, Image_Digest);
                // A null Created_Date is sent as SQL NULL. Otherwise the unwrapped value is
                // written, subject to the rounding of the SQL datetime type.
                if (Created_Date is not null)
                    rec.SetDateTime(3, Created_Date.GetValueOrDefault());
                else
                    rec.SetDBNull(3);
                return rec;
            }
        }

        public class DockerTagDiffEntry : IDockerTagDiffEntry
        {
            public required string Repository_Name { get; set; }
            public required string Tag_Name { get; set; }
            public required string Image_Digest { get; set; }
            public DateTime? Created_Date { get; set; }
        }

        /// <summary>
        /// Download statistics per image digest.
        /// </summary>
        public interface IEdgeNodeDockerStatEntry : ITableValuedInput
        {
            string Image_Digest { get; }
            /// <summary>
            /// long maps to BigInt, so counts above int.MaxValue (2,147,483,647) pass through
            /// unchanged.
            /// </summary>
            long Download_Count { get; }
            DateTime? LastDownloaded_Date { get; }

            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Image_Digest", SqlDbType.VarChar, 128),
                new SqlMetaData("Download_Count", SqlDbType.BigInt),
                new SqlMetaData("LastDownloaded_Date", SqlDbType.DateTime)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, Image_Digest);
                rec.SetInt64(1, Download_Count);
                // No recorded download is represented by NULL rather than a placeholder date.
                if (LastDownloaded_Date is not null)
                    rec.SetDateTime(2, LastDownloaded_Date.GetValueOrDefault());
                else
                    rec.SetDBNull(2);
                return rec;
            }
        }

        public class EdgeNodeDockerStatEntry : IEdgeNodeDockerStatEntry
        {
            public required string Image_Digest { get; set; }
            public long Download_Count { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
        }

        /// <summary>
        /// Package download statistics with three nullable columns and three that are always set.
        /// </summary>
        public interface IEdgeNodePackageStatEntry : ITableValuedInput
        {
            string? PackageGroup_Name { get; }
            string Package_Name { get; }
            string Package_Version { get; }
            string? Qualifier_Text { get; }
            long Download_Count { get; }
            DateTime? LastDownloaded_Date { get; }

            /// <summary>
            /// All four text columns share the 200-character non-Unicode limit. Download_Count uses
            /// BigInt, as in the docker statistics row.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("PackageGroup_Name", SqlDbType.VarChar, 200),
                new SqlMetaData("Package_Name", SqlDbType.VarChar, 200),
                new SqlMetaData("Package_Version", SqlDbType.VarChar, 200),
                new SqlMetaData("Qualifier_Text", SqlDbType.VarChar, 200),
                new SqlMetaData("Download_Count", SqlDbType.BigInt),
                new SqlMetaData("LastDownloaded_Date", SqlDbType.DateTime)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // Ordinals 0, 3 and 5 each get their own null branch. For example, a package
                // without a group or qualifier and never downloaded produces (NULL, name, version,
                // NULL, count, NULL).
                if (PackageGroup_Name is not null)
                    rec.SetString(0, PackageGroup_Name);
                else
                    rec.SetDBNull(0);
                rec.SetString(1, Package_Name);
                rec.SetString(2, Package_Version);
                if (Qualifier_Text is not null)
                    rec.SetString(3, Qualifier_Text);
                else
                    rec.SetDBNull(3);
                rec.SetInt64(4, Download_Count);
                if (LastDownloaded_Date is not null)
                    rec.SetDateTime(5, LastDownloaded_Date.GetValueOrDefault());
                else
                    rec.SetDBNull(5);
                return rec;
            }
        }

        public class EdgeNodePackageStatEntry : IEdgeNodePackageStatEntry
        {
            public string? PackageGroup_Name { get; set; }
            public required string Package_Name { get; set; }
            public required string Package_Version { get; set; }
            public string? Qualifier_Text { get; set; }
            public long Download_Count { get; set; }
            public DateTime? LastDownloaded_Date { get; set; }
        }

        /// <summary>
        /// Per-package summary: a name id, a total count, the latest version and an optional latest
        /// stable version.
        /// </summary>
        public interface IFeedPackageEntry : ITableValuedInput
        {
            int PackageName_Id { get; }
            long Total_Download_Count { get; }
            string Latest_Package_Version { get; }
            string? LatestStable_Package_Version { get; }

            /// <summary>
            /// Latest_Package_Version is always present, but LatestStable_Package_Version may be
            /// missing, which is written as NULL at ordinal 3.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("PackageName_Id", SqlDbType.Int),
                new SqlMetaData("Total_Download_Count", SqlDbType.BigInt),
                new SqlMetaData("Latest_Package_Version", SqlDbType.VarChar, 200),
                new SqlMetaData("LatestStable_Package_Version", SqlDbType.VarChar, 200)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetInt32(0, PackageName_Id);
                // Total_Download_Count is a long and is written with SetInt64 to match the BigInt
                // column.
                rec.SetInt64(1, Total_Download_Count);
                rec.SetString(2, Latest_Package_Version);
                if (LatestStable_Package_Version is not null)
                    rec.SetString(3, LatestStable_Package_Version);
                else
                    rec.SetDBNull(3);
                return rec;
            }
        }

        public class FeedPackageEntry : IFeedPackageEntry
        {
            public int PackageName_Id { get; set; }
            public long Total_Download_Count { get; set; }
            public required string Latest_Package_Version { get; set; }
            public string? LatestStable_Package_Version { get; set; }
        }

        /// <summary>
        /// File row in which every column is optional.
        /// </summary>
        public interface IImportLicenseFileEntry : ITableValuedInput
        {
            byte[]? File_Hash_Bytes { get; }
            string? File_Description_Text { get; }
            byte[]? File_Contents_Bytes { get; }

            /// <summary>
            /// File_Hash_Bytes is a fixed-width binary(32) column, File_Description_Text is capped
            /// at 1000 characters, and File_Contents_Bytes uses -1 for unbounded varbinary(max).
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("File_Hash_Bytes", SqlDbType.Binary, 32),
                new SqlMetaData("File_Description_Text", SqlDbType.VarChar, 1000),
                new SqlMetaData("File_Contents_Bytes", SqlDbType.VarBinary, -1)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // SetSqlBinary takes a SqlBinary, and byte[] converts to it implicitly, so each
                // array is passed straight through. Each null array becomes SQL NULL instead of an
                // empty binary value.
                if (File_Hash_Bytes is not null)
                    rec.SetSqlBinary(0, File_Hash_Bytes);
                else
                    rec.SetDBNull(0);
                if (File_Description_Text is not null)
                    rec.SetString(1, File_Description_Text);
                else
                    rec.SetDBNull(1);
                if (File_Contents_Bytes is not null)
                    rec.SetSqlBinary(2, File_Contents_Bytes);
                else
                    rec.SetDBNull(2);
                return rec;
            }
        }

        public class ImportLicenseFileEntry : IImportLicenseFileEntry
        {
            public byte[]? File_Hash_Bytes { get; set; }
            public string? File_Description_Text { get; set; }
            public byte[]? File_Contents_Bytes { get; set; }
        }

        /// <summary>
        /// Artifact coordinate row. Only GroupId_Text may be absent.
        /// </summary>
        public interface IMavenArtifactFileEntry : ITableValuedInput
        {
            string? GroupId_Text { get; }
            string ArtifactId_Text { get; }
            string Version_Text { get; }
            string File_Type { get; }

            /// <summary>
            /// All four columns are Unicode NVarChar with widths of 200, 100, 50 and 50 characters.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("GroupId_Text", SqlDbType.NVarChar, 200),
                new SqlMetaData("ArtifactId_Text", SqlDbType.NVarChar, 100),
                new SqlMetaData("Version_Text", SqlDbType.NVarChar, 50),
                new SqlMetaData("File_Type", SqlDbType.NVarChar, 50)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // A null group id becomes SQL NULL. The other three strings are written without a
                // check and rely on the required properties of MavenArtifactFileEntry.
                if (GroupId_Text is not null)
                    rec.SetString(0, GroupId_Text);
                else
                    rec.SetDBNull(0);
                rec.SetString(1, ArtifactId_Text);
                rec.SetString(2, Version_Text);
                rec.SetString(3, File_Type);
                return rec;
            }
        }

        public class MavenArtifactFileEntry : IMavenArtifactFileEntry
        {
            public string? GroupId_Text { get; set; }
            public required string ArtifactId_Text { get; set; }
            public required string Version_Text { get; set; }
            public required string File_Type { get; set; }
        }

        /// <summary>
        /// Symbol row holding a binary id, two names and an integer age, all written without null
        /// branches.
        /// </summary>
        public interface INuGetSymbolEntry : ITableValuedInput
        {
            byte[] Symbol_Id { get; }
            string SymbolFileName_Text { get; }
            string Package_SymbolFilePath_Text { get; }
            int Symbol_Age { get; }

            /// <summary>
            /// Symbol_Id is variable-length binary of at most 20 bytes. The two paths are Unicode
            /// and capped at 255 characters.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Symbol_Id", SqlDbType.VarBinary, 20),
                new SqlMetaData("SymbolFileName_Text", SqlDbType.NVarChar, 255),
                new SqlMetaData("Package_SymbolFilePath_Text", SqlDbType.NVarChar, 255),
                new SqlMetaData("Symbol_Age", SqlDbType.Int)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // The byte[] converts implicitly to SqlBinary. No null check exists here, and the
                // required modifier on NuGetSymbolEntry is what ensures a value is assigned.
                rec.SetSqlBinary(0, Symbol_Id);
                rec.SetString(1, SymbolFileName_Text);
                rec.SetString(2, Package_SymbolFilePath_Text);
                rec.SetInt32(3, Symbol_Age);
                return rec;
            }
        }

        public class NuGetSymbolEntry : INuGetSymbolEntry
        {
            public required byte[] Symbol_Id { get; set; }
            public required string SymbolFileName_Text { get; set; }
            public required string Package_SymbolFilePath_Text { get; set; }
            public int Symbol_Age { get; set; }
        }

        /// <summary>
        /// Download increment row: three ids, the amount to add and the time of the last download.
        /// </summary>
        public interface IPackageDownloadEntry : ITableValuedInput
        {
            int Feed_Id { get; }
            int PackageVersion_Id { get; }
            int PackageName_Id { get; }
            /// <summary>
            /// IncrementBy_Count is an int, unlike the BigInt download totals in other rows, so a
            /// single entry carries at most int.MaxValue.
            /// </summary>
            int IncrementBy_Count { get; }
            DateTime LastDownloaded_Date { get; }

            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Feed_Id", SqlDbType.Int),
                new SqlMetaData("PackageVersion_Id", SqlDbType.Int),
                new SqlMetaData("PackageName_Id", SqlDbType.Int),
                new SqlMetaData("IncrementBy_Count", SqlDbType.Int),
                new SqlMetaData("LastDownloaded_Date", SqlDbType.DateTime)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetInt32(0, Feed_Id);
                rec.SetInt32(1, PackageVersion_Id);
                rec.SetInt32(2, PackageName_Id);
                rec.SetInt32(3, IncrementBy_Count);
                // Every column in this row is non-nullable, so unset ids are sent as 0 and an
                // unset date as default(DateTime).
                rec.SetDateTime(4, LastDownloaded_Date);
                return rec;
            }
        }

        public class PackageDownloadEntry : IPackageDownloadEntry
        {
            public int Feed_Id { get; set; }
            public int PackageVersion_Id { get; set; }
            public int PackageName_Id { get; set; }
            public int IncrementBy_Count { get; set; }
            public DateTime LastDownloaded_Date { get; set; }
        }

        /// <summary>
        /// Pair of license type and value, both required.
        /// </summary>
        public interface IPackageLicenseEntry : ITableValuedInput
        {
            string License_Type { get; }
            string Value_Text { get; }

            /// <summary>
            /// License_Type is capped at 20 non-Unicode characters and Value_Text at 400.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("License_Type", SqlDbType.VarChar, 20),
                new SqlMetaData("Value_Text", SqlDbType.VarChar, 400)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, License_Type);
                rec.SetString(1, Value_Text);
                return rec;
            }
        }

        public class PackageLicenseEntry : IPackageLicenseEntry
        {
            public required string License_Type { get; set; }
            public required string Value_Text { get; set; }
        }

        /// <summary>
        /// Installation row for a server and version id, with an optional link and an optional
        /// install time.
        /// </summary>
        public interface IPackageUsageEntry : ITableValuedInput
        {
            string Server_Name { get; }
            int PackageVersion_Id { get; }
            string? Details_Url { get; }
            DateTime? Installed_Date { get; }

            /// <summary>
            /// This Server_Name is NVarChar(100), narrower than the NVarChar(250) column of the
            /// same name in the container usage row.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("Server_Name", SqlDbType.NVarChar, 100),
                new SqlMetaData("PackageVersion_Id", SqlDbType.Int),
                new SqlMetaData("Details_Url", SqlDbType.VarChar, 255),
                new SqlMetaData("Installed_Date", SqlDbType.DateTime)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, Server_Name);
                rec.SetInt32(1, PackageVersion_Id);
                // The two optional columns are handled independently, so any combination of NULLs
                // can occur, for example (server, 12, NULL, date).
                if (Details_Url is not null)
                    rec.SetString(2, Details_Url);
                else
                    rec.SetDBNull(2);
                if (Installed_Date is not null)
                    rec.SetDateTime(3, Installed_Date.GetValueOrDefault());
                else
                    rec.SetDBNull(3);
                return rec;
            }
        }

        public class PackageUsageEntry : IPackageUsageEntry
        {
            public required string Server_Name { get; set; }
            public int PackageVersion_Id { get; set; }
            public string? Details_Url { get; set; }
            public DateTime? Installed_Date { get; set; }
        }

        /// <summary>
        /// Advisory row with twelve columns. Only External_Id, Ecosystem_Name and Modified_Date are
        /// always written as values.
        /// </summary>
        public interface IPgvdEntry : ITableValuedInput
        {
            string? PgvdId_Text { get; }
            string? CveId_Text { get; }
            string External_Id { get; }
            string Ecosystem_Name { get; }
            DateTime Modified_Date { get; }
            DateTime? Published_Date { get; }
            DateTime? Withdrawn_Date { get; }
            string? Summary_Text { get; }
            string? Details_Text { get; }
            string? CVSSScore_Text { get; }
            decimal? Score { get; }
            string? CVSSScore_Csv { get; }

            /// <summary>
            /// Score is declared as decimal(3,1): three digits in total with one after the point,
            /// so values up to 99.9 fit, such as 7.5. Details_Text and CVSSScore_Csv use -1 for MAX
            /// length, while Summary_Text is capped at 200 characters.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("PgvdId_Text", SqlDbType.VarChar, 20),
                new SqlMetaData("CveId_Text", SqlDbType.VarChar, 50),
                new SqlMetaData("External_Id", SqlDbType.VarChar, 100),
                new SqlMetaData("Ecosystem_Name", SqlDbType.VarChar, 50),
                new SqlMetaData("Modified_Date", SqlDbType.DateTime),
                new SqlMetaData("Published_Date", SqlDbType.DateTime),
                new SqlMetaData("Withdrawn_Date", SqlDbType.DateTime),
                new SqlMetaData("Summary_Text", SqlDbType.VarChar, 200),
                new SqlMetaData("Details_Text", SqlDbType.VarChar, -1),
                new SqlMetaData("CVSSScore_Text", SqlDbType.VarChar, 50),
                new SqlMetaData("Score", SqlDbType.Decimal, 3, 1),
                new SqlMetaData("CVSSScore_Csv", SqlDbType.VarChar, -1)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // Ordinals 0 to 11 follow the metadata order exactly, and each nullable property
                // gets its own branch writing either the value or DBNull.
                if (PgvdId_Text is not null)
                    rec.SetString(0, PgvdId_Text);
                else
                    rec.SetDBNull(0);
                if (CveId_Text is not null)
                    rec.SetString(1, CveId_Text);
                else
                    rec.SetDBNull(1);
                rec.SetString(2, External_Id);
                rec.SetString(3, Ecosystem_Name);
                rec.SetDateTime(4, Modified_Date);
                if (Published_Date is not null)
                    rec.SetDateTime(5, Published_Date.GetValueOrDefault());
                else
                    rec.SetDBNull(5);
                if (Withdrawn_Date is not null)
                    rec.SetDateTime(6, Withdrawn_Date.GetValueOrDefault());
                else
                    rec.SetDBNull(6);
                if (Summary_Text is not null)
                    rec.SetString(7, Summary_Text);
                else
                    rec.SetDBNull(7);
                if (Details_Text is not null)
                    rec.SetString(8, Details_Text);
                else
                    rec.SetDBNull(8);
                if (CVSSScore_Text is not null)
                    rec.SetString(9, CVSSScore_Text);
                else
                    rec.SetDBNull(9);
                // A decimal with more than one fractional digit, such as 7.25, must fit the
                // declared precision 3 and scale 1 before it reaches the column.
                if (Score is not null)
                    rec.SetDecimal(10, Score.GetValueOrDefault());
                else
                    rec.SetDBNull(10);
                // CVSSScore_Csv is the last column, at ordinal 11, matching the twelfth metadata
                // entry.
                if (CVSSScore_Csv is not null)
                    rec.SetString(11, CVSSScore_Csv);
                else
                    rec.SetDBNull(11);
                return rec;
            }
        }

        public class PgvdEntry : IPgvdEntry
        {
            public string? PgvdId_Text { get; set; }
            public string? CveId_Text { get; set; }
            public required string External_Id { get; set; }
            public required string Ecosystem_Name { get; set; }
            public DateTime Modified_Date { get; set; }
            public DateTime? Published_Date { get; set; }
            public DateTime? Withdrawn_Date { get; set; }
            public string? Summary_Text { get; set; }
            public string? Details_Text { get; set; }
            public string? CVSSScore_Text { get; set; }
            public decimal? Score { get; set; }
            public string? CVSSScore_Csv { get; set; }
        }

        /// <summary>
        /// Links an advisory id to a package name, with an optional group and optional
        /// affected-version text.
        /// </summary>
        public interface IPgvdPackageEntry : ITableValuedInput
        {
            string PgvdId_Text { get; }
            string PackageType_Name { get; }
            string? PackageGroup_Name { get; }
            string Package_Name { get; }
            string? AffectedVersions_Text { get; }

            /// <summary>
            /// PgvdId_Text keeps the 20-character width used by the advisory row, and
            /// AffectedVersions_Text is unbounded.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("PgvdId_Text", SqlDbType.VarChar, 20),
                new SqlMetaData("PackageType_Name", SqlDbType.VarChar, 20),
                new SqlMetaData("PackageGroup_Name", SqlDbType.VarChar, 200),
                new SqlMetaData("Package_Name", SqlDbType.VarChar, 200),
                new SqlMetaData("AffectedVersions_Text", SqlDbType.VarChar, -1)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, PgvdId_Text);
                rec.SetString(1, PackageType_Name);
                // A null group becomes SQL NULL at ordinal 2. The package name at ordinal 3 is
                // always written.
                if (PackageGroup_Name is not null)
                    rec.SetString(2, PackageGroup_Name);
                else
                    rec.SetDBNull(2);
                rec.SetString(3, Package_Name);
                if (AffectedVersions_Text is not null)
                    rec.SetString(4, AffectedVersions_Text);
                else
                    rec.SetDBNull(4);
                return rec;
            }
        }

        public class PgvdPackageEntry : IPgvdPackageEntry
        {
            public required string PgvdId_Text { get; set; }
            public required string PackageType_Name { get; set; }
            public string? PackageGroup_Name { get; set; }
            public required string Package_Name { get; set; }
            public string? AffectedVersions_Text { get; set; }
        }

        /// <summary>
        /// Advisory index row keyed by External_Id alone, without the id, CVE, ecosystem or score
        /// columns of the full advisory row.
        /// </summary>
        public interface IPgvcIndexEntry : ITableValuedInput
        {
            string External_Id { get; }
            DateTime Modified_Date { get; }
            DateTime? Published_Date { get; }
            string? Summary_Text { get; }
            string? Details_Text { get; }
            DateTime? Withdrawn_Date { get; }
            string? CVSSScore_Text { get; }

            /// <summary>
            /// One OSV advisory of the ecosystem passed beside the table; External_Id is the advisory id.
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("External_Id", SqlDbType.VarChar, 100),
                new SqlMetaData("Modified_Date", SqlDbType.DateTime),
                new SqlMetaData("Published_Date", SqlDbType.DateTime),
                new SqlMetaData("Summary_Text", SqlDbType.VarChar, -1),
                new SqlMetaData("Details_Text", SqlDbType.VarChar, -1),
                new SqlMetaData("Withdrawn_Date", SqlDbType.DateTime),
                new SqlMetaData("CVSSScore_Text", SqlDbType.VarChar, 200)
            ];
            /// <summary>
            /// This layout orders Withdrawn_Date after the two text columns, not after
            /// Published_Date as in IPgvdEntry. The ordinals here therefore follow this interface's
            /// own metadata, not that of the similar row.
            /// </summary>
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, External_Id);
                rec.SetDateTime(1, Modified_Date);
                if (Published_Date is not null)
                    rec.SetDateTime(2, Published_Date.GetValueOrDefault());
                else
                    rec.SetDBNull(2);
                // Summary_Text is unbounded here, whereas the column of the same name in
                // IPgvdEntry is capped at 200. CVSSScore_Text is capped at 200 here and at 50
                // there.
                if (Summary_Text is not null)
                    rec.SetString(3, Summary_Text);
                else
                    rec.SetDBNull(3);
                if (Details_Text is not null)
                    rec.SetString(4, Details_Text);
                else
                    rec.SetDBNull(4);
                if (Withdrawn_Date is not null)
                    rec.SetDateTime(5, Withdrawn_Date.GetValueOrDefault());
                else
                    rec.SetDBNull(5);
                if (CVSSScore_Text is not null)
                    rec.SetString(6, CVSSScore_Text);
                else
                    rec.SetDBNull(6);
                return rec;
            }
        }

        public class PgvcIndexEntry : IPgvcIndexEntry
        {
            public required string External_Id { get; set; }
            public DateTime Modified_Date { get; set; }
            public DateTime? Published_Date { get; set; }
            public string? Summary_Text { get; set; }
            public string? Details_Text { get; set; }
            public DateTime? Withdrawn_Date { get; set; }
            public string? CVSSScore_Text { get; set; }
        }

        /// <summary>
        /// Package row for the index, with rows linked to advisories through External_Id.
        /// </summary>
        public interface IPgvcIndexPackageEntry : ITableValuedInput
        {
            string External_Id { get; }
            string Package_Name { get; }
            string? AffectedVersions_Text { get; }

            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("External_Id", SqlDbType.VarChar, 100),
                new SqlMetaData("Package_Name", SqlDbType.VarChar, 200),
                new SqlMetaData("AffectedVersions_Text", SqlDbType.VarChar, -1)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                rec.SetString(0, External_Id);
                rec.SetString(1, Package_Name);
                // Affected versions are optional and written as NULL when absent. The id and name
                // are always written.
                if (AffectedVersions_Text is not null)
                    rec.SetString(2, AffectedVersions_Text);
                else
                    rec.SetDBNull(2);
                return rec;
            }
        }

        public class PgvcIndexPackageEntry : IPgvcIndexPackageEntry
        {
            public required string External_Id { get; set; }
            public required string Package_Name { get; set; }
            public string? AffectedVersions_Text { get; set; }
        }

        /// <summary>
        /// Rule row in which both columns may be absent.
        /// </summary>
        public interface IPolicyAssessmentRuleEntry : ITableValuedInput
        {
            int? AssessmentType_Id { get; }
            string? Rule_Code { get; }

            /// <summary>
            /// Rule_Code is a fixed-length char(1) column, so it holds a single non-Unicode
            /// character such as "A".
            /// </summary>
            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("AssessmentType_Id", SqlDbType.Int),
                new SqlMetaData("Rule_Code", SqlDbType.Char, 1)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // Each column is checked on its own, so a row can carry a type id with a NULL
                // code, a code with a NULL id, or both NULL.
                if (AssessmentType_Id is not null)
                    rec.SetInt32(0, AssessmentType_Id.GetValueOrDefault());
                else
                    rec.SetDBNull(0);
                if (Rule_Code is not null)
                    rec.SetString(1, Rule_Code);
                else
                    rec.SetDBNull(1);
                return rec;
            }
        }

        public class PolicyAssessmentRuleEntry : IPolicyAssessmentRuleEntry
        {
            public int? AssessmentType_Id { get; set; }
            public string? Rule_Code { get; set; }
        }

        /// <summary>
        /// Same shape as the assessment rule row, but keyed by License_Id instead of
        /// AssessmentType_Id.
        /// </summary>
        public interface IPolicyLicenseRuleEntry : ITableValuedInput
        {
            int? License_Id { get; }
            string? Rule_Code { get; }

            private static readonly SqlMetaData[] metadata = [
                new SqlMetaData("License_Id", SqlDbType.Int),
                new SqlMetaData("Rule_Code", SqlDbType.Char, 1)
            ];
            SqlDataRecord ITableValuedInput.ToSqlDataRecord()
            {
                var rec = new SqlDataRecord(metadata);
                // A null License_Id becomes SQL NULL. Otherwise the unwrapped int is written at
                // ordinal 0, followed by the optional one-character code at ordinal 1.
                if (License_Id is not null)
                    rec.SetInt32(0, License_Id.GetValueOrDefault());
                else
                    rec.SetDBNull(0);
                if (Rule_Code is not null)
                    rec.SetString(1, Rule_Code);
                else
                    rec.SetDBNull(1);
                return rec;
            }
        }

        public class PolicyLicenseRuleEntry : IPolicyLicenseRuleEntry
        {
            public int? License_Id { get; set; }
            public string? Rule_Code { get; set; }
        }
    }
}
