/*
 * Extends the base API key with persisted switches for package promotion, repackaging, feed
 * management, feeds, SBOM access and SBOM upload, plus a switch for API key tasks. Body logging,
 * key type and key hashing are worked out by AlreFenApiKey from this instance. Stored name/value
 * pairs that deserialization could not assign pass through OnDeserializedMissingProperties, which
 * maps an AllowFeedApi entry onto AllowFeedsApi.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using Privobex.AlreFen.ApiKeys;
using Privobex.Serialization;
using Privobex.Web.Handlers;
using Privobex.Web.Handlers.Implementation;

namespace Privobex.AlreFen.ApiKeys
{
    public sealed class ApiKey : Privobex.Web.Handlers.ApiKey, IMissingPersistentPropertyHandler
    {
        [Persistent]
        public bool AllowPackagePromotionApi { get; set; }
        [Persistent]
        public bool AllowRepackagingApi { get; set; }
        [Persistent]
        public bool AllowFeedManagementApi { get; set; }
        [Persistent]
        public bool AllowFeedsApi { get; set; }
        [Persistent]
        public bool AllowSbomApi { get; set; }
        [Persistent]
        public bool AllowSbomUpload { get; set; }
        [Persistent]
        public bool UseApiKeyTasks { get; set; }

        public ApiKeyBodyLogging BodyLogging => AlreFenApiKey.GetBodyLogging(this);
        public ApiKeyType ApiKeyType => AlreFenApiKey.GetApiKeyType(this);

        public static byte[] HashApiKey(string keyText) => AlreFenApiKey.HashApiKey(keyText);

        void IMissingPersistentPropertyHandler.OnDeserializedMissingProperties(IReadOnlyDictionary<string, string> missingProperties)
        {
            // When there is no AllowFeedApi entry, AllowFeedsApi keeps whatever value was
            // deserialized.
            if (missingProperties.TryGetValue("AllowFeedApi", out var allowFeedApi))
            {
                // For example, "TRUE" with an empty ImpersonateUser grants feeds access, but
                // "true" on a key that impersonates a user does not.
                this.AllowFeedsApi = string.Equals(allowFeedApi, "true", System.StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(this.ImpersonateUser);
            }
        }
    }
}
