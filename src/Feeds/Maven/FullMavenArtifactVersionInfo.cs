using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Licenses;

namespace Privobex.AlreFen.Feeds.Maven
{
    /// <summary>
    /// Contains all available information about a version of a Maven artifact.
    /// </summary>
    public sealed class FullMavenArtifactVersionInfo : IBasicPackageInfo
    {
        private FullMavenArtifactVersionInfo()
        {
        }

        /// <summary>
        /// Gets licensing information for the package.
        /// </summary>
        public ReadOnlyCollection<MavenLicenseInfo> Licenses { get; private set; } = new ReadOnlyCollection<MavenLicenseInfo>(new MavenLicenseInfo[0]);
        /// <summary>
        /// Gets developers that are a part of the development team; written to include cases where a specific role is a best fit for each person.
        /// </summary>
        public ReadOnlyCollection<MavenContributorInfo> Developers { get; private set; } = new ReadOnlyCollection<MavenContributorInfo>(new MavenContributorInfo[0]);
        /// <summary>
        /// Gets contributors who don't fit in the Developers block, such as when someone provided many small changes.
        /// </summary>
        public ReadOnlyCollection<MavenContributorInfo> Contributors { get; private set; } = new ReadOnlyCollection<MavenContributorInfo>(new MavenContributorInfo[0]);
        /// <summary>
        /// Gets the dependencies declared in the POM for this version.
        /// </summary>
        public ReadOnlyCollection<MavenDependencyInfo> Dependencies { get; private set; } = new ReadOnlyCollection<MavenDependencyInfo>(new MavenDependencyInfo[0]);
        /// <summary>
        /// Gets all artifact files for this version.
        /// </summary>
        public ReadOnlyCollection<MavenArtifactFileInfo> Packages { get; private set; } = new ReadOnlyCollection<MavenArtifactFileInfo>(new MavenArtifactFileInfo[0]);

        /// <summary>
        /// Builds a version from locally stored rows. The version is taken from the first file, so
        /// every file passed in is expected to belong to one version; if files is empty, Version
        /// stays null and no POM is read.
        /// </summary>
        internal static async Task<FullMavenArtifactVersionInfo> LoadAsync(MavenArtifacts_Extended artifact, IEnumerable<MavenArtifactFiles_Extended> files)
        {
            var info = new FullMavenArtifactVersionInfo();

            info.GroupId = artifact.GroupId_Text;
            info.ArtifactId = artifact.ArtifactId_Text;
            info.IsLocal = true;

            var list = new List<MavenArtifactFileInfo>();

            bool isFirst = true;
            MavenArtifactFiles_Extended pomFile = null;
            foreach (var file in files)
            {
                // Only the first file sets the version; later files with a different version text
                // are not checked.
                if(isFirst)
                {
                    info.Version = MavenVersion.Parse(file.Version_Text);
                    isFirst = false;
                }

                // If more than one file has type ".pom", the last one wins.
                if (file.File_Type == ".pom")
                    pomFile = file;
                // Cached_Indicator is cast from a nullable value, so a row with a null indicator
                // throws here before any POM is read.
                list.Add(new MavenArtifactFileInfo(file.FileName_Text, file.File_Type, file.File_Size, file.Updated_Date, file.Download_Count, (bool)file.Cached_Indicator, true));
            }


            // Packages is set before the POM is read, so the file list stays intact even when the
            // POM cannot be loaded.
            info.Packages = list.AsReadOnly();

            using var feed = MavenFeed.GetMavenFeed(artifact.Feed_Id);
            // Any failure while opening or parsing the POM is swallowed. The version is still
            // returned with HasPom false and empty POM collections, so a bad POM never hides the
            // stored files.
            try
            {
                if (pomFile != null)
                {
                    using var pomStream = await feed.OpenFileAsync(pomFile).ConfigureAwait(false);
                    var project = XDocument.Load(pomStream).Root;
                    // A root element with a different local name leaves HasPom false. The
                    // namespace is not checked here; ReadPom resolves child elements in whatever
                    // namespace the root uses.
                    if (project.Name.LocalName == "project")
                    {
                        info.ReadPom(project);
                        info.HasPom = true;
                    }
                }
            }
            catch
            {
            }

            return info;
        }
        /// <summary>
        /// Builds a version from connector results. Here IsLocal stays false, and every file is
        /// marked as coming from a connector and not stored locally.
        /// </summary>
        internal FullMavenArtifactVersionInfo(string groupId, string artifactId, string version, Stream pomStream, IEnumerable<MavenConnector.QueryResult> docs)
        {
            this.GroupId = groupId;
            this.ArtifactId = artifactId;
            this.Version = MavenVersion.Parse(version);

            var list = new List<MavenArtifactFileInfo>();
            foreach (var doc in docs)
            {
                // The extension carries the classifier. For example, classifier "sources" with
                // packaging "jar" gives "-sources.jar", and no classifier gives ".jar". Appended
                // to "name-1.0", this yields "name-1.0-sources.jar".
                var ext = !string.IsNullOrEmpty(doc.Classifier) ? "-" + doc.Classifier + "." + doc.Packaging : "." + doc.Packaging;
                // A missing timestamp becomes DateTime.MinValue, and a missing size becomes 0, not
                // null.
                var updated = doc.LastModified ?? default;
                var size = doc.Size ?? default;
                // The download count is null because connector results carry no local count.
                list.Add(new MavenArtifactFileInfo(artifactId + "-" + version, ext, size, updated, null, true, false));
            }
            this.Packages = list.AsReadOnly();

            // As with local files, a POM that is unreadable or not a project is ignored, and the
            // connector file list is kept.
            try
            {
                if (pomStream != null)
                {
                    var project = XDocument.Load(pomStream).Root;
                    if (project.Name.LocalName == "project")
                    {
                        this.ReadPom(project);
                        this.HasPom = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets the group ID.
        /// </summary>
        public string GroupId { get; private set; }
        /// <summary>
        /// Gets the artifact ID.
        /// </summary>
        public string ArtifactId { get; private set; }
        /// <summary>
        /// Gets the version.
        /// </summary>
        public MavenVersion Version { get; private set; }

        /// <summary>
        /// Gets the project name in the POM.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the project description in the POM.
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// Gets the project url in the POM.
        /// </summary>
        public string Url { get; private set; }
        /// <summary>
        /// Gets the organization name in the POM.
        /// </summary>
        public string OrganizationName { get; private set; }
        /// <summary>
        /// Gets the organization url in the POM.
        /// </summary>
        public string OrganizationUrl { get; private set; }

        /// <summary>
        /// Gets whether the POM file exists.
        /// </summary>
        public bool HasPom { get; private set; }
        /// <summary>
        /// Gets whether this version is stored in the local feed.
        /// </summary>
        public bool IsLocal { get; private set; }

        /// <summary>
        /// Gets the licensing declaration from the POM.
        /// </summary>
        /// <returns>Licensing declaration from the POM, or a declaration of no license if the POM names none.</returns>
        public PackageLicenseDeclaration GetLicenseDeclaration()
        {
            var licenses = this.Licenses.Select(l => l.Name).Where(l => !string.IsNullOrWhiteSpace(l)).ToArray();
            return licenses.Length > 0
                ? new PackageLicenseDeclaration.Spdx(licenses)
                : new PackageLicenseDeclaration.None();
        }

        /// <summary>
        /// The identity has the form "groupId:artifactId", for example "org.example:lib".
        /// </summary>
        string IBasicPackageInfo.Id => string.Join(":", GroupId, ArtifactId);
        FeedType IBasicPackageInfo.Type => FeedType.Maven;
        string IBasicPackageInfo.Group => this.GroupId;
        string IBasicPackageInfo.Name => this.ArtifactId;
        PackageVersion IBasicPackageInfo.Version => new PackageVersion<MavenVersion>(this.Version);

        /// <summary>
        /// Derived only from IsLocal, so a version is reported as either from a connector or stored
        /// locally, never both.
        /// </summary>
        bool IBasicPackageInfo.FromConnector => !this.IsLocal;
        bool IBasicPackageInfo.LocallyStored => this.IsLocal;

        /// <summary>
        /// Every child element is looked up in the root's own namespace. A POM that mixes
        /// namespaces, or has elements without one under a namespaced root, will yield nulls or
        /// empty collections for those parts.
        /// </summary>
        private void ReadPom(XElement projectElement)
        {
            this.Name = ReadElementString(projectElement, "name");
            this.Description = ReadElementString(projectElement, "description");
            this.Url = ReadElementString(projectElement, "url");

            // Organization values stay null when the element is missing.
            var organization = projectElement.Element(projectElement.Name.Namespace + "organization");
            if (organization != null)
            {
                this.OrganizationName = ReadElementString(organization, "name");
                this.OrganizationUrl = ReadElementString(organization, "url");
            }

            this.Licenses = ReadElementCollection(projectElement, "license", e => new MavenLicenseInfo(e));
            this.Developers = ReadElementCollection(projectElement, "developer", e => new MavenContributorInfo(e));
            this.Contributors = ReadElementCollection(projectElement, "contributor", e => new MavenContributorInfo(e));
            // Dependencies are read only from the top-level "dependencies" container. Entries
            // under dependencyManagement or profiles are not included.
            this.Dependencies = ReadElementCollection(projectElement, "dependency", "dependencies", e => new MavenDependencyInfo(e));
        }
        private static string ReadElementString(XElement parentElement, string localName)
        {
            // A missing element casts to null. Whitespace-only text is also treated as null, and
            // any other value is trimmed.
            var value = (string)parentElement.Element(parentElement.Name.Namespace + localName);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
        /// <summary>
        /// The container name is the element name plus "s", as in "license" inside "licenses".
        /// </summary>
        private static ReadOnlyCollection<T> ReadElementCollection<T>(XElement parentElement, string localName, Func<XElement, T> factory)
        {
            return ReadElementCollection(parentElement, localName, localName + "s", factory);
        }
        private static ReadOnlyCollection<T> ReadElementCollection<T>(XElement parentElement, string localName, string containerLocalName, Func<XElement, T> factory)
        {
            var projectXmlns = parentElement.Name.Namespace;
            var container = parentElement.Element(projectXmlns + containerLocalName);
            // A missing container gives an empty collection, never null, so callers can always
            // enumerate the result.
            if (container != null)
            {
                return container.Elements(projectXmlns + localName)
                    .Select(factory)
                    .ToList()
                    .AsReadOnly();
            }

            return new ReadOnlyCollection<T>(Array.Empty<T>());
        }
        Task<object> IBasicPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken) => Task.FromResult<object>(null);


        /// <summary>
        /// Represents a Maven license description.
        /// </summary>
        public sealed class MavenLicenseInfo
        {
            internal MavenLicenseInfo(XElement element)
            {
                // Commas are replaced with spaces because the license declaration treats each name
                // as one entry. For example, "Apache License, Version 2.0" becomes "Apache License
                // Version 2.0".
                this.Name = ReadElementString(element, "name")?.Replace(",", " ");
                this.Url = ReadElementString(element, "url");
                this.Distribution = ReadElementString(element, "distribution");
                this.Comments = ReadElementString(element, "comments");
            }

            /// <summary>
            /// Gets the full license name.
            /// </summary>
            public string Name { get; private set; }
            /// <summary>
            /// Gets a URL pointing to the license.
            /// </summary>
            public string Url { get; private set; }
            /// <summary>
            /// Gets a string describing the distribution method.
            /// </summary>
            public string Distribution { get; private set; }
            /// <summary>
            /// Gets additional comments about the license.
            /// </summary>
            public string Comments { get; private set; }
        }
        /// <summary>
        /// Represents a developer or contributor of a Maven project.
        /// </summary>
        public sealed class MavenContributorInfo
        {
            internal MavenContributorInfo(XElement element)
            {
                this.Name = ReadElementString(element, "name");
                this.Email = ReadElementString(element, "email");
                this.Url = ReadElementString(element, "url");
                this.Organization = ReadElementString(element, "organization");
                this.OrganizationUrl = ReadElementString(element, "organizationUrl");

                var xmlns = element.Name.Namespace;
                var rolesElement = element.Element(xmlns + "roles");
                if (rolesElement != null)
                {
                    // Roles are taken as raw text, not trimmed, so an empty role element gives an
                    // empty string rather than being skipped.
                    this.Roles = rolesElement.Elements(xmlns + "role").Select(r => (string)r).ToList().AsReadOnly();
                }
                else
                {
                    this.Roles = new ReadOnlyCollection<string>(new string[0]);
                }
            }

            /// <summary>
            /// Gets the contributor's name.
            /// </summary>
            public string Name { get; private set; }
            /// <summary>
            /// Gets the contributor's email address.
            /// </summary>
            public string Email { get; private set; }
            /// <summary>
            /// Gets the URL for the contributor having relevance to the project; for example, a personal homepage or a GitHub profile.
            /// </summary>
            public string Url { get; private set; }
            /// <summary>
            /// Gets the contributor's organization's name.
            /// </summary>
            public string Organization { get; private set; }
            /// <summary>
            /// Gets the contributor's organization's URL.
            /// </summary>
            public string OrganizationUrl { get; private set; }
            /// <summary>
            /// Gets the roles the contributor plays; this element defines the roles for each developer, but also commonly used to describe the specific details of a developer's involvement in the project.
            /// </summary>
            public ReadOnlyCollection<string> Roles { get; private set; }
        }
        /// <summary>
        /// Contains available information about a Maven package dependency.
        /// </summary>
        public sealed class MavenDependencyInfo
        {
            internal MavenDependencyInfo(XElement element)
            {
                this.GroupId = ReadElementString(element, "groupId");
                this.ArtifactId = ReadElementString(element, "artifactId");
                this.Version = ReadElementString(element, "version");
                this.Type = ReadElementString(element, "type");
                this.Scope = ReadElementString(element, "scope");
                // Only "true" in any letter case counts as optional. A missing value or any other
                // text gives false.
                this.Optional = string.Equals(ReadElementString(element, "optional"), "true", StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Gets the group id.
            /// </summary>
            public string GroupId { get; }
            /// <summary>
            /// Gets the artifact id.
            /// </summary>
            public string ArtifactId { get; }
            /// <summary>
            /// Gets the version.
            /// </summary>
            public string Version { get; }
            /// <summary>
            /// Gets the type dependency; this defaults to "jar".
            /// </summary>
            public string Type { get; }
            /// <summary>
            /// Gets the scope used to limit the dependency, and also to affect the classpath used for various build tasks.
            /// </summary>
            public string Scope { get; }
            /// <summary>
            /// Gets a value indicating whether the dependency is optional.
            /// </summary>
            public bool Optional { get; }
        }
        /// <summary>
        /// Represents a Maven artifact file.
        /// </summary>
        public sealed class MavenArtifactFileInfo : IBasicPackageInfo
        {
            private readonly MavenVersion version;

            /// <summary>
            /// The version and SHA1 are optional. Neither load path in this file passes them, so
            /// both stay null there.
            /// </summary>
            internal MavenArtifactFileInfo(string fileName, string type, long size, DateTime updated, int? downloads, bool fromConnector, bool locallyStored, byte[] sha1 = null, MavenVersion version = null)
            {
                this.FileName = fileName;
                this.Type = type;
                this.Size = size;
                this.Updated = updated;
                this.Downloads = downloads;
                this.SHA1 = sha1;
                this.version = version;
                this.FromConnector = fromConnector;
                this.LocallyStored = locallyStored;
            }

            /// <summary>
            /// Gets the file name.
            /// </summary>
            public string FileName { get; }
            /// <summary>
            /// Gets the file extension.
            /// </summary>
            public string Type { get; }
            /// <summary>
            /// Gets the file size in bytes.
            /// </summary>
            public long Size { get; }
            /// <summary>
            /// Gets the date updated.
            /// </summary>
            public DateTime Updated { get; }
            /// <summary>
            /// Gets the number of downloads.
            /// </summary>
            public int? Downloads { get; }
            /// <summary>
            /// Gets the SHA1 hash.
            /// </summary>
            public byte[] SHA1 { get; }
            /// <summary>
            /// Gets a value indicating whether this version exists in a connector.
            /// </summary>
            public bool FromConnector { get; }
            /// <summary>
            /// Gets a value indicating whether this version exists in the local feed.
            /// </summary>
            public bool LocallyStored { get; }

            FeedType IBasicPackageInfo.Type => FeedType.Maven;
            string IBasicPackageInfo.Id => null;
            string IBasicPackageInfo.Group => null;
            /// <summary>
            /// The name joins the file name and the extension stored in Type, for example
            /// "name-1.0" and ".jar" give "name-1.0.jar".
            /// </summary>
            string IBasicPackageInfo.Name => this.FileName + this.Type;
            PackageVersion IBasicPackageInfo.Version => new PackageVersion<MavenVersion>(this.version);

            /// <summary>
            /// Only a SHA1 hash can be returned, and only when one was supplied. Every other
            /// algorithm gives null.
            /// </summary>
            byte[] IBasicPackageInfo.GetPackageHash(PackageHashAlgorithm algorithm) => algorithm == PackageHashAlgorithm.SHA1 ? this.SHA1 : null;
            Task<object> IBasicPackageInfo.GetPropertyAsync(string name, CancellationToken cancellationToken) => Task.FromResult<object>(null);
        }
    }
}
