/*
 * Mutable holder of a usage instruction's id, name, text and custom flag.
 */
namespace Privobex.AlreFen.Feeds;

public sealed class FeedUsageInstruction
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Instruction { get; set; }
    public bool IsCustom { get; set; }
}
