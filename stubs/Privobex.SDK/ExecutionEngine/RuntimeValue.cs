// Stand-in for the maker's SDK: Privobex.ExecutionEngine.RuntimeValue, RuntimeValueType, RuntimeVariableName (written from their callers in src/).
namespace Privobex.ExecutionEngine;

public enum RuntimeValueType
{
    Scalar,
    Vector,
    Map
}

/// <summary>
/// A script value: a string ($), a list (@) or a map (%).
/// </summary>
public sealed class RuntimeValue
{
    private readonly string? scalar;
    private readonly IReadOnlyList<RuntimeValue>? vector;
    private readonly IReadOnlyDictionary<string, RuntimeValue>? map;

    public RuntimeValue(string? value)
    {
        this.scalar = value ?? string.Empty;
        this.ValueType = RuntimeValueType.Scalar;
    }
    public RuntimeValue(IEnumerable<RuntimeValue> values)
    {
        this.vector = [.. values];
        this.ValueType = RuntimeValueType.Vector;
    }
    public RuntimeValue(IDictionary<string, RuntimeValue> values)
    {
        this.map = new Dictionary<string, RuntimeValue>(values, StringComparer.OrdinalIgnoreCase);
        this.ValueType = RuntimeValueType.Map;
    }

    public RuntimeValueType ValueType { get; }

    public static implicit operator RuntimeValue(string? value) => new(value);

    public IReadOnlyList<RuntimeValue> AsEnumerable() => this.vector ?? [this];
    public IReadOnlyDictionary<string, RuntimeValue>? AsDictionary() => this.map;

    /// <summary>
    /// The scalar text; a list is written as @(a, b) and a map as %(k: v).
    /// </summary>
    public string AsString() => this.ValueType switch
    {
        RuntimeValueType.Vector => "@(" + string.Join(", ", this.vector!.Select(v => v.AsString())) + ")",
        RuntimeValueType.Map => "%(" + string.Join(", ", this.map!.Select(p => p.Key + ": " + p.Value.AsString())) + ")",
        _ => this.scalar!
    };

    public override string ToString() => this.AsString();
}

public sealed class RuntimeVariableName(string name, RuntimeValueType type)
{
    public string Name { get; } = name;
    public RuntimeValueType Type { get; } = type;
    public override string ToString() => (this.Type switch { RuntimeValueType.Vector => "@", RuntimeValueType.Map => "%", _ => "$" }) + this.Name;
}
