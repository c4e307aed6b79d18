// Stand-in for the maker's SDK: Privobex.Serialization.Persisted<T> (written from its callers in src/, e.g. the Tables.* rows).
namespace Privobex.Serialization;

/// <summary>A value stored as Persistence XML, read on first use.</summary>
public sealed class Persisted<T> where T : class
{
    private readonly Lazy<(T? Value, string? Error)> value;
    private readonly string? xml;

    /// <summary>Wraps stored XML (as read from a database column).</summary>
    public Persisted(string? xml)
    {
        this.xml = xml;
        this.value = new Lazy<(T?, string?)>(() =>
        {
            if (string.IsNullOrWhiteSpace(xml))
                return (null, "No data is stored.");
            try
            {
                return (Persistence.DeserializeFromPersistedObjectXml<T>(xml), null);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        });
    }

    public bool IsValid => this.value.Value.Value != null;

    /// <summary>The value; throws when the XML cannot be read.</summary>
    public T Value => this.value.Value.Value ?? throw new InvalidOperationException("Invalid persisted data: " + this.ErrorMessage);

    public string? ErrorMessage => this.value.Value.Error;

    public string? WriteToXml() => this.xml;

    public override string? ToString() => this.xml;
}
