/*
 * Represents a repository name as an optional namespace and a repository part, parses it at the
 * first slash and compares names without regard to case.
 */
namespace Privobex.AlreFen.Feeds.Docker
{
    [Serializable]
    public sealed class DockerRepositoryName : IEquatable<DockerRepositoryName>
    {
        public DockerRepositoryName(string? namespaceName, string repositoryName)
        {
            if (string.IsNullOrEmpty(repositoryName))
                throw new ArgumentNullException(nameof(repositoryName));

            this.Namespace = AH.NullIf(namespaceName, string.Empty);
            this.Repository = repositoryName;
        }

        public string? Namespace { get; }
        public string Repository { get; }

        public override string ToString() => string.IsNullOrEmpty(this.Namespace) ? this.Repository : this.Namespace + "/" + this.Repository;

        public static DockerRepositoryName Parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                throw new ArgumentNullException(nameof(s));

            // Splitting into at most two parts keeps later slashes in the repository: a/b/c gives
            // namespace a and repository b/c, nginx gives no namespace, and a trailing slash
            // leaves an empty repository that the constructor rejects.
            var parts = s.Split(new char[] { '/' }, 2);
            if (parts.Length < 2)
                return new DockerRepositoryName(null, parts[0]);

            return new DockerRepositoryName(parts[0], parts[1]);
        }

        public bool Equals(DockerRepositoryName? other) => string.Equals(this.Namespace, other!.Namespace, StringComparison.OrdinalIgnoreCase) && string.Equals(this.Repository, other.Repository, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object? obj) => obj is DockerRepositoryName d && this.Equals(d);
        /// <summary>
        /// Hashes both parts case-insensitively and hashes a null namespace as empty, which matches
        /// the case-insensitive Equals.
        /// </summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Namespace ?? string.Empty) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.Repository);
    }
}
