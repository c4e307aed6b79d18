namespace Privobex.AlreFen.Executions.FeedDownloaders;

/// <summary>
/// Identifies one universal package version by group (may be empty), name and version.
/// </summary>
public readonly struct UpackFetchInfo(string group, string name, string version) : IPackageFetchInfo
{
    public string Group { get; } = group ?? string.Empty;
    public string Name { get; } = name;
    public string Version { get; } = version;
    public string FullName => string.IsNullOrEmpty(this.Group) ? this.Name : $"{this.Group}/{this.Name}";

    string IPackageFetchInfo.Name => this.FullName;

    public override string ToString() => $"{this.FullName} {this.Version}";
}
