// Stand-in for the maker's SDK: the built-in $ToJson script function (called by its alias from the product's notifier templates in src/Notifiers).
using System.ComponentModel;
using System.Text.Json;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions;

/// <summary>
/// $ToJson(value): the value as JSON text; a scalar is a JSON string, a list an array and a map an
/// object.
/// </summary>
[ScriptAlias("ToJson")]
[Description("Converts a string, list or map to its JSON text.")]
public sealed class ToJsonVariableFunction : ScalarVariableFunction
{
    [VariableFunctionParameter(0)]
    [DisplayName("value")]
    public RuntimeValue? Value { get; set; }

    protected override object? EvaluateScalar(IVariableFunctionContext context)
    {
        using var buffer = new MemoryStream();
        using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            Write(writer, this.Value ?? new RuntimeValue(string.Empty));
        return System.Text.Encoding.UTF8.GetString(buffer.ToArray());
    }

    private static void Write(Utf8JsonWriter writer, RuntimeValue value)
    {
        switch (value.ValueType)
        {
            case RuntimeValueType.Vector:
                writer.WriteStartArray();
                foreach (var item in value.AsEnumerable())
                    Write(writer, item);
                writer.WriteEndArray();
                break;
            case RuntimeValueType.Map:
                writer.WriteStartObject();
                foreach (var (key, item) in value.AsDictionary()!)
                {
                    writer.WritePropertyName(key);
                    Write(writer, item);
                }
                writer.WriteEndObject();
                break;
            default:
                writer.WriteStringValue(value.AsString());
                break;
        }
    }
}
