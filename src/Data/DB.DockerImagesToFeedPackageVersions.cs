/*
 * Exposes the program's stored database operations as static methods on the partial class DB. Each
 * method passes its arguments, unchanged and in the same order, to the matching method on
 * DB.Context.Default, which is the only state these wrappers share. The operations cover Docker
 * image tags, events, executions and their log scopes, feed groups, and feed packages and
 * versions. Most operations come as a blocking method and an Async method that returns the
 * context's Task directly. Blocking methods that return lists call ToList on the context's result,
 * so callers get a materialized IList. The wrappers impose no call order and do no argument checks
 * of their own.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Data.Blobs;
using Privobex.Web;
namespace Privobex.AlreFen.Data;
public static partial class DB
{
    /// <summary>
    /// Returns a List of Docker_Diffs objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.Docker_Diffs> DockerImages_GetTagDiffs<TDockerTagDiffEntry>(int? Feed_Id, IEnumerable<TDockerTagDiffEntry> DockerTags_Table) where TDockerTagDiffEntry : TableTypes.IDockerTagDiffEntry => DB.Context.Default.DockerImages_GetTagDiffs<TDockerTagDiffEntry>(Feed_Id, DockerTags_Table).ToList();
    /// <summary>
    /// Returns a List of Docker_Diffs objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.Docker_Diffs>> DockerImages_GetTagDiffsAsync<TDockerTagDiffEntry>(int? Feed_Id, IEnumerable<TDockerTagDiffEntry> DockerTags_Table) where TDockerTagDiffEntry : TableTypes.IDockerTagDiffEntry => DB.Context.Default.DockerImages_GetTagDiffsAsync<TDockerTagDiffEntry>(Feed_Id, DockerTags_Table);
    /// <summary>
    /// Returns a List of DockerRepositoryTags_Extended objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.DockerRepositoryTags_Extended> DockerImages_GetTags(int? Feed_Id = default(int?), string Repository_Name = null, System.DateTime? PublishedBefore_Date = default(System.DateTime?), int? DockerImageTags_Count = default(int?), string FeedIds_Csv = default(string)) => DB.Context.Default.DockerImages_GetTags(Feed_Id, Repository_Name, PublishedBefore_Date, DockerImageTags_Count, FeedIds_Csv).ToList();
    /// <summary>
    /// Returns a List of DockerRepositoryTags_Extended objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.DockerRepositoryTags_Extended>> DockerImages_GetTagsAsync(int? Feed_Id = default(int?), string Repository_Name = null, System.DateTime? PublishedBefore_Date = default(System.DateTime?), int? DockerImageTags_Count = default(int?), string FeedIds_Csv = default(string)) => DB.Context.Default.DockerImages_GetTagsAsync(Feed_Id, Repository_Name, PublishedBefore_Date, DockerImageTags_Count, FeedIds_Csv);
    /// <summary>
    /// Returns a List of DockerRepositoryTags_Extended objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.DockerRepositoryTags_Extended> DockerImages_GetTagsForImage(int? DockerImage_Id) => DB.Context.Default.DockerImages_GetTagsForImage(DockerImage_Id).ToList();
    /// <summary>
    /// Returns a List of DockerRepositoryTags_Extended objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.DockerRepositoryTags_Extended>> DockerImages_GetTagsForImageAsync(int? DockerImage_Id) => DB.Context.Default.DockerImages_GetTagsForImageAsync(DockerImage_Id);
    /// <summary>
    /// Identifies the image by feed, repository name and digest rather than by DockerImage_Id. No
    /// value is checked here, so a null Feed_Id or null string reaches the context exactly as
    /// given.
    /// </summary>
    public static void DockerImages_IncrementDownloadCount(int? Feed_Id, string Repository_Name, string Image_Digest) => DB.Context.Default.DockerImages_IncrementDownloadCount(Feed_Id, Repository_Name, Image_Digest);
    /// <summary>
    /// Returns the context's Task as is, with no async or await here. An exception the context
    /// method throws before creating its task escapes from this call, not from awaiting the result.
    /// </summary>
    public static Task DockerImages_IncrementDownloadCountAsync(int? Feed_Id, string Repository_Name, string Image_Digest) => DB.Context.Default.DockerImages_IncrementDownloadCountAsync(Feed_Id, Repository_Name, Image_Digest);
    /// <summary>
    /// Takes only the image id, unlike the download counter above, which finds the image by feed,
    /// repository and digest.
    /// </summary>
    public static void DockerImages_PullCached(int? DockerImage_Id) => DB.Context.Default.DockerImages_PullCached(DockerImage_Id);
    /// <summary>
    /// Hands back the context's task unchanged; awaiting it is the caller's job.
    /// </summary>
    public static Task DockerImages_PullCachedAsync(int? DockerImage_Id) => DB.Context.Default.DockerImages_PullCachedAsync(DockerImage_Id);
    /// <summary>
    /// Result_Code and Detail_Text are passed through as plain strings. This wrapper does not check
    /// either value against any list of codes.
    /// </summary>
    public static void DockerImages_SetAnalysis(int? DockerImage_Id, string Result_Code, string Detail_Text) => DB.Context.Default.DockerImages_SetAnalysis(DockerImage_Id, Result_Code, Detail_Text);
    /// <summary>
    /// Async form of DockerImages_SetAnalysis with the same three arguments in the same order.
    /// </summary>
    public static Task DockerImages_SetAnalysisAsync(int? DockerImage_Id, string Result_Code, string Detail_Text) => DB.Context.Default.DockerImages_SetAnalysisAsync(DockerImage_Id, Result_Code, Detail_Text);
    /// <summary>
    /// Tag_Name goes through untouched: no trimming, case change or empty-string check happens
    /// here.
    /// </summary>
    public static void DockerImages_SetCanonicalTag(int? DockerImage_Id, string Tag_Name) => DB.Context.Default.DockerImages_SetCanonicalTag(DockerImage_Id, Tag_Name);
    /// <summary>
    /// Async form of DockerImages_SetCanonicalTag. The context's task is returned directly.
    /// </summary>
    public static Task DockerImages_SetCanonicalTagAsync(int? DockerImage_Id, string Tag_Name) => DB.Context.Default.DockerImages_SetCanonicalTagAsync(DockerImage_Id, Tag_Name);
    /// <summary>
    /// Blob digests and their content types arrive as two separate CSV strings. This wrapper never
    /// splits, counts or lines them up. For example, "d1,d2" and "t1,t2" reach the context as those
    /// same two strings, and any pairing by position is decided further down. Every argument is
    /// passed positionally, and several share the string type, so swapping two of them here would
    /// still compile.
    /// </summary>
    public static void DockerImages_SetData(int? DockerImage_Id, string BlobDigests_Csv, string BlobContentTypes_Csv, YNIndicator? UseCommonBlobStorage_Indicator, string ContainerConfigBlob_Digest, string ContainerConfigBlob_ContentType, string ImageType_Code) => DB.Context.Default.DockerImages_SetData(DockerImage_Id, BlobDigests_Csv, BlobContentTypes_Csv, UseCommonBlobStorage_Indicator, ContainerConfigBlob_Digest, ContainerConfigBlob_ContentType, ImageType_Code);
    /// <summary>
    /// Async form of DockerImages_SetData. The seven arguments keep the same order, so the same
    /// care about same-typed positions applies.
    /// </summary>
    public static Task DockerImages_SetDataAsync(int? DockerImage_Id, string BlobDigests_Csv, string BlobContentTypes_Csv, YNIndicator? UseCommonBlobStorage_Indicator, string ContainerConfigBlob_Digest, string ContainerConfigBlob_ContentType, string ImageType_Code) => DB.Context.Default.DockerImages_SetDataAsync(DockerImage_Id, BlobDigests_Csv, BlobContentTypes_Csv, UseCommonBlobStorage_Indicator, ContainerConfigBlob_Digest, ContainerConfigBlob_ContentType, ImageType_Code);
    /// <summary>
    /// Uses the same feed, repository and digest key as DockerImages_IncrementDownloadCount. A null
    /// Published_Date is passed along as null, not replaced with a default time.
    /// </summary>
    public static void DockerImages_SetPublishedDate(int? Feed_Id, string Repository_Name, string Image_Digest, System.DateTime? Published_Date) => DB.Context.Default.DockerImages_SetPublishedDate(Feed_Id, Repository_Name, Image_Digest, Published_Date);
    /// <summary>
    /// Async form of DockerImages_SetPublishedDate. It returns the context's task without awaiting
    /// it.
    /// </summary>
    public static Task DockerImages_SetPublishedDateAsync(int? Feed_Id, string Repository_Name, string Image_Digest, System.DateTime? Published_Date) => DB.Context.Default.DockerImages_SetPublishedDateAsync(Feed_Id, Repository_Name, Image_Digest, Published_Date);
    /// <summary>
    /// Comments_Text and Created_Date are optional and default to null. A caller that leaves out
    /// Created_Date sends null, not the current time, because nothing here fills it in.
    /// </summary>
    public static void DockerImages_SetTag(int? DockerRepository_Id, int? DockerImage_Id, string Tag_Name, string Comments_Text = default(string), System.DateTime? Created_Date = default(System.DateTime?)) => DB.Context.Default.DockerImages_SetTag(DockerRepository_Id, DockerImage_Id, Tag_Name, Comments_Text, Created_Date);
    /// <summary>
    /// Async form of DockerImages_SetTag. It has the same optional parameters, and they also
    /// default to null.
    /// </summary>
    public static Task DockerImages_SetTagAsync(int? DockerRepository_Id, int? DockerImage_Id, string Tag_Name, string Comments_Text = default(string), System.DateTime? Created_Date = default(System.DateTime?)) => DB.Context.Default.DockerImages_SetTagAsync(DockerRepository_Id, DockerImage_Id, Tag_Name, Comments_Text, Created_Date);
    /// <summary>
    /// Returns a EventOccurrences object.
    /// </summary>
    public static Privobex.AlreFen.Data.Tables.EventOccurrences EventOccurrences_GetOccurrence(int? EventOccurrence_Id) => DB.Context.Default.EventOccurrences_GetOccurrence(EventOccurrence_Id);
    /// <summary>
    /// Returns a EventOccurrences object.
    /// </summary>
    public static Task<Privobex.AlreFen.Data.Tables.EventOccurrences> EventOccurrences_GetOccurrenceAsync(int? EventOccurrence_Id) => DB.Context.Default.EventOccurrences_GetOccurrenceAsync(EventOccurrence_Id);
    /// <summary>
    /// Returns a List of EventOccurrences objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.EventOccurrences> EventOccurrences_GetOccurrences(int? Feed_Id = default(int?), string User_Name = default(string), int? Count = default(int?)) => DB.Context.Default.EventOccurrences_GetOccurrences(Feed_Id, User_Name, Count).ToList();
    /// <summary>
    /// Returns a List of EventOccurrences objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.EventOccurrences>> EventOccurrences_GetOccurrencesAsync(int? Feed_Id = default(int?), string User_Name = default(string), int? Count = default(int?)) => DB.Context.Default.EventOccurrences_GetOccurrencesAsync(Feed_Id, User_Name, Count);
    /// <summary>
    /// Returns a List of EventOccurrences_Users objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.EventOccurrences_Users> EventOccurrences_GetUsers() => DB.Context.Default.EventOccurrences_GetUsers().ToList();
    /// <summary>
    /// Returns a List of EventOccurrences_Users objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.EventOccurrences_Users>> EventOccurrences_GetUsersAsync() => DB.Context.Default.EventOccurrences_GetUsersAsync();
    /// <summary>
    /// Event details take four fixed name/value slots, paired only by position: Detail1_Name goes
    /// with Detail1_Value, and so on. Slots a caller leaves out arrive as null. A fifth detail
    /// cannot be passed, and this wrapper does not check that a name comes with a value.
    /// </summary>
    public static void Events_RaiseEvent(string Event_Code, int? Feed_Id = default(int?), string Detail1_Name = default(string), string Detail1_Value = default(string), string Detail2_Name = default(string), string Detail2_Value = default(string), string Detail3_Name = default(string), string Detail3_Value = default(string), string Detail4_Name = default(string), string Detail4_Value = default(string)) => DB.Context.Default.Events_RaiseEvent(Event_Code, Feed_Id, Detail1_Name, Detail1_Value, Detail2_Name, Detail2_Value, Detail3_Name, Detail3_Value, Detail4_Name, Detail4_Value);
    /// <summary>
    /// Async form of Events_RaiseEvent, with the same four optional detail pairs defaulting to
    /// null. It returns the context's task directly.
    /// </summary>
    public static Task Events_RaiseEventAsync(string Event_Code, int? Feed_Id = default(int?), string Detail1_Name = default(string), string Detail1_Value = default(string), string Detail2_Name = default(string), string Detail2_Value = default(string), string Detail3_Name = default(string), string Detail3_Value = default(string), string Detail4_Name = default(string), string Detail4_Value = default(string)) => DB.Context.Default.Events_RaiseEventAsync(Event_Code, Feed_Id, Detail1_Name, Detail1_Value, Detail2_Name, Detail2_Value, Detail3_Name, Detail3_Value, Detail4_Name, Detail4_Value);
    /// <summary>
    /// Returns a List of EventTypes objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.EventTypes> EventTypes_GetEventTypes() => DB.Context.Default.EventTypes_GetEventTypes().ToList();
    /// <summary>
    /// Returns a List of EventTypes objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.EventTypes>> EventTypes_GetEventTypesAsync() => DB.Context.Default.EventTypes_GetEventTypesAsync();
    /// <summary>
    /// The log text is a VarBinaryInput, not a string, and the entry date comes from the caller
    /// rather than being stamped here. Scope_Sequence is an int?, the same type
    /// Executions_CreateLogScope returns.
    /// </summary>
    public static void Executions_AddLogEntry(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, VarBinaryInput LogEntry_Text, System.DateTime? LogEntry_Date) => DB.Context.Default.Executions_AddLogEntry(Execution_Id, Scope_Sequence, LogEntry_Level, LogEntry_Text, LogEntry_Date);
    /// <summary>
    /// Async form of Executions_AddLogEntry. Its argument order matches the blocking version
    /// exactly.
    /// </summary>
    public static Task Executions_AddLogEntryAsync(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, VarBinaryInput LogEntry_Text, System.DateTime? LogEntry_Date) => DB.Context.Default.Executions_AddLogEntryAsync(Execution_Id, Scope_Sequence, LogEntry_Level, LogEntry_Text, LogEntry_Date);
    /// <summary>
    /// Takes only the execution id, the int? that Executions_CreateExecution returns. This wrapper
    /// does not check that an execution with that id exists.
    /// </summary>
    public static void Executions_BeginExecution(int? Execution_Id) => DB.Context.Default.Executions_BeginExecution(Execution_Id);
    /// <summary>
    /// Async form of Executions_BeginExecution. The context's task is returned unchanged.
    /// </summary>
    public static Task Executions_BeginExecutionAsync(int? Execution_Id) => DB.Context.Default.Executions_BeginExecutionAsync(Execution_Id);
    /// <summary>
    /// Takes only the execution id and returns nothing, so a caller cannot tell from this call
    /// whether anything was cancelled.
    /// </summary>
    public static void Executions_CancelExecution(int? Execution_Id) => DB.Context.Default.Executions_CancelExecution(Execution_Id);
    /// <summary>
    /// Async form of Executions_CancelExecution.
    /// </summary>
    public static Task Executions_CancelExecutionAsync(int? Execution_Id) => DB.Context.Default.Executions_CancelExecutionAsync(Execution_Id);
    /// <summary>
    /// ExecutionStatus_Code is optional. When a caller leaves it out, null is sent, and this
    /// wrapper chooses no status of its own.
    /// </summary>
    public static void Executions_CompleteExecution(int? Execution_Id, string ExecutionStatus_Code = default(string)) => DB.Context.Default.Executions_CompleteExecution(Execution_Id, ExecutionStatus_Code);
    /// <summary>
    /// Async form of Executions_CompleteExecution, with the same optional status code defaulting to
    /// null.
    /// </summary>
    public static Task Executions_CompleteExecutionAsync(int? Execution_Id, string ExecutionStatus_Code = default(string)) => DB.Context.Default.Executions_CompleteExecutionAsync(Execution_Id, ExecutionStatus_Code);
    /// <summary>
    /// A scope is found by its execution id together with its Scope_Sequence, and End_Date is
    /// supplied by the caller. This matches how Executions_CreateLogScope takes its Start_Date from
    /// the caller.
    /// </summary>
    public static void Executions_CompleteLogScope(int? Execution_Id, int? Scope_Sequence, System.DateTime? End_Date) => DB.Context.Default.Executions_CompleteLogScope(Execution_Id, Scope_Sequence, End_Date);
    /// <summary>
    /// Async form of Executions_CompleteLogScope. It returns the context's task without awaiting
    /// it.
    /// </summary>
    public static Task Executions_CompleteLogScopeAsync(int? Execution_Id, int? Scope_Sequence, System.DateTime? End_Date) => DB.Context.Default.Executions_CompleteLogScopeAsync(Execution_Id, Scope_Sequence, End_Date);
    /// <summary>
    /// Returns a value of type int?.
    /// </summary>
    public static int? Executions_CreateExecution(System.DateTime? Start_Date, string ExecutionMode_Code, string ExecutionRunState_Code = default(string), string ExecutionType_Name = default(string), string Execution_Configuration = default(string), int? ScheduledTask_Id = default(int?), int? Feed_Id = default(int?), int? Connector_Id = default(int?), int? FeedReplication_Id = default(int?), int? Execution_Id = default(int?)) => DB.Context.Default.Executions_CreateExecution(Start_Date, ExecutionMode_Code, ExecutionRunState_Code, ExecutionType_Name, Execution_Configuration, ScheduledTask_Id, Feed_Id, Connector_Id, FeedReplication_Id, Execution_Id);
    /// <summary>
    /// Returns a value of type int?.
    /// </summary>
    public static Task<int?> Executions_CreateExecutionAsync(System.DateTime? Start_Date, string ExecutionMode_Code, string ExecutionRunState_Code = default(string), string ExecutionType_Name = default(string), string Execution_Configuration = default(string), int? ScheduledTask_Id = default(int?), int? Feed_Id = default(int?), int? Connector_Id = default(int?), int? FeedReplication_Id = default(int?), int? Execution_Id = default(int?)) => DB.Context.Default.Executions_CreateExecutionAsync(Start_Date, ExecutionMode_Code, ExecutionRunState_Code, ExecutionType_Name, Execution_Configuration, ScheduledTask_Id, Feed_Id, Connector_Id, FeedReplication_Id, Execution_Id);
    /// <summary>
    /// Returns a value of type int?.
    /// </summary>
    public static int? Executions_CreateLogScope(int? Execution_Id, VarBinaryInput Scope_Name, int? Parent_Scope_Sequence, System.DateTime? Start_Date, int? Scope_Sequence = default(int?)) => DB.Context.Default.Executions_CreateLogScope(Execution_Id, Scope_Name, Parent_Scope_Sequence, Start_Date, Scope_Sequence);
    /// <summary>
    /// Returns a value of type int?.
    /// </summary>
    public static Task<int?> Executions_CreateLogScopeAsync(int? Execution_Id, VarBinaryInput Scope_Name, int? Parent_Scope_Sequence, System.DateTime? Start_Date, int? Scope_Sequence = default(int?)) => DB.Context.Default.Executions_CreateLogScopeAsync(Execution_Id, Scope_Name, Parent_Scope_Sequence, Start_Date, Scope_Sequence);
    /// <summary>
    /// Deletes by execution id alone. No confirmation or existence check happens in this wrapper.
    /// </summary>
    public static void Executions_DeleteExecution(int? Execution_Id) => DB.Context.Default.Executions_DeleteExecution(Execution_Id);
    /// <summary>
    /// Async form of Executions_DeleteExecution.
    /// </summary>
    public static Task Executions_DeleteExecutionAsync(int? Execution_Id) => DB.Context.Default.Executions_DeleteExecutionAsync(Execution_Id);
    /// <summary>
    /// Takes no arguments, so the set of executions it acts on is not chosen by the caller. Unlike
    /// the other execution methods, it is not tied to a single id.
    /// </summary>
    public static void Executions_FailRunningExecutions() => DB.Context.Default.Executions_FailRunningExecutions();
    /// <summary>
    /// Async form of Executions_FailRunningExecutions, returning the context's task directly.
    /// </summary>
    public static Task Executions_FailRunningExecutionsAsync() => DB.Context.Default.Executions_FailRunningExecutionsAsync();
    /// <summary>
    /// Returns a Executions_Extended object.
    /// </summary>
    public static Privobex.AlreFen.Data.Tables.Executions_Extended Executions_GetExecution(int? Execution_Id) => DB.Context.Default.Executions_GetExecution(Execution_Id);
    /// <summary>
    /// Returns a Executions_Extended object.
    /// </summary>
    public static Task<Privobex.AlreFen.Data.Tables.Executions_Extended> Executions_GetExecutionAsync(int? Execution_Id) => DB.Context.Default.Executions_GetExecutionAsync(Execution_Id);
    /// <summary>
    /// Returns a List of ScopedExecutionLogs objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.ScopedExecutionLogs> Executions_GetExecutionLogScopes(int? Execution_Id) => DB.Context.Default.Executions_GetExecutionLogScopes(Execution_Id).ToList();
    /// <summary>
    /// Returns a List of ScopedExecutionLogs objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.ScopedExecutionLogs>> Executions_GetExecutionLogScopesAsync(int? Execution_Id) => DB.Context.Default.Executions_GetExecutionLogScopesAsync(Execution_Id);
    /// <summary>
    /// Returns a List of Executions_Extended objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.Executions_Extended> Executions_GetExecutions(int? Execution_Count = default(int?), int? ScheduledTask_Id = default(int?), string ExecutionRunState_Code = default(string), string ExecutionStatus_Code = default(string), string ExecutionMode_Code = default(string), int? FeedReplication_Id = default(int?), int? Feed_Id = default(int?)) => DB.Context.Default.Executions_GetExecutions(Execution_Count, ScheduledTask_Id, ExecutionRunState_Code, ExecutionStatus_Code, ExecutionMode_Code, FeedReplication_Id, Feed_Id).ToList();
    /// <summary>
    /// Returns a List of Executions_Extended objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.Executions_Extended>> Executions_GetExecutionsAsync(int? Execution_Count = default(int?), int? ScheduledTask_Id = default(int?), string ExecutionRunState_Code = default(string), string ExecutionStatus_Code = default(string), string ExecutionMode_Code = default(string), int? FeedReplication_Id = default(int?), int? Feed_Id = default(int?)) => DB.Context.Default.Executions_GetExecutionsAsync(Execution_Count, ScheduledTask_Id, ExecutionRunState_Code, ExecutionStatus_Code, ExecutionMode_Code, FeedReplication_Id, Feed_Id);
    /// <summary>
    /// Returns a List of Executions_Extended objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.Executions_Extended> Executions_GetExecutionsForDispatcher() => DB.Context.Default.Executions_GetExecutionsForDispatcher().ToList();
    /// <summary>
    /// Returns a List of Executions_Extended objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.Executions_Extended>> Executions_GetExecutionsForDispatcherAsync() => DB.Context.Default.Executions_GetExecutionsForDispatcherAsync();
    /// <summary>
    /// Returns a List of ScopedExecutionLogEntries objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.ScopedExecutionLogEntries> Executions_GetLogEntries(int? Execution_Id, int? Scope_Sequence, int? Minimum_Scope_HighestLogEntry_Level, YNIndicator? IncludeDebug_Indicator) => DB.Context.Default.Executions_GetLogEntries(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator).ToList();
    /// <summary>
    /// Returns a List of ScopedExecutionLogEntries objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.ScopedExecutionLogEntries>> Executions_GetLogEntriesAsync(int? Execution_Id, int? Scope_Sequence, int? Minimum_Scope_HighestLogEntry_Level, YNIndicator? IncludeDebug_Indicator) => DB.Context.Default.Executions_GetLogEntriesAsync(Execution_Id, Scope_Sequence, Minimum_Scope_HighestLogEntry_Level, IncludeDebug_Indicator);
    /// <summary>
    /// Returns a List of ScopedExecutionLogEntries objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.ScopedExecutionLogEntries> Executions_GetPartialExecutionLog(int? Execution_Id, int? Minimum_LogEntry_Sequence, YNIndicator? IncludeDebug_Indicator) => DB.Context.Default.Executions_GetPartialExecutionLog(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator).ToList();
    /// <summary>
    /// Returns a List of ScopedExecutionLogEntries objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.ScopedExecutionLogEntries>> Executions_GetPartialExecutionLogAsync(int? Execution_Id, int? Minimum_LogEntry_Sequence, YNIndicator? IncludeDebug_Indicator) => DB.Context.Default.Executions_GetPartialExecutionLogAsync(Execution_Id, Minimum_LogEntry_Sequence, IncludeDebug_Indicator);
    /// <summary>
    /// Returns a value of type int?.
    /// </summary>
    public static int? FeedGroups_CreateOrUpdateGroup(string FeedGroup_Name, int? FeedGroup_Id = default(int?)) => DB.Context.Default.FeedGroups_CreateOrUpdateGroup(FeedGroup_Name, FeedGroup_Id);
    /// <summary>
    /// Returns a value of type int?.
    /// </summary>
    public static Task<int?> FeedGroups_CreateOrUpdateGroupAsync(string FeedGroup_Name, int? FeedGroup_Id = default(int?)) => DB.Context.Default.FeedGroups_CreateOrUpdateGroupAsync(FeedGroup_Name, FeedGroup_Id);
    /// <summary>
    /// Removes a group by id. Unlike FeedGroups_CreateOrUpdateGroup, it returns nothing.
    /// </summary>
    public static void FeedGroups_DeleteGroup(int? FeedGroup_Id) => DB.Context.Default.FeedGroups_DeleteGroup(FeedGroup_Id);
    /// <summary>
    /// Async form of FeedGroups_DeleteGroup.
    /// </summary>
    public static Task FeedGroups_DeleteGroupAsync(int? FeedGroup_Id) => DB.Context.Default.FeedGroups_DeleteGroupAsync(FeedGroup_Id);
    /// <summary>
    /// Returns a List of FeedGroups objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.FeedGroups> FeedGroups_GetGroups() => DB.Context.Default.FeedGroups_GetGroups().ToList();
    /// <summary>
    /// Returns a List of FeedGroups objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.FeedGroups>> FeedGroups_GetGroupsAsync() => DB.Context.Default.FeedGroups_GetGroupsAsync();
    /// <summary>
    /// Group members are passed as one CSV string of feed ids, the same shape DockerImages_GetTags
    /// takes. This wrapper does not parse, deduplicate or validate the ids.
    /// </summary>
    public static void FeedGroups_SetGroupMembership(int? FeedGroup_Id, string FeedIds_Csv) => DB.Context.Default.FeedGroups_SetGroupMembership(FeedGroup_Id, FeedIds_Csv);
    /// <summary>
    /// Async form of FeedGroups_SetGroupMembership. The CSV string is passed through unchanged.
    /// </summary>
    public static Task FeedGroups_SetGroupMembershipAsync(int? FeedGroup_Id, string FeedIds_Csv) => DB.Context.Default.FeedGroups_SetGroupMembershipAsync(FeedGroup_Id, FeedIds_Csv);
    /// <summary>
    /// A package is identified by its feed together with a PackageName_Id. Deleting single versions
    /// is a separate call, FeedPackageVersions_DeletePackageVersion.
    /// </summary>
    public static void FeedPackages_DeletePackage(int? Feed_Id, int? PackageName_Id) => DB.Context.Default.FeedPackages_DeletePackage(Feed_Id, PackageName_Id);
    /// <summary>
    /// Async form of FeedPackages_DeletePackage.
    /// </summary>
    public static Task FeedPackages_DeletePackageAsync(int? Feed_Id, int? PackageName_Id) => DB.Context.Default.FeedPackages_DeletePackageAsync(Feed_Id, PackageName_Id);
    /// <summary>
    /// Returns a List of FeedPackages_Orphaned objects.
    /// </summary>
    public static System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.FeedPackages_Orphaned> FeedPackages_GetOrphaned(int? Feed_Id) => DB.Context.Default.FeedPackages_GetOrphaned(Feed_Id).ToList();
    /// <summary>
    /// Returns a List of FeedPackages_Orphaned objects.
    /// </summary>
    public static Task<System.Collections.Generic.IList<Privobex.AlreFen.Data.Tables.FeedPackages_Orphaned>> FeedPackages_GetOrphanedAsync(int? Feed_Id) => DB.Context.Default.FeedPackages_GetOrphanedAsync(Feed_Id);
    /// <summary>
    /// Both version strings go through as given. Nothing here compares them or checks that the
    /// stable version is no newer than the latest one.
    /// </summary>
    public static void FeedPackages_SetLatestVersions(int? Feed_Id, int? PackageName_Id, string Latest_Package_Version, string LatestStable_Package_Version) => DB.Context.Default.FeedPackages_SetLatestVersions(Feed_Id, PackageName_Id, Latest_Package_Version, LatestStable_Package_Version);
    /// <summary>
    /// Async form of FeedPackages_SetLatestVersions, with the same argument order.
    /// </summary>
    public static Task FeedPackages_SetLatestVersionsAsync(int? Feed_Id, int? PackageName_Id, string Latest_Package_Version, string LatestStable_Package_Version) => DB.Context.Default.FeedPackages_SetLatestVersionsAsync(Feed_Id, PackageName_Id, Latest_Package_Version, LatestStable_Package_Version);
    /// <summary>
    /// Packages_Table is any sequence of a type that implements TableTypes.IFeedPackageEntry. This
    /// wrapper does not enumerate it, so a lazy sequence is only read, if at all, by the context
    /// call. DeleteMissing_Indicator is a nullable YNIndicator passed as is.
    /// </summary>
    public static void FeedPackages_UpdatePackageData<TFeedPackageEntry>(int? Feed_Id, IEnumerable<TFeedPackageEntry> Packages_Table, YNIndicator? DeleteMissing_Indicator) where TFeedPackageEntry : TableTypes.IFeedPackageEntry => DB.Context.Default.FeedPackages_UpdatePackageData<TFeedPackageEntry>(Feed_Id, Packages_Table, DeleteMissing_Indicator);
    /// <summary>
    /// Async form of FeedPackages_UpdatePackageData, with the same generic constraint. A lazy
    /// Packages_Table may not be read until the returned task runs.
    /// </summary>
    public static Task FeedPackages_UpdatePackageDataAsync<TFeedPackageEntry>(int? Feed_Id, IEnumerable<TFeedPackageEntry> Packages_Table, YNIndicator? DeleteMissing_Indicator) where TFeedPackageEntry : TableTypes.IFeedPackageEntry => DB.Context.Default.FeedPackages_UpdatePackageDataAsync<TFeedPackageEntry>(Feed_Id, Packages_Table, DeleteMissing_Indicator);
    /// <summary>
    /// Every argument after PackageVersion_Id is optional and defaults to null, so an omitted field
    /// reaches the context as null. The arguments are passed positionally, and many share a type:
    /// four hash byte arrays, several strings and several YNIndicator? flags. Swapping two of them,
    /// such as the SHA1 and SHA256 hashes, would still compile and silently send the wrong data.
    /// </summary>
    public static void FeedPackageVersions_CreateOrUpdatePackageVersion(int? Feed_Id, int? PackageVersion_Id, System.DateTime? Published_Date = default(System.DateTime?), string PublishedBy_User_Name = default(string), long? Package_Size = default(long?), YNIndicator? Cached_Indicator = default(YNIndicator?), YNIndicator? Listed_Indicator = default(YNIndicator?), YNIndicator? Allow_Indicator = default(YNIndicator?), VarBinaryInput Manifest_Bytes = default(VarBinaryInput), byte[] Hash_MD5_Bytes = default(byte[]), byte[] Hash_SHA1_Bytes = default(byte[]), byte[] Hash_SHA256_Bytes = default(byte[]), byte[] Hash_SHA512_Bytes = default(byte[]), string FileName_Text = default(string), YNIndicator? Deprecated_Indicator = default(YNIndicator?), string DeprecationReason_Text = default(string), string PackageData_Xml = default(string), string Origin_Url = default(string), YNIndicator? ClearAllow_Indicator = default(YNIndicator?)) => DB.Context.Default.FeedPackageVersions_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Published_Date, PublishedBy_User_Name, Package_Size, Cached_Indicator, Listed_Indicator, Allow_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, FileName_Text, Deprecated_Indicator, DeprecationReason_Text, PackageData_Xml, Origin_Url, ClearAllow_Indicator);
    /// <summary>
    /// Async form of FeedPackageVersions_CreateOrUpdatePackageVersion. Its nineteen arguments are
    /// in the same order, so the same risk from same-typed parameters applies.
    /// </summary>
    public static Task FeedPackageVersions_CreateOrUpdatePackageVersionAsync(int? Feed_Id, int? PackageVersion_Id, System.DateTime? Published_Date = default(System.DateTime?), string PublishedBy_User_Name = default(string), long? Package_Size = default(long?), YNIndicator? Cached_Indicator = default(YNIndicator?), YNIndicator? Listed_Indicator = default(YNIndicator?), YNIndicator? Allow_Indicator = default(YNIndicator?), VarBinaryInput Manifest_Bytes = default(VarBinaryInput), byte[] Hash_MD5_Bytes = default(byte[]), byte[] Hash_SHA1_Bytes = default(byte[]), byte[] Hash_SHA256_Bytes = default(byte[]), byte[] Hash_SHA512_Bytes = default(byte[]), string FileName_Text = default(string), YNIndicator? Deprecated_Indicator = default(YNIndicator?), string DeprecationReason_Text = default(string), string PackageData_Xml = default(string), string Origin_Url = default(string), YNIndicator? ClearAllow_Indicator = default(YNIndicator?)) => DB.Context.Default.FeedPackageVersions_CreateOrUpdatePackageVersionAsync(Feed_Id, PackageVersion_Id, Published_Date, PublishedBy_User_Name, Package_Size, Cached_Indicator, Listed_Indicator, Allow_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, FileName_Text, Deprecated_Indicator, DeprecationReason_Text, PackageData_Xml, Origin_Url, ClearAllow_Indicator);
    /// <summary>
    /// A version is identified by feed together with PackageVersion_Id, the same pair
    /// FeedPackageVersions_GetAnalysis uses.
    /// </summary>
    public static void FeedPackageVersions_DeletePackageVersion(int? Feed_Id, int? PackageVersion_Id) => DB.Context.Default.FeedPackageVersions_DeletePackageVersion(Feed_Id, PackageVersion_Id);
    /// <summary>
    /// Async form of FeedPackageVersions_DeletePackageVersion, returning the context's task
    /// directly.
    /// </summary>
    public static Task FeedPackageVersions_DeletePackageVersionAsync(int? Feed_Id, int? PackageVersion_Id) => DB.Context.Default.FeedPackageVersions_DeletePackageVersionAsync(Feed_Id, PackageVersion_Id);
    /// <summary>
    /// Returns a FeedPackageVersionAnalyses object.
    /// </summary>
    public static Privobex.AlreFen.Data.Tables.FeedPackageVersionAnalyses FeedPackageVersions_GetAnalysis(int? Feed_Id, int? PackageVersion_Id) => DB.Context.Default.FeedPackageVersions_GetAnalysis(Feed_Id, PackageVersion_Id);
    /// <summary>
    /// Returns a FeedPackageVersionAnalyses object.
    /// </summary>
    public static Task<Privobex.AlreFen.Data.Tables.FeedPackageVersionAnalyses> FeedPackageVersions_GetAnalysisAsync(int? Feed_Id, int? PackageVersion_Id) => DB.Context.Default.FeedPackageVersions_GetAnalysisAsync(Feed_Id, PackageVersion_Id);
}
