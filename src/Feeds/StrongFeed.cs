/*
 * Provides the shared behavior of feeds that check packages against vulnerability records, license
 * rules and package access rules, and that fire webhooks for package events. A vulnerability
 * lookup can first pull fresh data from the feed's configured vulnerability sources through a
 * process-wide cache, so concurrent callers for the same package wait on one refresh. It then
 * reads stored vulnerabilities and keeps those whose version range matches, which the blocking
 * check builds on. Webhooks run in the background through a nested context that evaluates
 * templates and variable functions before sending the HTTP request and logging failures.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Caching;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Mapping;
using Privobex.ExecutionEngine.Templating;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.PackageAccessRules;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Extensibility.VulnerabilitySources;
using Privobex.Feeds;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.DB.Outputs;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Extensions.VulnerabilitySources;
using Privobex.AlreFen.Feedtypes;
using Privobex.AlreFen.Licensing;
using Privobex.AlreFen.Variables;
using Privobex.Security;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds
{
    public abstract class StrongFeed : Feed, IAlreFenLogContext
    {
        /// <summary>
        /// Static, so it is shared by every feed in the process; entries are keyed by feed name,
        /// package id and version, and each entry holds the task of the refresh in progress for
        /// that key.
        /// </summary>
        private static readonly MemoryCache OnDemandVulnerabilityCache = new MemoryCache("OnDemandVulnerabilities");

        internal StrongFeed(Data.Tables.Feeds f)
            : base(f)
        {
        }

        /// <summary>
        /// Log messages raised through this feed carry its feed id and never a connector id.
        /// </summary>
        int? IAlreFenLogContext.FeedId => this.FeedId;
        int? IAlreFenLogContext.ConnectorId => null;

        /// <summary>
        /// Uses the package name as the package id and passes no group.
        /// </summary>
        [Obsolete("Use 4-argument version of this function if possible.")]
        public Task<IEnumerable<Vulnerabilities_Extended>> GetVulnerabilitiesForPackageAsync(string packageName, object packageVersion) =>
            this.GetVulnerabilitiesForPackageAsync(packageName, packageVersion, packageName, null);
        /// <summary>
        /// Returns the stored vulnerabilities for the package whose version range matches
        /// packageVersion; a null version yields an empty result without touching the cache or the
        /// database.
        /// </summary>
        public async Task<IEnumerable<Vulnerabilities_Extended>> GetVulnerabilitiesForPackageAsync(string packageId, object packageVersion, string packageName, string packageGroup)
        {
            if (string.IsNullOrEmpty(packageId))
                throw new ArgumentNullException(nameof(packageId));
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException(nameof(packageName));
            if (packageVersion == null)
                return Enumerable.Empty<Vulnerabilities_Extended>();

            // A positive setting turns on the on-demand refresh and also gives the cache lifetime
            // in minutes; zero or less skips straight to the stored records.
            if (AlreFenConfig.Feeds.OnDemandVulnerabilityInfo > 0)
            {
                var expiration = DateTimeOffset.UtcNow.AddMinutes(AlreFenConfig.Feeds.OnDemandVulnerabilityInfo);
                var tcs = new TaskCompletionSource<object>();

                // AddOrGetExisting returns null only to the caller that inserted the entry, so
                // exactly that caller runs the refresh, while later callers with the same key get
                // the pending task and await it until the entry expires.
                var existing = OnDemandVulnerabilityCache.AddOrGetExisting($"{this.FeedName}:{packageId}:{packageVersion}", tcs.Task, expiration);
                if (existing == null)
                {
                    try
                    {
                    // The 30-second token is handed to every source; a cancellation that surfaces
                    // from the combined wait is swallowed, so the stored data is read as it
                    // stands.
                    using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                    {
                        var vulnerabilityContext = new VulnerabilitySourceContext(this.FeedType, packageGroup, packageName, packageVersion, cts.Token);
                        var sources = await new Context(false).Feeds_GetVulnerabilitySourcesAsync(this.FeedId).ConfigureAwait(false);
                        try
                        {
                            // Sources are queried in parallel; a failure in one source is logged
                            // as a warning and does not stop the others.
                            await Task.WhenAll(sources.Select(async s =>
                            {
                                try
                                {
                                    var source = (VulnerabilitySource)Persistence.DeserializeFromPersistedObjectXml(s.Configuration_Xml);
                                    // Built-in sources are skipped.
                                    if (source is BuiltInVulnerabilitySource)
                                        return;
                                    foreach (var vuln in await source.GetVulnerabilitiesAsync(vulnerabilityContext))
                                    {
                                        // Each vulnerability a source reports is written back to
                                        // the database under that source's id before the stored
                                        // records are read below.
                                        await new Context(false).Vulnerabilities_UpdateExternalVulnerabilityAsync(vuln.FeedType.ToString(), vuln.Id, vuln.PackageName, vuln.PackageVersions.ToString(), vuln.Title ?? string.Empty, vuln.Description ?? string.Empty, s.VulnerabilitySource_Id).ConfigureAwait(false);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log(MessageLevel.Warning, $"Could not update vulnerabilities on demand for package {this.FeedName}:{packageId}:{packageVersion}: " + ex.Message, "Web", ex.ToString(), ex);
                                }
                            }));
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }
                    }
                    finally
                    {
                        // Completing the task in finally releases any waiting callers even if
                        // loading the sources throws.
                        tcs.SetResult(null);
                    }
                }
                else
                {
                    await (Task)existing;
                }
            }
            // Stored records are looked up by feed and package name, and each one's version range
            // is tested separately.
            var vulnerabilities = await new Context(false).Vulnerabilities_GetVulnerabilitiesForPackageAsync(this.FeedId, packageName).ConfigureAwait(false);
            if (vulnerabilities.Count == 0)
                return Enumerable.Empty<Vulnerabilities_Extended>();
            var affected = new List<Vulnerabilities_Extended>(vulnerabilities.Count);
            foreach (var v in vulnerabilities)
            {
                try
                {
                    // A record whose range cannot be parsed is logged as an error and left out, so
                    // one bad record does not fail the whole lookup.
                    var range = VulnerabilityPackageVersionRange.Parse(v.Package_Versions);
                    if (this.IsMatch(range, packageVersion))
                        affected.Add(v);
                }
                catch (Exception ex)
                {
                    Logger.Log(MessageLevel.Error, "Could not parse vulnerability specification: " + ex.Message, "Web", ex.ToString(), ex);
                }
            }

            return affected;
        }
        /// <summary>
        /// Unlike the lookup above, a null version is rejected here with an exception.
        /// </summary>
        public override async Task<bool> IsBlockedDueToVulnerabilityAsync(string packageId, object packageVersion, string packageName, string packageGroup)
        {
            if (string.IsNullOrEmpty(packageId))
                throw new ArgumentNullException(nameof(packageId));
            if (string.IsNullOrEmpty(packageName))
                throw new ArgumentNullException(nameof(packageName));
            if (packageVersion == null)
                throw new ArgumentNullException(nameof(packageVersion));

            // Free or invalid licensing never blocks a package.
            if (LicensingInformation.IsFreeEditionOrInvalid)
                return false;

            // The feed setting overrides the global one when not null. If unassessed downloads are
            // allowed, only a vulnerability marked Yes blocks; otherwise anything not marked No
            // blocks, so an unassessed record blocks too.
            return (await this.GetVulnerabilitiesForPackageAsync(packageId, packageVersion, packageName, packageGroup).ConfigureAwait(false))
                .Any(v => (this.AllowUnassessedVulnerabilityDownloads ?? AlreFenConfig.Feeds.AllowUnassessedVulnerabilityDownloads) ? v.BlockDownload_Indicator == YNIndicator.Yes : v.BlockDownload_Indicator != YNIndicator.No);
        }
        /// <summary>
        /// Asks every access rule of the feed in turn, awaiting each, and wraps all their answers
        /// in one combined policy.
        /// </summary>
        public async Task<PackageAccessPolicy> GetPackageAccessPolicyAsync(IPackageIdentifier packageId)
        {
            if (packageId == null)
                throw new ArgumentNullException(nameof(packageId));

            var policies = new List<PackageAccessPolicy>();
            foreach (var rule in this.PackageAccessRules)
            {
                policies.Add(await rule.GetPackageAccessPolicyAsync(packageId).ConfigureAwait(false));
            }

            return new PackageAccessPolicy(policies);
        }
        /// <summary>
        /// Returns null for free or invalid licensing, blank text, or text with no matching
        /// license.
        /// </summary>
        public async Task<PackageLicenseInfo> GetLicenseRuleAsync(string matchText)
        {
            if (LicensingInformation.IsFreeEditionOrInvalid)
                return null;

            if (string.IsNullOrWhiteSpace(matchText))
                return null;

            if (matchText.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                matchText = matchText.Substring("http://".Length);
            else if(matchText.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                matchText = matchText.Substring("https://".Length);

            if (matchText.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                matchText = matchText.Substring("www.".Length);

            // Text that was only a prefix is blank now and matches nothing.
            if (string.IsNullOrWhiteSpace(matchText))
                return null;

            var result = await new Context(false).LicenseRules_GetMatchingRuleAsync(this.FeedId, matchText).ConfigureAwait(false);
            // Only the first matching license and the first matching rule row are used.
            var license = result.Licenses.FirstOrDefault();
            if (license == null)
                return null;

            return new PackageLicenseInfo(result.LicenseRules_Extended.FirstOrDefault(), license);
        }
        /// <summary>
        /// Returns null when the download may proceed, or a sentence explaining why it is blocked.
        /// </summary>
        public async Task<string> GetLicenseRuleBlockReasonAsync(string matchText)
        {
            if (LicensingInformation.IsFreeEditionOrInvalid)
                return null;

            var license = await this.GetLicenseRuleAsync(matchText).ConfigureAwait(false);
            // A license that is unknown or whose rule neither allows nor denies is treated as
            // unknown; the feed's own setting wins over the global one, and the message names
            // whichever of the two forbade the download.
            if (license == null || !license.Allow.HasValue)
            {
                if (this.AllowUnknownLicenseDownloads ?? AlreFenConfig.Feeds.AllowUnknownLicenseDownloads)
                    return null;
                else if (this.AllowUnknownLicenseDownloads != null)
                    return $"The {matchText} license is unknown, and this feed prohibits downloads of packages with an unknown license.";
                else
                    return $"The {matchText} license is unknown, and global configuration prohibits downloads of packages with an unknown license.";
            }
            else if (license.Allow == false)
            {
                string reason = $"Packages with the {license.Title} license cannot be downloaded due to a ";
                // A rule with no feed name is a global rule.
                if (license.RuleFeedName == null)
                    reason += "global license rule.";
                else
                    reason += $"license rule on the {license.RuleFeedName} feed.";

                return reason;
            }

            return null;
        }
        /// <summary>
        /// Selects webhooks tied to no feed or to this feed whose event name matches ignoring case,
        /// and starts each one on the thread pool without waiting for it.
        /// </summary>
        public async Task TriggerWebhooksAsync(IPackage package, string eventName)
        {
            // The user name is read here, before the background tasks start, so each webhook gets
            // the caller's value.
            var userName = UserContext.Current?.UserInfo?.Name;
            var webhooks = (await new Context(false).Webhooks_GetWebhooksAsync().ConfigureAwait(false))
                .Where(h => h.Feed_Id == null || h.Feed_Id == this.FeedId)
                .Where(h => string.Equals(h.EventType_Name, eventName, StringComparison.OrdinalIgnoreCase))
                .ToArray();
            if (webhooks.Length == 0)
                return;

            foreach (var w in webhooks)
            {
                // The task is discarded; ExecuteAsync catches and logs its own errors.
                _ = Task.Run(new WebhookVariableEvaluationContext(this, w, package, userName).ExecuteAsync);
            }
        }

        protected Task RecordPackageInstallAsync(Context db, string group, string name, object version, string fileType)
        {
            return db.Packages_RecordPackageDeleteAsync(this.FeedId, PrivobexLib.UTF8Encoding.GetBytes(group?.ToLowerInvariant() ?? string.Empty), PrivobexLib.UTF8Encoding.GetBytes(name.ToLowerInvariant()), PrivobexLib.UTF8Encoding.GetBytes(version.ToString().ToLowerInvariant()), PrivobexLib.UTF8Encoding.GetBytes(fileType?.ToLowerInvariant() ?? string.Empty), null);
        }
        /// <summary>
        /// Only records a delete when the feed keeps delete records; group, name, version and file
        /// type are lowercased and stored as UTF-8 bytes, with a null group or file type stored as
        /// empty, and the current UTC time marks the delete.
        /// </summary>
        protected Task RecordPackageDeleteAsync(Context db, string group, string name, object version, string fileType)
        {
            if (this.RecordDeletes)
                return db.Packages_RecordPackageDeleteAsync(this.FeedId, PrivobexLib.UTF8Encoding.GetBytes(group?.ToLowerInvariant() ?? string.Empty), PrivobexLib.UTF8Encoding.GetBytes(name.ToLowerInvariant()), PrivobexLib.UTF8Encoding.GetBytes(version.ToString().ToLowerInvariant()), PrivobexLib.UTF8Encoding.GetBytes(fileType?.ToLowerInvariant() ?? string.Empty), DateTime.UtcNow);

            return PrivobexLib.NullTask;
        }

        /// <summary>
        /// Returns true if <paramref name="range"/> contains <paramref name="version"/>.
        /// </summary>
        protected virtual bool IsMatch(VulnerabilityPackageVersionRange range, object version) => true;

        /// <summary>
        /// Headers that HttpWebRequest manages itself must be set through their properties, since
        /// adding them to the Headers collection throws; all other keys go into Headers. Date and
        /// If-Modified-Since are parsed with DateTime.Parse, so a malformed value throws and is
        /// logged by the caller's catch.
        /// </summary>
        private static void SetHttpHeader(HttpWebRequest request, string key, string value)
        {
            if (key.Equals("Accept", StringComparison.OrdinalIgnoreCase))
                request.Accept = value;
            else if (key.Equals("Connection", StringComparison.OrdinalIgnoreCase))
                request.Connection = value;
            else if (key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                request.ContentType = value;
            else if (key.Equals("Date", StringComparison.OrdinalIgnoreCase))
                request.Date = DateTime.Parse(value);
            else if (key.Equals("Expect", StringComparison.OrdinalIgnoreCase))
                request.Expect = value;
            else if (key.Equals("If-Modified-Since", StringComparison.OrdinalIgnoreCase))
                request.IfModifiedSince = DateTime.Parse(value);
            else if (key.Equals("Referer", StringComparison.OrdinalIgnoreCase))
                request.Referer = value;
            else if (key.Equals("User-Agent", StringComparison.OrdinalIgnoreCase))
                request.UserAgent = value;
            else
                request.Headers[key] = value;
        }

        /// <summary>
        /// Hands one package with one version string and the caller's cancellation token to a
        /// vulnerability source.
        /// </summary>
        private sealed class VulnerabilitySourceContext : IVulnerabilitySourceContext
        {
            public VulnerabilitySourceContext(FeedType feedType, string packageGroup, string packageName, object packageVersion, CancellationToken token)
            {
                this.Packages = new[]
                {
                    new Package(feedType, packageGroup, packageName, packageVersion)
                };
                this.CancellationToken = token;
            }

            public IEnumerable<IVulnerabilityPackage> Packages { get; }
            public CancellationToken CancellationToken { get; }

            private sealed class Package : IVulnerabilityPackage
            {
                public Package(FeedType feedType, string group, string name, object version)
                {
                    this.FeedType = feedType;
                    this.Name = name;
                    this.Group = group;
                    this.Versions = new[] { version.ToString() };
                }

                public FeedType FeedType { get; }
                public string Name { get; }
                public string Group { get; }
                public IReadOnlyCollection<string> Versions { get; }
            }
        }
        /// <summary>
        /// Runs a single webhook and serves as the context for its condition, templates and URL,
        /// resolving variables for the feed and variable functions from loaded extensions.
        /// </summary>
        private sealed class WebhookVariableEvaluationContext : IVariableEvaluationContext, IVariableFunctionContext, IWebhookContext, ILogSink, IAlreFenLogContext
        {
            private readonly Webhooks_Extended hook;

            public WebhookVariableEvaluationContext(Feed feed, Webhooks_Extended hook, IPackage package, string userName)
            {
                this.FeedId = feed.FeedId;
                this.FeedName = feed.FeedName;
                this.FeedType = feed.FeedType;
                this.UserName = userName;
                this.hook = hook;
                this.Package = package;
                // The template created once here is merged into every message this context logs
                // through Log.
                this.LogMessageTemplate = Logger.CreateTemplate("Webhooks", this);
            }

            int? IVariableFunctionContext.ProjectId => null;
            int? IVariableFunctionContext.EnvironmentId => null;
            int? IVariableFunctionContext.ExecutionId => null;
            int? IVariableFunctionContext.ServerId => null;
            public int WebhookId => this.hook.Webhook_Id;
            public string WebhookName => this.hook.Webhook_Name;
            public string WebhookEvent => this.hook.EventType_Name;
            public string UserName { get; }
            public int FeedId { get; }
            public string FeedName { get; }
            public FeedType FeedType { get; }
            public IPackage Package { get; }
            /// <summary>
            /// The default token is never canceled, so a webhook request is not cut short from
            /// here.
            /// </summary>
            public CancellationToken CancellationToken => default;
            int? IAlreFenLogContext.FeedId => this.FeedId;
            int? IAlreFenLogContext.ConnectorId => null;
            private IMessage LogMessageTemplate { get; }
            
            public async Task ExecuteAsync()
            {
                try
                {
                    // An empty condition always sends the webhook; a condition that evaluates to
                    // false ends the run without a request or log entry.
                    if (!string.IsNullOrEmpty(this.hook.Condition_Text))
                    {
                        if (!await Predicate.EvaluteAsync(this.hook.Condition_Text, this).ConfigureAwait(false))
                            return;
                    }
                    var rawHeaders = await TextTemplate.Parse(PrivobexLib.UTF8Encoding.GetString(this.hook.Headers_Bytes)).EvaluateAsync(new TextTemplateEnvironment()
                    {
                        ExternalContext = this,
                        VariableContext = this,
                        Log = (l, m) => LogSink.Log(this, l, m),
                    });
                    // Each non-blank line is split at its first '=', so a line such as "X-Token =
                    // a=b" yields key X-Token with value a=b; lines with no '=' are dropped. The
                    // query is deferred and runs again each time it is enumerated below.
                    var headers = Regex.Split(rawHeaders, @"\r?\n", RegexOptions.Singleline)
                        .Where(h => !string.IsNullOrWhiteSpace(h))
                        .Select(h => new { h, parts = h.Trim().Split(new[] { '=' }, 2) })
                        .Where(a => a.parts.Length == 2)
                        .Select(a => new KeyValuePair<string, string>(a.parts[0].Trim(), a.parts[1].Trim()));

                    var evaluatedContent = await TextTemplate.Parse(PrivobexLib.UTF8Encoding.GetString(this.hook.Content_Bytes)).EvaluateAsync(new TextTemplateEnvironment()
                    {
                        ExternalContext = this,
                        VariableContext = this,
                        Log = (l, m) => LogSink.Log(this, l, m),
                    });

                    // The target URL may contain variables but must evaluate to a single scalar; a
                    // list or map throws and is logged by the outer catch.
                    var evaluatedUrl = await ProcessedString.Parse(this.hook.Target_Url).EvaluateValueAsync(this).ConfigureAwait(false);
                    if (evaluatedUrl.ValueType != RuntimeValueType.Scalar)
                        throw new FormatException("Target URL did not evaluate to a string.");

                    var request = WebRequest.CreateHttp(evaluatedUrl.AsString());

                    request.Method = this.hook.Method_Name;
                    foreach (var header in headers)
                    {
                        SetHttpHeader(request, header.Key, header.Value);
                    }
                    // A body is written only when the evaluated content is non-empty.
                    if (!string.IsNullOrEmpty(evaluatedContent))
                    {
                        using (var requestStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                        using (var writer = new StreamWriter(requestStream, PrivobexLib.UTF8Encoding))
                        {
                            await writer.WriteAsync(evaluatedContent).ConfigureAwait(false);
                        }
                    }
                    try
                    {
                        // Only the status matters: the response is disposed at once, and an error
                        // status surfaces as a WebException.
                        using (await request.GetResponseAsync().ConfigureAwait(false))
                        {
                        }
                    }
                    catch (WebException ex) when (ex.Response is HttpWebResponse hex)
                    {
                        var builder = new StringBuilder();
                        builder.AppendLine("Request URL: " + this.hook.Method_Name + " " + evaluatedUrl.AsString());

                        builder.AppendLine();
                        builder.AppendLine("Request Headers:");
                        foreach (var header in headers)
                        {
                            // The Authorization value is masked so credentials do not reach the
                            // log.
                            builder.AppendLine($"  {header.Key}={(header.Key.Equals("Authorization", StringComparison.OrdinalIgnoreCase) ? "********" : header.Value)}");
                        }

                        builder.AppendLine();
                        builder.AppendLine("Request Content:");
                        builder.AppendLine(evaluatedContent);

                        builder.AppendLine();
                        builder.AppendLine($"Response Status: {(int)hex.StatusCode} {hex.StatusDescription}");
                        builder.AppendLine("Response Headers:");
                        foreach (var key in hex.Headers.Keys.Cast<string>())
                        {
                            builder.AppendLine($"  {key}={hex.Headers[key]}");
                        }

                        builder.AppendLine();
                        builder.AppendLine("Response Content (truncated to 5000 characters):");
                        using (var stream = hex.GetResponseStream())
                        using (var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding))
                        {
                            // ReadBlock fills at most 5000 characters, so longer response bodies
                            // are cut at that length.
                            var buffer = new char[5000];
                            var read = reader.ReadBlock(buffer, 0, buffer.Length);
                            builder.Append(buffer, 0, read);
                        }

                        LogSink.LogError(this, $"Error running webhook #{this.hook.Webhook_Id}: {(int)hex.StatusCode} {hex.StatusDescription}", builder.ToString());
                    }
                }
                catch (Exception ex)
                {
                    LogSink.LogError(this, $"Error running webhook #{this.hook.Webhook_Id}: {ex.Message}", ex.ToString());
                }
            }
            public void Log(IMessage message) => Logger.Log(message, this.LogMessageTemplate);
            
            /// <summary>
            /// Returns null when no extension function has the given alias.
            /// </summary>
            public RuntimeValue? TryEvaluateFunction(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
            {
                return GetVariableFunctionInternal(functionName, arguments)?.Evaluate(this);
            }
            /// <summary>
            /// Functions that support async evaluation are awaited; all others are evaluated
            /// synchronously.
            /// </summary>
            public async Task<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
            {
                var function = GetVariableFunctionInternal(functionName, arguments);
                if (function == null)
                    return null;

                if (function is IAsyncVariableFunction asyncFunction)
                {
                    var result = await asyncFunction.EvaluateAsync(this).ConfigureAwait(false);
                    return result;
                }

                return function.Evaluate(this);
            }
            /// <summary>
            /// Resolves the variable for this feed through the cascaded lookup and returns null
            /// when none is found.
            /// </summary>
            public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName) => AlreFenVariable.GetCascadedVariable(variableName.Name, this.FeedId, null, true)?.Value;

            private ExtensionComponent GetFunction(RuntimeVariableName functionName)
            {
                if (functionName == null)
                    throw new ArgumentNullException(nameof(functionName));

                // Matches script aliases ignoring case against every loaded component derived from
                // VariableFunction; when several share an alias, the first one found wins.
                return ExtensionsManager.GetComponentsByBaseClass<VariableFunction>()
                    .Select(c => new { c, aliases = c.ComponentType.GetCustomAttributes<ScriptAliasAttribute>().Select(a => a.Alias) })
                    .Where(a => a.aliases.Contains(functionName.Name, StringComparer.OrdinalIgnoreCase))
                    .Select(a => a.c)
                    .FirstOrDefault();
            }
            /// <summary>
            /// Creates a fresh function instance and fills its parameter properties from the
            /// arguments by position, ordered by each parameter's Index.
            /// </summary>
            private VariableFunction GetVariableFunctionInternal(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
            {
                if (functionName == null)
                    throw new ArgumentNullException(nameof(functionName));
                if (arguments == null)
                    throw new ArgumentNullException(nameof(arguments));

                var functionType = this.GetFunction(functionName);
                if (functionType == null)
                    return null;

                var function = (VariableFunction)Activator.CreateInstance(functionType.ComponentType);
                var properties = functionType.ComponentType.GetProperties()
                    .Select(p => new { p, par = p.GetCustomAttribute<VariableFunctionParameterAttribute>() })
                    .Where(a => a.par != null)
                    .OrderBy(a => a.par.Index)
                    .Select(a => new { a.p, a.par.Optional, pd = a.p.GetCustomAttribute<DisplayNameAttribute>() })
                    .ToList();

                // Arguments beyond the declared parameters are left for the variadic list; with 3
                // parameters and 2 arguments, only the first two parameters are set.
                int providedParameterCount = Math.Min(properties.Count, arguments.Count);
                for (int i = 0; i < providedParameterCount; i++)
                {
                    var argument = arguments[i];
                    var par = properties[i];
                    var coercedValue = Mapper.Coerce(argument, par.p);
                    par.p.SetValue(function, coercedValue);
                }

                if (providedParameterCount < properties.Count)
                {
                    // In that case the third parameter must be optional, or the call fails naming
                    // its display name, or the property name when none is given.
                    var missingParameter = properties.Skip(providedParameterCount).FirstOrDefault(p => !p.Optional);
                    if (missingParameter != null)
                        throw new VariableFunctionArgumentMissingException(missingParameter.pd?.DisplayName ?? missingParameter.p.Name);
                }

                // For a variadic function the arguments after the positional ones are coerced into
                // a list of the property's item type; with 2 parameters and 5 arguments, arguments
                // 3 to 5 go into the list, and with no extra arguments the list is empty.
                var variadic = functionType.ComponentType.GetCustomAttribute<VariadicVariableFunctionAttribute>();
                if (variadic != null)
                {
                    var variadicProperty = functionType.ComponentType.GetProperty(variadic.VariadicPropertyName);
                    if (variadicProperty != null)
                    {
                        var variadicItemType = CoreScriptPropertyMapper.GetEnumerableType(variadicProperty.PropertyType);
                        if (variadicItemType != null)
                        {
                            var l = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(variadicItemType));
                            foreach (var argument in arguments.Skip(providedParameterCount))
                            {
                                l.Add(Mapper.Coerce(argument, variadicProperty, variadicItemType));
                            }

                            variadicProperty.SetValue(function, l);
                        }
                    }
                }

                return function;
            }

            /// <summary>
            /// Only reachable through Coerce, since the constructor is private; its overrides turn
            /// off template containers and output properties and always expand variables.
            /// </summary>
            private sealed class Mapper : CoreScriptPropertyMapper
            {
                private Mapper()
                {
                }

                public static object Coerce(RuntimeValue value, PropertyInfo property, Type type = null) => new Mapper().CoerceValue(value, property, type);

                protected override Type TemplateContainerType => null;

                protected override IEnumerable<string> GetScriptAliases(PropertyInfo property)
                {
                    return property.GetCustomAttributes<ScriptAliasAttribute>().Select(a => a.Alias);
                }
                protected override PropertyInfo GetTemplateContainerTemplateProperty(Type templateType)
                {
                    return null;
                }
                protected override bool IsOutputProperty(PropertyInfo property)
                {
                    return false;
                }
                protected override bool ShouldExpandVariables(PropertyInfo property)
                {
                    return true;
                }
            }
        }
    }
}
