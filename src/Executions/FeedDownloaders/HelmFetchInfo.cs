namespace Privobex.AlreFen.Executions.FeedDownloaders;

/// <summary>
/// Identifies one Helm chart version by its name and the package URL it is keyed by in the index.
/// </summary>
public readonly struct HelmFetchInfo(string name, string purlString) : IPackageFetchInfo
{
    public string Name { get; } = name;
    public string PurlString { get; } = purlString;

    public override string ToString() => this.PurlString;
}
