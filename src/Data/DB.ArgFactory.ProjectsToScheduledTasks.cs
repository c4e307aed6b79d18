/*
 * Builds the parameter lists for database calls about projects and builds, replication clients,
 * RMetadata providers, RPM repository data, RubyGems and scheduled tasks. Each static method takes
 * typed arguments and returns a GenericDbParameter array. Each entry holds an @-prefixed name, a
 * DbType, a size, a direction and the argument value, in the order the arguments are declared. The
 * methods share no state, and the ones with no arguments return Array.Empty. Most entries are
 * Input. Three are InputOutput, and two methods pass enumerable table values through a
 * two-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Privobex.Data;

namespace Privobex.AlreFen.Data;

#nullable enable
#pragma warning disable

/// <summary>
/// Provides database API access methods.
/// </summary>
public static partial class DB
{
    /// <summary>
    /// Contains the configuration and methods for executing queries and statements against this database.
    /// </summary>
    public sealed partial class Context : AlreFenDatabaseContext
    {
        private static partial class ArgFactory
        {
            /// <summary>
            /// A build id and a comment sequence number together address one comment. Both are
            /// nullable and are passed through unchanged.
            /// </summary>
            public static GenericDbParameter[] Projects_GetBuildComment(Int32? ProjectBuild_Id, Int32? Comment_Sequence)
            {
                // Each call allocates a new array and new parameter objects, so a caller can
                // change the returned entries without affecting any later call.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ProjectBuild_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
                    new GenericDbParameter("@Comment_Sequence", System.Data.DbType.Int32, -1, ParameterDirection.Input, Comment_Sequence)
                };
            }

            /// <summary>
            /// Takes one build id. Like every integer parameter in this file, it is sent as Int32
            /// with size -1.
            /// </summary>
            public static GenericDbParameter[] Projects_GetBuildInfo(Int32? ProjectBuild_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ProjectBuild_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id)
                };
            }

            public static GenericDbParameter[] Projects_GetBuilds(Int32? Project_Id = null, Privobex.Data.YNIndicator? IncludeArchived_Indicator = null, String? BuildStatus_Code = null, String? Release_Number = null, Int32? Count = null)
            {
                // The YNIndicator goes out as AnsiStringFixedLength with size -1, while
                // @BuildStatus_Code, a plain string, gets an explicit size of 1. Every indicator
                // in this file uses the same -1 pattern.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Project_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Project_Id),
                    new GenericDbParameter("@IncludeArchived_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeArchived_Indicator),
                    new GenericDbParameter("@BuildStatus_Code", System.Data.DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, BuildStatus_Code),
                    new GenericDbParameter("@Release_Number", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Release_Number),
                    new GenericDbParameter("@Count", System.Data.DbType.Int32, -1, ParameterDirection.Input, Count)
                };
            }

            /// <summary>
            /// Addresses a single SBOM record by its own id rather than through its build id.
            /// </summary>
            public static GenericDbParameter[] Projects_GetBuildSbom(Int32? ProjectBuildSbom_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ProjectBuildSbom_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ProjectBuildSbom_Id)
                };
            }

            public static GenericDbParameter[] Projects_GetBuildSboms(Int32? ProjectBuild_Id, Int32? Row_Count = null)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ProjectBuild_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
                    new GenericDbParameter("@Row_Count", System.Data.DbType.Int32, -1, ParameterDirection.Input, Row_Count)
                };
            }

            /// <summary>
            /// The three package-naming strings are required, and the version text, version id and
            /// inactive indicator are optional. The version can be given as text, as an id, or
            /// both, and both slots are always present in the result.
            /// </summary>
            public static GenericDbParameter[] Projects_GetBuildsByPackage(String PackageType_Name, String PackageGroup_Name, String Package_Name, String? Package_Version = null, Int32? PackageVersion_Id = null, Privobex.Data.YNIndicator? IncludeInactive_Indicator = null)
            {
                // @PackageType_Name is sized 20 here and in the two edge-node package builders,
                // but RMetadata_CreateOrUpdateProvider sizes the same name at 200. Changing one
                // does not change the others. Group, name and version are sized 200.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                    new GenericDbParameter("@PackageGroup_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
                    new GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                    new GenericDbParameter("@Package_Version", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
                    new GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                    new GenericDbParameter("@IncludeInactive_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator)
                };
            }

            /// <summary>
            /// Takes no arguments, but the returned array is never null, so callers can pass it on
            /// without a null check.
            /// </summary>
            public static GenericDbParameter[] Projects_GetBuildStages()
            {
                // Array.Empty hands back a shared zero-length instance instead of allocating one.
                // Sharing it is harmless because an empty array has no elements that could be
                // changed.
                return Array.Empty<GenericDbParameter>();
            }

            /// <summary>
            /// Sends the same two integer entries as Projects_ResolveIssue. An issue is addressed
            /// by project id plus issue sequence rather than by a single id.
            /// </summary>
            public static GenericDbParameter[] Projects_GetIssue(Int32? Project_Id, Int32? Issue_Sequence)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Project_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Project_Id),
                    new GenericDbParameter("@Issue_Sequence", System.Data.DbType.Int32, -1, ParameterDirection.Input, Issue_Sequence)
                };
            }

            /// <summary>
            /// Both arguments are optional, so the call can look up by id, by name, or pass both as
            /// null. The name is sent as AnsiString sized 200.
            /// </summary>
            public static GenericDbParameter[] Projects_GetProject(Int32? Project_Id = null, String? Project_Name = null)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Project_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Project_Id),
                    new GenericDbParameter("@Project_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Project_Name)
                };
            }

            /// <summary>
            /// Returns a single project id entry, the same shape as the other one-id builders in
            /// this file.
            /// </summary>
            public static GenericDbParameter[] Projects_GetProjectInfo(Int32? Project_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Project_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Project_Id)
                };
            }

            /// <summary>
            /// Has no filters, so it returns the shared empty array like the other argument-less
            /// builders.
            /// </summary>
            public static GenericDbParameter[] Projects_GetProjects()
            {
                return Array.Empty<GenericDbParameter>();
            }

            /// <summary>
            /// Produces the same empty result as Projects_GetProjects, so the two calls cannot be
            /// told apart by their parameters.
            /// </summary>
            public static GenericDbParameter[] Projects_GetProjectsDashboard()
            {
                return Array.Empty<GenericDbParameter>();
            }

            /// <summary>
            /// This is the only builder that transforms an argument. OriginalSbom_Bytes is
            /// converted by its ToSqlValue method before it is wrapped, while every other value is
            /// passed as received.
            /// </summary>
            public static GenericDbParameter[] Projects_ImportBuildSbom(Int32? ProjectBuild_Id, Privobex.Data.VarBinaryInput OriginalSbom_Bytes, String Format_Code, DateTime? Upload_Date)
            {
                // @Format_Code is a one-character fixed-length string. @Upload_Date is a nullable
                // DateTime passed as received, so a null date stays null rather than being
                // replaced here.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ProjectBuild_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
                    new GenericDbParameter("@OriginalSbom_Bytes", System.Data.DbType.Binary, -1, ParameterDirection.Input, OriginalSbom_Bytes.ToSqlValue()),
                    new GenericDbParameter("@Format_Code", System.Data.DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Format_Code),
                    new GenericDbParameter("@Upload_Date", System.Data.DbType.DateTime, -1, ParameterDirection.Input, Upload_Date)
                };
            }

            /// <summary>
            /// The stage name is sent as AnsiString sized 50, which is narrower than the 200 used
            /// for project and package names.
            /// </summary>
            public static GenericDbParameter[] Projects_PromoteBuild(Int32? ProjectBuild_Id, String ProjectBuildStage_Name)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ProjectBuild_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
                    new GenericDbParameter("@ProjectBuildStage_Name", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, ProjectBuildStage_Name)
                };
            }

            /// <summary>
            /// Its shape is identical to Projects_GetIssue, so the two must be changed together if
            /// the issue key ever changes.
            /// </summary>
            public static GenericDbParameter[] Projects_ResolveIssue(Int32? Project_Id, Int32? Issue_Sequence)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Project_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Project_Id),
                    new GenericDbParameter("@Issue_Sequence", System.Data.DbType.Int32, -1, ParameterDirection.Input, Issue_Sequence)
                };
            }

            /// <summary>
            /// The status code is required here, unlike the optional filter of the same name in
            /// Projects_GetBuilds. Both are fixed-length with size 1.
            /// </summary>
            public static GenericDbParameter[] Projects_SetBuildStatus(Int32? ProjectBuild_Id, String BuildStatus_Code)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ProjectBuild_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
                    new GenericDbParameter("@BuildStatus_Code", System.Data.DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, BuildStatus_Code)
                };
            }

            /// <summary>
            /// Links a build id and a package version id to a one-character result code and a
            /// detail text.
            /// </summary>
            public static GenericDbParameter[] Projects_SetPackageAnalysis(Int32? ProjectBuild_Id, Int32? PackageVersion_Id, String Result_Code, String Detail_Text)
            {
                // @Detail_Text uses DbType.String, the Unicode type, sized 1000, while the codes
                // around it use the ANSI types. Changing it to AnsiString would change how
                // non-ASCII characters in the detail are sent.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ProjectBuild_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id),
                    new GenericDbParameter("@PackageVersion_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, PackageVersion_Id),
                    new GenericDbParameter("@Result_Code", System.Data.DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Result_Code),
                    new GenericDbParameter("@Detail_Text", System.Data.DbType.String, 1000, ParameterDirection.Input, Detail_Text)
                };
            }

            /// <summary>
            /// Takes one build id, the same single-entry shape as Projects_GetBuildInfo.
            /// </summary>
            public static GenericDbParameter[] Projects_UpdateIssuesForBuild(Int32? ProjectBuild_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ProjectBuild_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ProjectBuild_Id)
                };
            }

            /// <summary>
            /// This is the largest builder here, with thirteen entries: nine required arguments
            /// followed by four optional ones that default to null. Trailing arguments that are
            /// omitted still produce their slots, holding null.
            /// </summary>
            public static GenericDbParameter[] ReplicationClients_CreateOrUpdateEntry(Int32? Feed_Id, String IPAddress_Text, String Client_Name, String UserAgent_Text, Privobex.Data.YNIndicator? EdgeNode_Indicator, String InstanceCategory_Name, String InstanceSubcategory_Name, Privobex.Data.YNIndicator? Error_Indicator, String Status_Text, String? LastEvent_Text = null, String? ExecutionLog_Url = null, Privobex.Data.YNIndicator? Completed_Indicator = null, String? LastSpokeExecution_XML = null)
            {
                // The address, client name, user agent and both instance names are ANSI strings
                // sized 50. @Status_Text and @LastEvent_Text are Unicode with size -1, and
                // @ExecutionLog_Url is sized 500. @LastSpokeExecution_XML is passed as a plain
                // string but declared as DbType.Xml.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@IPAddress_Text", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, IPAddress_Text),
                    new GenericDbParameter("@Client_Name", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, Client_Name),
                    new GenericDbParameter("@UserAgent_Text", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, UserAgent_Text),
                    new GenericDbParameter("@EdgeNode_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, EdgeNode_Indicator),
                    new GenericDbParameter("@InstanceCategory_Name", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, InstanceCategory_Name),
                    new GenericDbParameter("@InstanceSubcategory_Name", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, InstanceSubcategory_Name),
                    new GenericDbParameter("@Error_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Error_Indicator),
                    new GenericDbParameter("@Status_Text", System.Data.DbType.String, -1, ParameterDirection.Input, Status_Text),
                    new GenericDbParameter("@LastEvent_Text", System.Data.DbType.String, -1, ParameterDirection.Input, LastEvent_Text),
                    new GenericDbParameter("@ExecutionLog_Url", System.Data.DbType.AnsiString, 500, ParameterDirection.Input, ExecutionLog_Url),
                    new GenericDbParameter("@Completed_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Completed_Indicator),
                    new GenericDbParameter("@LastSpokeExecution_XML", System.Data.DbType.Xml, -1, ParameterDirection.Input, LastSpokeExecution_XML)
                };
            }

            /// <summary>
            /// Takes the client's numeric id, whereas ReplicationClients_CreateOrUpdateEntry
            /// receives no such id among its arguments.
            /// </summary>
            public static GenericDbParameter[] ReplicationClients_DeleteClient(Int32? ReplicationClient_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ReplicationClient_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ReplicationClient_Id)
                };
            }

            /// <summary>
            /// Has no filters and returns the shared empty array.
            /// </summary>
            public static GenericDbParameter[] ReplicationClients_GetClients()
            {
                return Array.Empty<GenericDbParameter>();
            }

            public static GenericDbParameter[] ReplicationClients_GetEdgeNode(String Client_Name, String IPAddress_Text, String Feed_Name)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Client_Name", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, Client_Name),
                    new GenericDbParameter("@IPAddress_Text", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, IPAddress_Text),
                    new GenericDbParameter("@Feed_Name", System.Data.DbType.String, 50, ParameterDirection.Input, Feed_Name)
                };
            }

            /// <summary>
            /// Its only entry is InputOutput. The caller's value, null by default, is sent in, and
            /// the same slot can also carry a value back.
            /// </summary>
            public static GenericDbParameter[] ReplicationClients_GetEdgeNodeCount(Int32? EdgeNode_Count = null)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@EdgeNode_Count", System.Data.DbType.Int32, -1, ParameterDirection.InputOutput, EdgeNode_Count)
                };
            }

            /// <summary>
            /// Takes the feed plus the full package coordinate: type, group, name and version. All
            /// of them are required here, unlike Projects_GetBuildsByPackage, where the version is
            /// optional.
            /// </summary>
            public static GenericDbParameter[] ReplicationClients_GetEdgeNodePackageData(Int32? Feed_Id, String PackageType_Name, String PackageGroup_Name, String Package_Name, String Package_Version)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                    new GenericDbParameter("@PackageGroup_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, PackageGroup_Name),
                    new GenericDbParameter("@Package_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Name),
                    new GenericDbParameter("@Package_Version", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Version)
                };
            }

            public static GenericDbParameter[] ReplicationClients_RecordEdgeNodeDockerStats(Int32? Feed_Id, Int32? ReplicationClient_Id, System.Collections.IEnumerable Images_Table)
            {
                // Places the two scalar ids first and the table last. The enumerable is handed to
                // the constructor as received.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@ReplicationClient_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ReplicationClient_Id),
                    new GenericDbParameter("@Images_Table", Images_Table)
                };
            }

            /// <summary>
            /// A single package type name, sized 20, accompanies the whole packages table, which is
            /// passed through the same two-argument constructor as the images table.
            /// </summary>
            public static GenericDbParameter[] ReplicationClients_RecordEdgeNodePackageStats(Int32? ReplicationClient_Id, String PackageType_Name, System.Collections.IEnumerable Packages_Table)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ReplicationClient_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ReplicationClient_Id),
                    new GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 20, ParameterDirection.Input, PackageType_Name),
                    new GenericDbParameter("@Packages_Table", Packages_Table)
                };
            }

            /// <summary>
            /// The provider id is the last, optional argument and the only InputOutput entry in
            /// this method. A call can pass null for it, and the slot can also carry a value back.
            /// </summary>
            public static GenericDbParameter[] RMetadata_CreateOrUpdateProvider(String PackageType_Name, String Url_Text, String RMetadataProvider_Configuration, Int32? RMetadataProvider_Id = null)
            {
                // @Url_Text is sized 1000, and the configuration string is declared as DbType.Xml.
                // @PackageType_Name is sized 200 here, not the 20 used by the package and
                // edge-node builders.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@PackageType_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, PackageType_Name),
                    new GenericDbParameter("@Url_Text", System.Data.DbType.AnsiString, 1000, ParameterDirection.Input, Url_Text),
                    new GenericDbParameter("@RMetadataProvider_Configuration", System.Data.DbType.Xml, -1, ParameterDirection.Input, RMetadataProvider_Configuration),
                    new GenericDbParameter("@RMetadataProvider_Id", System.Data.DbType.Int32, -1, ParameterDirection.InputOutput, RMetadataProvider_Id)
                };
            }

            /// <summary>
            /// Takes only the provider id, the same single-entry shape as RMetadata_DeleteProvider.
            /// </summary>
            public static GenericDbParameter[] RMetadata_DeletePackageVersions(Int32? RMetadataProvider_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@RMetadataProvider_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, RMetadataProvider_Id)
                };
            }

            public static GenericDbParameter[] RMetadata_DeleteProvider(Int32? RMetadataProvider_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@RMetadataProvider_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, RMetadataProvider_Id)
                };
            }

            /// <summary>
            /// Identifies one version by provider id, package-name id and version text. All three
            /// entries are sent even when their values are null.
            /// </summary>
            public static GenericDbParameter[] RMetadata_GetPackageVersion(Int32? RMetadataProvider_Id, Int32? PackageName_Id, String Package_Version)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@RMetadataProvider_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, RMetadataProvider_Id),
                    new GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, PackageName_Id),
                    new GenericDbParameter("@Package_Version", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Version)
                };
            }

            /// <summary>
            /// If PackageName_Id is omitted, its slot holds null, and both entries are still
            /// present.
            /// </summary>
            public static GenericDbParameter[] RMetadata_GetPackageVersions(Int32? RMetadataProvider_Id, Int32? PackageName_Id = null)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@RMetadataProvider_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, RMetadataProvider_Id),
                    new GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, PackageName_Id)
                };
            }

            /// <summary>
            /// Has no filters and returns the shared empty array.
            /// </summary>
            public static GenericDbParameter[] RMetadata_GetProviders()
            {
                return Array.Empty<GenericDbParameter>();
            }

            public static GenericDbParameter[] RMetadata_SetPackage(Int32? RMetadataProvider_Id, Int32? PackageName_Id, DateTime? LastSearch_Date, String LastSearchResult_Code, String Latest_Version, String Latest_Stable_Version)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@RMetadataProvider_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, RMetadataProvider_Id),
                    new GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, PackageName_Id),
                    new GenericDbParameter("@LastSearch_Date", System.Data.DbType.DateTime, -1, ParameterDirection.Input, LastSearch_Date),
                    new GenericDbParameter("@LastSearchResult_Code", System.Data.DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, LastSearchResult_Code),
                    new GenericDbParameter("@Latest_Version", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Latest_Version),
                    new GenericDbParameter("@Latest_Stable_Version", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Latest_Stable_Version)
                };
            }

            /// <summary>
            /// Sends the version text sized 200 and the package info as a plain string declared
            /// DbType.Xml. This matches how RMetadata_CreateOrUpdateProvider declares its
            /// configuration.
            /// </summary>
            public static GenericDbParameter[] RMetadata_SetPackageVersion(Int32? RMetadataProvider_Id, Int32? PackageName_Id, String Package_Version, String PackageInfo_Configuration)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@RMetadataProvider_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, RMetadataProvider_Id),
                    new GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, PackageName_Id),
                    new GenericDbParameter("@Package_Version", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Package_Version),
                    new GenericDbParameter("@PackageInfo_Configuration", System.Data.DbType.Xml, -1, ParameterDirection.Input, PackageInfo_Configuration)
                };
            }

            /// <summary>
            /// Takes a single feed id, which Rpm_SetRepositoryData and Rpm_SetRepositoryDataDirty
            /// also take first.
            /// </summary>
            public static GenericDbParameter[] Rpm_GetRepositoryData(Int32? Feed_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id)
                };
            }

            /// <summary>
            /// Both hash slots are Binary sized 32, the length of a SHA-256 digest, and each hash
            /// pairs with an Int64 size. Int64 lets sizes above Int32.MaxValue (2147483647) fit.
            /// Each hash-and-size pair has a plain variant and an Open variant.
            /// </summary>
            public static GenericDbParameter[] Rpm_SetRepositoryData(Int32? Feed_Id, String DataType_Name, Byte[]? SHA256_Bytes, Byte[]? Open_SHA256_Bytes, Int64? Data_Size, Int64? Open_Data_Size)
            {
                // The byte arrays are nullable and passed as received, so a null hash goes out as
                // null rather than as a zero-filled array.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@DataType_Name", System.Data.DbType.AnsiString, 20, ParameterDirection.Input, DataType_Name),
                    new GenericDbParameter("@SHA256_Bytes", System.Data.DbType.Binary, 32, ParameterDirection.Input, SHA256_Bytes),
                    new GenericDbParameter("@Open_SHA256_Bytes", System.Data.DbType.Binary, 32, ParameterDirection.Input, Open_SHA256_Bytes),
                    new GenericDbParameter("@Data_Size", System.Data.DbType.Int64, -1, ParameterDirection.Input, Data_Size),
                    new GenericDbParameter("@Open_Data_Size", System.Data.DbType.Int64, -1, ParameterDirection.Input, Open_Data_Size)
                };
            }

            /// <summary>
            /// Takes only the feed id, with none of the hash or size values that
            /// Rpm_SetRepositoryData carries.
            /// </summary>
            public static GenericDbParameter[] Rpm_SetRepositoryDataDirty(Int32? Feed_Id)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id)
                };
            }

            /// <summary>
            /// Two required ids are followed by seven optional URLs that default to null. All nine
            /// entries are present whichever URLs are supplied.
            /// </summary>
            public static GenericDbParameter[] RubyGems_CreateOrUpdatePackage(Int32? Feed_Id, Int32? PackageName_Id, String? Project_Url = null, String? Homepage_Url = null, String? Wiki_Url = null, String? Documentation_Url = null, String? MailingList_Url = null, String? SourceCode_Url = null, String? BugTracker_Url = null)
            {
                // Every URL slot is ANSI sized 1000, the same width as @Url_Text in
                // RMetadata_CreateOrUpdateProvider.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@PackageName_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, PackageName_Id),
                    new GenericDbParameter("@Project_Url", System.Data.DbType.AnsiString, 1000, ParameterDirection.Input, Project_Url),
                    new GenericDbParameter("@Homepage_Url", System.Data.DbType.AnsiString, 1000, ParameterDirection.Input, Homepage_Url),
                    new GenericDbParameter("@Wiki_Url", System.Data.DbType.AnsiString, 1000, ParameterDirection.Input, Wiki_Url),
                    new GenericDbParameter("@Documentation_Url", System.Data.DbType.AnsiString, 1000, ParameterDirection.Input, Documentation_Url),
                    new GenericDbParameter("@MailingList_Url", System.Data.DbType.AnsiString, 1000, ParameterDirection.Input, MailingList_Url),
                    new GenericDbParameter("@SourceCode_Url", System.Data.DbType.AnsiString, 1000, ParameterDirection.Input, SourceCode_Url),
                    new GenericDbParameter("@BugTracker_Url", System.Data.DbType.AnsiString, 1000, ParameterDirection.Input, BugTracker_Url)
                };
            }

            /// <summary>
            /// Takes a feed id and a gem name; the name is ANSI sized 200.
            /// </summary>
            public static GenericDbParameter[] RubyGems_GetGem(Int32? Feed_Id, String Gem_Name)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Gem_Name", System.Data.DbType.AnsiString, 200, ParameterDirection.Input, Gem_Name)
                };
            }

            /// <summary>
            /// ScheduledTask_Id is the last optional argument and the only InputOutput entry here,
            /// so a call can pass null for it while the slot can return a value. Feed and connector
            /// ids are optional plain inputs.
            /// </summary>
            public static GenericDbParameter[] ScheduledTasks_CreateScheduledTask(String ScheduledTaskType_Code, String CronExpression_Text, Privobex.Data.YNIndicator? Active_Indicator, Int32? Feed_Id = null, Int32? Connector_Id = null, Int32? ScheduledTask_Id = null)
            {
                // The task type code and cron text are ANSI sized 50. The active flag follows the
                // indicator pattern of a fixed-length string with size -1.
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ScheduledTaskType_Code", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, ScheduledTaskType_Code),
                    new GenericDbParameter("@CronExpression_Text", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, CronExpression_Text),
                    new GenericDbParameter("@Active_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id),
                    new GenericDbParameter("@Connector_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Connector_Id),
                    new GenericDbParameter("@ScheduledTask_Id", System.Data.DbType.Int32, -1, ParameterDirection.InputOutput, ScheduledTask_Id)
                };
            }

            /// <summary>
            /// Feed_Id defaults to null, but a call with no argument still sends one entry rather
            /// than returning an empty array.
            /// </summary>
            public static GenericDbParameter[] ScheduledTasks_GetScheduledTasks(Int32? Feed_Id = null)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, Feed_Id)
                };
            }

            /// <summary>
            /// Here ScheduledTask_Id is a plain Input and comes first, unlike
            /// ScheduledTasks_CreateScheduledTask, where it is last and InputOutput. Only the cron
            /// text and active flag are sent with it.
            /// </summary>
            public static GenericDbParameter[] ScheduledTasks_UpdateScheduledTask(Int32? ScheduledTask_Id, String CronExpression_Text, Privobex.Data.YNIndicator? Active_Indicator)
            {
                return new GenericDbParameter[]
                {
                    new GenericDbParameter("@ScheduledTask_Id", System.Data.DbType.Int32, -1, ParameterDirection.Input, ScheduledTask_Id),
                    new GenericDbParameter("@CronExpression_Text", System.Data.DbType.AnsiString, 50, ParameterDirection.Input, CronExpression_Text),
                    new GenericDbParameter("@Active_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator)
                };
            }
        }
    }
}

#pragma warning restore
#nullable disable
