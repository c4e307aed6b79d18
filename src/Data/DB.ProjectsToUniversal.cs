namespace Privobex.AlreFen.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Data.SqlBuilding;

/// <summary>
/// Contains classes representing stored procedures defined within the [AlreFen] schema of the configured database.
/// </summary>
/// <remarks>
/// If working with a database server that is case-sensitive, verify that the casing of sproc names below and their
/// parameters match the casing in your stored procedure creation script.
/// </remarks>
public static partial class DB
{
    /// <summary>
    /// Wraps the [AlreFen].[Projects_ResolveIssue] stored procedure.
    /// </summary>
    public static Task Projects_ResolveIssueAsync(int? Project_Id, int? Issue_Sequence) => Context.Default.Projects_ResolveIssueAsync(Project_Id, Issue_Sequence);
    /// <summary>
    /// Wraps the [AlreFen].[Projects_SetBuildStatus] stored procedure.
    /// </summary>
    public static void Projects_SetBuildStatus(int? ProjectBuild_Id, string BuildStatus_Code) => Context.Default.Projects_SetBuildStatus(ProjectBuild_Id, BuildStatus_Code);
    /// <summary>
    /// Wraps the [AlreFen].[Projects_SetBuildStatus] stored procedure.
    /// </summary>
    public static Task Projects_SetBuildStatusAsync(int? ProjectBuild_Id, string BuildStatus_Code) => Context.Default.Projects_SetBuildStatusAsync(ProjectBuild_Id, BuildStatus_Code);
    /// <summary>
    /// Wraps the [AlreFen].[Projects_SetPackageAnalysis] stored procedure.
    /// </summary>
    public static void Projects_SetPackageAnalysis(int? ProjectBuild_Id, int? PackageVersion_Id, string Result_Code, string Detail_Text) => Context.Default.Projects_SetPackageAnalysis(ProjectBuild_Id, PackageVersion_Id, Result_Code, Detail_Text);
    /// <summary>
    /// Wraps the [AlreFen].[Projects_SetPackageAnalysis] stored procedure.
    /// </summary>
    public static Task Projects_SetPackageAnalysisAsync(int? ProjectBuild_Id, int? PackageVersion_Id, string Result_Code, string Detail_Text) => Context.Default.Projects_SetPackageAnalysisAsync(ProjectBuild_Id, PackageVersion_Id, Result_Code, Detail_Text);
    /// <summary>
    /// Wraps the [AlreFen].[Projects_UpdateIssuesForBuild] stored procedure.
    /// </summary>
    public static IList<Tables.ProjectIssues_Extended> Projects_UpdateIssuesForBuild(int? ProjectBuild_Id) => Context.Default.Projects_UpdateIssuesForBuild(ProjectBuild_Id).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[Projects_UpdateIssuesForBuild] stored procedure.
    /// </summary>
    public static Task<IList<Tables.ProjectIssues_Extended>> Projects_UpdateIssuesForBuildAsync(int? ProjectBuild_Id) => Context.Default.Projects_UpdateIssuesForBuildAsync(ProjectBuild_Id);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_CreateOrUpdateEntry] stored procedure.
    /// </summary>
    public static void ReplicationClients_CreateOrUpdateEntry(int? Feed_Id, string IPAddress_Text, string Client_Name, string UserAgent_Text, YNIndicator? EdgeNode_Indicator, string InstanceCategory_Name, string InstanceSubcategory_Name, YNIndicator? Error_Indicator, string Status_Text, string LastEvent_Text = null, string ExecutionLog_Url = null, YNIndicator? Completed_Indicator = null, string LastSpokeExecution_XML = null) => Context.Default.ReplicationClients_CreateOrUpdateEntry(Feed_Id, IPAddress_Text, Client_Name, UserAgent_Text, EdgeNode_Indicator, InstanceCategory_Name, InstanceSubcategory_Name, Error_Indicator, Status_Text, LastEvent_Text, ExecutionLog_Url, Completed_Indicator, LastSpokeExecution_XML);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_CreateOrUpdateEntry] stored procedure.
    /// </summary>
    public static Task ReplicationClients_CreateOrUpdateEntryAsync(int? Feed_Id, string IPAddress_Text, string Client_Name, string UserAgent_Text, YNIndicator? EdgeNode_Indicator, string InstanceCategory_Name, string InstanceSubcategory_Name, YNIndicator? Error_Indicator, string Status_Text, string LastEvent_Text = null, string ExecutionLog_Url = null, YNIndicator? Completed_Indicator = null, string LastSpokeExecution_XML = null) => Context.Default.ReplicationClients_CreateOrUpdateEntryAsync(Feed_Id, IPAddress_Text, Client_Name, UserAgent_Text, EdgeNode_Indicator, InstanceCategory_Name, InstanceSubcategory_Name, Error_Indicator, Status_Text, LastEvent_Text, ExecutionLog_Url, Completed_Indicator, LastSpokeExecution_XML);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_DeleteClient] stored procedure.
    /// </summary>
    public static void ReplicationClients_DeleteClient(int? ReplicationClient_Id) => Context.Default.ReplicationClients_DeleteClient(ReplicationClient_Id);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_DeleteClient] stored procedure.
    /// </summary>
    public static Task ReplicationClients_DeleteClientAsync(int? ReplicationClient_Id) => Context.Default.ReplicationClients_DeleteClientAsync(ReplicationClient_Id);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_GetClients] stored procedure.
    /// </summary>
    public static IList<Tables.ReplicationClients> ReplicationClients_GetClients() => Context.Default.ReplicationClients_GetClients().ToList();
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_GetClients] stored procedure.
    /// </summary>
    public static Task<IList<Tables.ReplicationClients>> ReplicationClients_GetClientsAsync() => Context.Default.ReplicationClients_GetClientsAsync();
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_GetEdgeNode] stored procedure.
    /// </summary>
    public static Tables.ReplicationClients ReplicationClients_GetEdgeNode(string Client_Name, string IPAddress_Text, string Feed_Name) => Context.Default.ReplicationClients_GetEdgeNode(Client_Name, IPAddress_Text, Feed_Name);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_GetEdgeNode] stored procedure.
    /// </summary>
    public static Task<Tables.ReplicationClients> ReplicationClients_GetEdgeNodeAsync(string Client_Name, string IPAddress_Text, string Feed_Name) => Context.Default.ReplicationClients_GetEdgeNodeAsync(Client_Name, IPAddress_Text, Feed_Name);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_GetEdgeNodeCount] stored procedure.
    /// </summary>
    public static int? ReplicationClients_GetEdgeNodeCount(int? EdgeNode_Count = null) => Context.Default.ReplicationClients_GetEdgeNodeCount(EdgeNode_Count);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_GetEdgeNodeCount] stored procedure.
    /// </summary>
    public static Task<int?> ReplicationClients_GetEdgeNodeCountAsync(int? EdgeNode_Count = null) => Context.Default.ReplicationClients_GetEdgeNodeCountAsync(EdgeNode_Count);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_GetEdgeNodePackageData] stored procedure.
    /// </summary>
    public static IList<Tables.EdgeNodePackageVersionStats_Extended> ReplicationClients_GetEdgeNodePackageData(int? Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version) => Context.Default.ReplicationClients_GetEdgeNodePackageData(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_GetEdgeNodePackageData] stored procedure.
    /// </summary>
    public static Task<IList<Tables.EdgeNodePackageVersionStats_Extended>> ReplicationClients_GetEdgeNodePackageDataAsync(int? Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version) => Context.Default.ReplicationClients_GetEdgeNodePackageDataAsync(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_RecordEdgeNodeDockerStats] stored procedure.
    /// </summary>
    public static void ReplicationClients_RecordEdgeNodeDockerStats<TEdgeNodeDockerStatEntry>(int? Feed_Id, int? ReplicationClient_Id, IEnumerable<TEdgeNodeDockerStatEntry> Images_Table) where TEdgeNodeDockerStatEntry: TableTypes.IEdgeNodeDockerStatEntry => Context.Default.ReplicationClients_RecordEdgeNodeDockerStats<TEdgeNodeDockerStatEntry>(Feed_Id, ReplicationClient_Id, Images_Table);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_RecordEdgeNodeDockerStats] stored procedure.
    /// </summary>
    public static Task ReplicationClients_RecordEdgeNodeDockerStatsAsync<TEdgeNodeDockerStatEntry>(int? Feed_Id, int? ReplicationClient_Id, IEnumerable<TEdgeNodeDockerStatEntry> Images_Table) where TEdgeNodeDockerStatEntry: TableTypes.IEdgeNodeDockerStatEntry => Context.Default.ReplicationClients_RecordEdgeNodeDockerStatsAsync<TEdgeNodeDockerStatEntry>(Feed_Id, ReplicationClient_Id, Images_Table);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_RecordEdgeNodePackageStats] stored procedure.
    /// </summary>
    public static void ReplicationClients_RecordEdgeNodePackageStats<TEdgeNodePackageStatEntry>(int? ReplicationClient_Id, string PackageType_Name, IEnumerable<TEdgeNodePackageStatEntry> Packages_Table) where TEdgeNodePackageStatEntry: TableTypes.IEdgeNodePackageStatEntry => Context.Default.ReplicationClients_RecordEdgeNodePackageStats<TEdgeNodePackageStatEntry>(ReplicationClient_Id, PackageType_Name, Packages_Table);
    /// <summary>
    /// Wraps the [AlreFen].[ReplicationClients_RecordEdgeNodePackageStats] stored procedure.
    /// </summary>
    public static Task ReplicationClients_RecordEdgeNodePackageStatsAsync<TEdgeNodePackageStatEntry>(int? ReplicationClient_Id, string PackageType_Name, IEnumerable<TEdgeNodePackageStatEntry> Packages_Table) where TEdgeNodePackageStatEntry: TableTypes.IEdgeNodePackageStatEntry => Context.Default.ReplicationClients_RecordEdgeNodePackageStatsAsync<TEdgeNodePackageStatEntry>(ReplicationClient_Id, PackageType_Name, Packages_Table);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_CreateOrUpdateProvider] stored procedure.
    /// </summary>
    public static int? RMetadata_CreateOrUpdateProvider(string PackageType_Name, string Url_Text, string RMetadataProvider_Configuration, int? RMetadataProvider_Id = null) => Context.Default.RMetadata_CreateOrUpdateProvider(PackageType_Name, Url_Text, RMetadataProvider_Configuration, RMetadataProvider_Id);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_CreateOrUpdateProvider] stored procedure.
    /// </summary>
    public static Task<int?> RMetadata_CreateOrUpdateProviderAsync(string PackageType_Name, string Url_Text, string RMetadataProvider_Configuration, int? RMetadataProvider_Id = null) => Context.Default.RMetadata_CreateOrUpdateProviderAsync(PackageType_Name, Url_Text, RMetadataProvider_Configuration, RMetadataProvider_Id);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_DeletePackageVersions] stored procedure.
    /// </summary>
    public static void RMetadata_DeletePackageVersions(int? RMetadataProvider_Id) => Context.Default.RMetadata_DeletePackageVersions(RMetadataProvider_Id);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_DeletePackageVersions] stored procedure.
    /// </summary>
    public static Task RMetadata_DeletePackageVersionsAsync(int? RMetadataProvider_Id) => Context.Default.RMetadata_DeletePackageVersionsAsync(RMetadataProvider_Id);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_DeleteProvider] stored procedure.
    /// </summary>
    public static void RMetadata_DeleteProvider(int? RMetadataProvider_Id) => Context.Default.RMetadata_DeleteProvider(RMetadataProvider_Id);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_DeleteProvider] stored procedure.
    /// </summary>
    public static Task RMetadata_DeleteProviderAsync(int? RMetadataProvider_Id) => Context.Default.RMetadata_DeleteProviderAsync(RMetadataProvider_Id);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_GetPackageVersion] stored procedure.
    /// </summary>
    public static Tables.RMetadataPackageVersions_Extended RMetadata_GetPackageVersion(int? RMetadataProvider_Id, int? PackageName_Id, string Package_Version) => Context.Default.RMetadata_GetPackageVersion(RMetadataProvider_Id, PackageName_Id, Package_Version);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_GetPackageVersion] stored procedure.
    /// </summary>
    public static Task<Tables.RMetadataPackageVersions_Extended> RMetadata_GetPackageVersionAsync(int? RMetadataProvider_Id, int? PackageName_Id, string Package_Version) => Context.Default.RMetadata_GetPackageVersionAsync(RMetadataProvider_Id, PackageName_Id, Package_Version);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_GetPackageVersions] stored procedure.
    /// </summary>
    public static IList<Tables.RMetadataPackageVersions_Extended> RMetadata_GetPackageVersions(int? RMetadataProvider_Id, int? PackageName_Id = null) => Context.Default.RMetadata_GetPackageVersions(RMetadataProvider_Id, PackageName_Id).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_GetPackageVersions] stored procedure.
    /// </summary>
    public static Task<IList<Tables.RMetadataPackageVersions_Extended>> RMetadata_GetPackageVersionsAsync(int? RMetadataProvider_Id, int? PackageName_Id = null) => Context.Default.RMetadata_GetPackageVersionsAsync(RMetadataProvider_Id, PackageName_Id);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_GetProviders] stored procedure.
    /// </summary>
    public static IList<Tables.RMetadataProviders_Extended> RMetadata_GetProviders() => Context.Default.RMetadata_GetProviders().ToList();
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_GetProviders] stored procedure.
    /// </summary>
    public static Task<IList<Tables.RMetadataProviders_Extended>> RMetadata_GetProvidersAsync() => Context.Default.RMetadata_GetProvidersAsync();
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_SetPackage] stored procedure.
    /// </summary>
    public static void RMetadata_SetPackage(int? RMetadataProvider_Id, int? PackageName_Id, DateTime? LastSearch_Date, string LastSearchResult_Code, string Latest_Version, string Latest_Stable_Version) => Context.Default.RMetadata_SetPackage(RMetadataProvider_Id, PackageName_Id, LastSearch_Date, LastSearchResult_Code, Latest_Version, Latest_Stable_Version);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_SetPackage] stored procedure.
    /// </summary>
    public static Task RMetadata_SetPackageAsync(int? RMetadataProvider_Id, int? PackageName_Id, DateTime? LastSearch_Date, string LastSearchResult_Code, string Latest_Version, string Latest_Stable_Version) => Context.Default.RMetadata_SetPackageAsync(RMetadataProvider_Id, PackageName_Id, LastSearch_Date, LastSearchResult_Code, Latest_Version, Latest_Stable_Version);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_SetPackageVersion] stored procedure.
    /// </summary>
    public static void RMetadata_SetPackageVersion(int? RMetadataProvider_Id, int? PackageName_Id, string Package_Version, string PackageInfo_Configuration) => Context.Default.RMetadata_SetPackageVersion(RMetadataProvider_Id, PackageName_Id, Package_Version, PackageInfo_Configuration);
    /// <summary>
    /// Wraps the [AlreFen].[RMetadata_SetPackageVersion] stored procedure.
    /// </summary>
    public static Task RMetadata_SetPackageVersionAsync(int? RMetadataProvider_Id, int? PackageName_Id, string Package_Version, string PackageInfo_Configuration) => Context.Default.RMetadata_SetPackageVersionAsync(RMetadataProvider_Id, PackageName_Id, Package_Version, PackageInfo_Configuration);
    /// <summary>
    /// Wraps the [AlreFen].[Rpm_GetRepositoryData] stored procedure.
    /// </summary>
    public static IList<Tables.RpmRepositoryData> Rpm_GetRepositoryData(int? Feed_Id) => Context.Default.Rpm_GetRepositoryData(Feed_Id).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[Rpm_GetRepositoryData] stored procedure.
    /// </summary>
    public static Task<IList<Tables.RpmRepositoryData>> Rpm_GetRepositoryDataAsync(int? Feed_Id) => Context.Default.Rpm_GetRepositoryDataAsync(Feed_Id);
    /// <summary>
    /// Wraps the [AlreFen].[Rpm_SetRepositoryData] stored procedure.
    /// </summary>
    public static void Rpm_SetRepositoryData(int? Feed_Id, string DataType_Name, byte[] SHA256_Bytes, byte[] Open_SHA256_Bytes, long? Data_Size, long? Open_Data_Size) => Context.Default.Rpm_SetRepositoryData(Feed_Id, DataType_Name, SHA256_Bytes, Open_SHA256_Bytes, Data_Size, Open_Data_Size);
    /// <summary>
    /// Wraps the [AlreFen].[Rpm_SetRepositoryData] stored procedure.
    /// </summary>
    public static Task Rpm_SetRepositoryDataAsync(int? Feed_Id, string DataType_Name, byte[] SHA256_Bytes, byte[] Open_SHA256_Bytes, long? Data_Size, long? Open_Data_Size) => Context.Default.Rpm_SetRepositoryDataAsync(Feed_Id, DataType_Name, SHA256_Bytes, Open_SHA256_Bytes, Data_Size, Open_Data_Size);
    /// <summary>
    /// Wraps the [AlreFen].[Rpm_SetRepositoryDataDirty] stored procedure.
    /// </summary>
    public static void Rpm_SetRepositoryDataDirty(int? Feed_Id) => Context.Default.Rpm_SetRepositoryDataDirty(Feed_Id);
    /// <summary>
    /// Wraps the [AlreFen].[Rpm_SetRepositoryDataDirty] stored procedure.
    /// </summary>
    public static Task Rpm_SetRepositoryDataDirtyAsync(int? Feed_Id) => Context.Default.Rpm_SetRepositoryDataDirtyAsync(Feed_Id);
    /// <summary>
    /// Wraps the [AlreFen].[RubyGems_CreateOrUpdatePackage] stored procedure.
    /// </summary>
    public static void RubyGems_CreateOrUpdatePackage(int? Feed_Id, int? PackageName_Id, string Project_Url = null, string Homepage_Url = null, string Wiki_Url = null, string Documentation_Url = null, string MailingList_Url = null, string SourceCode_Url = null, string BugTracker_Url = null) => Context.Default.RubyGems_CreateOrUpdatePackage(Feed_Id, PackageName_Id, Project_Url, Homepage_Url, Wiki_Url, Documentation_Url, MailingList_Url, SourceCode_Url, BugTracker_Url);
    /// <summary>
    /// Wraps the [AlreFen].[RubyGems_CreateOrUpdatePackage] stored procedure.
    /// </summary>
    public static Task RubyGems_CreateOrUpdatePackageAsync(int? Feed_Id, int? PackageName_Id, string Project_Url = null, string Homepage_Url = null, string Wiki_Url = null, string Documentation_Url = null, string MailingList_Url = null, string SourceCode_Url = null, string BugTracker_Url = null) => Context.Default.RubyGems_CreateOrUpdatePackageAsync(Feed_Id, PackageName_Id, Project_Url, Homepage_Url, Wiki_Url, Documentation_Url, MailingList_Url, SourceCode_Url, BugTracker_Url);
    /// <summary>
    /// Wraps the [AlreFen].[RubyGems_GetGem] stored procedure.
    /// </summary>
    public static Tables.RubyGemFeedPackages_Extended RubyGems_GetGem(int? Feed_Id, string Gem_Name) => Context.Default.RubyGems_GetGem(Feed_Id, Gem_Name);
    /// <summary>
    /// Wraps the [AlreFen].[RubyGems_GetGem] stored procedure.
    /// </summary>
    public static Task<Tables.RubyGemFeedPackages_Extended> RubyGems_GetGemAsync(int? Feed_Id, string Gem_Name) => Context.Default.RubyGems_GetGemAsync(Feed_Id, Gem_Name);
    /// <summary>
    /// Wraps the [AlreFen].[ScheduledTasks_CreateScheduledTask] stored procedure.
    /// </summary>
    public static int? ScheduledTasks_CreateScheduledTask(string ScheduledTaskType_Code, string CronExpression_Text, YNIndicator? Active_Indicator, int? Feed_Id = null, int? Connector_Id = null, int? ScheduledTask_Id = null) => Context.Default.ScheduledTasks_CreateScheduledTask(ScheduledTaskType_Code, CronExpression_Text, Active_Indicator, Feed_Id, Connector_Id, ScheduledTask_Id);
    /// <summary>
    /// Wraps the [AlreFen].[ScheduledTasks_CreateScheduledTask] stored procedure.
    /// </summary>
    public static Task<int?> ScheduledTasks_CreateScheduledTaskAsync(string ScheduledTaskType_Code, string CronExpression_Text, YNIndicator? Active_Indicator, int? Feed_Id = null, int? Connector_Id = null, int? ScheduledTask_Id = null) => Context.Default.ScheduledTasks_CreateScheduledTaskAsync(ScheduledTaskType_Code, CronExpression_Text, Active_Indicator, Feed_Id, Connector_Id, ScheduledTask_Id);
    /// <summary>
    /// Wraps the [AlreFen].[ScheduledTasks_GetScheduledTasks] stored procedure.
    /// </summary>
    public static IList<Tables.ScheduledTasks_Extended> ScheduledTasks_GetScheduledTasks(int? Feed_Id = null) => Context.Default.ScheduledTasks_GetScheduledTasks(Feed_Id).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[ScheduledTasks_GetScheduledTasks] stored procedure.
    /// </summary>
    public static Task<IList<Tables.ScheduledTasks_Extended>> ScheduledTasks_GetScheduledTasksAsync(int? Feed_Id = null) => Context.Default.ScheduledTasks_GetScheduledTasksAsync(Feed_Id);
    /// <summary>
    /// Wraps the [AlreFen].[ScheduledTasks_UpdateScheduledTask] stored procedure.
    /// </summary>
    public static void ScheduledTasks_UpdateScheduledTask(int? ScheduledTask_Id, string CronExpression_Text, YNIndicator? Active_Indicator) => Context.Default.ScheduledTasks_UpdateScheduledTask(ScheduledTask_Id, CronExpression_Text, Active_Indicator);
    /// <summary>
    /// Wraps the [AlreFen].[ScheduledTasks_UpdateScheduledTask] stored procedure.
    /// </summary>
    public static Task ScheduledTasks_UpdateScheduledTaskAsync(int? ScheduledTask_Id, string CronExpression_Text, YNIndicator? Active_Indicator) => Context.Default.ScheduledTasks_UpdateScheduledTaskAsync(ScheduledTask_Id, CronExpression_Text, Active_Indicator);
    /// <summary>
    /// Wraps the [AlreFen].[Security_AddPrivilege] stored procedure.
    /// </summary>
    public static int? Security_AddPrivilege(int? Privilege_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? Feed_Id, int? FeedGroup_Id, string PrivilegeType_Code) => Context.Default.Security_AddPrivilege(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, Feed_Id, FeedGroup_Id, PrivilegeType_Code);
    /// <summary>
    /// Wraps the [AlreFen].[Security_AddPrivilege] stored procedure.
    /// </summary>
    public static Task<int?> Security_AddPrivilegeAsync(int? Privilege_Id, string Principal_Name, string PrincipalType_Code, int? Role_Id, int? Feed_Id, int? FeedGroup_Id, string PrivilegeType_Code) => Context.Default.Security_AddPrivilegeAsync(Privilege_Id, Principal_Name, PrincipalType_Code, Role_Id, Feed_Id, FeedGroup_Id, PrivilegeType_Code);
    /// <summary>
    /// Wraps the [AlreFen].[Security_CreateOrUpdateRole] stored procedure.
    /// </summary>
    public static int? Security_CreateOrUpdateRole(int? Role_Id, string Role_Name, string Role_Description, string Tasks_Csv) => Context.Default.Security_CreateOrUpdateRole(Role_Id, Role_Name, Role_Description, Tasks_Csv);
    /// <summary>
    /// Wraps the [AlreFen].[Security_CreateOrUpdateRole] stored procedure.
    /// </summary>
    public static Task<int?> Security_CreateOrUpdateRoleAsync(int? Role_Id, string Role_Name, string Role_Description, string Tasks_Csv) => Context.Default.Security_CreateOrUpdateRoleAsync(Role_Id, Role_Name, Role_Description, Tasks_Csv);
    /// <summary>
    /// Wraps the [AlreFen].[Security_DeleteRole] stored procedure.
    /// </summary>
    public static void Security_DeleteRole(int? Role_Id) => Context.Default.Security_DeleteRole(Role_Id);
    /// <summary>
    /// Wraps the [AlreFen].[Security_DeleteRole] stored procedure.
    /// </summary>
    public static Task Security_DeleteRoleAsync(int? Role_Id) => Context.Default.Security_DeleteRoleAsync(Role_Id);
    /// <summary>
    /// Wraps the [AlreFen].[Security_GetPrivileges] stored procedure.
    /// </summary>
    public static IList<Tables.Privileges_Extended> Security_GetPrivileges(string PrincipalType_Code = null) => Context.Default.Security_GetPrivileges(PrincipalType_Code).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[Security_GetPrivileges] stored procedure.
    /// </summary>
    public static Task<IList<Tables.Privileges_Extended>> Security_GetPrivilegesAsync(string PrincipalType_Code = null) => Context.Default.Security_GetPrivilegesAsync(PrincipalType_Code);
    /// <summary>
    /// Wraps the [AlreFen].[Security_GetRoles] stored procedure.
    /// </summary>
    public static IList<Tables.Roles> Security_GetRoles(int? Role_Id = null) => Context.Default.Security_GetRoles(Role_Id).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[Security_GetRoles] stored procedure.
    /// </summary>
    public static Task<IList<Tables.Roles>> Security_GetRolesAsync(int? Role_Id = null) => Context.Default.Security_GetRolesAsync(Role_Id);
    /// <summary>
    /// Wraps the [AlreFen].[Security_GetRoleTasks] stored procedure.
    /// </summary>
    public static IList<Tables.RoleTasks_Extended> Security_GetRoleTasks(int? Role_Id = null) => Context.Default.Security_GetRoleTasks(Role_Id).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[Security_GetRoleTasks] stored procedure.
    /// </summary>
    public static Task<IList<Tables.RoleTasks_Extended>> Security_GetRoleTasksAsync(int? Role_Id = null) => Context.Default.Security_GetRoleTasksAsync(Role_Id);
    /// <summary>
    /// Wraps the [AlreFen].[Security_GetTasks] stored procedure.
    /// </summary>
    public static IList<Tables.Tasks> Security_GetTasks() => Context.Default.Security_GetTasks().ToList();
    /// <summary>
    /// Wraps the [AlreFen].[Security_GetTasks] stored procedure.
    /// </summary>
    public static Task<IList<Tables.Tasks>> Security_GetTasksAsync() => Context.Default.Security_GetTasksAsync();
    /// <summary>
    /// Wraps the [AlreFen].[Security_RemovePrivilege] stored procedure.
    /// </summary>
    public static void Security_RemovePrivilege(int? Privilege_Id) => Context.Default.Security_RemovePrivilege(Privilege_Id);
    /// <summary>
    /// Wraps the [AlreFen].[Security_RemovePrivilege] stored procedure.
    /// </summary>
    public static Task Security_RemovePrivilegeAsync(int? Privilege_Id) => Context.Default.Security_RemovePrivilegeAsync(Privilege_Id);
    /// <summary>
    /// Wraps the [AlreFen].[TemporaryFiles_DeleteFile] stored procedure.
    /// </summary>
    public static void TemporaryFiles_DeleteFile(string File_Name) => Context.Default.TemporaryFiles_DeleteFile(File_Name);
    /// <summary>
    /// Wraps the [AlreFen].[TemporaryFiles_DeleteFile] stored procedure.
    /// </summary>
    public static Task TemporaryFiles_DeleteFileAsync(string File_Name) => Context.Default.TemporaryFiles_DeleteFileAsync(File_Name);
    /// <summary>
    /// Wraps the [AlreFen].[TemporaryFiles_GetFiles] stored procedure.
    /// </summary>
    public static IList<Tables.TemporaryFiles> TemporaryFiles_GetFiles(string File_Name = null) => Context.Default.TemporaryFiles_GetFiles(File_Name).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[TemporaryFiles_GetFiles] stored procedure.
    /// </summary>
    public static Task<IList<Tables.TemporaryFiles>> TemporaryFiles_GetFilesAsync(string File_Name = null) => Context.Default.TemporaryFiles_GetFilesAsync(File_Name);
    /// <summary>
    /// Wraps the [AlreFen].[TemporaryFiles_WriteFile] stored procedure.
    /// </summary>
    public static void TemporaryFiles_WriteFile(string File_Name, VarBinaryInput Content_Bytes) => Context.Default.TemporaryFiles_WriteFile(File_Name, Content_Bytes);
    /// <summary>
    /// Wraps the [AlreFen].[TemporaryFiles_WriteFile] stored procedure.
    /// </summary>
    public static Task TemporaryFiles_WriteFileAsync(string File_Name, VarBinaryInput Content_Bytes) => Context.Default.TemporaryFiles_WriteFileAsync(File_Name, Content_Bytes);
    /// <summary>
    /// Wraps the [AlreFen].[Universal_CreateOrUpdatePackageVersion] stored procedure.
    /// </summary>
    public static void Universal_CreateOrUpdatePackageVersion(int? Feed_Id, int? PackageVersion_Id, YNIndicator? Virtual_Indicator, DateTime? Constructed_Date) => Context.Default.Universal_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Virtual_Indicator, Constructed_Date);
    /// <summary>
    /// Wraps the [AlreFen].[Universal_CreateOrUpdatePackageVersion] stored procedure.
    /// </summary>
    public static Task Universal_CreateOrUpdatePackageVersionAsync(int? Feed_Id, int? PackageVersion_Id, YNIndicator? Virtual_Indicator, DateTime? Constructed_Date) => Context.Default.Universal_CreateOrUpdatePackageVersionAsync(Feed_Id, PackageVersion_Id, Virtual_Indicator, Constructed_Date);
    /// <summary>
    /// Wraps the [AlreFen].[Universal_GetLatestPackageVersions] stored procedure.
    /// </summary>
    public static IList<Tables.UniversalFeedPackageVersions_Extended> Universal_GetLatestPackageVersions(int? Feed_Id, YNIndicator? StableOnly_Indicator = null, string SearchTerm_Text = null) => Context.Default.Universal_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text).ToList();
    /// <summary>
    /// Wraps the [AlreFen].[Universal_GetLatestPackageVersions] stored procedure.
    /// </summary>
    public static Task<IList<Tables.UniversalFeedPackageVersions_Extended>> Universal_GetLatestPackageVersionsAsync(int? Feed_Id, YNIndicator? StableOnly_Indicator = null, string SearchTerm_Text = null) => Context.Default.Universal_GetLatestPackageVersionsAsync(Feed_Id, StableOnly_Indicator, SearchTerm_Text);
    /// <summary>
    /// Wraps the [AlreFen].[Universal_GetPackageCount] stored procedure.
    /// </summary>
    public static int? Universal_GetPackageCount(int? Feed_Id, YNIndicator? IncludeVersions_Indicator, int? Package_Count = null) => Context.Default.Universal_GetPackageCount(Feed_Id, IncludeVersions_Indicator, Package_Count);
    /// <summary>
    /// Wraps the [AlreFen].[Universal_GetPackageCount] stored procedure.
    /// </summary>
    public static Task<int?> Universal_GetPackageCountAsync(int? Feed_Id, YNIndicator? IncludeVersions_Indicator, int? Package_Count = null) => Context.Default.Universal_GetPackageCountAsync(Feed_Id, IncludeVersions_Indicator, Package_Count);
    /// <summary>
    /// Wraps the [AlreFen].[Universal_GetPackageVersion] stored procedure.
    /// </summary>
    public static Tables.UniversalFeedPackageVersions_Extended Universal_GetPackageVersion(int? Feed_Id, int? PackageVersion_Id, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null, string Package_Version = null, string Qualifier_Text = null) => Context.Default.Universal_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text);
    /// <summary>
    /// Wraps the [AlreFen].[Universal_GetPackageVersion] stored procedure.
    /// </summary>
    public static Task<Tables.UniversalFeedPackageVersions_Extended> Universal_GetPackageVersionAsync(int? Feed_Id, int? PackageVersion_Id, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null, string Package_Version = null, string Qualifier_Text = null) => Context.Default.Universal_GetPackageVersionAsync(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text);
    /// <summary>
    /// Wraps the [AlreFen].[Universal_GetPackageVersions] stored procedure.
    /// </summary>
    public static IList<Tables.UniversalFeedPackageVersions_Extended> Universal_GetPackageVersions(int? Feed_Id, string Group_Name, string Package_Name, string Version_Text = null) => Context.Default.Universal_GetPackageVersions(Feed_Id, Group_Name, Package_Name, Version_Text).ToList();
}
