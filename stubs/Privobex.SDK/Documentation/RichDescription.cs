// Stand-in for the maker's SDK: Privobex.Documentation (RichDescription, ExtendedRichDescription, Hilite, ListHilite and the
// documentation attributes), written from their callers in src/. ToString() gives the plain text.
namespace Privobex.Documentation;

/// <summary>A description built from text and highlighted parts.</summary>
public class RichDescription
{
    private readonly List<object> content = [];

    public RichDescription(params object?[] content) => this.AppendContent(content);

    public IReadOnlyList<object> Content => this.content;

    public void AppendContent(params object?[] content)
    {
        foreach (var item in content)
        {
            if (item is object?[] nested)
                this.AppendContent(nested);
            else if (item != null)
                this.content.Add(item);
        }
    }

    public override string ToString() => string.Concat(this.content);
}

/// <summary>A short description with optional longer details.</summary>
public sealed class ExtendedRichDescription(RichDescription shortDescription, RichDescription? longDescription = null)
{
    public RichDescription ShortDescription { get; } = shortDescription;
    public RichDescription? LongDescription { get; } = longDescription;

    public override string ToString() => this.LongDescription == null ? this.ShortDescription.ToString() : this.ShortDescription + this.LongDescription.ToString();
}

/// <summary>Highlighted text in a description.</summary>
public class Hilite(string? text)
{
    public string? Text { get; } = text;

    public override string ToString() => this.Text ?? string.Empty;
}

/// <summary>A highlighted list of values in a description.</summary>
public sealed class ListHilite(IEnumerable<string>? values) : Hilite(values == null ? null : string.Join(", ", values))
{
}

/// <summary>Example text shown in an empty input field.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class PlaceholderTextAttribute(string text) : Attribute
{
    public string Text { get; } = text;
}

/// <summary>Marks a setting that must have a value.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class RequiredAttribute : Attribute
{
}

/// <summary>Groups a component under a tag.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class TagAttribute(string tag) : Attribute
{
    public string Tag { get; } = tag;
}
