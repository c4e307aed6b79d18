namespace Privobex.AlreFen.Notifiers;

/// <summary>
/// Sent for each vulnerability of a newly added package.
/// </summary>
[Serializable]
public sealed class NewVulnerabilityNotifier : Notifier<IVulnerabilityActivity>
{
    protected override string DefaultWebhookContent => "$ToJson(%(\n    package: $PackageId,\n    version: $PackageVersion,\n    vulnerability: $VulnerabilityId,\n    score: $VulnerabilityScore,\n    feed: $FeedName\n))";
    protected override string DefaultEmailSubject => "Vulnerability $VulnerabilityId found in $PackageId $PackageVersion";
    protected override string DefaultEmailBody => "$PackageId $PackageVersion in $FeedName is affected by $VulnerabilityId (score $VulnerabilityScore): $VulnerabilityTitle";
}

/// <summary>
/// Sent when a build analysis raises issues.
/// </summary>
[Serializable]
public sealed class BuildIssueNotifier : Notifier<IBuildActivity>
{
    protected override string DefaultWebhookContent => "$ToJson(%(\n    project: $ProjectName,\n    build: $BuildNumber,\n    issues: $IssueCount\n))";
    protected override string DefaultEmailSubject => "Issues found in $ProjectName build $BuildNumber";
    protected override string DefaultEmailBody => "$IssueCount issue(s) found in $ProjectName build $BuildNumber.";
}

/// <summary>
/// Sent when a package is found to be noncompliant.
/// </summary>
[Serializable]
public sealed class NonCompliantPackageNotifier : Notifier<IPackageComplianceActivity>
{
    protected override string DefaultWebhookContent => "$ToJson(%(\n    package: $PackageId,\n    version: $PackageVersion,\n    result: $ComplianceResult,\n    feed: $FeedName\n))";
    protected override string DefaultEmailSubject => "$PackageId $PackageVersion in $FeedName is $ComplianceResult";
    protected override string DefaultEmailBody => "$PackageId $PackageVersion in $FeedName is $ComplianceResult: $ComplianceDetails";
}

/// <summary>
/// Sent for API keys that are about to expire; the @ApiKeys function lists them.
/// </summary>
[Serializable]
public sealed class ApiKeyExpiringNotifier : Notifier<IApiKeyActivity>
{
    protected override string DefaultWebhookContent => "$ToJson(@ApiKeys)";
    protected override string DefaultEmailSubject => "API keys are expiring";
    protected override string DefaultEmailBody => "One or more API keys expire soon.";
}
