/*
 * Converts a remote universal package version into extension metadata, but only when its
 * properties show that it targets net8.0, lists the current product (unless allProducts is set)
 * and needs an SDK version no newer than the running one.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.Extensibility;
using Privobex.UPack.Net;

namespace Privobex.AlreFen.Den;

/// <summary>
/// Basic extension metadata received from the Extension Feed API.
/// </summary>
public sealed record RemoteExtensionInfo(
    string Name,
    Privobex.Extensibility.ExtensionVersion Version, 
    DateTimeOffset Published, 
    System.Version SdkVersion,
    string? Title = null, 
    string? Description = null, 
    string? IconUrl = null
)
{
    /// <summary>
    /// The running SDK version is read once from the SDK assembly; with PublicationOnly, threads
    /// that race may each compute it, but only one result is kept.
    /// </summary>
    private static readonly Lazy<System.Version> ProductSdkVersion = new Lazy<System.Version>(()=> typeof(Privobex.SDK).Assembly.GetName().Version!, LazyThreadSafetyMode.PublicationOnly);

    internal static bool TryCreate(RemoteUniversalPackageVersion p, [NotNullWhen(true)] out RemoteExtensionInfo? value, bool allProducts = false)
    {
        value = null;
        // The property must be an object array that contains "net8.0"; a missing key or any other
        // value type rejects the package.
        if (!p.AllProperties.TryGetValue("_targetFrameworks", out var targetFrameworks) 
            || targetFrameworks is not object[] frameworks
            || !frameworks.Contains("net8.0"))
        {
            return false;
        }

        if (!allProducts)
        {
            if (!p.AllProperties.TryGetValue("_privobexProducts", out var privobexProducts)
                || privobexProducts is not object[] productNames
                || !productNames.Contains(Privobex.SDK.ProductName))
            {
                return false;
            }
        }

        if (!p.AllProperties.TryGetValue("_privobexSdkVersion", out var supportedSdkVersion)
            || !System.Version.TryParse(supportedSdkVersion?.ToString(), out var sdkVersion)
            || sdkVersion > ProductSdkVersion.Value)
        {
            return false;
        }

        value = new RemoteExtensionInfo(
            Name: p.Name,
            Version: new ExtensionVersion(p.Version.Major, p.Version.Minor, p.Version.Patch, p.Version.Prerelease, null),
            Published: p.PublishedDate,
            SdkVersion: sdkVersion,
            Title: p.Title,
            Description: p.Description,
            IconUrl: p.Icon);
        return true;
    }
}
