/*
 * Shared read-only view over an npm package's JSON metadata, which derived classes supply through
 * the abstract Metadata property. Derived types set the identity and storage fields. Description,
 * keywords, author, homepage, readme and dependencies are read from the JSON on each access, while
 * licenses are computed once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;

#nullable enable

namespace Privobex.AlreFen.Feeds.Npm
{
    public abstract class NpmPackageBase
    {
        private Lazy<ReadOnlyCollection<string>> licenses;

        /// <summary>
        /// Licenses are deferred because Metadata is abstract, and a derived constructor such as
        /// NpmPackage's sets its backing field only after this constructor runs.
        /// </summary>
        internal NpmPackageBase() => this.licenses = new Lazy<ReadOnlyCollection<string>>(new Func<ReadOnlyCollection<string>>(this.ExtractLicenses));

        public abstract JObject Metadata { get; }

        public string? Scope { get; internal set; }

        public string Name { get; internal set; } = null!;

        public string ScopedName => string.IsNullOrEmpty(this.Scope) ? this.Name : this.Scope + "/" + this.Name;

        public bool IsLocal { get; internal set; }

        public bool IsCached { get; internal set; }

        public int? DownloadCount { get; internal set; }

        public DateTime Published { get; internal set; }

        public string? PublishedBy { get; internal set; }

        public string? Description => (string?) this.Metadata.Property("description");

        public IEnumerable<string> Keywords
        {
            get
            {
                JProperty? property = this.Metadata.Property("keywords");
                // A missing or non-array "keywords" gives an empty sequence; each element becomes
                // text through ToString.
                return property == null ? Enumerable.Empty<string>() : (property.Value is JArray jarray ? jarray.Select<JToken, string>((Func<JToken, string>) (t => t.ToString())) : (IEnumerable<string>) Enumerable.Empty<string>());
            }
        }

        public string? Author
        {
            get
            {
                JProperty? property = this.Metadata.Property("author");
                // An object-valued author comes back as its JSON text.
                return property == null || property.Value == null ? (string?) null : property.Value.ToString();
            }
        }

        public string? Homepage => (string?) this.Metadata.Property("homepage");

        public string? Readme => (string?) this.Metadata.Property("readme");

        public ReadOnlyCollection<string> Licenses => this.licenses.Value;

        public IEnumerable<KeyValuePair<string, string>> Dependencies
        {
            get
            {
                JProperty? property = this.Metadata.Property("dependencies");
                // Each dependency name maps to the text of its value, and a missing or non-object
                // "dependencies" gives none. The sequence is lazy and re-reads the metadata on
                // each enumeration.
                return property == null ? Enumerable.Empty<KeyValuePair<string, string>>() : (property.Value is JObject jobject ? jobject.Properties().Select<JProperty, KeyValuePair<string, string>>((Func<JProperty, KeyValuePair<string, string>>) (p => new KeyValuePair<string, string>(p.Name, p.Value.ToString()))) : (IEnumerable<KeyValuePair<string, string>>) Enumerable.Empty<KeyValuePair<string, string>>());
            }
        }

        private ReadOnlyCollection<string> ExtractLicenses()
        {
            JProperty? property1 = this.Metadata.Property("licenses");
            // "licenses" wins whenever that property exists, and "license" is used only when it is
            // absent.
            JToken? valueToken = (property1 != null ? property1.Value : null) ?? this.Metadata.Property("license")?.Value;
            // An array gives one entry for each element that yields a license, so ["MIT", {"type":
            // "ISC"}] gives ["MIT", "ISC"]. A single value gives one entry, and nothing usable
            // gives an empty list.
            if (valueToken is JArray jarray)
            {
                List<string> stringList = new List<string>(((JContainer) jarray).Count);
                foreach (JToken token in jarray)
                {
                    string? license = this.ExtractLicense(token);
                    if (license != null)
                        stringList.Add(license);
                }
                return stringList.AsReadOnly();
            }
            string? license1 = this.ExtractLicense(valueToken);
            return license1 != null ? new List<string>((IEnumerable<string>) new string[1]
            {
                license1
            }).AsReadOnly() : new List<string>((IEnumerable<string>) new string[0]).AsReadOnly();
        }

        private string? ExtractLicense(JToken? token)
        {
            try
            {
                if (token == null)
                    return (string?) null;
                string? license = (string?) null;
                // A string is used as is and an object contributes its "type"; any other token
                // gives null.
                if (token.Type == JTokenType.String)
                    license = token.Value<string>();
                else if (token.Type == JTokenType.Object)
                    license = (string?) ((JObject) token).Property("type");
                if (license?.StartsWith("SEE LICENSE IN ", StringComparison.OrdinalIgnoreCase) != true)
                    return license;
                string str = license.Substring("SEE LICENSE IN ".Length);
                NpmVersion? npmVersion = (this as NpmPackage)?.Version;
                if (npmVersion == null)
                    npmVersion = (this as NpmPackageMetadata)?.CurrentVersion;
                NpmVersion? npmVersion1 = npmVersion;
                return string.Format("package://{0}/{1}/package/{2}", (object) this.ScopedName, (object?) npmVersion1, (object) str);
            }
            catch
            {
            }
            // Reached for a null token or after an exception above has been swallowed, so the
            // license counts as absent.
            return (string?) null;
        }
    }
}
