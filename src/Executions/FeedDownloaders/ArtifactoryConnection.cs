/*
 * Talks to an Artifactory server's repository REST API with HTTP basic authentication. It lists
 * repositories filtered by package type and repository type, and checks whether the host and
 * credentials give a successful response. Each listed repository is wrapped with the trimmed host
 * and a layout parsed from its package type, and GetFeedUrl turns that into a feed address whose
 * path shape depends on the layout. Static helpers map the program's FeedType values, or their
 * string form, onto the layout enum, whose lowercase member names double as the strings the API
 * sends and expects.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Text;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.IO;
using static Privobex.AlreFen.Data.Domains;
using Privobex;
using Newtonsoft.Json.Linq;
using Privobex.AlreFen.Feeds;
namespace Privobex.AlreFen.Executions.FeedDownloaders
{
    public class ArtifactoryConnection
    {
        public string HostUrl { get; }
        public string Username { get; }
        public string Password { get; }

        public ArtifactoryConnection(string hostUrl, string username, string password)
        {
            this.HostUrl = hostUrl;
            this.Username = username;
            this.Password = password;
        }

        public async IAsyncEnumerable<ArtifactoryRepository> GetRepositoriesAsync(RepositoryLayout feedType, RepositoryType type = RepositoryType.Local)
        {
            // Both enum values are lowercased for the query string, e.g. Local and nuget give
            // "repositoryType=local&packageType=nuget".
            var address = $"{HostUrl.TrimEnd('/')}/artifactory/api/repositories?repositoryType={type.ToString().ToLower()}&packageType={feedType.ToString().ToLower()}";

            // Each call creates and disposes its own client, so the connection object holds no
            // HTTP state between calls.
            using var client = SDK.CreateHttpClient();

            // Basic authentication is the base64 of "username:password" encoded as UTF-8.
            var credentials = Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes($"{this.Username}:{this.Password}"));

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            var response = await client.GetAsync(address);
            // A non-success status throws here, before any repository is yielded, unlike
            // ValidateConnectionAsync, which reports it as false.
            response.EnsureSuccessStatusCode();

            using var responseStream = await response.Content.ReadAsStreamAsync();
            using var reader = new StreamReader(responseStream);

            // The response is read as a streamed JSON array, so repositories are yielded one by
            // one as elements are parsed rather than after the whole body is read.
            await foreach (var value in JsonSerializer.DeserializeAsyncEnumerable<ArtifactoryApiRepository>(responseStream))
            {
                // The server's type field is compared case-insensitively with the requested type,
                // and entries of any other type are skipped even if the server returned them.
                if (value.type.ToLower() != type.ToString().ToLower())
                    continue;

                // ParseFeedType throws if the server reports a package type that has no member in
                // RepositoryLayout, which ends the enumeration.
                var repo = new ArtifactoryRepository(this.HostUrl.TrimEnd('/'), value.key, ParseFeedType(value.packageType), value);
                yield return repo;
            }
        }

        public static RepositoryLayout ParseFeedType(string feedType)
        {
            // Works because the layout members are all lowercase: "NuGet" becomes "nuget" and
            // parses to RepositoryLayout.nuget. A name with no matching member throws
            // ArgumentException, and a null input throws before parsing.
            return Enum.Parse<RepositoryLayout>(feedType.ToLower());
        }

        /// <summary>
        /// Several feed types share one layout: NuGet, Chocolatey and PowerShell all map to nuget,
        /// and Maven and Maven2 both map to maven. Unsupported types and a null argument throw
        /// NotImplementedException rather than returning a default.
        /// </summary>
        public static RepositoryLayout ConvertFromFeedType(FeedType? feedType)
        {
            if (feedType != null)
            {
                switch (feedType)
                {
                    case FeedType.NuGet:
                        return RepositoryLayout.nuget;
                    case FeedType.Chocolatey:
                        return RepositoryLayout.nuget;
                    case FeedType.Npm:
                        return RepositoryLayout.npm;
                    case FeedType.Bower:
                        return RepositoryLayout.bower;
                    case FeedType.Maven:
                        return RepositoryLayout.maven;
                    case FeedType.Maven2:
                        return RepositoryLayout.maven;
                    case FeedType.PowerShell:
                        return RepositoryLayout.nuget;
                    case FeedType.Docker:
                        return RepositoryLayout.docker;
                    case FeedType.RubyGems:
                        return RepositoryLayout.gems;
                    case FeedType.Vsix:
                        throw new NotImplementedException("VSIX not supported");
                    case FeedType.Universal:
                        throw new NotImplementedException("UPack not supported");
                    case FeedType.Asset:
                        throw new NotImplementedException("Asset Directories not supported");
                    case FeedType.Romp:
                        throw new NotImplementedException("Romp not supported");
                    case FeedType.Debian:
                        return RepositoryLayout.debian;
                    case FeedType.Pypi:
                        return RepositoryLayout.pypi;
                    case FeedType.Helm:
                        return RepositoryLayout.helm;
                    case FeedType.Rpm:
                        return RepositoryLayout.rpm;
                    case FeedType.Cran:
                        return RepositoryLayout.cran;
                    case FeedType.Conda:
                        return RepositoryLayout.conda;
                    default:
                        throw new NotImplementedException("Unknown feed type");
                }
            }
            throw new NotImplementedException("Unknown feed type");
        }
        public static RepositoryLayout ConvertFromFeedType(string feedType)
        {
            // Whatever FeedTypes.ToFeedType returns is mapped by the overload above, so a null
            // result ends in NotImplementedException.
            return ConvertFromFeedType(FeedTypes.ToFeedType(feedType));
        }

        public async Task<bool> ValidateConnectionAsync()
        {
            // Uses the unfiltered repository list endpoint purely as a credentials and
            // reachability check.
            var address = $"{HostUrl.TrimEnd('/')}/artifactory/api/repositories";

            using var client = SDK.CreateHttpClient();

            var credentials = Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes($"{this.Username}:{this.Password}"));

            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            var response = await client.GetAsync(address);

            // Only the status code is inspected; the body is ignored. A failure to reach the host
            // at all still surfaces as an exception from GetAsync rather than false.
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Property names are lowercase to match the JSON field names exactly, since
        /// System.Text.Json matches names case-sensitively by default.
        /// </summary>
        public class ArtifactoryApiRepository
        {
            public string key { get; set; }
            public string type { get; set; }
            public string? description { get; set; }
            public string url { get; set; }
            public string packageType { get; set; }
        }

        /// <summary>
        /// Member names are lowercased when put in the query string and when compared with each
        /// repository's type field.
        /// </summary>
        public enum RepositoryType
        {
            Local,
            Virtual,
            Remote,
            Federated,
            Distribution
        }

        /// <summary>
        /// Pairs the raw API entry with the host and parsed layout needed to build a client-facing
        /// feed URL.
        /// </summary>
        public class ArtifactoryRepository
        {
            public ArtifactoryRepository(string host, string feedName, RepositoryLayout feedType, ArtifactoryApiRepository repository)
            {
                Host = host;
                FeedName = feedName;
                FeedType = feedType;
                Repository = repository;
            }

            public string Host { get; }
            public string FeedName { get; }
            public RepositoryLayout FeedType { get; }

            public ArtifactoryApiRepository Repository { get; }

            public string GetFeedUrl()
            {
                switch (this.FeedType)
                {
                    case RepositoryLayout.maven:
                        return $"{Host}/artifactory/{FeedName}";
                    case RepositoryLayout.nuget:
                        return $"{Host}/artifactory/api/{this.FeedType.ToString().ToLower()}/{FeedName}";
                    case RepositoryLayout.npm:
                        return $"{Host}/artifactory/api/{this.FeedType.ToString().ToLower()}/{FeedName}";
                    case RepositoryLayout.pypi:
                        return $"{Host}/artifactory/api/{this.FeedType.ToString().ToLower()}/{FeedName}/simple/";
                    case RepositoryLayout.docker:
                        return $"{Host}/{FeedName}/";
                    case RepositoryLayout.conda:
                        return $"{Host}/artifactory/api/{this.FeedType.ToString().ToLower()}/{FeedName}";
                    case RepositoryLayout.helm:
                        return $"{Host}/artifactory/api/{this.FeedType.ToString().ToLower()}/{FeedName}";
                    case RepositoryLayout.gems:
                        return $"{Host}/artifactory/api/{this.FeedType.ToString().ToLower()}/{FeedName}";
                    default:
                        throw new InvalidOperationException($"Unsupported feed type {this.FeedType}.");
                }
            }
        }

        //Repository Packagetypes
        // this enum is used to define valid PackageTypes which are passed in api requests.
        //https://www.jfrog.com/confluence/display/JFROG/Repository+Management+API#RepositoryManagementAPI-InferringTheLayout
        public enum RepositoryLayout{
            /// <summary>
            /// Members are kept lowercase so ToString().ToLower() yields the API's packageType
            /// string and Enum.Parse on a lowercased API value finds the member.
            /// </summary>
            bower,
            cargo,
            chef,
            cocoapods,
            composer,
            conan,
            cran,
            debian,
            docker,
            gems,
            gitlfs,
            go,
            gradle,
            helm,
            ivy,
            maven,
            nuget,
            opkg,
            p2,
            pub,
            puppet,
            pypi,
            rpm,
            sbt,
            swift,
            terraform,
            vagrant,
            yum,
            generic,
            npm,
            conda
        }

    }
}
