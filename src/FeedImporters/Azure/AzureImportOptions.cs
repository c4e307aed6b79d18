/*
 * Holds four nullable strings for an Azure project and feed, each tagged Persistent for
 * serialization.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.FeedImporters.Azure;

[SlimSerializable]
public sealed class AzureImportOptions
{
    /// <summary>
    /// Nothing here validates these values or checks that names and IDs agree, and any may stay
    /// null.
    /// </summary>
    [Persistent]
    public string? Project { get; set; }
    [Persistent]
    public string? ProjectId { get; set; }
    [Persistent]
    public string? FeedId {  get; set; }
    [Persistent]
    public string? FeedName { get; set; }
}
