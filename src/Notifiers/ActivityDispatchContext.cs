/*
 * Resolves the names used in a notifier's templates against one activity. Scalar variables come
 * from GetScalar, which tries the feed names first and then each activity interface in turn, so
 * the first block that knows a name wins. Functions are looked up among extension VariableFunction
 * components and built fresh for each call. Nothing is cached: each lookup rereads the activity,
 * and for functions it rescans the components and reflects over their properties again.
 */
using System.Reflection;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;

#nullable enable

namespace Privobex.AlreFen.Notifiers;

/// <summary>
/// The variable context a notifier's condition, webhook and e-mail templates are evaluated in: the activity's values
/// as variables ($FeedName, $UserName, $EventCode, $PackageId, $PackageVersion, ...), the event details by name, and
/// the variable functions of the extensions (by [ScriptAlias]); $WebhookEvent/$WebhookId/$WebhookName describe the notifier.
/// </summary>
public sealed class ActivityDispatchContext(Notifiers_Extended notifier, IActivity activity) : IVariableEvaluationContext, IVariableFunctionContext, IWebhookContext
{
    public Notifiers_Extended Notifier { get; } = notifier;
    public IActivity Activity { get; } = activity;

    /// <summary>
    /// Only build activities expose a project id; the other scopes are always null here.
    /// </summary>
    int? IVariableFunctionContext.ProjectId => (this.Activity as IBuildActivity)?.Build?.Project_Id;
    int? IVariableFunctionContext.EnvironmentId => null;
    int? IVariableFunctionContext.ExecutionId => null;
    int? IVariableFunctionContext.ServerId => null;

    /// <summary>
    /// Event code, else the notifier's description, else empty; for an activity that is not an
    /// event, this equals WebhookName.
    /// </summary>
    public string WebhookEvent => (this.Activity as IEventActivity)?.EventCode ?? this.Notifier.Notifier_Configuration?.Value?.Description ?? string.Empty;
    public int WebhookId => this.Notifier.Notifier_Id;
    public string WebhookName => this.Notifier.Notifier_Configuration?.Value?.Description ?? string.Empty;

    public RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName)
    {
        // List and map variable names return null, as an unknown name does.
        if (variableName.Type != RuntimeValueType.Scalar)
            return null;

        var value = this.GetScalar(variableName.Name);
        return value == null ? null : new RuntimeValue(value);
    }

    public RuntimeValue? TryEvaluateFunction(RuntimeVariableName functionName, IList<RuntimeValue> arguments) => this.CreateFunction(functionName, arguments)?.Evaluate(this);

    public async Task<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
    {
        var function = this.CreateFunction(functionName, arguments);
        if (function == null)
            return null;
        if (function is IAsyncVariableFunction asyncFunction)
            return await asyncFunction.EvaluateAsync(this).ConfigureAwait(false);
        return function.Evaluate(this);
    }

    private string? GetScalar(string name)
    {
        // With a feed id, $FeedName comes from FeedCache, which may return null for the id;
        // without one, it falls back to the notifier's own feed name.
        int? feedId = this.Activity.FeedId is FeedId f ? (int?)f : null;
        // Every name comparison goes through ToLowerInvariant, so "FeedName" and "feedname"
        // resolve alike.
        switch (name.ToLowerInvariant())
        {
            case "feedid":
                return feedId?.ToString();
            case "feedname":
                return feedId is int id ? FeedCache.GetFeed(id)?.Feed_Name : this.Notifier.Feed_Name;
        }

        if (this.Activity is IEventActivity e)
        {
            switch (name.ToLowerInvariant())
            {
                case "username":
                    return e.UserName;
                case "eventcode":
                    return e.EventCode;
            }
            // Event details are checked after the fixed names, so a detail called "UserName" is
            // shadowed by e.UserName.
            if (e.EventDetails != null && e.EventDetails.TryGetValue(name, out var detail))
                return detail;
        }

        if (this.Activity is IPackageActivity p && p.PackageMetadata is { } package)
        {
            switch (name.ToLowerInvariant())
            {
                case "packageid":
                    // Group and name join with '/'; e.g. group "lib" and name "core" give
                    // "lib/core", and without a group the result is just "core".
                    return string.IsNullOrEmpty(package.Group) ? package.Name : package.Group + "/" + package.Name;
                case "packagename":
                    return package.Name;
                case "packagegroup":
                    return package.Group;
                case "packageversion":
                    return package.Version?.ToString();
                case "packagetype":
                    return package.Type.ToString();
            }
        }

        if (this.Activity is IVulnerabilityActivity v && v.Vulnerability?.VulnerabilityInfo is { } vuln)
        {
            switch (name.ToLowerInvariant())
            {
                case "vulnerabilityid":
                    return vuln.PgvdId_Text;
                case "vulnerabilitytitle":
                    return vuln.Summary_Text;
                case "vulnerabilityscore":
                    return vuln.CVSSScore_Text;
                case "vulnerabilitydetails":
                    return vuln.Details_Text;
            }
        }

        if (this.Activity is IPackageComplianceActivity c)
        {
            switch (name.ToLowerInvariant())
            {
                case "complianceresult":
                    return c.ComplianceResult;
                case "compliancedetails":
                    return c.ComplianceDetails;
            }
        }

        if (this.Activity is IBuildActivity b && b.Build is { } build)
        {
            switch (name.ToLowerInvariant())
            {
                case "projectname":
                    return build.Project_Name;
                case "buildnumber":
                    return build.Build_Number;
                case "releasenumber":
                    return build.Release_Number;
                case "buildstage":
                    return build.ProjectBuildStage_Name;
                case "issuecount":
                    // "0" when the build has no issue list.
                    return (b.Issues?.Count ?? 0).ToString();
            }
        }

        // A name that none of the applicable blocks match gives null, including a name that
        // belongs to an interface the activity does not implement.
        return null;
    }

    /// <summary>
    /// The first variable function whose [ScriptAlias] matches (case-insensitive), with its [VariableFunctionParameter]
    /// properties set from the arguments in index order; null when no function has the name.
    /// </summary>
    private VariableFunction? CreateFunction(RuntimeVariableName functionName, IList<RuntimeValue> arguments)
    {
        ArgumentNullException.ThrowIfNull(functionName);
        ArgumentNullException.ThrowIfNull(arguments);

        // Every call scans the components, and the first one with a matching alias wins, so a
        // shared alias resolves to whichever is listed first.
        var component = ExtensionsManager.GetComponentsByBaseClass<VariableFunction>()
            .FirstOrDefault(c => c.ComponentType.GetCustomAttributes<ScriptAliasAttribute>().Any(a => string.Equals(a.Alias, functionName.Name, StringComparison.OrdinalIgnoreCase)));
        if (component == null)
            return null;

        // A fresh instance per evaluation keeps parameter values from one call out of the next;
        // the type needs a public parameterless constructor.
        var function = (VariableFunction)Activator.CreateInstance(component.ComponentType)!;
        // Only properties with the parameter attribute take arguments. They are sorted by Index
        // and then filled by position, so indexes 0 and 2 take arguments 0 and 1.
        var parameters = component.ComponentType.GetProperties()
            .Select(p => (p, par: p.GetCustomAttribute<VariableFunctionParameterAttribute>()))
            .Where(a => a.par != null)
            .OrderBy(a => a.par!.Index)
            .ToList();

        for (int i = 0; i < parameters.Count; i++)
        {
            var (property, par) = parameters[i];
            // Missing trailing arguments are allowed only for optional parameters, which keep
            // their default; arguments beyond the parameter count are ignored.
            if (i >= arguments.Count)
            {
                if (!par!.Optional)
                    throw new VariableFunctionArgumentMissingException(property.Name);
                continue;
            }

            var argument = arguments[i];
            // RuntimeValue properties take the argument as is and strings take its text. Other
            // types, with Nullable unwrapped, are converted from the text by Convert.ChangeType,
            // which throws on text it cannot convert, such as "abc" for an int.
            object? value = property.PropertyType == typeof(RuntimeValue) ? argument
                : property.PropertyType == typeof(string) ? argument.AsString()
                : Convert.ChangeType(argument.AsString(), Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            property.SetValue(function, value);
        }

        return function;
    }
}
