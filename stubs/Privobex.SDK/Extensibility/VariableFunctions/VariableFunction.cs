// Stand-in for the maker's SDK: Privobex.Extensibility.VariableFunctions (VariableFunction, ScalarVariableFunction, VectorVariableFunction, IAsyncVariableFunction, IVariableFunctionContext and the parameter attributes; written from their callers in src/).
using System.Collections;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions;

/// <summary>
/// Where a function is evaluated; each id is null when the script does not run in such a scope.
/// </summary>
public interface IVariableFunctionContext
{
    int? ProjectId { get; }
    int? EnvironmentId { get; }
    int? ExecutionId { get; }
    int? ServerId { get; }
}

/// <summary>
/// A function that scripts call by its [ScriptAlias]; the caller sets the properties marked
/// [VariableFunctionParameter] from the arguments before evaluating it.
/// </summary>
public abstract class VariableFunction
{
    public abstract RuntimeValue Evaluate(IVariableFunctionContext context);

    /// <summary>
    /// A script value for a .NET value: a RuntimeValue as it is, a dictionary as a map, any other
    /// sequence (but a string) as a list, anything else as its text.
    /// </summary>
    protected static RuntimeValue ToRuntimeValue(object? value) => value switch
    {
        RuntimeValue v => v,
        null => new RuntimeValue(string.Empty),
        string s => new RuntimeValue(s),
        IDictionary d => new RuntimeValue(d.Keys.Cast<object>().ToDictionary(k => k.ToString() ?? string.Empty, k => ToRuntimeValue(d[k]))),
        IEnumerable e => new RuntimeValue(e.Cast<object?>().Select(ToRuntimeValue)),
        _ => new RuntimeValue(value.ToString())
    };
}

/// <summary>
/// A function evaluated asynchronously; the caller prefers <see cref="EvaluateAsync"/>.
/// </summary>
public interface IAsyncVariableFunction
{
    Task<RuntimeValue> EvaluateAsync(IVariableFunctionContext context);
}

/// <summary>
/// A function ($Name) whose value is one string.
/// </summary>
public abstract class ScalarVariableFunction : VariableFunction
{
    public sealed override RuntimeValue Evaluate(IVariableFunctionContext context) => new(this.EvaluateScalar(context)?.ToString());

    protected abstract object? EvaluateScalar(IVariableFunctionContext context);
}

/// <summary>
/// A function (@Name) whose value is a list.
/// </summary>
public abstract class VectorVariableFunction : VariableFunction
{
    public sealed override RuntimeValue Evaluate(IVariableFunctionContext context)
        => new((this.EvaluateVector(context) ?? Array.Empty<object>()).Cast<object?>().Select(ToRuntimeValue));

    protected abstract IEnumerable EvaluateVector(IVariableFunctionContext context);
}

/// <summary>
/// Marks a property that receives the argument at <see cref="Index"/> (zero-based).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class VariableFunctionParameterAttribute(int index) : Attribute
{
    public int Index { get; } = index;
    public bool Optional { get; set; }
}

public sealed class VariableFunctionArgumentMissingException(string parameterName)
    : Exception($"Missing argument for required parameter {parameterName}.")
{
    public string ParameterName { get; } = parameterName;
}
