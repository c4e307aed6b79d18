using System;

namespace Privobex.AlreFen.Feeds.Docker;

/// <summary>
/// Represents a Docker tag.
/// </summary>
public readonly struct DockerTag : IEquatable<DockerTag>, IComparable<DockerTag>
{
    /// <summary>
    /// Holds either the raw tag name as a string or a parsed SemanticVersion2. It is null only for
    /// default(DockerTag) or a null name, and IsValid reports that case.
    /// </summary>
    private readonly object value;

    /// <summary>
    /// Initializes a new instance of the <see cref="DockerTag"/> struct.
    /// </summary>
    /// <param name="name">The name of the tag.</param>
    public DockerTag(string name) => this.value = name;
    /// <summary>
    /// Initializes a new instance of the <see cref="DockerTag"/> struct.
    /// </summary>
    /// <param name="version">The parsed version of the tag.</param>
    public DockerTag(SemanticVersion2 version) => this.value = version;

    /// <summary>
    /// Determines whether the specified tags are equal.
    /// </summary>
    /// <param name="tag1">First tag to compare.</param>
    /// <param name="tag2">Second tag to compare.</param>
    /// <returns>True, if the specified tags are equal; otherwise false.</returns>
    public static bool operator ==(DockerTag tag1, DockerTag tag2) => Equals(tag1, tag2);
    /// <summary>
    /// Determines whether the specified tags are not equal.
    /// </summary>
    /// <param name="tag1">First tag to compare.</param>
    /// <param name="tag2">Second tag to compare.</param>
    /// <returns>True, if the specified tags are not equal; otherwise false.</returns>
    public static bool operator !=(DockerTag tag1, DockerTag tag2) => !Equals(tag1, tag2);
    /// <summary>
    /// Determines whether the first Docker tag preceeds the second Docker tag.
    /// </summary>
    /// <param name="tag1">First tag to compare.</param>
    /// <param name="tag2">Second tag to compare.</param>
    /// <returns>True, if <paramref name="tag1"/> preceeds <paramref name="tag2"/>; otherwise false.</returns>
    public static bool operator <(DockerTag tag1, DockerTag tag2) => Compare(tag1, tag2) < 0;
    /// <summary>
    /// Determines whether the first Docker tag follows the second Docker tag.
    /// </summary>
    /// <param name="tag1">First tag to compare.</param>
    /// <param name="tag2">Second tag to compare.</param>
    /// <returns>True, if <paramref name="tag1"/> follows <paramref name="tag2"/>; otherwise false.</returns>
    public static bool operator >(DockerTag tag1, DockerTag tag2) => Compare(tag1, tag2) > 0;
    /// <summary>
    /// Determines whether the first Docker tag precedes or is equal to the second Docker tag.
    /// </summary>
    /// <param name="tag1">First tag to compare.</param>
    /// <param name="tag2">Second tag to compare.</param>
    /// <returns>True, if <paramref name="tag1"/> precedes or equals <paramref name="tag2"/>; otherwise false.</returns>
    public static bool operator <=(DockerTag tag1, DockerTag tag2) => Compare(tag1, tag2) <= 0;
    /// <summary>
    /// Determines whether the first Docker tag follows or is equal to the second Docker tag.
    /// </summary>
    /// <param name="tag1">First tag to compare.</param>
    /// <param name="tag2">Second tag to compare.</param>
    /// <returns>True, if <paramref name="tag1"/> follows or equals <paramref name="tag2"/>; otherwise false.</returns>
    public static bool operator >=(DockerTag tag1, DockerTag tag2) => Compare(tag1, tag2) >= 0;

    /// <summary>
    /// Gets the name name of the tag.
    /// </summary>
    public string Name => this.value is SemanticVersion2 sv ? sv.ToString("U") : this.value?.ToString();
    /// <summary>
    /// Gets the parsed Semantic Version of the tag, or null if it has not or could not be parsed.
    /// </summary>
    public SemanticVersion2 Version => this.value as SemanticVersion2;
    /// <summary>
    /// Gets whether the tag is versioned strictly as a Semantic Version.
    /// </summary>
    public bool IsStrict => this.Version != null;
    /// <summary>
    /// Gets whether the tag is valid.
    /// </summary>
    public bool IsValid => this.value != null;

    /// <summary>
    /// Creates a DockerTag using the specified tag name.
    /// </summary>
    /// <param name="tagName">The name of the tag.</param>
    /// <param name="preferStrictVersioning">Strictly parse tag names so that SemVer is strictly supported.</param>
    public static DockerTag Create(string tagName, bool preferStrictVersioning)
    {
        // An empty name is rejected with the same ArgumentNullException as a null one.
        if (string.IsNullOrEmpty(tagName))
            throw new ArgumentNullException(nameof(tagName));

        // A name is parsed as a semantic version only when strict versioning is preferred. A name
        // that fails to parse stays a plain string, so one collection can mix both kinds.
        if (preferStrictVersioning)
        {
            // Returns null rather than throwing when the name is not a semantic version.
            var semVer = SemanticVersion2.TryParse(tagName);
            if (semVer is not null)
                return new DockerTag(semVer);
        }

        // In non-strict mode "1.2.3" stays a plain name and compares as text.
        return new DockerTag(tagName);
    }

    /// <summary>
    /// Compares two Docker tags and determines their sort order.
    /// </summary>
    /// <param name="tag1">First tag to compare.</param>
    /// <param name="tag2">Second tag to compare.</param>
    /// <returns>0, if the tags are equal; -1, if <paramref name="tag1"/> precedes <paramref name="tag2"/>; 1, if <paramref name="tag1"/> follows <paramref name="tag2"/>.</returns>
    public static int Compare(DockerTag tag1, DockerTag tag2)
    {
        // This is reference equality on object. It catches two invalid tags and shared instances.
        // Equal strings held in distinct instances fall through to the checks below.
        if (tag1.value == tag2.value)
            return 0;
        // Invalid tags sort before every valid tag.
        if (tag1.value == null)
            return -1;
        if (tag2.value == null)
            return 1;
        // Two version tags use SemanticVersion2's own ordering, not their names.
        if (tag1.value is SemanticVersion2 ver1 && tag2.value is SemanticVersion2 ver2)
            return ver1.CompareTo(ver2);
        // Plain names compare ordinally ignoring case, so "Latest" and "latest" are the same
        // position.
        if (tag1.value is string name1 && tag2.value is string name2)
            return StringComparer.OrdinalIgnoreCase.Compare(name1, name2);
        // Mixed kinds compare the version's "U"-formatted name against the plain name, ignoring
        // case.
        return StringComparer.OrdinalIgnoreCase.Compare(tag1.Name, tag2.Name);
    }
    /// <summary>
    /// Determines whether the specified tags are equal.
    /// </summary>
    /// <param name="tag1">First tag to compare.</param>
    /// <param name="tag2">Second tag to compare.</param>
    /// <returns>True, if the specified tags are equal; otherwise false.</returns>
    public static bool Equals(DockerTag tag1, DockerTag tag2)
    {
        // Equals follows the same branches as Compare, so a null tag equals only another null tag.
        if (tag1.value == tag2.value)
            return true;
        if (tag1.value == null || tag2.value == null)
            return false;
        if (tag1.value is SemanticVersion2 ver1 && tag2.value is SemanticVersion2 ver2)
            return ver1.Equals(ver2);
        if (tag1.value is string name1 && tag2.value is string name2)
            return name1.Equals(name2, StringComparison.OrdinalIgnoreCase);
        // A version tag and a plain tag are equal when their names match ignoring case.
        // GetHashCode hashes that same Name case-insensitively, so such pairs share a hash.
        return string.Equals(tag1.Name, tag2.Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="other">The object to compare with the current object.</param>
    /// <returns>True, if the specified object is equal to this object; otherwise false.</returns>
    public bool Equals(DockerTag other) => Equals(this, other);
    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>True, if the specified object is equal to this object; otherwise false.</returns>
    public override bool Equals(object obj) => obj is DockerTag t && this.Equals(t);
    /// <summary>
    /// Gets the hash code for this instance.
    /// </summary>
    /// <returns>Hash code for this instance.</returns>
    public override int GetHashCode() => Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
    /// <summary>
    /// Returns a <see cref="string"/> that represents the current <see cref="DockerTag"/>.
    /// </summary>
    /// <returns>A <see cref="string"/> that represents the current <see cref="DockerTag"/>.</returns>
    public override string ToString() => this.Name;

    /// <summary>
    /// Compares the current instance with another object of the same type and returns an
    /// integer that indicates whether the current instance precedes, follows, or occurs
    /// in the same position in the sort order as the other object.
    /// </summary>
    /// <param name="other">An object to compare with this instance.</param>
    /// <returns>
    /// A value that indicates the relative order of the objects being compared.
    /// </returns>
    public int CompareTo(DockerTag other) => Compare(this, other);
}
