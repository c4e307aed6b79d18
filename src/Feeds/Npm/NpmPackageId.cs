/*
 * Identifies an npm package by name and optional scope, storing the scope with a leading '@'.
 * Parse splits "@scope/name" at the first slash, and ToString joins the parts back the same way.
 * Equality and hashing compare ordinally and ignore case, and a null scope hashes like an empty
 * one.
 */
using Privobex.AlreFen.Feeds;

namespace Privobex.AlreFen.Feeds.Npm;

public sealed class NpmPackageId : IEquatable<NpmPackageId>
{
    public NpmPackageId(string name) : this(name, null)
    {
    }

    public NpmPackageId(string name, string? scope)
    {
        // A name that is only whitespace is rejected too, with ArgumentNullException.
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentNullException(nameof(name));

        // "types" becomes "@types" and "@types" is kept as is. A null or empty scope leaves Scope
        // null.
        if (!string.IsNullOrEmpty(scope))
            this.Scope = scope.StartsWith('@') ? scope : "@" + scope;

        this.Name = name;
    }

    public static bool operator ==(NpmPackageId id1, NpmPackageId id2) => NpmPackageId.Equals(id1, id2);
    public static bool operator !=(NpmPackageId id1, NpmPackageId id2) => !NpmPackageId.Equals(id1, id2);

    public string? Scope { get; }
    public string Name { get; }

    public static NpmPackageId Parse(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            throw new ArgumentNullException(nameof(s));

        if (s[0] == '@')
        {
            // For example, "@types/node" gives scope "@types" and name "node". Any later slashes
            // stay in the name.
            int index = s.IndexOf('/');
            // Rejects a scoped string with no slash, such as "@types", or one ending in a slash,
            // such as "@types/".
            if (index < 0 || (index >= s.Length - 1))
                throw new FormatException("Invalid npm package name.");

            var scope = s[..index];
            var name = s[(index + 1)..];
            return new NpmPackageId(name, scope);
        }
        else
        {
            return new NpmPackageId(s);
        }
    }
    public static bool Equals(NpmPackageId? id1, NpmPackageId? id2)
    {
        if (ReferenceEquals(id1, id2))
            return true;

        if (id1 is null || id2 is null)
            return false;

        return string.Equals(id1.Name, id2.Name, StringComparison.OrdinalIgnoreCase)
            && string.Equals(id1.Scope, id2.Scope, StringComparison.OrdinalIgnoreCase);
    }
    public override string ToString()
    {
        if (string.IsNullOrEmpty(this.Scope))
            return this.Name;

        return $"{this.Scope}/{this.Name}";
    }
    /// <summary>
    /// Hashes both parts case-insensitively so that it stays consistent with Equals.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(
        StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name),
        StringComparer.OrdinalIgnoreCase.GetHashCode(this.Scope ?? string.Empty)
    );
    public bool Equals(NpmPackageId? other) => NpmPackageId.Equals(this, other);
    public override bool Equals(object? obj) => NpmPackageId.Equals(this, obj as NpmPackageId);
}
