// Stand-in for the maker's SDK: Privobex.Web.Controls form controls (SimplePageControl, SlimFormField, AhTextInput, AhPasswordInput, Select2, Hideable; written from their callers in src/). They hold the values an editor shows and reads back, validate them and render as HTML.
using System.Collections;
using System.Net;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls;

/// <summary>
/// A page section made of controls and text.
/// </summary>
public class SimplePageControl : Control, IEnumerable<object>
{
    public SimplePageControl(params object?[] content) => this.Controls.Add(content);

    public ControlCollection Controls { get; } = new();

    public void Add(object? content) => this.Controls.Add(content);

    public override void Render(TextWriter writer)
    {
        writer.Write("<div class=\"page-control\">");
        foreach (var item in this.Controls)
            RenderContent(writer, item);
        writer.Write("</div>");
    }

    public IEnumerator<object> GetEnumerator() => this.Controls.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
}

/// <summary>
/// A labelled field of a form; the content is an input control or a value to show.
/// </summary>
public sealed class SlimFormField(string label, object? content) : Control
{
    public string Label { get; } = label;
    public object? Content { get; } = content;
    public string? Category { get; set; }

    public override void Render(TextWriter writer)
    {
        writer.Write($"<div class=\"slim-form-field\"><label>{WebUtility.HtmlEncode(this.Label)}</label><div>");
        RenderContent(writer, this.Content);
        writer.Write("</div></div>");
    }
}

/// <summary>
/// A single-line text input with optional server-side validation.
/// </summary>
public class AhTextInput : Control
{
    public string? Value { get; set; }
    public bool Required { get; set; }
    public string? Placeholder { get; set; }
    /// <summary>
    /// Also run <see cref="ServerValidate"/> when the value is empty.
    /// </summary>
    public bool ServerValidateIfNullOrEmpty { get; set; }
    public Func<string?, ValidationResults>? ServerValidate { get; set; }

    protected virtual string InputType => "text";
    protected virtual string? RenderedValue => this.Value;

    /// <summary>
    /// Checks the value: a required input must not be empty, and the validator runs on a value
    /// (or on an empty one when <see cref="ServerValidateIfNullOrEmpty"/> is set).
    /// </summary>
    public ValidationResults Validate()
    {
        var value = this.GetInputValue();
        bool empty = string.IsNullOrEmpty(value);
        if (this.Required && empty)
            return new ValidationResults(false, "Required");
        if (this.ServerValidate != null && (!empty || this.ServerValidateIfNullOrEmpty))
            return this.ServerValidate(value);
        return true;
    }

    protected virtual string? GetInputValue() => this.Value;

    public override void Render(TextWriter writer)
    {
        writer.Write($"<input type=\"{this.InputType}\"");
        if (this.RenderedValue != null)
            writer.Write($" value=\"{WebUtility.HtmlEncode(this.RenderedValue)}\"");
        if (this.Placeholder != null)
            writer.Write($" placeholder=\"{WebUtility.HtmlEncode(this.Placeholder)}\"");
        if (this.Required)
            writer.Write(" required");
        writer.Write(" />");
    }
}

/// <summary>
/// A password input: the stored value is never written into the page.
/// </summary>
public sealed class AhPasswordInput : AhTextInput
{
    public string? PasswordValue { get; set; }

    protected override string InputType => "password";
    protected override string? RenderedValue => null;
    protected override string? GetInputValue() => this.PasswordValue;
}

/// <summary>
/// What a <see cref="Select2"/> option lookup runs in.
/// </summary>
public sealed class Select2OptionsContext(CancellationToken cancellationToken)
{
    public CancellationToken CancellationToken { get; } = cancellationToken;
}

/// <summary>
/// A searchable drop-down list whose options are looked up as the user types.
/// </summary>
public sealed class Select2 : Control
{
    public bool Required { get; set; }
    public bool AllowOptionCreation { get; set; }
    public string? PlaceHolder { get; set; }
    public string? SelectedValue { get; set; }
    /// <summary>
    /// Returns the options that match the filter typed so far (null or empty for all).
    /// </summary>
    public Func<string?, Select2OptionsContext, Task<IEnumerable<Option>>>? GetOptionsAsync { get; set; }

    public override void Render(TextWriter writer)
    {
        writer.Write("<select class=\"select2\"");
        if (this.PlaceHolder != null)
            writer.Write($" data-placeholder=\"{WebUtility.HtmlEncode(this.PlaceHolder)}\"");
        if (this.Required)
            writer.Write(" required");
        writer.Write('>');
        if (this.SelectedValue != null)
            writer.Write($"<option value=\"{WebUtility.HtmlEncode(this.SelectedValue)}\" selected>{WebUtility.HtmlEncode(this.SelectedValue)}</option>");
        writer.Write("</select>");
    }
}

/// <summary>
/// Content shown only while its conditions hold, e.g. while a list has a given value selected.
/// </summary>
public sealed class Hideable(object? content) : Control
{
    private readonly List<Func<bool>> conditions = [];

    public object? Content { get; } = content;
    public bool Visible => this.conditions.All(c => c());

    public Hideable Add(Func<bool> condition)
    {
        this.conditions.Add(condition ?? throw new ArgumentNullException(nameof(condition)));
        return this;
    }

    public static Func<bool> ShowIf(Select select, string value) => () => select.SelectedValue == value;

    public override void Render(TextWriter writer)
    {
        writer.Write(this.Visible ? "<div>" : "<div style=\"display:none\">");
        RenderContent(writer, this.Content);
        writer.Write("</div>");
    }
}
