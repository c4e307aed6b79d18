using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.AlreFen.Data;

/// <summary>
/// Provides methods for executing database functions and procedures.
/// </summary>
public static partial class DB
{
    /// <summary>
    /// [API Keys] Creates or updates an API Key, optionally replacing all associated tasks
    /// </summary>
    /// <param name="ApiKey_Text">Secret text for accessing AlreFen</param>
    /// <param name="ApiKey_Description">Admin/end-user facing description</param>
    /// <param name="ApiKey_Configuration">Additional configuration options</param>
    /// <param name="ApiKey_Name">Display name used by administrators</param>
    /// <param name="ApiKeyTasks_Table">Provides task/scope mappings for the API Key</param>
    /// <param name="Expiration_Date">The date that this key will expire</param>
    /// <param name="ApiKey_Bytes">Bytes for accessing AlreFen. Cannot be used with ApiKey_Text</param>
    /// <param name="ApiKey_Id">INPUT-ONLY; when specified, updates an existing API key</param>
    /// <returns>API Key Id</returns>
    public static int? ApiKeys_CreateOrUpdateApiKey<TApiKeyTaskEntry>(string ApiKey_Text, string ApiKey_Description, string ApiKey_Configuration, string ApiKey_Name, IEnumerable<TApiKeyTaskEntry> ApiKeyTasks_Table, DateTime? Expiration_Date, byte[] ApiKey_Bytes, int? ApiKey_Id)
        where TApiKeyTaskEntry : TableTypes.IApiKeyTaskEntry
    {
        // The task entries go to the context as a sequence whose elements meet
        // TableTypes.IApiKeyTaskEntry, so any caller type that implements it can be sent without
        // copying into a fixed type. A null ApiKey_Id selects create, and a value selects update
        // of that key.
        return DB.Context.Default.ApiKeys_CreateOrUpdateApiKey(ApiKey_Text, ApiKey_Description, ApiKey_Configuration, ApiKey_Name, ApiKeyTasks_Table, Expiration_Date, ApiKey_Bytes, ApiKey_Id);
    }
    /// <summary>
    /// [API Keys] Creates or updates an API Key, optionally replacing all associated tasks
    /// </summary>
    /// <param name="ApiKey_Text">Secret text for accessing AlreFen</param>
    /// <param name="ApiKey_Description">Admin/end-user facing description</param>
    /// <param name="ApiKey_Configuration">Additional configuration options</param>
    /// <param name="ApiKey_Name">Display name used by administrators</param>
    /// <param name="ApiKeyTasks_Table">Provides task/scope mappings for the API Key</param>
    /// <param name="Expiration_Date">The date that this key will expire</param>
    /// <param name="ApiKey_Bytes">Bytes for accessing AlreFen. Cannot be used with ApiKey_Text</param>
    /// <param name="ApiKey_Id">INPUT-ONLY; when specified, updates an existing API key</param>
    /// <returns>API Key Id</returns>
    public static Task<int?> ApiKeys_CreateOrUpdateApiKeyAsync<TApiKeyTaskEntry>(string ApiKey_Text, string ApiKey_Description, string ApiKey_Configuration, string ApiKey_Name, IEnumerable<TApiKeyTaskEntry> ApiKeyTasks_Table, DateTime? Expiration_Date, byte[] ApiKey_Bytes, int? ApiKey_Id)
        where TApiKeyTaskEntry : TableTypes.IApiKeyTaskEntry
    {
        // The context's task is returned without an await, so errors are raised when the caller
        // awaits it, not here.
        return DB.Context.Default.ApiKeys_CreateOrUpdateApiKeyAsync(ApiKey_Text, ApiKey_Description, ApiKey_Configuration, ApiKey_Name, ApiKeyTasks_Table, Expiration_Date, ApiKey_Bytes, ApiKey_Id);
    }
    /// <summary>
    /// [API Keys] Deletes an API Key by id
    /// </summary>
    /// <param name="ApiKey_Id"></param>
    public static void ApiKeys_DeleteApiKey(
        int? ApiKey_Id
    )
    {
        DB.Context.Default.ApiKeys_DeleteApiKey(ApiKey_Id);
    }
    /// <summary>
    /// [API Keys] Deletes an API Key by id
    /// </summary>
    /// <param name="ApiKey_Id"></param>
    public static Task ApiKeys_DeleteApiKeyAsync(
        int? ApiKey_Id
    )
    {
        return DB.Context.Default.ApiKeys_DeleteApiKeyAsync(ApiKey_Id);
    }
    /// <summary>
    /// [API Keys] Gets an API_KeyAccessLogs_Table record by Id
    /// </summary>
    /// <param name="ApiKeyAccessLog_Id">INPUT-ONLY; the primary key for API_KeyAccessLogs_Table records</param>
    /// <returns>DataTable_Record</returns>
    public static Tables.ApiKeyAccessLogs ApiKeys_GetAccessLog(int? ApiKeyAccessLog_Id)
    {
        return DB.Context.Default.ApiKeys_GetAccessLog(ApiKeyAccessLog_Id);
    }
    /// <summary>
    /// [API Keys] Gets an API_KeyAccessLogs_Table record by Id
    /// </summary>
    /// <param name="ApiKeyAccessLog_Id">INPUT-ONLY; the primary key for API_KeyAccessLogs_Table records</param>
    /// <returns>DataTable_Record</returns>
    public static Task<Tables.ApiKeyAccessLogs> ApiKeys_GetAccessLogAsync(int? ApiKeyAccessLog_Id)
    {
        return DB.Context.Default.ApiKeys_GetAccessLogAsync(ApiKeyAccessLog_Id);
    }
    /// <summary>
    /// [API Keys] Enumerates API_KeyAccessLogs_Table records
    /// </summary>
    /// <param name="ApiKey_Id">INPUT-ONLY; the primary key for ApiKeys_Table records</param>
    /// <param name="Log_Count">(optional) The number of log records to return</param>
    /// <returns>DataTable_Records</returns>
    public static IList<Tables.ApiKeyAccessLogs> ApiKeys_GetAccessLogs(
        int? ApiKey_Id,
        int? Log_Count
    )
    {
        // ToList forces the rows to be read here, so the caller gets a list it can walk more than
        // once, and any read error shows up at this call instead of later during enumeration.
        return DB.Context.Default.ApiKeys_GetAccessLogs(ApiKey_Id, Log_Count).ToList();
    }
    /// <summary>
    /// [API Keys] Enumerates API_KeyAccessLogs_Table records
    /// </summary>
    /// <param name="ApiKey_Id">INPUT-ONLY; the primary key for ApiKeys_Table records</param>
    /// <param name="Log_Count">(optional) The number of log records to return</param>
    /// <returns>DataTable_Records</returns>
    public static Task<IList<Tables.ApiKeyAccessLogs>> ApiKeys_GetAccessLogsAsync(
        int? ApiKey_Id,
        int? Log_Count
    )
    {
        // The context's task is returned as is, with no await, so this method adds no state
        // machine and a failure only surfaces when the caller awaits. Unlike the synchronous form,
        // there is no ToList here because the result is already typed as IList.
        return DB.Context.Default.ApiKeys_GetAccessLogsAsync(ApiKey_Id, Log_Count);
    }
    /// <summary>
    /// [API Keys] Gets an API_KeysDataTable record by Id
    /// </summary>
    /// <param name="ApiKey_Id">INPUT-ONLY; the primary key for ApiKeys_Table records</param>
    /// <returns>DataTable_Record</returns>
    public static Tables.ApiKeys ApiKeys_GetApiKey(
        int? ApiKey_Id
    )
    {
        return DB.Context.Default.ApiKeys_GetApiKey(ApiKey_Id);
    }
    /// <summary>
    /// [API Keys] Gets an API_KeysDataTable record by Id
    /// </summary>
    /// <param name="ApiKey_Id">INPUT-ONLY; the primary key for ApiKeys_Table records</param>
    /// <returns>DataTable_Record</returns>
    public static Task<Tables.ApiKeys> ApiKeys_GetApiKeyAsync(
        int? ApiKey_Id
    )
    {
        return DB.Context.Default.ApiKeys_GetApiKeyAsync(ApiKey_Id);
    }
    /// <summary>
    /// [API Keys] Gets an ApiKeysDataTable record by ApiKeyText
    /// </summary>
    /// <param name="ApiKey_Text">INPUT-ONLY; secret text for accessing AlreFen</param>
    /// <returns>DataTable_Record</returns>
    public static Tables.ApiKeys ApiKeys_GetApiKeyByKey(
        string ApiKey_Text = null,
        byte[] ApiKey_Bytes = null
    )
    {
        // Both key forms default to null, so a caller passes whichever one it holds. The pair goes
        // through unchanged, and the context decides how a call with both or neither is handled.
        return DB.Context.Default.ApiKeys_GetApiKeyByKey(ApiKey_Text, ApiKey_Bytes);
    }
    /// <summary>
    /// [API Keys] Gets an ApiKeysDataTable record by ApiKeyText
    /// </summary>
    /// <param name="ApiKey_Text">INPUT-ONLY; secret text for accessing AlreFen</param>
    /// <returns>DataTable_Record</returns>
    public static Task<Tables.ApiKeys> ApiKeys_GetApiKeyByKeyAsync(
        string ApiKey_Text = null,
        byte[] ApiKey_Bytes = null
    )
    {
        // The text and byte key forms are passed through as given. Errors appear when the returned
        // task is awaited.
        return DB.Context.Default.ApiKeys_GetApiKeyByKeyAsync(ApiKey_Text, ApiKey_Bytes);
    }
    /// <summary>
    /// [API Keys] Enumerates API_KeysDataTable records
    /// </summary>
    /// <returns>DataTable_Records</returns>
    public static DB.Outputs.ApiKeys_GetApiKeys ApiKeys_GetApiKeys()
    {
        // The result is the Outputs type, not a list, and is returned without ToList.
        return DB.Context.Default.ApiKeys_GetApiKeys();
    }
    /// <summary>
    /// [API Keys] Enumerates API_KeysDataTable records
    /// </summary>
    /// <returns>DataTable_Records</returns>
    public static Task<DB.Outputs.ApiKeys_GetApiKeys> ApiKeys_GetApiKeysAsync()
    {
        return DB.Context.Default.ApiKeys_GetApiKeysAsync();
    }
    /// <summary>
    /// [API Keys] Enumerates API_KeyTasksDataTable records
    /// </summary>
    /// <param name="ApiKey_Id">INPUT-ONLY; the primary key for ApiKeys_Table records</param>
    /// <returns>DataTable_Records</returns>
    public static IList<Tables.ApiKeyTasks> ApiKeys_GetApiKeyTasks(
        int? ApiKey_Id
    )
    {
        // ToList reads every task row before returning, so the list stays usable after the reader
        // is gone.
        return DB.Context.Default.ApiKeys_GetApiKeyTasks(ApiKey_Id).ToList();
    }
    /// <summary>
    /// [API Keys] Enumerates API_KeyTasksDataTable records
    /// </summary>
    /// <param name="ApiKey_Id">INPUT-ONLY; the primary key for ApiKeys_Table records</param>
    /// <returns>DataTable_Records</returns>
    public static Task<IList<Tables.ApiKeyTasks>> ApiKeys_GetApiKeyTasksAsync(
        int? ApiKey_Id
    )
    {
        return DB.Context.Default.ApiKeys_GetApiKeyTasksAsync(ApiKey_Id);
    }
    /// <summary>
    /// [API Keys] Logs API Key access
    /// </summary>
    /// <param name="ApiKey_Text">The key that was used in the request</param>
    /// <param name="Request_Date">The time of the request</param>
    /// <param name="Request_Url">The URL requested</param>
    /// <param name="Request_Method">The HTTP method</param>
    /// <param name="Request_Ip_Address">The IP address from the request</param>
    /// <param name="Response_StatusCode">(optional) Http status code</param>
    /// <param name="Request_Body">(optional) Portion of the request body, if loggable</param>
    /// <param name="Response_Body">(optional) Portion of the response body, if loggable</param>
    public static void ApiKeys_LogRequest(
        string ApiKey_Text,
        DateTime? Request_Date,
        string Request_Url,
        string Request_Method,
        string Request_Ip_Address,
        int? Response_StatusCode,
        VarBinaryInput Request_Body,
        VarBinaryInput Response_Body
    )
    {
        // Both bodies are VarBinaryInput values, forwarded untouched; their size and content are
        // left to the caller and the context.
        DB.Context.Default.ApiKeys_LogRequest(ApiKey_Text, Request_Date, Request_Url, Request_Method, Request_Ip_Address, Response_StatusCode, Request_Body, Response_Body);
    }
    /// <summary>
    /// [API Keys] Logs API Key access
    /// </summary>
    /// <param name="ApiKey_Text">The key that was used in the request</param>
    /// <param name="Request_Date">The time of the request</param>
    /// <param name="Request_Url">The URL requested</param>
    /// <param name="Request_Method">The HTTP method</param>
    /// <param name="Request_Ip_Address">The IP address from the request</param>
    /// <param name="Response_StatusCode">(optional) Http status code</param>
    /// <param name="Request_Body">(optional) Portion of the request body, if loggable</param>
    /// <param name="Response_Body">(optional) Portion of the response body, if loggable</param>
    public static Task ApiKeys_LogRequestAsync(
        string ApiKey_Text,
        DateTime? Request_Date,
        string Request_Url,
        string Request_Method,
        string Request_Ip_Address,
        int? Response_StatusCode,
        VarBinaryInput Request_Body,
        VarBinaryInput Response_Body
    )
    {
        // The log write is returned as a task without an await, so a caller that skips awaiting it
        // will not see its failure.
        return DB.Context.Default.ApiKeys_LogRequestAsync(ApiKey_Text, Request_Date, Request_Url, Request_Method, Request_Ip_Address, Response_StatusCode, Request_Body, Response_Body);
    }
    /// <summary>
    /// [ApkArchive] Creates or updates an Apk Package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="PackageVersion_Id">INPUT-ONLY; the primary key for Packages_Table records</param>
    /// <param name="Checksum_Bytes">Checksum of the package used for caching</param>
    public static void Apk_CreateOrUpdatePackageVersion(
        int? Feed_Id,
        int? PackageVersion_Id,
        byte[] Checksum_Bytes
    )
    {
        DB.Context.Default.Apk_CreateOrUpdatePackageVersion(Feed_Id, PackageVersion_Id, Checksum_Bytes);
    }
    /// <summary>
    /// [ApkArchive] Creates or updates an Apk Package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="PackageVersion_Id">INPUT-ONLY; the primary key for Packages_Table records</param>
    /// <param name="Checksum_Bytes">Checksum of the package used for caching</param>
    public static Task Apk_CreateOrUpdatePackageVersionAsync(
        int? Feed_Id,
        int? PackageVersion_Id,
        byte[] Checksum_Bytes
    )
    {
        return DB.Context.Default.Apk_CreateOrUpdatePackageVersionAsync(Feed_Id, PackageVersion_Id, Checksum_Bytes);
    }
    /// <summary>
    /// [Apk] Enumerates APK_ExtendedPackageVersionsDataTable records for the last created version of a package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="StableOnly_Indicator">INPUT-ONLY; select only non-prerelease versions if &#x27;Y&#x27;</param>
    /// <param name="SearchTerm_Text">INPUT-ONLY; text to search for in package name or package feed</param>
    /// <returns>DataTable_Records</returns>
    public static IList<Tables.ApkFeedPackageVersions_Extended> Apk_GetLatestPackageVersions(
        int? Feed_Id,
        YNIndicator? StableOnly_Indicator = null,
        string SearchTerm_Text = null
    )
    {
        // StableOnly_Indicator and SearchTerm_Text default to null, so a call with only a feed id
        // leaves both filters unset. ToList reads every row here.
        return DB.Context.Default.Apk_GetLatestPackageVersions(Feed_Id, StableOnly_Indicator, SearchTerm_Text).ToList();
    }
    /// <summary>
    /// [Apk] Enumerates APK_ExtendedPackageVersionsDataTable records for the last created version of a package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="StableOnly_Indicator">INPUT-ONLY; select only non-prerelease versions if &#x27;Y&#x27;</param>
    /// <param name="SearchTerm_Text">INPUT-ONLY; text to search for in package name or package feed</param>
    /// <returns>DataTable_Records</returns>
    public static Task<IList<Tables.ApkFeedPackageVersions_Extended>> Apk_GetLatestPackageVersionsAsync(
        int? Feed_Id,
        YNIndicator? StableOnly_Indicator = null,
        string SearchTerm_Text = null
    )
    {
        return DB.Context.Default.Apk_GetLatestPackageVersionsAsync(Feed_Id, StableOnly_Indicator, SearchTerm_Text);
    }
    /// <summary>
    /// [Apk] Gets an APK_ExtendedPackageVersionsDataTable record by Id
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="FileName_Text"></param>
    /// <returns>DataTable_Record</returns>
    public static IList<Tables.ApkFeedPackageVersions_Extended> Apk_GetPackageFromFileName(
        int? Feed_Id,
        string FileName_Text
    )
    {
        // This lookup by file name returns a list, not one record, and ToList reads all matches at
        // this call.
        return DB.Context.Default.Apk_GetPackageFromFileName(Feed_Id, FileName_Text).ToList();
    }
    /// <summary>
    /// [Apk] Gets an APK_ExtendedPackageVersionsDataTable record by Id
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="FileName_Text"></param>
    /// <returns>DataTable_Record</returns>
    public static Task<IList<Tables.ApkFeedPackageVersions_Extended>> Apk_GetPackageFromFileNameAsync(
        int? Feed_Id,
        string FileName_Text
    )
    {
        return DB.Context.Default.Apk_GetPackageFromFileNameAsync(Feed_Id, FileName_Text);
    }
    /// <summary>
    /// [Apk] Gets an APK_ExtendedPackageVersionsDataTable record by Id
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="PackageVersion_Id">INPUT-ONLY; the primary key for Packages_Table records</param>
    /// <param name="PackageType_Name">INPUT-ONLY; the name of the package type (for details, see PackageTypesDataTable)</param>
    /// <param name="PackageGroup_Name">(optional) INPUT-ONLY; a scope for a package&#x27;s name, generally an author or user</param>
    /// <param name="Package_Name">INPUT-ONLY; the name of the package</param>
    /// <param name="Package_Version">INPUT-ONLY; the raw version string as reported by nuget, AlreFen, and most other systems</param>
    /// <param name="Qualifier_Text"></param>
    /// <returns>DataTable_Record</returns>
    public static Tables.ApkFeedPackageVersions_Extended Apk_GetPackageVersion(
        int? Feed_Id,
        int? PackageVersion_Id,
        string PackageType_Name = null,
        string PackageGroup_Name = null,
        string Package_Name = null,
        string Package_Version = null,
        string Qualifier_Text = null
    )
    {
        // Only Feed_Id and PackageVersion_Id have no default. The name parts default to null, so a
        // caller can identify a version either by id or by name fields.
        return DB.Context.Default.Apk_GetPackageVersion(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text);
    }
    /// <summary>
    /// [Apk] Gets an APK_ExtendedPackageVersionsDataTable record by Id
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="PackageVersion_Id">INPUT-ONLY; the primary key for Packages_Table records</param>
    /// <param name="PackageType_Name">INPUT-ONLY; the name of the package type (for details, see PackageTypesDataTable)</param>
    /// <param name="PackageGroup_Name">(optional) INPUT-ONLY; a scope for a package&#x27;s name, generally an author or user</param>
    /// <param name="Package_Name">INPUT-ONLY; the name of the package</param>
    /// <param name="Package_Version">INPUT-ONLY; the raw version string as reported by nuget, AlreFen, and most other systems</param>
    /// <param name="Qualifier_Text"></param>
    /// <returns>DataTable_Record</returns>
    public static Task<Tables.ApkFeedPackageVersions_Extended> Apk_GetPackageVersionAsync(
        int? Feed_Id,
        int? PackageVersion_Id,
        string PackageType_Name = null,
        string PackageGroup_Name = null,
        string Package_Name = null,
        string Package_Version = null,
        string Qualifier_Text = null
    )
    {
        return DB.Context.Default.Apk_GetPackageVersionAsync(Feed_Id, PackageVersion_Id, PackageType_Name, PackageGroup_Name, Package_Name, Package_Version, Qualifier_Text);
    }
    /// <summary>
    /// [Apk] Enumerates APK_ExtendedPackageVersionsDataTable records for all versions of a package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="PackageName_Id">INPUT-ONLY; the primary key for Packages_Table records</param>
    /// <param name="PackageType_Name">INPUT-ONLY; the name of the package type (for details, see PackageTypesDataTable)</param>
    /// <param name="PackageGroup_Name">(optional) INPUT-ONLY; a scope for a package&#x27;s name, generally an author or user</param>
    /// <param name="Package_Name">INPUT-ONLY; the name of the package</param>
    /// <returns>DataTable_Records</returns>
    public static IList<Tables.ApkFeedPackageVersions_Extended> Apk_GetPackageVersions(
        int? Feed_Id,
        int? PackageName_Id = null,
        string PackageType_Name = null,
        string PackageGroup_Name = null,
        string Package_Name = null
    )
    {
        // Every filter after Feed_Id is optional. ToList reads the full result before returning.
        return DB.Context.Default.Apk_GetPackageVersions(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name).ToList();
    }
    /// <summary>
    /// [Apk] Enumerates APK_ExtendedPackageVersionsDataTable records for all versions of a package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="PackageName_Id">INPUT-ONLY; the primary key for Packages_Table records</param>
    /// <param name="PackageType_Name">INPUT-ONLY; the name of the package type (for details, see PackageTypesDataTable)</param>
    /// <param name="PackageGroup_Name">(optional) INPUT-ONLY; a scope for a package&#x27;s name, generally an author or user</param>
    /// <param name="Package_Name">INPUT-ONLY; the name of the package</param>
    /// <returns>DataTable_Records</returns>
    public static Task<IList<Tables.ApkFeedPackageVersions_Extended>> Apk_GetPackageVersionsAsync(
        int? Feed_Id,
        int? PackageName_Id = null,
        string PackageType_Name = null,
        string PackageGroup_Name = null,
        string Package_Name = null
    )
    {
        return DB.Context.Default.Apk_GetPackageVersionsAsync(Feed_Id, PackageName_Id, PackageType_Name, PackageGroup_Name, Package_Name);
    }
    /// <summary>
    /// [Apk] Enumerates APK_ExtendedPackageVersionsDataTable records for all versions of a package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Qualifier_Text"></param>
    /// <returns>DataTable_Records</returns>
    public static IList<Tables.ApkFeedPackageVersions_Extended> Apk_GetPackageVersionsByQualifier(
        int? Feed_Id,
        string Qualifier_Text
    )
    {
        // ToList reads all rows that match the qualifier before returning.
        return DB.Context.Default.Apk_GetPackageVersionsByQualifier(Feed_Id, Qualifier_Text).ToList();
    }
    /// <summary>
    /// [Apk] Enumerates APK_ExtendedPackageVersionsDataTable records for all versions of a package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Qualifier_Text"></param>
    /// <returns>DataTable_Records</returns>
    public static Task<IList<Tables.ApkFeedPackageVersions_Extended>> Apk_GetPackageVersionsByQualifierAsync(
        int? Feed_Id,
        string Qualifier_Text
    )
    {
        return DB.Context.Default.Apk_GetPackageVersionsByQualifierAsync(Feed_Id, Qualifier_Text);
    }
    /// <summary>
    /// [Assessment Types] Creates or updates an AssessmentTypesDataTable record
    /// </summary>
    /// <param name="AssessmentType_Name">Display name for assessment type</param>
    /// <param name="BlockDownload_Indicator">Indicates whether to block download of a package version if it is assigned this type</param>
    /// <param name="Expiration_Days">(optional) For how many days should the assessment be valid</param>
    /// <param name="Severity_Code">(optional) Specifies severity of the assessment result</param>
    /// <param name="Custom_Color">Set to true when user explicitly provide some severity color</param>
    /// <param name="AutoAssess_CVSS_Range">(optional) built-in assessment mapping name</param>
    /// <param name="AssessmentType_Id">(optional) The primary key for AssessmentTypes_Table records</param>
    public static void AssessmentTypes_CreateOrUpdateAssessmentType(
        string AssessmentType_Name,
        YNIndicator? BlockDownload_Indicator,
        int? Expiration_Days,
        string Severity_Code,
        int? Custom_Color,
        string AutoAssess_CVSS_Range,
        int? AssessmentType_Id = null
    )
    {
        // AssessmentType_Id is last and defaults to null, so leaving it out takes the create path.
        DB.Context.Default.AssessmentTypes_CreateOrUpdateAssessmentType(AssessmentType_Name, BlockDownload_Indicator, Expiration_Days, Severity_Code, Custom_Color, AutoAssess_CVSS_Range, AssessmentType_Id);
    }
    /// <summary>
    /// [Assessment Types] Creates or updates an AssessmentTypesDataTable record
    /// </summary>
    /// <param name="AssessmentType_Name">Display name for assessment type</param>
    /// <param name="BlockDownload_Indicator">Indicates whether to block download of a package version if it is assigned this type</param>
    /// <param name="Expiration_Days">(optional) For how many days should the assessment be valid</param>
    /// <param name="Severity_Code">(optional) Specifies severity of the assessment result</param>
    /// <param name="Custom_Color">Set to true when user explicitly provide some severity color</param>
    /// <param name="AutoAssess_CVSS_Range">(optional) built-in assessment mapping name</param>
    /// <param name="AssessmentType_Id">(optional) The primary key for AssessmentTypes_Table records</param>
    public static Task AssessmentTypes_CreateOrUpdateAssessmentTypeAsync(
        string AssessmentType_Name,
        YNIndicator? BlockDownload_Indicator,
        int? Expiration_Days,
        string Severity_Code,
        int? Custom_Color,
        string AutoAssess_CVSS_Range,
        int? AssessmentType_Id = null
    )
    {
        return DB.Context.Default.AssessmentTypes_CreateOrUpdateAssessmentTypeAsync(AssessmentType_Name, BlockDownload_Indicator, Expiration_Days, Severity_Code, Custom_Color, AutoAssess_CVSS_Range, AssessmentType_Id);
    }
    /// <summary>
    /// [Assessment Types] Deletes an AssessmentTypesDataTable record by Id
    /// </summary>
    /// <param name="AssessmentType_Id">UPDATE-ONLY; the primary key for AssessmentTypes_Table records</param>
    public static void AssessmentTypes_DeleteAssessmentType(
        int? AssessmentType_Id
    )
    {
        DB.Context.Default.AssessmentTypes_DeleteAssessmentType(AssessmentType_Id);
    }
    /// <summary>
    /// [Assessment Types] Deletes an AssessmentTypesDataTable record by Id
    /// </summary>
    /// <param name="AssessmentType_Id">UPDATE-ONLY; the primary key for AssessmentTypes_Table records</param>
    public static Task AssessmentTypes_DeleteAssessmentTypeAsync(
        int? AssessmentType_Id
    )
    {
        return DB.Context.Default.AssessmentTypes_DeleteAssessmentTypeAsync(AssessmentType_Id);
    }
    /// <summary>
    /// [Assessment Types] Enumerates AssessmentTypesDataTable records
    /// </summary>
    /// <returns>DataTable_Records</returns>
    public static IList<Tables.AssessmentTypes> AssessmentTypes_GetAssessmentTypes()
    {
        // ToList reads every assessment type row at this call.
        return DB.Context.Default.AssessmentTypes_GetAssessmentTypes().ToList();
    }
    /// <summary>
    /// [Assessment Types] Enumerates AssessmentTypesDataTable records
    /// </summary>
    /// <returns>DataTable_Records</returns>
    public static Task<IList<Tables.AssessmentTypes>> AssessmentTypes_GetAssessmentTypesAsync()
    {
        return DB.Context.Default.AssessmentTypes_GetAssessmentTypesAsync();
    }
    /// <summary>
    /// [Assets] Creates or updates a record in AssetItemsDataTable and AssetItemFilesDataTable
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="AssetItem_Name">(optional) Name of the asset item</param>
    /// <param name="Parent_AssetItem_Id">(optional) Id of the parent asset item</param>
    /// <param name="AssetItem_Size">(optional) Size in bytes of the asset item file (null for directories)</param>
    /// <param name="ContentType_Text">(optional) MIME type (null for directories)</param>
    /// <param name="MD5Hash_Bytes">(optional) MD5 hash of the file or folder</param>
    /// <param name="SHA1Hash_Bytes">(optional) SHA-1 hash of the file or folder</param>
    /// <param name="SHA256Hash_Bytes">(optional) SHA-256 hash of the file or folder</param>
    /// <param name="SHA512Hash_Bytes">(optional) SHA-512 hash of the file or folder</param>
    /// <param name="Modified_Date">(optional) UTC date/time the asset item was modified</param>
    /// <param name="Created_Date">(optional) UTC date/time the asset item was first created</param>
    /// <param name="Directory_Indicator">(optional) &#x27;N&#x27; for files and &#x27;Y&#x27; for directories</param>
    /// <param name="CacheConfiguration_XML">(optional) Feed stream cache configuration XML</param>
    /// <param name="AssetItem_Id">(optional) The primary key for AssetItems_Table records</param>
    /// <returns>Id of the asset</returns>
    public static int? Assets_CreateOrUpdateItem(
        int? Feed_Id,
        string AssetItem_Name = null,
        int? Parent_AssetItem_Id = null,
        long? AssetItem_Size = null,
        string ContentType_Text = null,
        byte[] MD5Hash_Bytes = null,
        byte[] SHA1Hash_Bytes = null,
        byte[] SHA256Hash_Bytes = null,
        byte[] SHA512Hash_Bytes = null,
        DateTime? Modified_Date = null,
        DateTime? Created_Date = null,
        YNIndicator? Directory_Indicator = null,
        string CacheConfiguration_XML = null,
        int? AssetItem_Id = null
    )
    {
        // Every argument after Feed_Id defaults to null, so callers use named arguments. Keep the
        // parameter order in step with the context's method, because the arguments are passed by
        // position.
        return DB.Context.Default.Assets_CreateOrUpdateItem(Feed_Id, AssetItem_Name, Parent_AssetItem_Id, AssetItem_Size, ContentType_Text, MD5Hash_Bytes, SHA1Hash_Bytes, SHA256Hash_Bytes, SHA512Hash_Bytes, Modified_Date, Created_Date, Directory_Indicator, CacheConfiguration_XML, AssetItem_Id);
    }
    /// <summary>
    /// [Assets] Creates or updates a record in AssetItemsDataTable and AssetItemFilesDataTable
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="AssetItem_Name">(optional) Name of the asset item</param>
    /// <param name="Parent_AssetItem_Id">(optional) Id of the parent asset item</param>
    /// <param name="AssetItem_Size">(optional) Size in bytes of the asset item file (null for directories)</param>
    /// <param name="ContentType_Text">(optional) MIME type (null for directories)</param>
    /// <param name="MD5Hash_Bytes">(optional) MD5 hash of the file or folder</param>
    /// <param name="SHA1Hash_Bytes">(optional) SHA-1 hash of the file or folder</param>
    /// <param name="SHA256Hash_Bytes">(optional) SHA-256 hash of the file or folder</param>
    /// <param name="SHA512Hash_Bytes">(optional) SHA-512 hash of the file or folder</param>
    /// <param name="Modified_Date">(optional) UTC date/time the asset item was modified</param>
    /// <param name="Created_Date">(optional) UTC date/time the asset item was first created</param>
    /// <param name="Directory_Indicator">(optional) &#x27;N&#x27; for files and &#x27;Y&#x27; for directories</param>
    /// <param name="CacheConfiguration_XML">(optional) Feed stream cache configuration XML</param>
    /// <param name="AssetItem_Id">(optional) The primary key for AssetItems_Table records</param>
    /// <returns>Id of the asset</returns>
    public static Task<int?> Assets_CreateOrUpdateItemAsync(
        int? Feed_Id,
        string AssetItem_Name = null,
        int? Parent_AssetItem_Id = null,
        long? AssetItem_Size = null,
        string ContentType_Text = null,
        byte[] MD5Hash_Bytes = null,
        byte[] SHA1Hash_Bytes = null,
        byte[] SHA256Hash_Bytes = null,
        byte[] SHA512Hash_Bytes = null,
        DateTime? Modified_Date = null,
        DateTime? Created_Date = null,
        YNIndicator? Directory_Indicator = null,
        string CacheConfiguration_XML = null,
        int? AssetItem_Id = null
    )
    {
        // The arguments are passed by position in the same order as the synchronous form.
        // Reordering the parameters on one side only would move values into the wrong slots
        // without a compile error wherever the types match.
        return DB.Context.Default.Assets_CreateOrUpdateItemAsync(Feed_Id, AssetItem_Name, Parent_AssetItem_Id, AssetItem_Size, ContentType_Text, MD5Hash_Bytes, SHA1Hash_Bytes, SHA256Hash_Bytes, SHA512Hash_Bytes, Modified_Date, Created_Date, Directory_Indicator, CacheConfiguration_XML, AssetItem_Id);
    }
    /// <summary>
    /// [Assets] CreateOrUpdate
    /// </summary>
    /// <param name="AssetItem_Id">Asset Id</param>
    /// <param name="Key_Name">Key of item to change/update</param>
    /// <param name="Value_Text">Value of item to change/update</param>
    /// <param name="IncludeInResponseHeader_Indicator">Used for returning response header</param>
    /// <param name="SetModifiedDate_Indicator">Used for Uploads</param>
    public static void Assets_CreateOrUpdateUserMetadataEntry(
        int? AssetItem_Id,
        string Key_Name,
        string Value_Text,
        YNIndicator? IncludeInResponseHeader_Indicator,
        YNIndicator? SetModifiedDate_Indicator = null
    )
    {
        // SetModifiedDate_Indicator is the only optional argument here and defaults to null.
        DB.Context.Default.Assets_CreateOrUpdateUserMetadataEntry(AssetItem_Id, Key_Name, Value_Text, IncludeInResponseHeader_Indicator, SetModifiedDate_Indicator);
    }
    /// <summary>
    /// [Assets] CreateOrUpdate
    /// </summary>
    /// <param name="AssetItem_Id">Asset Id</param>
    /// <param name="Key_Name">Key of item to change/update</param>
    /// <param name="Value_Text">Value of item to change/update</param>
    /// <param name="IncludeInResponseHeader_Indicator">Used for returning response header</param>
    /// <param name="SetModifiedDate_Indicator">Used for Uploads</param>
    public static Task Assets_CreateOrUpdateUserMetadataEntryAsync(
        int? AssetItem_Id,
        string Key_Name,
        string Value_Text,
        YNIndicator? IncludeInResponseHeader_Indicator,
        YNIndicator? SetModifiedDate_Indicator = null
    )
    {
        return DB.Context.Default.Assets_CreateOrUpdateUserMetadataEntryAsync(AssetItem_Id, Key_Name, Value_Text, IncludeInResponseHeader_Indicator, SetModifiedDate_Indicator);
    }
    /// <summary>
    /// [Assets] Deletes a record from AssetItemsDataTable and AssetItemFilesDataTable
    /// </summary>
    /// <param name="AssetItem_Id">The primary key for AssetItems_Table records</param>
    /// <param name="AddToHistory_Indicator">Set to &#x27;Y&#x27; if history should be stored.</param>
    public static void Assets_DeleteItem(
        int? AssetItem_Id,
        YNIndicator? AddToHistory_Indicator
    )
    {
        // AddToHistory_Indicator has no default, so every caller must state whether to keep
        // history.
        DB.Context.Default.Assets_DeleteItem(AssetItem_Id, AddToHistory_Indicator);
    }
    /// <summary>
    /// [Assets] Deletes a record from AssetItemsDataTable and AssetItemFilesDataTable
    /// </summary>
    /// <param name="AssetItem_Id">The primary key for AssetItems_Table records</param>
    /// <param name="AddToHistory_Indicator">Set to &#x27;Y&#x27; if history should be stored.</param>
    public static Task Assets_DeleteItemAsync(
        int? AssetItem_Id,
        YNIndicator? AddToHistory_Indicator
    )
    {
        return DB.Context.Default.Assets_DeleteItemAsync(AssetItem_Id, AddToHistory_Indicator);
    }
    /// <summary>
    /// [Assets] Delete
    /// </summary>
    /// <param name="AssetItem_Id">Asset Id</param>
    /// <param name="Key_Name">Key of metadata to remove</param>
    /// <param name="SetModifiedDate_Indicator">Used for uploads</param>
    public static void Assets_DeleteUserMetadataEntry(
        int? AssetItem_Id,
        string Key_Name,
        YNIndicator? SetModifiedDate_Indicator = null
    )
    {
        DB.Context.Default.Assets_DeleteUserMetadataEntry(AssetItem_Id, Key_Name, SetModifiedDate_Indicator);
    }
    /// <summary>
    /// [Assets] Delete
    /// </summary>
    /// <param name="AssetItem_Id">Asset Id</param>
    /// <param name="Key_Name">Key of metadata to remove</param>
    /// <param name="SetModifiedDate_Indicator">Used for uploads</param>
    public static Task Assets_DeleteUserMetadataEntryAsync(
        int? AssetItem_Id,
        string Key_Name,
        YNIndicator? SetModifiedDate_Indicator = null
    )
    {
        return DB.Context.Default.Assets_DeleteUserMetadataEntryAsync(AssetItem_Id, Key_Name, SetModifiedDate_Indicator);
    }
    /// <summary>
    /// [Assets] Find asset item with matching path
    /// </summary>
    /// <param name="AssetItem_Id">(optional) INPUT/OUTPUT; the primary key for AssetItems_Table records</param>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="AssetPath_Text">Path to look for</param>
    /// <param name="CanonicalAssetPath_Text">(optional) Full path to the asset</param>
    /// <param name="Inherited_CacheConfiguration_XML">(optional) OUTPUT-ONLY; FeedStreamCacheConfiguration XML</param>
    /// <param name="IncludeDeleted_Indicator">If deleted items should be included in the search</param>
    /// <param name="AllowCaseInsensitiveMatch_Indicator"></param>
    /// <returns>ASSETS_Result1DataTable</returns>
    public static (int? AssetItem_Id, string CanonicalAssetPath_Text, string Inherited_CacheConfiguration_XML) Assets_FindFromPath(
        int? Feed_Id,
        string AssetPath_Text,
        YNIndicator? IncludeDeleted_Indicator,
        YNIndicator? AllowCaseInsensitiveMatch_Indicator,
        int? AssetItem_Id = null,
        string CanonicalAssetPath_Text = null,
        string Inherited_CacheConfiguration_XML = null
    )
    {
        // The three out values come back as one tuple. AssetItem_Id is in/out, so a value passed
        // in can come back changed; read the returned tuple, not the argument. The last two
        // arguments are sent only to fill the procedure's parameter slots.
        return DB.Context.Default.Assets_FindFromPath(Feed_Id, AssetPath_Text, IncludeDeleted_Indicator, AllowCaseInsensitiveMatch_Indicator, AssetItem_Id, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML);
    }
    /// <summary>
    /// [Assets] Find asset item with matching path
    /// </summary>
    /// <param name="AssetItem_Id">(optional) INPUT/OUTPUT; the primary key for AssetItems_Table records</param>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="AssetPath_Text">Path to look for</param>
    /// <param name="CanonicalAssetPath_Text">(optional) Full path to the asset</param>
    /// <param name="Inherited_CacheConfiguration_XML">(optional) OUTPUT-ONLY; FeedStreamCacheConfiguration XML</param>
    /// <param name="IncludeDeleted_Indicator">If deleted items should be included in the search</param>
    /// <param name="AllowCaseInsensitiveMatch_Indicator"></param>
    /// <returns>ASSETS_Result1DataTable</returns>
    public static Task<(int? AssetItem_Id, string CanonicalAssetPath_Text, string Inherited_CacheConfiguration_XML)> Assets_FindFromPathAsync(
        int? Feed_Id,
        string AssetPath_Text,
        YNIndicator? IncludeDeleted_Indicator,
        YNIndicator? AllowCaseInsensitiveMatch_Indicator,
        int? AssetItem_Id = null,
        string CanonicalAssetPath_Text = null,
        string Inherited_CacheConfiguration_XML = null
    )
    {
        // The result is the same tuple as the synchronous lookup. As elsewhere, the task is
        // returned without an await, so errors appear only when it is awaited.
        return DB.Context.Default.Assets_FindFromPathAsync(Feed_Id, AssetPath_Text, IncludeDeleted_Indicator, AllowCaseInsensitiveMatch_Indicator, AssetItem_Id, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML);
    }
    /// <summary>
    /// [Assets] Gets all asset item directories, optionally searching for a partial match
    /// </summary>
    /// <returns>DataTable_Records</returns>
    public static IList<Tables.AssetDirectories> Assets_GetAssetDirectories()
    {
        // ToList reads every directory row before returning.
        return DB.Context.Default.Assets_GetAssetDirectories().ToList();
    }
    /// <summary>
    /// [Assets] Gets all asset item directories, optionally searching for a partial match
    /// </summary>
    /// <returns>DataTable_Records</returns>
    public static Task<IList<Tables.AssetDirectories>> Assets_GetAssetDirectoriesAsync()
    {
        return DB.Context.Default.Assets_GetAssetDirectoriesAsync();
    }
    /// <summary>
    /// [Assets] Gets IDs, sizes, and modified dates of asset items for a specific package
    /// </summary>
    /// <param name="AssetItem_Id">The primary key for AssetItems_Table records</param>
    /// <param name="CanonicalAssetPath_Text">(optional) Full path to the asset</param>
    /// <param name="Inherited_CacheConfiguration_XML">(optional) OUTPUT-ONLY; FeedStreamCacheConfiguration XML</param>
    /// <param name="AssetItem_DataSet">(optional) XML of items (e.g. &lt;ds&gt;&lt;d i=&quot;123/&gt;&lt;/ds&gt;</param>
    /// <returns>XML (for example, &lt;ds&gt;&lt;d i=&quot;123&quot; n=&quot;folder/file.txt&quot; s=&quot;456&quot; m=&quot;2011&quot; t=&quot;text/plain&quot; c=&quot;&quot; f=&quot;false&quot;/&gt;&lt;/ds&gt;)</returns>
    public static string Assets_GetItem(
        int? AssetItem_Id,
        string CanonicalAssetPath_Text = null,
        string Inherited_CacheConfiguration_XML = null,
        string AssetItem_DataSet = null
    )
    {
        // The result is a raw XML string, not typed rows, so callers must parse it. The last three
        // arguments are optional and default to null.
        return DB.Context.Default.Assets_GetItem(AssetItem_Id, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML, AssetItem_DataSet);
    }
    /// <summary>
    /// [Assets] Gets IDs, sizes, and modified dates of asset items for a specific package
    /// </summary>
    /// <param name="AssetItem_Id">The primary key for AssetItems_Table records</param>
    /// <param name="CanonicalAssetPath_Text">(optional) Full path to the asset</param>
    /// <param name="Inherited_CacheConfiguration_XML">(optional) OUTPUT-ONLY; FeedStreamCacheConfiguration XML</param>
    /// <param name="AssetItem_DataSet">(optional) XML of items (e.g. &lt;ds&gt;&lt;d i=&quot;123/&gt;&lt;/ds&gt;</param>
    /// <returns>XML (for example, &lt;ds&gt;&lt;d i=&quot;123&quot; n=&quot;folder/file.txt&quot; s=&quot;456&quot; m=&quot;2011&quot; t=&quot;text/plain&quot; c=&quot;&quot; f=&quot;false&quot;/&gt;&lt;/ds&gt;)</returns>
    public static Task<string> Assets_GetItemAsync(
        int? AssetItem_Id,
        string CanonicalAssetPath_Text = null,
        string Inherited_CacheConfiguration_XML = null,
        string AssetItem_DataSet = null
    )
    {
        return DB.Context.Default.Assets_GetItemAsync(AssetItem_Id, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML, AssetItem_DataSet);
    }
    /// <summary>
    /// [Assets] Gets IDs, sizes, and modified dates of asset items for a specific package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="AssetPath_Text">Path to look for</param>
    /// <param name="CanonicalAssetPath_Text">(optional) Full path to the asset</param>
    /// <param name="Inherited_CacheConfiguration_XML">(optional) OUTPUT-ONLY; FeedStreamCacheConfiguration XML</param>
    /// <param name="IncludeDeleted_Indicator">If deleted items should be included in the search</param>
    /// <param name="AllowCaseInsensitiveMatch_Indicator"></param>
    /// <param name="AssetItem_DataSet">(optional) XML of items (e.g. &lt;ds&gt;&lt;d i=&quot;123/&gt;&lt;/ds&gt;</param>
    /// <returns>XML (for example, &lt;ds&gt;&lt;d i=&quot;123&quot; n=&quot;folder/file.txt&quot; s=&quot;456&quot; m=&quot;2011&quot; t=&quot;text/plain&quot; c=&quot;&quot; f=&quot;false&quot;/&gt;&lt;/ds&gt;)</returns>
    public static string Assets_GetItemFromPath(
        int? Feed_Id,
        string AssetPath_Text,
        YNIndicator? IncludeDeleted_Indicator,
        YNIndicator? AllowCaseInsensitiveMatch_Indicator,
        string CanonicalAssetPath_Text = null,
        string Inherited_CacheConfiguration_XML = null,
        string AssetItem_DataSet = null
    )
    {
        // This returns the same XML string shape as the lookup by id, but finds the item by feed
        // and path.
        return DB.Context.Default.Assets_GetItemFromPath(Feed_Id, AssetPath_Text, IncludeDeleted_Indicator, AllowCaseInsensitiveMatch_Indicator, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML, AssetItem_DataSet);
    }
    /// <summary>
    /// [Assets] Gets IDs, sizes, and modified dates of asset items for a specific package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="AssetPath_Text">Path to look for</param>
    /// <param name="CanonicalAssetPath_Text">(optional) Full path to the asset</param>
    /// <param name="Inherited_CacheConfiguration_XML">(optional) OUTPUT-ONLY; FeedStreamCacheConfiguration XML</param>
    /// <param name="IncludeDeleted_Indicator">If deleted items should be included in the search</param>
    /// <param name="AllowCaseInsensitiveMatch_Indicator"></param>
    /// <param name="AssetItem_DataSet">(optional) XML of items (e.g. &lt;ds&gt;&lt;d i=&quot;123/&gt;&lt;/ds&gt;</param>
    /// <returns>XML (for example, &lt;ds&gt;&lt;d i=&quot;123&quot; n=&quot;folder/file.txt&quot; s=&quot;456&quot; m=&quot;2011&quot; t=&quot;text/plain&quot; c=&quot;&quot; f=&quot;false&quot;/&gt;&lt;/ds&gt;)</returns>
    public static Task<string> Assets_GetItemFromPathAsync(
        int? Feed_Id,
        string AssetPath_Text,
        YNIndicator? IncludeDeleted_Indicator,
        YNIndicator? AllowCaseInsensitiveMatch_Indicator,
        string CanonicalAssetPath_Text = null,
        string Inherited_CacheConfiguration_XML = null,
        string AssetItem_DataSet = null
    )
    {
        return DB.Context.Default.Assets_GetItemFromPathAsync(Feed_Id, AssetPath_Text, IncludeDeleted_Indicator, AllowCaseInsensitiveMatch_Indicator, CanonicalAssetPath_Text, Inherited_CacheConfiguration_XML, AssetItem_DataSet);
    }
    /// <summary>
    /// [Assets] Gets item version history
    /// </summary>
    /// <param name="AssetItem_Id">The primary key for AssetItems_Table records</param>
    /// <returns>DataTable_Records</returns>
    public static IList<Tables.AssetItemOldVersions> Assets_GetItemHistory(
        int? AssetItem_Id
    )
    {
        // ToList reads the whole version history at this call.
        return DB.Context.Default.Assets_GetItemHistory(AssetItem_Id).ToList();
    }
    /// <summary>
    /// [Assets] Gets item version history
    /// </summary>
    /// <param name="AssetItem_Id">The primary key for AssetItems_Table records</param>
    /// <returns>DataTable_Records</returns>
    public static Task<IList<Tables.AssetItemOldVersions>> Assets_GetItemHistoryAsync(
        int? AssetItem_Id
    )
    {
        return DB.Context.Default.Assets_GetItemHistoryAsync(AssetItem_Id);
    }
    /// <summary>
    /// [Assets] Get
    /// </summary>
    /// <param name="Feed_Id">INPUT ONLY; the database id of the feed</param>
    /// <param name="Parent_AssetItem_Id">Asset Id for files and folders contained in an asset folder</param>
    /// <param name="Recursive_Indicator">Show all file and folders contained in the folder</param>
    /// <param name="IncludeDeleted_Indicator">Used to display deleted files</param>
    /// <returns>DataRecords</returns>
    public static IList<Tables.AssetItems_Extended> Assets_GetItems(
        int? Feed_Id,
        int? Parent_AssetItem_Id = null,
        YNIndicator? Recursive_Indicator = null,
        YNIndicator? IncludeDeleted_Indicator = null
    )
    {
        // Parent, recursion and deleted filters default to null. ToList reads all rows here.
        return DB.Context.Default.Assets_GetItems(Feed_Id, Parent_AssetItem_Id, Recursive_Indicator, IncludeDeleted_Indicator).ToList();
    }
    /// <summary>
    /// [Assets] Get
    /// </summary>
    /// <param name="Feed_Id">INPUT ONLY; the database id of the feed</param>
    /// <param name="Parent_AssetItem_Id">Asset Id for files and folders contained in an asset folder</param>
    /// <param name="Recursive_Indicator">Show all file and folders contained in the folder</param>
    /// <param name="IncludeDeleted_Indicator">Used to display deleted files</param>
    /// <returns>DataRecords</returns>
    public static Task<IList<Tables.AssetItems_Extended>> Assets_GetItemsAsync(
        int? Feed_Id,
        int? Parent_AssetItem_Id = null,
        YNIndicator? Recursive_Indicator = null,
        YNIndicator? IncludeDeleted_Indicator = null
    )
    {
        return DB.Context.Default.Assets_GetItemsAsync(Feed_Id, Parent_AssetItem_Id, Recursive_Indicator, IncludeDeleted_Indicator);
    }
    /// <summary>
    /// [Assets] Increments download count for an asset item
    /// </summary>
    /// <param name="AssetItem_Id">The primary key for AssetItems_Table records</param>
    public static void Assets_IncrementDownloadCount(
        int? AssetItem_Id
    )
    {
        DB.Context.Default.Assets_IncrementDownloadCount(AssetItem_Id);
    }
    /// <summary>
    /// [Assets] Increments download count for an asset item
    /// </summary>
    /// <param name="AssetItem_Id">The primary key for AssetItems_Table records</param>
    public static Task Assets_IncrementDownloadCountAsync(
        int? AssetItem_Id
    )
    {
        return DB.Context.Default.Assets_IncrementDownloadCountAsync(AssetItem_Id);
    }
    /// <summary>
    /// [Assets] Search
    /// </summary>
    /// <param name="Feed_Id">INPUT ONLY; the database id of the feed</param>
    /// <param name="Search_Text">Search criteria</param>
    /// <param name="BasePath_Text">Asset item path to limit search (optional)</param>
    /// <param name="Row_Count">Number of results to return</param>
    /// <param name="IncludeDeleted_Indicator">Used to display deleted files</param>
    /// <returns>DataRecords</returns>
    public static IList<Tables.AssetItems_SearchResults> Assets_SearchItems(
        int? Feed_Id,
        string Search_Text,
        string BasePath_Text = null,
        int? Row_Count = null,
        YNIndicator? IncludeDeleted_Indicator = null
    )
    {
        // Row_Count defaults to null, so the result size is left to the procedure when it is not
        // given. ToList reads every row before returning.
        return DB.Context.Default.Assets_SearchItems(Feed_Id, Search_Text, BasePath_Text, Row_Count, IncludeDeleted_Indicator).ToList();
    }
    /// <summary>
    /// [Assets] Search
    /// </summary>
    /// <param name="Feed_Id">INPUT ONLY; the database id of the feed</param>
    /// <param name="Search_Text">Search criteria</param>
    /// <param name="BasePath_Text">Asset item path to limit search (optional)</param>
    /// <param name="Row_Count">Number of results to return</param>
    /// <param name="IncludeDeleted_Indicator">Used to display deleted files</param>
    /// <returns>DataRecords</returns>
    public static Task<IList<Tables.AssetItems_SearchResults>> Assets_SearchItemsAsync(
        int? Feed_Id,
        string Search_Text,
        string BasePath_Text = null,
        int? Row_Count = null,
        YNIndicator? IncludeDeleted_Indicator = null
    )
    {
        return DB.Context.Default.Assets_SearchItemsAsync(Feed_Id, Search_Text, BasePath_Text, Row_Count, IncludeDeleted_Indicator);
    }
    /// <summary>
    /// [Assets] Update
    /// </summary>
    /// <param name="AssetItem_Id">Asset Id</param>
    /// <param name="AssetItemMetadataEntry_Table">Key value pairs to create or update</param>
    /// <param name="DeleteMissingEntries_Indicator">Used to automatically delete when no key is provided</param>
    public static void Assets_UpdateUserMetadata<TAssetItemMetadataEntry>(
        int? AssetItem_Id,
        IEnumerable<TAssetItemMetadataEntry> AssetItemMetadataEntry_Table,
        YNIndicator? DeleteMissingEntries_Indicator
    )
        where TAssetItemMetadataEntry : TableTypes.IAssetItemMetadataEntry
    {
        // The metadata entries go through as a generic sequence constrained to
        // TableTypes.IAssetItemMetadataEntry, with DeleteMissingEntries_Indicator deciding how
        // keys left out are treated.
        DB.Context.Default.Assets_UpdateUserMetadata(AssetItem_Id, AssetItemMetadataEntry_Table, DeleteMissingEntries_Indicator);
    }
    /// <summary>
    /// [Assets] Update
    /// </summary>
    /// <param name="AssetItem_Id">Asset Id</param>
    /// <param name="AssetItemMetadataEntry_Table">Key value pairs to create or update</param>
    /// <param name="DeleteMissingEntries_Indicator">Used to automatically delete when no key is provided</param>
    public static Task Assets_UpdateUserMetadataAsync<TAssetItemMetadataEntry>(
        int? AssetItem_Id,
        IEnumerable<TAssetItemMetadataEntry> AssetItemMetadataEntry_Table,
        YNIndicator? DeleteMissingEntries_Indicator
    )
        where TAssetItemMetadataEntry : TableTypes.IAssetItemMetadataEntry
    {
        // Errors from the metadata update appear only when the returned task is awaited.
        return DB.Context.Default.Assets_UpdateUserMetadataAsync(AssetItem_Id, AssetItemMetadataEntry_Table, DeleteMissingEntries_Indicator);
    }
    /// <summary>
    /// [Bower] Creates or updates a Bower package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Package_Name">Name of package</param>
    /// <param name="Repository_Url">URL to proxy-cached repository for the package</param>
    public static void BowerPackages_CreateOrUpdatePackage(
        int? Feed_Id,
        string Package_Name,
        string Repository_Url
    )
    {
        // Feed_Id and Package_Name together identify the package row to create or update.
        DB.Context.Default.BowerPackages_CreateOrUpdatePackage(Feed_Id, Package_Name, Repository_Url);
    }
    /// <summary>
    /// [Bower] Creates or updates a Bower package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Package_Name">Name of package</param>
    /// <param name="Repository_Url">URL to proxy-cached repository for the package</param>
    public static Task BowerPackages_CreateOrUpdatePackageAsync(
        int? Feed_Id,
        string Package_Name,
        string Repository_Url
    )
    {
        return DB.Context.Default.BowerPackages_CreateOrUpdatePackageAsync(Feed_Id, Package_Name, Repository_Url);
    }
    /// <summary>
    /// [Bower] Deletes a Bower package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Package_Name">Name to delete</param>
    public static void BowerPackages_DeletePackage(
        int? Feed_Id,
        string Package_Name
    )
    {
        DB.Context.Default.BowerPackages_DeletePackage(Feed_Id, Package_Name);
    }
    /// <summary>
    /// [Bower] Deletes a Bower package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Package_Name">Name to delete</param>
    public static Task BowerPackages_DeletePackageAsync(
        int? Feed_Id,
        string Package_Name
    )
    {
        return DB.Context.Default.BowerPackages_DeletePackageAsync(Feed_Id, Package_Name);
    }
    /// <summary>
    /// [Bower] Gets a Bower package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Package_Name">Unique identifier of package</param>
    /// <returns>DataTable_Record</returns>
    public static Tables.BowerPackages BowerPackages_GetPackage(
        int? Feed_Id,
        string Package_Name
    )
    {
        return DB.Context.Default.BowerPackages_GetPackage(Feed_Id, Package_Name);
    }
    /// <summary>
    /// [Bower] Gets a Bower package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Package_Name">Unique identifier of package</param>
    /// <returns>DataTable_Record</returns>
    public static Task<Tables.BowerPackages> BowerPackages_GetPackageAsync(
        int? Feed_Id,
        string Package_Name
    )
    {
        return DB.Context.Default.BowerPackages_GetPackageAsync(Feed_Id, Package_Name);
    }
    /// <summary>
    /// [Bower] Gets a list of Bower packages
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <returns>DataTable_Records</returns>
    public static IList<Tables.BowerPackages> BowerPackages_GetPackages(
        int? Feed_Id
    )
    {
        // ToList reads every Bower package row for the feed before returning.
        return DB.Context.Default.BowerPackages_GetPackages(Feed_Id).ToList();
    }
    /// <summary>
    /// [Bower] Gets a list of Bower packages
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <returns>DataTable_Records</returns>
    public static Task<IList<Tables.BowerPackages>> BowerPackages_GetPackagesAsync(
        int? Feed_Id
    )
    {
        return DB.Context.Default.BowerPackages_GetPackagesAsync(Feed_Id);
    }
    /// <summary>
    /// [Bower] Increments the download count of a package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Package_Name">Unique identifier of package</param>
    public static void BowerPackages_IncrementHitCount(
        int? Feed_Id,
        string Package_Name
    )
    {
        DB.Context.Default.BowerPackages_IncrementHitCount(Feed_Id, Package_Name);
    }
    /// <summary>
    /// [Bower] Increments the download count of a package
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; the primary key for Feeds_Table records</param>
    /// <param name="Package_Name">Unique identifier of package</param>
    public static Task BowerPackages_IncrementHitCountAsync(
        int? Feed_Id,
        string Package_Name
    )
    {
        return DB.Context.Default.BowerPackages_IncrementHitCountAsync(Feed_Id, Package_Name);
    }
    /// <summary>
    /// [Common] Checks if a SQL Server database owner is dbo
    /// </summary>
    /// <param name="IsOwner_Indicator">(optional) OUTPUT-ONLY; &#x27;Y&#x27; if dbo is the owner, &#x27;N&#x27; otherwise</param>
    /// <returns>Result</returns>
    public static YNIndicator? CheckSqlServerDbo(YNIndicator? IsOwner_Indicator = null)
    {
        // IsOwner_Indicator is output-only, so the argument normally stays null. The answer is the
        // returned value, and the argument passed in is never changed.
        return DB.Context.Default.CheckSqlServerDbo(IsOwner_Indicator);
    }
    /// <summary>
    /// [Common] Checks if a SQL Server database owner is dbo
    /// </summary>
    /// <param name="IsOwner_Indicator">(optional) OUTPUT-ONLY; &#x27;Y&#x27; if dbo is the owner, &#x27;N&#x27; otherwise</param>
    /// <returns>Result</returns>
    public static Task<YNIndicator?> CheckSqlServerDboAsync(YNIndicator? IsOwner_Indicator = null)
    {
        // The result comes through the returned task; the output-only argument is passed only to
        // fill the procedure's parameter.
        return DB.Context.Default.CheckSqlServerDboAsync(IsOwner_Indicator);
    }
    /// <summary>
    /// [ChunkedUploads] Adds a part to a multi-part upload
    /// </summary>
    /// <param name="Feed_Id">INPUT-ONLY; The Feed Id</param>
    /// <param name="Upload_Id">The Upload Id to which the part should be added</param>
    /// <param name="Part_Size">The size of the part in bytes</param>
    /// <param name="AdditionalData_Bytes">Additional data to store in the part (unused at this time, likely part MD5 hash or signature in the future)</param>
    public static void ChunkedUploads_AddPart(
        int? Feed_Id,
        string Upload_Id,
        long? Part_Size,
        VarBinaryInput AdditionalData_Bytes
    )
    {
        // The part size is a long, so parts beyond 2 GB fit. AdditionalData_Bytes is forwarded as
        // a VarBinaryInput without inspection.
        DB.Context.Default.ChunkedUploads_AddPart(Feed_Id, Upload_Id, Part_Size, AdditionalData_Bytes);
    }
}
