namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Details of a package download: user, client IP, user agent and deployment data.
/// </summary>
public interface IPackageDownloadContext
{
    IPackageDeploymentData GetDeploymentData();
    string UserName { get; }
    string ClientIPAddress { get; }
    string UserAgent { get; }
}
