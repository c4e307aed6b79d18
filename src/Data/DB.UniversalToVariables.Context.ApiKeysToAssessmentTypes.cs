/*
 * Exposes stored procedures for universal packages, user settings, user directories, users and
 * groups, variables, API keys, Apk packages and assessment types as typed C# methods. The static
 * DB methods pass their arguments unchanged to Context.Default, and the synchronous ones that
 * return lists call ToList on the result. Each Context method pairs a procedure name string with
 * an argument set built by ArgFactory and hands both to an execute helper chosen by the result
 * shape: a scalar, nothing, one row, a table, or several result sets read in order. Most
 * operations come as a synchronous and an Async method that call the same procedure with the same
 * arguments, so a change to one should be mirrored in its twin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;

#nullable enable

namespace Privobex.AlreFen.Data;

public static partial class DB
{
    /// <summary>
    /// Only the asynchronous form of this lookup is declared here. Version_Text defaults to null
    /// and is passed on as given, so a caller that omits it sends a null version to the procedure.
    /// </summary>
    public static Task<IList<Tables.UniversalFeedPackageVersions_Extended>>
        Universal_GetPackageVersionsAsync ( int? Feed_Id, string? Group_Name, string? Package_Name, string? Version_Text = null ) => 
        Context.Default.Universal_GetPackageVersionsAsync(Feed_Id, Group_Name, Package_Name, Version_Text);

    /// <summary>
    /// The twenty arguments are forwarded by position, not by name, so their order here must match
    /// the Context signature exactly. Several neighbours share a type (four hash byte arrays, three
    /// DateTime? values, two long? counts), and swapping any such pair would still compile while
    /// storing values in the wrong columns. The nullable int result is returned as the Context
    /// method gives it.
    /// </summary>
    public static int? Universal_ImportPackageVersion ( int? Feed_Id, string PackageType_Name, string? PackageGroup_Name, string Package_Name, string Package_Version, string? Qualifier_Text, DateTime? Published_Date, long? Package_Size, long? Download_Count, DateTime? LastDownloaded_Date, YNIndicator? Cached_Indicator, YNIndicator? Listed_Indicator, VarBinaryInput Manifest_Bytes, byte[]? Hash_MD5_Bytes, byte[]? Hash_SHA1_Bytes, byte[]? Hash_SHA256_Bytes, byte[]? Hash_SHA512_Bytes, YNIndicator? Virtual_Indicator, DateTime? Constructed_Date, int? PackageName_Id = null ) => 
        Context.Default.Universal_ImportPackageVersion(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, Virtual_Indicator, Constructed_Date, PackageName_Id);

    /// <summary>
    /// Mirrors the synchronous import argument for argument, including the trailing optional
    /// PackageName_Id, so both forms call the procedure with the same values.
    /// </summary>
    public static Task<int?>
        Universal_ImportPackageVersionAsync ( int? Feed_Id, string PackageType_Name, string? PackageGroup_Name, string Package_Name, string Package_Version, string? Qualifier_Text, DateTime? Published_Date, long? Package_Size, long? Download_Count, DateTime? LastDownloaded_Date, YNIndicator? Cached_Indicator, YNIndicator? Listed_Indicator, VarBinaryInput Manifest_Bytes, byte[]? Hash_MD5_Bytes, byte[]? Hash_SHA1_Bytes, byte[]? Hash_SHA256_Bytes, byte[]? Hash_SHA512_Bytes, YNIndicator? Virtual_Indicator, DateTime? Constructed_Date, int? PackageName_Id = null ) => 
        Context.Default.Universal_ImportPackageVersionAsync(Feed_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text, Published_Date, Package_Size, Download_Count, LastDownloaded_Date, Cached_Indicator, Listed_Indicator, Manifest_Bytes, Hash_MD5_Bytes, Hash_SHA1_Bytes, Hash_SHA256_Bytes, Hash_SHA512_Bytes, Virtual_Indicator, Constructed_Date, PackageName_Id);

    /// <summary>
    /// Passes the three values through and returns nothing, so the caller gets no row count or
    /// other feedback from this call.
    /// </summary>
    public static void Universal_SetConstructed ( int? Feed_Id, int? PackageVersion_Id, DateTime? Constructed_Date ) => 
        Context.Default.Universal_SetConstructed(Feed_Id, PackageVersion_Id, Constructed_Date);

    /// <summary>
    /// Returns the Context task directly rather than awaiting it, so any exception surfaces when
    /// the caller awaits the returned task.
    /// </summary>
    public static Task
        Universal_SetConstructedAsync ( int? Feed_Id, int? PackageVersion_Id, DateTime? Constructed_Date ) => 
        Context.Default.Universal_SetConstructedAsync(Feed_Id, PackageVersion_Id, Constructed_Date);

    /// <summary>
    /// ToList enumerates the whole Context result during this call, so the caller receives a
    /// complete list rather than a sequence that is read later. A null User_Name is forwarded as
    /// null.
    /// </summary>
    public static IList<Tables.UserConfiguration> UserConfiguration_GetUserConfiguration ( string? User_Name = null ) => Context.Default.UserConfiguration_GetUserConfiguration(User_Name).ToList();

    /// <summary>
    /// The Context async method already yields an IList, so no ToList call is needed, unlike in the
    /// synchronous form above.
    /// </summary>
    public static Task<IList<Tables.UserConfiguration>>
        UserConfiguration_GetUserConfigurationAsync ( string? User_Name = null ) => 
        Context.Default.UserConfiguration_GetUserConfigurationAsync(User_Name);

    /// <summary>
    /// All three arguments, including the optional Value_Text, reach the procedure unchanged, and
    /// its nullable string result is returned as is.
    /// </summary>
    public static string? UserConfiguration_GetValue ( string User_Name, string Key_Name, string? Value_Text = null ) => 
        Context.Default.UserConfiguration_GetValue(User_Name, Key_Name, Value_Text);

    public static Task<string?>
        UserConfiguration_GetValueAsync ( string User_Name, string Key_Name, string? Value_Text = null ) => 
        Context.Default.UserConfiguration_GetValueAsync(User_Name, Key_Name, Value_Text);

    /// <summary>
    /// Value_Text defaults to null, so a call with only a user and key name sends a null value for
    /// that key.
    /// </summary>
    public static void UserConfiguration_SetValue ( string User_Name, string Key_Name, string? Value_Text = null ) => 
        Context.Default.UserConfiguration_SetValue(User_Name, Key_Name, Value_Text);

    public static Task
        UserConfiguration_SetValueAsync ( string User_Name, string Key_Name, string? Value_Text = null ) => 
        Context.Default.UserConfiguration_SetValueAsync(User_Name, Key_Name, Value_Text);

    /// <summary>
    /// The nullable int result is whatever the Context method returns. Enabled_Indicator and
    /// UserDirectory_Id both default to null and are forwarded as null when omitted.
    /// </summary>
    public static int? UserDirectories_CreateOrUpdateDirectory ( string UserDirectory_Name, string UserDirectory_Configuration, YNIndicator? Enabled_Indicator = null, int? UserDirectory_Id = null ) => 
        Context.Default.UserDirectories_CreateOrUpdateDirectory(UserDirectory_Name, UserDirectory_Configuration, Enabled_Indicator, UserDirectory_Id);

    public static Task<int?>
        UserDirectories_CreateOrUpdateDirectoryAsync ( string UserDirectory_Name, string UserDirectory_Configuration, YNIndicator? Enabled_Indicator = null, int? UserDirectory_Id = null ) => 
        Context.Default.UserDirectories_CreateOrUpdateDirectoryAsync(UserDirectory_Name, UserDirectory_Configuration, Enabled_Indicator, UserDirectory_Id);

    /// <summary>
    /// Forwards the possibly null identifier and returns nothing, so the caller cannot tell from
    /// this call whether a row was affected.
    /// </summary>
    public static void UserDirectories_DeleteDirectory ( int? UserDirectory_Id ) => Context.Default.UserDirectories_DeleteDirectory(UserDirectory_Id);

    public static Task
        UserDirectories_DeleteDirectoryAsync ( int? UserDirectory_Id ) => 
        Context.Default.UserDirectories_DeleteDirectoryAsync(UserDirectory_Id);

    /// <summary>
    /// Takes no arguments and copies the whole Context result into a list with ToList before
    /// returning.
    /// </summary>
    public static IList<Tables.UserDirectories> UserDirectories_GetDirectories () => Context.Default.UserDirectories_GetDirectories().ToList();

    public static Task<IList<Tables.UserDirectories>>
        UserDirectories_GetDirectoriesAsync () => 
        Context.Default.UserDirectories_GetDirectoriesAsync();

    /// <summary>
    /// Both arguments are nullable and are passed through as given, with no check on this side.
    /// </summary>
    public static void UserDirectories_SetEnabled ( int? UserDirectory_Id, YNIndicator? Enabled_Indicator ) => 
        Context.Default.UserDirectories_SetEnabled(UserDirectory_Id, Enabled_Indicator);

    public static Task
        UserDirectories_SetEnabledAsync ( int? UserDirectory_Id, YNIndicator? Enabled_Indicator ) => 
        Context.Default.UserDirectories_SetEnabledAsync(UserDirectory_Id, Enabled_Indicator);

    /// <summary>
    /// Forwards the group name and returns nothing.
    /// </summary>
    public static void Users_CreateGroup ( string Group_Name ) => Context.Default.Users_CreateGroup(Group_Name);

    public static Task
        Users_CreateGroupAsync ( string Group_Name ) => 
        Context.Default.Users_CreateGroupAsync(Group_Name);

    /// <summary>
    /// Groups_Xml is passed as a plain string and is neither parsed nor checked here, so its format
    /// is left entirely to the procedure.
    /// </summary>
    public static void Users_CreateOrUpdateUser ( string User_Name, string? Display_Name, string? Email_Address, string? Groups_Xml ) => 
        Context.Default.Users_CreateOrUpdateUser(User_Name, Display_Name, Email_Address, Groups_Xml);

    public static Task
        Users_CreateOrUpdateUserAsync ( string User_Name, string? Display_Name, string? Email_Address, string? Groups_Xml ) => 
        Context.Default.Users_CreateOrUpdateUserAsync(User_Name, Display_Name, Email_Address, Groups_Xml);

    /// <summary>
    /// Forwards the group name and returns nothing, like the user deletion below.
    /// </summary>
    public static void Users_DeleteGroup ( string Group_Name ) => Context.Default.Users_DeleteGroup(Group_Name);

    public static Task
        Users_DeleteGroupAsync ( string Group_Name ) => 
        Context.Default.Users_DeleteGroupAsync(Group_Name);

    public static void Users_DeleteUser ( string User_Name ) => Context.Default.Users_DeleteUser(User_Name);

    public static Task
        Users_DeleteUserAsync ( string User_Name ) => 
        Context.Default.Users_DeleteUserAsync(User_Name);

    /// <summary>
    /// ToList reads every group row during this call before the list is returned.
    /// </summary>
    public static IList<Tables.Groups> Users_GetGroups () => Context.Default.Users_GetGroups().ToList();

    public static Task<IList<Tables.Groups>>
        Users_GetGroupsAsync () => 
        Context.Default.Users_GetGroupsAsync();

    /// <summary>
    /// User_Name is optional and forwarded as null when omitted. The result is copied into a list
    /// before it is returned.
    /// </summary>
    public static IList<Tables.UserGroups> Users_GetUserGroups ( string? User_Name = null ) => Context.Default.Users_GetUserGroups(User_Name).ToList();

    public static Task<IList<Tables.UserGroups>>
        Users_GetUserGroupsAsync ( string? User_Name = null ) => 
        Context.Default.Users_GetUserGroupsAsync(User_Name);

    /// <summary>
    /// Uses the same pattern as the group lookup above: an optional user name goes through
    /// unchanged and the rows are copied into a list.
    /// </summary>
    public static IList<Tables.Users> Users_GetUsers ( string? User_Name = null ) => Context.Default.Users_GetUsers(User_Name).ToList();

    public static Task<IList<Tables.Users>>
        Users_GetUsersAsync ( string? User_Name = null ) => 
        Context.Default.Users_GetUsersAsync(User_Name);

    /// <summary>
    /// Group_Name is required here, and the matching user rows are copied into a list with ToList.
    /// </summary>
    public static IList<Tables.Users> Users_GetUsersInGroup ( string Group_Name ) => Context.Default.Users_GetUsersInGroup(Group_Name).ToList();

    public static Task<IList<Tables.Users>>
        Users_GetUsersInGroupAsync ( string Group_Name ) => 
        Context.Default.Users_GetUsersInGroupAsync(Group_Name);

    /// <summary>
    /// Password_Bytes and Salt_Bytes are forwarded exactly as received, so any hashing or salting
    /// must already be done by the caller before this call.
    /// </summary>
    public static void Users_SetPassword ( string User_Name, byte[]? Password_Bytes, byte[]? Salt_Bytes ) => 
        Context.Default.Users_SetPassword(User_Name, Password_Bytes, Salt_Bytes);

    public static Task
        Users_SetPasswordAsync ( string User_Name, byte[]? Password_Bytes, byte[]? Salt_Bytes ) => 
        Context.Default.Users_SetPasswordAsync(User_Name, Password_Bytes, Salt_Bytes);

    /// <summary>
    /// Variable_Value goes through as a VarBinaryInput and ValueType_Code as a string, both
    /// unchanged. The four trailing optional arguments default to null, and the nullable int result
    /// comes straight from the Context method.
    /// </summary>
    public static int? Variables_CreateOrUpdateVariable ( string Variable_Name, string ValueType_Code, VarBinaryInput Variable_Value, int? Feed_Id = null, YNIndicator? Sensitive_Indicator = null, YNIndicator? EvaluateVariables_Indicator = null, int? Variable_Id = null ) => 
        Context.Default.Variables_CreateOrUpdateVariable(Variable_Name, ValueType_Code, Variable_Value, Feed_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id);

    public static Task<int?>
        Variables_CreateOrUpdateVariableAsync ( string Variable_Name, string ValueType_Code, VarBinaryInput Variable_Value, int? Feed_Id = null, YNIndicator? Sensitive_Indicator = null, YNIndicator? EvaluateVariables_Indicator = null, int? Variable_Id = null ) => 
        Context.Default.Variables_CreateOrUpdateVariableAsync(Variable_Name, ValueType_Code, Variable_Value, Feed_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id);

    /// <summary>
    /// Forwards the identifier and returns nothing.
    /// </summary>
    public static void Variables_DeleteVariable ( int? Variable_Id ) => Context.Default.Variables_DeleteVariable(Variable_Id);

    public static Task
        Variables_DeleteVariableAsync ( int? Variable_Id ) => 
        Context.Default.Variables_DeleteVariableAsync(Variable_Id);

    /// <summary>
    /// Returns a single nullable row, so no ToList is involved, and callers must handle a null
    /// result.
    /// </summary>
    public static Tables.Variables? Variables_GetVariable ( int? Variable_Id ) => Context.Default.Variables_GetVariable(Variable_Id);

    public static Task<Tables.Variables?>
        Variables_GetVariableAsync ( int? Variable_Id ) => 
        Context.Default.Variables_GetVariableAsync(Variable_Id);

    /// <summary>
    /// Copies every variable row into a list with ToList before returning it.
    /// </summary>
    public static IList<Tables.Variables> Variables_GetVariables () => Context.Default.Variables_GetVariables().ToList();

    public static Task<IList<Tables.Variables>>
        Variables_GetVariablesAsync () => 
        Context.Default.Variables_GetVariablesAsync();


    public sealed partial class Context : AlreFenDatabaseContext
    {
        /// <summary>
        /// Takes no arguments and relies on the base class's parameterless constructor. The
        /// instance behind Context.Default is not created here.
        /// </summary>
        public Context()
        {
        }

        /// <summary>
        /// Passes keepConnection through to the base class.
        /// </summary>
        public Context(bool keepConnection)
            : base(keepConnection)
        {
        }

        /// <summary>
        /// The generic parameter lets any sequence of IApiKeyTaskEntry implementations be passed as
        /// the task table without converting it first. ExecuteScalar returns the procedure's scalar
        /// as int?. The final argument 7 is passed the same way in the async twin, so the two
        /// should be kept in step.
        /// </summary>
        public int? ApiKeys_CreateOrUpdateApiKey<TApiKeyTaskEntry> ( string ApiKey_Text, string? ApiKey_Description, string? ApiKey_Configuration, string? ApiKey_Name, IEnumerable<TApiKeyTaskEntry>? ApiKeyTasks_Table, DateTime? Expiration_Date, byte[]? ApiKey_Bytes, int? ApiKey_Id ) where TApiKeyTaskEntry : TableTypes.IApiKeyTaskEntry => 
            ExecuteScalar<int?>("ApiKeys_CreateOrUpdateApiKey", ArgFactory.ApiKeys_CreateOrUpdateApiKey(ApiKey_Text, ApiKey_Description, ApiKey_Configuration, ApiKey_Name, ApiKeyTasks_Table, Expiration_Date, ApiKey_Bytes, ApiKey_Id), 7);

        /// <summary>
        /// Builds its arguments with the same ArgFactory call and passes the same trailing 7 as the
        /// synchronous form.
        /// </summary>
        public Task<int?> ApiKeys_CreateOrUpdateApiKeyAsync<TApiKeyTaskEntry> ( string ApiKey_Text, string? ApiKey_Description, string? ApiKey_Configuration, string? ApiKey_Name, IEnumerable<TApiKeyTaskEntry>? ApiKeyTasks_Table, DateTime? Expiration_Date, byte[]? ApiKey_Bytes, int? ApiKey_Id ) where TApiKeyTaskEntry : TableTypes.IApiKeyTaskEntry => 
            ExecuteScalarAsync<int?>("ApiKeys_CreateOrUpdateApiKey", ArgFactory.ApiKeys_CreateOrUpdateApiKey(ApiKey_Text, ApiKey_Description, ApiKey_Configuration, ApiKey_Name, ApiKeyTasks_Table, Expiration_Date, ApiKey_Bytes, ApiKey_Id), 7);

        /// <summary>
        /// ExecuteNonQuery is used because the caller expects no rows or scalar back.
        /// </summary>
        public void ApiKeys_DeleteApiKey ( int? ApiKey_Id ) => 
            ExecuteNonQuery("ApiKeys_DeleteApiKey", ArgFactory.ApiKeys_DeleteApiKey(ApiKey_Id));

        public Task ApiKeys_DeleteApiKeyAsync ( int? ApiKey_Id ) => 
            ExecuteNonQueryAsync("ApiKeys_DeleteApiKey", ArgFactory.ApiKeys_DeleteApiKey(ApiKey_Id));

        /// <summary>
        /// ExecuteRow maps one row to ApiKeyAccessLogs, and the return type is nullable, so callers
        /// must be ready for null.
        /// </summary>
        public Tables.ApiKeyAccessLogs? ApiKeys_GetAccessLog ( int? ApiKeyAccessLog_Id ) => 
            ExecuteRow<Tables.ApiKeyAccessLogs>("ApiKeys_GetAccessLog", ArgFactory.ApiKeys_GetAccessLog(ApiKeyAccessLog_Id));

        public Task<Tables.ApiKeyAccessLogs?> ApiKeys_GetAccessLogAsync ( int? ApiKeyAccessLog_Id ) => 
            ExecuteRowAsync<Tables.ApiKeyAccessLogs>("ApiKeys_GetAccessLog", ArgFactory.ApiKeys_GetAccessLog(ApiKeyAccessLog_Id));

        /// <summary>
        /// The synchronous form hands back the IEnumerable from EnumerateTable, while the async
        /// form returns an IList from ExecuteTableAsync. The DB wrappers above call ToList on such
        /// results for this reason.
        /// </summary>
        public IEnumerable<Tables.ApiKeyAccessLogs> ApiKeys_GetAccessLogs ( int? ApiKey_Id, int? Log_Count ) => 
            EnumerateTable<Tables.ApiKeyAccessLogs>("ApiKeys_GetAccessLogs", ArgFactory.ApiKeys_GetAccessLogs(ApiKey_Id, Log_Count));

        public Task<IList<Tables.ApiKeyAccessLogs>> ApiKeys_GetAccessLogsAsync ( int? ApiKey_Id, int? Log_Count ) => 
            ExecuteTableAsync<Tables.ApiKeyAccessLogs>("ApiKeys_GetAccessLogs", ArgFactory.ApiKeys_GetAccessLogs(ApiKey_Id, Log_Count));

        public Tables.ApiKeys? ApiKeys_GetApiKey ( int? ApiKey_Id ) => 
            ExecuteRow<Tables.ApiKeys>("ApiKeys_GetApiKey", ArgFactory.ApiKeys_GetApiKey(ApiKey_Id));

        public Task<Tables.ApiKeys?> ApiKeys_GetApiKeyAsync ( int? ApiKey_Id ) => 
            ExecuteRowAsync<Tables.ApiKeys>("ApiKeys_GetApiKey", ArgFactory.ApiKeys_GetApiKey(ApiKey_Id));

        /// <summary>
        /// Both arguments are optional, so a caller may supply the text form, the byte form, or
        /// both. Whatever is given reaches ArgFactory unchanged.
        /// </summary>
        public Tables.ApiKeys? ApiKeys_GetApiKeyByKey ( string? ApiKey_Text = null, byte[]? ApiKey_Bytes = null ) => 
            ExecuteRow<Tables.ApiKeys>("ApiKeys_GetApiKeyByKey", ArgFactory.ApiKeys_GetApiKeyByKey(ApiKey_Text, ApiKey_Bytes));

        public Task<Tables.ApiKeys?> ApiKeys_GetApiKeyByKeyAsync ( string? ApiKey_Text = null, byte[]? ApiKey_Bytes = null ) => 
            ExecuteRowAsync<Tables.ApiKeys>("ApiKeys_GetApiKeyByKey", ArgFactory.ApiKeys_GetApiKeyByKey(ApiKey_Text, ApiKey_Bytes));

        /// <summary>
        /// Calls one procedure that returns two result sets and reads both from a single data
        /// reader, instead of making two separate calls.
        /// </summary>
        public Outputs.ApiKeys_GetApiKeys ApiKeys_GetApiKeys ()
        {
            // Keeps the argument set in a local because CopyOutputValues needs it once the reading
            // is done.
            var args = ArgFactory.ApiKeys_GetApiKeys();
            // MultiResult asks Execute for a reader over several result sets. The using statement
            // disposes the reader when the method exits, including when reading fails.
            using var rdr = (IDbDataResult)Execute("ApiKeys_GetApiKeys", args, DatabaseCommandReturnType.MultiResult);
            // ReadAndAdvance is called once per result set, so the API keys must be the
            // procedure's first result set and the tasks its second. Reversing these two reads
            // would map each set to the wrong row type.
            var ApiKeys = ReadAndAdvance<Tables.ApiKeys>(rdr);
            var ApiKeyTasks = ReadAndAdvance<Tables.ApiKeyTasks>(rdr);
            // Runs only after both result sets have been read, at the point where the reader has
            // been consumed and output values can be copied back into args.
            rdr.CopyOutputValues(args);
            // Returns both lists together in a single Outputs object.
            return new () { ApiKeys = ApiKeys, ApiKeyTasks = ApiKeyTasks };
        }

        /// <summary>
        /// Performs the same read sequence as ApiKeys_GetApiKeys, awaiting each step in turn.
        /// </summary>
        public async Task<Outputs.ApiKeys_GetApiKeys> ApiKeys_GetApiKeysAsync ()
        {
            var args = ArgFactory.ApiKeys_GetApiKeys();
            // ConfigureAwait(false) on this await and the two below means the rest of the method
            // does not need to run on the caller's synchronization context.
            using var rdr = (IDbDataResult)await ExecuteAsync("ApiKeys_GetApiKeys", args, DatabaseCommandReturnType.MultiResult).ConfigureAwait(false);
            // The result sets are read in the same order as in the synchronous form, keys first
            // and tasks second, and each read must finish before the next starts because both
            // share the one reader.
            var ApiKeys = await ReadAndAdvanceAsync<Tables.ApiKeys>(rdr).ConfigureAwait(false);
            var ApiKeyTasks = await ReadAndAdvanceAsync<Tables.ApiKeyTasks>(rdr).ConfigureAwait(false);
            rdr.CopyOutputValues(args);
            return new () { ApiKeys = ApiKeys, ApiKeyTasks = ApiKeyTasks };
        }

        /// <summary>
        /// Returns the tasks for a single key through EnumerateTable. The async form returns them
        /// as an IList instead.
        /// </summary>
        public IEnumerable<Tables.ApiKeyTasks> ApiKeys_GetApiKeyTasks ( int? ApiKey_Id ) => 
            EnumerateTable<Tables.ApiKeyTasks>("ApiKeys_GetApiKeyTasks", ArgFactory.ApiKeys_GetApiKeyTasks(ApiKey_Id));

        public Task<IList<Tables.ApiKeyTasks>> ApiKeys_GetApiKeyTasksAsync ( int? ApiKey_Id ) => 
            ExecuteTableAsync<Tables.ApiKeyTasks>("ApiKeys_GetApiKeyTasks", ArgFactory.ApiKeys_GetApiKeyTasks(ApiKey_Id));

        /// <summary>
        /// Request_Body and Response_Body are passed as VarBinaryInput, and every field, including
        /// the address and status code, is forwarded without validation.
        /// </summary>
        public void ApiKeys_LogRequest ( string ApiKey_Text, DateTime? Request_Date, string Request_Url, string Request_Method, string Request_Ip_Address, int? Response_StatusCode, VarBinaryInput Request_Body, VarBinaryInput Response_Body ) => 
            ExecuteNonQuery("ApiKeys_LogRequest", ArgFactory.ApiKeys_LogRequest(ApiKey_Text, Request_Date, Request_Url, Request_Method, Request_Ip_Address, Response_StatusCode, Request_Body, Response_Body));

        public Task ApiKeys_LogRequestAsync ( string ApiKey_Text, DateTime? Request_Date, string Request_Url, string Request_Method, string Request_Ip_Address, int? Response_StatusCode, VarBinaryInput Request_Body, VarBinaryInput Response_Body ) => 
            ExecuteNonQueryAsync("ApiKeys_LogRequest", ArgFactory.ApiKeys_LogRequest(ApiKey_Text, Request_Date, Request_Url, Request_Method, Request_Ip_Address, Response_StatusCode, Request_Body, Response_Body));

        /// <summary>
        /// Forwards the checksum bytes as given, and the call returns nothing.
        /// </summary>
        public void Apk_CreateOrUpdatePackageVersion ( int? Feed_Id, int? PackageVersion_Id, byte[]? Checksum_Bytes ) => 
            ExecuteNonQuery("Apk_CreateOrUpdatePackageVersion", ArgFactory.Apk_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Checksum_Bytes));

        public Task Apk_CreateOrUpdatePackageVersionAsync ( int? Feed_Id, int? PackageVersion_Id, byte[]? Checksum_Bytes ) => 
            ExecuteNonQueryAsync("Apk_CreateOrUpdatePackageVersion", ArgFactory.Apk_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Checksum_Bytes));

        /// <summary>
        /// StableOnly_Indicator and SearchTerm_Text default to null. When omitted they are sent as
        /// null rather than as an empty filter.
        /// </summary>
        public IEnumerable<Tables.ApkFeedPackageVersions_Extended> Apk_GetLatestPackageVersions ( int? Feed_Id, YNIndicator? StableOnly_Indicator = null, string? SearchTerm_Text = null ) => 
            EnumerateTable<Tables.ApkFeedPackageVersions_Extended>("Apk_GetLatestPackageVersions", ArgFactory.Apk_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text));

        public Task<IList<Tables.ApkFeedPackageVersions_Extended>> Apk_GetLatestPackageVersionsAsync ( int? Feed_Id, YNIndicator? StableOnly_Indicator = null, string? SearchTerm_Text = null ) => 
            ExecuteTableAsync<Tables.ApkFeedPackageVersions_Extended>("Apk_GetLatestPackageVersions", ArgFactory.Apk_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text));

        /// <summary>
        /// Although this is a lookup by file name, it returns a sequence rather than a single row,
        /// so callers must be ready for zero or several matches.
        /// </summary>
        public IEnumerable<Tables.ApkFeedPackageVersions_Extended> Apk_GetPackageFromFileName ( int? Feed_Id, string FileName_Text ) => 
            EnumerateTable<Tables.ApkFeedPackageVersions_Extended>("Apk_GetPackageFromFileName", ArgFactory.Apk_GetPackageFromFileName(Feed_Id, FileName_Text));

        public Task<IList<Tables.ApkFeedPackageVersions_Extended>> Apk_GetPackageFromFileNameAsync ( int? Feed_Id, string FileName_Text ) => 
            ExecuteTableAsync<Tables.ApkFeedPackageVersions_Extended>("Apk_GetPackageFromFileName", ArgFactory.Apk_GetPackageFromFileName(Feed_Id, FileName_Text));

        /// <summary>
        /// Takes a version identifier plus optional name parts. All of them are passed together,
        /// and the single nullable row that results is returned as is.
        /// </summary>
        public Tables.ApkFeedPackageVersions_Extended? Apk_GetPackageVersion ( int? Feed_Id, int? PackageVersion_Id, string? PackageType_Name = null, string? PackageGroup_Name = null, string? Package_Name = null, string? Package_Version = null, string? Qualifier_Text = null ) => 
            ExecuteRow<Tables.ApkFeedPackageVersions_Extended>("Apk_GetPackageVersion", ArgFactory.Apk_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));

        public Task<Tables.ApkFeedPackageVersions_Extended?> Apk_GetPackageVersionAsync ( int? Feed_Id, int? PackageVersion_Id, string? PackageType_Name = null, string? PackageGroup_Name = null, string? Package_Name = null, string? Package_Version = null, string? Qualifier_Text = null ) => 
            ExecuteRowAsync<Tables.ApkFeedPackageVersions_Extended>("Apk_GetPackageVersion", ArgFactory.Apk_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text));

        /// <summary>
        /// Every filter after Feed_Id is optional and is forwarded as null when the caller omits
        /// it.
        /// </summary>
        public IEnumerable<Tables.ApkFeedPackageVersions_Extended> Apk_GetPackageVersions ( int? Feed_Id, int? PackageName_Id = null, string? PackageType_Name = null, string? PackageGroup_Name = null, string? Package_Name = null ) => 
            EnumerateTable<Tables.ApkFeedPackageVersions_Extended>("Apk_GetPackageVersions", ArgFactory.Apk_GetPackageVersions(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name));

        public Task<IList<Tables.ApkFeedPackageVersions_Extended>> Apk_GetPackageVersionsAsync ( int? Feed_Id, int? PackageName_Id = null, string? PackageType_Name = null, string? PackageGroup_Name = null, string? Package_Name = null ) => 
            ExecuteTableAsync<Tables.ApkFeedPackageVersions_Extended>("Apk_GetPackageVersions", ArgFactory.Apk_GetPackageVersions(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name));

        /// <summary>
        /// Qualifier_Text is required, and the matching rows come back through EnumerateTable.
        /// </summary>
        public IEnumerable<Tables.ApkFeedPackageVersions_Extended> Apk_GetPackageVersionsByQualifier ( int? Feed_Id, string Qualifier_Text ) => 
            EnumerateTable<Tables.ApkFeedPackageVersions_Extended>("Apk_GetPackageVersionsByQualifier", ArgFactory.Apk_GetPackageVersionsByQualifier(Feed_Id, Qualifier_Text));

        public Task<IList<Tables.ApkFeedPackageVersions_Extended>> Apk_GetPackageVersionsByQualifierAsync ( int? Feed_Id, string Qualifier_Text ) => 
            ExecuteTableAsync<Tables.ApkFeedPackageVersions_Extended>("Apk_GetPackageVersionsByQualifier", ArgFactory.Apk_GetPackageVersionsByQualifier(Feed_Id, Qualifier_Text));

        /// <summary>
        /// Only a synchronous form is declared for this procedure. AutoAssess_CVSS_Range is passed
        /// as a plain string and is not parsed here, and AssessmentType_Id defaults to null.
        /// </summary>
        public void AssessmentTypes_CreateOrUpdateAssessmentType ( string AssessmentType_Name, YNIndicator? BlockDownload_Indicator, int? Expiration_Days, string? Severity_Code, int? Custom_Color, string? AutoAssess_CVSS_Range, int? AssessmentType_Id = null ) => 
            ExecuteNonQuery("AssessmentTypes_CreateOrUpdateAssessmentType", ArgFactory.AssessmentTypes_CreateOrUpdateAssessmentType(AssessmentType_Name, BlockDownload_Indicator, Expiration_Days, Severity_Code, Custom_Color, AutoAssess_CVSS_Range, AssessmentType_Id));
    }
}
