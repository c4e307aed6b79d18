/*
 * Holds an immutable snapshot of a license key's validation and activation status. One factory
 * copies each field from validated license details. The other factory builds an edge-node snapshot
 * that reports itself valid with no key or activation code.
 */
using Privobex.Licensing;

namespace Privobex.AlreFen.Licensing;

public record AlreFenLicenseKeyDetailsFacade
{
    /// <summary>
    /// Creates a details facade from raw license details.
    /// </summary>
    public static AlreFenLicenseKeyDetailsFacade CreateFromLicenseDetails(LicenseDetails<AlreFenLicenseKey> key)
    {
        // Copies ten fields one-for-one with no checks, so IsValid is whatever the supplied
        // details reported.
        return new AlreFenLicenseKeyDetailsFacade()
        {
            RawLicenseKey = key.RawLicenseKey,
            LicenseKey = key.LicenseKey,
            IsLicenseKeyValid = key.IsLicenseKeyValid,
            IsLicenseKeyExpired = key.IsLicenseKeyExpired,
            LicenseKeyStatusDescription = key.LicenseKeyStatusDescription,
            ActivationCode = key.ActivationCode,
            InActivationGracePeriod = key.InActivationGracePeriod,
            IsActivationCodeValid = key.IsActivationCodeValid,
            ActivationCodeStatusDescription = key.ActivationCodeStatusDescription,
            IsValid = key.IsValid,
        };
    }

    public static AlreFenLicenseKeyDetailsFacade CreateForEdgeNode()
    {
        // RawLicenseKey and LicenseKey stay null here, so code that reads LicenseKey properties
        // through null-conditional access sees null, while the validity flags are all set to pass.
        return new AlreFenLicenseKeyDetailsFacade()
        {
            IsLicenseKeyValid = true,
            IsLicenseKeyExpired = false,
            LicenseKeyStatusDescription = "Key not required for Edge Node",
            ActivationCode = null,
            InActivationGracePeriod = false,
            IsActivationCodeValid = true,
            ActivationCodeStatusDescription = "Activation not required",
            IsValid = true,
        };
    }

    /// <summary>
    /// All properties are init-only, so a snapshot cannot change after either factory builds it.
    /// </summary>
    public string? RawLicenseKey { get; init; }
    public AlreFenLicenseKey? LicenseKey { get; init; }
    public bool IsLicenseKeyValid { get; init; }
    public bool IsLicenseKeyExpired { get; init; }
    public string? LicenseKeyStatusDescription { get; init; }
    public string? ActivationCode { get; init; }
    public bool InActivationGracePeriod { get; init; }
    public bool IsActivationCodeValid { get; init; }
    public string? ActivationCodeStatusDescription { get; init; }
    public bool IsValid { get; init; }
}
