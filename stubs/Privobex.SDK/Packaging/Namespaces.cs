// Stand-in for the maker's SDK: the namespaces Privobex.Packaging and Privobex.Packaging.Conan,
// which src/ imports but uses nothing from (written from those using directives).
namespace Privobex.Packaging { internal static class NamespaceMarker; }
namespace Privobex.Packaging.Conan { internal static class NamespaceMarker; }
