/*
 * Sends notifications for activities according to persisted per-notifier settings. The generic
 * subclass checks the activity type and builds a condition expression from the condition fields;
 * if that expression passes, it sends a webhook when a URL is set, otherwise an email when a
 * recipient is set. The extension methods evaluate the stored texts as templates against the
 * dispatch context, then build and send the HTTP request or SMTP message. Both sending paths
 * return NotDispatched when licensing reports a free or invalid edition, and they return Error
 * with details on failure.
 */
using System.Collections.Immutable;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Templating;
using Privobex.ExecutionEngine.Variables;
using Privobex.IO;
using static Privobex.AlreFen.Data.Domains;
using Privobex.AlreFen.Licensing;
using Privobex.Serialization;
using Markdig;
using Markdig.Extensions.AutoIdentifiers;
using Markdig.Extensions.EmphasisExtras;
using Markdig.Extensions.Tables;
using Markdig.Renderers;
using Markdig.Syntax;

#nullable enable

namespace Privobex.AlreFen.Notifiers;

/// <summary>
/// Holds the persisted condition, webhook and email settings, and turns them into a condition
/// expression and unevaluated webhook and email parts; subclasses supply the default texts and the
/// dispatch logic.
/// </summary>
public abstract class Notifier : ILogSink
{
    /// <summary>
    /// Fallback texts that subclasses must supply; the webhook one is used only when
    /// WebhookTemplate is not "teams", "teams-workflow" or "slack".
    /// </summary>
    protected abstract string DefaultWebhookContent { get; }
    protected abstract string DefaultEmailSubject { get; }
    protected abstract string DefaultEmailBody { get; }

    internal abstract IActivity PreProcessActivity(IActivity activity);
    public abstract ValueTask<NotificationDispatchResults> DispatchNotificationAsync(ActivityDispatchContext context);
    public abstract bool HandlesActivity(IActivity activity);

    /// <summary>
    /// Raised by Log, so anything subscribed here receives every message written through this
    /// notifier as an ILogSink.
    /// </summary>
    public event EventHandler<LogMessageEventArgs>? MessageLogged;

    /// <summary>
    /// For a PackageEventNotifier, the event code is shown by name when it is a defined
    /// NotifierPackageEventTypes value, otherwise as the raw code; unmatched notifier types read
    /// "unknown".
    /// </summary>
    public string Description => this switch
    {
        PackageEventNotifier n => $"Package Event ({(NotifierPackageEventTypes.GetValues().Contains(n.EventCode) ? NotifierPackageEventTypes.GetName(n.EventCode) : n.EventCode)})",
        NewVulnerabilityNotifier => "New Vulnerability Detected",
        BuildIssueNotifier => "Build Issues Detected",
        NonCompliantPackageNotifier => "Noncompliant Package Detected",
        ApiKeyExpiringNotifier => "API Key Expiring",
        _ => "unknown"
    };

    /// <summary>
    /// The four condition fields are read by CreateConditional in a fixed priority order, so
    /// setting a higher-priority one hides the others.
    /// </summary>
    [Persistent]
    public string? ConditionPackage { get; set; }
    [Persistent]
    public string? ConditionVersion { get; set; }
    [Persistent]
    public string? ConditionAdvanced { get; set; }
    [Persistent]
    public decimal? ConditionVulnScore { get; set; }
    [Persistent]
    public string? WebhookUrl { get; set; }
    [Persistent]
    public string? WebhookMethod { get; set; }
    [Persistent]
    public string? WebhookHeaders { get; set; }
    [Persistent]
    public string? WebhookContent { get; set; }
    [Persistent]
    public string? WebhookTemplate { get; set; }
    [Persistent]
    public string? TeamsTitle { get; set; }
    [Persistent]
    public string? TeamsText { get; set; }
    [Persistent]
    public string? SlackText { get; set; }
    [Persistent]
    public string? EmailTo { get; set; }
    [Persistent]
    public string? EmailSubject { get; set; }
    [Persistent]
    public string? EmailBody { get; set; }

    /// <summary>
    /// Returns null when no recipient is set, which DispatchEmailAsync reports as a configuration
    /// warning; the returned strings are still templates and are evaluated at dispatch time.
    /// </summary>
    public (string emailTo, string subject, string body)? CreateEmail()
    {
        if (string.IsNullOrEmpty(this.EmailTo))
            return null;

        return (this.EmailTo, AH.CoalesceString(this.EmailSubject, this.DefaultEmailSubject), AH.CoalesceString(this.EmailBody, this.DefaultEmailBody));
    }
    /// <summary>
    /// Returns null when no URL is set; otherwise URL, headers and body are returned unevaluated,
    /// for DispatchWebhookAsync to expand against the dispatch context.
    /// </summary>
    public (string url, string headers, string content)? CreateWebhook()
    {
        if (string.IsNullOrEmpty(this.WebhookUrl))
            return null;

        var url = this.WebhookUrl;

        // The literal uses the same "Name: value" line form that DispatchWebhookAsync later splits
        // into request headers.
        var headers = AH.CoalesceString(this.WebhookHeaders, "Content-Type: application/json");

        var content = this.WebhookContent;

        // The template key picks a JSON body shape, and any other key, including null, falls back
        // to DefaultWebhookContent. In these $$ raw strings, single braces are literal JSON and
        // double braces interpolate the title and text values.
        var defaultContent = this.WebhookTemplate switch
        {
            "teams" => $$"""
            {
              "@context": "https://schema.org/extensions",
              "@type": "MessageCard",
              "themeColor": "025291",
              "title": "{{AH.CoalesceString(this.TeamsTitle, this.DefaultTeamsTitle)}}",
              "text": "{{AH.CoalesceString(this.TeamsText, this.DefaultTeamsText)}}"
            }
            """,
            "teams-workflow" => $$"""
            {
               "type": "message",
               "attachments": [
                  {
                     "contentType": "application/vnd.microsoft.card.adaptive",
                     "contentUrl": null,
                     "content": {
                         "`$schema": "http://adaptivecards.io/schemas/adaptive-card.json",
                         "type": "AdaptiveCard",
                         "version": "1.3",
                         "backgroundImage": {
                             "url": "https://via.placeholder.com/500x500.png/025291/000000?text=Background"
                         },
                         "body": [
                             {
                                 "type": "TextBlock",
                                 "style": "heading",
                                 "text": "{{AH.CoalesceString(this.TeamsTitle, this.DefaultTeamsTitle)}}",
                                 "weight": "bolder",
                                 "size": "large",
                                 "wrap": true
                             },
                             {
                                 "type": "TextBlock",
                                 "text": "{{AH.CoalesceString(this.TeamsText, this.DefaultTeamsText)}}",
                                 "wrap": true
                             }
                         ]
                     }
                  }
               ]
            }
            """,
            "slack" => $$"""
            { 
               "text": "{{AH.CoalesceString(this.SlackText, this.DefaultSlackText)}}"
            }
            """,
            _ => this.DefaultWebhookContent
        };

        // The explicit WebhookContent is paired with the template-derived body chosen above.
        return (url, headers, AH.CoalesceString(content, defaultContent));
    }
    /// <summary>
    /// These default to the email subject and body, so a subclass that overrides only the email
    /// defaults gets consistent Slack and Teams texts.
    /// </summary>
    protected virtual string DefaultSlackText => this.DefaultEmailBody;
    protected virtual string DefaultTeamsTitle => this.DefaultEmailSubject;
    protected virtual string DefaultTeamsText => this.DefaultEmailBody;

    /// <summary>
    /// Priority is: advanced expression verbatim, then vulnerability score, then version plus
    /// package, then package alone. A version without a package is ignored, and null means no
    /// filter. Example: ConditionVulnScore 7.5 yields "$Compare($VulnerabilityScore,&gt;=,7.5)".
    /// The invariant culture keeps the decimal point a dot in any locale.
    /// </summary>
    public string? CreateConditional()
    {
        if (this.ConditionAdvanced is not null)
            return this.ConditionAdvanced;

        if (this.ConditionVulnScore is not null)
            return $"$Compare($VulnerabilityScore,>=,{this.ConditionVulnScore.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)})";

        if (this.ConditionVersion is not null && this.ConditionPackage is not null)
            return $"$MatchesRegex($PackageVersion, {WildcardToRegex(this.ConditionVersion)}) && $MatchesRegex($PackageName, {WildcardToRegex(this.ConditionPackage)})";

        if (this.ConditionPackage is not null)
            return $"$MatchesRegex($PackageName, {WildcardToRegex(this.ConditionPackage)})";

        return null;
    }
    /// <summary>
    /// Copies the message fields into event args; an exception is passed only when the message is
    /// an IDetailedMessage, otherwise null.
    /// </summary>
    public void Log(IMessage message)
    {
        this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData, (message as IDetailedMessage)?.Exception));
    }

    /// <summary>
    /// Regex.Escape turns * into \* and ? into \?, which are then replaced by ".*" and "."; every
    /// other character stays literal. Example: "a?b*" escapes to "a\?b\*", becomes "a.b.*", and is
    /// anchored to "^a.b.*$", so the whole value must match.
    /// </summary>
    internal static string WildcardToRegex(string i) => "^" + Regex.Escape(i).Replace("\\*", ".*").Replace("\\?", ".") + "$";
}

/// <summary>
/// Binds a notifier to one activity type: HandlesActivity is a plain type test, and dispatch
/// rejects any other type.
/// </summary>
public abstract class Notifier<TActivity> : Notifier where TActivity : class, IActivity
{
    protected Notifier() { }

    public override bool HandlesActivity(IActivity activity) => activity is TActivity;

    internal override IActivity PreProcessActivity(IActivity activity) => activity;

    /// <summary>
    /// Sealed so every subclass follows the same order: type check, then condition, then channel.
    /// When both a URL and a recipient are set, only the webhook is sent.
    /// </summary>
    public sealed override async ValueTask<NotificationDispatchResults> DispatchNotificationAsync(ActivityDispatchContext context)
    {
        if (context.Activity is not TActivity)
            throw new NotSupportedException("Activity must implement " + typeof(TActivity).Name + ".");

        var condition = this.CreateConditional();
        // The condition is evaluated against the same context later used for template evaluation;
        // a false result stops dispatch before any channel is tried.
        if (condition is not null && !await Predicate.EvaluteAsync(condition, context).ConfigureAwait(false))
            return NotificationDispatchResults.NotDispatched;

        if (!string.IsNullOrEmpty(this.WebhookUrl))
            return await this.DispatchWebhookAsync(context).ConfigureAwait(false);
        else if (!string.IsNullOrEmpty(this.EmailTo))
            return await this.DispatchEmailAsync(context).ConfigureAwait(false);

        this.LogWarning("Notifier is not configured to do anything.");
        return NotificationDispatchResults.NotDispatched;
    }
}

internal static class NotifierExtensions
{
    /// <summary>
    /// Built once and shared by every email send, so the plain-text and HTML renderings apply the
    /// same extensions, including soft line breaks rendered as hard breaks.
    /// </summary>
    private static readonly MarkdownPipeline MarkdownPipeline = (new MarkdownPipelineBuilder())
        .UseAutoIdentifiers(AutoIdentifierOptions.Default)
        .UseSoftlineBreakAsHardlineBreak()
        .UsePipeTables()
        .UseEmphasisExtras(EmphasisExtraOptions.Default)
        .UseGenericAttributes()
        .UseListExtras()
        .UseMediaLinks()
        .UseCustomContainers()
        .UseFootnotes()
        .UseAdvancedExtensions()
        .Build();

    /// <summary>
    /// The null checks throw before the try. Everything after them, including template, URL,
    /// header-parsing and network failures, ends in the catch and is returned as an Error result,
    /// not thrown.
    /// </summary>
    public static async Task<NotificationDispatchResults> DispatchWebhookAsync<TNotifier>(this TNotifier notifier, IVariableEvaluationContext evaluationContext)
        where TNotifier : Notifier, ILogSink
    {
        ArgumentNullException.ThrowIfNull(notifier, nameof(notifier));
        ArgumentNullException.ThrowIfNull(evaluationContext, nameof(evaluationContext));

        try
        {
            if (LicensingInformation.IsFreeEditionOrInvalid)
            {
                notifier.LogWarning($"Dispatching webhooks are not available in the free version of AlreFen.");
                return NotificationDispatchResults.NotDispatched;
            }

            var webhook = notifier.CreateWebhook();
            if (webhook is null)
            {
                notifier.LogWarning("Webhook not properly configured on this notifier");
                return NotificationDispatchResults.NotDispatched;
            }

            // Headers are evaluated as a template before splitting, so variables in names or
            // values are expanded first.
            var evaluatedHeaders = await TextTemplate.Parse(webhook.Value.headers).EvaluateAsync(new TextTemplateEnvironment
            {
                ExternalContext = notifier,
                VariableContext = evaluationContext,
                Log = (l, m) => notifier.Log(l, m)
            });

            // Each non-blank line is split at its first '=' or ':', whichever comes first, into at
            // most two parts. Lines without either character are dropped. Example: "Authorization:
            // Bearer a=b" gives name "Authorization" and value "Bearer a=b". The query is deferred
            // and is enumerated again when error details are built.
            var headers = Regex.Split(evaluatedHeaders, @"\r?\n", RegexOptions.Singleline)
                .Where(h => !string.IsNullOrWhiteSpace(h))
                .Select(h => new { line = h, parts = h.Trim().Split(['=', ':'], 2) })
                .Where(a => a.parts.Length == 2)
                .Select(a => new KeyValuePair<string, string>(a.parts[0].Trim(), a.parts[1].Trim()));

            var evaluatedContent = await TextTemplate.Parse(webhook.Value.content).EvaluateAsync(new TextTemplateEnvironment
            {
                ExternalContext = notifier,
                VariableContext = evaluationContext,
                Log = (l, m) => notifier.Log(l, m)
            });

            // The URL uses ProcessedString evaluation, not TextTemplate, and must produce a
            // scalar; a list or map raises the FormatException, which the catch turns into an
            // Error result.
            var evaluatedUrl = await ProcessedString.Parse(webhook.Value.url).EvaluateValueAsync(evaluationContext).ConfigureAwait(false);
            if (evaluatedUrl.ValueType != RuntimeValueType.Scalar)
                throw new FormatException("Target URL did not evaluate to a string.");

            // A null evaluated body becomes an empty body. StringContent sets its own content
            // type, which a configured Content-Type header then replaces through SetHeader.
            var request = new HttpRequestMessage(GetMethod(notifier.WebhookMethod), evaluatedUrl.AsString())
            {
                Content = new StringContent(evaluatedContent ?? string.Empty, PrivobexLib.UTF8Encoding),
            };

            foreach (var item in headers)
            {
                SetHeader(request, item.Key, item.Value);
            }

            // The response is disposed at the end of the method, after the error details have been
            // read from it.
            using var response = await SDK.CreateHttpClient().SendAsync(request).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return NotificationDispatchResults.Success;
            }

            // A failed status is not an exception: the request and response are described in the
            // error text instead, with values masked for any header whose name contains
            // "Authorization".
            var errorDetails = new StringBuilder();
            errorDetails.AppendLine($"Request URL: {notifier.WebhookMethod} {evaluatedUrl.AsString()}");
            errorDetails.AppendLine();
            errorDetails.AppendLine("Request Headers:");
            foreach (var header in headers)
            {
                var shownValue = header.Key.Contains("Authorization", StringComparison.OrdinalIgnoreCase) ? "********" : header.Value;
                errorDetails.AppendLine($"  {header.Key}: {shownValue}");
            }
            errorDetails.AppendLine();
            errorDetails.AppendLine("Request Content:");
            errorDetails.AppendLine(evaluatedContent);
            errorDetails.AppendLine();
            errorDetails.AppendLine($"Response Status: {(int)response.StatusCode} {response.ReasonPhrase}");
            errorDetails.AppendLine("Response Headers:");
            foreach (var header in response.Headers)
            {
                errorDetails.AppendLine($"  {header.Key}={string.Join(',', header.Value)}");
            }
            errorDetails.AppendLine();
            // ReadBlock reads until the buffer is full or the stream ends, so at most 5000
            // characters of the response body are kept.
            errorDetails.AppendLine("Response Content (truncated to 5000 characters):");
            using (var content = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var reader = new StreamReader(content, PrivobexLib.UTF8Encoding))
            {
                var buffer = new char[5000];
                var charsRead = reader.ReadBlock(buffer, 0, buffer.Length);
                errorDetails.Append(buffer, 0, charsRead);
            }

            return NotificationDispatchResults.Error(errorDetails.ToString());
        }
        catch (Exception ex)
        {
            // Only the exception message is kept; the stack trace and inner exceptions are not
            // part of the result.
            return NotificationDispatchResults.Error(ex.Message);
        }
    }
    /// <summary>
    /// The license check and the recipient check run before the try; only template evaluation,
    /// message building and sending are turned into Error results.
    /// </summary>
    public static async Task<NotificationDispatchResults> DispatchEmailAsync<TNotifier>(this TNotifier notifier, IVariableEvaluationContext evaluationContext)
        where TNotifier : Notifier, ILogSink
    {
        if (LicensingInformation.IsFreeEditionOrInvalid)
        {
            notifier.LogWarning($"Dispatching emails are not available in the free version of AlreFen.");
            return NotificationDispatchResults.NotDispatched;
        }

        var email = notifier.CreateEmail();
        if (email is null)
        {
            notifier.LogWarning("Email not properly configured on this notifier");
            return NotificationDispatchResults.NotDispatched;
        }

        try
        {
            var environment = new TextTemplateEnvironment
            {
                ExternalContext = notifier,
                VariableContext = evaluationContext,
                Log = (l, m) => notifier.Log(l, m)
            };

            // Empty inputs skip template parsing and become empty strings; all three parts share
            // one environment.
            async Task<string> EvaluateEmailTemplateAsync(string text)
            {
                if (string.IsNullOrEmpty(text))
                    return string.Empty;

                return await TextTemplate.Parse(text).EvaluateAsync(environment).ConfigureAwait(false);
            }

            // The recipient is evaluated as a template too, and MailAddressCollection.Add accepts
            // a comma-separated list, so one setting can address several recipients.
            var to = await EvaluateEmailTemplateAsync(email.Value.emailTo).ConfigureAwait(false);
            var subject = await EvaluateEmailTemplateAsync(email.Value.subject).ConfigureAwait(false);
            var body = await EvaluateEmailTemplateAsync(email.Value.body).ConfigureAwait(false);
            // The client and message come from the configured SMTP settings and are disposed once
            // the send completes or throws.
            using (var client = AlreFenConfig.Smtp.CreateClient())
            using (var message = AlreFenConfig.Smtp.CreateMessage())
            {
                message.Subject = subject;
                message.To.Add(to);
                // Both plain-text and HTML views are rendered from the same Markdown body with the
                // MarkdownPipeline field, so mail clients can pick either.
                message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Markdown.ToPlainText(body, MarkdownPipeline), new ContentType("text/plain")));
                message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(Markdown.ToHtml(body, MarkdownPipeline), new ContentType("text/html")));
                await client.SendMailAsync(message).ConfigureAwait(false);
                return NotificationDispatchResults.Success;
            }
        }
        catch (Exception ex)
        {
            return NotificationDispatchResults.Error(ex.Message);
        }
    }

    /// <summary>
    /// Matching is case-insensitive, and null means POST. Example: "get" maps to HttpMethod.Get,
    /// while "PROPFIND" becomes a new HttpMethod with the casing as given.
    /// </summary>
    private static HttpMethod GetMethod(string method)
    {
        return method?.ToUpperInvariant() switch
        {
            "GET" => HttpMethod.Get,
            "POST" or null => HttpMethod.Post,
            "PUT" => HttpMethod.Put,
            "PATCH" => HttpMethod.Patch,
            "DELETE" => HttpMethod.Delete,
            "HEAD" => HttpMethod.Head,
            "OPTIONS" => HttpMethod.Options,
            "TRACE" => HttpMethod.Trace,
            _ => new HttpMethod(method)
        };
    }

    /// <summary>
    /// Some headers must be set through typed properties or on the content headers, because
    /// Headers.Add rejects them on the request. Parse failures, such as a bad date or URI,
    /// propagate to the caller's catch. Date values use DateTimeOffset.Parse with the current
    /// culture.
    /// </summary>
    private static void SetHeader(HttpRequestMessage request, string name, string value)
    {
        if (name.Equals("Accept", StringComparison.OrdinalIgnoreCase))
            request.Headers.Accept.ParseAdd(value);
        else if (name.Equals("Connection", StringComparison.OrdinalIgnoreCase))
            request.Headers.Connection.ParseAdd(value);
        else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
            request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(value);
        else if (name.Equals("Date", StringComparison.OrdinalIgnoreCase))
            request.Headers.Date = DateTimeOffset.Parse(value);
        else if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase))
            request.Headers.Expect.ParseAdd(value);
        else if (name.Equals("If-Modified-Since", StringComparison.OrdinalIgnoreCase))
            request.Headers.IfModifiedSince = DateTimeOffset.Parse(value);
        else if (name.Equals("Referer", StringComparison.OrdinalIgnoreCase))
            request.Headers.Referrer = new Uri(value);
        else if (name.Equals("User-Agent", StringComparison.OrdinalIgnoreCase))
            request.Headers.UserAgent.ParseAdd(value);
        else if (name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
            request.Content!.Headers.Add(name, value);
        else
            request.Headers.Add(name, value);
    }
}
