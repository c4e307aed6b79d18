using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

/// <summary>
/// Represents data for an external content file in a Vagrant package.
/// </summary>
/// <param name="Type">The type of metadata content; this determines the structure of the value in <see cref="Source"/>.</param>
/// <param name="VirtualPath">Path that is virtual/inserted in the file list.</param>
/// <param name="Source">Source of the external content.</param>
public sealed record VPackContentData(string? Type, string? VirtualPath, [property: JsonRequired] VPackContentSourceData Source);
