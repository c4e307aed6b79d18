/*
 * Record for a content source downloaded from a URL, carrying its hash through the base record.
 * ToString and PrintMembers follow the record formatting pattern and append Url after the base
 * members.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

public sealed record VPackContentFileSourceData(string Url, string Hash) : VPackContentSourceData(Hash)
{
    /// <summary>
    /// Download URL for the content
    /// </summary>
    [JsonRequired]
    public string Url { get; init; } = Url;

    public override string ToString()
    {
        var builder = new StringBuilder();
        _ = builder.Append("VPackContentFileSourceData");
        _ = builder.Append(" { ");
        if (PrintMembers(builder))
        {
            _ = builder.Append(' ');
        }
        _ = builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // A comma is added only when the base printed a member, so the separators stay correct.
        if (base.PrintMembers(builder))
        {
            _ = builder.Append(", ");
        }
        _ = builder.Append("Url = ");
        _ = builder.Append((object?)this.Url);
        return true;
    }
}
