// Stand-in for the maker's SDK: Privobex.Licensing (LicenseValidator, LicenseDetails<TKey>, AlreFenLicenseKey, AlreFenLicenseType),
// written from their callers src/Licensing/LicensingInformation.cs and AlreFenLicenseKeyDetailsFacade.cs.
// The real validator checks signed keys and activation codes. This stand-in keeps the check in force by refusing every key and
// every activation code: it decodes nothing and never makes a key, so no licence is ever reported valid.
using System.Security.Cryptography;
using System.Text;

namespace Privobex.Licensing;

public enum AlreFenLicenseType
{
    Free,
    Trial,
    Enterprise
}

/// <summary>The features a licence key grants (never produced by this stand-in).</summary>
public sealed class AlreFenLicenseKey
{
    public AlreFenLicenseType LicenseType { get; init; }
    public bool HighAvailability { get; init; }
    public bool LoadBalancing { get; init; }
    public bool AllowFreeConnectors { get; init; }
    public bool Whitelabeling { get; init; }
    public int EdgeNodeServerCount { get; init; }
}

/// <summary>The result of checking a licence key and its activation codes.</summary>
public sealed class LicenseDetails<TKey> where TKey : class
{
    public string? RawLicenseKey { get; init; }
    /// <summary>The decoded key; null unless the key is valid.</summary>
    public TKey? LicenseKey { get; init; }
    public bool IsLicenseKeyValid { get; init; }
    public bool IsLicenseKeyExpired { get; init; }
    public string? LicenseKeyStatusDescription { get; init; }
    public string? ActivationCode { get; init; }
    public bool InActivationGracePeriod { get; init; }
    public bool IsActivationCodeValid { get; init; }
    public string? ActivationCodeStatusDescription { get; init; }
    /// <summary>A valid key that is activated (or still in its activation grace period).</summary>
    public bool IsValid => this.IsLicenseKeyValid && !this.IsLicenseKeyExpired && (this.IsActivationCodeValid || this.InActivationGracePeriod);
}

public static class LicenseValidator
{
    private static readonly Lazy<string?> machineUID = new(ComputeMachineUID);

    /// <summary>A stable identifier of this machine, which activation codes are bound to.</summary>
    public static string? MachineUID => machineUID.Value;

    /// <summary>Checks a key and its activation codes. This stand-in accepts no key: the result is never valid and has no decoded key.</summary>
    public static LicenseDetails<AlreFenLicenseKey> GetAlreFenKeyStatus(string? key, string[]? activationCodes)
    {
        var hasKey = !string.IsNullOrWhiteSpace(key);
        var code = activationCodes?.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c));
        return new LicenseDetails<AlreFenLicenseKey>
        {
            RawLicenseKey = key,
            LicenseKey = null,
            IsLicenseKeyValid = false,
            IsLicenseKeyExpired = false,
            LicenseKeyStatusDescription = hasKey ? "The license key is not valid." : "No license key is entered.",
            ActivationCode = code,
            InActivationGracePeriod = false,
            IsActivationCodeValid = false,
            ActivationCodeStatusDescription = code == null ? "The license key is not activated." : "The activation code is not valid."
        };
    }

    /// <summary>Whether an activation code belongs to the key; this stand-in refuses every code.</summary>
    public static bool ValidateActivationCode(string? activationCode, string? key) => false;

    /// <summary>Whether an activation code belongs to the key and this machine; this stand-in refuses every code.</summary>
    public static bool ValidateActivationCode(string? activationCode, string? key, string? machineUID) => false;

    private static string? ComputeMachineUID()
    {
        string? source = null;
        foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
        {
            try
            {
                if (File.Exists(path))
                {
                    source = File.ReadAllText(path).Trim();
                    if (source.Length > 0)
                        break;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
        if (string.IsNullOrEmpty(source))
            source = Environment.MachineName;
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)))[..32];
    }
}
