using System.Text.Json.Serialization;

namespace Privobex.AlreFen;

/// <summary>
/// Represents a string of text and its associated format.
/// </summary>
/// <param name="Text">Text value.</param>
/// <param name="Format">Format of the text.</param>
public sealed record FormattedText(string Text, TextFormat Format = TextFormat.Text)
{
}
