/*
 * Holds a dependency's gem name and requirement text; the second constructor flattens a full
 * gemspec dependency to those two strings.
 */
#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems;

public sealed class SlimRubyGemDependency
{
    public SlimRubyGemDependency(string name, string requirements)
    {
        this.Name = name;
        this.Requirements = requirements;
    }
    public SlimRubyGemDependency(RubyGemDependency d)
        : this(d.Gem, d.Requirement.ToString())
    {
    }

    public string Name { get; }
    public string Requirements { get; }
}
