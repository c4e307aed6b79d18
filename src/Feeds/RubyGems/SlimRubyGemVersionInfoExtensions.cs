/*
 * Builds a version's feed-relative download path; a null platform becomes "ruby" and so adds no
 * file-name suffix.
 */
using System;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems;

public static class SlimRubyGemVersionInfoExtensions
{
    public static string FeedRelativeGemUrl(this ISlimRubyGemVersionInfo gem)
    {
        var version = new RubyGemVersionPlatform(gem.Version, gem.Platform);
        return $"gems/{gem.Name}-{version}.gem";
    }
}
