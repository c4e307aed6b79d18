/*
 * Exposes database operations as static methods that each forward their arguments, unchanged and
 * in the same order, to the matching method on Context.Default, so callers reach the data layer
 * without holding a context instance. Most operations come as a synchronous method plus an Async
 * twin, covering chunked uploads, cluster nodes, Conda package versions, configuration values,
 * connector index-file locks, connectors and cached responses, container usage, credentials and
 * custom languages. Synchronous list methods materialise their results with LINQ's ToList, which
 * is why System.Linq is imported, while Async methods return Context.Default's task as is.
 * Context.Default is read on every call, so all methods share whatever instance it holds at that
 * moment.
 */
using System.Linq;
using Privobex.Data;

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Returns the task from Context.Default without awaiting it, so the caller must await it
        /// to observe completion or failure. If Context.Default throws before producing a task, the
        /// exception reaches the caller at call time rather than through the task. No synchronous
        /// counterpart sits beside it here.
        /// </summary>
        public static System.Threading.Tasks.Task ChunkedUploads_AddPartAsync( System.Nullable<int> Feed_Id, string Upload_Id, System.Nullable<long> Part_Size, Privobex.Data.VarBinaryInput AdditionalData_Bytes )
        {
            return Context.Default.ChunkedUploads_AddPartAsync( Feed_Id, Upload_Id, Part_Size, AdditionalData_Bytes );
        }

        /// <summary>
        /// Feed_Id and Upload_Id are passed together as the key; neither is checked for null here,
        /// so a null Feed_Id reaches Context.Default as a null int?.
        /// </summary>
        public static void ChunkedUploads_DeleteUpload( System.Nullable<int> Feed_Id, string Upload_Id )
        {
            Context.Default.ChunkedUploads_DeleteUpload( Feed_Id, Upload_Id );
        }

        public static System.Threading.Tasks.Task ChunkedUploads_DeleteUploadAsync( System.Nullable<int> Feed_Id, string Upload_Id )
        {
            return Context.Default.ChunkedUploads_DeleteUploadAsync( Feed_Id, Upload_Id );
        }

        /// <summary>
        /// Returns the row object exactly as Context.Default yields it; no existence check, caching
        /// or copying happens in this wrapper.
        /// </summary>
        public static Tables.ChunkedUploads ChunkedUploads_GetUpload( System.Nullable<int> Feed_Id, string Upload_Id )
        {
            return Context.Default.ChunkedUploads_GetUpload( Feed_Id, Upload_Id );
        }

        public static System.Threading.Tasks.Task<Tables.ChunkedUploads> ChunkedUploads_GetUploadAsync( System.Nullable<int> Feed_Id, string Upload_Id )
        {
            return Context.Default.ChunkedUploads_GetUploadAsync( Feed_Id, Upload_Id );
        }

        /// <summary>
        /// ToList enumerates the whole result before returning and builds a new List, so the caller
        /// gets a list independent of the source sequence. Omitting Feed_Id passes null through.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.ChunkedUploadParts> ChunkedUploads_GetUploadParts( System.Nullable<int> Feed_Id = null )
        {
            return Context.Default.ChunkedUploads_GetUploadParts( Feed_Id ).ToList();
        }

        /// <summary>
        /// No ToList here, because Context.Default already produces a task typed as IList; the list
        /// inside is whatever that task completes with.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ChunkedUploadParts>> ChunkedUploads_GetUploadPartsAsync( System.Nullable<int> Feed_Id = null )
        {
            return Context.Default.ChunkedUploads_GetUploadPartsAsync( Feed_Id );
        }

        /// <summary>
        /// Same shape as ChunkedUploads_GetUploadParts: the result is enumerated once and copied
        /// into a fresh list before the method returns.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.ChunkedUploads> ChunkedUploads_GetUploads( System.Nullable<int> Feed_Id = null )
        {
            return Context.Default.ChunkedUploads_GetUploads( Feed_Id ).ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ChunkedUploads>> ChunkedUploads_GetUploadsAsync( System.Nullable<int> Feed_Id = null )
        {
            return Context.Default.ChunkedUploads_GetUploadsAsync( Feed_Id );
        }

        /// <summary>
        /// Arguments are matched by position, and Expected_Length and BytesReceived_Count are both
        /// long?, so swapping them at a call site compiles without complaint; for example passing
        /// (…, 0, …, 1048576) would record the totals the other way round.
        /// </summary>
        public static void ChunkedUploads_StartUpload( System.Nullable<int> Feed_Id, string Upload_Id, System.Nullable<long> Expected_Length, System.Nullable<System.DateTime> Started_Date, Privobex.Data.VarBinaryInput AdditionalData_Bytes, System.Nullable<long> BytesReceived_Count )
        {
            Context.Default.ChunkedUploads_StartUpload( Feed_Id, Upload_Id, Expected_Length, Started_Date, AdditionalData_Bytes, BytesReceived_Count );
        }

        public static System.Threading.Tasks.Task ChunkedUploads_StartUploadAsync( System.Nullable<int> Feed_Id, string Upload_Id, System.Nullable<long> Expected_Length, System.Nullable<System.DateTime> Started_Date, Privobex.Data.VarBinaryInput AdditionalData_Bytes, System.Nullable<long> BytesReceived_Count )
        {
            // Forwards the same six arguments in the same order as the synchronous version and
            // returns the task unawaited.
            return Context.Default.ChunkedUploads_StartUploadAsync( Feed_Id, Upload_Id, Expected_Length, Started_Date, AdditionalData_Bytes, BytesReceived_Count );
        }

        /// <summary>
        /// The YNIndicator? result is handed back untouched, including a null value, so callers
        /// must handle null as well as the two indicator values. FailOver_Minutes and the optional
        /// Primary_Indicator are also forwarded unchanged.
        /// </summary>
        public static System.Nullable<Privobex.Data.YNIndicator> ClusterNodes_CheckPrimary( string Node_Name, string NodeType_Code, System.Nullable<int> FailOver_Minutes, System.Nullable<Privobex.Data.YNIndicator> Primary_Indicator = null )
        {
            return Context.Default.ClusterNodes_CheckPrimary( Node_Name, NodeType_Code, FailOver_Minutes, Primary_Indicator );
        }

        public static System.Threading.Tasks.Task<System.Nullable<Privobex.Data.YNIndicator>> ClusterNodes_CheckPrimaryAsync( string Node_Name, string NodeType_Code, System.Nullable<int> FailOver_Minutes, System.Nullable<Privobex.Data.YNIndicator> Primary_Indicator = null )
        {
            // The task is returned without awaiting, so the result is available only after the
            // caller awaits it.
            return Context.Default.ClusterNodes_CheckPrimaryAsync( Node_Name, NodeType_Code, FailOver_Minutes, Primary_Indicator );
        }

        /// <summary>
        /// ClusterNode_Id is optional and defaults to null; the int? returned by Context.Default is
        /// passed back as is.
        /// </summary>
        public static System.Nullable<int> ClusterNodes_CreateOrUpdate( string Node_Name, string NodeType_Code, string Node_Configuration, System.Nullable<int> ClusterNode_Id = null )
        {
            return Context.Default.ClusterNodes_CreateOrUpdate( Node_Name, NodeType_Code, Node_Configuration, ClusterNode_Id );
        }

        public static System.Threading.Tasks.Task<System.Nullable<int>> ClusterNodes_CreateOrUpdateAsync( string Node_Name, string NodeType_Code, string Node_Configuration, System.Nullable<int> ClusterNode_Id = null )
        {
            return Context.Default.ClusterNodes_CreateOrUpdateAsync( Node_Name, NodeType_Code, Node_Configuration, ClusterNode_Id );
        }

        /// <summary>
        /// Identifies the node by Node_Name and NodeType_Code rather than by an id.
        /// </summary>
        public static void ClusterNodes_DeleteNode( string Node_Name, string NodeType_Code )
        {
            Context.Default.ClusterNodes_DeleteNode( Node_Name, NodeType_Code );
        }

        public static System.Threading.Tasks.Task ClusterNodes_DeleteNodeAsync( string Node_Name, string NodeType_Code )
        {
            return Context.Default.ClusterNodes_DeleteNodeAsync( Node_Name, NodeType_Code );
        }

        /// <summary>
        /// NodeType_Code defaults to null and is forwarded as null when omitted; the result is
        /// copied into a new list with ToList.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.ClusterNodes2> ClusterNodes_GetNodes( string NodeType_Code = null )
        {
            return Context.Default.ClusterNodes_GetNodes( NodeType_Code ).ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ClusterNodes2>> ClusterNodes_GetNodesAsync( string NodeType_Code = null )
        {
            return Context.Default.ClusterNodes_GetNodesAsync( NodeType_Code );
        }

        public static void ClusterNodes_SetMessengerEndpoint( System.Nullable<int> ClusterNode_Id, string MessengerEndpointAddress_Text )
        {
            // MessengerEndpointAddress_Text is forwarded without validation or trimming.
            Context.Default.ClusterNodes_SetMessengerEndpoint( ClusterNode_Id, MessengerEndpointAddress_Text );
        }

        public static System.Threading.Tasks.Task ClusterNodes_SetMessengerEndpointAsync( System.Nullable<int> ClusterNode_Id, string MessengerEndpointAddress_Text )
        {
            return Context.Default.ClusterNodes_SetMessengerEndpointAsync( ClusterNode_Id, MessengerEndpointAddress_Text );
        }

        /// <summary>
        /// IconHash_Bytes is an array, a reference type, so Context.Default receives the caller's
        /// own array object rather than a copy made here.
        /// </summary>
        public static void Conda_CreateOrUpdatePackageVersion( System.Nullable<int> Feed_Id, System.Nullable<int> PackageVersion_Id, System.Nullable<int> Build_Number, byte[] IconHash_Bytes, System.Nullable<int> Icon_Size )
        {
            Context.Default.Conda_CreateOrUpdatePackageVersion( Feed_Id, PackageVersion_Id, Build_Number, IconHash_Bytes, Icon_Size );
        }

        public static System.Threading.Tasks.Task Conda_CreateOrUpdatePackageVersionAsync( System.Nullable<int> Feed_Id, System.Nullable<int> PackageVersion_Id, System.Nullable<int> Build_Number, byte[] IconHash_Bytes, System.Nullable<int> Icon_Size )
        {
            // Because the array is not copied, a caller that changes IconHash_Bytes before
            // awaiting the returned task shares that array with the pending call.
            return Context.Default.Conda_CreateOrUpdatePackageVersionAsync( Feed_Id, PackageVersion_Id, Build_Number, IconHash_Bytes, Icon_Size );
        }

        /// <summary>
        /// Package_Name is optional; the list is materialised with ToList before return.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.CondaFeedPackageVersions_Extended> Conda_GetLatestPackages( System.Nullable<int> Feed_Id, string Package_Name = null )
        {
            return Context.Default.Conda_GetLatestPackages( Feed_Id, Package_Name ).ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.CondaFeedPackageVersions_Extended>> Conda_GetLatestPackagesAsync( System.Nullable<int> Feed_Id, string Package_Name = null )
        {
            return Context.Default.Conda_GetLatestPackagesAsync( Feed_Id, Package_Name );
        }

        /// <summary>
        /// StableOnly_Indicator and SearchTerm_Text both default to null and reach Context.Default
        /// as null when omitted.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.CondaFeedPackageVersions_Extended> Conda_GetLatestPackageVersions( System.Nullable<int> Feed_Id, System.Nullable<Privobex.Data.YNIndicator> StableOnly_Indicator = null, string SearchTerm_Text = null )
        {
            return Context.Default.Conda_GetLatestPackageVersions( Feed_Id, StableOnly_Indicator, SearchTerm_Text ).ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.CondaFeedPackageVersions_Extended>> Conda_GetLatestPackageVersionsAsync( System.Nullable<int> Feed_Id, System.Nullable<Privobex.Data.YNIndicator> StableOnly_Indicator = null, string SearchTerm_Text = null )
        {
            return Context.Default.Conda_GetLatestPackageVersionsAsync( Feed_Id, StableOnly_Indicator, SearchTerm_Text );
        }

        /// <summary>
        /// Package_Name and Version_Text are optional filters forwarded as given, and the result is
        /// copied into a fresh list.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.CondaFeedPackageVersions_Extended> Conda_GetPackages( System.Nullable<int> Feed_Id, string Package_Name = null, string Version_Text = null )
        {
            return Context.Default.Conda_GetPackages( Feed_Id, Package_Name, Version_Text ).ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.CondaFeedPackageVersions_Extended>> Conda_GetPackagesAsync( System.Nullable<int> Feed_Id, string Package_Name = null, string Version_Text = null )
        {
            return Context.Default.Conda_GetPackagesAsync( Feed_Id, Package_Name, Version_Text );
        }

        /// <summary>
        /// Takes Feed_Id and PackageVersion_Id first, then five optional strings; all seven go to
        /// Context.Default in the same order, so named arguments help when only some of the strings
        /// are supplied.
        /// </summary>
        public static Tables.CondaFeedPackageVersions_Extended Conda_GetPackageVersion( System.Nullable<int> Feed_Id, System.Nullable<int> PackageVersion_Id, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null, string Package_Version = null, string Qualifier_Text = null )
        {
            return Context.Default.Conda_GetPackageVersion( Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text );
        }

        public static System.Threading.Tasks.Task<Tables.CondaFeedPackageVersions_Extended> Conda_GetPackageVersionAsync( System.Nullable<int> Feed_Id, System.Nullable<int> PackageVersion_Id, string PackageType_Name = null, string PackageGroup_Name = null, string Package_Name = null, string Package_Version = null, string Qualifier_Text = null )
        {
            return Context.Default.Conda_GetPackageVersionAsync( Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text );
        }

        /// <summary>
        /// Twenty arguments are forwarded positionally; the four hash arrays follow in the order
        /// MD5, SHA1, SHA256, SHA512 and all are byte[], so misordering them still compiles. Only
        /// PackageName_Id is optional, and the int? result is returned unchanged.
        /// </summary>
        public static System.Nullable<int> Conda_ImportPackageVersion( System.Nullable<int> Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text, System.Nullable<System.DateTime> Published_Date, System.Nullable<long> Package_Size, System.Nullable<long> Download_Count, System.Nullable<System.DateTime> LastDownloaded_Date, System.Nullable<Privobex.Data.YNIndicator> Cached_Indicator, Privobex.Data.VarBinaryInput Manifest_Bytes, byte[] Hash_MD5_Bytes, byte[] Hash_SHA1_Bytes, byte[] Hash_SHA256_Bytes, byte[] Hash_SHA512_Bytes, System.Nullable<int> Build_Number, byte[] IconHash_Bytes, System.Nullable<int> Icon_Size, System.Nullable<int> PackageName_Id = null )
        {
            return Context.Default.Conda_ImportPackageVersion( Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, Build_Number, IconHash_Bytes, Icon_Size, PackageName_Id );
        }

        public static System.Threading.Tasks.Task<System.Nullable<int>> Conda_ImportPackageVersionAsync( System.Nullable<int> Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text, System.Nullable<System.DateTime> Published_Date, System.Nullable<long> Package_Size, System.Nullable<long> Download_Count, System.Nullable<System.DateTime> LastDownloaded_Date, System.Nullable<Privobex.Data.YNIndicator> Cached_Indicator, Privobex.Data.VarBinaryInput Manifest_Bytes, byte[] Hash_MD5_Bytes, byte[] Hash_SHA1_Bytes, byte[] Hash_SHA256_Bytes, byte[] Hash_SHA512_Bytes, System.Nullable<int> Build_Number, byte[] IconHash_Bytes, System.Nullable<int> Icon_Size, System.Nullable<int> PackageName_Id = null )
        {
            // Same argument list and order as Conda_ImportPackageVersion, returning the task
            // unawaited.
            return Context.Default.Conda_ImportPackageVersionAsync( Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, Build_Number, IconHash_Bytes, Icon_Size, PackageName_Id );
        }

        /// <summary>
        /// Takes no arguments; ToList enumerates the whole result once before returning.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Configuration> Configuration_GetConfiguration()
        {
            return Context.Default.Configuration_GetConfiguration().ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Configuration>> Configuration_GetConfigurationAsync()
        {
            return Context.Default.Configuration_GetConfigurationAsync();
        }

        /// <summary>
        /// Key_Name is forwarded as given, with no case folding or trimming done here.
        /// </summary>
        public static Tables.Configuration Configuration_GetValue( string Key_Name )
        {
            return Context.Default.Configuration_GetValue( Key_Name );
        }

        public static System.Threading.Tasks.Task<Tables.Configuration> Configuration_GetValueAsync( string Key_Name )
        {
            return Context.Default.Configuration_GetValueAsync( Key_Name );
        }

        public static void Configuration_SetValue( string Key_Name, string Value_Text )
        {
            // Value_Text is stored through Context.Default exactly as passed, including null.
            Context.Default.Configuration_SetValue( Key_Name, Value_Text );
        }

        public static System.Threading.Tasks.Task Configuration_SetValueAsync( string Key_Name, string Value_Text )
        {
            return Context.Default.Configuration_SetValueAsync( Key_Name, Value_Text );
        }

        /// <summary>
        /// Keyed by Connector_Id together with Machine_Name.
        /// </summary>
        public static void ConnectorIndexFiles_DeleteEntry( System.Nullable<int> Connector_Id, string Machine_Name )
        {
            Context.Default.ConnectorIndexFiles_DeleteEntry( Connector_Id, Machine_Name );
        }

        public static System.Threading.Tasks.Task ConnectorIndexFiles_DeleteEntryAsync( System.Nullable<int> Connector_Id, string Machine_Name )
        {
            return Context.Default.ConnectorIndexFiles_DeleteEntryAsync( Connector_Id, Machine_Name );
        }

        public static System.Collections.Generic.IList<Tables.ConnectorIndexFiles> ConnectorIndexFiles_GetConnectorIndexFiles()
        {
            // The entries are copied into a new list so the caller can enumerate it repeatedly
            // without going back to Context.Default.
            return Context.Default.ConnectorIndexFiles_GetConnectorIndexFiles().ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ConnectorIndexFiles>> ConnectorIndexFiles_GetConnectorIndexFilesAsync()
        {
            return Context.Default.ConnectorIndexFiles_GetConnectorIndexFilesAsync();
        }

        /// <summary>
        /// The optional Locked_Indicator is forwarded, and the YNIndicator? result is returned
        /// unchanged, null included.
        /// </summary>
        public static System.Nullable<Privobex.Data.YNIndicator> ConnectorIndexFiles_IsLockTaken( System.Nullable<int> Connector_Id, string Machine_Name, System.Nullable<Privobex.Data.YNIndicator> Locked_Indicator = null )
        {
            return Context.Default.ConnectorIndexFiles_IsLockTaken( Connector_Id, Machine_Name, Locked_Indicator );
        }

        public static System.Threading.Tasks.Task<System.Nullable<Privobex.Data.YNIndicator>> ConnectorIndexFiles_IsLockTakenAsync( System.Nullable<int> Connector_Id, string Machine_Name, System.Nullable<Privobex.Data.YNIndicator> Locked_Indicator = null )
        {
            return Context.Default.ConnectorIndexFiles_IsLockTakenAsync( Connector_Id, Machine_Name, Locked_Indicator );
        }

        /// <summary>
        /// Keyed by Feed_Id alone rather than by connector and machine; otherwise behaves like
        /// ConnectorIndexFiles_IsLockTaken in this wrapper.
        /// </summary>
        public static System.Nullable<Privobex.Data.YNIndicator> ConnectorIndexFiles_IsLockTakenForFeed( System.Nullable<int> Feed_Id, System.Nullable<Privobex.Data.YNIndicator> Locked_Indicator = null )
        {
            return Context.Default.ConnectorIndexFiles_IsLockTakenForFeed( Feed_Id, Locked_Indicator );
        }

        public static System.Threading.Tasks.Task<System.Nullable<Privobex.Data.YNIndicator>> ConnectorIndexFiles_IsLockTakenForFeedAsync( System.Nullable<int> Feed_Id, System.Nullable<Privobex.Data.YNIndicator> Locked_Indicator = null )
        {
            return Context.Default.ConnectorIndexFiles_IsLockTakenForFeedAsync( Feed_Id, Locked_Indicator );
        }

        /// <summary>
        /// Takes no arguments and returns nothing, so any outcome is visible only through later
        /// reads.
        /// </summary>
        public static void ConnectorIndexFiles_PurgeUnknownNodes()
        {
            Context.Default.ConnectorIndexFiles_PurgeUnknownNodes();
        }

        public static System.Threading.Tasks.Task ConnectorIndexFiles_PurgeUnknownNodesAsync()
        {
            return Context.Default.ConnectorIndexFiles_PurgeUnknownNodesAsync();
        }

        /// <summary>
        /// Only Machine_Name is passed, so the scope of the release is decided by Context.Default
        /// from that value alone.
        /// </summary>
        public static void ConnectorIndexFiles_ReleaseAllLocks( string Machine_Name )
        {
            Context.Default.ConnectorIndexFiles_ReleaseAllLocks( Machine_Name );
        }

        public static System.Threading.Tasks.Task ConnectorIndexFiles_ReleaseAllLocksAsync( string Machine_Name )
        {
            return Context.Default.ConnectorIndexFiles_ReleaseAllLocksAsync( Machine_Name );
        }

        /// <summary>
        /// Takes the same Connector_Id and Machine_Name pair that
        /// ConnectorIndexFiles_TryAcquireLock takes.
        /// </summary>
        public static void ConnectorIndexFiles_ReleaseLock( System.Nullable<int> Connector_Id, string Machine_Name )
        {
            Context.Default.ConnectorIndexFiles_ReleaseLock( Connector_Id, Machine_Name );
        }

        public static System.Threading.Tasks.Task ConnectorIndexFiles_ReleaseLockAsync( System.Nullable<int> Connector_Id, string Machine_Name )
        {
            return Context.Default.ConnectorIndexFiles_ReleaseLockAsync( Connector_Id, Machine_Name );
        }

        /// <summary>
        /// Status_Text defaults to null, and an omitted status reaches Context.Default as null.
        /// </summary>
        public static void ConnectorIndexFiles_SetStatus( System.Nullable<int> Connector_Id, string Machine_Name, string Status_Text = null )
        {
            Context.Default.ConnectorIndexFiles_SetStatus( Connector_Id, Machine_Name, Status_Text );
        }

        public static System.Threading.Tasks.Task ConnectorIndexFiles_SetStatusAsync( System.Nullable<int> Connector_Id, string Machine_Name, string Status_Text = null )
        {
            return Context.Default.ConnectorIndexFiles_SetStatusAsync( Connector_Id, Machine_Name, Status_Text );
        }

        /// <summary>
        /// Stale_Date, Status_Text and the optional Locked_Indicator are forwarded unchanged; this
        /// wrapper adds no retry or waiting, so a caller wanting another attempt must call again.
        /// The YNIndicator? result comes back as returned.
        /// </summary>
        public static System.Nullable<Privobex.Data.YNIndicator> ConnectorIndexFiles_TryAcquireLock( System.Nullable<int> Connector_Id, string Machine_Name, string Status_Text, System.Nullable<System.DateTime> Stale_Date, System.Nullable<Privobex.Data.YNIndicator> Locked_Indicator = null )
        {
            return Context.Default.ConnectorIndexFiles_TryAcquireLock( Connector_Id, Machine_Name, Status_Text, Stale_Date, Locked_Indicator );
        }

        public static System.Threading.Tasks.Task<System.Nullable<Privobex.Data.YNIndicator>> ConnectorIndexFiles_TryAcquireLockAsync( System.Nullable<int> Connector_Id, string Machine_Name, string Status_Text, System.Nullable<System.DateTime> Stale_Date, System.Nullable<Privobex.Data.YNIndicator> Locked_Indicator = null )
        {
            // The task is returned unawaited, so the acquisition outcome is only known once the
            // caller awaits it.
            return Context.Default.ConnectorIndexFiles_TryAcquireLockAsync( Connector_Id, Machine_Name, Status_Text, Stale_Date, Locked_Indicator );
        }

        /// <summary>
        /// Connector_Id defaults to null; ConnectorConfiguration_Xml is forwarded as a string
        /// without parsing here.
        /// </summary>
        public static System.Nullable<int> Connectors_CreateOrUpdateConnector( string FeedType_Name, string Connector_Name, string Connector_Url, string ConnectorConfiguration_Xml, System.Nullable<int> Connector_Id = null )
        {
            return Context.Default.Connectors_CreateOrUpdateConnector( FeedType_Name, Connector_Name, Connector_Url, ConnectorConfiguration_Xml, Connector_Id );
        }

        public static System.Threading.Tasks.Task<System.Nullable<int>> Connectors_CreateOrUpdateConnectorAsync( string FeedType_Name, string Connector_Name, string Connector_Url, string ConnectorConfiguration_Xml, System.Nullable<int> Connector_Id = null )
        {
            return Context.Default.Connectors_CreateOrUpdateConnectorAsync( FeedType_Name, Connector_Name, Connector_Url, ConnectorConfiguration_Xml, Connector_Id );
        }

        /// <summary>
        /// Populated_Date and Request_Count are optional and forwarded as null when omitted.
        /// </summary>
        public static void Connectors_DeleteCachedResponse( System.Nullable<int> ConnectorResponse_Id, System.Nullable<System.DateTime> Populated_Date = null, System.Nullable<int> Request_Count = null )
        {
            Context.Default.Connectors_DeleteCachedResponse( ConnectorResponse_Id, Populated_Date, Request_Count );
        }

        public static System.Threading.Tasks.Task Connectors_DeleteCachedResponseAsync( System.Nullable<int> ConnectorResponse_Id, System.Nullable<System.DateTime> Populated_Date = null, System.Nullable<int> Request_Count = null )
        {
            return Context.Default.Connectors_DeleteCachedResponseAsync( ConnectorResponse_Id, Populated_Date, Request_Count );
        }

        public static void Connectors_DeleteConnector( System.Nullable<int> Connector_Id )
        {
            Context.Default.Connectors_DeleteConnector( Connector_Id );
        }

        public static System.Threading.Tasks.Task Connectors_DeleteConnectorAsync( System.Nullable<int> Connector_Id )
        {
            return Context.Default.Connectors_DeleteConnectorAsync( Connector_Id );
        }

        /// <summary>
        /// Request_Hash is passed as the caller's array reference together with Connector_Id.
        /// </summary>
        public static Tables.ConnectorResponses Connectors_GetCachedResponse( System.Nullable<int> Connector_Id, byte[] Request_Hash )
        {
            return Context.Default.Connectors_GetCachedResponse( Connector_Id, Request_Hash );
        }

        public static System.Threading.Tasks.Task<Tables.ConnectorResponses> Connectors_GetCachedResponseAsync( System.Nullable<int> Connector_Id, byte[] Request_Hash )
        {
            return Context.Default.Connectors_GetCachedResponseAsync( Connector_Id, Request_Hash );
        }

        /// <summary>
        /// Returns ConnectorResponses_Slim rows rather than full ConnectorResponses rows, copied
        /// into a new list.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.ConnectorResponses_Slim> Connectors_GetCachedResponses( System.Nullable<int> Connector_Id = null )
        {
            return Context.Default.Connectors_GetCachedResponses( Connector_Id ).ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ConnectorResponses_Slim>> Connectors_GetCachedResponsesAsync( System.Nullable<int> Connector_Id = null )
        {
            return Context.Default.Connectors_GetCachedResponsesAsync( Connector_Id );
        }

        /// <summary>
        /// For int?, default is null, so both parameters are effectively optional; calling with no
        /// arguments forwards (null, null).
        /// </summary>
        public static Tables.Connectors Connectors_GetConnector( System.Nullable<int> Connector_Id = default, string Connector_Name = null )
        {
            return Context.Default.Connectors_GetConnector( Connector_Id, Connector_Name );
        }

        public static System.Threading.Tasks.Task<Tables.Connectors> Connectors_GetConnectorAsync( System.Nullable<int> Connector_Id = default, string Connector_Name = null )
        {
            return Context.Default.Connectors_GetConnectorAsync( Connector_Id, Connector_Name );
        }

        /// <summary>
        /// Feed_Id defaults to null; the result is enumerated once into a fresh list.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Connectors> Connectors_GetConnectors( System.Nullable<int> Feed_Id = null )
        {
            return Context.Default.Connectors_GetConnectors( Feed_Id ).ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Connectors>> Connectors_GetConnectorsAsync( System.Nullable<int> Feed_Id = null )
        {
            return Context.Default.Connectors_GetConnectorsAsync( Feed_Id );
        }

        /// <summary>
        /// Returns FeedConnectors_Extended rows, copied with ToList.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.FeedConnectors_Extended> Connectors_GetFeeds( System.Nullable<int> Connector_Id = null )
        {
            return Context.Default.Connectors_GetFeeds( Connector_Id ).ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.FeedConnectors_Extended>> Connectors_GetFeedsAsync( System.Nullable<int> Connector_Id = null )
        {
            return Context.Default.Connectors_GetFeedsAsync( Connector_Id );
        }

        /// <summary>
        /// Request_Hash and Request_Url are both byte[], so their order matters; Content_Length is
        /// passed separately from Content_Bytes, and nothing here checks that the two agree.
        /// </summary>
        public static void Connectors_UpdateCachedResponse( System.Nullable<int> Connector_Id, byte[] Request_Hash, byte[] Request_Url, string Content_Type, System.Nullable<int> Content_Length, Privobex.Data.VarBinaryInput Content_Bytes )
        {
            Context.Default.Connectors_UpdateCachedResponse( Connector_Id, Request_Hash, Request_Url, Content_Type, Content_Length, Content_Bytes );
        }

        public static System.Threading.Tasks.Task Connectors_UpdateCachedResponseAsync( System.Nullable<int> Connector_Id, byte[] Request_Hash, byte[] Request_Url, string Content_Type, System.Nullable<int> Content_Length, Privobex.Data.VarBinaryInput Content_Bytes )
        {
            return Context.Default.Connectors_UpdateCachedResponseAsync( Connector_Id, Request_Hash, Request_Url, Content_Type, Content_Length, Content_Bytes );
        }

        /// <summary>
        /// Both Feed_Id and Image_Id are required; the rows are materialised into a list before
        /// return.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.ContainerUsage> ContainerUsage_GetUsage( System.Nullable<int> Feed_Id, string Image_Id )
        {
            return Context.Default.ContainerUsage_GetUsage( Feed_Id, Image_Id ).ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ContainerUsage>> ContainerUsage_GetUsageAsync( System.Nullable<int> Feed_Id, string Image_Id )
        {
            return Context.Default.ContainerUsage_GetUsageAsync( Feed_Id, Image_Id );
        }

        /// <summary>
        /// The generic constraint lets any sequence of IContainerUsageEntry implementations be
        /// passed; this wrapper neither enumerates nor copies ContainerUsageEntry_Table, so a
        /// deferred query behind it runs only when Context.Default consumes it.
        /// </summary>
        public static void ContainerUsage_RecordContainers<TContainerUsageEntry>( System.Nullable<int> PackageContainerScanner_Id, System.Collections.Generic.IEnumerable<TContainerUsageEntry> ContainerUsageEntry_Table ) where TContainerUsageEntry : TableTypes.IContainerUsageEntry
        {
            Context.Default.ContainerUsage_RecordContainers( PackageContainerScanner_Id, ContainerUsageEntry_Table );
        }

        public static System.Threading.Tasks.Task ContainerUsage_RecordContainersAsync<TContainerUsageEntry>( System.Nullable<int> PackageContainerScanner_Id, System.Collections.Generic.IEnumerable<TContainerUsageEntry> ContainerUsageEntry_Table ) where TContainerUsageEntry : TableTypes.IContainerUsageEntry
        {
            // As with the synchronous version, the sequence is handed over unenumerated, so the
            // caller should not change its source until the returned task completes.
            return Context.Default.ContainerUsage_RecordContainersAsync( PackageContainerScanner_Id, ContainerUsageEntry_Table );
        }

        /// <summary>
        /// AllowFunctionAccess_Indicator is taken as a plain string, not a YNIndicator, and is
        /// forwarded without conversion; Credential_Id defaults to null.
        /// </summary>
        public static System.Nullable<int> Credentials_CreateOrUpdateCredential( string Credential_Name, string CredentialType_Name, string Configuration_Xml, string AllowFunctionAccess_Indicator, System.Nullable<int> Credential_Id = null )
        {
            return Context.Default.Credentials_CreateOrUpdateCredential( Credential_Name, CredentialType_Name, Configuration_Xml, AllowFunctionAccess_Indicator, Credential_Id );
        }

        public static System.Threading.Tasks.Task<System.Nullable<int>> Credentials_CreateOrUpdateCredentialAsync( string Credential_Name, string CredentialType_Name, string Configuration_Xml, string AllowFunctionAccess_Indicator, System.Nullable<int> Credential_Id = null )
        {
            return Context.Default.Credentials_CreateOrUpdateCredentialAsync( Credential_Name, CredentialType_Name, Configuration_Xml, AllowFunctionAccess_Indicator, Credential_Id );
        }

        public static void Credentials_DeleteCredential( System.Nullable<int> Credential_Id )
        {
            // Keyed by Credential_Id only.
            Context.Default.Credentials_DeleteCredential( Credential_Id );
        }

        public static System.Threading.Tasks.Task Credentials_DeleteCredentialAsync( System.Nullable<int> Credential_Id )
        {
            return Context.Default.Credentials_DeleteCredentialAsync( Credential_Id );
        }

        /// <summary>
        /// The Credentials row is returned as Context.Default yields it.
        /// </summary>
        public static Tables.Credentials Credentials_GetCredential( System.Nullable<int> Credential_Id )
        {
            return Context.Default.Credentials_GetCredential( Credential_Id );
        }

        public static System.Threading.Tasks.Task<Tables.Credentials> Credentials_GetCredentialAsync( System.Nullable<int> Credential_Id )
        {
            return Context.Default.Credentials_GetCredentialAsync( Credential_Id );
        }

        /// <summary>
        /// Takes no arguments and copies every returned row into a new list.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Credentials> Credentials_GetCredentials()
        {
            return Context.Default.Credentials_GetCredentials().ToList();
        }

        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Credentials>> Credentials_GetCredentialsAsync()
        {
            return Context.Default.Credentials_GetCredentialsAsync();
        }

        /// <summary>
        /// Culture_Name, Language_Name and CustomLanguage_Xml are all strings matched by position,
        /// while Active_Indicator is a YNIndicator?; the optional CustomLanguage_Id defaults to
        /// null, and the int? result is returned unchanged.
        /// </summary>
        public static System.Nullable<int> CustomLanguages_CreateOrUpdateLanguage( string Culture_Name, string Language_Name, System.Nullable<Privobex.Data.YNIndicator> Active_Indicator, string CustomLanguage_Xml, System.Nullable<int> CustomLanguage_Id = null )
        {
            return Context.Default.CustomLanguages_CreateOrUpdateLanguage( Culture_Name, Language_Name, Active_Indicator, CustomLanguage_Xml, CustomLanguage_Id );
        }

        public static System.Threading.Tasks.Task<System.Nullable<int>> CustomLanguages_CreateOrUpdateLanguageAsync( string Culture_Name, string Language_Name, System.Nullable<Privobex.Data.YNIndicator> Active_Indicator, string CustomLanguage_Xml, System.Nullable<int> CustomLanguage_Id = null )
        {
            return Context.Default.CustomLanguages_CreateOrUpdateLanguageAsync( Culture_Name, Language_Name, Active_Indicator, CustomLanguage_Xml, CustomLanguage_Id );
        }

        /// <summary>
        /// Keyed by CustomLanguage_Id alone; a null id is forwarded as is.
        /// </summary>
        public static void CustomLanguages_DeleteLanguage( System.Nullable<int> CustomLanguage_Id )
        {
            Context.Default.CustomLanguages_DeleteLanguage( CustomLanguage_Id );
        }

        public static System.Threading.Tasks.Task CustomLanguages_DeleteLanguageAsync( System.Nullable<int> CustomLanguage_Id )
        {
            // Returns the delete task unawaited, so completion and errors surface only when the
            // caller awaits it.
            return Context.Default.CustomLanguages_DeleteLanguageAsync( CustomLanguage_Id );
        }
    }
}
