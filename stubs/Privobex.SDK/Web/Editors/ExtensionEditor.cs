// Stand-in for the maker's SDK: Privobex.Web.Editors.ExtensionEditor (written from its callers in src/).
namespace Privobex.Web.Editors;

/// <summary>
/// The editor of one extension type (e.g. a package container scanner); each kind of extension
/// has its own editor class.
/// </summary>
public abstract class ExtensionEditor
{
    /// <summary>
    /// The type of the extension instances that this editor edits.
    /// </summary>
    public Type ExtensionType { get; private set; } = typeof(object);

    /// <summary>
    /// An editor of class <typeparamref name="TEditor"/> for instances of <paramref name="type"/>.
    /// </summary>
    protected static ExtensionEditor GetEditorInternal<TEditor>(Type type) where TEditor : ExtensionEditor, new()
    {
        ArgumentNullException.ThrowIfNull(type);
        if (type.IsAbstract || type.IsInterface)
            throw new ArgumentException($"{type.FullName} is not a concrete extension type.", nameof(type));
        return new TEditor { ExtensionType = type };
    }
}
