// Stand-in for the maker's SDK: Privobex.UndisclosedAttribute (written from its callers in src/).
namespace Privobex;

/// <summary>Marks a setting or member that is not shown in the user interface.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.Struct | AttributeTargets.Enum)]
public sealed class UndisclosedAttribute : Attribute
{
}
