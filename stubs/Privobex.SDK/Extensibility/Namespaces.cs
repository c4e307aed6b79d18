// Stand-in for the maker's SDK: namespaces (Privobex.Extensibility.*, Privobex.ExecutionEngine.*, Privobex.Agents) that src/ imports but uses nothing from (written from those using directives).
namespace Privobex.Agents { internal static class NamespaceMarker; }
namespace Privobex.Extensibility.Configuration { internal static class NamespaceMarker; }
namespace Privobex.Extensibility.Files { internal static class NamespaceMarker; }
namespace Privobex.Extensibility.Operations { internal static class NamespaceMarker; }
namespace Privobex.Extensibility.Packages { internal static class NamespaceMarker; }
namespace Privobex.Extensibility.SecretStores { internal static class NamespaceMarker; }
namespace Privobex.Extensibility.SecureResources { internal static class NamespaceMarker; }
namespace Privobex.Extensibility.SourceControl { internal static class NamespaceMarker; }
namespace Privobex.ExecutionEngine.Credentials { internal static class NamespaceMarker; }
namespace Privobex.ExecutionEngine.IO { internal static class NamespaceMarker; }
namespace Privobex.ExecutionEngine.Packaging { internal static class NamespaceMarker; }
namespace Privobex.ExecutionEngine.Persistence { internal static class NamespaceMarker; }
namespace Privobex.ExecutionEngine.Serialization { internal static class NamespaceMarker; }
