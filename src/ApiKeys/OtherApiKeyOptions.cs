namespace Privobex.AlreFen.ApiKeys;

/// <summary>
/// Options of a key that is neither a system, feed nor personal key: any mix of the flags.
/// </summary>
public sealed record OtherApiKeyOptions(
    string? ImpersonateUser,
    bool AllowSystemAndNativeApi,
    bool AllowFeedManagementApi,
    bool AllowPackagePromotionApi,
    bool AllowRepackagingApi,
    bool AllowSbomApi,
    bool AllowSbomUpload
) : ApiKeyTypeOptions;
