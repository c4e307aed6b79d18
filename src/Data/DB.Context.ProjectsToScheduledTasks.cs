/*
 * Maps named stored procedures of the AlreFenCoreEx database onto typed methods of DB.Context,
 * covering projects and builds, replication clients and edge nodes, RMetadata providers, RPM
 * repository data, RubyGems packages and scheduled tasks. Each method builds its argument object
 * with the ArgFactory method of the same name. It then passes that object and the procedure name,
 * as a string, to one of the context's execution helpers, chosen by the shape of the reply:
 * nothing, a scalar, one row, one table or several result sets. Most procedures have a synchronous
 * method and an Async twin that send the same arguments to the same procedure, so a change to one
 * must be copied to the other. This part of the class keeps no fields, and each call stands alone.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;

namespace Privobex.AlreFen.Data
{
    /// <summary>Encapsulates stored procedures and tables in the AlreFenCoreEx database.</summary>
    public static partial class DB
    {
		public sealed partial class Context : AlreFenDatabaseContext
		{
			/// <summary>
			/// Runs Projects_GetProjectInfo, which replies with several result sets, and gathers
			/// them into one Outputs.Projects_GetProjectInfo: at most one Projects row from the
			/// first set, then ProjectFeeds rows, then ProjectPolicies rows. The same data object
			/// is read front to back, so the three reads must stay in the order the procedure emits
			/// its sets; swapping two would map one set's columns onto another set's row type.
			/// </summary>
			public Outputs.Projects_GetProjectInfo Projects_GetProjectInfo(
				System.Int32? Project_Id
			)
			{
				// The arguments are kept in a local rather than built inline because the same
				// object is passed again to CopyOutputValues after the reads.
				var _myArgs = ArgFactory.Projects_GetProjectInfo(Project_Id);
				// The using block disposes the data object only after the object initializer in
				// the return statement has been evaluated, so all three sets are read while it is
				// still open.
				using (var _myData = this.Execute("Projects_GetProjectInfo", _myArgs, Privobex.Data.DatabaseCommandReturnType.MultipleResultSets))
				{
					// FirstOrDefault keeps only the first row of the first set and yields null
					// when that set is empty, so callers must check Projects for null; any further
					// rows in that set are dropped.
					var _myTableProjects = (Tables.Projects?)DatabaseContext.ReadAndAdvance<Tables.Projects>(_myData).FirstOrDefault();
					// The cast to IList is checked at run time: if ReadAndAdvance returns a
					// sequence that is not a list, an InvalidCastException is thrown here and the
					// method fails before reaching the remaining sets.
					var _myTableProjectFeeds = (IList<Tables.ProjectFeeds>)DatabaseContext.ReadAndAdvance<Tables.ProjectFeeds>(_myData);
					var _myTableProjectPolicies = (IList<Tables.ProjectPolicies>)DatabaseContext.ReadAndAdvance<Tables.ProjectPolicies>(_myData);
					// Runs after all three reads, so the whole reply has been consumed before
					// output values are copied into _myArgs; the returned object carries only the
					// three tables, so any copied output values stay on _myArgs and are not
					// returned.
					_myData.CopyOutputValues(_myArgs);
					return new DB.Outputs.Projects_GetProjectInfo
					{
						Projects = _myTableProjects,
						ProjectFeeds = _myTableProjectFeeds,
						ProjectPolicies = _myTableProjectPolicies
					};
				}
			}

			/// <summary>
			/// Async twin of Projects_GetProjectInfo with the same read order and the same null and
			/// cast behaviour; each await uses ConfigureAwait(false), so its continuation does not
			/// resume on the caller's synchronization context.
			/// </summary>
			public async System.Threading.Tasks.Task<Outputs.Projects_GetProjectInfo> Projects_GetProjectInfoAsync(
				System.Int32? Project_Id
			)
			{
				var _myArgs = ArgFactory.Projects_GetProjectInfo(Project_Id);
				// ExecuteAsync is awaited inside the using header, so the data object is disposed
				// only after the last read and the copy of output values have finished.
				using (var _myData = await this.ExecuteAsync("Projects_GetProjectInfo", _myArgs, Privobex.Data.DatabaseCommandReturnType.MultipleResultSets).ConfigureAwait(false))
				{
					// The awaited call is wrapped in parentheses so that FirstOrDefault runs on
					// the rows the task produced and not on the task itself.
					var _myTableProjects = (Tables.Projects?)(await DatabaseContext.ReadAndAdvanceAsync<Tables.Projects>(_myData).ConfigureAwait(false)).FirstOrDefault();
					var _myTableProjectFeeds = (IList<Tables.ProjectFeeds>)(await DatabaseContext.ReadAndAdvanceAsync<Tables.ProjectFeeds>(_myData).ConfigureAwait(false));
					var _myTableProjectPolicies = (IList<Tables.ProjectPolicies>)(await DatabaseContext.ReadAndAdvanceAsync<Tables.ProjectPolicies>(_myData).ConfigureAwait(false));
					_myData.CopyOutputValues(_myArgs);
					return new DB.Outputs.Projects_GetProjectInfo
					{
						Projects = _myTableProjects,
						ProjectFeeds = _myTableProjectFeeds,
						ProjectPolicies = _myTableProjectPolicies
					};
				}
			}

			/// <summary>
			/// The sync form returns the IEnumerable from EnumerateTable, while the async form
			/// returns Task&lt;IList&gt; from ExecuteTableAsync; code moving between them must not
			/// assume the same collection type or an indexer on the sync result.
			/// </summary>
			public System.Collections.Generic.IEnumerable<Tables.Projects> Projects_GetProjects()
			{
				return this.EnumerateTable<Tables.Projects>("Projects_GetProjects", ArgFactory.Projects_GetProjects());
			}

			/// <summary>
			/// Not marked async: the task from ExecuteTableAsync is returned as is, so an exception
			/// thrown while ArgFactory builds the arguments surfaces at the call rather than at the
			/// await. The same holds for every Async method in this file except
			/// Projects_GetProjectInfoAsync.
			/// </summary>
			public System.Threading.Tasks.Task<IList<Tables.Projects>> Projects_GetProjectsAsync()
			{
				return this.ExecuteTableAsync<Tables.Projects>("Projects_GetProjects", ArgFactory.Projects_GetProjects());
			}

			/// <summary>
			/// Same pattern as Projects_GetProjects, but rows are mapped onto
			/// Projects_WithLatestBuild; ArgFactory is still called with no values, so both forms
			/// send an identical argument object.
			/// </summary>
			public System.Collections.Generic.IEnumerable<Tables.Projects_WithLatestBuild> Projects_GetProjectsDashboard()
			{
				return this.EnumerateTable<Tables.Projects_WithLatestBuild>("Projects_GetProjectsDashboard", ArgFactory.Projects_GetProjectsDashboard());
			}

			public System.Threading.Tasks.Task<IList<Tables.Projects_WithLatestBuild>> Projects_GetProjectsDashboardAsync()
			{
				return this.ExecuteTableAsync<Tables.Projects_WithLatestBuild>("Projects_GetProjectsDashboard", ArgFactory.Projects_GetProjectsDashboard());
			}

			/// <summary>
			/// Nothing is returned, so success shows only as the absence of an exception. The SBOM
			/// content travels as VarBinaryInput rather than a byte array, unlike the hashes in
			/// Rpm_SetRepositoryData, and Upload_Date may be null.
			/// </summary>
			public void Projects_ImportBuildSbom(
				System.Int32? ProjectBuild_Id,
				Privobex.Data.VarBinaryInput OriginalSbom_Bytes,
				System.String Format_Code,
				System.DateTime? Upload_Date
			)
			{
				this.ExecuteNonQuery("Projects_ImportBuildSbom", ArgFactory.Projects_ImportBuildSbom(ProjectBuild_Id, OriginalSbom_Bytes, Format_Code, Upload_Date));
			}

			/// <summary>
			/// Takes the same four arguments in the same order as the sync form; keep both lists
			/// and the ArgFactory call in step when one changes.
			/// </summary>
			public System.Threading.Tasks.Task Projects_ImportBuildSbomAsync(
				System.Int32? ProjectBuild_Id,
				Privobex.Data.VarBinaryInput OriginalSbom_Bytes,
				System.String Format_Code,
				System.DateTime? Upload_Date
			)
			{
				return this.ExecuteNonQueryAsync("Projects_ImportBuildSbom", ArgFactory.Projects_ImportBuildSbom(ProjectBuild_Id, OriginalSbom_Bytes, Format_Code, Upload_Date));
			}

			/// <summary>
			/// Nothing here checks the stage name, so an unknown or empty ProjectBuildStage_Name
			/// reaches the procedure unchanged, and any failure there appears as an exception from
			/// ExecuteNonQuery.
			/// </summary>
			public void Projects_PromoteBuild(
				System.Int32? ProjectBuild_Id,
				System.String ProjectBuildStage_Name
			)
			{
				this.ExecuteNonQuery("Projects_PromoteBuild", ArgFactory.Projects_PromoteBuild(ProjectBuild_Id, ProjectBuildStage_Name));
			}

			public System.Threading.Tasks.Task Projects_PromoteBuildAsync(
				System.Int32? ProjectBuild_Id,
				System.String ProjectBuildStage_Name
			)
			{
				return this.ExecuteNonQueryAsync("Projects_PromoteBuild", ArgFactory.Projects_PromoteBuild(ProjectBuild_Id, ProjectBuildStage_Name));
			}

			/// <summary>
			/// The pair Project_Id and Issue_Sequence is passed as given; neither is checked for
			/// null, and the two share a type, so swapping them still compiles.
			/// </summary>
			public void Projects_ResolveIssue(
				System.Int32? Project_Id,
				System.Int32? Issue_Sequence
			)
			{
				this.ExecuteNonQuery("Projects_ResolveIssue", ArgFactory.Projects_ResolveIssue(Project_Id, Issue_Sequence));
			}

			public System.Threading.Tasks.Task Projects_ResolveIssueAsync(
				System.Int32? Project_Id,
				System.Int32? Issue_Sequence
			)
			{
				return this.ExecuteNonQueryAsync("Projects_ResolveIssue", ArgFactory.Projects_ResolveIssue(Project_Id, Issue_Sequence));
			}

			/// <summary>
			/// The build status is passed as a plain code string with no check here; both the id
			/// and the code go to ArgFactory unchanged.
			/// </summary>
			public void Projects_SetBuildStatus(
				System.Int32? ProjectBuild_Id,
				System.String BuildStatus_Code
			)
			{
				this.ExecuteNonQuery("Projects_SetBuildStatus", ArgFactory.Projects_SetBuildStatus(ProjectBuild_Id, BuildStatus_Code));
			}

			public System.Threading.Tasks.Task Projects_SetBuildStatusAsync(
				System.Int32? ProjectBuild_Id,
				System.String BuildStatus_Code
			)
			{
				return this.ExecuteNonQueryAsync("Projects_SetBuildStatus", ArgFactory.Projects_SetBuildStatus(ProjectBuild_Id, BuildStatus_Code));
			}

			/// <summary>
			/// Sends both ids with the result code and detail text; nothing comes back, so reading
			/// the stored analysis requires a different call.
			/// </summary>
			public void Projects_SetPackageAnalysis(
				System.Int32? ProjectBuild_Id,
				System.Int32? PackageVersion_Id,
				System.String Result_Code,
				System.String Detail_Text
			)
			{
				this.ExecuteNonQuery("Projects_SetPackageAnalysis", ArgFactory.Projects_SetPackageAnalysis(ProjectBuild_Id, PackageVersion_Id, Result_Code, Detail_Text));
			}

			public System.Threading.Tasks.Task Projects_SetPackageAnalysisAsync(
				System.Int32? ProjectBuild_Id,
				System.Int32? PackageVersion_Id,
				System.String Result_Code,
				System.String Detail_Text
			)
			{
				return this.ExecuteNonQueryAsync("Projects_SetPackageAnalysis", ArgFactory.Projects_SetPackageAnalysis(ProjectBuild_Id, PackageVersion_Id, Result_Code, Detail_Text));
			}

			/// <summary>
			/// Returns ProjectIssues_Extended rows from a procedure whose name describes an update;
			/// the sync form hands back EnumerateTable's sequence directly, so when the procedure
			/// runs relative to the caller's enumeration depends on EnumerateTable.
			/// </summary>
			public System.Collections.Generic.IEnumerable<Tables.ProjectIssues_Extended> Projects_UpdateIssuesForBuild(
				System.Int32? ProjectBuild_Id
			)
			{
				return this.EnumerateTable<Tables.ProjectIssues_Extended>("Projects_UpdateIssuesForBuild", ArgFactory.Projects_UpdateIssuesForBuild(ProjectBuild_Id));
			}

			public System.Threading.Tasks.Task<IList<Tables.ProjectIssues_Extended>> Projects_UpdateIssuesForBuildAsync(
				System.Int32? ProjectBuild_Id
			)
			{
				return this.ExecuteTableAsync<Tables.ProjectIssues_Extended>("Projects_UpdateIssuesForBuild", ArgFactory.Projects_UpdateIssuesForBuild(ProjectBuild_Id));
			}

			/// <summary>
			/// The first nine parameters are required and the last four default to null, so callers
			/// may omit LastEvent_Text, ExecutionLog_Url, Completed_Indicator and
			/// LastSpokeExecution_XML; the YNIndicator parameters are nullable, so null can stand
			/// in for an indicator.
			/// </summary>
			public void ReplicationClients_CreateOrUpdateEntry(
				System.Int32? Feed_Id,
				System.String IPAddress_Text,
				System.String Client_Name,
				System.String UserAgent_Text,
				Privobex.Data.YNIndicator? EdgeNode_Indicator,
				System.String InstanceCategory_Name,
				System.String InstanceSubcategory_Name,
				Privobex.Data.YNIndicator? Error_Indicator,
				System.String Status_Text,
				System.String? LastEvent_Text = null,
				System.String? ExecutionLog_Url = null,
				Privobex.Data.YNIndicator? Completed_Indicator = null,
				System.String? LastSpokeExecution_XML = null
			)
			{
				// All thirteen values are passed by position; many neighbours share the String
				// type, so adding or reordering a parameter without the same change in ArgFactory
				// and the Async twin can put values in the wrong slots with no compile error.
				this.ExecuteNonQuery("ReplicationClients_CreateOrUpdateEntry", ArgFactory.ReplicationClients_CreateOrUpdateEntry(Feed_Id, IPAddress_Text, Client_Name, UserAgent_Text, EdgeNode_Indicator, InstanceCategory_Name, InstanceSubcategory_Name, Error_Indicator, Status_Text, LastEvent_Text, ExecutionLog_Url, Completed_Indicator, LastSpokeExecution_XML));
			}

			public System.Threading.Tasks.Task ReplicationClients_CreateOrUpdateEntryAsync(
				System.Int32? Feed_Id,
				System.String IPAddress_Text,
				System.String Client_Name,
				System.String UserAgent_Text,
				Privobex.Data.YNIndicator? EdgeNode_Indicator,
				System.String InstanceCategory_Name,
				System.String InstanceSubcategory_Name,
				Privobex.Data.YNIndicator? Error_Indicator,
				System.String Status_Text,
				System.String? LastEvent_Text = null,
				System.String? ExecutionLog_Url = null,
				Privobex.Data.YNIndicator? Completed_Indicator = null,
				System.String? LastSpokeExecution_XML = null
			)
			{
				return this.ExecuteNonQueryAsync("ReplicationClients_CreateOrUpdateEntry", ArgFactory.ReplicationClients_CreateOrUpdateEntry(Feed_Id, IPAddress_Text, Client_Name, UserAgent_Text, EdgeNode_Indicator, InstanceCategory_Name, InstanceSubcategory_Name, Error_Indicator, Status_Text, LastEvent_Text, ExecutionLog_Url, Completed_Indicator, LastSpokeExecution_XML));
			}

			/// <summary>
			/// Deletes by ReplicationClient_Id alone; a null id is passed through unchanged.
			/// </summary>
			public void ReplicationClients_DeleteClient(
				System.Int32? ReplicationClient_Id
			)
			{
				this.ExecuteNonQuery("ReplicationClients_DeleteClient", ArgFactory.ReplicationClients_DeleteClient(ReplicationClient_Id));
			}

			public System.Threading.Tasks.Task ReplicationClients_DeleteClientAsync(
				System.Int32? ReplicationClient_Id
			)
			{
				return this.ExecuteNonQueryAsync("ReplicationClients_DeleteClient", ArgFactory.ReplicationClients_DeleteClient(ReplicationClient_Id));
			}

			/// <summary>
			/// Takes no arguments and maps every row of the reply onto ReplicationClients.
			/// </summary>
			public System.Collections.Generic.IEnumerable<Tables.ReplicationClients> ReplicationClients_GetClients()
			{
				return this.EnumerateTable<Tables.ReplicationClients>("ReplicationClients_GetClients", ArgFactory.ReplicationClients_GetClients());
			}

			public System.Threading.Tasks.Task<IList<Tables.ReplicationClients>> ReplicationClients_GetClientsAsync()
			{
				return this.ExecuteTableAsync<Tables.ReplicationClients>("ReplicationClients_GetClients", ArgFactory.ReplicationClients_GetClients());
			}

			/// <summary>
			/// Looks up a single row by client name, IP text and feed name rather than by id; the
			/// three values share a type, so their order matters. What comes back when no row
			/// matches is decided by ExecuteRow.
			/// </summary>
			public Tables.ReplicationClients ReplicationClients_GetEdgeNode(
				System.String Client_Name,
				System.String IPAddress_Text,
				System.String Feed_Name
			)
			{
				return this.ExecuteRow<Tables.ReplicationClients>("ReplicationClients_GetEdgeNode", ArgFactory.ReplicationClients_GetEdgeNode(Client_Name, IPAddress_Text, Feed_Name));
			}

			public System.Threading.Tasks.Task<Tables.ReplicationClients> ReplicationClients_GetEdgeNodeAsync(
				System.String Client_Name,
				System.String IPAddress_Text,
				System.String Feed_Name
			)
			{
				return this.ExecuteRowAsync<Tables.ReplicationClients>("ReplicationClients_GetEdgeNode", ArgFactory.ReplicationClients_GetEdgeNode(Client_Name, IPAddress_Text, Feed_Name));
			}

			/// <summary>
			/// EdgeNode_Count is an optional input that defaults to null; the result is the
			/// nullable Int32 read by ExecuteScalar.
			/// </summary>
			public System.Int32? ReplicationClients_GetEdgeNodeCount(
				System.Int32? EdgeNode_Count = null
			)
			{
				// The trailing 0 is passed to ExecuteScalar unchanged; in this file's three scalar
				// calls it equals the zero-based position of the last ArgFactory argument: 0 here,
				// 3 for RMetadata_CreateOrUpdateProvider and 5 for
				// ScheduledTasks_CreateScheduledTask.
				return this.ExecuteScalar<System.Int32?>("ReplicationClients_GetEdgeNodeCount", ArgFactory.ReplicationClients_GetEdgeNodeCount(EdgeNode_Count), 0);
			}

			public System.Threading.Tasks.Task<System.Int32?> ReplicationClients_GetEdgeNodeCountAsync(
				System.Int32? EdgeNode_Count = null
			)
			{
				return this.ExecuteScalarAsync<System.Int32?>("ReplicationClients_GetEdgeNodeCount", ArgFactory.ReplicationClients_GetEdgeNodeCount(EdgeNode_Count), 0);
			}

			/// <summary>
			/// A package is named by Feed_Id and four strings; since the strings share a type,
			/// swapping for example Package_Name and Package_Version compiles and queries a
			/// different package.
			/// </summary>
			public System.Collections.Generic.IEnumerable<Tables.EdgeNodePackageVersionStats_Extended> ReplicationClients_GetEdgeNodePackageData(
				System.Int32? Feed_Id,
				System.String PackageType_Name,
				System.String PackageGroup_Name,
				System.String Package_Name,
				System.String Package_Version
			)
			{
				return this.EnumerateTable<Tables.EdgeNodePackageVersionStats_Extended>("ReplicationClients_GetEdgeNodePackageData", ArgFactory.ReplicationClients_GetEdgeNodePackageData(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version));
			}

			public System.Threading.Tasks.Task<IList<Tables.EdgeNodePackageVersionStats_Extended>> ReplicationClients_GetEdgeNodePackageDataAsync(
				System.Int32? Feed_Id,
				System.String PackageType_Name,
				System.String PackageGroup_Name,
				System.String Package_Name,
				System.String Package_Version
			)
			{
				return this.ExecuteTableAsync<Tables.EdgeNodePackageVersionStats_Extended>("ReplicationClients_GetEdgeNodePackageData", ArgFactory.ReplicationClients_GetEdgeNodePackageData(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version));
			}

			/// <summary>
			/// Generic over the entry type, so any sequence whose elements implement
			/// IEdgeNodeDockerStatEntry can be sent; the sequence goes to ArgFactory as given, so
			/// this method never enumerates it.
			/// </summary>
			public void ReplicationClients_RecordEdgeNodeDockerStats<TEdgeNodeDockerStatEntry>(
				System.Int32? Feed_Id,
				System.Int32? ReplicationClient_Id,
				System.Collections.Generic.IEnumerable<TEdgeNodeDockerStatEntry> Images_Table
			) where TEdgeNodeDockerStatEntry : TableTypes.IEdgeNodeDockerStatEntry
			{
				this.ExecuteNonQuery("ReplicationClients_RecordEdgeNodeDockerStats", ArgFactory.ReplicationClients_RecordEdgeNodeDockerStats(Feed_Id, ReplicationClient_Id, Images_Table));
			}

			/// <summary>
			/// Same arguments and constraint as the sync form; the returned task is not awaited
			/// here, so failures in building the arguments throw at the call.
			/// </summary>
			public System.Threading.Tasks.Task ReplicationClients_RecordEdgeNodeDockerStatsAsync<TEdgeNodeDockerStatEntry>(
				System.Int32? Feed_Id,
				System.Int32? ReplicationClient_Id,
				System.Collections.Generic.IEnumerable<TEdgeNodeDockerStatEntry> Images_Table
			) where TEdgeNodeDockerStatEntry : TableTypes.IEdgeNodeDockerStatEntry
			{
				return this.ExecuteNonQueryAsync("ReplicationClients_RecordEdgeNodeDockerStats", ArgFactory.ReplicationClients_RecordEdgeNodeDockerStats(Feed_Id, ReplicationClient_Id, Images_Table));
			}

			/// <summary>
			/// Same shape as the Docker stats call, but takes ReplicationClient_Id and
			/// PackageType_Name with no Feed_Id, and its elements must implement
			/// IEdgeNodePackageStatEntry.
			/// </summary>
			public void ReplicationClients_RecordEdgeNodePackageStats<TEdgeNodePackageStatEntry>(
				System.Int32? ReplicationClient_Id,
				System.String PackageType_Name,
				System.Collections.Generic.IEnumerable<TEdgeNodePackageStatEntry> Packages_Table
			) where TEdgeNodePackageStatEntry : TableTypes.IEdgeNodePackageStatEntry
			{
				this.ExecuteNonQuery("ReplicationClients_RecordEdgeNodePackageStats", ArgFactory.ReplicationClients_RecordEdgeNodePackageStats(ReplicationClient_Id, PackageType_Name, Packages_Table));
			}

			public System.Threading.Tasks.Task ReplicationClients_RecordEdgeNodePackageStatsAsync<TEdgeNodePackageStatEntry>(
				System.Int32? ReplicationClient_Id,
				System.String PackageType_Name,
				System.Collections.Generic.IEnumerable<TEdgeNodePackageStatEntry> Packages_Table
			) where TEdgeNodePackageStatEntry : TableTypes.IEdgeNodePackageStatEntry
			{
				return this.ExecuteNonQueryAsync("ReplicationClients_RecordEdgeNodePackageStats", ArgFactory.ReplicationClients_RecordEdgeNodePackageStats(ReplicationClient_Id, PackageType_Name, Packages_Table));
			}

			/// <summary>
			/// Creates or updates a provider in one call: RMetadataProvider_Id is last and defaults
			/// to null, and the result is the nullable Int32 read by ExecuteScalar.
			/// </summary>
			public System.Int32? RMetadata_CreateOrUpdateProvider(
				System.String PackageType_Name,
				System.String Url_Text,
				System.String RMetadataProvider_Configuration,
				System.Int32? RMetadataProvider_Id = null
			)
			{
				return this.ExecuteScalar<System.Int32?>("RMetadata_CreateOrUpdateProvider", ArgFactory.RMetadata_CreateOrUpdateProvider(PackageType_Name, Url_Text, RMetadataProvider_Configuration, RMetadataProvider_Id), 3);
			}

			public System.Threading.Tasks.Task<System.Int32?> RMetadata_CreateOrUpdateProviderAsync(
				System.String PackageType_Name,
				System.String Url_Text,
				System.String RMetadataProvider_Configuration,
				System.Int32? RMetadataProvider_Id = null
			)
			{
				return this.ExecuteScalarAsync<System.Int32?>("RMetadata_CreateOrUpdateProvider", ArgFactory.RMetadata_CreateOrUpdateProvider(PackageType_Name, Url_Text, RMetadataProvider_Configuration, RMetadataProvider_Id), 3);
			}

			/// <summary>
			/// RMetadata_DeletePackageVersions and RMetadata_DeleteProvider are separate procedures
			/// taking the same id; neither calls the other here, so any order they need between
			/// them is left to the caller.
			/// </summary>
			public void RMetadata_DeletePackageVersions(
				System.Int32? RMetadataProvider_Id
			)
			{
				this.ExecuteNonQuery("RMetadata_DeletePackageVersions", ArgFactory.RMetadata_DeletePackageVersions(RMetadataProvider_Id));
			}

			public System.Threading.Tasks.Task RMetadata_DeletePackageVersionsAsync(
				System.Int32? RMetadataProvider_Id
			)
			{
				return this.ExecuteNonQueryAsync("RMetadata_DeletePackageVersions", ArgFactory.RMetadata_DeletePackageVersions(RMetadataProvider_Id));
			}

			public void RMetadata_DeleteProvider(
				System.Int32? RMetadataProvider_Id
			)
			{
				this.ExecuteNonQuery("RMetadata_DeleteProvider", ArgFactory.RMetadata_DeleteProvider(RMetadataProvider_Id));
			}

			public System.Threading.Tasks.Task RMetadata_DeleteProviderAsync(
				System.Int32? RMetadataProvider_Id
			)
			{
				return this.ExecuteNonQueryAsync("RMetadata_DeleteProvider", ArgFactory.RMetadata_DeleteProvider(RMetadataProvider_Id));
			}

			/// <summary>
			/// Reads one row by provider id, package name id and version string;
			/// RMetadata_GetPackageVersions returns the same row type for many versions.
			/// </summary>
			public Tables.RMetadataPackageVersions_Extended RMetadata_GetPackageVersion(
				System.Int32? RMetadataProvider_Id,
				System.Int32? PackageName_Id,
				System.String Package_Version
			)
			{
				return this.ExecuteRow<Tables.RMetadataPackageVersions_Extended>("RMetadata_GetPackageVersion", ArgFactory.RMetadata_GetPackageVersion(RMetadataProvider_Id, PackageName_Id, Package_Version));
			}

			public System.Threading.Tasks.Task<Tables.RMetadataPackageVersions_Extended> RMetadata_GetPackageVersionAsync(
				System.Int32? RMetadataProvider_Id,
				System.Int32? PackageName_Id,
				System.String Package_Version
			)
			{
				return this.ExecuteRowAsync<Tables.RMetadataPackageVersions_Extended>("RMetadata_GetPackageVersion", ArgFactory.RMetadata_GetPackageVersion(RMetadataProvider_Id, PackageName_Id, Package_Version));
			}

			/// <summary>
			/// PackageName_Id defaults to null, so a call with only RMetadataProvider_Id sends a
			/// null package filter; this method does not decide how the procedure reads that null.
			/// </summary>
			public System.Collections.Generic.IEnumerable<Tables.RMetadataPackageVersions_Extended> RMetadata_GetPackageVersions(
				System.Int32? RMetadataProvider_Id,
				System.Int32? PackageName_Id = null
			)
			{
				return this.EnumerateTable<Tables.RMetadataPackageVersions_Extended>("RMetadata_GetPackageVersions", ArgFactory.RMetadata_GetPackageVersions(RMetadataProvider_Id, PackageName_Id));
			}

			public System.Threading.Tasks.Task<IList<Tables.RMetadataPackageVersions_Extended>> RMetadata_GetPackageVersionsAsync(
				System.Int32? RMetadataProvider_Id,
				System.Int32? PackageName_Id = null
			)
			{
				return this.ExecuteTableAsync<Tables.RMetadataPackageVersions_Extended>("RMetadata_GetPackageVersions", ArgFactory.RMetadata_GetPackageVersions(RMetadataProvider_Id, PackageName_Id));
			}

			public System.Collections.Generic.IEnumerable<Tables.RMetadataProviders_Extended> RMetadata_GetProviders()
			{
				return this.EnumerateTable<Tables.RMetadataProviders_Extended>("RMetadata_GetProviders", ArgFactory.RMetadata_GetProviders());
			}

			public System.Threading.Tasks.Task<IList<Tables.RMetadataProviders_Extended>> RMetadata_GetProvidersAsync()
			{
				return this.ExecuteTableAsync<Tables.RMetadataProviders_Extended>("RMetadata_GetProviders", ArgFactory.RMetadata_GetProviders());
			}

			/// <summary>
			/// LastSearchResult_Code, Latest_Version and Latest_Stable_Version are adjacent
			/// strings, so swapping any two compiles; LastSearch_Date is nullable and is passed as
			/// given.
			/// </summary>
			public void RMetadata_SetPackage(
				System.Int32? RMetadataProvider_Id,
				System.Int32? PackageName_Id,
				System.DateTime? LastSearch_Date,
				System.String LastSearchResult_Code,
				System.String Latest_Version,
				System.String Latest_Stable_Version
			)
			{
				this.ExecuteNonQuery("RMetadata_SetPackage", ArgFactory.RMetadata_SetPackage(RMetadataProvider_Id, PackageName_Id, LastSearch_Date, LastSearchResult_Code, Latest_Version, Latest_Stable_Version));
			}

			public System.Threading.Tasks.Task RMetadata_SetPackageAsync(
				System.Int32? RMetadataProvider_Id,
				System.Int32? PackageName_Id,
				System.DateTime? LastSearch_Date,
				System.String LastSearchResult_Code,
				System.String Latest_Version,
				System.String Latest_Stable_Version
			)
			{
				return this.ExecuteNonQueryAsync("RMetadata_SetPackage", ArgFactory.RMetadata_SetPackage(RMetadataProvider_Id, PackageName_Id, LastSearch_Date, LastSearchResult_Code, Latest_Version, Latest_Stable_Version));
			}

			public void RMetadata_SetPackageVersion(
				System.Int32? RMetadataProvider_Id,
				System.Int32? PackageName_Id,
				System.String Package_Version,
				System.String PackageInfo_Configuration
			)
			{
				this.ExecuteNonQuery("RMetadata_SetPackageVersion", ArgFactory.RMetadata_SetPackageVersion(RMetadataProvider_Id, PackageName_Id, Package_Version, PackageInfo_Configuration));
			}

			public System.Threading.Tasks.Task RMetadata_SetPackageVersionAsync(
				System.Int32? RMetadataProvider_Id,
				System.Int32? PackageName_Id,
				System.String Package_Version,
				System.String PackageInfo_Configuration
			)
			{
				return this.ExecuteNonQueryAsync("RMetadata_SetPackageVersion", ArgFactory.RMetadata_SetPackageVersion(RMetadataProvider_Id, PackageName_Id, Package_Version, PackageInfo_Configuration));
			}

			/// <summary>
			/// Reads every row the procedure returns for one Feed_Id, mapped onto
			/// RpmRepositoryData.
			/// </summary>
			public System.Collections.Generic.IEnumerable<Tables.RpmRepositoryData> Rpm_GetRepositoryData(
				System.Int32? Feed_Id
			)
			{
				return this.EnumerateTable<Tables.RpmRepositoryData>("Rpm_GetRepositoryData", ArgFactory.Rpm_GetRepositoryData(Feed_Id));
			}

			public System.Threading.Tasks.Task<IList<Tables.RpmRepositoryData>> Rpm_GetRepositoryDataAsync(
				System.Int32? Feed_Id
			)
			{
				return this.ExecuteTableAsync<Tables.RpmRepositoryData>("Rpm_GetRepositoryData", ArgFactory.Rpm_GetRepositoryData(Feed_Id));
			}

			/// <summary>
			/// The arguments hold two byte arrays and two nullable Int64 sizes, so swapping either
			/// pair compiles; the arrays go to ArgFactory by reference as given.
			/// </summary>
			public void Rpm_SetRepositoryData(
				System.Int32? Feed_Id,
				System.String DataType_Name,
				System.Byte[] SHA256_Bytes,
				System.Byte[] Open_SHA256_Bytes,
				System.Int64? Data_Size,
				System.Int64? Open_Data_Size
			)
			{
				this.ExecuteNonQuery("Rpm_SetRepositoryData", ArgFactory.Rpm_SetRepositoryData(Feed_Id, DataType_Name, SHA256_Bytes, Open_SHA256_Bytes, Data_Size, Open_Data_Size));
			}

			public System.Threading.Tasks.Task Rpm_SetRepositoryDataAsync(
				System.Int32? Feed_Id,
				System.String DataType_Name,
				System.Byte[] SHA256_Bytes,
				System.Byte[] Open_SHA256_Bytes,
				System.Int64? Data_Size,
				System.Int64? Open_Data_Size
			)
			{
				return this.ExecuteNonQueryAsync("Rpm_SetRepositoryData", ArgFactory.Rpm_SetRepositoryData(Feed_Id, DataType_Name, SHA256_Bytes, Open_SHA256_Bytes, Data_Size, Open_Data_Size));
			}

			/// <summary>
			/// Takes only Feed_Id and returns nothing, so it affects only what the procedure
			/// changes in the database.
			/// </summary>
			public void Rpm_SetRepositoryDataDirty(
				System.Int32? Feed_Id
			)
			{
				this.ExecuteNonQuery("Rpm_SetRepositoryDataDirty", ArgFactory.Rpm_SetRepositoryDataDirty(Feed_Id));
			}

			public System.Threading.Tasks.Task Rpm_SetRepositoryDataDirtyAsync(
				System.Int32? Feed_Id
			)
			{
				return this.ExecuteNonQueryAsync("Rpm_SetRepositoryDataDirty", ArgFactory.Rpm_SetRepositoryDataDirty(Feed_Id));
			}

			/// <summary>
			/// Under #nullable enable the seven URL parameters are declared String? and default to
			/// null, so a caller may pass just Feed_Id and PackageName_Id; named arguments help,
			/// since all seven share a type and a shifted one lands in the wrong field.
			/// </summary>
			public void RubyGems_CreateOrUpdatePackage(
				System.Int32? Feed_Id,
				System.Int32? PackageName_Id,
				System.String? Project_Url = null,
				System.String? Homepage_Url = null,
				System.String? Wiki_Url = null,
				System.String? Documentation_Url = null,
				System.String? MailingList_Url = null,
				System.String? SourceCode_Url = null,
				System.String? BugTracker_Url = null
			)
			{
				this.ExecuteNonQuery("RubyGems_CreateOrUpdatePackage", ArgFactory.RubyGems_CreateOrUpdatePackage(Feed_Id, PackageName_Id, Project_Url, Homepage_Url, Wiki_Url, Documentation_Url, MailingList_Url, SourceCode_Url, BugTracker_Url));
			}

			public System.Threading.Tasks.Task RubyGems_CreateOrUpdatePackageAsync(
				System.Int32? Feed_Id,
				System.Int32? PackageName_Id,
				System.String? Project_Url = null,
				System.String? Homepage_Url = null,
				System.String? Wiki_Url = null,
				System.String? Documentation_Url = null,
				System.String? MailingList_Url = null,
				System.String? SourceCode_Url = null,
				System.String? BugTracker_Url = null
			)
			{
				return this.ExecuteNonQueryAsync("RubyGems_CreateOrUpdatePackage", ArgFactory.RubyGems_CreateOrUpdatePackage(Feed_Id, PackageName_Id, Project_Url, Homepage_Url, Wiki_Url, Documentation_Url, MailingList_Url, SourceCode_Url, BugTracker_Url));
			}

			/// <summary>
			/// Finds a gem by Feed_Id and Gem_Name, mapping one row onto
			/// RubyGemFeedPackages_Extended through ExecuteRow.
			/// </summary>
			public Tables.RubyGemFeedPackages_Extended RubyGems_GetGem(
				System.Int32? Feed_Id,
				System.String Gem_Name
			)
			{
				return this.ExecuteRow<Tables.RubyGemFeedPackages_Extended>("RubyGems_GetGem", ArgFactory.RubyGems_GetGem(Feed_Id, Gem_Name));
			}

			public System.Threading.Tasks.Task<Tables.RubyGemFeedPackages_Extended> RubyGems_GetGemAsync(
				System.Int32? Feed_Id,
				System.String Gem_Name
			)
			{
				return this.ExecuteRowAsync<Tables.RubyGemFeedPackages_Extended>("RubyGems_GetGem", ArgFactory.RubyGems_GetGem(Feed_Id, Gem_Name));
			}

			/// <summary>
			/// Returns the nullable Int32 read by ExecuteScalar; Feed_Id, Connector_Id and
			/// ScheduledTask_Id are optional with null defaults. CronExpression_Text is passed as
			/// text and is not parsed here, so a malformed expression is not caught in C#.
			/// </summary>
			public System.Int32? ScheduledTasks_CreateScheduledTask(
				System.String ScheduledTaskType_Code,
				System.String CronExpression_Text,
				Privobex.Data.YNIndicator? Active_Indicator,
				System.Int32? Feed_Id = null,
				System.Int32? Connector_Id = null,
				System.Int32? ScheduledTask_Id = null
			)
			{
				return this.ExecuteScalar<System.Int32?>("ScheduledTasks_CreateScheduledTask", ArgFactory.ScheduledTasks_CreateScheduledTask(ScheduledTaskType_Code, CronExpression_Text, Active_Indicator, Feed_Id, Connector_Id, ScheduledTask_Id), 5);
			}

			public System.Threading.Tasks.Task<System.Int32?> ScheduledTasks_CreateScheduledTaskAsync(
				System.String ScheduledTaskType_Code,
				System.String CronExpression_Text,
				Privobex.Data.YNIndicator? Active_Indicator,
				System.Int32? Feed_Id = null,
				System.Int32? Connector_Id = null,
				System.Int32? ScheduledTask_Id = null
			)
			{
				return this.ExecuteScalarAsync<System.Int32?>("ScheduledTasks_CreateScheduledTask", ArgFactory.ScheduledTasks_CreateScheduledTask(ScheduledTaskType_Code, CronExpression_Text, Active_Indicator, Feed_Id, Connector_Id, ScheduledTask_Id), 5);
			}

			/// <summary>
			/// Feed_Id defaults to null, so calling with no argument sends a null feed filter to
			/// the procedure.
			/// </summary>
			public System.Collections.Generic.IEnumerable<Tables.ScheduledTasks_Extended> ScheduledTasks_GetScheduledTasks(
				System.Int32? Feed_Id = null
			)
			{
				return this.EnumerateTable<Tables.ScheduledTasks_Extended>("ScheduledTasks_GetScheduledTasks", ArgFactory.ScheduledTasks_GetScheduledTasks(Feed_Id));
			}

			public System.Threading.Tasks.Task<IList<Tables.ScheduledTasks_Extended>> ScheduledTasks_GetScheduledTasksAsync(
				System.Int32? Feed_Id = null
			)
			{
				return this.ExecuteTableAsync<Tables.ScheduledTasks_Extended>("ScheduledTasks_GetScheduledTasks", ArgFactory.ScheduledTasks_GetScheduledTasks(Feed_Id));
			}

			/// <summary>
			/// Changes the cron text and active indicator of a task chosen by ScheduledTask_Id;
			/// unlike ScheduledTasks_CreateScheduledTask it returns nothing and takes no feed or
			/// connector id.
			/// </summary>
			public void ScheduledTasks_UpdateScheduledTask(
				System.Int32? ScheduledTask_Id,
				System.String CronExpression_Text,
				Privobex.Data.YNIndicator? Active_Indicator
			)
			{
				this.ExecuteNonQuery("ScheduledTasks_UpdateScheduledTask", ArgFactory.ScheduledTasks_UpdateScheduledTask(ScheduledTask_Id, CronExpression_Text, Active_Indicator));
			}
		}
    }
}
