using System.Text.Json.Serialization;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.IO;
using Privobex.UPack.Packaging;

namespace Privobex.AlreFen;

/// <summary>
/// Represents a string of text and its associated format.
/// </summary>
/// <param name="Text">Text value.</param>
/// <param name="Format">Format of the text.</param>
public sealed record FormattedText(string Text, TextFormat Format = TextFormat.Text)
{
}
