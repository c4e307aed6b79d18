namespace Privobex.AlreFen.Executions.FeedDownloaders;

/// <summary>
/// Identifies one Visual Studio extension version by its id and version text.
/// </summary>
public readonly struct VsixFetchInfo(string name, string version) : IPackageFetchInfo
{
    public string Name { get; } = name;
    public string Version { get; } = version;

    public override string ToString() => $"{this.Name} {this.Version}";
}
