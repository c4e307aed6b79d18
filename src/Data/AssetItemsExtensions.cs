/*
 * Parses an XML data set string into one asset item row, its metadata rows and two optional
 * settings, using XmlDataSetMan to map child elements onto row properties.
 */
using System.Data.SqlTypes;
using System.Xml.Linq;
using Privobex.Data;
using static Privobex.AlreFen.Data.Tables;

#nullable enable

namespace Privobex.AlreFen.Data;

public static class AssetItemsExtensions
{
    public static (AssetItems_Extended item, IList<AssetItemMetadata> metadata, string? intendedCachePath, string? cacheConfiguration) GetAssetItemFromXml(this string dataSet)
    {
        var xml = XDocument.Parse(dataSet);

        var item = XmlDataSetMan.DeserializeRow<AssetItems_Extended>(xml.Root!.Element("AssetItems_Extended_Items")?.Element("AssetItems_Extended"));
        var metadata = XmlDataSetMan.DeserializeRows<AssetItemMetadata>(xml.Root!.Element("AssetItemMetadata_Items")?.Elements("AssetItemMetadata"));

        var cachePath = (string?)xml.Root!.Element("CanonicalAssetPath");
        var cacheConfig = (string?)xml.Root!.Element("Inherited_CacheConfiguration");

        // A missing item element yields the row type's default despite the non-null tuple type,
        // missing metadata yields an empty list, and missing settings are null.
        return (item!, metadata, cachePath, cacheConfig);
    }
}
