using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Vulnerabilities;

namespace Privobex.AlreFen.Notifiers;

/// <summary>
/// Implemented by notification event args.
/// </summary>
public interface IActivity
{
    /// <summary>
    /// Gets the ID of the feed this activity is associated with, if any.
    /// </summary>
    FeedId? FeedId { get; }
}

/// <summary>
/// Implemented by notification event args related to API keys.
/// </summary>
public interface IApiKeyActivity : IActivity
{
    /// <summary>
    /// Gets a list of the API Keys this event is related to.
    /// </summary>
    IList<Data.Tables.ApiKeys> ApiKeys { get; set; }
}

/// <summary>
/// Implemented by notification event args related to builds.
/// </summary>
public interface IBuildActivity : IActivity
{
    /// <summary>
    /// Gets detailed metadata about this build.
    /// </summary>
    ProjectBuilds_Extended Build { get; }
    /// <summary>
    /// Gets a list of the issues that pertain to this build. This may not include resolved or closed issues.
    /// </summary>
    IList<ProjectIssues_Extended> Issues { get; }
}

/// <summary>
/// Implemented by notification event args related to events.
/// </summary>
public interface IEventActivity : IActivity
{
    /// <summary>
    /// Gets the name of the user that triggered the event.
    /// </summary>
    string UserName { get; }
    /// <summary>
    /// Gets the event code.
    /// </summary>
    string EventCode { get; }
    /// <summary>
    /// Gets detailed information about the event. These details vary by <see cref="EventCode"/>.
    /// </summary>
    IReadOnlyDictionary<string, string> EventDetails { get; }
}

/// <summary>
/// Implemented by notification event args related to packages.
/// </summary>
public interface IPackageActivity : IActivity
{
    /// <summary>
    /// Gets references to the package associated with this activity.
    /// </summary>
    IStandardPackageMetadata PackageMetadata { get; }
    /// <summary>
    /// Gets specific property associated with the package.
    /// </summary>
    /// <param name="name">Name of the property to get.</param>
    /// <param name="cancellationToken">Token to check for cancellation.</param>
    /// <returns>Value associated with the property.</returns>
    ValueTask<object?> GetPropertyAsync(string name, CancellationToken cancellationToken);
}

/// <summary>
/// Implemented by notification event args related to package compliance.
/// </summary>
public interface IPackageComplianceActivity : IPackageActivity, IActivity
{
    /// <summary>
    /// Gets the compliance result.
    /// </summary>
    string ComplianceResult { get; }
    /// <summary>
    /// Gets the detailed compliance results.
    /// </summary>
    string? ComplianceDetails { get; }
}

/// <summary>
/// Implemented by notification event args related to vulnerabilities.
/// </summary>
public interface IVulnerabilityActivity : IPackageActivity
{
    /// <summary>
    /// Gets details about the vulnerability.
    /// </summary>
    VulnerabilityMan.Vulnerability Vulnerability { get; }
}
