/*
 * Looks up extension editors for scanner types through ExtensionEditor's shared generic helper.
 */
using System;

namespace Privobex.Web.Editors;

public class PackageContainerScannerEditor : ExtensionEditor
{
    public static ExtensionEditor GetEditor(Type type) => GetEditorInternal<PackageContainerScannerEditor>(type);
}
