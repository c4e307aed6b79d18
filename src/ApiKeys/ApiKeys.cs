/*
 * Wraps a stored API key row and its task rows, and translates between the flags serialized on an
 * ApiKey object and four option shapes: system, feed, personal and other. Writing goes through
 * CreateOrUpdateApiKey, which turns an options record into ApiKey flags plus, for feed keys, task
 * entries, then hands them to one database call. Reading goes the other way. GetAllApiKeys loads
 * every key and its tasks together, and each AlreFenApiKey classifies itself once in its
 * constructor through GetApiKeyTypeOptions. The system and feed branches of the write side set
 * flags that the read side's checks classify back into the same option type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using static Privobex.AlreFen.Data.TableTypes;
using Privobex.Security.ApiKeys;
using Privobex.Serialization;
using Privobex.Web.Handlers;

namespace Privobex.AlreFen.ApiKeys;

/// <summary>
/// Read-only view of one key row together with the task rows that belong to it; it is exposed to
/// callers both directly and through IApiKeyData.
/// </summary>
public sealed class AlreFenApiKey : IApiKeyData
{
    private readonly Data.Tables.ApiKeys key;
    /// <summary>
    /// Expected to hold only this key's tasks. GetAllApiKeys filters them by ApiKey_Id before
    /// construction.
    /// </summary>
    private readonly IList<ApiKeyTasks> tasks;

    public AlreFenApiKey(Data.Tables.ApiKeys key, IList<ApiKeyTasks> tasks)
    {
        this.key = key;
        this.tasks = tasks;

        // Options is fixed here, so later changes to the row's configuration are not reflected in
        // Options or ApiKeyType.
        this.Options = GetApiKeyTypeOptions(this.key.ApiKey_Configuration.Value, this.tasks);
    }

    public Data.Tables.ApiKeys KeyInfo => this.key;
    public ApiKey Key => this.key.ApiKey_Configuration.Value;
    public ApiKeyType ApiKeyType
    {
        // Derived from the runtime type of Options, so it always agrees with the classification
        // GetApiKeyTypeOptions made in the constructor.
        get => this.Options switch
        {
            SystemApiKeyOptions => ApiKeyType.System,
            FeedApiKeyOptions => ApiKeyType.Feed,
            PersonalApiKeyOptions => ApiKeyType.Personal,
            _ => ApiKeyType.Other
        };
    }
    public ApiKeyTypeOptions Options { get; }
    public ApiKeyBodyLogging BodyLogging => GetBodyLogging(this.Key);

    /// <summary>
    /// Text-only overload: passes null for the key bytes.
    /// </summary>
    public static int CreateOrUpdateApiKey(
        int? apiKeyId,
        string? keyText,
        string name,
        string? description,
        DateTime? expirationDate,
        ApiKeyBodyLogging logging,
        ApiKeyTypeOptions options
    ) => CreateOrUpdateApiKey(
            apiKeyId,
            keyText,
            null,
            name,
            description,
            expirationDate,
            logging,
            options
        );
    /// <summary>
    /// Bytes-only overload: passes null for the key text.
    /// </summary>
    public static int CreateOrUpdateApiKey(
        int? apiKeyId,
        byte[]? keyBytes,
        string name,
        string? description,
        DateTime? expirationDate,
        ApiKeyBodyLogging logging,
        ApiKeyTypeOptions options
    ) => CreateOrUpdateApiKey(
            apiKeyId,
            null,
            keyBytes,
            name,
            description,
            expirationDate,
            logging,
            options
        );
    public static int CreateOrUpdateApiKey(
        int? apiKeyId,
        string? keyText,
        byte[]? keyBytes,
        string name,
        string? description,
        DateTime? expirationDate,
        ApiKeyBodyLogging logging,
        ApiKeyTypeOptions options
    )
    {
        // Each body-logging choice is stored as two negative flags. For example, Response sets
        // DoNotLogRequest only, and GetBodyLogging maps that pair back to Response.
        var apiKey = new Privobex.AlreFen.ApiKeys.ApiKey()
        {
            DoNotLogRequest = logging is ApiKeyBodyLogging.None or ApiKeyBodyLogging.Response,
            DoNotLogResponse = logging is ApiKeyBodyLogging.None or ApiKeyBodyLogging.Request
        };

        IEnumerable<ApiKeyTaskEntry>? taskEntries = null;
        if (options is SystemApiKeyOptions systemKey)
        {
            // Full control grants the native API and forces the feeds and SBOM flags on too.
            // GetApiKeyTypeOptions rebuilds the same ORs when reading the key back.
            apiKey.AllowNativeApi = systemKey.AllowFullControl;
            apiKey.AllowFeedsApi = systemKey.AllowFullControl || systemKey.AllowFeedsApi;
            apiKey.AllowSbomApi = systemKey.AllowFullControl || systemKey.AllowSbomApi;
            apiKey.AllowSbomUpload = systemKey.AllowFullControl || systemKey.AllowSbomUpload;
        }
        else if (options is FeedApiKeyOptions feedKey)
        {
            // Feed keys carry no API flags. Their permissions live entirely in the task entries
            // built below.
            apiKey.UseApiKeyTasks = true;
            taskEntries = GetApiKeyTaskEntries(feedKey);
        }
        else if (options is PersonalApiKeyOptions personalKey)
        {
            apiKey.ImpersonateUser = personalKey.ImpersonateUser;
        }
        else if (options is OtherApiKeyOptions otherKey)
        {
            apiKey.ImpersonateUser = otherKey.ImpersonateUser;
            apiKey.AllowNativeApi = otherKey.AllowSystemAndNativeApi;
            apiKey.AllowFeedManagementApi = otherKey.AllowFeedManagementApi; 
            apiKey.AllowPackagePromotionApi = otherKey.AllowPackagePromotionApi;
            apiKey.AllowRepackagingApi = otherKey.AllowRepackagingApi;
            apiKey.AllowSbomApi = otherKey.AllowSbomApi;
            apiKey.AllowSbomUpload = otherKey.AllowSbomUpload;
        }

        // Feed keys send their task entries, and every other type sends an empty list. If the call
        // returns null, `.Value` throws InvalidOperationException instead of returning an id.
        return DB.ApiKeys_CreateOrUpdateApiKey(
            keyText,
            description,
            Persistence.SerializeToPersistedObjectXml(apiKey),
            name,
            taskEntries ?? [],
            expirationDate,
            keyBytes,
            apiKeyId
        )!.Value;
    }

    public IList<ApiKeyTasks> Tasks => this.tasks;

    int IApiKeyData.ApiKey_Id => this.key.ApiKey_Id;
    string IApiKeyData.ApiKey_Text => this.key.ApiKey_Text;
    string IApiKeyData.ApiKey_Description => this.key.ApiKey_Description;
    /// <summary>
    /// The configuration is serialized to XML again on each access rather than cached.
    /// </summary>
    string IApiKeyData.ApiKey_Configuration => this.key.ApiKey_Configuration.WriteToXml();

    /// <summary>
    /// Order matters. Personal needs a non-blank ImpersonateUser with every flag false. Feed needs
    /// only UseApiKeyTasks. System ignores the native, feeds and SBOM flags. For example, a key
    /// with a blank user and all flags false fails the Personal and Feed checks and is classified
    /// as System.
    /// </summary>
    public static ApiKeyType GetApiKeyType(ApiKey key)
    {
        if (!string.IsNullOrWhiteSpace(key.ImpersonateUser)
            && key is not null
            && key.AllowFeedManagementApi == false
            && key.AllowNativeApi == false
            && key.AllowPackagePromotionApi == false
            && key.AllowRepackagingApi == false
            && key.AllowFeedsApi == false
            && key.UseApiKeyTasks == false
            && key.AllowSbomApi == false
            && key.AllowSbomUpload == false)
        {
            return ApiKeyType.Personal;
        }
        if (string.IsNullOrWhiteSpace(key.ImpersonateUser)
            && key is not null
            && key.AllowFeedManagementApi == false
            && key.AllowNativeApi == false
            && key.AllowPackagePromotionApi == false
            && key.AllowRepackagingApi == false
            && key.AllowFeedsApi == false
            && key.UseApiKeyTasks == true
            && key.AllowSbomApi == false
            && key.AllowSbomUpload == false)
        {
            return ApiKeyType.Feed;
        }
        if (string.IsNullOrWhiteSpace(key.ImpersonateUser)
            && key is not null
            && key.AllowFeedManagementApi == false
            && key.AllowPackagePromotionApi == false
            && key.AllowRepackagingApi == false
            && key.UseApiKeyTasks == false)
        {
            return ApiKeyType.System;
        }
        return ApiKeyType.Other;
    }
    /// <summary>
    /// Uses the same three checks in the same order as GetApiKeyType, but returns a populated
    /// options record instead of an enum value.
    /// </summary>
    public static ApiKeyTypeOptions GetApiKeyTypeOptions(ApiKey key, IList<ApiKeyTasks> tasks)
    {
        if (!string.IsNullOrWhiteSpace(key.ImpersonateUser)
            && key is not null
            && key.AllowFeedManagementApi == false
            && key.AllowNativeApi == false
            && key.AllowPackagePromotionApi == false
            && key.AllowRepackagingApi == false
            && key.AllowFeedsApi == false
            && key.UseApiKeyTasks == false
            && key.AllowSbomApi == false
            && key.AllowSbomUpload == false)
        {
            return new PersonalApiKeyOptions(key.ImpersonateUser);
        }
        else if (string.IsNullOrWhiteSpace(key.ImpersonateUser)
            && key is not null
            && key.AllowFeedManagementApi == false
            && key.AllowNativeApi == false
            && key.AllowPackagePromotionApi == false
            && key.AllowRepackagingApi == false
            && key.AllowFeedsApi == false
            && key.UseApiKeyTasks == true
            && key.AllowSbomApi == false
            && key.AllowSbomUpload == false)
        {
            int? feedId = null;
            int? feedGroupId = null;
            bool downloadAndView = false;
            bool add = false;
            bool promote = false;
            bool overwriteAndDelete = false;

            // The first entry that sets a feed or a group fixes the scope. Later entries scoped
            // the other way are skipped. With tasks [feed 5 Download, group 3 Push], the second is
            // skipped, giving feed 5 with downloadAndView true and add false. An empty list gives
            // null ids and all permissions false.
            foreach (var taskEntry in tasks)
            {
                if (feedId != null && taskEntry.FeedGroup_Id != null)
                    continue;
                if (feedGroupId != null && taskEntry.Feed_Id != null)
                    continue;

                // Each entry that is not skipped overwrites both ids, so the last kept entry's ids
                // are the ones returned.
                feedId = taskEntry.Feed_Id;
                feedGroupId = taskEntry.FeedGroup_Id;
                // Either of the two tasks in each pair sets the combined permission, so a single
                // stored Download task alone reads back as DownloadAndView.
                downloadAndView = downloadAndView || taskEntry.Task_Id == (int)TaskType.DownloadPackage;
                downloadAndView = downloadAndView || taskEntry.Task_Id == (int)TaskType.ViewPackageDetails;
                add = add || taskEntry.Task_Id == (int)TaskType.PushPackage;
                promote = promote || taskEntry.Task_Id == (int)TaskType.PromotePackage;
                overwriteAndDelete = overwriteAndDelete || taskEntry.Task_Id == (int)TaskType.OverwritePackage;
                overwriteAndDelete = overwriteAndDelete || taskEntry.Task_Id == (int)TaskType.DeletePackage;
            }

            return new FeedApiKeyOptions(feedId, feedGroupId, downloadAndView, add, promote, overwriteAndDelete);
        }
        else if (string.IsNullOrWhiteSpace(key.ImpersonateUser)
            && key is not null
            && key.AllowFeedManagementApi == false
            && key.AllowPackagePromotionApi == false
            && key.AllowRepackagingApi == false
            && key.UseApiKeyTasks == false)
        {
            // Native API access implies the other three permissions, matching the ORs applied when
            // the key was written.
            return new SystemApiKeyOptions(key.AllowNativeApi, key.AllowNativeApi || key.AllowFeedsApi, key.AllowNativeApi || key.AllowSbomApi, key.AllowNativeApi || key.AllowSbomUpload);
        }

        // This is the fallback for any mix the earlier checks reject, for example a non-blank user
        // combined with any API flag.
        return new OtherApiKeyOptions(
            key.ImpersonateUser,
            key.AllowNativeApi,
            key.AllowFeedManagementApi,
            key.AllowPackagePromotionApi,
            key.AllowRepackagingApi,
            key.AllowSbomApi,
            key.AllowSbomUpload
        );
    }
    /// <summary>
    /// Inverts the two flags set in CreateOrUpdateApiKey. When neither flag is set, both bodies are
    /// logged.
    /// </summary>
    public static ApiKeyBodyLogging GetBodyLogging(ApiKey key)
    {
        if (key.DoNotLogRequest && key.DoNotLogResponse)
            return ApiKeyBodyLogging.None;
        if (key.DoNotLogRequest && !key.DoNotLogResponse)
            return ApiKeyBodyLogging.Response;
        if (!key.DoNotLogRequest && key.DoNotLogResponse)
            return ApiKeyBodyLogging.Request;
        
        return ApiKeyBodyLogging.Both;
    }
    public static byte[] HashApiKey(string keyText)
    {
        // A salt size of zero means the derived 32 bytes depend only on the text and the 10000
        // PBKDF2-SHA256 iterations, so the same text always yields the same bytes.
        using var rfc = new Rfc2898DeriveBytes(keyText, 0, 10000, HashAlgorithmName.SHA256);
        return rfc.GetBytes(32);
    }
    /// <summary>
    /// Returns 40 lowercase hexadecimal characters, which is 20 random bytes from the cryptographic
    /// generator.
    /// </summary>
    public static string GenerateKey() => RandomNumberGenerator.GetHexString(40, true);
    /// <summary>
    /// This is an iterator, so the single database call runs when enumeration starts. Each key then
    /// scans the full task list for rows with its own ApiKey_Id.
    /// </summary>
    public static IEnumerable<AlreFenApiKey> GetAllApiKeys()
    {
        var (keys, tasks) = DB.ApiKeys_GetApiKeys();
        foreach (var key in keys)
            yield return new AlreFenApiKey(
                key,
                tasks.Where(t => t.ApiKey_Id == key.ApiKey_Id).ToList()
            );
    }

    /// <summary>
    /// Yields between zero and six entries, all sharing the options' feed and group ids. Paired
    /// permissions expand to two task rows each, which GetApiKeyTypeOptions folds back into one
    /// flag.
    /// </summary>
    internal static IEnumerable<ApiKeyTaskEntry> GetApiKeyTaskEntries(FeedApiKeyOptions feedKey)
    {
        if (feedKey.DownloadAndView)
        {
            yield return new ApiKeyTaskEntry()
            {
                Feed_Id = feedKey.FeedId,
                FeedGroup_Id = feedKey.FeedGroupId,
                Task_Id = (int)TaskType.DownloadPackage
            };
            yield return new ApiKeyTaskEntry()
            {
                Feed_Id = feedKey.FeedId,
                FeedGroup_Id = feedKey.FeedGroupId,
                Task_Id = (int)TaskType.ViewPackageDetails
            };
        }
        if (feedKey.Add)
        {
            yield return new ApiKeyTaskEntry()
            {
                Feed_Id = feedKey.FeedId,
                FeedGroup_Id = feedKey.FeedGroupId,
                Task_Id = (int)TaskType.PushPackage
            };
        }
        if (feedKey.Promote)
        {
            yield return new ApiKeyTaskEntry()
            {
                Feed_Id = feedKey.FeedId,
                FeedGroup_Id = feedKey.FeedGroupId,
                Task_Id = (int)TaskType.PromotePackage
            };
        }
        if (feedKey.OverwriteAndDelete)
        {
            yield return new ApiKeyTaskEntry()
            {
                Feed_Id = feedKey.FeedId,
                FeedGroup_Id = feedKey.FeedGroupId,
                Task_Id = (int)TaskType.OverwritePackage
            };
            yield return new ApiKeyTaskEntry()
            {
                Feed_Id = feedKey.FeedId,
                FeedGroup_Id = feedKey.FeedGroupId,
                Task_Id = (int)TaskType.DeletePackage
            };
        }
    }
}

/// <summary>
/// Empty base record. Code branches on the concrete subtype through pattern matching rather than
/// through members.
/// </summary>
public abstract record ApiKeyTypeOptions
{
}
/// <summary>
/// AllowFullControl maps to the native API flag and implies the other three flags.
/// </summary>
public sealed record SystemApiKeyOptions(bool AllowFullControl, bool AllowFeedsApi, bool AllowSbomApi, bool AllowSbomUpload) : ApiKeyTypeOptions;
public sealed record PersonalApiKeyOptions(string? ImpersonateUser) : ApiKeyTypeOptions;
/// <summary>
/// FeedId and FeedGroupId are copied onto every task entry this key produces.
/// </summary>
public sealed record FeedApiKeyOptions(int? FeedId, int? FeedGroupId, bool DownloadAndView, bool Add, bool Promote, bool OverwriteAndDelete) : ApiKeyTypeOptions;
