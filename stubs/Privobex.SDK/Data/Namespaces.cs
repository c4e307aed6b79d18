// Stand-in for the maker's SDK: the namespaces Privobex.Data.SqlClient, .SqlBuilding, .Migrations and .Blobs,
// which src/ imports but uses nothing from (written from those using directives).
namespace Privobex.Data.SqlClient { internal static class NamespaceMarker; }
namespace Privobex.Data.SqlBuilding { internal static class NamespaceMarker; }
namespace Privobex.Data.Migrations { internal static class NamespaceMarker; }
namespace Privobex.Data.Blobs { internal static class NamespaceMarker; }
