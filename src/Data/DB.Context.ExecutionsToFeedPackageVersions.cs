/*
 * Exposes named database procedures as typed methods on the Context class. They cover executions
 * and their log scopes and entries, feed groups, feed packages and feed package versions. Every
 * method builds its argument set with the matching ArgFactory method and passes the procedure name
 * and those arguments to one of the context's helpers: a non-query for writes, a scalar for an
 * int? or long? result, a single typed row, or a table of typed rows. Most procedures come as a
 * synchronous and an asynchronous pair sharing one procedure name and argument factory. No state
 * is kept here, so each call stands alone.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.AlreFen.Data;

public static partial class DB
{
    public sealed partial class Context : AlreFenDatabaseContext
    {
        /// <summary>
        /// Only a start date and a mode code are required. Every other attribute defaults to null,
        /// so a caller ties the execution to a scheduled task, feed, connector or feed replication
        /// by setting just the matching id. The int? result is the scalar the procedure returns.
        /// Only an asynchronous form is declared for this procedure.
        /// </summary>
        public Task<int?> Executions_CreateExecutionAsync(System.DateTime? Start_Date, string ExecutionMode_Code, string ExecutionRunState_Code = null, string ExecutionType_Name = null, string Execution_Configuration = null, int? ScheduledTask_Id = null, int? Feed_Id = null, int? Connector_Id = null, int? FeedReplication_Id = null, int? Execution_Id = null)
        {
            // The trailing 9 equals the zero-based position of Execution_Id in this argument list:
            // Start_Date is 0, ExecutionMode_Code is 1 and FeedReplication_Id is 8. Execution_Id
            // is the argument named after the identifier this call returns. The number and the
            // argument stay aligned only while this order is left as is.
            return this.ExecuteScalarAsync<int?>("Executions_CreateExecution", ArgFactory.Executions_CreateExecution(Start_Date, ExecutionMode_Code, ExecutionRunState_Code, ExecutionType_Name, Execution_Configuration, ScheduledTask_Id, Feed_Id, Connector_Id, FeedReplication_Id, Execution_Id), 9);
        }

        /// <summary>
        /// The scope name travels as a VarBinaryInput, not a string. Parent_Scope_Sequence must be
        /// supplied in every call, although it may be null, while Scope_Sequence can be left out
        /// and defaults to null.
        /// </summary>
        public int? Executions_CreateLogScope(int? Execution_Id, VarBinaryInput Scope_Name, int? Parent_Scope_Sequence, System.DateTime? Start_Date, int? Scope_Sequence = null)
        {
            // Here 4 is the zero-based position of Scope_Sequence, the last argument (Execution_Id
            // 0, Scope_Name 1, Parent_Scope_Sequence 2, Start_Date 3). Scope_Sequence matches the
            // int? scope sequence the call returns.
            return this.ExecuteScalar<int?>("Executions_CreateLogScope", ArgFactory.Executions_CreateLogScope(Execution_Id, Scope_Name, Parent_Scope_Sequence, Start_Date, Scope_Sequence), 4);
        }

        /// <summary>
        /// Uses the same procedure name and ArgFactory call as the synchronous version, including
        /// the position 4, so both forms issue identical requests and differ only in being awaited.
        /// </summary>
        public Task<int?> Executions_CreateLogScopeAsync(int? Execution_Id, VarBinaryInput Scope_Name, int? Parent_Scope_Sequence, System.DateTime? Start_Date, int? Scope_Sequence = null)
        {
            return this.ExecuteScalarAsync<int?>("Executions_CreateLogScope", ArgFactory.Executions_CreateLogScope(Execution_Id, Scope_Name, Parent_Scope_Sequence, Start_Date, Scope_Sequence), 4);
        }

        /// <summary>
        /// Runs as a non-query with a void result, so the caller learns nothing about whether a
        /// matching execution existed or how many rows were affected.
        /// </summary>
        public void Executions_DeleteExecution(int? Execution_Id)
        {
            this.ExecuteNonQuery("Executions_DeleteExecution", ArgFactory.Executions_DeleteExecution(Execution_Id));
        }

        public Task Executions_DeleteExecutionAsync(int? Execution_Id)
        {
            return this.ExecuteNonQueryAsync("Executions_DeleteExecution", ArgFactory.Executions_DeleteExecution(Execution_Id));
        }

        /// <summary>
        /// No arguments are sent. Which executions are affected is decided entirely inside the
        /// procedure, and the void result gives no count of how many were changed.
        /// </summary>
        public void Executions_FailRunningExecutions()
        {
            this.ExecuteNonQuery("Executions_FailRunningExecutions", ArgFactory.Executions_FailRunningExecutions());
        }

        public Task Executions_FailRunningExecutionsAsync()
        {
            return this.ExecuteNonQueryAsync("Executions_FailRunningExecutions", ArgFactory.Executions_FailRunningExecutions());
        }

        /// <summary>
        /// Reads one Executions_Extended row for the id. The list queries below use the same row
        /// type, so a single mapping serves both single and bulk reads of executions.
        /// </summary>
        public Tables.Executions_Extended Executions_GetExecution(int? Execution_Id)
        {
            return this.ExecuteRow<Tables.Executions_Extended>("Executions_GetExecution", ArgFactory.Executions_GetExecution(Execution_Id));
        }

        public Task<Tables.Executions_Extended> Executions_GetExecutionAsync(int? Execution_Id)
        {
            return this.ExecuteRowAsync<Tables.Executions_Extended>("Executions_GetExecution", ArgFactory.Executions_GetExecution(Execution_Id));
        }

        /// <summary>
        /// In this file the synchronous list readers return IEnumerable from EnumerateTable, while
        /// their asynchronous twins return IList from ExecuteTableAsync. Only the async results
        /// therefore expose Count and indexing directly.
        /// </summary>
        public IEnumerable<Tables.ScopedExecutionLogs> Executions_GetExecutionLogScopes(int? Execution_Id)
        {
            return this.EnumerateTable<Tables.ScopedExecutionLogs>("Executions_GetExecutionLogScopes", ArgFactory.Executions_GetExecutionLogScopes(Execution_Id));
        }

        public Task<IList<Tables.ScopedExecutionLogs>> Executions_GetExecutionLogScopesAsync(int? Execution_Id)
        {
            return this.ExecuteTableAsync<Tables.ScopedExecutionLogs>("Executions_GetExecutionLogScopes", ArgFactory.Executions_GetExecutionLogScopes(Execution_Id));
        }

        /// <summary>
        /// All seven filters are optional and null by default. They are passed to ArgFactory by
        /// position, so the order from Execution_Count first to Feed_Id last must match the
        /// factory's own parameter order exactly.
        /// </summary>
        public IEnumerable<Tables.Executions_Extended> Executions_GetExecutions(int? Execution_Count = null, int? ScheduledTask_Id = null, string ExecutionRunState_Code = null, string ExecutionStatus_Code = null, string ExecutionMode_Code = null, int? FeedReplication_Id = null, int? Feed_Id = null)
        {
            return this.EnumerateTable<Tables.Executions_Extended>("Executions_GetExecutions", ArgFactory.Executions_GetExecutions(Execution_Count, ScheduledTask_Id, ExecutionRunState_Code, ExecutionStatus_Code, ExecutionMode_Code, FeedReplication_Id, Feed_Id));
        }

        /// <summary>
        /// Mirrors the filter list of Executions_GetExecutions one for one. A filter added to one
        /// form has to be added to the other and to ArgFactory.Executions_GetExecutions as well.
        /// </summary>
        public Task<IList<Tables.Executions_Extended>> Executions_GetExecutionsAsync(int? Execution_Count = null, int? ScheduledTask_Id = null, string ExecutionRunState_Code = null, string ExecutionStatus_Code = null, string ExecutionMode_Code = null, int? FeedReplication_Id = null, int? Feed_Id = null)
        {
            return this.ExecuteTableAsync<Tables.Executions_Extended>("Executions_GetExecutions", ArgFactory.Executions_GetExecutions(Execution_Count, ScheduledTask_Id, ExecutionRunState_Code, ExecutionStatus_Code, ExecutionMode_Code, FeedReplication_Id, Feed_Id));
        }

        /// <summary>
        /// Takes no filters at all. Which executions are returned for the dispatcher is decided
        /// wholly by the procedure, and the rows share the Executions_Extended shape used by the
        /// other execution reads.
        /// </summary>
        public IEnumerable<Tables.Executions_Extended> Executions_GetExecutionsForDispatcher()
        {
            return this.EnumerateTable<Tables.Executions_Extended>("Executions_GetExecutionsForDispatcher", ArgFactory.Executions_GetExecutionsForDispatcher());
        }

        public Task<IList<Tables.Executions_Extended>> Executions_GetExecutionsForDispatcherAsync()
        {
            return this.ExecuteTableAsync<Tables.Executions_Extended>("Executions_GetExecutionsForDispatcher", ArgFactory.Executions_GetExecutionsForDispatcher());
        }

        /// <summary>
        /// Narrows entries by execution, scope sequence, a minimum highest-log-entry level and a
        /// YNIndicator for debug entries. All four positions must be supplied, though any of them
        /// may be null.
        /// </summary>
        public IEnumerable<Tables.ScopedExecutionLogEntries> Executions_GetLogEntries(int? Execution_Id, int? Scope_Sequence, int? Minimum_Scope_HighestLogEntry_Level, YNIndicator? IncludeDebug_Indicator)
        {
            return this.EnumerateTable<Tables.ScopedExecutionLogEntries>("Executions_GetLogEntries", ArgFactory.Executions_GetLogEntries(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator));
        }

        public Task<IList<Tables.ScopedExecutionLogEntries>> Executions_GetLogEntriesAsync(int? Execution_Id, int? Scope_Sequence, int? Minimum_Scope_HighestLogEntry_Level, YNIndicator? IncludeDebug_Indicator)
        {
            return this.ExecuteTableAsync<Tables.ScopedExecutionLogEntries>("Executions_GetLogEntries", ArgFactory.Executions_GetLogEntries(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator));
        }

        /// <summary>
        /// Selects by a minimum log-entry sequence rather than by scope and level, and has no level
        /// filter. It still returns the same ScopedExecutionLogEntries rows as
        /// Executions_GetLogEntries, so both reads feed the same row mapping.
        /// </summary>
        public IEnumerable<Tables.ScopedExecutionLogEntries> Executions_GetPartialExecutionLog(int? Execution_Id, int? Minimum_LogEntry_Sequence, YNIndicator? IncludeDebug_Indicator)
        {
            return this.EnumerateTable<Tables.ScopedExecutionLogEntries>("Executions_GetPartialExecutionLog", ArgFactory.Executions_GetPartialExecutionLog(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator));
        }

        public Task<IList<Tables.ScopedExecutionLogEntries>> Executions_GetPartialExecutionLogAsync(int? Execution_Id, int? Minimum_LogEntry_Sequence, YNIndicator? IncludeDebug_Indicator)
        {
            return this.ExecuteTableAsync<Tables.ScopedExecutionLogEntries>("Executions_GetPartialExecutionLog", ArgFactory.Executions_GetPartialExecutionLog(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator));
        }

        /// <summary>
        /// One procedure handles both create and update. FeedGroup_Id may be omitted, and the int?
        /// result is the scalar the procedure returns. The 1 is FeedGroup_Id's zero-based position
        /// after FeedGroup_Name.
        /// </summary>
        public int? FeedGroups_CreateOrUpdateGroup(string FeedGroup_Name, int? FeedGroup_Id = null)
        {
            return this.ExecuteScalar<int?>("FeedGroups_CreateOrUpdateGroup", ArgFactory.FeedGroups_CreateOrUpdateGroup(FeedGroup_Name, FeedGroup_Id), 1);
        }

        public Task<int?> FeedGroups_CreateOrUpdateGroupAsync(string FeedGroup_Name, int? FeedGroup_Id = null)
        {
            return this.ExecuteScalarAsync<int?>("FeedGroups_CreateOrUpdateGroup", ArgFactory.FeedGroups_CreateOrUpdateGroup(FeedGroup_Name, FeedGroup_Id), 1);
        }

        /// <summary>
        /// A void non-query keyed only by the group id; the call reports no result, so the caller
        /// cannot tell from it whether a group was removed.
        /// </summary>
        public void FeedGroups_DeleteGroup(int? FeedGroup_Id)
        {
            this.ExecuteNonQuery("FeedGroups_DeleteGroup", ArgFactory.FeedGroups_DeleteGroup(FeedGroup_Id));
        }

        public Task FeedGroups_DeleteGroupAsync(int? FeedGroup_Id)
        {
            return this.ExecuteNonQueryAsync("FeedGroups_DeleteGroup", ArgFactory.FeedGroups_DeleteGroup(FeedGroup_Id));
        }

        public IEnumerable<Tables.FeedGroups> FeedGroups_GetGroups()
        {
            return this.EnumerateTable<Tables.FeedGroups>("FeedGroups_GetGroups", ArgFactory.FeedGroups_GetGroups());
        }

        public Task<IList<Tables.FeedGroups>> FeedGroups_GetGroupsAsync()
        {
            return this.ExecuteTableAsync<Tables.FeedGroups>("FeedGroups_GetGroups", ArgFactory.FeedGroups_GetGroups());
        }

        /// <summary>
        /// Membership is sent as one comma-separated string of feed ids rather than as a
        /// collection. Building that string, and what an empty or null value means, rests with the
        /// caller and the procedure, not with this method.
        /// </summary>
        public void FeedGroups_SetGroupMembership(int? FeedGroup_Id, string FeedIds_Csv)
        {
            this.ExecuteNonQuery("FeedGroups_SetGroupMembership", ArgFactory.FeedGroups_SetGroupMembership(FeedGroup_Id, FeedIds_Csv));
        }

        public Task FeedGroups_SetGroupMembershipAsync(int? FeedGroup_Id, string FeedIds_Csv)
        {
            return this.ExecuteNonQueryAsync("FeedGroups_SetGroupMembership", ArgFactory.FeedGroups_SetGroupMembership(FeedGroup_Id, FeedIds_Csv));
        }

        /// <summary>
        /// Identifies the package by feed and package-name id together, and returns nothing to
        /// report whether a row matched.
        /// </summary>
        public void FeedPackages_DeletePackage(int? Feed_Id, int? PackageName_Id)
        {
            this.ExecuteNonQuery("FeedPackages_DeletePackage", ArgFactory.FeedPackages_DeletePackage(Feed_Id, PackageName_Id));
        }

        public Task FeedPackages_DeletePackageAsync(int? Feed_Id, int? PackageName_Id)
        {
            return this.ExecuteNonQueryAsync("FeedPackages_DeletePackage", ArgFactory.FeedPackages_DeletePackage(Feed_Id, PackageName_Id));
        }

        /// <summary>
        /// Lists orphaned package rows for a single feed as FeedPackages_Orphaned records.
        /// </summary>
        public IEnumerable<Tables.FeedPackages_Orphaned> FeedPackages_GetOrphaned(int? Feed_Id)
        {
            return this.EnumerateTable<Tables.FeedPackages_Orphaned>("FeedPackages_GetOrphaned", ArgFactory.FeedPackages_GetOrphaned(Feed_Id));
        }

        public Task<IList<Tables.FeedPackages_Orphaned>> FeedPackages_GetOrphanedAsync(int? Feed_Id)
        {
            return this.ExecuteTableAsync<Tables.FeedPackages_Orphaned>("FeedPackages_GetOrphaned", ArgFactory.FeedPackages_GetOrphaned(Feed_Id));
        }

        /// <summary>
        /// Both version strings are forwarded exactly as given. No parsing or comparison happens on
        /// this side, so deciding which version is latest and which is latest stable is up to the
        /// caller.
        /// </summary>
        public void FeedPackages_SetLatestVersions(int? Feed_Id, int? PackageName_Id, string Latest_Package_Version, string LatestStable_Package_Version)
        {
            this.ExecuteNonQuery("FeedPackages_SetLatestVersions", ArgFactory.FeedPackages_SetLatestVersions(Feed_Id, PackageName_Id, Latest_Package_Version, LatestStable_Package_Version));
        }

        public Task FeedPackages_SetLatestVersionsAsync(int? Feed_Id, int? PackageName_Id, string Latest_Package_Version, string LatestStable_Package_Version)
        {
            return this.ExecuteNonQueryAsync("FeedPackages_SetLatestVersions", ArgFactory.FeedPackages_SetLatestVersions(Feed_Id, PackageName_Id, Latest_Package_Version, LatestStable_Package_Version));
        }

        /// <summary>
        /// Generic over the entry type, so any sequence whose element type implements
        /// TableTypes.IFeedPackageEntry can be passed without converting it first.
        /// DeleteMissing_Indicator is forwarded alongside that sequence for the given feed.
        /// </summary>
        public void FeedPackages_UpdatePackageData<TFeedPackageEntry>(int? Feed_Id, IEnumerable<TFeedPackageEntry> Packages_Table, YNIndicator? DeleteMissing_Indicator)
            where TFeedPackageEntry : TableTypes.IFeedPackageEntry
        {
            this.ExecuteNonQuery("FeedPackages_UpdatePackageData", ArgFactory.FeedPackages_UpdatePackageData(Feed_Id, Packages_Table, DeleteMissing_Indicator));
        }

        /// <summary>
        /// Carries the same generic constraint as the synchronous form, so both accept exactly the
        /// same element types.
        /// </summary>
        public Task FeedPackages_UpdatePackageDataAsync<TFeedPackageEntry>(int? Feed_Id, IEnumerable<TFeedPackageEntry> Packages_Table, YNIndicator? DeleteMissing_Indicator)
            where TFeedPackageEntry : TableTypes.IFeedPackageEntry
        {
            return this.ExecuteNonQueryAsync("FeedPackages_UpdatePackageData", ArgFactory.FeedPackages_UpdatePackageData(Feed_Id, Packages_Table, DeleteMissing_Indicator));
        }

        /// <summary>
        /// Takes nineteen arguments, and only Feed_Id and PackageVersion_Id have no default. The
        /// manifest bytes, the four hash arrays and the text fields are handed to ArgFactory as
        /// received. ClearAllow_Indicator is a separate argument from Allow_Indicator.
        /// </summary>
        public void FeedPackageVersions_CreateOrUpdatePackageVersion(int? Feed_Id, int? PackageVersion_Id, System.DateTime? Published_Date = null, string PublishedBy_User_Name = null, long? Package_Size = null, YNIndicator? Cached_Indicator = null, YNIndicator? Listed_Indicator = null, YNIndicator? Allow_Indicator = null, VarBinaryInput Manifest_Bytes = default, byte[] Hash_MD5_Bytes = null, byte[] Hash_SHA1_Bytes = null, byte[] Hash_SHA256_Bytes = null, byte[] Hash_SHA512_Bytes = null, string FileName_Text = null, YNIndicator? Deprecated_Indicator = null, string DeprecationReason_Text = null, string PackageData_Xml = null, string Origin_Url = null, YNIndicator? ClearAllow_Indicator = null)
        {
            // Everything is passed by position. Swapping two of the byte[] hash arguments, or two
            // string fields, would still compile and hand the values to the wrong procedure
            // parameters.
            this.ExecuteNonQuery("FeedPackageVersions_CreateOrUpdatePackageVersion", ArgFactory.FeedPackageVersions_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Published_Date, PublishedBy_User_Name, Package_Size, Cached_Indicator, Listed_Indicator, Allow_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, FileName_Text, Deprecated_Indicator, DeprecationReason_Text, PackageData_Xml, Origin_Url, ClearAllow_Indicator));
        }

        /// <summary>
        /// The parameter list and every default duplicate the synchronous form one for one, so a
        /// change to either signature must be repeated here.
        /// </summary>
        public Task FeedPackageVersions_CreateOrUpdatePackageVersionAsync(int? Feed_Id, int? PackageVersion_Id, System.DateTime? Published_Date = null, string PublishedBy_User_Name = null, long? Package_Size = null, YNIndicator? Cached_Indicator = null, YNIndicator? Listed_Indicator = null, YNIndicator? Allow_Indicator = null, VarBinaryInput Manifest_Bytes = default, byte[] Hash_MD5_Bytes = null, byte[] Hash_SHA1_Bytes = null, byte[] Hash_SHA256_Bytes = null, byte[] Hash_SHA512_Bytes = null, string FileName_Text = null, YNIndicator? Deprecated_Indicator = null, string DeprecationReason_Text = null, string PackageData_Xml = null, string Origin_Url = null, YNIndicator? ClearAllow_Indicator = null)
        {
            return this.ExecuteNonQueryAsync("FeedPackageVersions_CreateOrUpdatePackageVersion", ArgFactory.FeedPackageVersions_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Published_Date, PublishedBy_User_Name, Package_Size, Cached_Indicator, Listed_Indicator, Allow_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, FileName_Text, Deprecated_Indicator, DeprecationReason_Text, PackageData_Xml, Origin_Url, ClearAllow_Indicator));
        }

        /// <summary>
        /// Keyed by feed and package-version id together; the void result carries no confirmation
        /// that a row existed.
        /// </summary>
        public void FeedPackageVersions_DeletePackageVersion(int? Feed_Id, int? PackageVersion_Id)
        {
            this.ExecuteNonQuery("FeedPackageVersions_DeletePackageVersion", ArgFactory.FeedPackageVersions_DeletePackageVersion(Feed_Id, PackageVersion_Id));
        }

        public Task FeedPackageVersions_DeletePackageVersionAsync(int? Feed_Id, int? PackageVersion_Id)
        {
            return this.ExecuteNonQueryAsync("FeedPackageVersions_DeletePackageVersion", ArgFactory.FeedPackageVersions_DeletePackageVersion(Feed_Id, PackageVersion_Id));
        }

        /// <summary>
        /// Returns one FeedPackageVersionAnalyses row for the given feed and package version
        /// through the single-row helper.
        /// </summary>
        public Tables.FeedPackageVersionAnalyses FeedPackageVersions_GetAnalysis(int? Feed_Id, int? PackageVersion_Id)
        {
            return this.ExecuteRow<Tables.FeedPackageVersionAnalyses>("FeedPackageVersions_GetAnalysis", ArgFactory.FeedPackageVersions_GetAnalysis(Feed_Id, PackageVersion_Id));
        }

        public Task<Tables.FeedPackageVersionAnalyses> FeedPackageVersions_GetAnalysisAsync(int? Feed_Id, int? PackageVersion_Id)
        {
            return this.ExecuteRowAsync<Tables.FeedPackageVersionAnalyses>("FeedPackageVersions_GetAnalysis", ArgFactory.FeedPackageVersions_GetAnalysis(Feed_Id, PackageVersion_Id));
        }

        /// <summary>
        /// FeedIds_Csv is optional and defaults to null. What the procedure does with a null or
        /// empty list is not decided here.
        /// </summary>
        public IEnumerable<Tables.FeedPackageVersionAnalyses_Stats> FeedPackageVersions_GetAnalysisStatistics(string FeedIds_Csv = null)
        {
            return this.EnumerateTable<Tables.FeedPackageVersionAnalyses_Stats>("FeedPackageVersions_GetAnalysisStatistics", ArgFactory.FeedPackageVersions_GetAnalysisStatistics(FeedIds_Csv));
        }

        public Task<IList<Tables.FeedPackageVersionAnalyses_Stats>> FeedPackageVersions_GetAnalysisStatisticsAsync(string FeedIds_Csv = null)
        {
            return this.ExecuteTableAsync<Tables.FeedPackageVersionAnalyses_Stats>("FeedPackageVersions_GetAnalysisStatistics", ArgFactory.FeedPackageVersions_GetAnalysisStatistics(FeedIds_Csv));
        }

        /// <summary>
        /// Although the procedure name speaks of edge-node data, the rows are typed as
        /// FeedPackageVersionStats_ForPublishing. A change to either side has to keep the two in
        /// step.
        /// </summary>
        public IEnumerable<Tables.FeedPackageVersionStats_ForPublishing> FeedPackageVersions_GetEdgeNodeData(int? Feed_Id)
        {
            return this.EnumerateTable<Tables.FeedPackageVersionStats_ForPublishing>("FeedPackageVersions_GetEdgeNodeData", ArgFactory.FeedPackageVersions_GetEdgeNodeData(Feed_Id));
        }

        public Task<IList<Tables.FeedPackageVersionStats_ForPublishing>> FeedPackageVersions_GetEdgeNodeDataAsync(int? Feed_Id)
        {
            return this.ExecuteTableAsync<Tables.FeedPackageVersionStats_ForPublishing>("FeedPackageVersions_GetEdgeNodeData", ArgFactory.FeedPackageVersions_GetEdgeNodeData(Feed_Id));
        }

        /// <summary>
        /// StableOnly_Indicator and SearchTerm_Text are optional and default to null. A call with
        /// only Feed_Id therefore leaves any narrowing to how the procedure treats those nulls.
        /// </summary>
        public IEnumerable<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetLatestPackageVersions(int? Feed_Id, YNIndicator? StableOnly_Indicator = null, string SearchTerm_Text = null)
        {
            return this.EnumerateTable<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetLatestPackageVersions", ArgFactory.FeedPackageVersions_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text));
        }

        public Task<IList<Tables.FeedPackageVersions_Extended>> FeedPackageVersions_GetLatestPackageVersionsAsync(int? Feed_Id, YNIndicator? StableOnly_Indicator = null, string SearchTerm_Text = null)
        {
            return this.ExecuteTableAsync<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetLatestPackageVersions", ArgFactory.FeedPackageVersions_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text));
        }

        /// <summary>
        /// Lists noncanonical package-version rows for a single feed as
        /// FeedPackageVersions_Noncanonical records.
        /// </summary>
        public IEnumerable<Tables.FeedPackageVersions_Noncanonical> FeedPackageVersions_GetNoncanonical(int? Feed_Id)
        {
            return this.EnumerateTable<Tables.FeedPackageVersions_Noncanonical>("FeedPackageVersions_GetNoncanonical", ArgFactory.FeedPackageVersions_GetNoncanonical(Feed_Id));
        }

        public Task<IList<Tables.FeedPackageVersions_Noncanonical>> FeedPackageVersions_GetNoncanonicalAsync(int? Feed_Id)
        {
            return this.ExecuteTableAsync<Tables.FeedPackageVersions_Noncanonical>("FeedPackageVersions_GetNoncanonical", ArgFactory.FeedPackageVersions_GetNoncanonical(Feed_Id));
        }

        /// <summary>
        /// Finds a version by file name within one feed. It returns the same
        /// FeedPackageVersions_Extended row type as FeedPackageVersions_GetPackageVersion, so
        /// callers can treat both lookups alike.
        /// </summary>
        public Tables.FeedPackageVersions_Extended FeedPackageVersions_GetPackageFromFileName(int? Feed_Id, string FileName_Text)
        {
            return this.ExecuteRow<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetPackageFromFileName", ArgFactory.FeedPackageVersions_GetPackageFromFileName(Feed_Id, FileName_Text));
        }

        public Task<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetPackageFromFileNameAsync(int? Feed_Id, string FileName_Text)
        {
            return this.ExecuteRowAsync<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetPackageFromFileName", ArgFactory.FeedPackageVersions_GetPackageFromFileName(Feed_Id, FileName_Text));
        }

        /// <summary>
        /// All four filters are optional: feed ids as one comma-separated string, a result code, a
        /// day count and a row count. Each one defaults to null when left out.
        /// </summary>
        public IEnumerable<Tables.FeedPackageVersions_WithAnalysis> FeedPackageVersions_GetPackagesWithAnalysis(string FeedIds_Csv = null, string Result_Code = null, int? SinceDays_Count = null, int? Row_Count = null)
        {
            return this.EnumerateTable<Tables.FeedPackageVersions_WithAnalysis>("FeedPackageVersions_GetPackagesWithAnalysis", ArgFactory.FeedPackageVersions_GetPackagesWithAnalysis(FeedIds_Csv, Result_Code, SinceDays_Count, Row_Count));
        }

        public Task<IList<Tables.FeedPackageVersions_WithAnalysis>> FeedPackageVersions_GetPackagesWithAnalysisAsync(string FeedIds_Csv = null, string Result_Code = null, int? SinceDays_Count = null, int? Row_Count = null)
        {
            return this.ExecuteTableAsync<Tables.FeedPackageVersions_WithAnalysis>("FeedPackageVersions_GetPackagesWithAnalysis", ArgFactory.FeedPackageVersions_GetPackagesWithAnalysis(FeedIds_Csv, Result_Code, SinceDays_Count, Row_Count));
        }

        /// <summary>
        /// Accepts a PackageVersion_Id together with optional type, group, name, version and
        /// qualifier texts. Both sets are forwarded together, so nothing here checks that either
        /// one is filled in.
        /// </summary>
        public Tables.FeedPackageVersions_Extended FeedPackageVersions_GetPackageVersion(int? Feed_Id, int? PackageVersion_Id, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null, string Package_Version = null, string Qualifier_Text = null)
        {
            return this.ExecuteRow<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetPackageVersion", ArgFactory.FeedPackageVersions_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));
        }

        public Task<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetPackageVersionAsync(int? Feed_Id, int? PackageVersion_Id, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null, string Package_Version = null, string Qualifier_Text = null)
        {
            return this.ExecuteRowAsync<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetPackageVersion", ArgFactory.FeedPackageVersions_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));
        }

        /// <summary>
        /// Only Feed_Id is required. PackageName_Id and the type, group and name texts are optional
        /// filters that default to null.
        /// </summary>
        public IEnumerable<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetPackageVersions(int? Feed_Id, int? PackageName_Id = null, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null)
        {
            return this.EnumerateTable<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetPackageVersions", ArgFactory.FeedPackageVersions_GetPackageVersions(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name));
        }

        public Task<IList<Tables.FeedPackageVersions_Extended>> FeedPackageVersions_GetPackageVersionsAsync(int? Feed_Id, int? PackageName_Id = null, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null)
        {
            return this.ExecuteTableAsync<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetPackageVersions", ArgFactory.FeedPackageVersions_GetPackageVersions(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name));
        }

        /// <summary>
        /// Both arguments are required positions. The qualifier text is forwarded as given, with no
        /// trimming or case handling on this side.
        /// </summary>
        public IEnumerable<Tables.FeedPackageVersions_Extended> FeedPackageVersions_GetPackageVersionsByQualifier(int? Feed_Id, string Qualifier_Text)
        {
            return this.EnumerateTable<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetPackageVersionsByQualifier", ArgFactory.FeedPackageVersions_GetPackageVersionsByQualifier(Feed_Id, Qualifier_Text));
        }

        public Task<IList<Tables.FeedPackageVersions_Extended>> FeedPackageVersions_GetPackageVersionsByQualifierAsync(int? Feed_Id, string Qualifier_Text)
        {
            return this.ExecuteTableAsync<Tables.FeedPackageVersions_Extended>("FeedPackageVersions_GetPackageVersionsByQualifier", ArgFactory.FeedPackageVersions_GetPackageVersionsByQualifier(Feed_Id, Qualifier_Text));
        }

        /// <summary>
        /// CachedOnly_Indicator has no default, so every caller must pass a value for it, possibly
        /// null, explicitly.
        /// </summary>
        public IEnumerable<Tables.FeedPackageVersions_Retention> FeedPackageVersions_GetRetentionPackages(int? Feed_Id, YNIndicator? CachedOnly_Indicator)
        {
            return this.EnumerateTable<Tables.FeedPackageVersions_Retention>("FeedPackageVersions_GetRetentionPackages", ArgFactory.FeedPackageVersions_GetRetentionPackages(Feed_Id, CachedOnly_Indicator));
        }

        public Task<IList<Tables.FeedPackageVersions_Retention>> FeedPackageVersions_GetRetentionPackagesAsync(int? Feed_Id, YNIndicator? CachedOnly_Indicator)
        {
            return this.ExecuteTableAsync<Tables.FeedPackageVersions_Retention>("FeedPackageVersions_GetRetentionPackages", ArgFactory.FeedPackageVersions_GetRetentionPackages(Feed_Id, CachedOnly_Indicator));
        }

        /// <summary>
        /// Returns a long? rather than an int?, so totals above the int range fit. The 1 is the
        /// zero-based position of the optional Feed_Size argument, which follows Feed_Id. Only a
        /// synchronous form is declared for this procedure.
        /// </summary>
        public long? FeedPackageVersions_GetTotalSize(int? Feed_Id, long? Feed_Size = null)
        {
            return this.ExecuteScalar<long?>("FeedPackageVersions_GetTotalSize", ArgFactory.FeedPackageVersions_GetTotalSize(Feed_Id, Feed_Size), 1);
        }
    }
}
