using System.Runtime.Caching;
using Privobex.Licensing;
using Privobex.Web;

namespace Privobex.AlreFen.Licensing;

/// <summary>
/// Static entry point for license state. The parsed license is cached in MemoryCache.Default under
/// "AlreFenLicenseKeyInfo", and only when it is valid.
/// </summary>
public sealed class LicensingInformation
{
    private const int MaxAutoActivationAttempts = 10;

    private static int autoActivationAttemptCount;

    public static AlreFenLicenseKeyDetailsFacade? Current => GetLicenseInfoFromCacheIfPossible();

    /// <summary>
    /// Swallows any exception from method and returns defaultReturn instead. Flags that pass true
    /// here therefore treat an unreadable license as free.
    /// </summary>
    private static TReturn Try<TReturn>(Func<TReturn> method, TReturn defaultReturn = default!)
    {
        try
        {
            return method.Invoke()!;
        }
        catch
        {
            return defaultReturn;
        }
    }

    /// <summary>
    /// True if the AlreFen instance is licensed at the free edition, is an edge node, or its license could not be read
    /// </summary>
    public static bool IsFreeEditionEdgeNodeOrInvalid => IsEdgeNode || Try(() => Current?.IsValid != true || Current.LicenseKey?.LicenseType == AlreFenLicenseType.Free, true);

    /// <summary>
    /// True if the AlreFen instance is configured as an edge node.
    /// </summary>
    public static bool IsEdgeNode => AlreFenConfig.Licensing.EdgeNode;

    /// <summary>
    /// True if the AlreFen instance is licensed at the free edition or its license could not be read
    /// </summary>
    public static bool IsFreeEditionOrInvalid => Try(() => Current?.IsValid != true || Current.LicenseKey?.LicenseType == AlreFenLicenseType.Free, true);

    /// <summary>
    /// True if the AlreFen instance is licensed for feed retention (any edition but free; false when the license could not be read)
    /// </summary>
    public static bool IsRetentionInclused => !IsFreeEditionOrInvalid;

    /// <summary>
    /// True if the AlreFen instance is licensed for package replication
    /// </summary>
    public static bool IsReplicationInclused => IsEdgeNode || IsEnterpriseEdition;

    /// <summary>
    /// True if the AlreFen instance is licensed at the trial edition
    /// </summary>
    public static bool IsTrialEdition => Try(() => Current?.LicenseKey?.LicenseType == AlreFenLicenseType.Trial);

    /// <summary>
    /// True if the AlreFen instance is licensed at the trial or EE level
    /// </summary>
    public static bool IsEnterpriseEdition => (Try(() => Current?.LicenseKey?.LicenseType == AlreFenLicenseType.Enterprise && Current?.LicenseKey?.HighAvailability == true) || (IsTrialEdition && AlreFenConfig.Licensing.EnterpriseTrial));

    /// <summary>
    /// True if the AlreFen instance is licensed to use free connectors
    /// </summary>
    public static bool IsFreeConnectorsInclused => Try(() => Current?.LicenseKey?.LicenseType != AlreFenLicenseType.Free && Current?.LicenseKey?.AllowFreeConnectors == true);

    /// <summary>
    /// True if the AlreFen instance is licensed to enable whitelabeling
    /// </summary>
    public static bool IsWhitelabelingInclused => Try(() => Current?.LicenseKey?.LicenseType != AlreFenLicenseType.Free && Current?.LicenseKey?.Whitelabeling == true);

    /// <summary>
    /// True if the AlreFen instance is licensed for load balancing but not high availability
    /// </summary>
    public static bool IsLoadBalancedOnlyEdition => Try(() => Current?.LicenseKey?.LicenseType == AlreFenLicenseType.Enterprise && Current?.LicenseKey?.LoadBalancing == true) && !Current.LicenseKey.HighAvailability;

    public static int? MaxEdgeNodes => AH.NullIf(Current?.LicenseKey?.EdgeNodeServerCount, 0);
    public static bool IsHubNode => MaxEdgeNodes != null;

    public static void FlushCache()
    {
        // Settings are invalidated first so the rebuilt license info reads the current key and
        // activation codes.
        AlreFenConfig.InvalidateCache();

        // The entry is removed from both caches; GetLicenseInfoFromCacheIfPossible reads only
        // MemoryCache.Default.
        AhHttpContext.Current?.Cache.Remove("AlreFenLicenseKeyInfo");

        var cache = MemoryCache.Default;
        if (cache["AlreFenLicenseKeyInfo"] != null)
            cache.Remove("AlreFenLicenseKeyInfo");
    }

    public static async Task AutoActivateAsync()
    {
        // The counter is static, shared across threads and never reset. With a limit of 10, calls
        // one to nine reach the service, and the tenth and later calls return at once.
        if (Interlocked.Increment(ref autoActivationAttemptCount) >= MaxAutoActivationAttempts)
            return;

        var code = await GetActivationCodeAsync();
        // GetActivationCodeAsync returns null when no activation URL is configured, and
        // SetActivationCode then throws.
        SetActivationCode(code);
    }
    public static void SetActivationCode(string code)
    {
        if (string.IsNullOrEmpty(code))
            throw new InvalidOperationException("Activation code not specified.");

        // Trimming before validation and storage keeps " abc" and "abc" from being stored as two
        // codes.
        code = code.Trim();

        if (!LicenseValidator.ValidateActivationCode(code, AlreFenConfig.Licensing.Key))
            throw new InvalidOperationException("Activation code is not valid.");

        // Codes are stored as one comma-separated setting; blank entries are dropped.
        var codes = (AlreFenConfig.Licensing.ActivationCode ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        if (!codes.Contains(code))
        {
            // At most five codes are kept, and the oldest (first) ones are dropped. Five stored
            // codes plus a new one leave the last four plus the new one.
            while (codes.Count >= 5)
                codes.RemoveAt(0);

            codes.Add(code);
            AlreFenConfig.Licensing.ActivationCode = string.Join(',', codes);
        }

        // Flushing makes the next Current rebuild its status with the new code.
        FlushCache();
    }

    public static async Task<string?> GetActivationCodeAsync()
    {
        if (string.IsNullOrEmpty(AlreFenConfig.ServiceUrls.LicenseActivation))
            return null;

        var machineUID = LicenseValidator.MachineUID!;

        var activationCode = await ActivationClient.GetCodeAsync(machineUID).ConfigureAwait(false);

        // Unlike SetActivationCode, this check also binds the code to this machine's UID.
        if (!LicenseValidator.ValidateActivationCode(activationCode, AlreFenConfig.Licensing.Key, machineUID))
            throw new InvalidOperationException("The server returned an invalid activation code.");

        return activationCode;
    }
    public static async Task<string?> RequestTrialKeyAsync(string email, string fullName, AlreFenLicenseType edition)
    {
        if (string.IsNullOrEmpty(AlreFenConfig.ServiceUrls.LicenseRequest))
            return null;

        var trialKey = await ActivationClient.RequestKeyAsync(email, fullName, edition).ConfigureAwait(false);
        if (trialKey is null)
            throw new InvalidOperationException("The server returned an invalid trial key.");

        return trialKey;
    }

    private static AlreFenLicenseKeyDetailsFacade? GetLicenseInfoFromCacheIfPossible()
    {
        var cache = MemoryCache.Default;
        var result = cache["AlreFenLicenseKeyInfo"] as AlreFenLicenseKeyDetailsFacade;
        if (result is not null)
            return result;

        result = GetLicenseInfo();

        // Only valid results are cached, for an absolute 30 minutes. An invalid license is
        // re-evaluated on every access.
        if (result.IsValid)
            cache.Add("AlreFenLicenseKeyInfo", result, DateTimeOffset.UtcNow.AddMinutes(30));

        return result;
    }
    private static AlreFenLicenseKeyDetailsFacade GetLicenseInfo()
    {
        // Edge nodes ignore the license key and activation codes entirely.
        if (AlreFenConfig.Licensing.EdgeNode)
        {
            return AlreFenLicenseKeyDetailsFacade.CreateForEdgeNode();
        }

        var key = AlreFenConfig.Licensing.Key;
        var activationCodes = (AlreFenConfig.Licensing.ActivationCode ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var status = LicenseValidator.GetAlreFenKeyStatus(key, activationCodes);
        return AlreFenLicenseKeyDetailsFacade.CreateFromLicenseDetails(status);
    }

    private static class ActivationClient
    {
        public static async Task<string> GetCodeAsync(string machineUID)
        {
            var client = Privobex.SDK.CreateHttpClient();
            using var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["licenseKey"] = AlreFenConfig.Licensing.Key,
                ["machineUID"] = machineUID,
                ["releaseNumber"] = PrivobexLib.ApplicationVersion?.ToString(3) ?? string.Empty
            });
            using var response = await client.PostAsync(AlreFenConfig.ServiceUrls.LicenseActivation, content).ConfigureAwait(false);
            // Any non-success status throws; the body is otherwise returned unchanged as the code.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        public static async Task<string?> RequestKeyAsync(string email, string fullName, AlreFenLicenseType edition)
        {
            var client = Privobex.SDK.CreateHttpClient();
            using var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["email"] = email,
                ["fullName"] = fullName,
                ["edition"] = edition == AlreFenLicenseType.Free ? "Free" : "Trial",
                ["productCodesCsv"] = "PG"
            });

            using var response = await client.PostAsync(AlreFenConfig.ServiceUrls.LicenseRequest, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            var document = await System.Xml.Linq.XDocument.LoadAsync(await response.Content.ReadAsStreamAsync().ConfigureAwait(false), System.Xml.Linq.LoadOptions.None, default).ConfigureAwait(false);

            // ToDictionary throws if two key elements share a productCode, ignoring case.
            var keys = document.Descendants("key").ToDictionary(k => (string?)k.Attribute("productCode"), k => (string?)k, StringComparer.OrdinalIgnoreCase);
            return keys!.TryGetValue("PG", out var trialKey) ? trialKey : null;
        }
    }
}
