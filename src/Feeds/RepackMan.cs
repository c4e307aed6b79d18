/*
 * Records one repackaging as a JSON object appended to a history array, kept either in a plain
 * stream or in a zip entry. Both public overloads load the existing array (or start an empty one),
 * pass it to UpdateHistory, then truncate the target and write the whole array back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Appends one entry to the .alrefenRepackageHistory.json array, either in a plain stream or inside
/// a zip archive.
/// </summary>
internal static class RepackMan
{
    public static void WriteRepackageHistory(Stream stream, string packageName, string originalVersion, string? repackageBy = null, DateTimeOffset? repackageDate = null, string? repackageReason = null, string? repackageUrl = null, string? repackageUsing = null)
    {
        // An empty stream starts a new array; otherwise JSON is parsed from the stream's current
        // position, and a JSON null root also yields a new array.
        JsonArray history = stream.Length == 0 ? new JsonArray() : (JsonArray?)JsonNode.Parse(stream) ?? new JsonArray();

        UpdateHistory(history, packageName, originalVersion, repackageBy, repackageDate, repackageReason, repackageUrl, repackageUsing);

        // Truncating before writing replaces the old text entirely rather than overwriting it in
        // place.
        stream.SetLength(0);
        using var jsonWriter = new Utf8JsonWriter(stream, new JsonWriterOptions() { Indented = true });
        history.WriteTo(jsonWriter);
    }

    public static void WriteRepackageHistory(ZipArchive zip, string packageName, string originalVersion, string? repackageBy = null, DateTimeOffset? repackageDate = null, string? repackageReason = null, string? repackageUrl = null, string? repackageUsing = null)
    {
        JsonArray history;
        var entry = zip.GetEntry(".alrefenRepackageHistory.json");
        if (entry is null)
        {
            entry = zip.CreateEntry(".alrefenRepackageHistory.json");
            history = new JsonArray();
        }
        else
        {
            // The read stream is disposed at the end of this block, before the entry is opened
            // again for writing.
            using var source = entry.Open();
            history = (JsonArray?)JsonNode.Parse(source) ?? new JsonArray();
        }

        UpdateHistory(history, packageName, originalVersion, repackageBy, repackageDate, repackageReason, repackageUrl, repackageUsing);

        using var dest = entry.Open();
        dest.SetLength(0);
        using var jsonWriter = new Utf8JsonWriter(dest);
        history.WriteTo(jsonWriter);
    }

    private static void UpdateHistory(JsonArray history, string packageName, string originalVersion, string? repackageBy = null, DateTimeOffset? repackageDate = null, string? repackageReason = null, string? repackageUrl = null, string? repackageUsing = null)
    {
        var item = new JsonObject
        {
            ["id"] = packageName + ':' + originalVersion
        };

        if (!string.IsNullOrWhiteSpace(repackageBy))
            item["by"] = repackageBy;
        if (repackageDate != null)
            item["date"] = repackageDate.Value;
        if (!string.IsNullOrWhiteSpace(repackageReason))
            item["reason"] = repackageReason;

        // Trim drops the trailing space when repackageUsing is null or empty.
        item["using"] = $"AlreFen/{Privobex.SDK.ProductVersion:3} {repackageUsing}".Trim();

        if (!string.IsNullOrWhiteSpace(repackageUrl))
            item["url"] = repackageUrl;

        history.Add(item);
    }
}
