/*
 * Identifies one PyPI file to fetch by download URL, file name and project name.
 */
namespace Privobex.AlreFen.Executions.FeedDownloaders;

public readonly struct PypiFetchInfo(string url, string fileName, string name) : IPackageFetchInfo
{
    public string Url { get; } = url;
    public string FileName { get; } = fileName;
    public string Name { get; } = name;
    public override string ToString() => FileName;
}
