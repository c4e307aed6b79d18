using System.Collections.Generic;

namespace Privobex.AlreFen.Feeds.Pypi;

#pragma warning disable IDE1006

/// <summary>
/// File metadata in a <c>SimplePypiProjectInfo</c>.
/// </summary>
/// <remarks>
/// The contents of this record correspond to the recommended Simple Repository JSON API response for a file, which is
/// availabled in the root-level "files" key.
/// This information used to be entirely in the HTML, adding new information properties potentially breaks tools that
/// were written to support the original HTML format.
/// Therefore, these properties are only included in the JSON API response (and API and content endpoints).
/// </remarks>
public sealed record SimplePypiFileInfo(
    string Filename,
    string Url,
    Dictionary<string, string> Hashes,
    string? RequiresPython,
    bool? DistInfoMetadata,
    long? Size,
    object? Yanked);

/// <summary>
/// Info about a project, along with all its files.
/// </summary>
/// <remarks>
/// The contents of this record correspond to the recommended Simple Repository JSON API response for a project.
/// This information used to be entirely in the HTML, adding new information properties potentially breaks tools that
/// were written to support the original HTML format.
/// Therefore, these properties are only included in the JSON API response (and API and content endpoints).
/// </remarks>
public sealed record SimplePypiProjectInfo(string Name, SimplePypiFileInfo[] Files);
#pragma warning restore IDE1006
