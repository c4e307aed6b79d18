// Stand-in for the maker's SDK: namespaces that src/ imports but uses nothing from (written from those using directives).
namespace Privobex.AC { internal static class NamespaceMarker; }
namespace Privobex.Annotations { internal static class NamespaceMarker; }
namespace Privobex.Net { internal static class NamespaceMarker; }
namespace Privobex.Net.Zstd { internal static class NamespaceMarker; }
namespace Privobex.Text { internal static class NamespaceMarker; }
namespace Privobex.Serialization.Slim { internal static class NamespaceMarker; }
namespace Privobex.Serialization.Ruby { internal static class NamespaceMarker; }
namespace Privobex.Security.ApiKeys { internal static class NamespaceMarker; }
namespace Privobex.Security.PackageSignatures { internal static class NamespaceMarker; }
namespace Privobex.Licensing.Licenses { internal static class NamespaceMarker; }
