/*
 * Writes packages as OData Atom XML. WriteQuery writes a feed element with a title, id, update
 * time, self link and optional total count, then one entry per package. WritePackage writes a
 * single entry with the same namespace declarations. WriteProperty writes one bare data element
 * for each package that has the named property. Each entry carries an id, title, summary, dates,
 * author, edit links, a content link to the package file and an m:properties block. Values in that
 * block go through a formatter chosen by the property's runtime type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Privobex.AlreFen.Feeds.NuGet.OData
{
    internal sealed class PackageAtomFormatter<TPackage> : IPackageFormatter<TPackage> where TPackage : NuGetPackage
    {
        /// <summary>
        /// The separators are quoted literals. K adds "Z" for UTC values, an offset for local ones
        /// and nothing for unspecified ones, so the output depends on the DateTime's kind.
        /// </summary>
        public const string AtomDateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ssK";

        /// <summary>
        /// Id, LastUpdated and Authors already appear as the entry's own id and title, updated and
        /// author elements. All four names are kept out of m:properties, matched without regard to
        /// case.
        /// </summary>
        private static readonly HashSet<string> ExcludedProperties = new(StringComparer.OrdinalIgnoreCase)
        {
            nameof(NuGetPackage.Id),
            nameof(NuGetPackage.LastUpdated),
            "Authors",
            "DownloadUrl"
        };
        /// <summary>
        /// Keyed by exact runtime type, so a property of any type not listed here is skipped
        /// entirely. Entries given as a bare string convert implicitly to a formatter that uses
        /// ToString. Bool is lowercased because bool.ToString gives "True", DateTime uses the
        /// round-trip "o" format, and versions keep the text they were parsed from.
        /// </summary>
        private static readonly Dictionary<Type, PropertyFormatter> PropertyFormatters = new()
        {
            { typeof(string), "Edm.String" },
            { typeof(int), "Edm.Int32" },
            { typeof(long), "Edm.Int64" },
            { typeof(bool), new PropertyFormatter<bool>("Edm.Boolean", b => b ? "true" : "false") },
            { typeof(DateTime), new PropertyFormatter<DateTime>("Edm.DateTime", d => d.ToString("o")) },
            { typeof(LegacyNuGetVersion), new PropertyFormatter<LegacyNuGetVersion>("Edm.String", v => v.OriginalString) },
            { typeof(SemVer2NuGetVersion), new PropertyFormatter<SemVer2NuGetVersion>("Edm.String", v => v.OriginalString) },
            { typeof(InvalidNuGetVersion), new PropertyFormatter<InvalidNuGetVersion>("Edm.String", v => v.OriginalString) }
        };

        public void WriteProperty(ISequenceSubset<TPackage> packages, TextWriter writer, string baseUrl, string feedName, string propertyName)
        {
            // ConformanceLevel.Auto lets several top-level elements follow one another, since this
            // writes one element per package with no enclosing root.
            using var xml = XmlWriter.Create(
                writer,
                new XmlWriterSettings
                {
                    CloseOutput = false,
                    ConformanceLevel = ConformanceLevel.Auto
                }
            );
            
            foreach (var package in packages)
            {
                // TryGetProperty is virtual, so an AlreFenFeedPackage answers with its computed
                // latest-version and normalized-version values.
                var property = package.TryGetProperty(propertyName);
                if (property != null)
                {
                    WritePackageProperty(package, xml, property.Value);
                }
            }
        }

        public void WriteQuery(ISequenceSubset<TPackage> packages, TextWriter writer, string methodName, string baseUrl, string feedName, InlineCountMode inlineCountMode, ISet<string> select)
        {
            using (XmlWriter xml = XmlWriter.Create(
                writer,
                new XmlWriterSettings
                {
                    CloseOutput = false,
                    Indent = false
                }
            ))
            {
                xml.WriteStartElement("feed", "http://www.w3.org/2005/Atom");
                xml.WriteAttributeString("xml", "base", null, baseUrl);
                xml.WriteAttributeString("xmlns", "d", null, "http://schemas.microsoft.com/ado/2007/08/dataservices");
                xml.WriteAttributeString("xmlns", "m", null, "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");

                // Write feed info
                xml.WriteStartElement("title");
                xml.WriteAttributeString("type", "text");
                xml.WriteValue("Packages");
                xml.WriteEndElement();

                // <id> represents a unique identifier for this feed. Make one up for now from the URI
                xml.WriteElementString("id", baseUrl + methodName + "()/");
                xml.WriteElementString("updated", DateTime.UtcNow.ToString(AtomDateTimeFormat));

                // <link> for self-rel
                xml.WriteStartElement("link");
                xml.WriteAttributeString("rel", "self");
                xml.WriteAttributeString("title", methodName);
                xml.WriteAttributeString("href", methodName);
                xml.WriteEndElement();

                // Only the all-pages mode writes m:count, and an unknown TotalCount is written as
                // 0.
                if (inlineCountMode == InlineCountMode.AllPages)
                {
                    xml.WriteElementString("count", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", packages.TotalCount.GetValueOrDefault().ToString());
                }

                WriteAtomData(packages, xml, baseUrl, feedName, select);
                xml.WriteEndElement();
            }
        }

        public void WritePackage(TPackage package, TextWriter writer, string baseUrl, string feedName, ISet<string> select)
        {
            using (XmlWriter xml = XmlWriter.Create(
                writer,
                new XmlWriterSettings
                {
                    CloseOutput = false,
                    Indent = false
                }
            ))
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

                xml.WriteEndElement();
            }
        }

        private static void WritePackageRubbish(XmlWriter xml, string baseUrl, string feedName, ISet<string> select, TPackage package)
        {
            // The original version text, not a normalized form, goes into every identifier and
            // link of the entry.
            var versionStr = package.Version.OriginalString;

            xml.WriteElementString("id", string.Format("{0}Packages(Id='{1}',Version='{2}')", baseUrl, package.Id, versionStr));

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
            xml.WriteEndElement(); // </author>

            // If we were doing a query, we shouldn't really need to escape strings, because the client already did that
            // For now, our own use of this formatter never does a query, so this does fine. But maybe this'll break
            // eventually?
            string downloadUrl = string.Format("Packages(Id='{0}',Version='{1}')/$value", package.Id, versionStr);

            // These hrefs are relative and resolve against the xml:base written on the enclosing
            // feed or entry.
            xml.WriteStartElement("link");
            xml.WriteAttributeString("rel", "edit-media");
            xml.WriteAttributeString("title", "Package");
            xml.WriteAttributeString("href", downloadUrl);
            xml.WriteEndElement(); // </link>

            xml.WriteStartElement("link");
            xml.WriteAttributeString("rel", "edit");
            xml.WriteAttributeString("title", "Package");
            xml.WriteAttributeString("href", string.Format("Packages(Id='{0}',Version='{1}')", package.Id, versionStr));
            xml.WriteEndElement(); // </link>

            xml.WriteStartElement("category");
            xml.WriteAttributeString("term", "NuGet.Server.DataServices.Package");
            xml.WriteAttributeString("scheme", "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme");
            xml.WriteEndElement(); // </category>

            // new Uri throws unless baseUrl is an absolute URI. Only its scheme, host and port are
            // kept, so the package path below is rooted at /nuget whatever path baseUrl itself
            // has.
            var authority = new Uri(baseUrl).GetLeftPart(UriPartial.Authority);
            xml.WriteStartElement("content");
            xml.WriteAttributeString("type", "application/zip");
            xml.WriteAttributeString("src", authority + string.Format("/nuget/{0}/package/{1}/{2}", Uri.EscapeUriString(feedName), Uri.EscapeUriString(package.Id), Uri.EscapeUriString(versionStr)));
            xml.WriteEndElement();

            WritePackageProperties(package, xml, select);
        }

        private static void WritePackageProperties(TPackage package, XmlWriter xml, ISet<string> select)
        {
            xml.WriteStartElement("properties", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");
            xml.WriteAttributeString("xmlns", "d", null, "http://schemas.microsoft.com/ado/2007/08/dataservices");
            xml.WriteAttributeString("xmlns", "m", null, "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata");

            // Write properties
            var properties = package.GetAllProperties().Where(p => !ExcludedProperties.Contains(p.PropertyName));
            // A null or empty select writes every remaining property; otherwise only the selected
            // names are written, compared with the set's own comparer.
            if (select != null && select.Count > 0)
            {
                properties = properties.Where(p => select.Contains(p.PropertyName));
            }

            foreach (var property in properties)
            {
                WritePackageProperty(package, xml, property);
            }

            xml.WriteEndElement();
        }

        private static void WritePackageProperty(TPackage package, XmlWriter xml, NuGetPackagePropertyInfo property)
        {
            // Types without a formatter produce no element at all, not even an empty one.
            if (!PropertyFormatters.TryGetValue(property.PropertyType, out var formatter))
                return;

            xml.WriteStartElement(property.PropertyName, "http://schemas.microsoft.com/ado/2007/08/dataservices");

            // These two dates are replaced whatever their stored value, using the property's own
            // formatter. For a DateTime property this gives "1900-01-01T00:00:00.0000000", and no
            // m:type attribute is written.
            if (!package.Listed && (property.PropertyName == "PublishedDate" || property.PropertyName == "UpdatedDate"))
            {
                // Unlisted packages should have 1900/1/1 dates
                xml.WriteValue(formatter.ToString(new DateTime(1900, 1, 1)));
            }
            else
            {
                // Attributes must come before the element's text, so type and null are written
                // ahead of any value.
                if (formatter.TypeName != "Edm.String")
                {
                    xml.WriteAttributeString("type", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", formatter.TypeName);
                }

                // A null value gives an empty element marked m:null="true".
                if (property.PropertyValue == null)
                {
                    xml.WriteAttributeString("null", "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", "true");
                }
                else
                {
                    xml.WriteValue(formatter.ToString(property.PropertyValue));
                }
            }

            xml.WriteEndElement();
        }

        private class PropertyFormatter
        {
            public PropertyFormatter(string typeName)
            {
                this.TypeName = typeName;
            }

            public static implicit operator PropertyFormatter(string typeName) => new(typeName);

            public string TypeName { get; }
            /// <summary>
            /// This is the fallback text for values and for types listed only by name; null becomes
            /// an empty string.
            /// </summary>
            public virtual string ToString(object value) => value?.ToString() ?? string.Empty;
        }
        private sealed class PropertyFormatter<T> : PropertyFormatter
        {
            private readonly Func<T, string> toString;

            public PropertyFormatter(string typeName, Func<T, string> toString) : base(typeName)
            {
                this.toString = toString;
            }

            public override string ToString(object value)
            {
                // A value of another type, or a missing delegate, falls back to plain ToString.
                if (value is T t && toString != null)
                    return this.toString(t);

                return base.ToString(value);
            }
        }
    }
}
