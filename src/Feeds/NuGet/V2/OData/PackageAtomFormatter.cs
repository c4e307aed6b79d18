/*
 * Writes NuGet V2 OData responses as Atom XML: a feed of entries for a query, a single entry for
 * one package, or bare property elements for a property request. Each entry carries Atom metadata
 * built from the package id, version, summary, authors and timestamps. An m:properties block
 * follows, where each property whose CLR type has a formatter becomes a d: element tagged with its
 * EDM type. WriteQuery and WritePackage share WritePackageRubbish, so both give entries the same
 * layout. Each public method creates its own XmlWriter over the given TextWriter and leaves that
 * TextWriter open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData
{
    internal sealed class PackageAtomFormatter<TPackage> : IPackageFormatter<TPackage>
        where TPackage : NuGetPackageV2
    {
        /// <summary>
        /// The K specifier writes Z for UTC values, an offset for local ones and nothing for
        /// unspecified ones, so the feed's own updated time from UtcNow ends in Z.
        /// </summary>
        public const string AtomDateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ssK";

        /// <summary>
        /// These are left out of the properties block, matched case-insensitively. Id, LastUpdated
        /// and Authors already appear in each entry's title, updated and author elements.
        /// </summary>
        private static HashSet<string> ExcludedProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Id",
            "LastUpdated",
            "Authors",
            "DownloadUrl"
        };

        /// <summary>
        /// Pairs an EDM type name with a way to render a value. The implicit string conversion lets
        /// table entries give only a type name and fall back to ToString, with null rendered as
        /// empty text.
        /// </summary>
        private class PropertyFormatter
        {
            public PropertyFormatter(string typeName)
            {
                this.TypeName = typeName;
            }

            public static implicit operator PropertyFormatter(string typeName) => new PropertyFormatter(typeName);

            public string TypeName { get; }
            public virtual string ToString(object value)
            {
                if (value != null)
                    return value.ToString();
                return string.Empty;
            }
        }
        private sealed class PropertyFormatter<T> : PropertyFormatter
        {
            private Func<T, string> toString;
            public PropertyFormatter(string typeName, Func<T, string> toString)
                : base(typeName)
            {
                this.toString = toString;
            }

            /// <summary>
            /// The delegate is used only when the value is a T and a delegate was supplied.
            /// Otherwise the base rendering applies.
            /// </summary>
            public override string ToString(object value)
            {
                if (value is T && toString != null)
                    return this.toString((T)value);
                return base.ToString(value);
            }
        }
        /// <summary>
        /// Lookup is by exact property type, so a property whose type is not a key here is skipped
        /// and gets no element at all. DateTime uses the round-trip "o" form, and the version types
        /// write their original string.
        /// </summary>
        private static Dictionary<Type, PropertyFormatter> PropertyFormatters = new Dictionary<Type, PropertyFormatter>
        {
            [typeof(string)] = "Edm.String",
            [typeof(int)] = "Edm.Int32",
            [typeof(long)] = "Edm.Int64",
            [typeof(bool)] = new PropertyFormatter<bool>("Edm.Boolean", b => b ? "true" : "false"),
            [typeof(DateTime)] = new PropertyFormatter<DateTime>("Edm.DateTime", d => d.ToString("o")),
            [typeof(LegacyNuGetVersion)] = new PropertyFormatter<LegacyNuGetVersion>("Edm.String", v => v.OriginalString),
            [typeof(SemVer2NuGetVersion)] = new PropertyFormatter<SemVer2NuGetVersion>("Edm.String", v => v.OriginalString),
            [typeof(InvalidNuGetVersion)] = new PropertyFormatter<InvalidNuGetVersion>("Edm.String", v => v.OriginalString),
            [typeof(PackageVersion<NuGetVersion>)] = new PropertyFormatter<PackageVersion<NuGetVersion>>("Edm.String", v => v.OriginalString),
        };

        public void WriteProperty(
            ISequenceSubset<TPackage> packages,
            System.IO.TextWriter writer,
            string baseUrl,
            string feedName,
            string propertyName)
        {
            // ConformanceLevel.Auto lets the writer emit several top-level elements with no
            // wrapping root, one for each package that has the property. Packages lacking it are
            // skipped.
            using (var xml = System.Xml.XmlWriter.Create(writer, new XmlWriterSettings { CloseOutput = false, ConformanceLevel = ConformanceLevel.Auto }))
            {
                foreach (var package in packages)
                {
                    var property = package.TryGetProperty(propertyName);
                    if (property != null)
                        WritePackageProperty(package, xml, property.Value);
                }
            }
        }
        public void WriteQuery(
            ISequenceSubset<TPackage> packages,
            System.IO.TextWriter writer,
            string methodName,
            string baseUrl,
            string feedName,
            InlineCountMode inlineCountMode,
            ISet<string> select)
        {
            using (var xml = System.Xml.XmlWriter.Create(writer, new XmlWriterSettings { CloseOutput = false, Indent = false }))
            {
                xml.WriteStartElement("feed", "http://www.w3.org/2005/Atom");

                // The d and m prefixes are declared on the root, so nested elements in those
                // namespaces reuse them.
                xml.WriteAttributeString("xml", "base", null, baseUrl);
                xml.WriteAttributeString("xmlns", "d", null, "http://schemas.microsoft.com/ado/2007/08/dataservices");
                xml.WriteAttributeString("xmlns", "m", null, "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
                xml.WriteStartElement("title");
                xml.WriteAttributeString("type", "text");
                xml.WriteValue("Packages");
                xml.WriteEndElement();
                // For methodName "Search", the id is the base URL followed by "Search()/".
                xml.WriteElementString("id", baseUrl + methodName + "()/");
                xml.WriteElementString("updated", DateTime.UtcNow.ToString(AtomDateTimeFormat));
                xml.WriteStartElement("link");
                xml.WriteAttributeString("rel", "self");
                xml.WriteAttributeString("title", methodName);
                xml.WriteAttributeString("href", methodName);
                xml.WriteEndElement();

                // Only AllPages adds m:count, and a subset with no total writes 0.
                if (inlineCountMode == InlineCountMode.AllPages)
                {
                    xml.WriteElementString("count", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", packages.TotalCount.GetValueOrDefault().ToString());
                }

                WriteAtomData(packages, xml, baseUrl, feedName, select);

                xml.WriteEndElement();
            }
        }
        public void WritePackage(TPackage package, System.IO.TextWriter writer, string baseUrl, string feedName, ISet<string> select)
        {
            using (var xml = System.Xml.XmlWriter.Create(writer, new XmlWriterSettings { CloseOutput = false, Indent = false }))
            {
                xml.WriteStartElement("entry", "http://www.w3.org/2005/Atom");

                xml.WriteAttributeString("xml", "base", null, baseUrl);
                xml.WriteAttributeString("xmlns", "d", null, "http://schemas.microsoft.com/ado/2007/08/dataservices");
                xml.WriteAttributeString("xmlns", "m", null, "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");

                WritePackageRubbish(xml, baseUrl, feedName, select, package);

                xml.WriteEndElement();
            }
        }

        private static void WriteAtomData(IEnumerable<TPackage> packages, XmlWriter xml, string baseUrl, string feedName, ISet<string> select)
        {
            foreach (var package in packages)
            {
                xml.WriteStartElement("entry");
                WritePackageRubbish(xml, baseUrl, feedName, select, package);
                xml.WriteEndElement(); // "entry"
            }
        }

        private static void WritePackageRubbish(XmlWriter xml, string baseUrl, string feedName, ISet<string> select, TPackage package)
        {
            // Ids and links use the version's OriginalString, so the version appears exactly as
            // stored.
            var versionString = package.Version.OriginalString;
            xml.WriteElementString("id", string.Format("{0}Packages(Id='{1}',Version='{2}')", baseUrl, package.Id, versionString));

            xml.WriteStartElement("title");
            xml.WriteAttributeString("type", "text");
            xml.WriteValue(package.Id);
            xml.WriteEndElement();

            xml.WriteStartElement("summary");
            xml.WriteAttributeString("type", "text");
            xml.WriteValue(package.Summary);
            xml.WriteEndElement();

            xml.WriteElementString("updated", package.LastUpdated.ToString(AtomDateTimeFormat));

            xml.WriteStartElement("author");
            xml.WriteElementString("name", package.GetPropertyValueOrDefault<string>("Authors"));
            xml.WriteEndElement();

            xml.WriteStartElement("link");
            xml.WriteAttributeString("rel", "edit-media");
            xml.WriteAttributeString("title", "Package");
            xml.WriteAttributeString("href", string.Format("Packages(Id='{0}',Version='{1}')/$value", package.Id, versionString));
            xml.WriteEndElement();

            xml.WriteStartElement("link");
            xml.WriteAttributeString("rel", "edit");
            xml.WriteAttributeString("title", "Package");
            xml.WriteAttributeString("href", string.Format("Packages(Id='{0}',Version='{1}')", package.Id, versionString));
            xml.WriteEndElement();

            xml.WriteStartElement("category");
            xml.WriteAttributeString("term", "NuGet.Server.DataServices.Package");
            xml.WriteAttributeString("scheme", "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme");
            xml.WriteEndElement();

            // new Uri throws when baseUrl is not an absolute URI. GetLeftPart(Authority) keeps
            // only scheme, host and port, so any path in baseUrl is dropped and the content link
            // is rooted at /nuget/{feed}/package/{id}/{version}, with each part escaped.
            var uri = new Uri(baseUrl);
            var urlBase = uri.GetLeftPart(System.UriPartial.Authority);

            xml.WriteStartElement("content");
            xml.WriteAttributeString("type", "application/zip");
            xml.WriteAttributeString("src", urlBase + string.Format("/nuget/{0}/package/{1}/{2}", Uri.EscapeUriString(feedName), Uri.EscapeUriString(package.Id), Uri.EscapeUriString(versionString)));
            xml.WriteEndElement();

            WritePackageProperties(package, xml, select);
        }
        private static void WritePackageProperties(TPackage package, XmlWriter xml, ISet<string> select)
        {
            xml.WriteStartElement("properties", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
            xml.WriteAttributeString("xmlns", "d", null, "http://schemas.microsoft.com/ado/2007/08/dataservices");
            xml.WriteAttributeString("xmlns", "m", null, "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");

            // A null or empty select keeps every property not excluded above. Otherwise only the
            // named ones are kept, matched with the set's own comparer.
            var properties = package.GetAllProperties().Where(p => !ExcludedProperties.Contains(p.PropertyName));
            if (select != null && select.Count > 0)
                properties = properties.Where(p => select.Contains(p.PropertyName));

            foreach (var property in properties)
            {
                WritePackageProperty(package, xml, property);
            }

            xml.WriteEndElement();
        }
        private static void WritePackageProperty(TPackage package, System.Xml.XmlWriter xml, NuGetPackagePropertyInfo property)
        {
            if (!PropertyFormatters.TryGetValue(property.PropertyType, out var formatter))
                return;

            xml.WriteStartElement(property.PropertyName, "http://schemas.microsoft.com/ado/2007/08/dataservices");

            // For an unlisted package, Published and LastUpdated are replaced by 1900-01-01, with
            // no m:type attribute. Through the DateTime formatter this reads
            // 1900-01-01T00:00:00.0000000, since the value has no kind.
            if (
                !package.Listed &&
                (
                    property.PropertyName == nameof(NuGetPackageV2.Published) ||
                    property.PropertyName == nameof(NuGetPackageV2.LastUpdated)
                )
            )
            {
                xml.WriteValue(formatter.ToString(new DateTime(1900, 1, 1)));

            } else
            {
                // Edm.String is the default EDM type, so only other types get an m:type attribute.
                if (formatter.TypeName != "Edm.String")
                    xml.WriteAttributeString("type", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", formatter.TypeName);

                // A null value gives an empty element marked m:null="true" that keeps the m:type
                // attribute written above.
                if (property.PropertyValue == null)
                    xml.WriteAttributeString("null", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", "true");
                else
                    xml.WriteValue(formatter.ToString(property.PropertyValue));
            }

            xml.WriteEndElement();
        }
    }
}
