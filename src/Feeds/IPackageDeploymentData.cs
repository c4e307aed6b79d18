using System;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Read-only record of a package deployment: application, URL, target, user, description, and a
/// date with offset.
/// </summary>
public interface IPackageDeploymentData
{
    string Application { get; }
    string Url { get; }
    string Target { get; }
    string UserName { get; }
    string Description { get; }
    DateTimeOffset Date { get; }
}
