/*
 * A persisted notifier that fires for event activities whose event code matches its single
 * configured code. It supplies default webhook JSON and email templates, and the subject and body
 * use the set values when present. When loading stored data, it maps property names the class no
 * longer defines onto the current webhook properties and the event code.
 */
using System.Xml.Linq;
using Privobex.Serialization;

namespace Privobex.AlreFen.Notifiers;

[Serializable]
[PersistFrom("Privobex.AlreFen.Notifiers.WebhookEventNotifier,AlreFenCoreEx")]
public sealed class PackageEventNotifier : Notifier<IEventActivity>, IMissingPersistentPropertyHandler
{
    [Persistent]
    public string? EventCode { get; set; }

    /// <summary>
    /// The default webhook body is a JSON object with the package, version, event, user and feed.
    /// </summary>
    protected override string DefaultWebhookContent => "$ToJson(%(\n    package: $PackageId,\n    version: $PackageVersion,\n    event: $WebhookEvent,\n    user: $UserName,\n    feed: $FeedName\n))";
    protected override string DefaultEmailSubject => AH.CoalesceString(EmailSubject, "$PackageId $PackageVersion $WebhookEvent to $FeedName");
    protected override string DefaultEmailBody => AH.CoalesceString(EmailBody, "$PackageId $PackageVersion $WebhookEvent to $FeedName by $UserName");

    public override bool HandlesActivity(IActivity activity)
    {
        // The match ignores case, so "pkgadd" matches "PKGADD". A null EventCode matches only an
        // activity whose code is also null.
        return activity is IEventActivity e && string.Equals(this.EventCode, e.EventCode, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// If both a Base64 "…Bytes" entry and its plain form are present, the Base64 one is used. When
    /// Base64 or UTF-8 decoding fails, the property keeps its current value.
    /// </summary>
    void IMissingPersistentPropertyHandler.OnDeserializedMissingProperties(IReadOnlyDictionary<string, string> missingProperties)
    {
        if (missingProperties.ContainsKey("ContentBytes"))
        {
            try
            {
                this.WebhookContent = PrivobexLib.UTF8Encoding.GetString(Convert.FromBase64String(missingProperties["ContentBytes"]));
            }
            catch
            {
            }
        }
        else if (missingProperties.ContainsKey("Content"))
        {
            this.WebhookContent = missingProperties["Content"];
        }

        if (missingProperties.ContainsKey("HeaderBytes"))
        {
            try
            {
                this.WebhookHeaders = PrivobexLib.UTF8Encoding.GetString(Convert.FromBase64String(missingProperties["HeaderBytes"]));
            }
            catch
            {
            }
        }
        else if (missingProperties.ContainsKey("Headers"))
        {
            this.WebhookHeaders = missingProperties["Headers"];
        }

        if (missingProperties.ContainsKey("TargetUrl"))
        {
            this.WebhookUrl = missingProperties["TargetUrl"];
        }

        if (missingProperties.ContainsKey("Method"))
        {
            this.WebhookMethod = missingProperties["Method"];
        }

        if (missingProperties.ContainsKey("EventCodes"))
        {
            try
            {
                // Only the first Item element is kept, and any further codes are dropped. Invalid
                // XML leaves EventCode unchanged.
                this.EventCode = XElement.Parse(missingProperties["EventCodes"])?.Elements("Item")?.FirstOrDefault()?.Value;
            }
            catch
            {
            }
        }
    }
}
