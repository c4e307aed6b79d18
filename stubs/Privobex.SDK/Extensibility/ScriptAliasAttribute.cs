// Stand-in for the maker's SDK: Privobex.Extensibility.ScriptAliasAttribute (written from its callers in src/).
namespace Privobex.Extensibility;

/// <summary>
/// The name by which scripts refer to a component (e.g. a variable function) or to a property.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
public sealed class ScriptAliasAttribute(string alias) : Attribute
{
    public string Alias { get; } = alias ?? throw new ArgumentNullException(nameof(alias));
}
