using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Represents .alrefenRepackageHistory.json file entries.
/// </summary>
/// <param name="fromName">Name of the original package being repackaged.</param>
/// <param name="fromVersion">Version of the original package being repackaged.</param>
/// <param name="date">Date of the repackaging.</param>
/// <param name="user">User performing the repackaging.</param>
/// <param name="using">AlreFen or terminal related to the repackaging.</param>
/// <param name="reason">Reason for the repackaging.</param>
public sealed class RepackageHistory(string fromName, string fromVersion, DateTimeOffset? date, string? user, string? @using, string? reason)
{
    public string FromName { get; } = fromName;
    public string FromVersion { get; } = fromVersion;
    public DateTimeOffset? Date { get; } = date;
    public string? User { get; } = user;
    public string? Using { get; } = @using;
    public string? Reason { get; } = reason;

    /// <summary>
    /// Parses JSON array into RepackageHistory objects.
    /// </summary>
    /// <param name="array">Array to parse.</param>
    /// <returns>Enumerable of RepackageHistory objects</returns>
    public static IEnumerable<RepackageHistory> ReadFromJson(JArray? array)
    {
        // A null array yields an empty sequence rather than throwing.
        if (array is null)
            yield break;

        // Array items that are not JSON objects are skipped.
        foreach (var item in array.OfType<JObject>())
        {
            // Every entry needs an "id". A missing one casts to null and the split below then
            // throws.
            var id = (string)item.Property("id")!;
            var user = (string?)item.Property("by");
            var date = (DateTimeOffset?)item.Property("date");
            var @using = (string?)item.Property("using");
            var reason = (string?)item.Property("reason");

            // The split is at the first colon only, so "pkg:1.0:beta" gives "pkg" and "1.0:beta".
            // An id without a colon yields one part, and indexing the second part throws.
            var nameVersions = id.Split([':'], 2);
            yield return new RepackageHistory(nameVersions[0], nameVersions[1], date, user, @using, reason);
        }
    }
    /// <summary>
    /// Parses a stream as JSON array into RepackageHistory objects.
    /// </summary>
    /// <param name="stream">Stream to read.</param>
    /// <returns>Enumerable of RepackageHistory objects</returns>
    public static IEnumerable<RepackageHistory> ReadFromJson(Stream stream)
    {
        // leaveOpen keeps the caller's stream usable. As an iterator, this only reads the stream
        // when enumeration starts, not when it is called.
        using var jsonReader = new JsonTextReader(new StreamReader(stream, Privobex.PrivobexLib.UTF8Encoding, false, 1024, leaveOpen: true));
        var array = JArray.Load(jsonReader);
        foreach (var item in ReadFromJson(array))
            yield return item;
    }
}
