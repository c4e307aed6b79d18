/*
 * Builds activity objects for package events and sends them to the stored notifiers. It records
 * one result row per notifier it tries. Notifier rows are loaded once into a shared cache, and
 * every query reads from that cache until InvalidateCache forces a reload.
 * SendPackageNotificationsAsync starts an event dispatch. For additions it can also start
 * vulnerability and compliance dispatches, and each dispatch goes through
 * DispatchNotificationsAsync. That method filters notifiers by license, active flag, feed and
 * activity type before it calls the notifier.
 */
using System.Collections.Immutable;
using System.Net.Mail;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Vulnerabilities;
using Privobex.Security;
using Privobex.Web;
using static Privobex.AlreFen.Data.Domains.PackageAnalysisResults;

namespace Privobex.AlreFen.Notifiers;

public static class NotifierMan
{
    /// <summary>
    /// The first access runs the database query. Later reads reuse the result until InvalidateCache
    /// is called.
    /// </summary>
    private static readonly LazyCached<IList<Notifiers_Extended>> notifiers = new(DB.Notifiers_GetNotifiers);

    /// <summary>
    /// This does not check the active flag, so an inactive but valid notifier still makes it true
    /// and triggers the lookups below.
    /// </summary>
    public static bool HasVulnerabilityAlert => notifiers.Value.Any(n => n.Notifier_Configuration.IsValid && n.Notifier_Configuration.Value is NewVulnerabilityNotifier);
    public static bool HasNonCompliantAlert => notifiers.Value.Any(n => n.Notifier_Configuration.IsValid && n.Notifier_Configuration.Value is NonCompliantPackageNotifier);

    public static void InvalidateCache()
    {
        notifiers.Invalidate();
    }

    public static IEnumerable<Notifiers_Extended> GetAllNotifiers(bool includeInactive)
    {
        return notifiers.Value.Where(n => includeInactive || n.Active_Indicator);
    }
    /// <summary>
    /// A feed ID matches only notifiers with that exact Feed_Id. A notifier with a null Feed_Id is
    /// left out here, although dispatch applies it to every feed. With feedId null, every notifier
    /// is returned.
    /// </summary>
    public static IEnumerable<Notifiers_Extended> GetNotifiers(int? feedId, bool includeInactive)
    {
        return GetAllNotifiers(includeInactive).Where(n => !feedId.HasValue || feedId == n.Feed_Id);
    }

    public static async System.Threading.Tasks.Task DispatchNotificationsAsync(IActivity activity)
    {
        // Nothing is dispatched or recorded under this license state.
        if (LicensingInformation.IsFreeEditionEdgeNodeOrInvalid)
        {
            return;
        }

        foreach (var notifierData in notifiers.Value)
        {
            // && binds tighter than ||, so the feed test applies only to feed-scoped notifiers. A
            // null Feed_Id matches every feed. For example, Feed_Id 3 with activity feed 5 is
            // skipped, and a null Feed_Id with feed 5 is kept.
            if (!notifierData.Active_Indicator || notifierData.Feed_Id != null && activity.FeedId != (FeedId)notifierData.Feed_Id || !notifierData.Notifier_Configuration.IsValid)
            {
                continue;
            }

            var notifier = notifierData.Notifier_Configuration.Value;
            // Each notifier preprocesses the original activity; later notifiers do not see this
            // notifier's changes.
            var notifierActivity = notifier.PreProcessActivity(activity);
            // The check uses the preprocessed activity, so preprocessing can change whether the
            // notifier applies.
            if (!notifier.HandlesActivity(notifierActivity))
            {
                continue;
            }

            // A notifier with both email and webhook targets set is skipped entirely unless the
            // edition is enterprise. No result is recorded for it.
            if (notifier.EmailTo != null && notifier.WebhookUrl != null && !LicensingInformation.IsEnterpriseEdition)
            {
                continue;
            }

            // The time is taken before sending, so the stored time marks the start of the attempt
            // and not its end.
            var lastDispatched = DateTime.UtcNow;
            try
            {
                var context = new ActivityDispatchContext(notifierData, notifierActivity);

                var result = await notifier.DispatchNotificationAsync(context).ConfigureAwait(false);
                // A successful dispatch is recorded as "S". Otherwise the notifier's own
                // ResultCode is stored. In both cases the details text is kept as UTF-8 bytes, or
                // null when there is none.
                if (result.Dispatched)
                {
                    await DB.Notifiers_AddDispatchResultsAsync(notifierData.Notifier_Id, lastDispatched, "S", result.DetailsText == null ? null : PrivobexLib.UTF8Encoding.GetBytes(result.DetailsText)).ConfigureAwait(false);
                }
                else
                {
                    await DB.Notifiers_AddDispatchResultsAsync(notifierData.Notifier_Id, lastDispatched, result.ResultCode, result.DetailsText == null ? null : PrivobexLib.UTF8Encoding.GetBytes(result.DetailsText)).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // The exception is recorded as "F" with its full text and is not rethrown. This
                // lets the loop go on to the remaining notifiers.
                await DB.Notifiers_AddDispatchResultsAsync(notifierData.Notifier_Id, lastDispatched, "F", PrivobexLib.UTF8Encoding.GetBytes(ex.ToString())).ConfigureAwait(false);
            }
        }
    }
    /// <summary>
    /// Resolves the acting user, starts the event dispatch and, only for "PKGADD", starts the
    /// vulnerability and compliance dispatches. The cast requires the feed to be a Feed.
    /// </summary>
    public static async Task SendPackageNotificationsAsync(this IStandardPackageFeed sfeed, IStandardPackageMetadata package, string eventName)
    {
        var feed = (Feed)sfeed;

        string? user = UserContext.Current?.UserInfo?.Name;
        if (AhHttpContext.Current != null)
        {
            // A non-empty "dbctx-override" item on the current HTTP context replaces the user
            // taken from the user context.
            var overrideUser = AhHttpContext.Current.Items["dbctx-override"]?.ToString();
            if (!string.IsNullOrEmpty(overrideUser))
            {
                user = overrideUser;
            }
        }

        // The dispatch task is discarded, so this method continues without waiting for it.
        _ = DispatchNotificationsAsync(new StandardPackageEventActivity(feed.FeedId, eventName, package, user));
        if (eventName == "PKGADD")
        {
            if (HasVulnerabilityAlert)
            {
                // Each vulnerability found for the package URL gets its own activity and its own
                // dispatch, which is not awaited.
                foreach (var v in VulnerabilityMan.GetVulnerabilitiesForPackageVersion(package.PUrl))
                {
                    _ = DispatchNotificationsAsync(new StandardPackageVulnerabilityActivity(v, package, feed.FeedId));
                }
            }

            if (HasNonCompliantAlert)
            {
                var analysis = await sfeed.GetPackageAnalysisAsync(package, false, LogSinkShim.Null, default);
                // Only an analysis result code of "N" sends a noncompliance notification. GetName
                // turns that code into the text passed as the compliance result.
                if (analysis?.Result_Code == "N")
                {
                    // The returned task is neither awaited nor kept.
                    SendNoncompliantPackageNotificationsAsync(sfeed, package, GetName(analysis.Result_Code), analysis.Detail_Text);
                }
            }
        }
    }
    public static Task SendNoncompliantPackageNotificationsAsync(this IStandardPackageFeed sfeed, IStandardPackageMetadata package, string complianceResult, string? complianceDetails)
    {
        // The cast requires the feed to be a Feed. The returned task completes when every matching
        // notifier has been tried.
        return DispatchNotificationsAsync(new NoncompliantPackageActivity(((Feed)sfeed).FeedId, package, complianceResult, complianceDetails));
    }

    /// <summary>
    /// Each nested class below wraps its constructor arguments as one activity, and property
    /// lookups go straight to the package metadata.
    /// </summary>
    private sealed class StandardPackageVulnerabilityActivity(VulnerabilityMan.PackageVulnerability vuln, IStandardPackageMetadata package, FeedId feedId) : IVulnerabilityActivity
    {
        public VulnerabilityMan.Vulnerability Vulnerability => vuln;
        public FeedId? FeedId => feedId;
        public IStandardPackageMetadata PackageMetadata => package;
        public async ValueTask<object?> GetPropertyAsync(string name, CancellationToken cancellationToken) => await package.GetPropertyAsync(name, cancellationToken);
    }
    private sealed class StandardPackageEventActivity(FeedId feedId, string eventCode, IStandardPackageMetadata info, string? userName) : IPackageActivity, IEventActivity
    {
        public string? UserName => userName;
        public string EventCode => eventCode;
        /// <summary>
        /// Events built here never carry extra details.
        /// </summary>
        public IReadOnlyDictionary<string, string> EventDetails => ImmutableDictionary<string, string>.Empty;

        public FeedId? FeedId => feedId;
        public IStandardPackageMetadata PackageMetadata => info;
        /// <summary>
        /// This wraps the metadata's task in a ValueTask without awaiting it.
        /// </summary>
        public ValueTask<object?> GetPropertyAsync(string name, CancellationToken cancellationToken) => new(info.GetPropertyAsync(name, cancellationToken));
    }
    private sealed class NoncompliantPackageActivity(FeedId feedId, IStandardPackageMetadata info, string complianceResult, string? complianceDetails) : IPackageComplianceActivity
    {
        public string ComplianceResult => complianceResult;
        public string? ComplianceDetails => complianceDetails;

        public IStandardPackageMetadata PackageMetadata => info;
        public FeedId? FeedId => feedId;
        public ValueTask<object?> GetPropertyAsync(string name, CancellationToken cancellationToken) => new(info.GetPropertyAsync(name, cancellationToken));
    }
}
