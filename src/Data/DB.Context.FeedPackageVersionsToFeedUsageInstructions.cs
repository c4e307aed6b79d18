/*
 * Exposes stored procedures for feeds, feed package versions, feed replications, retention rules
 * and usage instructions as typed methods on the database context. Each operation comes as a
 * synchronous method and an Async twin. Both send the same procedure name and the same argument
 * set from DB.Context.ArgFactory to one base-class executor: ExecuteNonQuery when nothing comes
 * back, ExecuteScalar for one value, ExecuteRow for one record, and EnumerateTable or
 * ExecuteTableAsync for record sets. The methods hold no state and add no logic, so the order of
 * calls is left to callers. Every scalar call also passes a trailing integer that equals the
 * zero-based position of its last argument, which is optional and shares the result's type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Privobex.Data;
using Privobex.Data.Migrations;
using Privobex.Serialization;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.Web;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.TableTypes;
using Privobex.AlreFen.Extensibility;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Packages;

// This file is generated; any changes will be overwritten during the next build!
namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        public sealed partial class Context : Privobex.AlreFen.Data.AlreFenDatabaseContext
        {
        
            /// <summary>
            /// Runs FeedPackageVersions_GetTotalSize for one feed and returns its single scalar as
            /// long?. Feed_Size is optional and goes to ArgFactory as null when omitted, so a
            /// caller cannot tell an omitted value from an explicit null.
            /// </summary>
            public Task<long?> FeedPackageVersions_GetTotalSizeAsync(
                int? Feed_Id,
                long? Feed_Size = null
            )
            {
                // The trailing 1 is the zero-based position of Feed_Size, the second of two
                // arguments and the one typed long? like the result. Adding or reordering
                // parameters breaks that match unless this number changes with them.
                return this.ExecuteScalarAsync<long?>(
                    "FeedPackageVersions_GetTotalSize",
                    DB.Context.ArgFactory.FeedPackageVersions_GetTotalSize(Feed_Id, Feed_Size),
                    1
                );
            }
                    
            /// <summary>
            /// Returns the FeedPackageVersions_Qualifiers rows for a feed from EnumerateTable,
            /// typed only as IEnumerable. Code that needs Count or indexing must copy the rows, or
            /// use the Async form, which gives an IList.
            /// </summary>
            public IEnumerable<Tables.FeedPackageVersions_Qualifiers> FeedPackageVersions_GetUniqueQualifiers(
                int? Feed_Id
            )
            {
                // The procedure name is a plain string literal shared with the Async twin below,
                // so a rename must be made in both places or the two forms will call different
                // procedures.
                return this.EnumerateTable<Tables.FeedPackageVersions_Qualifiers>(
                    "FeedPackageVersions_GetUniqueQualifiers",
                    DB.Context.ArgFactory.FeedPackageVersions_GetUniqueQualifiers(Feed_Id)
                );
            }
        
            /// <summary>
            /// Sends the same procedure and arguments as FeedPackageVersions_GetUniqueQualifiers
            /// but returns a Task of IList. This method is not marked async and returns the
            /// executor's task directly, so an exception thrown while ArgFactory builds the
            /// arguments surfaces at the call itself rather than when the task is awaited. The same
            /// holds for every Async method in this class.
            /// </summary>
            public Task<IList<Tables.FeedPackageVersions_Qualifiers>> FeedPackageVersions_GetUniqueQualifiersAsync(
                int? Feed_Id
            )
            {
                return this.ExecuteTableAsync<Tables.FeedPackageVersions_Qualifiers>(
                    "FeedPackageVersions_GetUniqueQualifiers",
                    DB.Context.ArgFactory.FeedPackageVersions_GetUniqueQualifiers(Feed_Id)
                );
            }
                    
            /// <summary>
            /// Calls FeedPackageVersions_ImportData with one package version's identity, dates,
            /// size, download count, cached and listed flags, manifest, four hash byte arrays and
            /// file name, and returns the int? scalar. Manifest_Bytes is a VarBinaryInput while the
            /// hashes are raw byte[], and all of them pass to ArgFactory unchanged. Only
            /// PackageName_Id has a default, so the other eighteen must be written out at every
            /// call site, even when the value is null.
            /// </summary>
            public int? FeedPackageVersions_ImportData(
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
                Privobex.Data.VarBinaryInput Manifest_Bytes,
                byte[] Hash_MD5_Bytes,
                byte[] Hash_SHA1_Bytes,
                byte[] Hash_SHA256_Bytes,
                byte[] Hash_SHA512_Bytes,
                string FileName_Text,
                int? PackageName_Id = null
            )
            {
                // The 18 is the zero-based position of PackageName_Id, the nineteenth and last
                // argument, whose int? type matches the result. Many neighbouring parameters share
                // string or byte[] types, so the compiler will not catch a reordering here; keep
                // this list in the declaration's order.
                return this.ExecuteScalar<int?>(
                    "FeedPackageVersions_ImportData",
                    DB.Context.ArgFactory.FeedPackageVersions_ImportData(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, FileName_Text, PackageName_Id),
                    18
                );
            }
            
            /// <summary>
            /// Async twin of FeedPackageVersions_ImportData. Its parameter list, ArgFactory call
            /// and trailing 18 are identical to the synchronous form, so an edit to one must be
            /// made to the other.
            /// </summary>
            public Task<int?> FeedPackageVersions_ImportDataAsync(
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
                Privobex.Data.VarBinaryInput Manifest_Bytes,
                byte[] Hash_MD5_Bytes,
                byte[] Hash_SHA1_Bytes,
                byte[] Hash_SHA256_Bytes,
                byte[] Hash_SHA512_Bytes,
                string FileName_Text,
                int? PackageName_Id = null
            )
            {
                // Same argument order and position number as the synchronous call; only the
                // executor differs.
                return this.ExecuteScalarAsync<int?>(
                    "FeedPackageVersions_ImportData",
                    DB.Context.ArgFactory.FeedPackageVersions_ImportData(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, FileName_Text, PackageName_Id),
                    18
                );
            }
                    
            /// <summary>
            /// Calls FeedPackageVersions_MergePackageVersion with a feed and a source and a target
            /// package version id, and returns the string scalar. SourceAction_Code defaults to
            /// null and is the only string parameter, matching the result type.
            /// </summary>
            public string FeedPackageVersions_MergePackageVersion(
                int? Feed_Id,
                int? Source_PackageVersion_Id,
                int? Target_PackageVersion_Id,
                string SourceAction_Code = null
            )
            {
                // The 3 is the zero-based position of SourceAction_Code, the last of the four
                // arguments.
                return this.ExecuteScalar<string>(
                    "FeedPackageVersions_MergePackageVersion",
                    DB.Context.ArgFactory.FeedPackageVersions_MergePackageVersion(Feed_Id, Source_PackageVersion_Id, Target_PackageVersion_Id, SourceAction_Code),
                    3
                );
            }
            
            /// <summary>
            /// Async twin of FeedPackageVersions_MergePackageVersion, with the same arguments and
            /// position number.
            /// </summary>
            public Task<string> FeedPackageVersions_MergePackageVersionAsync(
                int? Feed_Id,
                int? Source_PackageVersion_Id,
                int? Target_PackageVersion_Id,
                string SourceAction_Code = null
            )
            {
                return this.ExecuteScalarAsync<string>(
                    "FeedPackageVersions_MergePackageVersion",
                    DB.Context.ArgFactory.FeedPackageVersions_MergePackageVersion(Feed_Id, Source_PackageVersion_Id, Target_PackageVersion_Id, SourceAction_Code),
                    3
                );
            }
                    
            /// <summary>
            /// Runs FeedPackageVersions_RecordDownload as a non-query, so nothing is returned. All
            /// three ids have no default but are nullable, so the procedure decides what a null id
            /// means.
            /// </summary>
            public void FeedPackageVersions_RecordDownload(
                int? Feed_Id,
                int? PackageVersion_Id,
                int? PackageName_Id
            )
            {
                this.ExecuteNonQuery(
                    "FeedPackageVersions_RecordDownload",
                    DB.Context.ArgFactory.FeedPackageVersions_RecordDownload(Feed_Id, PackageVersion_Id, PackageName_Id)
                );
            }
            
            /// <summary>
            /// Async twin of FeedPackageVersions_RecordDownload; the returned Task carries no
            /// value.
            /// </summary>
            public Task FeedPackageVersions_RecordDownloadAsync(
                int? Feed_Id,
                int? PackageVersion_Id,
                int? PackageName_Id
            )
            {
                return this.ExecuteNonQueryAsync(
                    "FeedPackageVersions_RecordDownload",
                    DB.Context.ArgFactory.FeedPackageVersions_RecordDownload(Feed_Id, PackageVersion_Id, PackageName_Id)
                );
            }
                    
            /// <summary>
            /// Records many downloads in one ExecuteNonQuery call by handing the whole
            /// Downloads_Table sequence to ArgFactory. The generic parameter accepts any element
            /// type that implements TableTypes.IPackageDownloadEntry, so callers need not convert
            /// their own entry type first.
            /// </summary>
            public void FeedPackageVersions_RecordDownloadBulk<TPackageDownloadEntry>(
                IEnumerable<TPackageDownloadEntry> Downloads_Table
            )
            where TPackageDownloadEntry : TableTypes.IPackageDownloadEntry
            {
                // Only the sequence is forwarded here; no feed id is passed separately, so each
                // entry must carry what the procedure needs.
                this.ExecuteNonQuery(
                    "FeedPackageVersions_RecordDownloadBulk",
                    DB.Context.ArgFactory.FeedPackageVersions_RecordDownloadBulk(Downloads_Table)
                );
            }
            
            /// <summary>
            /// Async twin of FeedPackageVersions_RecordDownloadBulk, with the same constraint on
            /// TPackageDownloadEntry and the same single sequence argument.
            /// </summary>
            public Task FeedPackageVersions_RecordDownloadBulkAsync<TPackageDownloadEntry>(
                IEnumerable<TPackageDownloadEntry> Downloads_Table
            )
            where TPackageDownloadEntry : TableTypes.IPackageDownloadEntry
            {
                return this.ExecuteNonQueryAsync(
                    "FeedPackageVersions_RecordDownloadBulk",
                    DB.Context.ArgFactory.FeedPackageVersions_RecordDownloadBulk(Downloads_Table)
                );
            }
                    
            /// <summary>
            /// Stores Result_Code and Detail_Text for one package version in a feed through
            /// FeedPackageVersions_SetAnalysis. Neither string has a default, so every call site
            /// supplies both.
            /// </summary>
            public void FeedPackageVersions_SetAnalysis(
                int? Feed_Id,
                int? PackageVersion_Id,
                string Result_Code,
                string Detail_Text
            )
            {
                this.ExecuteNonQuery(
                    "FeedPackageVersions_SetAnalysis",
                    DB.Context.ArgFactory.FeedPackageVersions_SetAnalysis(Feed_Id, PackageVersion_Id, Result_Code, Detail_Text)
                );
            }
            
            /// <summary>
            /// Async twin of FeedPackageVersions_SetAnalysis.
            /// </summary>
            public Task FeedPackageVersions_SetAnalysisAsync(
                int? Feed_Id,
                int? PackageVersion_Id,
                string Result_Code,
                string Detail_Text
            )
            {
                return this.ExecuteNonQueryAsync(
                    "FeedPackageVersions_SetAnalysis",
                    DB.Context.ArgFactory.FeedPackageVersions_SetAnalysis(Feed_Id, PackageVersion_Id, Result_Code, Detail_Text)
                );
            }
                    
            /// <summary>
            /// Calls FeedReplications_CreateOrUpdateReplication with the configuration string and
            /// an optional draft flag and id, and returns the int? scalar. Whether a null
            /// FeedReplication_Id creates a new row is decided by the procedure, not here.
            /// </summary>
            public int? FeedReplications_CreateOrUpdateReplication(
                string FeedReplication_Configuration,
                YNIndicator? Draft_Indicator = null,
                int? FeedReplication_Id = null
            )
            {
                // The 2 is the zero-based position of FeedReplication_Id, the last of three
                // arguments and typed int? like the result.
                return this.ExecuteScalar<int?>(
                    "FeedReplications_CreateOrUpdateReplication",
                    DB.Context.ArgFactory.FeedReplications_CreateOrUpdateReplication(FeedReplication_Configuration, Draft_Indicator, FeedReplication_Id),
                    2
                );
            }
            
            /// <summary>
            /// Async twin of FeedReplications_CreateOrUpdateReplication, with the same trailing 2.
            /// </summary>
            public Task<int?> FeedReplications_CreateOrUpdateReplicationAsync(
                string FeedReplication_Configuration,
                YNIndicator? Draft_Indicator = null,
                int? FeedReplication_Id = null
            )
            {
                return this.ExecuteScalarAsync<int?>(
                    "FeedReplications_CreateOrUpdateReplication",
                    DB.Context.ArgFactory.FeedReplications_CreateOrUpdateReplication(FeedReplication_Configuration, Draft_Indicator, FeedReplication_Id),
                    2
                );
            }
                    
            /// <summary>
            /// Deletes one replication, identified by FeedReplication_Id alone.
            /// </summary>
            public void FeedReplications_DeleteReplication(
                int? FeedReplication_Id
            )
            {
                this.ExecuteNonQuery(
                    "FeedReplications_DeleteReplication",
                    DB.Context.ArgFactory.FeedReplications_DeleteReplication(FeedReplication_Id)
                );
            }
            
            /// <summary>
            /// Async twin of FeedReplications_DeleteReplication.
            /// </summary>
            public Task FeedReplications_DeleteReplicationAsync(
                int? FeedReplication_Id
            )
            {
                return this.ExecuteNonQueryAsync(
                    "FeedReplications_DeleteReplication",
                    DB.Context.ArgFactory.FeedReplications_DeleteReplication(FeedReplication_Id)
                );
            }
                    
            /// <summary>
            /// Reads one FeedReplications record through ExecuteRow. What comes back when no row
            /// matches is decided by ExecuteRow, not by this method.
            /// </summary>
            public Tables.FeedReplications FeedReplications_GetReplication(
                int? FeedReplication_Id
            )
            {
                return this.ExecuteRow<Tables.FeedReplications>(
                    "FeedReplications_GetReplication",
                    DB.Context.ArgFactory.FeedReplications_GetReplication(FeedReplication_Id)
                );
            }
            
            /// <summary>
            /// Async twin of FeedReplications_GetReplication, awaiting a single record.
            /// </summary>
            public Task<Tables.FeedReplications> FeedReplications_GetReplicationAsync(
                int? FeedReplication_Id
            )
            {
                return this.ExecuteRowAsync<Tables.FeedReplications>(
                    "FeedReplications_GetReplication",
                    DB.Context.ArgFactory.FeedReplications_GetReplication(FeedReplication_Id)
                );
            }
                    
            /// <summary>
            /// Lists replications with no filter. It still gets its argument set from ArgFactory,
            /// like every other call here.
            /// </summary>
            public IEnumerable<Tables.FeedReplications> FeedReplications_GetReplications()
            {
                return this.EnumerateTable<Tables.FeedReplications>(
                    "FeedReplications_GetReplications",
                    DB.Context.ArgFactory.FeedReplications_GetReplications()
                );
            }
        
            /// <summary>
            /// Async twin of FeedReplications_GetReplications, giving an IList instead of an
            /// IEnumerable.
            /// </summary>
            public Task<IList<Tables.FeedReplications>> FeedReplications_GetReplicationsAsync()
            {
                return this.ExecuteTableAsync<Tables.FeedReplications>(
                    "FeedReplications_GetReplications",
                    DB.Context.ArgFactory.FeedReplications_GetReplications()
                );
            }
                    
            /// <summary>
            /// Runs FeedReplications_PurgeDrafts with the Before_Date cutoff passed through
            /// unchanged. Nothing here converts the DateTime's Kind, so the caller decides whether
            /// the value is local or UTC.
            /// </summary>
            public void FeedReplications_PurgeDrafts(
                DateTime? Before_Date
            )
            {
                this.ExecuteNonQuery(
                    "FeedReplications_PurgeDrafts",
                    DB.Context.ArgFactory.FeedReplications_PurgeDrafts(Before_Date)
                );
            }
            
            /// <summary>
            /// Async twin of FeedReplications_PurgeDrafts.
            /// </summary>
            public Task FeedReplications_PurgeDraftsAsync(
                DateTime? Before_Date
            )
            {
                return this.ExecuteNonQueryAsync(
                    "FeedReplications_PurgeDrafts",
                    DB.Context.ArgFactory.FeedReplications_PurgeDrafts(Before_Date)
                );
            }
                    
            /// <summary>
            /// Marks a replication's last run through FeedReplications_SetLastRunDate. This method
            /// passes no date, only the id, unlike Feeds_SetLastSyncDate, where the caller supplies
            /// the date.
            /// </summary>
            public void FeedReplications_SetLastRunDate(
                int? FeedReplication_Id
            )
            {
                this.ExecuteNonQuery(
                    "FeedReplications_SetLastRunDate",
                    DB.Context.ArgFactory.FeedReplications_SetLastRunDate(FeedReplication_Id)
                );
            }
            
            /// <summary>
            /// Async twin of FeedReplications_SetLastRunDate.
            /// </summary>
            public Task FeedReplications_SetLastRunDateAsync(
                int? FeedReplication_Id
            )
            {
                return this.ExecuteNonQueryAsync(
                    "FeedReplications_SetLastRunDate",
                    DB.Context.ArgFactory.FeedReplications_SetLastRunDate(FeedReplication_Id)
                );
            }
                    
            /// <summary>
            /// Calls FeedRetentionRules_CreateOrUpdateRule for a feed with an optional
            /// configuration, active flag and sequence number, and returns the int? scalar. Feed_Id
            /// is the only required argument.
            /// </summary>
            public int? FeedRetentionRules_CreateOrUpdateRule(
                int? Feed_Id,
                string FeedRetention_Configuration = null,
                YNIndicator? Active_Indicator = null,
                int? Sequence_Number = null
            )
            {
                // The 3 is the zero-based position of Sequence_Number, the last of four arguments
                // and typed int? like the result.
                return this.ExecuteScalar<int?>(
                    "FeedRetentionRules_CreateOrUpdateRule",
                    DB.Context.ArgFactory.FeedRetentionRules_CreateOrUpdateRule(Feed_Id, FeedRetention_Configuration, Active_Indicator, Sequence_Number),
                    3
                );
            }
            
            /// <summary>
            /// Async twin of FeedRetentionRules_CreateOrUpdateRule, with the same trailing 3.
            /// </summary>
            public Task<int?> FeedRetentionRules_CreateOrUpdateRuleAsync(
                int? Feed_Id,
                string FeedRetention_Configuration = null,
                YNIndicator? Active_Indicator = null,
                int? Sequence_Number = null
            )
            {
                return this.ExecuteScalarAsync<int?>(
                    "FeedRetentionRules_CreateOrUpdateRule",
                    DB.Context.ArgFactory.FeedRetentionRules_CreateOrUpdateRule(Feed_Id, FeedRetention_Configuration, Active_Indicator, Sequence_Number),
                    3
                );
            }
                    
            /// <summary>
            /// A retention rule is addressed by the pair of Feed_Id and Sequence_Number; there is
            /// no separate rule id in this call.
            /// </summary>
            public void FeedRetentionRules_DeleteRule(
                int? Feed_Id,
                int? Sequence_Number
            )
            {
                this.ExecuteNonQuery(
                    "FeedRetentionRules_DeleteRule",
                    DB.Context.ArgFactory.FeedRetentionRules_DeleteRule(Feed_Id, Sequence_Number)
                );
            }
            
            /// <summary>
            /// Async twin of FeedRetentionRules_DeleteRule, using the same feed and sequence pair.
            /// </summary>
            public Task FeedRetentionRules_DeleteRuleAsync(
                int? Feed_Id,
                int? Sequence_Number
            )
            {
                return this.ExecuteNonQueryAsync(
                    "FeedRetentionRules_DeleteRule",
                    DB.Context.ArgFactory.FeedRetentionRules_DeleteRule(Feed_Id, Sequence_Number)
                );
            }
                    
            /// <summary>
            /// Returns the feed's FeedRetentionRules_Extended rows as an IEnumerable from
            /// EnumerateTable.
            /// </summary>
            public IEnumerable<Tables.FeedRetentionRules_Extended> FeedRetentionRules_GetRules(
                int? Feed_Id
            )
            {
                return this.EnumerateTable<Tables.FeedRetentionRules_Extended>(
                    "FeedRetentionRules_GetRules",
                    DB.Context.ArgFactory.FeedRetentionRules_GetRules(Feed_Id)
                );
            }
        
            /// <summary>
            /// Async twin of FeedRetentionRules_GetRules, giving an IList.
            /// </summary>
            public Task<IList<Tables.FeedRetentionRules_Extended>> FeedRetentionRules_GetRulesAsync(
                int? Feed_Id
            )
            {
                return this.ExecuteTableAsync<Tables.FeedRetentionRules_Extended>(
                    "FeedRetentionRules_GetRules",
                    DB.Context.ArgFactory.FeedRetentionRules_GetRules(Feed_Id)
                );
            }
                    
            /// <summary>
            /// Passes two sequence numbers of the same feed to FeedRetentionRules_ResequenceRule;
            /// how the two rules are reordered is decided by the procedure.
            /// </summary>
            public void FeedRetentionRules_ResequenceRule(
                int? Feed_Id,
                int? First_Sequence_Number,
                int? Second_Sequence_Number
            )
            {
                this.ExecuteNonQuery(
                    "FeedRetentionRules_ResequenceRule",
                    DB.Context.ArgFactory.FeedRetentionRules_ResequenceRule(Feed_Id, First_Sequence_Number, Second_Sequence_Number)
                );
            }
            
            /// <summary>
            /// Async twin of FeedRetentionRules_ResequenceRule.
            /// </summary>
            public Task FeedRetentionRules_ResequenceRuleAsync(
                int? Feed_Id,
                int? First_Sequence_Number,
                int? Second_Sequence_Number
            )
            {
                return this.ExecuteNonQueryAsync(
                    "FeedRetentionRules_ResequenceRule",
                    DB.Context.ArgFactory.FeedRetentionRules_ResequenceRule(Feed_Id, First_Sequence_Number, Second_Sequence_Number)
                );
            }
                    
            /// <summary>
            /// Stores an execution id and a deleted count against the rule at Feed_Id and
            /// Sequence_Number through FeedRetentionRules_SetLastDeletedExecution; all four values
            /// are required.
            /// </summary>
            public void FeedRetentionRules_SetLastDeletedExecution(
                int? Feed_Id,
                int? Sequence_Number,
                int? LastDeleted_Execution_Id,
                int? LastDeleted_Count
            )
            {
                this.ExecuteNonQuery(
                    "FeedRetentionRules_SetLastDeletedExecution",
                    DB.Context.ArgFactory.FeedRetentionRules_SetLastDeletedExecution(Feed_Id, Sequence_Number, LastDeleted_Execution_Id, LastDeleted_Count)
                );
            }
            
            /// <summary>
            /// Async twin of FeedRetentionRules_SetLastDeletedExecution.
            /// </summary>
            public Task FeedRetentionRules_SetLastDeletedExecutionAsync(
                int? Feed_Id,
                int? Sequence_Number,
                int? LastDeleted_Execution_Id,
                int? LastDeleted_Count
            )
            {
                return this.ExecuteNonQueryAsync(
                    "FeedRetentionRules_SetLastDeletedExecution",
                    DB.Context.ArgFactory.FeedRetentionRules_SetLastDeletedExecution(Feed_Id, Sequence_Number, LastDeleted_Execution_Id, LastDeleted_Count)
                );
            }
                    
            /// <summary>
            /// Links a connector to a feed through Feeds_AddFeedConnector;
            /// Feeds_DeleteFeedConnector takes the same pair of ids.
            /// </summary>
            public void Feeds_AddFeedConnector(
                int? Feed_Id,
                int? Connector_Id
            )
            {
                this.ExecuteNonQuery(
                    "Feeds_AddFeedConnector",
                    DB.Context.ArgFactory.Feeds_AddFeedConnector(Feed_Id, Connector_Id)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_AddFeedConnector.
            /// </summary>
            public Task Feeds_AddFeedConnectorAsync(
                int? Feed_Id,
                int? Connector_Id
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_AddFeedConnector",
                    DB.Context.ArgFactory.Feeds_AddFeedConnector(Feed_Id, Connector_Id)
                );
            }
                    
            /// <summary>
            /// Links a package container scanner to a feed; Feeds_DeletePackageContainerScanner
            /// takes the same pair of ids.
            /// </summary>
            public void Feeds_AddPackageContainerScanner(
                int? Feed_Id,
                int? PackageContainerScanner_Id
            )
            {
                this.ExecuteNonQuery(
                    "Feeds_AddPackageContainerScanner",
                    DB.Context.ArgFactory.Feeds_AddPackageContainerScanner(Feed_Id, PackageContainerScanner_Id)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_AddPackageContainerScanner.
            /// </summary>
            public Task Feeds_AddPackageContainerScannerAsync(
                int? Feed_Id,
                int? PackageContainerScanner_Id
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_AddPackageContainerScanner",
                    DB.Context.ArgFactory.Feeds_AddPackageContainerScanner(Feed_Id, PackageContainerScanner_Id)
                );
            }
                    
            /// <summary>
            /// Calls Feeds_CreateFeed with a name, a type name and a configuration XML string, and
            /// returns the int? scalar. The XML is not parsed or checked here, and Feed_Id is
            /// optional.
            /// </summary>
            public int? Feeds_CreateFeed(
                string Feed_Name,
                string FeedType_Name,
                string FeedConfiguration_Xml,
                int? Feed_Id = null
            )
            {
                // The 3 is the zero-based position of Feed_Id, the last of four arguments and
                // typed int? like the result.
                return this.ExecuteScalar<int?>(
                    "Feeds_CreateFeed",
                    DB.Context.ArgFactory.Feeds_CreateFeed(Feed_Name, FeedType_Name, FeedConfiguration_Xml, Feed_Id),
                    3
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_CreateFeed, with the same trailing 3.
            /// </summary>
            public Task<int?> Feeds_CreateFeedAsync(
                string Feed_Name,
                string FeedType_Name,
                string FeedConfiguration_Xml,
                int? Feed_Id = null
            )
            {
                return this.ExecuteScalarAsync<int?>(
                    "Feeds_CreateFeed",
                    DB.Context.ArgFactory.Feeds_CreateFeed(Feed_Name, FeedType_Name, FeedConfiguration_Xml, Feed_Id),
                    3
                );
            }
                    
            /// <summary>
            /// Deletes a feed by Feed_Id only.
            /// </summary>
            public void Feeds_DeleteFeed(
                int? Feed_Id
            )
            {
                this.ExecuteNonQuery(
                    "Feeds_DeleteFeed",
                    DB.Context.ArgFactory.Feeds_DeleteFeed(Feed_Id)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_DeleteFeed.
            /// </summary>
            public Task Feeds_DeleteFeedAsync(
                int? Feed_Id
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_DeleteFeed",
                    DB.Context.ArgFactory.Feeds_DeleteFeed(Feed_Id)
                );
            }
                    
            /// <summary>
            /// Removes the link that Feeds_AddFeedConnector creates, addressed by the same feed and
            /// connector ids.
            /// </summary>
            public void Feeds_DeleteFeedConnector(
                int? Feed_Id,
                int? Connector_Id
            )
            {
                this.ExecuteNonQuery(
                    "Feeds_DeleteFeedConnector",
                    DB.Context.ArgFactory.Feeds_DeleteFeedConnector(Feed_Id, Connector_Id)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_DeleteFeedConnector.
            /// </summary>
            public Task Feeds_DeleteFeedConnectorAsync(
                int? Feed_Id,
                int? Connector_Id
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_DeleteFeedConnector",
                    DB.Context.ArgFactory.Feeds_DeleteFeedConnector(Feed_Id, Connector_Id)
                );
            }
                    
            /// <summary>
            /// Removes a scanner link, addressed by the same feed and scanner ids as
            /// Feeds_AddPackageContainerScanner.
            /// </summary>
            public void Feeds_DeletePackageContainerScanner(
                int? Feed_Id,
                int? PackageContainerScanner_Id
            )
            {
                this.ExecuteNonQuery(
                    "Feeds_DeletePackageContainerScanner",
                    DB.Context.ArgFactory.Feeds_DeletePackageContainerScanner(Feed_Id, PackageContainerScanner_Id)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_DeletePackageContainerScanner.
            /// </summary>
            public Task Feeds_DeletePackageContainerScannerAsync(
                int? Feed_Id,
                int? PackageContainerScanner_Id
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_DeletePackageContainerScanner",
                    DB.Context.ArgFactory.Feeds_DeletePackageContainerScanner(Feed_Id, PackageContainerScanner_Id)
                );
            }
                    
            /// <summary>
            /// Lists FeedAlternateNames rows with no feed filter, unlike Feeds_SetAlternateNames,
            /// which works on one feed.
            /// </summary>
            public IEnumerable<Tables.FeedAlternateNames> Feeds_GetAlternateNames()
            {
                return this.EnumerateTable<Tables.FeedAlternateNames>(
                    "Feeds_GetAlternateNames",
                    DB.Context.ArgFactory.Feeds_GetAlternateNames()
                );
            }
        
            /// <summary>
            /// Async twin of Feeds_GetAlternateNames, giving an IList.
            /// </summary>
            public Task<IList<Tables.FeedAlternateNames>> Feeds_GetAlternateNamesAsync()
            {
                return this.ExecuteTableAsync<Tables.FeedAlternateNames>(
                    "Feeds_GetAlternateNames",
                    DB.Context.ArgFactory.Feeds_GetAlternateNames()
                );
            }
                    
            /// <summary>
            /// Looks up one feed by Feed_Id or Feed_Name, both optional. When both or neither are
            /// given, the procedure and ExecuteRow decide the result, since this method forwards
            /// whatever it receives.
            /// </summary>
            public Tables.Feeds Feeds_GetFeed(
                int? Feed_Id = null,
                string Feed_Name = null
            )
            {
                return this.ExecuteRow<Tables.Feeds>(
                    "Feeds_GetFeed",
                    DB.Context.ArgFactory.Feeds_GetFeed(Feed_Id, Feed_Name)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_GetFeed, with the same two optional selectors.
            /// </summary>
            public Task<Tables.Feeds> Feeds_GetFeedAsync(
                int? Feed_Id = null,
                string Feed_Name = null
            )
            {
                return this.ExecuteRowAsync<Tables.Feeds>(
                    "Feeds_GetFeed",
                    DB.Context.ArgFactory.Feeds_GetFeed(Feed_Id, Feed_Name)
                );
            }
                    
            /// <summary>
            /// Returns a feed's FeedConnectors_Extended rows, selected by the same optional id or
            /// name pair as Feeds_GetFeed.
            /// </summary>
            public IEnumerable<Tables.FeedConnectors_Extended> Feeds_GetFeedConnectors(
                int? Feed_Id = null,
                string Feed_Name = null
            )
            {
                return this.EnumerateTable<Tables.FeedConnectors_Extended>(
                    "Feeds_GetFeedConnectors",
                    DB.Context.ArgFactory.Feeds_GetFeedConnectors(Feed_Id, Feed_Name)
                );
            }
        
            /// <summary>
            /// Async twin of Feeds_GetFeedConnectors, giving an IList.
            /// </summary>
            public Task<IList<Tables.FeedConnectors_Extended>> Feeds_GetFeedConnectorsAsync(
                int? Feed_Id = null,
                string Feed_Name = null
            )
            {
                return this.ExecuteTableAsync<Tables.FeedConnectors_Extended>(
                    "Feeds_GetFeedConnectors",
                    DB.Context.ArgFactory.Feeds_GetFeedConnectors(Feed_Id, Feed_Name)
                );
            }
                    
            /// <summary>
            /// Lists feeds. IncludeInactive_Indicator has no default, so every caller states it,
            /// though it may be null.
            /// </summary>
            public IEnumerable<Tables.Feeds> Feeds_GetFeeds(
                YNIndicator? IncludeInactive_Indicator
            )
            {
                return this.EnumerateTable<Tables.Feeds>(
                    "Feeds_GetFeeds",
                    DB.Context.ArgFactory.Feeds_GetFeeds(IncludeInactive_Indicator)
                );
            }
        
            /// <summary>
            /// Async twin of Feeds_GetFeeds.
            /// </summary>
            public Task<IList<Tables.Feeds>> Feeds_GetFeedsAsync(
                YNIndicator? IncludeInactive_Indicator
            )
            {
                return this.ExecuteTableAsync<Tables.Feeds>(
                    "Feeds_GetFeeds",
                    DB.Context.ArgFactory.Feeds_GetFeeds(IncludeInactive_Indicator)
                );
            }
                    
            /// <summary>
            /// Returns FeedHealthReports rows. Feed_Id defaults to null, and what a null selects is
            /// decided by the procedure.
            /// </summary>
            public IEnumerable<Tables.FeedHealthReports> Feeds_GetHealth(
                int? Feed_Id = null
            )
            {
                return this.EnumerateTable<Tables.FeedHealthReports>(
                    "Feeds_GetHealth",
                    DB.Context.ArgFactory.Feeds_GetHealth(Feed_Id)
                );
            }
        
            /// <summary>
            /// Async twin of Feeds_GetHealth.
            /// </summary>
            public Task<IList<Tables.FeedHealthReports>> Feeds_GetHealthAsync(
                int? Feed_Id = null
            )
            {
                return this.ExecuteTableAsync<Tables.FeedHealthReports>(
                    "Feeds_GetHealth",
                    DB.Context.ArgFactory.Feeds_GetHealth(Feed_Id)
                );
            }
                    
            /// <summary>
            /// Stores a health report XML for a feed along with two separate flags. Nothing here
            /// derives the flags from the XML, so the caller must keep them consistent with the
            /// report.
            /// </summary>
            public void Feeds_RecordHealth(
                int? Feed_Id,
                string Report_Xml,
                YNIndicator? ErrorsDetected_Indicator,
                YNIndicator? WarningsDetected_Indicator
            )
            {
                this.ExecuteNonQuery(
                    "Feeds_RecordHealth",
                    DB.Context.ArgFactory.Feeds_RecordHealth(Feed_Id, Report_Xml, ErrorsDetected_Indicator, WarningsDetected_Indicator)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_RecordHealth.
            /// </summary>
            public Task Feeds_RecordHealthAsync(
                int? Feed_Id,
                string Report_Xml,
                YNIndicator? ErrorsDetected_Indicator,
                YNIndicator? WarningsDetected_Indicator
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_RecordHealth",
                    DB.Context.ArgFactory.Feeds_RecordHealth(Feed_Id, Report_Xml, ErrorsDetected_Indicator, WarningsDetected_Indicator)
                );
            }
                    
            /// <summary>
            /// Sets a feed's alternate names from the single AlternateNames_Csv string; the string
            /// is forwarded whole, with no splitting in this method.
            /// </summary>
            public void Feeds_SetAlternateNames(
                int? Feed_Id,
                string AlternateNames_Csv
            )
            {
                this.ExecuteNonQuery(
                    "Feeds_SetAlternateNames",
                    DB.Context.ArgFactory.Feeds_SetAlternateNames(Feed_Id, AlternateNames_Csv)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_SetAlternateNames.
            /// </summary>
            public Task Feeds_SetAlternateNamesAsync(
                int? Feed_Id,
                string AlternateNames_Csv
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_SetAlternateNames",
                    DB.Context.ArgFactory.Feeds_SetAlternateNames(Feed_Id, AlternateNames_Csv)
                );
            }
                    
            /// <summary>
            /// Assigns a feed to the group FeedGroup_Id through Feeds_SetFeedGroup.
            /// </summary>
            public void Feeds_SetFeedGroup(
                int? Feed_Id,
                int? FeedGroup_Id
            )
            {
                this.ExecuteNonQuery(
                    "Feeds_SetFeedGroup",
                    DB.Context.ArgFactory.Feeds_SetFeedGroup(Feed_Id, FeedGroup_Id)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_SetFeedGroup.
            /// </summary>
            public Task Feeds_SetFeedGroupAsync(
                int? Feed_Id,
                int? FeedGroup_Id
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_SetFeedGroup",
                    DB.Context.ArgFactory.Feeds_SetFeedGroup(Feed_Id, FeedGroup_Id)
                );
            }
                    
            /// <summary>
            /// Updates feed properties through Feeds_SetFeedProperty. Feed_Id is required and the
            /// thirteen other parameters default to null, so callers usually pass only the ones
            /// they need by name. An omitted parameter and an explicit null reach the procedure the
            /// same way, so the procedure alone decides whether null leaves a value unchanged.
            /// AllowUnknownLicenses_Indicator2 and AllowNoncompliant_Indicator are typed string,
            /// unlike the YNIndicator? flags.
            /// </summary>
            public void Feeds_SetFeedProperty(
                int? Feed_Id,
                string Feed_Name = null,
                string Feed_Description = null,
                YNIndicator? Active_Indicator = null,
                YNIndicator? Cache_Connectors_Indicator = null,
                string FeedType_Name = null,
                string DropPath_Text = null,
                string FeedPathOverride_Text = null,
                string PackageStoreConfiguration_Xml = null,
                string AllowUnknownLicenses_Indicator2 = null,
                string AllowNoncompliant_Indicator = null,
                string FeedConfiguration_Xml = null,
                string ReplicationConfiguration_Xml = null,
                YNIndicator? PolicyUpdated_Indicator = null
            )
            {
                // All fourteen values are listed in declaration order. Most are strings, so
                // swapping two here would still compile but send values to the wrong procedure
                // parameters.
                this.ExecuteNonQuery(
                    "Feeds_SetFeedProperty",
                    DB.Context.ArgFactory.Feeds_SetFeedProperty(Feed_Id, Feed_Name, Feed_Description, Active_Indicator, Cache_Connectors_Indicator, FeedType_Name, DropPath_Text, FeedPathOverride_Text, PackageStoreConfiguration_Xml, AllowUnknownLicenses_Indicator2, AllowNoncompliant_Indicator, FeedConfiguration_Xml, ReplicationConfiguration_Xml, PolicyUpdated_Indicator)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_SetFeedProperty. Its fourteen parameters and their order must
            /// match the synchronous form exactly.
            /// </summary>
            public Task Feeds_SetFeedPropertyAsync(
                int? Feed_Id,
                string Feed_Name = null,
                string Feed_Description = null,
                YNIndicator? Active_Indicator = null,
                YNIndicator? Cache_Connectors_Indicator = null,
                string FeedType_Name = null,
                string DropPath_Text = null,
                string FeedPathOverride_Text = null,
                string PackageStoreConfiguration_Xml = null,
                string AllowUnknownLicenses_Indicator2 = null,
                string AllowNoncompliant_Indicator = null,
                string FeedConfiguration_Xml = null,
                string ReplicationConfiguration_Xml = null,
                YNIndicator? PolicyUpdated_Indicator = null
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_SetFeedProperty",
                    DB.Context.ArgFactory.Feeds_SetFeedProperty(Feed_Id, Feed_Name, Feed_Description, Active_Indicator, Cache_Connectors_Indicator, FeedType_Name, DropPath_Text, FeedPathOverride_Text, PackageStoreConfiguration_Xml, AllowUnknownLicenses_Indicator2, AllowNoncompliant_Indicator, FeedConfiguration_Xml, ReplicationConfiguration_Xml, PolicyUpdated_Indicator)
                );
            }
                    
            /// <summary>
            /// Sets a feed's last sync time to the caller-supplied LastSync_Date, passed through
            /// unchanged.
            /// </summary>
            public void Feeds_SetLastSyncDate(
                int? Feed_Id,
                DateTime? LastSync_Date
            )
            {
                this.ExecuteNonQuery(
                    "Feeds_SetLastSyncDate",
                    DB.Context.ArgFactory.Feeds_SetLastSyncDate(Feed_Id, LastSync_Date)
                );
            }
            
            /// <summary>
            /// Async twin of Feeds_SetLastSyncDate.
            /// </summary>
            public Task Feeds_SetLastSyncDateAsync(
                int? Feed_Id,
                DateTime? LastSync_Date
            )
            {
                return this.ExecuteNonQueryAsync(
                    "Feeds_SetLastSyncDate",
                    DB.Context.ArgFactory.Feeds_SetLastSyncDate(Feed_Id, LastSync_Date)
                );
            }
                    
            /// <summary>
            /// Calls FeedUsageInstructions_CreateOrUpdateUsageInstructions for a feed with an
            /// optional name, instruction text and id, and returns the int? scalar.
            /// </summary>
            public int? FeedUsageInstructions_CreateOrUpdateUsageInstructions(
                int? Feed_Id,
                string FeedUsageInstruction_Name = null,
                string FeedUsageInstruction_Instructions = null,
                int? FeedUsageInstruction_Id = null
            )
            {
                // The 3 is the zero-based position of FeedUsageInstruction_Id, the last of four
                // arguments and typed int? like the result.
                return this.ExecuteScalar<int?>(
                    "FeedUsageInstructions_CreateOrUpdateUsageInstructions",
                    DB.Context.ArgFactory.FeedUsageInstructions_CreateOrUpdateUsageInstructions(Feed_Id, FeedUsageInstruction_Name, FeedUsageInstruction_Instructions, FeedUsageInstruction_Id),
                    3
                );
            }
            
            /// <summary>
            /// Async twin of FeedUsageInstructions_CreateOrUpdateUsageInstructions, with the same
            /// trailing 3.
            /// </summary>
            public Task<int?> FeedUsageInstructions_CreateOrUpdateUsageInstructionsAsync(
                int? Feed_Id,
                string FeedUsageInstruction_Name = null,
                string FeedUsageInstruction_Instructions = null,
                int? FeedUsageInstruction_Id = null
            )
            {
                return this.ExecuteScalarAsync<int?>(
                    "FeedUsageInstructions_CreateOrUpdateUsageInstructions",
                    DB.Context.ArgFactory.FeedUsageInstructions_CreateOrUpdateUsageInstructions(Feed_Id, FeedUsageInstruction_Name, FeedUsageInstruction_Instructions, FeedUsageInstruction_Id),
                    3
                );
            }
                    
            /// <summary>
            /// Deletes a usage instruction by its own FeedUsageInstruction_Id; unlike the
            /// create-or-update call, no Feed_Id is passed.
            /// </summary>
            public void FeedUsageInstructions_DeleteUsageInstruction(
                int? FeedUsageInstruction_Id
            )
            {
                this.ExecuteNonQuery(
                    "FeedUsageInstructions_DeleteUsageInstruction",
                    DB.Context.ArgFactory.FeedUsageInstructions_DeleteUsageInstruction(FeedUsageInstruction_Id)
                );
            }
        }
    }
}
