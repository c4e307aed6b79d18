/*
 * Builds the parameter arrays for database calls on feed package versions, feed replications, feed
 * retention rules and feeds, with one static method per call. Each method wraps every argument in
 * a GenericDbParameter named after that argument with an @ prefix and returns them as a new array
 * in the order of the signature. The methods keep no state and run nothing against the database;
 * they only fix each parameter's name, DbType, size and direction. A few parameters are marked
 * InputOutput, so a value set by the call can come back through the same array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Privobex.Data;
using Privobex.Diagnostics;

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        public sealed partial class Context : AlreFenDatabaseContext
        {
            private static partial class ArgFactory
            {
                #region FeedPackageVersions
                /// <summary>
                /// Only Feed_Id and PackageVersion_Id have no default, so they must be given in
                /// order. Every other argument defaults to null, or to default(VarBinaryInput) for
                /// the manifest, so a caller can name only the fields it has. All nineteen values
                /// are sent as Input parameters, so nothing is returned through this array.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_CreateOrUpdatePackageVersion(
                    int? Feed_Id,
                    int? PackageVersion_Id,
                    DateTime? Published_Date = null,
                    string PublishedBy_User_Name = null,
                    long? Package_Size = null,
                    YNIndicator? Cached_Indicator = null,
                    YNIndicator? Listed_Indicator = null,
                    YNIndicator? Allow_Indicator = null,
                    VarBinaryInput Manifest_Bytes = default(VarBinaryInput),
                    byte[] Hash_MD5_Bytes = null,
                    byte[] Hash_SHA1_Bytes = null,
                    byte[] Hash_SHA256_Bytes = null,
                    byte[] Hash_SHA512_Bytes = null,
                    string FileName_Text = null,
                    YNIndicator? Deprecated_Indicator = null,
                    string DeprecationReason_Text = null,
                    string PackageData_Xml = null,
                    string Origin_Url = null,
                    YNIndicator? ClearAllow_Indicator = null
                )
                {
                    // Sizes follow the data. The Unicode user name is capped at 255 characters,
                    // the ANSI file name at 200, and the deprecation reason and origin URL at
                    // 1000. Each hash buffer has the digest length of its algorithm: 16 bytes for
                    // MD5, 20 for SHA-1, 32 for SHA-256 and 64 for SHA-512. Numbers, dates,
                    // indicators and XML take -1 in place of a length. The manifest goes through
                    // ToSqlValue before it is wrapped, while the hashes are passed as raw byte
                    // arrays.
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                        new GenericDbParameter("@Published_Date", DbType.DateTime, -1, ParameterDirection.Input, Published_Date),
                        new GenericDbParameter("@PublishedBy_User_Name", DbType.String, 255, ParameterDirection.Input, PublishedBy_User_Name),
                        new GenericDbParameter("@Package_Size", DbType.Int64, -1, ParameterDirection.Input, Package_Size),
                        new GenericDbParameter("@Cached_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Cached_Indicator),
                        new GenericDbParameter("@Listed_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Listed_Indicator),
                        new GenericDbParameter("@Allow_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Allow_Indicator),
                        new GenericDbParameter("@Manifest_Bytes", DbType.Binary, -1, ParameterDirection.Input, Manifest_Bytes.ToSqlValue()),
                        new GenericDbParameter("@Hash_MD5_Bytes", DbType.Binary, 16, ParameterDirection.Input, Hash_MD5_Bytes),
                        new GenericDbParameter("@Hash_SHA1_Bytes", DbType.Binary, 20, ParameterDirection.Input, Hash_SHA1_Bytes),
                        new GenericDbParameter("@Hash_SHA256_Bytes", DbType.Binary, 32, ParameterDirection.Input, Hash_SHA256_Bytes),
                        new GenericDbParameter("@Hash_SHA512_Bytes", DbType.Binary, 64, ParameterDirection.Input, Hash_SHA512_Bytes),
                        new GenericDbParameter("@FileName_Text", DbType.AnsiString, 200, ParameterDirection.Input, FileName_Text),
                        new GenericDbParameter("@Deprecated_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Deprecated_Indicator),
                        new GenericDbParameter("@DeprecationReason_Text", DbType.AnsiString, 1000, ParameterDirection.Input, DeprecationReason_Text),
                        new GenericDbParameter("@PackageData_Xml", DbType.Xml, -1, ParameterDirection.Input, PackageData_Xml),
                        new GenericDbParameter("@Origin_Url", DbType.AnsiString, 1000, ParameterDirection.Input, Origin_Url),
                        new GenericDbParameter("@ClearAllow_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, ClearAllow_Indicator),
                    };
                }
                /// <summary>
                /// A package version is named by the pair of feed id and package version id, both
                /// sent as Input Int32 values with the -1 size used for every non-text parameter in
                /// this class.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_DeletePackageVersion(
                    int? Feed_Id,
                    int? PackageVersion_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                    };
                }
                /// <summary>
                /// Builds the same two-element array as DeletePackageVersion, the feed id followed
                /// by the package version id.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetAnalysis(
                    int? Feed_Id,
                    int? PackageVersion_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                    };
                }
                /// <summary>
                /// The only argument is optional, so calling with no arguments sends a single null
                /// text parameter. Because the value is one AnsiString with -1 size rather than one
                /// parameter per feed, any number of feed ids fits in it.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetAnalysisStatistics(
                    string FeedIds_Csv = null
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@FeedIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, FeedIds_Csv),
                    };
                }
                /// <summary>
                /// Sends one Input Int32 for the feed. Nothing else narrows the call.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetEdgeNodeData(
                    int? Feed_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    };
                }
                /// <summary>
                /// Only the feed id is required. The stable-only indicator is sent as fixed-length
                /// ANSI, like every YNIndicator here. The search term is capped at 200 ANSI
                /// characters, the same width used for package names and file names elsewhere in
                /// this class.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetLatestPackageVersions(
                    int? Feed_Id,
                    YNIndicator? StableOnly_Indicator = null,
                    string SearchTerm_Text = null
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@StableOnly_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, StableOnly_Indicator),
                        new GenericDbParameter("@SearchTerm_Text", DbType.AnsiString, 200, ParameterDirection.Input, SearchTerm_Text),
                    };
                }
                /// <summary>
                /// Sends one Input Int32 for the feed. The array has the same shape as the one from
                /// GetEdgeNodeData.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetNoncanonical(
                    int? Feed_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    };
                }
                /// <summary>
                /// The file name is declared as AnsiString 200, the same width that
                /// CreateOrUpdatePackageVersion and ImportData use when they send FileName_Text, so
                /// a stored name and a lookup name have one declared size. Both arguments are
                /// required.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetPackageFromFileName(
                    int? Feed_Id,
                    string FileName_Text
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@FileName_Text", DbType.AnsiString, 200, ParameterDirection.Input, FileName_Text),
                    };
                }
                /// <summary>
                /// All four arguments are optional and default to null. Result_Code is declared as
                /// one fixed-length ANSI character, the same shape SetAnalysis uses to send it. The
                /// day count and row count are Int32, and the feed list is one unbounded
                /// AnsiString, as in GetAnalysisStatistics.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetPackagesWithAnalysis(
                    string FeedIds_Csv = null,
                    string Result_Code = null,
                    int? SinceDays_Count = null,
                    int? Row_Count = null
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@FeedIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, FeedIds_Csv),
                        new GenericDbParameter("@Result_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Result_Code),
                        new GenericDbParameter("@SinceDays_Count", DbType.Int32, -1, ParameterDirection.Input, SinceDays_Count),
                        new GenericDbParameter("@Row_Count", DbType.Int32, -1, ParameterDirection.Input, Row_Count),
                    };
                }
                /// <summary>
                /// Both ids must be given in order, even as null. The type, group, name, version
                /// and qualifier texts are optional. The type name is capped at 20 ANSI characters
                /// and the others at 200, the same widths ImportData uses for these fields.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetPackageVersion(
                    int? Feed_Id,
                    int? PackageVersion_Id,
                    string PackageType_Name = null,
                    string PackageGroup_Name = null,
                    string Package_Name = null,
                    string Package_Version = null,
                    string Qualifier_Text = null
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                        new GenericDbParameter("@PackageType_Name", DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                        new GenericDbParameter("@PackageGroup_Name", DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
                        new GenericDbParameter("@Package_Name", DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                        new GenericDbParameter("@Package_Version", DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
                        new GenericDbParameter("@Qualifier_Text", DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text),
                    };
                }
                /// <summary>
                /// Only the feed id is required. PackageName_Id and the three name texts are
                /// optional. This array has five elements: it has no version or qualifier, unlike
                /// GetPackageVersion.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetPackageVersions(
                    int? Feed_Id,
                    int? PackageName_Id = null,
                    string PackageType_Name = null,
                    string PackageGroup_Name = null,
                    string Package_Name = null
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageName_Id", DbType.Int32, -1, ParameterDirection.Input, PackageName_Id),
                        new GenericDbParameter("@PackageType_Name", DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                        new GenericDbParameter("@PackageGroup_Name", DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
                        new GenericDbParameter("@Package_Name", DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                    };
                }
                /// <summary>
                /// Neither argument has a default, so the qualifier must be given, even if it is
                /// null. It is sent as AnsiString 200, the width every Qualifier_Text parameter
                /// here uses.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetPackageVersionsByQualifier(
                    int? Feed_Id,
                    string Qualifier_Text
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Qualifier_Text", DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text),
                    };
                }
                /// <summary>
                /// CachedOnly_Indicator has no default, unlike most indicator arguments in this
                /// class, so every caller must pass a value or an explicit null.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetRetentionPackages(
                    int? Feed_Id,
                    YNIndicator? CachedOnly_Indicator
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@CachedOnly_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, CachedOnly_Indicator),
                    };
                }
                /// <summary>
                /// Feed_Size is the one InputOutput parameter here, and it defaults to null. A
                /// caller can send nothing for it and, after the call runs, read the value that
                /// comes back from element 1 of the returned array.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_GetTotalSize(
                    int? Feed_Id,
                    long? Feed_Size = null
                )
                {
                    // Feed_Size is declared Int64, matching Package_Size, so a total can pass the
                    // Int32 range.
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Feed_Size", DbType.Int64, -1, ParameterDirection.InputOutput, Feed_Size),
                    };
                }
                public static GenericDbParameter[] FeedPackageVersions_GetUniqueQualifiers(
                    int? Feed_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    };
                }
                /// <summary>
                /// Every argument except PackageName_Id is required in order. Unlike
                /// CreateOrUpdatePackageVersion, the version is named by type, group, name, version
                /// and qualifier texts rather than by PackageVersion_Id. The call also carries a
                /// download count and a last-downloaded date.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_ImportData(
                    int? Feed_Id,
                    string PackageType_Name,
                    string PackageGroup_Name,
                    string Package_Name,
                    string Package_Version,
                    string Qualifier_Text,
                    DateTime? Published_Date,
                    long? Package_Size,
                    long? Download_Count,
                    DateTime? LastDownloaded_Date,
                    YNIndicator? Cached_Indicator,
                    YNIndicator? Listed_Indicator,
                    VarBinaryInput Manifest_Bytes,
                    byte[] Hash_MD5_Bytes,
                    byte[] Hash_SHA1_Bytes,
                    byte[] Hash_SHA256_Bytes,
                    byte[] Hash_SHA512_Bytes,
                    string FileName_Text,
                    int? PackageName_Id = null
                )
                {
                    // The hash and manifest parameters repeat the types and sizes of
                    // CreateOrUpdatePackageVersion. PackageName_Id is the last element, at index
                    // 18, and is InputOutput, so a value set by the call can be read back from
                    // there.
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageType_Name", DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                        new GenericDbParameter("@PackageGroup_Name", DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
                        new GenericDbParameter("@Package_Name", DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                        new GenericDbParameter("@Package_Version", DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
                        new GenericDbParameter("@Qualifier_Text", DbType.AnsiString, 200, ParameterDirection.Input, Qualifier_Text),
                        new GenericDbParameter("@Published_Date", DbType.DateTime, -1, ParameterDirection.Input, Published_Date),
                        new GenericDbParameter("@Package_Size", DbType.Int64, -1, ParameterDirection.Input, Package_Size),
                        new GenericDbParameter("@Download_Count", DbType.Int64, -1, ParameterDirection.Input, Download_Count),
                        new GenericDbParameter("@LastDownloaded_Date", DbType.DateTime, -1, ParameterDirection.Input, LastDownloaded_Date),
                        new GenericDbParameter("@Cached_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Cached_Indicator),
                        new GenericDbParameter("@Listed_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Listed_Indicator),
                        new GenericDbParameter("@Manifest_Bytes", DbType.Binary, -1, ParameterDirection.Input, Manifest_Bytes.ToSqlValue()),
                        new GenericDbParameter("@Hash_MD5_Bytes", DbType.Binary, 16, ParameterDirection.Input, Hash_MD5_Bytes),
                        new GenericDbParameter("@Hash_SHA1_Bytes", DbType.Binary, 20, ParameterDirection.Input, Hash_SHA1_Bytes),
                        new GenericDbParameter("@Hash_SHA256_Bytes", DbType.Binary, 32, ParameterDirection.Input, Hash_SHA256_Bytes),
                        new GenericDbParameter("@Hash_SHA512_Bytes", DbType.Binary, 64, ParameterDirection.Input, Hash_SHA512_Bytes),
                        new GenericDbParameter("@FileName_Text", DbType.AnsiString, 200, ParameterDirection.Input, FileName_Text),
                        new GenericDbParameter("@PackageName_Id", DbType.Int32, -1, ParameterDirection.InputOutput, PackageName_Id),
                    };
                }
                /// <summary>
                /// The source and target ids are sent in, and SourceAction_Code is InputOutput at
                /// index 3. It is declared as one fixed-length ANSI character and defaults to null,
                /// so a caller can send nothing and read back the code the call leaves there.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_MergePackageVersion(
                    int? Feed_Id,
                    int? Source_PackageVersion_Id,
                    int? Target_PackageVersion_Id,
                    string SourceAction_Code = null
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Source_PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, Source_PackageVersion_Id),
                        new GenericDbParameter("@Target_PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, Target_PackageVersion_Id),
                        new GenericDbParameter("@SourceAction_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.InputOutput, SourceAction_Code),
                    };
                }
                /// <summary>
                /// Sends three Input Int32 ids: feed, package version and package name. All are
                /// required, so a single download needs the package name id as well as the version
                /// id.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_RecordDownload(
                    int? Feed_Id,
                    int? PackageVersion_Id,
                    int? PackageName_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                        new GenericDbParameter("@PackageName_Id", DbType.Int32, -1, ParameterDirection.Input, PackageName_Id),
                    };
                }
                /// <summary>
                /// The argument is a non-generic IEnumerable, passed to the two-argument
                /// GenericDbParameter constructor with only a name and a value. No DbType, size or
                /// direction is set here, so these come from that constructor overload.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_RecordDownloadBulk(
                    IEnumerable Downloads_Table
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Downloads_Table", Downloads_Table),
                    };
                }
                /// <summary>
                /// All four arguments are required. Result_Code is one fixed-length ANSI character,
                /// matching the filter in GetPackagesWithAnalysis. Detail_Text is capped at 1000
                /// ANSI characters, the same width as the deprecation reason.
                /// </summary>
                public static GenericDbParameter[] FeedPackageVersions_SetAnalysis(
                    int? Feed_Id,
                    int? PackageVersion_Id,
                    string Result_Code,
                    string Detail_Text
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageVersion_Id", DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                        new GenericDbParameter("@Result_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Result_Code),
                        new GenericDbParameter("@Detail_Text", DbType.AnsiString, 1000, ParameterDirection.Input, Detail_Text),
                    };
                }
                #endregion

                #region FeedReplications
                /// <summary>
                /// The configuration is sent as XML. FeedReplication_Id is InputOutput, last at
                /// index 2, and defaults to null, so one array can carry an existing id in and
                /// bring back whatever id the call sets. The draft indicator is optional.
                /// </summary>
                public static GenericDbParameter[] FeedReplications_CreateOrUpdateReplication(
                    string FeedReplication_Configuration,
                    YNIndicator? Draft_Indicator = null,
                    int? FeedReplication_Id = null
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@FeedReplication_Configuration", DbType.Xml, -1, ParameterDirection.Input, FeedReplication_Configuration),
                        new GenericDbParameter("@Draft_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Draft_Indicator),
                        new GenericDbParameter("@FeedReplication_Id", DbType.Int32, -1, ParameterDirection.InputOutput, FeedReplication_Id),
                    };
                }
                /// <summary>
                /// Sends one Input Int32 replication id.
                /// </summary>
                public static GenericDbParameter[] FeedReplications_DeleteReplication(
                    int? FeedReplication_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@FeedReplication_Id", DbType.Int32, -1, ParameterDirection.Input, FeedReplication_Id),
                    };
                }
                /// <summary>
                /// Sends one Input Int32 replication id, the same shape as DeleteReplication.
                /// </summary>
                public static GenericDbParameter[] FeedReplications_GetReplication(
                    int? FeedReplication_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@FeedReplication_Id", DbType.Int32, -1, ParameterDirection.Input, FeedReplication_Id),
                    };
                }
                /// <summary>
                /// Returns an empty array rather than null, so code that loops over the parameters
                /// or passes them on needs no special case for a call that takes none.
                /// </summary>
                public static GenericDbParameter[] FeedReplications_GetReplications()
                {
                    return new GenericDbParameter[]
                    {
                    };
                }
                /// <summary>
                /// Before_Date is required and sent as DbType.DateTime; it is the only value that
                /// bounds which drafts the call acts on.
                /// </summary>
                public static GenericDbParameter[] FeedReplications_PurgeDrafts(
                    DateTime? Before_Date
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Before_Date", DbType.DateTime, -1, ParameterDirection.Input, Before_Date),
                    };
                }
                /// <summary>
                /// Only the replication id is sent, and no date value is passed from this method.
                /// </summary>
                public static GenericDbParameter[] FeedReplications_SetLastRunDate(
                    int? FeedReplication_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@FeedReplication_Id", DbType.Int32, -1, ParameterDirection.Input, FeedReplication_Id),
                    };
                }
                #endregion

                #region FeedRetentionRules
                /// <summary>
                /// Only the feed id is required. The configuration goes as XML, and Sequence_Number
                /// is InputOutput at index 3 and defaults to null, so a value set by the call can
                /// be read back from that element.
                /// </summary>
                public static GenericDbParameter[] FeedRetentionRules_CreateOrUpdateRule(
                    int? Feed_Id,
                    string FeedRetention_Configuration = null,
                    YNIndicator? Active_Indicator = null,
                    int? Sequence_Number = null
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@FeedRetention_Configuration", DbType.Xml, -1, ParameterDirection.Input, FeedRetention_Configuration),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                        new GenericDbParameter("@Sequence_Number", DbType.Int32, -1, ParameterDirection.InputOutput, Sequence_Number),
                    };
                }
                /// <summary>
                /// A rule is named by the pair of feed id and sequence number, both Input Int32 and
                /// both required.
                /// </summary>
                public static GenericDbParameter[] FeedRetentionRules_DeleteRule(
                    int? Feed_Id,
                    int? Sequence_Number
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Sequence_Number", DbType.Int32, -1, ParameterDirection.Input, Sequence_Number),
                    };
                }
                /// <summary>
                /// Sends one Input Int32 feed id.
                /// </summary>
                public static GenericDbParameter[] FeedRetentionRules_GetRules(
                    int? Feed_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    };
                }
                /// <summary>
                /// Sends the feed id and two sequence numbers, all required Input Int32 values, in
                /// the order feed, first, second.
                /// </summary>
                public static GenericDbParameter[] FeedRetentionRules_ResequenceRule(
                    int? Feed_Id,
                    int? First_Sequence_Number,
                    int? Second_Sequence_Number
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@First_Sequence_Number", DbType.Int32, -1, ParameterDirection.Input, First_Sequence_Number),
                        new GenericDbParameter("@Second_Sequence_Number", DbType.Int32, -1, ParameterDirection.Input, Second_Sequence_Number),
                    };
                }
                /// <summary>
                /// All four values are required Input Int32 parameters. LastDeleted_Count is Int32
                /// rather than Int64, so the count it holds must fit the Int32 range.
                /// </summary>
                public static GenericDbParameter[] FeedRetentionRules_SetLastDeletedExecution(
                    int? Feed_Id,
                    int? Sequence_Number,
                    int? LastDeleted_Execution_Id,
                    int? LastDeleted_Count
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Sequence_Number", DbType.Int32, -1, ParameterDirection.Input, Sequence_Number),
                        new GenericDbParameter("@LastDeleted_Execution_Id", DbType.Int32, -1, ParameterDirection.Input, LastDeleted_Execution_Id),
                        new GenericDbParameter("@LastDeleted_Count", DbType.Int32, -1, ParameterDirection.Input, LastDeleted_Count),
                    };
                }
                #endregion

                #region Feeds
                /// <summary>
                /// Sends the feed id and connector id as Input Int32 values. The array has the same
                /// shape as the one from DeleteFeedConnector.
                /// </summary>
                public static GenericDbParameter[] Feeds_AddFeedConnector(
                    int? Feed_Id,
                    int? Connector_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Connector_Id", DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                    };
                }
                /// <summary>
                /// Sends the feed id and scanner id as Input Int32 values, in that order.
                /// </summary>
                public static GenericDbParameter[] Feeds_AddPackageContainerScanner(
                    int? Feed_Id,
                    int? PackageContainerScanner_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@PackageContainerScanner_Id", DbType.Int32, -1, ParameterDirection.Input, PackageContainerScanner_Id),
                    };
                }
                /// <summary>
                /// The name is Unicode and capped at 50 characters. The type name is ANSI and
                /// capped at 20, as package type names are. The configuration goes as XML. Feed_Id
                /// is InputOutput at index 3 and defaults to null, so the id the call sets can be
                /// read back from that element.
                /// </summary>
                public static GenericDbParameter[] Feeds_CreateFeed(
                    string Feed_Name,
                    string FeedType_Name,
                    string FeedConfiguration_Xml,
                    int? Feed_Id = null
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Name", DbType.String, 50, ParameterDirection.Input, Feed_Name),
                        new GenericDbParameter("@FeedType_Name", DbType.AnsiString, 20, ParameterDirection.Input, FeedType_Name),
                        new GenericDbParameter("@FeedConfiguration_Xml", DbType.Xml, -1, ParameterDirection.Input, FeedConfiguration_Xml),
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Feed_Id),
                    };
                }
                /// <summary>
                /// Sends one Input Int32 feed id.
                /// </summary>
                public static GenericDbParameter[] Feeds_DeleteFeed(
                    int? Feed_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    };
                }
                /// <summary>
                /// Builds the same two-element array as AddFeedConnector, the feed id followed by
                /// the connector id.
                /// </summary>
                public static GenericDbParameter[] Feeds_DeleteFeedConnector(
                    int? Feed_Id,
                    int? Connector_Id
                )
                {
                    return new[]
                    {
                        new GenericDbParameter("@Feed_Id", DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                        new GenericDbParameter("@Connector_Id", DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                    };
                }
                #endregion
            }
        }
    }
}
