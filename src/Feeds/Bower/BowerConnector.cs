/*
 * Reads packages from a Bower registry over HTTP in three ways: fetching one package by name,
 * running a text search, or listing every package. All three build their request URL from a
 * packages URL that is derived once from the configured URL. Each request asks for gzip
 * decompression and streams the JSON body through a token reader, handing each package object to
 * ReadPackage. ReadPackage builds a BowerPackage, and results pass through IsPackageIncluded.
 * Search and EnumerateAllPackages are iterators, so no request is sent until enumeration starts,
 * and the response stays open until enumeration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Bower
{
    /// <summary>
    /// Interconnects with a Bower repository.
    /// </summary>
    public sealed class BowerConnector : Connector
    {
        private Lazy<string> packagesUrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="BowerConnector"/> class.
        /// </summary>
        /// <param name="url">URL of the repository (service or packages URL).</param>
        /// <param name="filterCsv">CSV filter of items to include.</param>
        public BowerConnector(Data.Tables.Connectors c)
            : base(c)
        {
            this.Url = c.Connector_Url;

            this.packagesUrl = new Lazy<string>(
                () =>
                {
                    // The comparison ignores case, so a URL ending in "/Packages" is also used
                    // unchanged.
                    if (this.Url.EndsWith("/packages", StringComparison.OrdinalIgnoreCase)
                        || this.Url.EndsWith("/packages/", StringComparison.OrdinalIgnoreCase))
                    {
                        return this.Url;
                    }

                    return this.Url.TrimEnd('/') + "/packages";
                }
            );
        }

        /// <summary>
        /// Gets the URL of the repository.
        /// </summary>
        public string Url { get; private set; }
        /// <summary>
        /// Gets the packages URL.
        /// </summary>
        public string PackagesUrl
        {
            get
            {
                return this.packagesUrl.Value;
            }
        }

        /// <summary>
        /// Tries to get a Bower package.
        /// </summary>
        /// <param name="packageName">Name of package.</param>
        /// <returns>Bower package or null if not found.</returns>
        public BowerPackage TryGetPackage(string packageName)
        {
            // The filter is checked before any network request, so an excluded name returns null
            // exactly like a package the registry does not have.
            if (!this.IsPackageIncluded(packageName))
                return null;

            var url = this.PackagesUrl;
            if (!url.EndsWith("/"))
                url += "/";
            url += Uri.EscapeUriString(packageName);

            // A not found status returns null; any other failing HTTP status still makes
            // GetResponse throw a WebException.
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // Failures without an HTTP response, such as a refused connection, leave Response
                // null and are rethrown.
                var errorResponse = ex.Response as HttpWebResponse;
                if (errorResponse != null && errorResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    // The error response is closed here because it is not covered by the using
                    // block below.
                    errorResponse.Close();
                    return null;
                }
                throw;
            }
            using (response)
            using (var responseStream = response.GetResponseStream())
            using (var textReader = new StreamReader(responseStream, Encoding.UTF8))
            using (var jsonReader = new JsonTextReader(textReader))
            {
                // top object
                if (!jsonReader.Read() || jsonReader.TokenType != JsonToken.StartObject)
                    throw new Exception("Invalid JSON.");

                // The opening brace has already been consumed, which is the position ReadPackage
                // expects.
                return ReadPackage(jsonReader);
            }
        }
        /// <summary>
        /// Searches for Bower packages from the repository.
        /// </summary>
        /// <param name="searchText">Text to search for.</param>
        /// <returns>Enumerable list of packages.</returns>
        public IEnumerable<BowerPackage> Search(string searchText)
        {
            var url = this.PackagesUrl;
            if (!url.EndsWith("/"))
                url += "/";
            url = url + "search/" + Uri.EscapeUriString(searchText);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var textReader = new StreamReader(responseStream, Encoding.UTF8))
            using (var jsonReader = new JsonTextReader(textReader))
            {
                // array
                if (!jsonReader.Read() || jsonReader.TokenType != JsonToken.StartArray)
                    throw new Exception("Invalid JSON.");

                // The loop stops at the first token that is not an object start, normally the
                // closing bracket, so an empty array yields nothing.
                while (jsonReader.Read() && jsonReader.TokenType == JsonToken.StartObject)
                {
                    var package = ReadPackage(jsonReader);
                    // The filter is applied after parsing, so every object in the response is
                    // still read.
                    if (this.IsPackageIncluded(package.Name))
                        yield return package;
                }
            }
        }
        /// <summary>
        /// Lists all Bower packages from the repository.
        /// </summary>
        /// <returns>Enumerable list of packages.</returns>
        public IEnumerable<BowerPackage> EnumerateAllPackages()
        {
            // The full list arrives as one array and is streamed, so packages are yielded one at a
            // time rather than buffered.
            var request = (HttpWebRequest)WebRequest.Create(this.PackagesUrl);
            request.AutomaticDecompression = DecompressionMethods.GZip;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var textReader = new StreamReader(responseStream, Encoding.UTF8))
            using (var jsonReader = new JsonTextReader(textReader))
            {
                // array
                if (!jsonReader.Read() || jsonReader.TokenType != JsonToken.StartArray)
                    throw new Exception("Invalid JSON.");

                while (jsonReader.Read() && jsonReader.TokenType == JsonToken.StartObject)
                {
                    var package = ReadPackage(jsonReader);
                    if (this.IsPackageIncluded(package.Name))
                        yield return package;
                }
            }
        }

        /// <summary>
        /// Reads property name and value pairs until a token that is not a property name, which
        /// must be the object's closing brace; the reader is left on that brace so the caller's
        /// next Read reaches the next element.
        /// </summary>
        private static BowerPackage ReadPackage(JsonTextReader jsonReader)
        {
            string name = null;
            string url = null;
            long hits = 0;

            while (jsonReader.Read() && jsonReader.TokenType == JsonToken.PropertyName)
            {
                var propertyName = jsonReader.Value.ToString();
                // If input ends right after a name, the loop's next Read fails and the
                // end-of-object check below throws.
                if (!jsonReader.Read())
                    continue;

                switch (propertyName)
                {
                    case "name":
                        name = jsonReader.Value.ToString();
                        break;
                    case "url":
                        url = jsonReader.Value.ToString();
                        break;
                    case "hits":
                        // Hits stays 0 when the property is absent.
                        hits = Convert.ToInt64(jsonReader.Value);
                        break;
                    default:
                        // Skip moves past a nested object or array so its inner names are not
                        // taken as properties of this package.
                        jsonReader.Skip();
                        break;
                }
            }

            if (jsonReader.TokenType != JsonToken.EndObject)
                throw new Exception("Invalid JSON.");

            // Name and URL are required, while hits is optional.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(url))
                throw new Exception("Invalid package JSON.");

            return new BowerPackage(name, url, hits, false);
        }
    }
}
