namespace Privobex.AlreFen.Bower
{
    /// <summary>
    /// Represents a Bower package.
    /// </summary>
    public sealed class BowerPackage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BowerPackage"/> class.
        /// </summary>
        /// <param name="name">Name of package.</param>
        /// <param name="repositoryUrl">URL of package.</param>
        /// <param name="hits">Number of hits.</param>
        /// <param name="isLocal">Indicates if the package is hosted locally.</param>
        public BowerPackage(string name, string repositoryUrl, long hits, bool isLocal)
        {
            // Values are stored without any checks, so name or repositoryUrl may be null or empty
            // when callers pass them that way.
            this.Name = name;
            this.RepositoryUrl = repositoryUrl;
            // Hits is a plain count taken from the source, for example 0 when a remote entry has
            // no "hits" property.
            this.Hits = hits;
            this.IsLocal = isLocal;
        }

        /// <summary>
        /// Gets the name of the package.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the URL of the package.
        /// </summary>
        public string RepositoryUrl { get; private set; }
        /// <summary>
        /// Gets the number of hits.
        /// </summary>
        public long Hits { get; private set; }
        /// <summary>
        /// Gets a value indicating if the package is local.
        /// </summary>
        public bool IsLocal { get; private set; }
    }
}
