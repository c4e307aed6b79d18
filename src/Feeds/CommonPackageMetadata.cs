/*
 * Mutable holder for the display metadata of one package version, filled by each feed's package
 * info.
 */
namespace Privobex.AlreFen.Feeds;

public class CommonPackageMetadata
{
    public FormattedText? Description { get; set; }
    public long Downloads { get; set; }
    /// <summary>
    /// Nullable, so an unknown size stays distinct from a size of zero.
    /// </summary>
    public long? Size { get; set; }
    public DateTimeOffset Published { get; set; }
    public string? PublishedBy { get; set; }
    public IEnumerable<TitledItem<FormattedText>>? AdditionalProperties { get; set; }
    public IEnumerable<TitledItem<FormattedText>>? AdditionalBlocks { get; set; }
}
