namespace Privobex.AlreFen.Feeds.NuGet.V2.OData;

/// <summary>
/// XML namespace URIs used in OData V2 Atom payloads: Atom itself, and the ADO.NET Data Services
/// namespace with its metadata and scheme variants.
/// </summary>
public static class XmlSchemas
{
    public const string Atom = "http://www.w3.org/2005/Atom";
    public const string DataServices = "http://schemas.microsoft.com/ado/2007/08/dataservices";
    public const string DataServicesMetadata = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
    public const string DataServicesScheme = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
}
