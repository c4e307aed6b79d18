/*
 * Runs a manual feed import: loads the stored credential for CredentialsId, deserializes its
 * configuration into a FeedImportService, validates it, then hands the import to that service. The
 * service reports progress through context callbacks that write the volatile fields, which
 * GetProgress reads to build status text and a percentage. Each failed check logs an error and
 * returns before importing.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.FeedImporters;

public sealed class FeedImportExecution : ManualExecution
{
    /// <summary>
    /// Set by the import service's callbacks while the run is in progress and read by GetProgress.
    /// </summary>
    private volatile int totalPackages;
    private volatile int downloadIndex;
    private volatile string downloadName;

    [Persistent]
    public int FeedId { get; set; }
    [Persistent]
    public int CredentialsId { get; set; }
    [Persistent]
    public object ImportOptions { get; set; }

    public override ActiveExecutionStatus GetProgress()
    {
        // Zero until the first increment, so only the listing stage is reported, without a
        // percentage.
        if (this.downloadIndex == 0)
            return new ActiveExecutionStatus("Getting list of packages...", null);

        // Index 3 of 10 packages gives 30 minus 1, so 29 percent.
        return new ActiveExecutionStatus($"Downloading {this.downloadName}...", (int)((double)this.downloadIndex / this.totalPackages * 100) - 1);
    }

    public override async Task ExecuteAsync(IManualExecutionContext context)
    {
        var credential = DB.Credentials_GetCredential(this.CredentialsId);
        if (credential == null || string.IsNullOrWhiteSpace(credential.Configuration_Xml))
        {
            context.Log.LogError($"Credential {this.CredentialsId} not found.");
            return;
        }

        if(Persistence.DeserializeFromPersistedObjectXml(credential.Configuration_Xml) is not FeedImportService service)
        {
            context.Log.LogError($"Credential {this.CredentialsId} is not a valid feed import credential.");
            return;
        }

        var validateResult = await service.ValidateAsync(context.CancellationToken);
        if (!validateResult.IsValid)
        {
            context.Log.LogError(validateResult.Message);
            return;
        }

        var feed = Feed.GetFeed(this.FeedId);

        FeedImportExecutionContext exContext = new(
            context.Log,
            feed,
            this.ImportOptions,
            i => this.totalPackages = i,
            n => this.downloadName = n,
            () => this.downloadIndex++,
            context.CancellationToken
        );

        await service.ExecuteImportAsync(exContext);
    }
}
