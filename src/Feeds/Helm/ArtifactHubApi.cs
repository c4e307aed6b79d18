#nullable enable

namespace Privobex.AlreFen.Feeds.Helm;

/// <summary>
/// Top-level shape of the package search response; each entry is a chart together with its latest
/// version fields.
/// </summary>
internal sealed class ArtifactHubPackagesResponse
{
    public required IEnumerable<ArtifactHubChart2> Packages { get; init; }
}

/// <summary>
/// Derives from ArtifactHubChartVersion so the chart carries its own Version and Ts next to the
/// optional list of all versions.
/// </summary>
internal sealed class ArtifactHubChart2 : ArtifactHubChartVersion
{

    /// <summary>
    /// Package name (chart name).
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Helm repository information.
    /// </summary>
    public required ArtifactHubRepository Repository { get; init; }

    /// <summary>
    /// README.md contents.
    /// </summary>
    public string? Readme { get; init; }

    /// <summary>
    /// Description from Chart.yaml.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// License from Chart.yaml.
    /// </summary>
    public string? License { get; init; }

    /// <summary>
    /// True if the package is deprecated.
    /// </summary>
    public bool Deprecated { get; init; }

    /// <summary>
    /// Path to icon image.
    /// </summary>
    public string? LogoImageId { get; init; }

    /// <summary>
    /// All versions, if this instance is returned from the packages/helm/{repo}/{chart} endpoint.
    /// </summary>
    public IEnumerable<ArtifactHubChartVersion>? AvailableVersions { get; init; }
}

/// <summary>
/// Shared by a chart entry and each item of AvailableVersions; Version is required, Ts may be
/// absent.
/// </summary>
internal class ArtifactHubChartVersion
{
    /// <summary>
    /// Version string.
    /// </summary>
    public required string Version { get; init; }

    /// <summary>
    /// Time of upload.
    /// </summary>
    public long? Ts { get; init; }
}

/// <summary>
/// Describes the helm repository containing a chart.
/// </summary>
/// <param name="Name">Logical name of the repository.</param>
/// <param name="Url">URL of the repository.</param>
internal readonly record struct ArtifactHubRepository(string Name, string Url);
