using System;

namespace Privobex.AlreFen.Feeds.NuGet
{
    /// <summary>
    /// An OData property value of a NuGet package.
    /// </summary>
    [Serializable]
    public readonly struct NuGetPackagePropertyInfo : IEquatable<NuGetPackagePropertyInfo>
    {
        private readonly string name;
        private readonly Type type;
        private readonly object value;

        /// <summary>
        /// Initializes a new instance of the <see cref="NuGetPackagePropertyInfo"/> class.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyType">Type of the property.</param>
        /// <param name="propertyValue">Value of the property.</param>
        public NuGetPackagePropertyInfo(string propertyName, Type propertyType, object propertyValue)
        {
            this.name = propertyName;
            this.type = propertyType;
            this.value = propertyValue;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="NuGetPackagePropertyInfo"/> class.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">Value of the property.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="propertyValue"/> is null.
        /// </exception>
        public NuGetPackagePropertyInfo(string propertyName, object propertyValue)
        {
            // This overload takes its type from the value, so the value cannot be null. Use the
            // three-argument overload to store null with an explicit type.
            if (propertyValue == null)
                throw new ArgumentNullException("propertyValue");

            this.name = propertyName;
            this.type = propertyValue.GetType();
            this.value = propertyValue;
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string PropertyName { get { return this.name; } }
        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        public Type PropertyType { get { return this.type; } }
        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        public object PropertyValue { get { return this.value; } }

        /// <summary>
        /// Equality and hashing use only the case-insensitive name; the type and value are ignored.
        /// </summary>
        public bool Equals(NuGetPackagePropertyInfo other) => string.Equals(this.name, other.name, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is NuGetPackagePropertyInfo && this.Equals((NuGetPackagePropertyInfo)obj);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.name ?? string.Empty);
        public override string ToString() => this.name + "=" + this.value?.ToString();
    }
}
