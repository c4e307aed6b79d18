namespace Privobex.AlreFen.Feeds.NuGet.V2;

/// <summary>
/// Specifies additional properties to be added to package feed responses, such as NuGet V2 and V3.
/// </summary>
public readonly struct NuGetPackagePropertyInfo : IEquatable<NuGetPackagePropertyInfo>
{
    private readonly string name;
    private readonly Type type;
    private readonly object value;

    /// <summary>
    /// Creates a new NuGet package property information.
    /// </summary>
    public NuGetPackagePropertyInfo(string propertyName, Type propertyType, object propertyValue)
    {
        this.name = propertyName;
        this.type = propertyType;
        this.value = propertyValue;
    }

    /// <summary>
    /// Creates a new NuGet package property information.
    /// </summary>
    public NuGetPackagePropertyInfo(string propertyName, object propertyValue)
    {
        // This overload takes its type from the value, so a null value would leave no type to
        // record.
        ArgumentNullException.ThrowIfNull(propertyValue, nameof(propertyValue));

        this.name = propertyName;
        this.type = propertyValue.GetType();
        this.value = propertyValue;
    }

    /// <summary>
    /// Gets the name of the property.
    /// </summary>
    public string PropertyName => this.name;
    /// <summary>
    /// Gets the type of the property.
    /// </summary>
    public Type PropertyType => this.type;
    /// <summary>
    /// Gets the value of the property.
    /// </summary>
    public object PropertyValue => this.value;

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>true if the current object is equal to the other parameter; otherwise, false.</returns>
    public bool Equals(NuGetPackagePropertyInfo other)
    {
        // Only the name decides equality, ignoring case, so "Title" and "title" are the same
        // property even when their types or values differ.
        return string.Equals(this.name, other.name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
    public override bool Equals(object? obj)
    {
        return obj is NuGetPackagePropertyInfo other && Equals(other);
    }

    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
    public override int GetHashCode()
    {
        // The hash must ignore case just as Equals does; a null name hashes as an empty string.
        return StringComparer.OrdinalIgnoreCase.GetHashCode(this.name ?? string.Empty);
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString()
    {
        // A null value shows as nothing after the "=", e.g. "Tags=".
        return this.name + "=" + this.value?.ToString();
    }
}
