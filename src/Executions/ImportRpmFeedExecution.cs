/*
 * Mirrors the packages of a remote RPM repository into an RPM feed. ExecuteAsync asks
 * DownloadIndexAsync for the primary index named in repodata/repomd.xml. It reads every package
 * location from that index with GetPackageList, then downloads each package relative to SourceUrl
 * and installs it into the feed. An HTTP error reply while reading either index ends the job after
 * logging, while a malformed repomd.xml throws ExecutionFailureException. After the package loop,
 * DB.Rpm_SetRepositoryDataDirtyAsync is called for the feed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.IO;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Rpm;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions
{
    public sealed class ImportRpmFeedExecution : ManualExecution
    {
        /// <summary>
        /// Namespace that repomd.xml elements must belong to; it is used for the root, data,
        /// location and size lookups.
        /// </summary>
        private static readonly XNamespace RepoNS = XNamespace.Get("http://linux.duke.edu/metadata/repo");

        [Persistent]
        public int FeedId { get; set; }
        [Persistent]
        public bool Overwrite { get; set; }
        [Persistent]
        public string SourceUrl { get; set; }

        public override async Task ExecuteAsync(IManualExecutionContext context)
        {
            if (string.IsNullOrEmpty(this.SourceUrl))
                throw new ExecutionFailureException("SourceUrl is not specified.");

            List<string> packageList;
            using (var getIndexLog = context.Log.CreateChildScope("Download Indexes"))
            using (var indexStream = await this.DownloadIndexAsync(context, getIndexLog))
            {
                // A null stream means the server answered with an error status, which
                // DownloadIndexAsync has already logged.
                if (indexStream == null)
                    return;

                packageList = GetPackageList(indexStream, context);
            }

            var baseUrl = this.SourceUrl;
            // Package paths are appended to the base, so a base of "repo" becomes "repo/" and a
            // package "x.rpm" is fetched from "repo/x.rpm".
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";

            using (var getPackagesLog = context.Log.CreateChildScope("Download Packages"))
            using (var feed = RpmFeed.GetRpmFeed(this.FeedId))
            {
                foreach (var packagePath in packageList)
                {
                    getPackagesLog.LogDebug("Downloading " + packagePath + "...");

                    var req = WebRequest.CreateHttp(baseUrl + packagePath);
                    using (var response = (HttpWebResponse)await req.GetResponseAsync(context.CancellationToken))
                    using (var stream = response.GetResponseStream())
                    {
                        try
                        {
                            await feed.InstallPackageAsync(stream, this.Overwrite ? InstallPackageOptions.OverwriteExisting : InstallPackageOptions.DoNotOverwrite);
                        }
                        catch (PackageAlreadyExistsException)
                        {
                            // A PackageAlreadyExistsException skips to the next package; any other
                            // exception from the download or install ends the job.
                            continue;
                        }
                    }
                }

                await DB.Rpm_SetRepositoryDataDirtyAsync(this.FeedId);
            }
        }

        /// <summary>
        /// Returns the primary index copied into a temporary stream rewound to position 0, which
        /// the caller must dispose. It returns null if either request gets an HTTP error response.
        /// Other failures, such as a network error with no response or a cancellation, propagate.
        /// </summary>
        private async Task<Stream> DownloadIndexAsync(IManualExecutionContext context, ManualExecutionLogScope log)
        {
            var url = this.SourceUrl;
            if (!url.EndsWith("/"))
                url += "/";

            var repomdUrl = url + "repodata/repomd.xml";
            log.LogInformation("Reading index at " + repomdUrl + "...");

            HttpWebResponse errorResponse;
            XDocument xDoc;

            try
            {
                var req = WebRequest.CreateHttp(repomdUrl);

                using (var response = (HttpWebResponse)await req.GetResponseAsync(context.CancellationToken))
                using (var stream = response.GetResponseStream())
                {
                    xDoc = XDocument.Load(stream);
                }
            }
            catch (WebException ex) when ((errorResponse = ex.Response as HttpWebResponse) != null)
            {
                log.LogError($"Server returned {(int)errorResponse.StatusCode} {errorResponse.StatusDescription}");
                return null;
            }

            // The root must be repomd in RepoNS; a document with no root also fails, because the
            // null-conditional yields null.
            if (xDoc.Root?.Name != (RepoNS + "repomd"))
                throw new ExecutionFailureException("Invalid repomd.xml: expected \"repomd\" element at document root.");

            // Of the data entries, only the first whose type attribute is "primary" is used.
            var primaryData = xDoc.Root.Elements(RepoNS + "data").FirstOrDefault(e => (string)e.Attribute("type") == "primary");
            if (primaryData == null)
                throw new ExecutionFailureException("repomd.xml is missing a primary index.");

            var primaryLocation = primaryData.Element(RepoNS + "location");
            if (primaryLocation == null)
                throw new ExecutionFailureException("repomd.xml is missing a location element in its primary index specification.");

            var href = (string)primaryLocation.Attribute("href");
            if(string.IsNullOrWhiteSpace(href))
                throw new ExecutionFailureException("repomd.xml is missing a location element with href attribute in its primary index specification.");

            // The size element is optional; without it, 0 is passed to TemporaryStream.Create.
            var indexSize = 0L;
            var indexSizeElement = primaryData.Element(RepoNS + "size");
            if (indexSizeElement != null)
                indexSize = (long)indexSizeElement;


            // href is appended to the base, so "repodata/p.xml.gz" under "repo/" is read from
            // "repo/repodata/p.xml.gz".
            log.LogInformation("Reading primary index at " + url + href + "...");
            try
            {
                var req = WebRequest.CreateHttp(url + href);
                req.AllowReadStreamBuffering = false;

                using (var response = (HttpWebResponse)await req.GetResponseAsync(context.CancellationToken))
                using (var stream = response.GetResponseStream())
                {
                    var tempStream = TemporaryStream.Create(indexSize);
                    // If copying fails or is cancelled, the temporary stream is disposed before
                    // the exception continues.
                    try
                    {
                        await stream.CopyToAsync(tempStream, 81920, context.CancellationToken);
                        tempStream.Position = 0;
                        return tempStream;
                    }
                    catch
                    {
                        tempStream?.Dispose();
                        throw;
                    }
                }
            }
            catch (WebException ex) when ((errorResponse = ex.Response as HttpWebResponse) != null)
            {
                log.LogError($"Server returned {(int)errorResponse.StatusCode} {errorResponse.StatusDescription}");
                return null;
            }
        }
        private static List<string> GetPackageList(Stream indexStream, IManualExecutionContext context)
        {
            // The index is read as gzip-compressed XML, so an uncompressed index fails to
            // decompress. Disposing the GZipStream also disposes indexStream.
            using (var gz = new GZipStream(indexStream, CompressionMode.Decompress))
            using (var gzBuffer = new BufferedStream(gz))
            using (var xml = XmlReader.Create(gzBuffer))
            {
                var packageList = new List<string>();
                // Streams through the document with XmlReader rather than loading it whole. It
                // collects, in document order, the href of every location element in the common
                // namespace and drops locations whose href is missing or empty.
                while (xml.Read())
                {
                    if (xml.NodeType == XmlNodeType.Element
                        && xml.NamespaceURI == "http://linux.duke.edu/metadata/common"
                        && xml.LocalName == "location")
                    {
                        var href = xml.GetAttribute("href");
                        if (!string.IsNullOrEmpty(href))
                        {
                            packageList.Add(href);
                        }
                    }
                }

                return packageList;
            }
        }
    }
}
