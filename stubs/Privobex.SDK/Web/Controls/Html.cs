// Stand-in for the maker's SDK: Privobex.Web.Controls (Control, ControlCollection, StyledTable, StyledTableRow) and Privobex.Web.Controls.SimpleHtml (A, B, I, P, Span, Div, Option, Select; written from their callers in src/). Controls render themselves as HTML text.
using System.Collections;
using System.Net;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A piece of HTML; <see cref="ToString"/> gives its markup.
    /// </summary>
    public abstract class Control
    {
        public abstract void Render(TextWriter writer);

        public override string ToString()
        {
            using var writer = new StringWriter();
            this.Render(writer);
            return writer.ToString();
        }

        /// <summary>
        /// Writes content: a control as its markup, a sequence item by item, anything else as
        /// encoded text.
        /// </summary>
        protected internal static void RenderContent(TextWriter writer, object? content)
        {
            switch (content)
            {
                case null:
                    break;
                case Control control:
                    control.Render(writer);
                    break;
                case string text:
                    writer.Write(WebUtility.HtmlEncode(text));
                    break;
                case IEnumerable items:
                    foreach (var item in items)
                        RenderContent(writer, item);
                    break;
                default:
                    writer.Write(WebUtility.HtmlEncode(content.ToString()));
                    break;
            }
        }
    }

    /// <summary>
    /// The content of a control: controls, text and sequences of them.
    /// </summary>
    public sealed class ControlCollection : IEnumerable<object>
    {
        private readonly List<object> items = [];

        public int Count => this.items.Count;

        public void Add(params object?[] content) => this.items.AddRange(content.OfType<object>());
        public void Clear() => this.items.Clear();

        public IEnumerator<object> GetEnumerator() => this.items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>
    /// A table whose rows are rendered with the "styled" look.
    /// </summary>
    public sealed class StyledTable : Control
    {
        public List<StyledTableRow> Rows { get; } = [];

        public override void Render(TextWriter writer)
        {
            writer.Write("<table class=\"styled\">");
            foreach (var row in this.Rows)
                row.Render(writer);
            writer.Write("</table>");
        }
    }

    /// <summary>
    /// A table row with one cell per item of content.
    /// </summary>
    public sealed class StyledTableRow(params object?[] cells) : Control
    {
        public override void Render(TextWriter writer)
        {
            writer.Write("<tr>");
            foreach (var cell in cells)
            {
                writer.Write("<td>");
                RenderContent(writer, cell);
                writer.Write("</td>");
            }
            writer.Write("</tr>");
        }
    }
}

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>
    /// An HTML element with attributes and content.
    /// </summary>
    public abstract class HtmlElement : Control
    {
        private readonly string tagName;

        protected HtmlElement(string tagName, params object?[] content)
        {
            this.tagName = tagName;
            this.Controls.Add(content);
        }

        public ControlCollection Controls { get; } = new();
        public IDictionary<string, string?> Attributes { get; } = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

        public override void Render(TextWriter writer)
        {
            writer.Write('<');
            writer.Write(this.tagName);
            foreach (var (name, value) in this.Attributes)
            {
                writer.Write(' ');
                writer.Write(name);
                if (value != null)
                    writer.Write($"=\"{WebUtility.HtmlEncode(value)}\"");
            }
            writer.Write('>');
            this.RenderChildren(writer);
            writer.Write("</");
            writer.Write(this.tagName);
            writer.Write('>');
        }

        protected virtual void RenderChildren(TextWriter writer)
        {
            foreach (var item in this.Controls)
                RenderContent(writer, item);
        }
    }

    public sealed class A : HtmlElement
    {
        public A() : base("a")
        {
        }
        public A(string? href, params object?[] content) : base("a", content) => this.Href = href;

        public string? Href
        {
            get => this.Attributes.TryGetValue("href", out var href) ? href : null;
            set => this.Attributes["href"] = value;
        }

        /// <summary>
        /// The text of the link; setting it replaces the content.
        /// </summary>
        public string InnerText
        {
            get => string.Concat(this.Controls.OfType<string>());
            set
            {
                this.Controls.Clear();
                this.Controls.Add(value);
            }
        }
    }

    public sealed class B(params object?[] content) : HtmlElement("b", content);
    public sealed class I(params object?[] content) : HtmlElement("i", content);
    public sealed class P(params object?[] content) : HtmlElement("p", content);
    public sealed class Span(params object?[] content) : HtmlElement("span", content);
    public sealed class Div(params object?[] content) : HtmlElement("div", content);

    /// <summary>
    /// An option of a drop-down list; its value is its text unless one is given.
    /// </summary>
    public sealed class Option : HtmlElement
    {
        public Option(string text, string? value = null) : base("option", text)
        {
            this.Text = text;
            this.Value = value ?? text;
            this.Attributes["value"] = this.Value;
        }

        public string Text { get; }
        public string Value { get; }
    }

    /// <summary>
    /// A drop-down list; <see cref="SelectedValue"/> is the value of the chosen option.
    /// </summary>
    public sealed class Select(params Option[] options) : HtmlElement("select")
    {
        public IReadOnlyList<Option> Options { get; } = options;
        public string? SelectedValue { get; set; }

        protected override void RenderChildren(TextWriter writer)
        {
            foreach (var option in this.Options)
            {
                if (option.Value == this.SelectedValue)
                    option.Attributes["selected"] = null;
                else
                    option.Attributes.Remove("selected");
                option.Render(writer);
            }
        }
    }
}
