// Stand-in for the maker's SDK: Privobex.ExecutionEngine.Templating (TextTemplate, TextTemplateEnvironment; written from their callers in src/).
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine.Templating;

public sealed class TextTemplateEnvironment
{
    public object? ExternalContext { get; init; }
    public IVariableEvaluationContext? VariableContext { get; init; }
    public Action<MessageLevel, string>? Log { get; init; }
}

/// <summary>
/// A text in which variable references ($Name, $Func(...), @List, %Map) are replaced by their
/// values; lists and maps are written in their script form.
/// </summary>
public sealed class TextTemplate
{
    private readonly ProcessedString text;

    private TextTemplate(ProcessedString text) => this.text = text;

    public static TextTemplate Parse(string? text) => new(ProcessedString.Parse(text));

    public async Task<string> EvaluateAsync(TextTemplateEnvironment environment)
    {
        ArgumentNullException.ThrowIfNull(environment?.VariableContext, nameof(environment.VariableContext));
        try
        {
            return (await this.text.EvaluateValueAsync(environment.VariableContext).ConfigureAwait(false)).AsString();
        }
        catch (Exception ex)
        {
            environment.Log?.Invoke(MessageLevel.Error, "Template evaluation failed: " + ex.Message);
            throw;
        }
    }
}
