/*
 * Converts RubyGemVersion to and from a dump tagged with the Gem::Version class name, through one
 * shared instance.
 */
namespace Privobex.AlreFen.Feeds.RubyGems;

internal sealed class RubyGemVersionConverter : IRubyDumpConverter
{
    public static readonly IRubyDumpConverter Instance = new RubyGemVersionConverter();

    private RubyGemVersionConverter()
    {
    }

    public string ClassName => "Gem::Version";
    public Type ManagedType => typeof(RubyGemVersion);

    public object Dump(object value, IDictionary<string, object?> variables)
    {
        // Writes the version's string form as the only element of an array, which Load reads back
        // from index 0.
        return new object[] { value.ToString() ?? throw new ArgumentException("Unexpected null value dumping version") };
    }

    public object Load(object obj, IReadOnlyDictionary<string, object?> variables)
    {
        // A non-list obj fails the cast. Parse keeps the raw text when it isn't up to three plain
        // numbers.
        return RubyGemVersion.Parse(((IReadOnlyList<object>)obj)[0].ToString() ?? throw new ArgumentException("Unexpected null value loading version dump"));
    }
}
