/*
 * Defines the base for services that pull packages from an external server into a feed, and builds
 * the web controls that configure them. A static table maps each feed type to the importer types
 * offered for it. ServiceEditor edits connection settings and writes them back to a service
 * instance. OptionsEditor lets the user pick a remote feed or repository and produces an options
 * object, and OptionsSummary shows the saved connection and options with a count fetched from the
 * remote server. Each nested factory casts its arguments to dynamic so that the runtime picks the
 * overload matching the actual service and options types. The expected order is to build an
 * editor, let the user submit it, and then call WriteToInstance or CreateInstance to read the
 * submitted values.
 */
using System.Threading;
using Privobex.Extensibility.Credentials;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.FeedImporters.Artifactory;
using Privobex.AlreFen.FeedImporters.Azure;
using Privobex.AlreFen.FeedImporters.Sona;
using Privobex.Web;
using Privobex.Web.Controls;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.AlreFen.FeedImporters;

/// <summary>
/// Derived importers are matched by their concrete type in the nested factories below. A new
/// importer needs an overload in each factory and an entry in GetSupportedServiceCredentials, or
/// dynamic binding fails at run time when it is used.
/// </summary>
public abstract class FeedImportService : ServiceCredentials
{
    /// <summary>
    /// When overridden in a derived class, gets the friendly name of the service (for example, "Azure DevOps", "AlreFen Server", "JFrog Artifactory").
    /// </summary>
    public abstract string FeedTypeName { get; }

    /// <summary>
    /// This lists the source service types that can import into a given feed type. The AlreFen
    /// importer appears for every type, and any type not listed falls back to AlreFen alone.
    /// </summary>
    public static Type[] GetSupportedServiceCredentials(FeedType feedType)
    {
        // Each call returns a new array with AlreFen first, and an importer type can appear in
        // several arms. For example, NuGet yields four types (AlreFen, Azure, Artifactory, Sona),
        // while Apk yields two (AlreFen, Artifactory).
        return feedType switch
        {
            // unique feeds
            FeedType.Apk => new Type[] { typeof(AlreFen.AlreFenImportService), typeof(ArtifactoryImportService) },
            // standard repositories, that both Artifactory and AlreFen support
            FeedType.NuGet or FeedType.Npm or FeedType.Maven2 or FeedType.Pypi or FeedType.Cargo => new Type[] { typeof(AlreFen.AlreFenImportService), typeof(AzureImportService), typeof(ArtifactoryImportService), typeof(SonaImportService) },
            // less standard ones that only Artifactory supports
            FeedType.Composer or FeedType.Pub or FeedType.Conda => new Type[] { typeof(AlreFen.AlreFenImportService), typeof(ArtifactoryImportService) },
            // less standard ones that only Artifactory and Nexus support
            FeedType.Debian2 or FeedType.RubyGems or FeedType.Helm or FeedType.Rpm or FeedType.Cran => new Type[] { typeof(AlreFen.AlreFenImportService), typeof(ArtifactoryImportService), typeof(SonaImportService) },

            // AlreFen should be able to support all of these, but this is a failsafe
            _ => new Type[] { typeof(AlreFen.AlreFenImportService) },
        };
    }

    /// <summary>
    /// Gets the connection instructions to show to the user for either creating or updating a service connection for this service.
    /// </summary>
    public abstract Privobex.Documentation.RichDescription GetConnectionDetailsMessage();
    public abstract Task ExecuteImportAsync(FeedImportExecutionContext context);

    /// <summary>
    /// Pairs a rendered options form with a deferred factory. The factory reads the form's controls
    /// only when CreateInstance runs, so it must be called after the submitted values are bound,
    /// and each call builds a new options object.
    /// </summary>
    public sealed class OptionsEditor
    {
        /// <summary>
        /// Casting both arguments to dynamic makes the runtime choose the CreateInternalAsync
        /// overload whose parameter types match the actual service and options objects. A pairing
        /// with no overload, such as an Azure service with Artifactory options, throws a runtime
        /// binder exception instead of failing at compile time.
        /// </summary>
        public static Task<OptionsEditor> CreateAsync(FeedImportService service, object importOptions, Feed feed, CancellationToken cancellationToken)
            => CreateInternalAsync((dynamic)service, (dynamic)importOptions, feed, cancellationToken);

        /// <summary>
        /// Repository names for the feed's type are fetched once, when the editor is built. The
        /// dropdown then filters this cached list in memory, so repositories added on the server
        /// later appear only in a newly built editor.
        /// </summary>
        private static async Task<OptionsEditor> CreateInternalAsync(ArtifactoryImportService service, ArtifactoryImportOptions importOptions, Feed feed, CancellationToken cancellationToken)
        {
            var feedList = await service.GetRepositoriesAsync(feed.FeedType, cancellationToken).ToListAsync();
            // Search is a case-insensitive substring match, and a null or empty filter returns
            // every repository. Option values are the plain repository names, so the saved
            // FeedName can be preselected directly.
            var ddlFeed = new Select2
            {
                Required = true,
                AllowOptionCreation = false,
                PlaceHolder = "select a local repository...",
                GetOptionsAsync = (filter, context) => Task.FromResult(feedList.Where(f => string.IsNullOrEmpty(filter) || f.Contains(filter, StringComparison.OrdinalIgnoreCase)).Select(f => new SimpleHtml.Option(f))),
                SelectedValue = importOptions?.FeedName
            };

            string authType;
            // The label shows "API key" when a key is set or the user name is exactly "api".
            // Otherwise it shows the user name, or "Anonymous" when none is set. This block also
            // appears in the AlreFen editor and in the Artifactory and AlreFen summaries.
            if (!string.IsNullOrWhiteSpace(service.APIKey) || service.UserName == "api")
                authType = "API key";
            else if (!string.IsNullOrWhiteSpace(service.UserName))
                authType = service.UserName;
            else
                authType = "Anonymous";

            var editor = new SimplePageControl
            {
                new SlimFormField("JFrog URL:", service.ServiceUrl) { Category = "General" },
                new SlimFormField("Authentication:", authType) { Category = "General" },
                new SlimFormField("Repository:", ddlFeed) { Category = "General" }
            };

            // The options object holds only the repository name selected in the dropdown at the
            // moment CreateInstance runs.
            return new OptionsEditor(editor, cast<ArtifactoryImportOptions>(() => new ArtifactoryImportOptions
            {
                FeedName = ddlFeed.SelectedValue
            }));
        }
        /// <summary>
        /// Azure feeds are fetched once together with their IDs and project data, so the creator
        /// below can look up names for the selected ID without another remote call.
        /// </summary>
        private static async Task<OptionsEditor> CreateInternalAsync(AzureImportService service, AzureImportOptions importOptions, Feed feed, CancellationToken cancellationToken)
        {
            var feedList = await service.GetFeedsAsync(cancellationToken).ToListAsync();
            // Each option's value is the feed ID, while its label shows the feed name plus the
            // project in parentheses for project-scoped feeds; for example, feed Packages in
            // project Web appears as "Packages (Web)". The filter matches either name, and a null
            // project never matches. Saved options without a FeedId fall back to FeedName for the
            // preselection.
            var ddlFeed = new Select2
            {
                Required = true,
                AllowOptionCreation = false,
                PlaceHolder = "select a feed...",
                GetOptionsAsync = (filter, context) => Task.FromResult(feedList.Where(f => string.IsNullOrEmpty(filter) || f.AzureFeedName.Contains(filter, StringComparison.OrdinalIgnoreCase) || (f.AzureProjectName?.Contains(filter, StringComparison.OrdinalIgnoreCase) ?? false)).Select(f => new SimpleHtml.Option(f.AzureProjectName == null ? f.AzureFeedName : $"{f.AzureFeedName} ({f.AzureProjectName})", f.AzureFeedId))),
                SelectedValue = importOptions?.FeedId ?? importOptions?.FeedName // AzureFeedId
            };

            var editor = new SimplePageControl
            {
                new SlimFormField("Organization:", service.ServiceUrl) { Category = "General" },
                new SlimFormField("Authentication:", "Personal Access Token") { Category = "General" },
                new SlimFormField("Feed:", ddlFeed) { Category = "General" }
            };

            return new OptionsEditor(editor, cast<AzureImportOptions>(() =>
            {
                // Single requires exactly one fetched feed whose ID equals the selected value and
                // throws otherwise. The selected value has to be a feed ID, not a feed name.
                var selectedFeed = feedList.Single(f => f.AzureFeedId == ddlFeed.SelectedValue);
                // The feed name, project name and project ID are copied from the fetched entry, so
                // they match the remote names as of when the editor was built.
                return new AzureImportOptions
                {
                    FeedName = selectedFeed.AzureFeedName,
                    Project = selectedFeed.AzureProjectName,
                    ProjectId = selectedFeed.AzureProjectId,
                    FeedId = ddlFeed.SelectedValue
                };
            }));
        }

        // AlreFen importer doesn't connect to TFS or Artifactory, so it's fine doing this ALREFEN specific stuff.
        private static Task<OptionsEditor> CreateInternalAsync(AlreFen.AlreFenImportService service, AlreFen.AlreFenImportOptions importOptions, Feed feed, CancellationToken cancellationToken)
        {
            // Unlike the other editors, nothing is fetched up front: every options request queries
            // the server for feed names of this feed's type. It uses the request's own
            // cancellation token, not the one passed to this factory, which is why this overload
            // is not async and wraps its result in Task.FromResult. A whitespace-only filter lists
            // every feed here, whereas the other editors would search for the whitespace itself.
            var ddlFeed = new Select2
            {
                Required = true,
                AllowOptionCreation = false,
                PlaceHolder = "select a feed...",
                GetOptionsAsync = async (filter, context) => await service.GetFeedsNamesAsync(feed.FeedType, context.CancellationToken).Where(f => string.IsNullOrWhiteSpace(filter) || f.Contains(filter, StringComparison.OrdinalIgnoreCase))
                    .Select(f => new SimpleHtml.Option(f))
                    .ToListAsync(),
                SelectedValue = importOptions?.FeedName
            };

            string authType;
            if (!string.IsNullOrWhiteSpace(service.APIKey) || service.UserName == "api")
                authType = "API key";
            else if (!string.IsNullOrWhiteSpace(service.UserName))
                authType = service.UserName;
            else
                authType = "Anonymous";

            var editor = new SimplePageControl
            {
                new SlimFormField("AlreFen Server URL:", service.ServiceUrl) { Category = "General" },
                new SlimFormField("Authentication:", authType) { Category = "General" },
                new SlimFormField("Feed:", ddlFeed) { Category = "General" }
            };

            // Only the selected feed name goes into the options; the server URL and credentials
            // stay on the service instance.
            return Task.FromResult(new OptionsEditor(editor, cast<AlreFen.AlreFenImportOptions>(() => new AlreFen.AlreFenImportOptions
            {
                FeedName = ddlFeed.SelectedValue
            })));
        }

        /// <summary>
        /// Hosted repository names are read once for the feed's type, and the cancellation token
        /// applies both to the request and to collecting the results into a list.
        /// </summary>
        private static async Task<OptionsEditor> CreateInternalAsync(SonaImportService service, SonaImportOptions importOptions, Feed feed, CancellationToken cancellationToken)
        {
            var feedList = await service.GetRepositoriesAsync(feed.FeedType, cancellationToken).ToListAsync(cancellationToken);
            var ddlFeed = new Select2
            {
                Required = true,
                AllowOptionCreation = false,
                PlaceHolder = "select a hosted repository...",
                GetOptionsAsync = (filter, context) => Task.FromResult(feedList.Where(f => string.IsNullOrEmpty(filter) || f.Contains(filter, StringComparison.OrdinalIgnoreCase)).Select(f => new SimpleHtml.Option(f))),
                SelectedValue = importOptions?.RepositoryName
            };

            // The Nexus editor reads no API key, so the label is only the user name or
            // "Anonymous".
            string authType;
            if (!string.IsNullOrWhiteSpace(service.UserName))
                authType = service.UserName;
            else
                authType = "Anonymous";

            var editor = new SimplePageControl
            {
                new SlimFormField("Nexus Server URL:", service.ServiceUrl) { Category = "General" },
                new SlimFormField("User:", authType) { Category = "General" },
                new SlimFormField("Hosted Repository:", ddlFeed) { Category = "General" }
            };

            // The chosen name is stored as RepositoryName, the property the Sona summary later
            // displays.
            return new OptionsEditor(editor, cast<SonaImportOptions>(() => new SonaImportOptions
            {
                RepositoryName = ddlFeed.SelectedValue
            }));
        }
        /// <summary>
        /// Creates a new instance of the import options.
        /// </summary>
        /// <returns>New import options instance.</returns>
        public object CreateInstance() => this.creator();
        /// <summary>
        /// Set once by the constructor to one of the typed lambdas built above. Returning object
        /// lets one editor type serve every options class.
        /// </summary>
        private readonly Func<object> creator;

        /// <summary>
        /// Private, so editors can be obtained only through CreateAsync.
        /// </summary>
        private OptionsEditor(SimplePageControl editor, Func<object> creator)
        {
            this.EditorControl = editor;
            this.creator = creator;
        }

        /// <summary>
        /// Gets a control used during creation and edits of the service instance.
        /// </summary>
        public SimplePageControl EditorControl { get; }

        /// <summary>
        /// Adapts a typed factory to Func&lt;object&gt;. The wrapper calls the original on every
        /// invocation, so no options value is captured when the editor is built.
        /// </summary>
        private static Func<object> cast<T>(Func<T> del) => () => del();
    }
    /// <summary>
    /// Control used to show information about an existing import service, using connection information and saved import options.
    /// </summary>
    public sealed class OptionsSummary : SimplePageControl
    {
        /// <summary>
        /// Creates a new OptionsSummary
        /// </summary>
        /// <param name="service">Import service instance</param>
        /// <param name="importOptions">Import options to show</param>
        /// <returns>An OptionsSummary</returns>
        public static Task<OptionsSummary> CreateAsync(FeedImportService service, object importOptions, FeedType feedType, CancellationToken cancellationToken)
            => CreateInternalAsync((dynamic)service, (dynamic)importOptions, feedType, cancellationToken);

        /// <summary>
        /// Every summary overload reads importOptions without a null check, so it expects options
        /// that were saved before. Each overload awaits a count from the remote server before
        /// building the control, so a slow or failing server delays the whole summary or propagates
        /// its exception.
        /// </summary>
        private static async Task<OptionsSummary> CreateInternalAsync(ArtifactoryImportService service, ArtifactoryImportOptions importOptions, FeedType feedType, CancellationToken cancellationToken)
        {
            string authType;
            if (!string.IsNullOrWhiteSpace(service.APIKey) || service.UserName == "api")
                authType = "API key";
            else if (!string.IsNullOrWhiteSpace(service.UserName))
                authType = service.UserName;
            else
                authType = "Anonymous";

            // The count is requested with the saved options, so it refers to the repository named
            // in them rather than to anything on the form.
            object[] content = [
                new SlimFormField("JFrog URL:", service.ServiceUrl) { Category = "General" },
                new SlimFormField("Authentication:", authType) { Category = "General" },
                new SlimFormField("Repository:", importOptions.FeedName),
                new SlimFormField("Package Count:", await service.GetFilesCountAsync(importOptions, cancellationToken))
            ];

            return new OptionsSummary(content);
        }
        
        /// <summary>
        /// No credential label logic is needed here, because an Azure connection always uses a
        /// personal access token.
        /// </summary>
        private static async Task<OptionsSummary> CreateInternalAsync(AzureImportService service, AzureImportOptions importOptions, FeedType feedType, CancellationToken cancellationToken)
        {
            // The cast to object lets ?? combine a string with an HTML element, so a feed saved
            // without a project shows "none" in the Project row. Unlike the other overloads, the
            // count call also takes the feed type.
            object[] content = [
                new SlimFormField("Organization:", service.ServiceUrl) { Category = "General" },
                new SlimFormField("Authentication:", "Personal Access Token") { Category = "General" },
                new SlimFormField("Feed:", importOptions.FeedName),
                new SlimFormField("Project:", (object)importOptions.Project ?? new SimpleHtml.I("none")),
                new SlimFormField("Package Count:", await service.GetPackagesCountAsync(importOptions, feedType, cancellationToken))
            ];

            return new OptionsSummary(content);
        }

        // AlreFen importer doesn't connect to TFS or Artifactory, so it's fine doing this ALREFEN specific stuff.
        private static async Task<OptionsSummary> CreateInternalAsync(AlreFen.AlreFenImportService service, AlreFen.AlreFenImportOptions importOptions, FeedType feedType, CancellationToken cancellationToken = default)
        {
            string authType;
            if (!string.IsNullOrWhiteSpace(service.APIKey) || service.UserName == "api")
                authType = "API key";
            else if (!string.IsNullOrWhiteSpace(service.UserName))
                authType = service.UserName;
            else
                authType = "Anonymous";

            // The label rules are the same as in the Artifactory summary, and the count is
            // requested for the saved feed name.
            object[] content = [
                new SlimFormField("AlreFen Server URL:", service.ServiceUrl) { Category = "General" },
                new SlimFormField("Authentication:", authType) { Category = "General" },
                new SlimFormField("Feed:", importOptions.FeedName),
                new SlimFormField("Package Count:", await service.GetPackagesCountAsync(importOptions, cancellationToken))
            ];

            return new OptionsSummary(content);
        }

        private static async Task<OptionsSummary> CreateInternalAsync(SonaImportService service, SonaImportOptions importOptions, FeedType feedType, CancellationToken cancellationToken = default)
        {
            // Sona summaries label the row "User:" and report a component count, not a package
            // count.
            string authType;
            if (!string.IsNullOrWhiteSpace(service.UserName))
                authType = service.UserName;
            else
                authType = "Anonymous";

            object[] content = [
                new SlimFormField("Nexus Server URL:", service.ServiceUrl) { Category = "General" },
                new SlimFormField("User:", authType) { Category = "General" },
                new SlimFormField("Hosted Repository:", importOptions.RepositoryName),
                new SlimFormField("Component Count:", await service.GetComponentsCountAsync(importOptions, cancellationToken))
            ];

            return new OptionsSummary(content);
        }

        /// <summary>
        /// The params array lets each overload pass its prepared content array straight to the base
        /// control.
        /// </summary>
        private OptionsSummary(params object[] content) : base(content) { }
    }

    /// <summary>
    /// Control used when connecting to external source.
    /// </summary>
    public sealed class ServiceEditor
    {
        /// <summary>
        /// Create control for importer.
        /// </summary>
        /// <param name="instance">Import service instance.</param>
        /// <returns>ServiceEditor for import servie.</returns>
        public static ServiceEditor Create(FeedImportService instance, Feed feed) => CreateInternal((dynamic)instance, feed);
        /// <summary>
        /// Writes changes from UI to actual instance.
        /// </summary>
        /// <param name="instance">Save import instance.</param>
        public void WriteToInstance(FeedImportService instance)
        {
            // The null-conditional call turns a missing writer into a no-op. The writer casts the
            // instance to its own service type, so a service of a different type than the editor
            // was built for throws InvalidCastException.
            this.writer?.Invoke(instance);
        }

        /// <summary>
        /// Captures the editor's input controls, so it reads their current values each time
        /// WriteToInstance runs.
        /// </summary>
        private readonly Action<FeedImportService> writer;

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private ServiceEditor(SimplePageControl editor, Action<FeedImportService> writer)
        {
            this.EditorControl = editor;
            this.writer = writer;
        }

        /// <summary>
        /// Gets a control used during creation and edits of the service instance.
        /// </summary>
        public SimplePageControl EditorControl { get; }

        /// <summary>
        /// The stored service keeps no authentication type, so the dropdown's starting choice is
        /// inferred: a non-empty API key wins, then a non-empty user name, otherwise anonymous. For
        /// example, a service saved with both a key and a user name reopens on "Access Key".
        /// </summary>
        private static ServiceEditor CreateInternal(ArtifactoryImportService instance, Feed _)
        {
            var ddlAuthenticationType = new SimpleHtml.Select(new SimpleHtml.Option("Access Key", "api"), new SimpleHtml.Option("User name & Password", "username"), new SimpleHtml.Option("None (anonymous)", "anon"));
            if (!string.IsNullOrWhiteSpace(instance.APIKey))
                ddlAuthenticationType.SelectedValue = "api";
            else if (!string.IsNullOrWhiteSpace(instance.UserName))
                ddlAuthenticationType.SelectedValue = "username";
            else
                ddlAuthenticationType.SelectedValue = "anon";


            // ServerValidateIfNullOrEmpty makes the validator run on blank input as well. The key
            // is then required only while "api" is selected, so a blank key passes for the other
            // choices.
            var txtApiKey = new AhPasswordInput {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val => ddlAuthenticationType.SelectedValue == "api" && string.IsNullOrWhiteSpace(val) ? new ValidationResults(false, "Required") : true,
                PasswordValue = instance.APIKey
            };
            // The user name follows the same rule but is required only while "username" is
            // selected.
            var txtUsername = new AhTextInput {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val => ddlAuthenticationType.SelectedValue == "username" && string.IsNullOrWhiteSpace(val) ? new ValidationResults(false, "Required") : true,
                Value = instance.UserName
            };
            // The password is validated against the same "username" selection as the user name, so
            // both fields are required together.
            var txtPassword = new AhPasswordInput {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val => ddlAuthenticationType.SelectedValue == "username" && string.IsNullOrWhiteSpace(val) ? new ValidationResults(false, "Required") : true,
                PasswordValue = instance.Password
            };
            // The URL is required whatever authentication type is chosen.
            var txtServerUrl = new AhTextInput { Required = true, Placeholder = "e.g. https://mycorp.jfrog.io/", Value = instance.ServiceUrl };



            // Each credential group is shown only while its matching dropdown value is selected.
            var editor = new SimplePageControl
            {
                new SlimFormField("JFrog URL:", txtServerUrl) { Category = "General" },
                new SlimFormField("Authentication type:", ddlAuthenticationType) { Category = "General" },
                new Hideable(new SlimFormField("Access Key:", txtApiKey) { Category = "General" }).Add(Hideable.ShowIf(ddlAuthenticationType, "api")),
                new Hideable(new SimpleHtml.Div(new SlimFormField("User name:", txtUsername) { Category = "General" }, new SlimFormField("Password:", txtPassword) { Category = "General" })).Add(Hideable.ShowIf(ddlAuthenticationType, "username"))
            };

            // All credential fields are written back whatever type was chosen. The choice itself
            // is not stored and survives only through which fields end up non-empty, from which
            // the next editor infers it again.
            return new ServiceEditor(editor, cast<ArtifactoryImportService>(artifactory =>
            {
                artifactory.APIKey = AH.NullIf(txtApiKey.PasswordValue, string.Empty);
                artifactory.UserName = AH.NullIf(txtUsername.Value, string.Empty);
                artifactory.Password = AH.NullIf(txtPassword.PasswordValue, string.Empty);
                artifactory.ServiceUrl = AH.NullIf(txtServerUrl.Value, string.Empty);
            }));
        }
        /// <summary>
        /// Azure uses a single credential, a personal access token, which is always required. When
        /// a token is already stored, the placeholder reads "unchanged".
        /// </summary>
        private static ServiceEditor CreateInternal(AzureImportService instance, Feed _)
        {
            var txtApiKey = new AhPasswordInput
            {
                Placeholder = string.IsNullOrWhiteSpace(instance.APIKey) ? null : "unchanged",
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val => string.IsNullOrWhiteSpace(val) ? new ValidationResults(false, "Required") : true,
                PasswordValue = instance.APIKey
            };
            var txtServerUrl = new AhTextInput { Required = true, Value = instance.ServiceUrl };

            var editor = new SimplePageControl
            {
                new SlimFormField("Organization:", txtServerUrl) { Category = "General" },
                new SlimFormField("Personal Access Token:", txtApiKey) { Category = "General" }
            };

            // Values are assigned as entered, without the NullIf call the other writers use.
            return new ServiceEditor(editor, cast<AzureImportService>(azure =>
            {
                azure.APIKey = txtApiKey.PasswordValue;
                azure.ServiceUrl = txtServerUrl.Value;
            }));
        }

        // AlreFen importer doesn't connect to TFS or Artifactory, so it's fine doing this ALREFEN specific stuff.
        private static ServiceEditor CreateInternal(AlreFen.AlreFenImportService instance, Feed _)
        {
            // The starting selection is inferred in the same order as for Artifactory: a non-empty
            // API key selects "api", then a non-empty user name selects "username", otherwise
            // "anon".
            var ddlAuthenticationType = new SimpleHtml.Select(new SimpleHtml.Option("API Key", "api"), new SimpleHtml.Option("User name & Password", "username"), new SimpleHtml.Option("None (anonymous)", "anon"));
            if (!string.IsNullOrWhiteSpace(instance.APIKey))
                ddlAuthenticationType.SelectedValue = "api";
            else if (!string.IsNullOrWhiteSpace(instance.UserName))
                ddlAuthenticationType.SelectedValue = "username";
            else
                ddlAuthenticationType.SelectedValue = "anon";


            // The key is required only while "api" is selected; ServerValidateIfNullOrEmpty makes
            // the check run on blank input as well.
            var txtApiKey = new AhPasswordInput {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val => ddlAuthenticationType.SelectedValue == "api" && string.IsNullOrWhiteSpace(val) ? new ValidationResults(false, "Required") : true,
                PasswordValue = instance.APIKey
            };
            // The user name and password below are both required only while "username" is
            // selected.
            var txtUsername = new AhTextInput {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val => ddlAuthenticationType.SelectedValue == "username" && string.IsNullOrWhiteSpace(val) ? new ValidationResults(false, "Required") : true,
                Value = instance.UserName
            };
            var txtPassword = new AhPasswordInput {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val => ddlAuthenticationType.SelectedValue == "username" && string.IsNullOrWhiteSpace(val) ? new ValidationResults(false, "Required") : true,
                PasswordValue = instance.Password
            };
            // The server URL is required regardless of authentication type.
            var txtServerUrl = new AhTextInput { Required = true, Placeholder = "e.g. https://alrefen.mycorp.local/", Value = instance.ServiceUrl };

            var editor = new SimplePageControl
            {
                new SlimFormField("AlreFen Server URL:", txtServerUrl) { Category = "General" },
                new SlimFormField("Authentication type:", ddlAuthenticationType) { Category = "General" },
                new Hideable(new SlimFormField("API key:", txtApiKey) { Category = "General" }).Add(Hideable.ShowIf(ddlAuthenticationType, "api")),
                new Hideable(new SimpleHtml.Div(new SlimFormField("User name:", txtUsername) { Category = "General" }, new SlimFormField("Password:", txtPassword) { Category = "General" })).Add(Hideable.ShowIf(ddlAuthenticationType, "username"))
            };

            // All four fields are written back whatever type was chosen, so the next editor infers
            // the type again from the non-empty values.
            return new ServiceEditor(editor, cast<AlreFen.AlreFenImportService>(alrefen =>
            {
                alrefen.APIKey = AH.NullIf(txtApiKey.PasswordValue, string.Empty);
                alrefen.UserName = AH.NullIf(txtUsername.Value, string.Empty);
                alrefen.Password = AH.NullIf(txtPassword.PasswordValue, string.Empty);
                alrefen.ServiceUrl = AH.NullIf(txtServerUrl.Value, string.Empty);
            }));
        }

        private static ServiceEditor CreateInternal(SonaImportService instance, Feed _)
        {
            // Nexus offers only "User name & Password" or anonymous, and a non-empty stored user
            // name selects the first.
            var ddlAuthenticationType = new SimpleHtml.Select(new SimpleHtml.Option("User name & Password", "username"), new SimpleHtml.Option("None (anonymous)", "anon"));
            if (!string.IsNullOrWhiteSpace(instance.UserName))
                ddlAuthenticationType.SelectedValue = "username";
            else
                ddlAuthenticationType.SelectedValue = "anon";


            // Required only while "username" is selected; the validator runs on blank values too.
            var txtUsername = new AhTextInput {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val => ddlAuthenticationType.SelectedValue == "username" && string.IsNullOrWhiteSpace(val) ? new ValidationResults(false, "Required") : true,
                Value = instance.UserName
            };
            // The password shares the user name's rule, so the two are required together.
            var txtPassword = new AhPasswordInput {
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = val => ddlAuthenticationType.SelectedValue == "username" && string.IsNullOrWhiteSpace(val) ? new ValidationResults(false, "Required") : true,
                PasswordValue = instance.Password
            };
            var txtServerUrl = new AhTextInput { Required = true, Placeholder = "e.g. https://mycorp.nexus.local/", Value = instance.ServiceUrl };

            var editor = new SimplePageControl
            {
                new SlimFormField("Nexus URL:", txtServerUrl) { Category = "General" },
                new SlimFormField("Authentication type:", ddlAuthenticationType) { Category = "General" },
                new Hideable(new SimpleHtml.Div(new SlimFormField("User name:", txtUsername) { Category = "General" }, new SlimFormField("Password:", txtPassword) { Category = "General" })).Add(Hideable.ShowIf(ddlAuthenticationType, "username"))
            };

            // No API key is written, since this editor has no key field.
            return new ServiceEditor(editor, cast<SonaImportService>(sona =>
            {
                sona.UserName = AH.NullIf(txtUsername.Value, string.Empty);
                sona.Password = AH.NullIf(txtPassword.PasswordValue, string.Empty);
                sona.ServiceUrl = AH.NullIf(txtServerUrl.Value, string.Empty);
            }));
        }

        /// <summary>
        /// Wraps a typed writer so it can be stored as Action&lt;FeedImportService&gt;. The
        /// explicit cast inside the wrapper is where a mismatched instance fails.
        /// </summary>
        private static Action<FeedImportService> cast<TEventListener>(Action<TEventListener> del) where TEventListener : FeedImportService => el => del((TEventListener)el);
    }
}
