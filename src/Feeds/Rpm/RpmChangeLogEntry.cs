namespace Privobex.AlreFen.Feeds.Rpm;

/// <summary>
/// Represents a single changelog entry for an RPM
/// </summary>
public sealed class RpmChangeLogEntry
{
    /// <summary>
    /// The constructor is internal, so entries can only be created inside this assembly. The
    /// Timestamp doc expects UTC, but nothing converts the value here.
    /// </summary>
    internal RpmChangeLogEntry(string author, DateTime timestamp, string text)
    {
        this.Author = author;
        this.Timestamp = timestamp;
        this.Text = text;
    }

    /// <summary>
    /// Gets the author of this changelog entry.
    /// </summary>
    public string Author { get; }
    /// <summary>
    /// Gets the timestamp of this changelog entry, in UTC.
    /// </summary>
    public DateTime Timestamp { get; }
    /// <summary>
    /// Gets the text of this changelog entry.
    /// </summary>
    public string Text { get; }
}
