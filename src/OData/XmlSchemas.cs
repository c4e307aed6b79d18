/*
 * Holds the XML namespace URIs used in OData v2 Atom feeds: the Atom syndication namespace plus
 * the data services, metadata and scheme namespaces.
 */
namespace Privobex.AlreFen.OData
{
    public static class XmlSchemas
    {
        public const string Atom = "http://www.w3.org/2005/Atom";
        public const string DataServices = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        public const string DataServicesMetadata = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        public const string DataServicesScheme = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
    }
}
