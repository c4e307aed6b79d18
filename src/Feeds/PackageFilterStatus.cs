namespace Privobex.AlreFen.Feeds;

/// <summary>
/// What a connector's filters decided about a package. Written from its callers in src/.
/// </summary>
public enum PackageFilterStatus
{
    /// <summary>No filter applied to the package.</summary>
    Unfiltered,
    /// <summary>A deny filter matched the package.</summary>
    ExplicitlyDenied,
    /// <summary>Allow filters exist and none matched the package.</summary>
    ImplicitlyDenied
}
