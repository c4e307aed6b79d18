/*
 * Looks up values in a YamlDotNet mapping node by scanning its children for the first scalar key
 * equal to the given text, with case-sensitive matching. Each helper returns an empty result
 * instead of throwing when the key is missing or the value has another node type.
 */
using System.Collections.Generic;
using System.Linq;
using YamlDotNet.RepresentationModel;

#nullable enable

namespace Privobex.AlreFen.Feeds.RubyGems;

internal static class YamlExtensions
{
    /// <summary>
    /// Returns null both when the key is missing and when its value is not a scalar.
    /// </summary>
    public static string? Scalar(this YamlMappingNode node, string key)
    {
        foreach (var kvp in node.Children)
        {
            if (kvp.Key is YamlScalarNode scalar && scalar.Value == key)
            {
                return (kvp.Value as YamlScalarNode)?.Value;
            }
        }

        return null;
    }
    /// <summary>
    /// A matching key whose value is not a sequence is skipped, and the scan goes on to any later
    /// duplicate; with no sequence found the result is empty, not null.
    /// </summary>
    public static IEnumerable<YamlNode> Sequence(this YamlMappingNode node, string key)
    {
        foreach (var kvp in node.Children)
        {
            if (kvp.Key is YamlScalarNode scalar && scalar.Value == key)
            {
                if (kvp.Value is YamlSequenceNode sequence)
                {
                    return sequence;
                }
            }
        }

        return Enumerable.Empty<YamlNode>();
    }
    /// <summary>
    /// Stops at the first matching key and gives null when its value is not a mapping.
    /// </summary>
    public static YamlMappingNode? Mapping(this YamlMappingNode node, string key)
    {
        foreach (var kvp in node.Children)
        {
            if (kvp.Key is YamlScalarNode scalar && scalar.Value == key)
            {
                return kvp.Value as YamlMappingNode;
            }
        }

        return null;
    }
}
