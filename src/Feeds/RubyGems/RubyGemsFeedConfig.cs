/*
 * RubyGems feed settings, read from a feed row's persisted XML, with defaults when that XML is
 * empty or fails to deserialize.
 */
using Privobex.Serialization;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems;

public sealed class RubyGemsFeedConfig : FeedConfig
{
    [Persistent]
    public bool EnableDependenciesApi { get; set; }

    public static RubyGemsFeedConfig FromTable(Data.Tables.Feeds feed)
    {
        if (!string.IsNullOrEmpty(feed.FeedConfiguration_Xml) && Serialization.Persistence.TryDeserializeFromPersistedObjectXml<RubyGemsFeedConfig>(feed.FeedConfiguration_Xml, out var config))
            return config;

        return new RubyGemsFeedConfig();
    }
}
