// Stand-in for the maker's SDK: Privobex.Web namespaces that src/ imports but uses nothing from (written from those using directives).
namespace Privobex.Web.IO { internal static class NamespaceMarker; }
namespace Privobex.Web.Handlers.Implementation { internal static class NamespaceMarker; }
