#if !AlreFenRefs
namespace Privobex.AlreFen;
#else
namespace Privobex.AlreFen.Web;
#endif

/// <summary>
/// Container class for model views to be displayed as part of a FormSet.
/// </summary>
public sealed record TitledItem<T>(string? Title, T Item);
