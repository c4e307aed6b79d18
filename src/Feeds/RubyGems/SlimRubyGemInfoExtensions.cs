/*
 * Builds a gem's feed-relative download path, for example "gems/foo-1.0-java.gem", or
 * "gems/foo-1.0.gem" for the ruby platform.
 */
using System;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems;

public static class SlimRubyGemInfoExtensions
{
    public static string FeedRelativeGemUrl(this ISlimRubyGemInfo gem)
    {
        var version = new RubyGemVersionPlatform(gem.Version, gem.Platform);
        return $"gems/{gem.Name}-{version}.gem";
    }
}
