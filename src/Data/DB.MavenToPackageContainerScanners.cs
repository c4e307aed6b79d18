using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;
using static Privobex.AlreFen.Data.Tables;
using static Privobex.AlreFen.Data.TableTypes;

namespace Privobex.AlreFen.Data
{
    /// <summary>Provides typed methods for AlreFenCore stored procedures.</summary>
    public static partial class DB
    {
        ///<summary>Raises an error if an existing release version exists more recently.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageName_Id">@PackageName_Id int</param>
        ///<param name="Release_Version">@Release_Version nvarchar(128)</param>
        public static void Maven_SetReleaseVersion(int? Feed_Id, int? PackageName_Id, string Release_Version)
        {
            // Returns nothing, so the only sign of a rejected version is whatever the context call
            // raises. Callers that need to react must catch it around this call.
            Context.Default.Maven_SetReleaseVersion((Int32?)Feed_Id, (Int32?)PackageName_Id, (String)Release_Version);
        }
        
        /// <summary>Asynchronously raises an error if an existing release version exists more recently.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageName_Id">@PackageName_Id int</param>
        ///<param name="Release_Version">@Release_Version nvarchar(128)</param>
        public static Task Maven_SetReleaseVersionAsync(int? Feed_Id, int? PackageName_Id, string Release_Version)
        {
            // The task is returned directly. Faults from the procedure show up when the caller
            // awaits it, unless the context method throws before producing a task.
            return Context.Default.Maven_SetReleaseVersionAsync((Int32?)Feed_Id, (Int32?)PackageName_Id, (String)Release_Version);
        }

        ///<summary>Adds a new Maven artifact version and its files (or sets the properties if it already exists).</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(20)</param>
        ///<param name="FileName_Text">@FileName_Text varchar(2048)</param>
        ///<param name="File_SHA1_Bytes">@File_SHA1_Bytes varbinary(20)</param>
        ///<param name="File_SHA256_Bytes">@File_SHA256_Bytes varbinary(32)</param>
        ///<param name="File_SHA512_Bytes">@File_SHA512_Bytes varbinary(64)</param>
        ///<param name="File_MD5_Bytes">@File_MD5_Bytes varbinary(16)</param>
        ///<param name="File_Size">@File_Size bigint</param>
        ///<param name="Updated_Date">@Updated_Date date</param>
        ///<param name="Cached_Indicator">@Cached_Indicator char(1)</param>
        ///<param name="Name_Text">@Name_Text nvarchar(100)</param>
        ///<param name="Description_Text">@Description_Text varbinary(-1)</param>
        ///<param name="LatestVersion_Text">@LatestVersion_Text varchar(300)</param>
        public static void MavenArtifacts_CreateOrUpdateArtifact(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text, byte[] File_SHA1_Bytes, byte[] File_SHA256_Bytes, byte[] File_SHA512_Bytes, byte[] File_MD5_Bytes, long? File_Size, DateTime? Updated_Date, YNIndicator? Cached_Indicator, string Name_Text, VarBinaryInput Description_Text, string LatestVersion_Text)
        {
            // Every cast here converts a type to itself, such as int? to Int32? or string to
            // String, so each argument reaches the context unchanged, nulls included. The same
            // holds for every forwarding call in this class.
            Context.Default.MavenArtifacts_CreateOrUpdateArtifact((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)FileName_Text, (Byte[])File_SHA1_Bytes, (Byte[])File_SHA256_Bytes, (Byte[])File_SHA512_Bytes, (Byte[])File_MD5_Bytes, (Int64?)File_Size, (DateTime?)Updated_Date, (YNIndicator?)Cached_Indicator, (String)Name_Text, (VarBinaryInput)Description_Text, (String)LatestVersion_Text);
        }
        
        /// <summary>Asynchronously adds a new Maven artifact version and its files (or sets the properties if it already exists).</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(20)</param>
        ///<param name="FileName_Text">@FileName_Text varchar(2048)</param>
        ///<param name="File_SHA1_Bytes">@File_SHA1_Bytes varbinary(20)</param>
        ///<param name="File_SHA256_Bytes">@File_SHA256_Bytes varbinary(32)</param>
        ///<param name="File_SHA512_Bytes">@File_SHA512_Bytes varbinary(64)</param>
        ///<param name="File_MD5_Bytes">@File_MD5_Bytes varbinary(16)</param>
        ///<param name="File_Size">@File_Size bigint</param>
        ///<param name="Updated_Date">@Updated_Date date</param>
        ///<param name="Cached_Indicator">@Cached_Indicator char(1)</param>
        ///<param name="Name_Text">@Name_Text nvarchar(100)</param>
        ///<param name="Description_Text">@Description_Text varbinary(-1)</param>
        ///<param name="LatestVersion_Text">@LatestVersion_Text varchar(300)</param>
        public static Task MavenArtifacts_CreateOrUpdateArtifactAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text, byte[] File_SHA1_Bytes, byte[] File_SHA256_Bytes, byte[] File_SHA512_Bytes, byte[] File_MD5_Bytes, long? File_Size, DateTime? Updated_Date, YNIndicator? Cached_Indicator, string Name_Text, VarBinaryInput Description_Text, string LatestVersion_Text)
        {
            // All sixteen arguments pass through in the order the context method declares them.
            // Several neighbours share a type: four byte arrays and five strings in a row.
            // Swapping two of them still compiles and silently sends the wrong value, so keep the
            // order matched to the parameters.
            return Context.Default.MavenArtifacts_CreateOrUpdateArtifactAsync((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)FileName_Text, (Byte[])File_SHA1_Bytes, (Byte[])File_SHA256_Bytes, (Byte[])File_SHA512_Bytes, (Byte[])File_MD5_Bytes, (Int64?)File_Size, (DateTime?)Updated_Date, (YNIndicator?)Cached_Indicator, (String)Name_Text, (VarBinaryInput)Description_Text, (String)LatestVersion_Text);
        }

        ///<param name="Feed_Id">@Feed_Id int</param>
        public static void MavenArtifacts_DeleteAll(int? Feed_Id)
        {
            // Takes only the feed id. Nothing narrows the call to a group, artifact or version, so
            // everything it removes is scoped by the feed alone.
            Context.Default.MavenArtifacts_DeleteAll((Int32?)Feed_Id);
        }
        
        ///<param name="Feed_Id">@Feed_Id int</param>
        public static Task MavenArtifacts_DeleteAllAsync(int? Feed_Id)
        {
            // Same scope as the blocking form: only the feed id is sent.
            return Context.Default.MavenArtifacts_DeleteAllAsync((Int32?)Feed_Id);
        }

        ///<summary>Deletes a Maven artifact and its files.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(20)</param>
        ///<param name="LatestVersion_Text">@LatestVersion_Text varchar(300)</param>
        public static void MavenArtifacts_DeleteArtifact(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text = null, string File_Type = null, string LatestVersion_Text = null)
        {
            // Version, file type and latest version default to null. A call naming only group and
            // artifact sends nulls for the rest, and the procedure decides what those nulls cover.
            Context.Default.MavenArtifacts_DeleteArtifact((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)LatestVersion_Text);
        }
        
        /// <summary>Asynchronously deletes a Maven artifact and its files.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(20)</param>
        ///<param name="LatestVersion_Text">@LatestVersion_Text varchar(300)</param>
        public static Task MavenArtifacts_DeleteArtifactAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text = null, string File_Type = null, string LatestVersion_Text = null)
        {
            // The optional arguments default to null exactly as in the blocking form, so both
            // forms send the same values for the same call.
            return Context.Default.MavenArtifacts_DeleteArtifactAsync((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)LatestVersion_Text);
        }

        ///<summary>Determines whether a each file is associated with and artifact. The string(Group:Pkg:Ver) is NULL if it is not an artifact file.</summary>
        ///<param name="Files_Table">@Files_Table typed table</param>
        public static IList<MavenArtifactFiles_Names> MavenArtifacts_FindFiles<TMavenArtifactFileEntry>(IEnumerable<TMavenArtifactFileEntry> Files_Table) where TMavenArtifactFileEntry : IMavenArtifactFileEntry
        {
            // ToList enumerates the whole result before returning, so a deferred sequence from the
            // context is read once here and the caller gets a list it can walk more than once or
            // index into. The async form returns the context's task as it stands, with no copy.
            return Context.Default.MavenArtifacts_FindFiles((IEnumerable<TMavenArtifactFileEntry>)Files_Table).ToList();
        }
        
        /// <summary>Asynchronously determines whether a each file is associated with and artifact. The string(Group:Pkg:Ver) is NULL if it is not an artifact file.</summary>
        ///<param name="Files_Table">@Files_Table typed table</param>
        public static Task<IList<MavenArtifactFiles_Names>> MavenArtifacts_FindFilesAsync<TMavenArtifactFileEntry>(IEnumerable<TMavenArtifactFileEntry> Files_Table) where TMavenArtifactFileEntry : IMavenArtifactFileEntry
        {
            // The task is returned without await, so this method adds no state machine. Anything
            // the context method throws before it hands back a task reaches the caller at the
            // call, not at the await.
            return Context.Default.MavenArtifacts_FindFilesAsync((IEnumerable<TMavenArtifactFileEntry>)Files_Table);
        }

        ///<summary>Selects artifact files.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(100)</param>
        ///<param name="FileName_Text">@FileName_Text varchar(285)</param>
        public static IList<MavenArtifactFiles_Extended> MavenArtifacts_GetArtifactFiles(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type = null, string FileName_Text = null)
        {
            // File type and file name default to null and go to the procedure as null. Results
            // come back as a fully read list.
            return Context.Default.MavenArtifacts_GetArtifactFiles((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)FileName_Text).ToList();
        }
        
        /// <summary>Asynchronously selects artifact files.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(100)</param>
        ///<param name="FileName_Text">@FileName_Text varchar(285)</param>
        public static Task<IList<MavenArtifactFiles_Extended>> MavenArtifacts_GetArtifactFilesAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type = null, string FileName_Text = null)
        {
            // Same defaults as the blocking form. The returned task already yields an IList, so no
            // ToList is applied here.
            return Context.Default.MavenArtifacts_GetArtifactFilesAsync((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)FileName_Text);
        }

        ///<summary>Selects artifacts.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        public static IList<MavenArtifacts_Extended> MavenArtifacts_GetArtifacts(int? Feed_Id, string GroupId_Text = null, string ArtifactId_Text = null)
        {
            // Group and artifact are optional. Passing only the feed id sends two nulls, and the
            // procedure applies whatever filtering a null implies.
            return Context.Default.MavenArtifacts_GetArtifacts((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text).ToList();
        }
        
        /// <summary>Asynchronously selects artifacts.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        public static Task<IList<MavenArtifacts_Extended>> MavenArtifacts_GetArtifactsAsync(int? Feed_Id, string GroupId_Text = null, string ArtifactId_Text = null)
        {
            // Returns the context's task as is; the list it produces is the context's own, not a
            // copy made here.
            return Context.Default.MavenArtifacts_GetArtifactsAsync((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text);
        }

        ///<summary>Selects artifact versions.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        public static IList<MavenArtifacts_Versions> MavenArtifacts_GetArtifactVersions(int? Feed_Id, string GroupId_Text, string ArtifactId_Text)
        {
            // All three keys are required by the signature, but nulls are still accepted since the
            // types are nullable. They are not checked before the call.
            return Context.Default.MavenArtifacts_GetArtifactVersions((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text).ToList();
        }
        
        /// <summary>Asynchronously selects artifact versions.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        public static Task<IList<MavenArtifacts_Versions>> MavenArtifacts_GetArtifactVersionsAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text)
        {
            // Forwards the same three values with no checks; validation, if any, belongs to the
            // procedure.
            return Context.Default.MavenArtifacts_GetArtifactVersionsAsync((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text);
        }

        ///<summary>Increments to the download count.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(100)</param>
        ///<param name="FileName_Text">@FileName_Text varchar(2048)</param>
        public static void MavenArtifacts_IncrementDownloadCount(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text = null)
        {
            // File name is the only optional argument and defaults to null. File type must be
            // given, even as null, before it.
            Context.Default.MavenArtifacts_IncrementDownloadCount((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)FileName_Text);
        }
        
        /// <summary>Asynchronously increments to the download count.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(100)</param>
        ///<param name="FileName_Text">@FileName_Text varchar(2048)</param>
        public static Task MavenArtifacts_IncrementDownloadCountAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text = null)
        {
            // Same argument rules as the blocking form. The call is fire-and-await with no result
            // value.
            return Context.Default.MavenArtifacts_IncrementDownloadCountAsync((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)FileName_Text);
        }

        ///<summary>Sets artifact properties.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(100)</param>
        ///<param name="FileName_Text">@FileName_Text varchar(2048)</param>
        ///<param name="Updated_Date">@Updated_Date datetime date</param>
        ///<param name="Download_Count">@Download_Count int</param>
        ///<param name="LastDownloaded_Date">@LastDownloaded_Date datetime date</param>
        public static void MavenArtifacts_SetFileProperties(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text, DateTime? Updated_Date = null, int? Download_Count = null, DateTime? LastDownloaded_Date = null)
        {
            // The three trailing values default to null. A caller that sets only Download_Count
            // sends null for both dates, so how nulls are treated (kept or overwritten) is up to
            // the procedure.
            Context.Default.MavenArtifacts_SetFileProperties((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)FileName_Text, (DateTime?)Updated_Date, (Int32?)Download_Count, (DateTime?)LastDownloaded_Date);
        }
        
        /// <summary>Sets artifact properties.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        ///<param name="File_Type">@File_Type varchar(100)</param>
        ///<param name="FileName_Text">@FileName_Text varchar(2048)</param>
        ///<param name="Updated_Date">@Updated_Date datetime date</param>
        ///<param name="Download_Count">@Download_Count int</param>
        ///<param name="LastDownloaded_Date">@LastDownloaded_Date datetime date</param>
        public static Task MavenArtifacts_SetFilePropertiesAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string Version_Text, string File_Type, string FileName_Text, DateTime? Updated_Date = null, int? Download_Count = null, DateTime? LastDownloaded_Date = null)
        {
            // Mirrors the blocking form's defaults, so both forms send identical nulls when
            // trailing arguments are left out.
            return Context.Default.MavenArtifacts_SetFilePropertiesAsync((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)Version_Text, (String)File_Type, (String)FileName_Text, (DateTime?)Updated_Date, (Int32?)Download_Count, (DateTime?)LastDownloaded_Date);
        }

        ///<summary>Sets the release version of an artifact.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="ReleaseVersion_Text">@ReleaseVersion_Text varchar(300)</param>
        public static void MavenArtifacts_SetReleaseVersion(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string ReleaseVersion_Text)
        {
            // Sends the release version as text; no comparison or ordering is done in this method.
            Context.Default.MavenArtifacts_SetReleaseVersion((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)ReleaseVersion_Text);
        }
        
        /// <summary>Asynchronously sets the release version of an artifact.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="GroupId_Text">@GroupId_Text varchar(300)</param>
        ///<param name="ArtifactId_Text">@ArtifactId_Text varchar(300)</param>
        ///<param name="ReleaseVersion_Text">@ReleaseVersion_Text varchar(300)</param>
        public static Task MavenArtifacts_SetReleaseVersionAsync(int? Feed_Id, string GroupId_Text, string ArtifactId_Text, string ReleaseVersion_Text)
        {
            // Identical arguments to the blocking form, returned as an unawaited task.
            return Context.Default.MavenArtifacts_SetReleaseVersionAsync((Int32?)Feed_Id, (String)GroupId_Text, (String)ArtifactId_Text, (String)ReleaseVersion_Text);
        }

        ///<summary>Adds a dispatch result.</summary>
        ///<param name="Notifier_Id">@Notifier_Id int</param>
        ///<param name="Dispatch_Date">@Dispatch_Date datetime</param>
        ///<param name="Result_Code">@Result_Code nvarchar(10)</param>
        ///<param name="Details_Bytes">@Details_Bytes varbinary(-1)</param>
        ///<param name="NotifierDispatch_Id">@NotifierDispatch_Id int</param>
        public static int? Notifiers_AddDispatchResults(int? Notifier_Id, DateTime? Dispatch_Date, string Result_Code, VarBinaryInput Details_Bytes, int? NotifierDispatch_Id = null)
        {
            // NotifierDispatch_Id is optional and last. The int? result is passed back from the
            // context without change and may be null.
            return Context.Default.Notifiers_AddDispatchResults((Int32?)Notifier_Id, (DateTime?)Dispatch_Date, (String)Result_Code, (VarBinaryInput)Details_Bytes, (Int32?)NotifierDispatch_Id);
        }
        
        /// <summary>Asynchronously adds a dispatch result.</summary>
        ///<param name="Notifier_Id">@Notifier_Id int</param>
        ///<param name="Dispatch_Date">@Dispatch_Date datetime</param>
        ///<param name="Result_Code">@Result_Code nvarchar(10)</param>
        ///<param name="Details_Bytes">@Details_Bytes varbinary(-1)</param>
        ///<param name="NotifierDispatch_Id">@NotifierDispatch_Id int</param>
        public static Task<int?> Notifiers_AddDispatchResultsAsync(int? Notifier_Id, DateTime? Dispatch_Date, string Result_Code, VarBinaryInput Details_Bytes, int? NotifierDispatch_Id = null)
        {
            // The task's int? result is the context's value unchanged; nothing here turns a null
            // result into an error.
            return Context.Default.Notifiers_AddDispatchResultsAsync((Int32?)Notifier_Id, (DateTime?)Dispatch_Date, (String)Result_Code, (VarBinaryInput)Details_Bytes, (Int32?)NotifierDispatch_Id);
        }

        ///<summary>Creates or updates a notifier.</summary>
        ///<param name="Notifier_Configuration">@Notifier_Configuration nvarchar(max)</param>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Active_Indicator">@Active_Indicator char(1)</param>
        ///<param name="Notifier_Id">@Notifier_Id int</param>
        public static int? Notifiers_CreateOrUpdateNotifier(string Notifier_Configuration, int? Feed_Id, YNIndicator? Active_Indicator, int? Notifier_Id = null)
        {
            // Notifier_Id defaults to null. Passing null versus an existing id is what separates
            // the create and update paths in the procedure's hands; the returned int? comes
            // straight from the context.
            return Context.Default.Notifiers_CreateOrUpdateNotifier((String)Notifier_Configuration, (Int32?)Feed_Id, (YNIndicator?)Active_Indicator, (Int32?)Notifier_Id);
        }
        
        /// <summary>Asynchronously creates or updates a notifier.</summary>
        ///<param name="Notifier_Configuration">@Notifier_Configuration nvarchar(max)</param>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Active_Indicator">@Active_Indicator char(1)</param>
        ///<param name="Notifier_Id">@Notifier_Id int</param>
        public static Task<int?> Notifiers_CreateOrUpdateNotifierAsync(string Notifier_Configuration, int? Feed_Id, YNIndicator? Active_Indicator, int? Notifier_Id = null)
        {
            // Same optional id and the same int? result as the blocking form.
            return Context.Default.Notifiers_CreateOrUpdateNotifierAsync((String)Notifier_Configuration, (Int32?)Feed_Id, (YNIndicator?)Active_Indicator, (Int32?)Notifier_Id);
        }

        ///<summary>Deletes a notifier</summary>
        ///<param name="Notifier_Id">@Notifier_Id int</param>
        public static void Notifiers_DeleteNotifier(int? Notifier_Id)
        {
            // Only the id is sent. No check is made here that the notifier exists.
            Context.Default.Notifiers_DeleteNotifier((Int32?)Notifier_Id);
        }
        
        /// <summary>Asynchronously deletes a notifier</summary>
        ///<param name="Notifier_Id">@Notifier_Id int</param>
        public static Task Notifiers_DeleteNotifierAsync(int? Notifier_Id)
        {
            // Returned unawaited, like the other async wrappers.
            return Context.Default.Notifiers_DeleteNotifierAsync((Int32?)Notifier_Id);
        }

        ///<summary>Gets a notifier dispatch.</summary>
        ///<param name="NotifierDispatch_Id">@NotifierDispatch_Id int</param>
        public static NotifierDispatches Notifiers_GetDispatch(int? NotifierDispatch_Id)
        {
            // Returns a single row object straight from the context, with no null check. What
            // comes back for an unknown id depends on the context.
            return Context.Default.Notifiers_GetDispatch((Int32?)NotifierDispatch_Id);
        }
        
        /// <summary>Asynchronously gets a notifier dispatch.</summary>
        ///<param name="NotifierDispatch_Id">@NotifierDispatch_Id int</param>
        public static Task<NotifierDispatches> Notifiers_GetDispatchAsync(int? NotifierDispatch_Id)
        {
            // Same single-row result, delivered through the task.
            return Context.Default.Notifiers_GetDispatchAsync((Int32?)NotifierDispatch_Id);
        }

        /// <summary> Gets a list of notifier dispatches</summary>
        ///<param name="Max_Count">@Max_Count int</param>
        public static IList<NotifierDispatches> Notifiers_GetDispatches(int? Max_Count = null)
        {
            // Max_Count defaults to null and is passed as is, so an omitted limit reaches the
            // procedure as null rather than as any number chosen here.
            return Context.Default.Notifiers_GetDispatches((Int32?)Max_Count).ToList();
        }
        
        /// <summary>Asynchronously gets a list of notifier dispatches</summary>
        ///<param name="Max_Count">@Max_Count int</param>
        public static Task<IList<NotifierDispatches>> Notifiers_GetDispatchesAsync(int? Max_Count = null)
        {
            // Same null default for Max_Count as the blocking form.
            return Context.Default.Notifiers_GetDispatchesAsync((Int32?)Max_Count);
        }

        ///<summary>Gets a notifier.</summary>
        ///<param name="Notifier_Id">@Notifier_Id int</param>
        public static Notifiers_Extended Notifiers_GetNotifier(int? Notifier_Id)
        {
            // Single notifier returned without any null handling in this wrapper.
            return Context.Default.Notifiers_GetNotifier((Int32?)Notifier_Id);
        }
        
        /// <summary>Asynchronously gets a notifier.</summary>
        ///<param name="Notifier_Id">@Notifier_Id int</param>
        public static Task<Notifiers_Extended> Notifiers_GetNotifierAsync(int? Notifier_Id)
        {
            return Context.Default.Notifiers_GetNotifierAsync((Int32?)Notifier_Id);
        }

        ///<summary>Gets a list of notifiers.</summary>
        public static IList<Notifiers_Extended> Notifiers_GetNotifiers()
        {
            // Takes no arguments; the full result is read into a list before returning.
            return Context.Default.Notifiers_GetNotifiers().ToList();
        }
        
        /// <summary>Asynchronously gets a list of notifiers.</summary>
        public static Task<IList<Notifiers_Extended>> Notifiers_GetNotifiersAsync()
        {
            // Parameterless; returns the context's task directly.
            return Context.Default.Notifiers_GetNotifiersAsync();
        }

        ///<summary>Deletes old dispatch results.</summary>
        ///<param name="Max_Count">@Max_Count int</param>
        public static void Notifiers_PurgeOldDispatchResults(int? Max_Count = null)
        {
            // Max_Count defaults to null and is sent unchanged. Which results count as old is
            // decided by the procedure, not here.
            Context.Default.Notifiers_PurgeOldDispatchResults((Int32?)Max_Count);
        }
        
        /// <summary>Asynchronously deletes old dispatch results.</summary>
        ///<param name="Max_Count">@Max_Count int</param>
        public static Task Notifiers_PurgeOldDispatchResultsAsync(int? Max_Count = null)
        {
            // Same default and forwarding as the blocking purge.
            return Context.Default.Notifiers_PurgeOldDispatchResultsAsync((Int32?)Max_Count);
        }

        ///<summary>Selects package tags.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageName_Id">@PackageName_Id int</param>
        ///<param name="Deleted_Indicator">@Deleted_Indicator char(1)</param>
        ///<param name="DoNotIncludeCached_Indicator">@DoNotIncludeCached_Indicator char(1)</param>
        public static IList<NpmFeedPackageTags_Extended> Npm_GetPackageTags(int? Feed_Id, int? PackageName_Id = null, YNIndicator? Deleted_Indicator = null, YNIndicator? DoNotIncludeCached_Indicator = null)
        {
            // Both indicator filters default to null rather than Y or N, so leaving them out sends
            // no preference and the procedure's null handling applies.
            return Context.Default.Npm_GetPackageTags((Int32?)Feed_Id, (Int32?)PackageName_Id, (YNIndicator?)Deleted_Indicator, (YNIndicator?)DoNotIncludeCached_Indicator).ToList();
        }
        
        /// <summary>Asynchronously selects package tags.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageName_Id">@PackageName_Id int</param>
        ///<param name="Deleted_Indicator">@Deleted_Indicator char(1)</param>
        ///<param name="DoNotIncludeCached_Indicator">@DoNotIncludeCached_Indicator char(1)</param>
        public static Task<IList<NpmFeedPackageTags_Extended>> Npm_GetPackageTagsAsync(int? Feed_Id, int? PackageName_Id = null, YNIndicator? Deleted_Indicator = null, YNIndicator? DoNotIncludeCached_Indicator = null)
        {
            // Same null defaults for the two indicators and for PackageName_Id.
            return Context.Default.Npm_GetPackageTagsAsync((Int32?)Feed_Id, (Int32?)PackageName_Id, (YNIndicator?)Deleted_Indicator, (YNIndicator?)DoNotIncludeCached_Indicator);
        }

        ///<summary>Sets a package tag</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageName_Id">@PackageName_Id int</param>
        ///<param name="Tag_Name">@Tag_Name nvarchar(100)</param>
        ///<param name="Tag_Version">@Tag_Version nvarchar(100)</param>
        ///<param name="Modified_Date">@Modified_Date datetime</param>
        public static void Npm_SetTagVersion(int? Feed_Id, int? PackageName_Id, string Tag_Name, string Tag_Version, DateTime? Modified_Date = null)
        {
            // Modified_Date defaults to null. No timestamp is filled in here when it is omitted.
            Context.Default.Npm_SetTagVersion((Int32?)Feed_Id, (Int32?)PackageName_Id, (String)Tag_Name, (String)Tag_Version, (DateTime?)Modified_Date);
        }
        
        /// <summary>Asynchronously sets a package tag</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageName_Id">@PackageName_Id int</param>
        ///<param name="Tag_Name">@Tag_Name nvarchar(100)</param>
        ///<param name="Tag_Version">@Tag_Version nvarchar(100)</param>
        ///<param name="Modified_Date">@Modified_Date datetime</param>
        public static Task Npm_SetTagVersionAsync(int? Feed_Id, int? PackageName_Id, string Tag_Name, string Tag_Version, DateTime? Modified_Date = null)
        {
            // Same optional date as the blocking form.
            return Context.Default.Npm_SetTagVersionAsync((Int32?)Feed_Id, (Int32?)PackageName_Id, (String)Tag_Name, (String)Tag_Version, (DateTime?)Modified_Date);
        }

        ///<summary>Creates or updates the properties of a package version.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageVersion_Id">@PackageVersion_Id int</param>
        ///<param name="Symbols_Indicator">@Symbols_Indicator char(1)</param>
        ///<param name="Source_Indicator">@Source_Indicator char(1)</param>
        ///<param name="TargetFrameworks_Text">@TargetFrameworks_Text nvarchar(70)</param>
        ///<param name="Symbols_Table">@Symbols_Table @NuGetSymbols_Table readonly</param>
        public static void NuGet_CreateOrUpdatePackageVersion<TNuGetSymbolEntry>(int? Feed_Id, int? PackageVersion_Id, YNIndicator? Symbols_Indicator, YNIndicator? Source_Indicator, string TargetFrameworks_Text, IEnumerable<TNuGetSymbolEntry> Symbols_Table) where TNuGetSymbolEntry : INuGetSymbolEntry
        {
            // Symbols_Table is passed as an IEnumerable of the caller's entry type. Any type
            // implementing INuGetSymbolEntry works, and the sequence is handed over without being
            // read or copied in this method.
            Context.Default.NuGet_CreateOrUpdatePackageVersion((Int32?)Feed_Id, (Int32?)PackageVersion_Id, (YNIndicator?)Symbols_Indicator, (YNIndicator?)Source_Indicator, (String)TargetFrameworks_Text, (IEnumerable<TNuGetSymbolEntry>)Symbols_Table);
        }
        
        /// <summary>Asynchronously creates or updates the properties of a package version.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageVersion_Id">@PackageVersion_Id int</param>
        ///<param name="Symbols_Indicator">@Symbols_Indicator char(1)</param>
        ///<param name="Source_Indicator">@Source_Indicator char(1)</param>
        ///<param name="TargetFrameworks_Text">@TargetFrameworks_Text nvarchar(70)</param>
        ///<param name="Symbols_Table">@Symbols_Table @NuGetSymbols_Table readonly</param>
        public static Task NuGet_CreateOrUpdatePackageVersionAsync<TNuGetSymbolEntry>(int? Feed_Id, int? PackageVersion_Id, YNIndicator? Symbols_Indicator, YNIndicator? Source_Indicator, string TargetFrameworks_Text, IEnumerable<TNuGetSymbolEntry> Symbols_Table) where TNuGetSymbolEntry : INuGetSymbolEntry
        {
            // Generic over the entry type like the blocking form. The sequence goes to the context
            // as given.
            return Context.Default.NuGet_CreateOrUpdatePackageVersionAsync((Int32?)Feed_Id, (Int32?)PackageVersion_Id, (YNIndicator?)Symbols_Indicator, (YNIndicator?)Source_Indicator, (String)TargetFrameworks_Text, (IEnumerable<TNuGetSymbolEntry>)Symbols_Table);
        }

        ///<summary>Creates or updates a symbol packages (as well as the version).</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageVersion_Id">@PackageVersion_Id int</param>
        ///<param name="Published_Date">@Published_Date datetime date</param>
        ///<param name="Package_Size">@Package_Size bigint</param>
        ///<param name="Symbols_Table">@Symbols_Table @NuGetSymbols_Table readonly</param>
        public static void NuGet_CreateOrUpdateSymbolPackage<TNuGetSymbolEntry>(int? Feed_Id, int? PackageVersion_Id, DateTime? Published_Date, long? Package_Size, IEnumerable<TNuGetSymbolEntry> Symbols_Table) where TNuGetSymbolEntry : INuGetSymbolEntry
        {
            // Published_Date and Package_Size are nullable and sent unchanged; the symbol entries
            // pass through as in the version call.
            Context.Default.NuGet_CreateOrUpdateSymbolPackage((Int32?)Feed_Id, (Int32?)PackageVersion_Id, (DateTime?)Published_Date, (Int64?)Package_Size, (IEnumerable<TNuGetSymbolEntry>)Symbols_Table);
        }
        
        /// <summary>Asynchronously creates or updates a symbol packages (as well as the version).</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageVersion_Id">@PackageVersion_Id int</param>
        ///<param name="Published_Date">@Published_Date datetime date</param>
        ///<param name="Package_Size">@Package_Size bigint</param>
        ///<param name="Symbols_Table">@Symbols_Table @NuGetSymbols_Table readonly</param>
        public static Task NuGet_CreateOrUpdateSymbolPackageAsync<TNuGetSymbolEntry>(int? Feed_Id, int? PackageVersion_Id, DateTime? Published_Date, long? Package_Size, IEnumerable<TNuGetSymbolEntry> Symbols_Table) where TNuGetSymbolEntry : INuGetSymbolEntry
        {
            // Same arguments as the blocking form, returned as an unawaited task.
            return Context.Default.NuGet_CreateOrUpdateSymbolPackageAsync((Int32?)Feed_Id, (Int32?)PackageVersion_Id, (DateTime?)Published_Date, (Int64?)Package_Size, (IEnumerable<TNuGetSymbolEntry>)Symbols_Table);
        }

        ///<summary>Deletes a NuGet symbol package</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Package_Id">@Package_Id varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        public static void NuGet_DeleteSymbolPackage(int? Feed_Id, string Package_Id, string Version_Text)
        {
            // Identifies the package by id text and version text rather than by numeric ids.
            Context.Default.NuGet_DeleteSymbolPackage((Int32?)Feed_Id, (String)Package_Id, (String)Version_Text);
        }
        
        /// <summary>Asynchronously deletes a NuGet symbol package</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Package_Id">@Package_Id varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        public static Task NuGet_DeleteSymbolPackageAsync(int? Feed_Id, string Package_Id, string Version_Text)
        {
            // Same text keys as the blocking form.
            return Context.Default.NuGet_DeleteSymbolPackageAsync((Int32?)Feed_Id, (String)Package_Id, (String)Version_Text);
        }

        ///<summary>Selects packages for both NuGet feed sync and the HTML index.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="IncludeSymbolPackages_Indicator">@IncludeSymbolPackages_Indicator char(1)</param>
        public static IList<Packages_FeedSync> NuGet_GetFeedSyncPackages(int? Feed_Id, YNIndicator? IncludeSymbolPackages_Indicator)
        {
            // The indicator has no default, so callers must choose whether symbol packages are
            // included, or pass null explicitly.
            return Context.Default.NuGet_GetFeedSyncPackages((Int32?)Feed_Id, (YNIndicator?)IncludeSymbolPackages_Indicator).ToList();
        }
        
        /// <summary>Asynchronously selects packages for both NuGet feed sync and the HTML index.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="IncludeSymbolPackages_Indicator">@IncludeSymbolPackages_Indicator char(1)</param>
        public static Task<IList<Packages_FeedSync>> NuGet_GetFeedSyncPackagesAsync(int? Feed_Id, YNIndicator? IncludeSymbolPackages_Indicator)
        {
            // Same required indicator as the blocking form.
            return Context.Default.NuGet_GetFeedSyncPackagesAsync((Int32?)Feed_Id, (YNIndicator?)IncludeSymbolPackages_Indicator);
        }

        ///<summary>Gets latest package versions</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        public static IList<NuGetFeedPackageVersions_Extended> NuGet_GetLatestPackages(int? Feed_Id)
        {
            // Only the feed id is sent; the list is fully read before returning.
            return Context.Default.NuGet_GetLatestPackages((Int32?)Feed_Id).ToList();
        }
        
        /// <summary>Asynchronously gets latest package versions</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        public static Task<IList<NuGetFeedPackageVersions_Extended>> NuGet_GetLatestPackagesAsync(int? Feed_Id)
        {
            return Context.Default.NuGet_GetLatestPackagesAsync((Int32?)Feed_Id);
        }

        ///<summary>Gets latest stable package versions</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        public static IList<NuGetFeedPackageVersions_Extended> NuGet_GetLatestStablePackages(int? Feed_Id)
        {
            // Same shape as the latest-packages call, but calls the stable variant of the
            // procedure.
            return Context.Default.NuGet_GetLatestStablePackages((Int32?)Feed_Id).ToList();
        }
        
        /// <summary>Asynchronously gets latest stable package versions</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        public static Task<IList<NuGetFeedPackageVersions_Extended>> NuGet_GetLatestStablePackagesAsync(int? Feed_Id)
        {
            return Context.Default.NuGet_GetLatestStablePackagesAsync((Int32?)Feed_Id);
        }

        ///<summary>Selects package symbols given the symbol ID, file name, age, version ID, and version text. Symbol_Id must be supplied, but the others are optional.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Symbol_Id">@Symbol_Id varbinary(20)</param>
        ///<param name="SymbolFileName_Text">@SymbolFileName_Text varchar(300)</param>
        ///<param name="Symbol_Age">@Symbol_Age int</param>
        public static IList<NuGetPackageSymbols23_Extended> NuGet_GetMatchingSymbols(int? Feed_Id, byte[] Symbol_Id, string SymbolFileName_Text, int? Symbol_Age)
        {
            // Symbol_Id goes through as a raw byte array with no length check here. The other
            // three arguments have no defaults, so optional ones must be passed as null
            // explicitly.
            return Context.Default.NuGet_GetMatchingSymbols((Int32?)Feed_Id, (Byte[])Symbol_Id, (String)SymbolFileName_Text, (Int32?)Symbol_Age).ToList();
        }
        
        /// <summary>Asynchronously selects package symbols given the symbol ID, file name, age, version ID, and version text. Symbol_Id must be supplied, but the others are optional.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Symbol_Id">@Symbol_Id varbinary(20)</param>
        ///<param name="SymbolFileName_Text">@SymbolFileName_Text varchar(300)</param>
        ///<param name="Symbol_Age">@Symbol_Age int</param>
        public static Task<IList<NuGetPackageSymbols23_Extended>> NuGet_GetMatchingSymbolsAsync(int? Feed_Id, byte[] Symbol_Id, string SymbolFileName_Text, int? Symbol_Age)
        {
            // Same argument rules as the blocking form; no defaults are declared.
            return Context.Default.NuGet_GetMatchingSymbolsAsync((Int32?)Feed_Id, (Byte[])Symbol_Id, (String)SymbolFileName_Text, (Int32?)Symbol_Age);
        }

        ///<summary>Gets nuget package versions.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Package_Id">@Package_Id varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        public static IList<NuGetFeedPackageVersions_Extended> NuGet_GetPackage(int? Feed_Id, string Package_Id, string Version_Text = null)
        {
            // Version_Text defaults to null, so a call with only feed and package id sends a null
            // version. The result is still a list, possibly of several versions.
            return Context.Default.NuGet_GetPackage((Int32?)Feed_Id, (String)Package_Id, (String)Version_Text).ToList();
        }
        
        /// <summary>Asynchronously gets nuget package versions.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Package_Id">@Package_Id varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        public static Task<IList<NuGetFeedPackageVersions_Extended>> NuGet_GetPackageAsync(int? Feed_Id, string Package_Id, string Version_Text = null)
        {
            // Same optional version as the blocking form.
            return Context.Default.NuGet_GetPackageAsync((Int32?)Feed_Id, (String)Package_Id, (String)Version_Text);
        }

        ///<summary>Selects package ids after optionally filtering by a string.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="StartsWith_Text">@StartsWith_Text varchar(300)</param>
        public static IList<NuGetPackagesV2_PackageIds> NuGet_GetPackageIds(int? Feed_Id, string StartsWith_Text = null)
        {
            // StartsWith_Text defaults to null; no prefix or wildcard handling is done here.
            return Context.Default.NuGet_GetPackageIds((Int32?)Feed_Id, (String)StartsWith_Text).ToList();
        }
        
        /// <summary>Asynchronously selects package ids after optionally filtering by a string.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="StartsWith_Text">@StartsWith_Text varchar(300)</param>
        public static Task<IList<NuGetPackagesV2_PackageIds>> NuGet_GetPackageIdsAsync(int? Feed_Id, string StartsWith_Text = null)
        {
            return Context.Default.NuGet_GetPackageIdsAsync((Int32?)Feed_Id, (String)StartsWith_Text);
        }

        ///<summary>Gets nuget package versions given a list of package IDs, pipe delimited</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageIds_Psv">@PackageIds_Psv varchar(max)</param>
        public static IList<NuGetFeedPackageVersions_Extended> NuGet_GetPackages(int? Feed_Id, string PackageIds_Psv = null)
        {
            // PackageIds_Psv is one string of ids separated by pipes, for example "A|B|C", which
            // the procedure splits. It defaults to null and is not parsed or checked in C#.
            return Context.Default.NuGet_GetPackages((Int32?)Feed_Id, (String)PackageIds_Psv).ToList();
        }
        
        /// <summary>Asynchronously gets nuget package versions given a list of package IDs, pipe delimited</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageIds_Psv">@PackageIds_Psv varchar(max)</param>
        public static Task<IList<NuGetFeedPackageVersions_Extended>> NuGet_GetPackagesAsync(int? Feed_Id, string PackageIds_Psv = null)
        {
            // Same single delimited string as the blocking form.
            return Context.Default.NuGet_GetPackagesAsync((Int32?)Feed_Id, (String)PackageIds_Psv);
        }

        ///<summary>Selects the symbols of a package version.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageVersion_Id">@PackageVersion_Id int</param>
        public static IList<NuGetPackageSymbols23_Extended> NuGet_GetPackageSymbols(int? Feed_Id, int? PackageVersion_Id)
        {
            // Both ids are forwarded; the result list is read in full.
            return Context.Default.NuGet_GetPackageSymbols((Int32?)Feed_Id, (Int32?)PackageVersion_Id).ToList();
        }
        
        /// <summary>Asynchronously selects the symbols of a package version.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageVersion_Id">@PackageVersion_Id int</param>
        public static Task<IList<NuGetPackageSymbols23_Extended>> NuGet_GetPackageSymbolsAsync(int? Feed_Id, int? PackageVersion_Id)
        {
            return Context.Default.NuGet_GetPackageSymbolsAsync((Int32?)Feed_Id, (Int32?)PackageVersion_Id);
        }

        ///<summary>Gets a NuGet symbol package version.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Package_Id">@Package_Id varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        public static NuGetSymbolPackageVersions23 NuGet_GetSymbolPackage(int? Feed_Id, string Package_Id, string Version_Text)
        {
            // Returns a single row with no null handling here.
            return Context.Default.NuGet_GetSymbolPackage((Int32?)Feed_Id, (String)Package_Id, (String)Version_Text);
        }
        
        /// <summary>Asynchronously gets a NuGet symbol package version.</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="Package_Id">@Package_Id varchar(300)</param>
        ///<param name="Version_Text">@Version_Text varchar(300)</param>
        public static Task<NuGetSymbolPackageVersions23> NuGet_GetSymbolPackageAsync(int? Feed_Id, string Package_Id, string Version_Text)
        {
            return Context.Default.NuGet_GetSymbolPackageAsync((Int32?)Feed_Id, (String)Package_Id, (String)Version_Text);
        }

        ///<summary>Imports a NuGet package version (used primarily by the background job).</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageType_Name">@PackageType_Name varchar(20)</param>
        ///<param name="PackageGroup_Name">@PackageGroup_Name varchar(300)</param>
        ///<param name="Package_Name">@Package_Name varchar(300)</param>
        ///<param name="Package_Version">@Package_Version varchar(300)</param>
        ///<param name="Qualifier_Text">@Qualifier_Text nvarchar(100)</param>
        ///<param name="Published_Date">@Published_Date datetime date</param>
        ///<param name="Package_Size">@Package_Size bigint</param>
        ///<param name="Download_Count">@Download_Count bigint</param>
        ///<param name="LastDownloaded_Date">@LastDownloaded_Date datetime date</param>
        ///<param name="Cached_Indicator">@Cached_Indicator char(1)</param>
        ///<param name="Listed_Indicator">@Listed_Indicator char(1)</param>
        ///<param name="Manifest_Bytes">@Manifest_Bytes varbinary(-1)</param>
        ///<param name="Hash_MD5_Bytes">@Hash_MD5_Bytes binary(16)</param>
        ///<param name="Hash_SHA1_Bytes">@Hash_SHA1_Bytes binary(20)</param>
        ///<param name="Hash_SHA256_Bytes">@Hash_SHA256_Bytes binary(32)</param>
        ///<param name="Hash_SHA512_Bytes">@Hash_SHA512_Bytes binary(64)</param>
        ///<param name="Symbols_Indicator">@Symbols_Indicator char(1)</param>
        ///<param name="Source_Indicator">@Source_Indicator char(1)</param>
        ///<param name="TargetFrameworks_Text">@TargetFrameworks_Text nvarchar(70)</param>
        ///<param name="Symbols_Table">@Symbols_Table @NuGetSymbols_Table readonly</param>
        ///<param name="PackageName_Id">@PackageName_Id int</param>
        public static int? NuGet_ImportPackageVersion<TNuGetSymbolEntry>(int? Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text, DateTime? Published_Date, long? Package_Size, long? Download_Count, DateTime? LastDownloaded_Date, YNIndicator? Cached_Indicator, YNIndicator? Listed_Indicator, VarBinaryInput Manifest_Bytes, byte[] Hash_MD5_Bytes, byte[] Hash_SHA1_Bytes, byte[] Hash_SHA256_Bytes, byte[] Hash_SHA512_Bytes, YNIndicator? Symbols_Indicator, YNIndicator? Source_Indicator, string TargetFrameworks_Text, IEnumerable<TNuGetSymbolEntry> Symbols_Table, int? PackageName_Id) where TNuGetSymbolEntry : INuGetSymbolEntry
        {
            // Twenty-two arguments are forwarded in declared order. The four hash arrays and the
            // several indicator and string runs share types, so a reordering compiles and stores
            // wrong data silently. The int? result is returned unchanged.
            return Context.Default.NuGet_ImportPackageVersion((Int32?)Feed_Id, (String)PackageType_Name, (String)PackageGroup_Name, (String)Package_Name, (String)Package_Version, (String)Qualifier_Text, (DateTime?)Published_Date, (Int64?)Package_Size, (Int64?)Download_Count, (DateTime?)LastDownloaded_Date, (YNIndicator?)Cached_Indicator, (YNIndicator?)Listed_Indicator, (VarBinaryInput)Manifest_Bytes, (Byte[])Hash_MD5_Bytes, (Byte[])Hash_SHA1_Bytes, (Byte[])Hash_SHA256_Bytes, (Byte[])Hash_SHA512_Bytes, (YNIndicator?)Symbols_Indicator, (YNIndicator?)Source_Indicator, (String)TargetFrameworks_Text, (IEnumerable<TNuGetSymbolEntry>)Symbols_Table, (Int32?)PackageName_Id);
        }
        
        /// <summary>Asynchronously imports a NuGet package version (used primarily by the background job).</summary>
        ///<param name="Feed_Id">@Feed_Id int</param>
        ///<param name="PackageType_Name">@PackageType_Name varchar(20)</param>
        ///<param name="PackageGroup_Name">@PackageGroup_Name varchar(300)</param>
        ///<param name="Package_Name">@Package_Name varchar(300)</param>
        ///<param name="Package_Version">@Package_Version varchar(300)</param>
        ///<param name="Qualifier_Text">@Qualifier_Text nvarchar(100)</param>
        ///<param name="Published_Date">@Published_Date datetime date</param>
        ///<param name="Package_Size">@Package_Size bigint</param>
        ///<param name="Download_Count">@Download_Count bigint</param>
        ///<param name="LastDownloaded_Date">@LastDownloaded_Date datetime date</param>
        ///<param name="Cached_Indicator">@Cached_Indicator char(1)</param>
        ///<param name="Listed_Indicator">@Listed_Indicator char(1)</param>
        ///<param name="Manifest_Bytes">@Manifest_Bytes varbinary(-1)</param>
        ///<param name="Hash_MD5_Bytes">@Hash_MD5_Bytes binary(16)</param>
        ///<param name="Hash_SHA1_Bytes">@Hash_SHA1_Bytes binary(20)</param>
        ///<param name="Hash_SHA256_Bytes">@Hash_SHA256_Bytes binary(32)</param>
        ///<param name="Hash_SHA512_Bytes">@Hash_SHA512_Bytes binary(64)</param>
        ///<param name="Symbols_Indicator">@Symbols_Indicator char(1)</param>
        ///<param name="Source_Indicator">@Source_Indicator char(1)</param>
        ///<param name="TargetFrameworks_Text">@TargetFrameworks_Text nvarchar(70)</param>
        ///<param name="Symbols_Table">@Symbols_Table @NuGetSymbols_Table readonly</param>
        ///<param name="PackageName_Id">@PackageName_Id int</param>
        public static Task<int?> NuGet_ImportPackageVersionAsync<TNuGetSymbolEntry>(int? Feed_Id, string PackageType_Name, string PackageGroup_Name, string Package_Name, string Package_Version, string Qualifier_Text, DateTime? Published_Date, long? Package_Size, long? Download_Count, DateTime? LastDownloaded_Date, YNIndicator? Cached_Indicator, YNIndicator? Listed_Indicator, VarBinaryInput Manifest_Bytes, byte[] Hash_MD5_Bytes, byte[] Hash_SHA1_Bytes, byte[] Hash_SHA256_Bytes, byte[] Hash_SHA512_Bytes, YNIndicator? Symbols_Indicator, YNIndicator? Source_Indicator, string TargetFrameworks_Text, IEnumerable<TNuGetSymbolEntry> Symbols_Table, int? PackageName_Id) where TNuGetSymbolEntry : INuGetSymbolEntry
        {
            // Same argument order and the same int? result as the blocking import.
            return Context.Default.NuGet_ImportPackageVersionAsync((Int32?)Feed_Id, (String)PackageType_Name, (String)PackageGroup_Name, (String)Package_Name, (String)Package_Version, (String)Qualifier_Text, (DateTime?)Published_Date, (Int64?)Package_Size, (Int64?)Download_Count, (DateTime?)LastDownloaded_Date, (YNIndicator?)Cached_Indicator, (YNIndicator?)Listed_Indicator, (VarBinaryInput)Manifest_Bytes, (Byte[])Hash_MD5_Bytes, (Byte[])Hash_SHA1_Bytes, (Byte[])Hash_SHA256_Bytes, (Byte[])Hash_SHA512_Bytes, (YNIndicator?)Symbols_Indicator, (YNIndicator?)Source_Indicator, (String)TargetFrameworks_Text, (IEnumerable<TNuGetSymbolEntry>)Symbols_Table, (Int32?)PackageName_Id);
        }

        ///<summary>Creates or updates a package container scanner</summary>
        ///<param name="Configuration_Xml">@Configuration_Xml xml</param>
        ///<param name="PackageContainerScanner_Id">@PackageContainerScanner_Id int</param>
        public static int? PackageContainerScanners_CreateOrUpdateScanner(string Configuration_Xml, int? PackageContainerScanner_Id = null)
        {
            // Configuration_Xml is sent as a plain string with no XML parsing here. The id
            // defaults to null, and the int? result is passed back as given.
            return Context.Default.PackageContainerScanners_CreateOrUpdateScanner((String)Configuration_Xml, (Int32?)PackageContainerScanner_Id);
        }
    }
}
