/*
 * Maps named stored procedures onto typed C# methods of the Context class. Each method builds its
 * parameter set with the ArgFactory method of the same name and hands that set, along with the
 * procedure name, to a base-class helper. The helper is chosen by the shape of the result:
 * ExecuteNonQuery when no value comes back, ExecuteScalar for one value, ExecuteRow for one typed
 * row, and EnumerateTable or ExecuteTableAsync for many rows. Most methods come in synchronous and
 * Async pairs that share the procedure name and factory call, so an edit to one must be copied to
 * its twin. Assets_FindFromPath is the exception in shape: it runs the procedure and then reads
 * three results back out of the argument collection by position.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Privobex.Data;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member
#pragma warning disable 1573 // Parameter has no matching param tag in the XML comment (but other parameters do)
#pragma warning disable IDE0060 // Remove unused parameter
#pragma warning disable IDE1006 // Style

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        /// <inheritdoc/>
        /// <remarks>This class is auto-generated.</remarks>
        public sealed partial class Context : AlreFenDatabaseContext
        {
            /// <summary>
            /// Returns a plain Task, so it hands back no new id, unlike Assets_CreateOrUpdateItem
            /// or ClusterNodes_CreateOrUpdate. The other arguments have no defaults and must always
            /// be supplied, even when null. AssessmentType_Id comes last and defaults to null. The
            /// procedure name string and the ArgFactory call must match the pairing used by the
            /// other AssessmentTypes wrappers.
            /// </summary>
            public System.Threading.Tasks.Task AssessmentTypes_CreateOrUpdateAssessmentTypeAsync(string AssessmentType_Name, System.Nullable<Privobex.Data.YNIndicator> BlockDownload_Indicator, System.Nullable<int> Expiration_Days, string Severity_Code, System.Nullable<int> Custom_Color, string AutoAssess_CVSS_Range, System.Nullable<int> AssessmentType_Id = default(System.Nullable<int>)) => this.ExecuteNonQueryAsync("AssessmentTypes_CreateOrUpdateAssessmentType", ArgFactory.AssessmentTypes_CreateOrUpdateAssessmentType(AssessmentType_Name, BlockDownload_Indicator, Expiration_Days, Severity_Code, Custom_Color, AutoAssess_CVSS_Range, AssessmentType_Id));

            /// <summary>
            /// The synchronous and Async deletes pass the same procedure name and the same factory
            /// arguments. If the procedure's parameters change, update both, or the two variants
            /// will send different argument sets.
            /// </summary>
            public void AssessmentTypes_DeleteAssessmentType(System.Nullable<int> AssessmentType_Id)
            => this.ExecuteNonQuery("AssessmentTypes_DeleteAssessmentType", ArgFactory.AssessmentTypes_DeleteAssessmentType(AssessmentType_Id));

            public System.Threading.Tasks.Task AssessmentTypes_DeleteAssessmentTypeAsync(System.Nullable<int> AssessmentType_Id)
            => this.ExecuteNonQueryAsync("AssessmentTypes_DeleteAssessmentType", ArgFactory.AssessmentTypes_DeleteAssessmentType(AssessmentType_Id));

            /// <summary>
            /// Takes no inputs, so the factory is called with an empty argument list.
            /// EnumerateTable returns an IEnumerable of typed rows, while the Async twin below
            /// returns an IList.
            /// </summary>
            public IEnumerable<Tables.AssessmentTypes> AssessmentTypes_GetAssessmentTypes()

            => this.EnumerateTable<Tables.AssessmentTypes>("AssessmentTypes_GetAssessmentTypes", ArgFactory.AssessmentTypes_GetAssessmentTypes());

            /// <summary>
            /// ExecuteTableAsync yields an IList, so callers of the Async form get a type with
            /// Count and indexing. The synchronous form only guarantees IEnumerable.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.AssessmentTypes>> AssessmentTypes_GetAssessmentTypesAsync()

            => this.ExecuteTableAsync<Tables.AssessmentTypes>("AssessmentTypes_GetAssessmentTypes", ArgFactory.AssessmentTypes_GetAssessmentTypes());

            /// <summary>
            /// The trailing 13 is the zero-based position of AssetItem_Id among the fourteen
            /// factory arguments: Feed_Id is 0 and AssetItem_Id is 13. This is the same positional
            /// convention Assets_FindFromPath uses when it reads args[4] to args[6]. Reordering or
            /// inserting a factory parameter shifts that slot, so this number must be updated with
            /// it.
            /// </summary>
            public System.Nullable<int> Assets_CreateOrUpdateItem(System.Nullable<int> Feed_Id, string AssetItem_Name = null, System.Nullable<int> Parent_AssetItem_Id = null, System.Nullable<long> AssetItem_Size = null, string ContentType_Text = null, byte[] MD5Hash_Bytes = null, byte[] SHA1Hash_Bytes = null, byte[] SHA256Hash_Bytes = null, byte[] SHA512Hash_Bytes = null, System.Nullable<System.DateTime> Modified_Date = null, System.Nullable<System.DateTime> Created_Date = null, System.Nullable<Privobex.Data.YNIndicator> Directory_Indicator = null, string CacheConfiguration_XML = null, System.Nullable<int> AssetItem_Id = default(System.Nullable<int>))

            => this.ExecuteScalar<System.Nullable<int>>("Assets_CreateOrUpdateItem", ArgFactory.Assets_CreateOrUpdateItem(Feed_Id, AssetItem_Name, Parent_AssetItem_Id, AssetItem_Size, ContentType_Text, MD5Hash_Bytes, SHA1Hash_Bytes, SHA256Hash_Bytes, SHA512Hash_Bytes, Modified_Date, Created_Date, Directory_Indicator, CacheConfiguration_XML, AssetItem_Id), 13);

            /// <summary>
            /// The Async twin passes the same index 13 and the same factory call. Keep the two in
            /// step whenever the parameter list of Assets_CreateOrUpdateItem changes.
            /// </summary>
            public System.Threading.Tasks.Task<System.Nullable<int>> Assets_CreateOrUpdateItemAsync(System.Nullable<int> Feed_Id, string AssetItem_Name = null, System.Nullable<int> Parent_AssetItem_Id = null, System.Nullable<long> AssetItem_Size = null, string ContentType_Text = null, byte[] MD5Hash_Bytes = null, byte[] SHA1Hash_Bytes = null, byte[] SHA256Hash_Bytes = null, byte[] SHA512Hash_Bytes = null, System.Nullable<System.DateTime> Modified_Date = null, System.Nullable<System.DateTime> Created_Date = null, System.Nullable<Privobex.Data.YNIndicator> Directory_Indicator = null, string CacheConfiguration_XML = null, System.Nullable<int> AssetItem_Id = default(System.Nullable<int>))

            => this.ExecuteScalarAsync<System.Nullable<int>>("Assets_CreateOrUpdateItem", ArgFactory.Assets_CreateOrUpdateItem(Feed_Id, AssetItem_Name, Parent_AssetItem_Id, AssetItem_Size, ContentType_Text, MD5Hash_Bytes, SHA1Hash_Bytes, SHA256Hash_Bytes, SHA512Hash_Bytes, Modified_Date, Created_Date, Directory_Indicator, CacheConfiguration_XML, AssetItem_Id), 13);

            /// <summary>
            /// IncludeInResponseHeader_Indicator has no default, so every caller must pass it.
            /// SetModifiedDate_Indicator is optional and is passed as null when omitted.
            /// </summary>
            public void Assets_CreateOrUpdateUserMetadataEntry(System.Nullable<int> AssetItem_Id, string Key_Name, string Value_Text, System.Nullable<Privobex.Data.YNIndicator> IncludeInResponseHeader_Indicator, System.Nullable<Privobex.Data.YNIndicator> SetModifiedDate_Indicator = null)

            => this.ExecuteNonQuery("Assets_CreateOrUpdateUserMetadataEntry", ArgFactory.Assets_CreateOrUpdateUserMetadataEntry(AssetItem_Id, Key_Name, Value_Text, IncludeInResponseHeader_Indicator, SetModifiedDate_Indicator));

            /// <summary>
            /// Same argument set as the synchronous form, with the same optional trailing
            /// SetModifiedDate_Indicator.
            /// </summary>
            public System.Threading.Tasks.Task Assets_CreateOrUpdateUserMetadataEntryAsync(System.Nullable<int> AssetItem_Id, string Key_Name, string Value_Text, System.Nullable<Privobex.Data.YNIndicator> IncludeInResponseHeader_Indicator, System.Nullable<Privobex.Data.YNIndicator> SetModifiedDate_Indicator = null)

            => this.ExecuteNonQueryAsync("Assets_CreateOrUpdateUserMetadataEntry", ArgFactory.Assets_CreateOrUpdateUserMetadataEntry(AssetItem_Id, Key_Name, Value_Text, IncludeInResponseHeader_Indicator, SetModifiedDate_Indicator));

            /// <summary>
            /// AddToHistory_Indicator has no default value, so each caller must choose it
            /// explicitly rather than rely on a fallback.
            /// </summary>
            public void Assets_DeleteItem(System.Nullable<int> AssetItem_Id, System.Nullable<Privobex.Data.YNIndicator> AddToHistory_Indicator)
            => this.ExecuteNonQuery("Assets_DeleteItem", ArgFactory.Assets_DeleteItem(AssetItem_Id, AddToHistory_Indicator));

            /// <summary>
            /// Mirrors Assets_DeleteItem with the same two arguments.
            /// </summary>
            public System.Threading.Tasks.Task Assets_DeleteItemAsync(System.Nullable<int> AssetItem_Id, System.Nullable<Privobex.Data.YNIndicator> AddToHistory_Indicator)
            => this.ExecuteNonQueryAsync("Assets_DeleteItem", ArgFactory.Assets_DeleteItem(AssetItem_Id, AddToHistory_Indicator));

            /// <summary>
            /// The entry is identified by the pair AssetItem_Id and Key_Name.
            /// SetModifiedDate_Indicator is optional and defaults to null.
            /// </summary>
            public void Assets_DeleteUserMetadataEntry(System.Nullable<int> AssetItem_Id, string Key_Name, System.Nullable<Privobex.Data.YNIndicator> SetModifiedDate_Indicator = null)

            => this.ExecuteNonQuery("Assets_DeleteUserMetadataEntry", ArgFactory.Assets_DeleteUserMetadataEntry(AssetItem_Id, Key_Name, SetModifiedDate_Indicator));

            /// <summary>
            /// Async form of the single-entry metadata delete, with the same argument order.
            /// </summary>
            public System.Threading.Tasks.Task Assets_DeleteUserMetadataEntryAsync(System.Nullable<int> AssetItem_Id, string Key_Name, System.Nullable<Privobex.Data.YNIndicator> SetModifiedDate_Indicator = null)

            => this.ExecuteNonQueryAsync("Assets_DeleteUserMetadataEntry", ArgFactory.Assets_DeleteUserMetadataEntry(AssetItem_Id, Key_Name, SetModifiedDate_Indicator));

            /// <summary>
            /// The last three parameters seed the slots that are read back after execution. The
            /// tuple elements take their values from args[4], args[5] and args[6], not from the
            /// values the caller passed in, unless the procedure leaves those slots unchanged.
            /// </summary>
            public (System.Nullable<int> AssetItem_Id, string CanonicalAssetPath_Text, string Inherited_CacheConfiguration_XML) Assets_FindFromPath(System.Nullable<int> Feed_Id, string AssetPath_Text, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator, System.Nullable<Privobex.Data.YNIndicator> AllowCaseInsensitiveMatch_Indicator, System.Nullable<int> AssetItem_Id = default(System.Nullable<int>), string CanonicalAssetPath_Text = null, string Inherited_CacheConfiguration_XML = null)
            {
                // The argument set is kept in a local, unlike the expression-bodied wrappers,
                // because the same collection must be inspected after the procedure runs.
                var args = ArgFactory.Assets_FindFromPath(Feed_Id, AssetPath_Text, IncludeDeleted_Indicator, AllowCaseInsensitiveMatch_Indicator, AssetItem_Id, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML);
                // Execution must finish before the three reads below. Otherwise args[4] to args[6]
                // still hold the caller's seed values.
                this.ExecuteNonQuery("Assets_FindFromPath", args);
                // The positions follow the factory argument order: Feed_Id is 0, AssetPath_Text 1,
                // IncludeDeleted_Indicator 2, AllowCaseInsensitiveMatch_Indicator 3, AssetItem_Id
                // 4, CanonicalAssetPath_Text 5 and Inherited_CacheConfiguration_XML 6.
                // CoerceReturnValue<int> is cast to int?, so the id can come back as null.
                return ((System.Nullable<int>)DB.Context.CoerceReturnValue<int>(args[4].Value), (string)DB.Context.CoerceReturnValue<string>(args[5].Value), (string)DB.Context.CoerceReturnValue<string>(args[6].Value));
            }

            /// <summary>
            /// Declared async, unlike the other wrappers, because it must await execution before it
            /// can read results out of args.
            /// </summary>
            public async System.Threading.Tasks.Task<(System.Nullable<int> AssetItem_Id, string CanonicalAssetPath_Text, string Inherited_CacheConfiguration_XML)> Assets_FindFromPathAsync(System.Nullable<int> Feed_Id, string AssetPath_Text, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator, System.Nullable<Privobex.Data.YNIndicator> AllowCaseInsensitiveMatch_Indicator, System.Nullable<int> AssetItem_Id = default(System.Nullable<int>), string CanonicalAssetPath_Text = null, string Inherited_CacheConfiguration_XML = null)
            {
                var args = ArgFactory.Assets_FindFromPath(Feed_Id, AssetPath_Text, IncludeDeleted_Indicator, AllowCaseInsensitiveMatch_Indicator, AssetItem_Id, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML);
                // ConfigureAwait(false) lets the continuation that reads args run without resuming
                // on the caller's captured context.
                await this.ExecuteNonQueryAsync("Assets_FindFromPath", args).ConfigureAwait(false);
                // Uses the same three positions as the synchronous version. A change to the
                // factory's parameter order must be applied here and in Assets_FindFromPath
                // together.
                return ((System.Nullable<int>)DB.Context.CoerceReturnValue<int>(args[4].Value), (string)DB.Context.CoerceReturnValue<string>(args[5].Value), (string)DB.Context.CoerceReturnValue<string>(args[6].Value));
            }

            /// <summary>
            /// No arguments. Returns rows typed as Tables.AssetDirectories.
            /// </summary>
            public IEnumerable<Tables.AssetDirectories> Assets_GetAssetDirectories()

            => this.EnumerateTable<Tables.AssetDirectories>("Assets_GetAssetDirectories", ArgFactory.Assets_GetAssetDirectories());

            /// <summary>
            /// Async form returning an IList of the same row type.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.AssetDirectories>> Assets_GetAssetDirectoriesAsync()

            => this.ExecuteTableAsync<Tables.AssetDirectories>("Assets_GetAssetDirectories", ArgFactory.Assets_GetAssetDirectories());

            /// <summary>
            /// Index 3 is the position of AssetItem_DataSet: AssetItem_Id is 0,
            /// CanonicalAssetPath_Text 1, Inherited_CacheConfiguration_XML 2 and AssetItem_DataSet
            /// 3. The string returned therefore lines up with the last argument slot, not with the
            /// id.
            /// </summary>
            public string Assets_GetItem(System.Nullable<int> AssetItem_Id, string CanonicalAssetPath_Text = null, string Inherited_CacheConfiguration_XML = null, string AssetItem_DataSet = null)

            => this.ExecuteScalar<string>("Assets_GetItem", ArgFactory.Assets_GetItem(AssetItem_Id, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML, AssetItem_DataSet), 3);

            /// <summary>
            /// Same factory call and index 3 as Assets_GetItem.
            /// </summary>
            public System.Threading.Tasks.Task<string> Assets_GetItemAsync(System.Nullable<int> AssetItem_Id, string CanonicalAssetPath_Text = null, string Inherited_CacheConfiguration_XML = null, string AssetItem_DataSet = null)

            => this.ExecuteScalarAsync<string>("Assets_GetItem", ArgFactory.Assets_GetItem(AssetItem_Id, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML, AssetItem_DataSet), 3);

            /// <summary>
            /// Index 6 lines up with AssetItem_DataSet, the seventh factory argument after the four
            /// required inputs and two optional strings. If a parameter is inserted before it, the
            /// index must move too.
            /// </summary>
            public string Assets_GetItemFromPath(System.Nullable<int> Feed_Id, string AssetPath_Text, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator, System.Nullable<Privobex.Data.YNIndicator> AllowCaseInsensitiveMatch_Indicator, string CanonicalAssetPath_Text = null, string Inherited_CacheConfiguration_XML = null, string AssetItem_DataSet = null)

            => this.ExecuteScalar<string>("Assets_GetItemFromPath", ArgFactory.Assets_GetItemFromPath(Feed_Id, AssetPath_Text, IncludeDeleted_Indicator, AllowCaseInsensitiveMatch_Indicator, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML, AssetItem_DataSet), 6);

            /// <summary>
            /// Async twin with the same index 6. Keep both in step.
            /// </summary>
            public System.Threading.Tasks.Task<string> Assets_GetItemFromPathAsync(System.Nullable<int> Feed_Id, string AssetPath_Text, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator, System.Nullable<Privobex.Data.YNIndicator> AllowCaseInsensitiveMatch_Indicator, string CanonicalAssetPath_Text = null, string Inherited_CacheConfiguration_XML = null, string AssetItem_DataSet = null)

            => this.ExecuteScalarAsync<string>("Assets_GetItemFromPath", ArgFactory.Assets_GetItemFromPath(Feed_Id, AssetPath_Text, IncludeDeleted_Indicator, AllowCaseInsensitiveMatch_Indicator, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML, AssetItem_DataSet), 6);

            /// <summary>
            /// Rows are typed as Tables.AssetItemOldVersions. The only input is the item id.
            /// </summary>
            public IEnumerable<Tables.AssetItemOldVersions> Assets_GetItemHistory(System.Nullable<int> AssetItem_Id)

            => this.EnumerateTable<Tables.AssetItemOldVersions>("Assets_GetItemHistory", ArgFactory.Assets_GetItemHistory(AssetItem_Id));

            /// <summary>
            /// Async form returning an IList of the same history rows.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.AssetItemOldVersions>> Assets_GetItemHistoryAsync(System.Nullable<int> AssetItem_Id)

            => this.ExecuteTableAsync<Tables.AssetItemOldVersions>("Assets_GetItemHistory", ArgFactory.Assets_GetItemHistory(AssetItem_Id));

            /// <summary>
            /// Only Feed_Id is required. Parent_AssetItem_Id, Recursive_Indicator and
            /// IncludeDeleted_Indicator default to null and are passed through as null when
            /// omitted.
            /// </summary>
            public IEnumerable<Tables.AssetItems_Extended> Assets_GetItems(System.Nullable<int> Feed_Id, System.Nullable<int> Parent_AssetItem_Id = null, System.Nullable<Privobex.Data.YNIndicator> Recursive_Indicator = null, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator = null)

            => this.EnumerateTable<Tables.AssetItems_Extended>("Assets_GetItems", ArgFactory.Assets_GetItems(Feed_Id, Parent_AssetItem_Id, Recursive_Indicator, IncludeDeleted_Indicator));

            /// <summary>
            /// Same optional defaults as Assets_GetItems. Returns an IList of
            /// Tables.AssetItems_Extended.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.AssetItems_Extended>> Assets_GetItemsAsync(System.Nullable<int> Feed_Id, System.Nullable<int> Parent_AssetItem_Id = null, System.Nullable<Privobex.Data.YNIndicator> Recursive_Indicator = null, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator = null)

            => this.ExecuteTableAsync<Tables.AssetItems_Extended>("Assets_GetItems", ArgFactory.Assets_GetItems(Feed_Id, Parent_AssetItem_Id, Recursive_Indicator, IncludeDeleted_Indicator));

            /// <summary>
            /// Runs as a non-query, so callers get no new count back. They would need another read
            /// to see the value.
            /// </summary>
            public void Assets_IncrementDownloadCount(System.Nullable<int> AssetItem_Id)
            => this.ExecuteNonQuery("Assets_IncrementDownloadCount", ArgFactory.Assets_IncrementDownloadCount(AssetItem_Id));

            /// <summary>
            /// Async form of the download-count increment, with the same single argument.
            /// </summary>
            public System.Threading.Tasks.Task Assets_IncrementDownloadCountAsync(System.Nullable<int> AssetItem_Id)
            => this.ExecuteNonQueryAsync("Assets_IncrementDownloadCount", ArgFactory.Assets_IncrementDownloadCount(AssetItem_Id));

            /// <summary>
            /// BasePath_Text, Row_Count and IncludeDeleted_Indicator are optional and default to
            /// null. Feed_Id and Search_Text must always be given.
            /// </summary>
            public IEnumerable<Tables.AssetItems_SearchResults> Assets_SearchItems(System.Nullable<int> Feed_Id, string Search_Text, string BasePath_Text = null, System.Nullable<int> Row_Count = null, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator = null)

            => this.EnumerateTable<Tables.AssetItems_SearchResults>("Assets_SearchItems", ArgFactory.Assets_SearchItems(Feed_Id, Search_Text, BasePath_Text, Row_Count, IncludeDeleted_Indicator));

            /// <summary>
            /// Async search with the same argument set. Returns an IList of
            /// Tables.AssetItems_SearchResults.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.AssetItems_SearchResults>> Assets_SearchItemsAsync(System.Nullable<int> Feed_Id, string Search_Text, string BasePath_Text = null, System.Nullable<int> Row_Count = null, System.Nullable<Privobex.Data.YNIndicator> IncludeDeleted_Indicator = null)

            => this.ExecuteTableAsync<Tables.AssetItems_SearchResults>("Assets_SearchItems", ArgFactory.Assets_SearchItems(Feed_Id, Search_Text, BasePath_Text, Row_Count, IncludeDeleted_Indicator));

            /// <summary>
            /// The generic parameter lets callers pass a sequence of any type that implements
            /// TableTypes.IAssetItemMetadataEntry. The sequence is handed whole to the factory, and
            /// no conversion happens in this method.
            /// </summary>
            public void Assets_UpdateUserMetadata<TAssetItemMetadataEntry>(
                System.Nullable<int> AssetItem_Id,
                IEnumerable<TAssetItemMetadataEntry> AssetItemMetadataEntry_Table,
                System.Nullable<Privobex.Data.YNIndicator> DeleteMissingEntries_Indicator)
                where TAssetItemMetadataEntry : TableTypes.IAssetItemMetadataEntry
            => this.ExecuteNonQuery("Assets_UpdateUserMetadata", ArgFactory.Assets_UpdateUserMetadata(AssetItem_Id, AssetItemMetadataEntry_Table, DeleteMissingEntries_Indicator));

            /// <summary>
            /// Async twin with the same generic constraint. Both must keep the same where clause so
            /// they accept the same entry types.
            /// </summary>
            public System.Threading.Tasks.Task Assets_UpdateUserMetadataAsync<TAssetItemMetadataEntry>(
                System.Nullable<int> AssetItem_Id,
                IEnumerable<TAssetItemMetadataEntry> AssetItemMetadataEntry_Table,
                System.Nullable<Privobex.Data.YNIndicator> DeleteMissingEntries_Indicator)
                where TAssetItemMetadataEntry : TableTypes.IAssetItemMetadataEntry
            => this.ExecuteNonQueryAsync("Assets_UpdateUserMetadata", ArgFactory.Assets_UpdateUserMetadata(AssetItem_Id, AssetItemMetadataEntry_Table, DeleteMissingEntries_Indicator));

            /// <summary>
            /// Three required inputs. Nothing is returned, so callers get no confirmation of
            /// whether a row was created or changed.
            /// </summary>
            public void BowerPackages_CreateOrUpdatePackage(System.Nullable<int> Feed_Id, string Package_Name, string Repository_Url)
            => this.ExecuteNonQuery("BowerPackages_CreateOrUpdatePackage", ArgFactory.BowerPackages_CreateOrUpdatePackage(Feed_Id, Package_Name, Repository_Url));

            /// <summary>
            /// Async form with the same three arguments.
            /// </summary>
            public System.Threading.Tasks.Task BowerPackages_CreateOrUpdatePackageAsync(System.Nullable<int> Feed_Id, string Package_Name, string Repository_Url)
            => this.ExecuteNonQueryAsync("BowerPackages_CreateOrUpdatePackage", ArgFactory.BowerPackages_CreateOrUpdatePackage(Feed_Id, Package_Name, Repository_Url));

            /// <summary>
            /// The package is identified by Feed_Id and Package_Name together.
            /// </summary>
            public void BowerPackages_DeletePackage(System.Nullable<int> Feed_Id, string Package_Name)
            => this.ExecuteNonQuery("BowerPackages_DeletePackage", ArgFactory.BowerPackages_DeletePackage(Feed_Id, Package_Name));

            /// <summary>
            /// Async form of the package delete.
            /// </summary>
            public System.Threading.Tasks.Task BowerPackages_DeletePackageAsync(System.Nullable<int> Feed_Id, string Package_Name)
            => this.ExecuteNonQueryAsync("BowerPackages_DeletePackage", ArgFactory.BowerPackages_DeletePackage(Feed_Id, Package_Name));

            /// <summary>
            /// ExecuteRow maps a single result row to Tables.BowerPackages, looked up by the same
            /// key pair as the delete.
            /// </summary>
            public Tables.BowerPackages BowerPackages_GetPackage(System.Nullable<int> Feed_Id, string Package_Name)

            => this.ExecuteRow<Tables.BowerPackages>("BowerPackages_GetPackage", ArgFactory.BowerPackages_GetPackage(Feed_Id, Package_Name));

            /// <summary>
            /// Async single-row lookup with the same key pair.
            /// </summary>
            public System.Threading.Tasks.Task<Tables.BowerPackages> BowerPackages_GetPackageAsync(System.Nullable<int> Feed_Id, string Package_Name)

            => this.ExecuteRowAsync<Tables.BowerPackages>("BowerPackages_GetPackage", ArgFactory.BowerPackages_GetPackage(Feed_Id, Package_Name));

            /// <summary>
            /// Lists rows for one Feed_Id, typed as Tables.BowerPackages, the same type the
            /// single-row lookup returns.
            /// </summary>
            public IEnumerable<Tables.BowerPackages> BowerPackages_GetPackages(System.Nullable<int> Feed_Id)

            => this.EnumerateTable<Tables.BowerPackages>("BowerPackages_GetPackages", ArgFactory.BowerPackages_GetPackages(Feed_Id));

            /// <summary>
            /// Async form returning an IList.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.BowerPackages>> BowerPackages_GetPackagesAsync(System.Nullable<int> Feed_Id)

            => this.ExecuteTableAsync<Tables.BowerPackages>("BowerPackages_GetPackages", ArgFactory.BowerPackages_GetPackages(Feed_Id));

            /// <summary>
            /// Keyed like the other package calls. Nothing is returned.
            /// </summary>
            public void BowerPackages_IncrementHitCount(System.Nullable<int> Feed_Id, string Package_Name)
            => this.ExecuteNonQuery("BowerPackages_IncrementHitCount", ArgFactory.BowerPackages_IncrementHitCount(Feed_Id, Package_Name));

            /// <summary>
            /// Async form of the hit-count increment.
            /// </summary>
            public System.Threading.Tasks.Task BowerPackages_IncrementHitCountAsync(System.Nullable<int> Feed_Id, string Package_Name)
            => this.ExecuteNonQueryAsync("BowerPackages_IncrementHitCount", ArgFactory.BowerPackages_IncrementHitCount(Feed_Id, Package_Name));

            /// <summary>
            /// Index 0 is the position of IsOwner_Indicator, the only argument. The returned
            /// indicator therefore lines up with the parameter the caller may leave as null.
            /// </summary>
            public System.Nullable<Privobex.Data.YNIndicator> CheckSqlServerDbo(System.Nullable<Privobex.Data.YNIndicator> IsOwner_Indicator = null)

            => this.ExecuteScalar<System.Nullable<Privobex.Data.YNIndicator>>("CheckSqlServerDbo", ArgFactory.CheckSqlServerDbo(IsOwner_Indicator), 0);

            /// <summary>
            /// Same index 0 and factory call as the synchronous check.
            /// </summary>
            public System.Threading.Tasks.Task<System.Nullable<Privobex.Data.YNIndicator>> CheckSqlServerDboAsync(System.Nullable<Privobex.Data.YNIndicator> IsOwner_Indicator = null)

            => this.ExecuteScalarAsync<System.Nullable<Privobex.Data.YNIndicator>>("CheckSqlServerDbo", ArgFactory.CheckSqlServerDbo(IsOwner_Indicator), 0);

            /// <summary>
            /// The bytes are passed as VarBinaryInput rather than the byte[] used by
            /// Assets_CreateOrUpdateItem. The part is located by Feed_Id and Upload_Id.
            /// </summary>
            public void ChunkedUploads_AddPart(System.Nullable<int> Feed_Id, string Upload_Id, System.Nullable<long> Part_Size, Privobex.Data.VarBinaryInput AdditionalData_Bytes)
            => this.ExecuteNonQuery("ChunkedUploads_AddPart", ArgFactory.ChunkedUploads_AddPart(Feed_Id, Upload_Id, Part_Size, AdditionalData_Bytes));

            /// <summary>
            /// Async form with the same VarBinaryInput argument.
            /// </summary>
            public System.Threading.Tasks.Task ChunkedUploads_AddPartAsync(System.Nullable<int> Feed_Id, string Upload_Id, System.Nullable<long> Part_Size, Privobex.Data.VarBinaryInput AdditionalData_Bytes)
            => this.ExecuteNonQueryAsync("ChunkedUploads_AddPart", ArgFactory.ChunkedUploads_AddPart(Feed_Id, Upload_Id, Part_Size, AdditionalData_Bytes));

            /// <summary>
            /// Keyed by Feed_Id and Upload_Id, the same pair used by ChunkedUploads_AddPart and
            /// ChunkedUploads_GetUpload.
            /// </summary>
            public void ChunkedUploads_DeleteUpload(System.Nullable<int> Feed_Id, string Upload_Id)
            => this.ExecuteNonQuery("ChunkedUploads_DeleteUpload", ArgFactory.ChunkedUploads_DeleteUpload(Feed_Id, Upload_Id));

            /// <summary>
            /// Async form of the upload delete.
            /// </summary>
            public System.Threading.Tasks.Task ChunkedUploads_DeleteUploadAsync(System.Nullable<int> Feed_Id, string Upload_Id)
            => this.ExecuteNonQueryAsync("ChunkedUploads_DeleteUpload", ArgFactory.ChunkedUploads_DeleteUpload(Feed_Id, Upload_Id));

            /// <summary>
            /// Returns one Tables.ChunkedUploads row through ExecuteRow, using the same key pair.
            /// </summary>
            public Tables.ChunkedUploads ChunkedUploads_GetUpload(System.Nullable<int> Feed_Id, string Upload_Id)

            => this.ExecuteRow<Tables.ChunkedUploads>("ChunkedUploads_GetUpload", ArgFactory.ChunkedUploads_GetUpload(Feed_Id, Upload_Id));

            /// <summary>
            /// Async single-row form.
            /// </summary>
            public System.Threading.Tasks.Task<Tables.ChunkedUploads> ChunkedUploads_GetUploadAsync(System.Nullable<int> Feed_Id, string Upload_Id)

            => this.ExecuteRowAsync<Tables.ChunkedUploads>("ChunkedUploads_GetUpload", ArgFactory.ChunkedUploads_GetUpload(Feed_Id, Upload_Id));

            /// <summary>
            /// Feed_Id is optional and defaults to null. That null is passed straight to the
            /// factory.
            /// </summary>
            public IEnumerable<Tables.ChunkedUploadParts> ChunkedUploads_GetUploadParts(System.Nullable<int> Feed_Id = null)

            => this.EnumerateTable<Tables.ChunkedUploadParts>("ChunkedUploads_GetUploadParts", ArgFactory.ChunkedUploads_GetUploadParts(Feed_Id));

            /// <summary>
            /// Async form with the same optional Feed_Id.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ChunkedUploadParts>> ChunkedUploads_GetUploadPartsAsync(System.Nullable<int> Feed_Id = null)

            => this.ExecuteTableAsync<Tables.ChunkedUploadParts>("ChunkedUploads_GetUploadParts", ArgFactory.ChunkedUploads_GetUploadParts(Feed_Id));

            /// <summary>
            /// Same optional Feed_Id as ChunkedUploads_GetUploadParts, but returns upload rows
            /// instead of part rows.
            /// </summary>
            public IEnumerable<Tables.ChunkedUploads> ChunkedUploads_GetUploads(System.Nullable<int> Feed_Id = null)

            => this.EnumerateTable<Tables.ChunkedUploads>("ChunkedUploads_GetUploads", ArgFactory.ChunkedUploads_GetUploads(Feed_Id));

            /// <summary>
            /// Async form returning an IList of Tables.ChunkedUploads.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ChunkedUploads>> ChunkedUploads_GetUploadsAsync(System.Nullable<int> Feed_Id = null)

            => this.ExecuteTableAsync<Tables.ChunkedUploads>("ChunkedUploads_GetUploads", ArgFactory.ChunkedUploads_GetUploads(Feed_Id));

            /// <summary>
            /// All six arguments are required parameters, including Started_Date and
            /// BytesReceived_Count. They are passed in the order the factory expects.
            /// </summary>
            public void ChunkedUploads_StartUpload(System.Nullable<int> Feed_Id, string Upload_Id, System.Nullable<long> Expected_Length, System.Nullable<System.DateTime> Started_Date, Privobex.Data.VarBinaryInput AdditionalData_Bytes, System.Nullable<long> BytesReceived_Count)
            => this.ExecuteNonQuery("ChunkedUploads_StartUpload", ArgFactory.ChunkedUploads_StartUpload(Feed_Id, Upload_Id, Expected_Length, Started_Date, AdditionalData_Bytes, BytesReceived_Count));

            /// <summary>
            /// Async form with the same six arguments.
            /// </summary>
            public System.Threading.Tasks.Task ChunkedUploads_StartUploadAsync(System.Nullable<int> Feed_Id, string Upload_Id, System.Nullable<long> Expected_Length, System.Nullable<System.DateTime> Started_Date, Privobex.Data.VarBinaryInput AdditionalData_Bytes, System.Nullable<long> BytesReceived_Count)
            => this.ExecuteNonQueryAsync("ChunkedUploads_StartUpload", ArgFactory.ChunkedUploads_StartUpload(Feed_Id, Upload_Id, Expected_Length, Started_Date, AdditionalData_Bytes, BytesReceived_Count));

            /// <summary>
            /// Index 3 lines up with Primary_Indicator, the last and optional argument, after
            /// Node_Name, NodeType_Code and FailOver_Minutes.
            /// </summary>
            public System.Nullable<Privobex.Data.YNIndicator> ClusterNodes_CheckPrimary(string Node_Name, string NodeType_Code, System.Nullable<int> FailOver_Minutes, System.Nullable<Privobex.Data.YNIndicator> Primary_Indicator = null)

            => this.ExecuteScalar<System.Nullable<Privobex.Data.YNIndicator>>("ClusterNodes_CheckPrimary", ArgFactory.ClusterNodes_CheckPrimary(Node_Name, NodeType_Code, FailOver_Minutes, Primary_Indicator), 3);

            /// <summary>
            /// Async twin with the same index 3.
            /// </summary>
            public System.Threading.Tasks.Task<System.Nullable<Privobex.Data.YNIndicator>> ClusterNodes_CheckPrimaryAsync(string Node_Name, string NodeType_Code, System.Nullable<int> FailOver_Minutes, System.Nullable<Privobex.Data.YNIndicator> Primary_Indicator = null)

            => this.ExecuteScalarAsync<System.Nullable<Privobex.Data.YNIndicator>>("ClusterNodes_CheckPrimary", ArgFactory.ClusterNodes_CheckPrimary(Node_Name, NodeType_Code, FailOver_Minutes, Primary_Indicator), 3);

            /// <summary>
            /// Index 3 is the position of ClusterNode_Id, which defaults to null. This follows the
            /// same pattern as AssetItem_Id at index 13 in Assets_CreateOrUpdateItem.
            /// </summary>
            public System.Nullable<int> ClusterNodes_CreateOrUpdate(string Node_Name, string NodeType_Code, string Node_Configuration, System.Nullable<int> ClusterNode_Id = default(System.Nullable<int>))

            => this.ExecuteScalar<System.Nullable<int>>("ClusterNodes_CreateOrUpdate", ArgFactory.ClusterNodes_CreateOrUpdate(Node_Name, NodeType_Code, Node_Configuration, ClusterNode_Id), 3);

            /// <summary>
            /// Async form with the same index and defaults.
            /// </summary>
            public System.Threading.Tasks.Task<System.Nullable<int>> ClusterNodes_CreateOrUpdateAsync(string Node_Name, string NodeType_Code, string Node_Configuration, System.Nullable<int> ClusterNode_Id = default(System.Nullable<int>))

            => this.ExecuteScalarAsync<System.Nullable<int>>("ClusterNodes_CreateOrUpdate", ArgFactory.ClusterNodes_CreateOrUpdate(Node_Name, NodeType_Code, Node_Configuration, ClusterNode_Id), 3);

            /// <summary>
            /// The node is identified by name and type code together, not by ClusterNode_Id.
            /// </summary>
            public void ClusterNodes_DeleteNode(string Node_Name, string NodeType_Code)
            => this.ExecuteNonQuery("ClusterNodes_DeleteNode", ArgFactory.ClusterNodes_DeleteNode(Node_Name, NodeType_Code));

            /// <summary>
            /// Async form of the node delete.
            /// </summary>
            public System.Threading.Tasks.Task ClusterNodes_DeleteNodeAsync(string Node_Name, string NodeType_Code)
            => this.ExecuteNonQueryAsync("ClusterNodes_DeleteNode", ArgFactory.ClusterNodes_DeleteNode(Node_Name, NodeType_Code));

            /// <summary>
            /// NodeType_Code is optional, and null is passed through to the factory. Rows are typed
            /// as Tables.ClusterNodes2.
            /// </summary>
            public IEnumerable<Tables.ClusterNodes2> ClusterNodes_GetNodes(string NodeType_Code = null)

            => this.EnumerateTable<Tables.ClusterNodes2>("ClusterNodes_GetNodes", ArgFactory.ClusterNodes_GetNodes(NodeType_Code));

            /// <summary>
            /// Async form returning an IList of the same row type.
            /// </summary>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ClusterNodes2>> ClusterNodes_GetNodesAsync(string NodeType_Code = null)

            => this.ExecuteTableAsync<Tables.ClusterNodes2>("ClusterNodes_GetNodes", ArgFactory.ClusterNodes_GetNodes(NodeType_Code));

            /// <summary>
            /// Unlike its neighbours, this method has no Async counterpart declared alongside it in
            /// this class body. It identifies the node by ClusterNode_Id rather than by name and
            /// type.
            /// </summary>
            public void ClusterNodes_SetMessengerEndpoint(System.Nullable<int> ClusterNode_Id, string MessengerEndpointAddress_Text)
            => this.ExecuteNonQuery("ClusterNodes_SetMessengerEndpoint", ArgFactory.ClusterNodes_SetMessengerEndpoint(ClusterNode_Id, MessengerEndpointAddress_Text));
        }
    }
}
#pragma warning restore IDE1006 // Style
#pragma warning restore IDE0060 // Remove unused parameter
