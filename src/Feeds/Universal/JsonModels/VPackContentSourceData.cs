namespace Privobex.AlreFen.Feeds.Universal.JsonModels;

/// <summary>
/// Describes the source of a Vagrant external content file.
/// </summary>
public abstract record VPackContentSourceData(string? Hash);
