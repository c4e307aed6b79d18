/*
 * Import options holding one optional feed name, serialized with System.Text.Json.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.FeedImporters.Artifactory;

[SlimSerializable(Serializer = typeof(System.Text.Json.JsonSerializer))]
public sealed class ArtifactoryImportOptions
{
    [Persistent(StreamName = "n")]
    public string? FeedName { get; set; }
}
