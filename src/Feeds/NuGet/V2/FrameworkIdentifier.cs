/*
 * Wraps a NuGetFramework in an object that can only be built through TryParse. TryParse returns
 * null for null, empty or unparsable text instead of throwing. Equality, hashing and the == and !=
 * operators all use the wrapped framework through the null-aware static Equals. So two identifiers
 * parsed separately for the same framework compare equal. The framework is exposed only through
 * the explicit IFrameworkSpecific member, which lets GetNearest choose among identifiers.
 */
using System;
using System.Collections.Generic;
using NuGet.Frameworks;

namespace Privobex.AlreFen.Feeds.NuGet.V2
{
    /// <summary>
    /// Instance-only API to wrap NuGet target frameworks.
    /// </summary>
    public sealed class FrameworkIdentifier : IEquatable<FrameworkIdentifier>, IFrameworkSpecific
    {
        private readonly NuGetFramework framework;
        private FrameworkIdentifier(NuGetFramework f)
        {
            this.framework = f;
        }
        
        public static bool operator ==(FrameworkIdentifier a, FrameworkIdentifier b) => Equals(a, b);
        public static bool operator !=(FrameworkIdentifier a, FrameworkIdentifier b) => !Equals(a, b);

        NuGetFramework IFrameworkSpecific.TargetFramework => this.framework;
        
        public FrameworkIdentifier GetBestIdentifierWhichCanBeReferenced(IEnumerable<FrameworkIdentifier> identifiers)
        {
            if (identifiers == null)
                throw new ArgumentNullException("identifiers");

            // Selection is left to GetNearest over the IFrameworkSpecific view of each candidate,
            // with this framework as the target.
            return identifiers.GetNearest(this.framework);
        }

        public bool Equals(FrameworkIdentifier other) => Equals(this, other);
        public override bool Equals(object obj) => this.Equals(obj as FrameworkIdentifier);
        public override int GetHashCode() => framework.GetHashCode();
        /// <summary>
        /// The short folder form is used, so text parsed from ".NETFramework,Version=v4.8" prints
        /// as "net48".
        /// </summary>
        public override string ToString() => this.framework.GetShortFolderName();

        public static bool Equals(FrameworkIdentifier f1, FrameworkIdentifier f2)
        {
            if (ReferenceEquals(f1, f2))
                return true;
            if (f1 is null || f2 is null)
                return false;

            return f1.framework.Equals(f2.framework);
        }
        public static FrameworkIdentifier TryParse(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            try
            {
                // Parse can throw on malformed text, and the catch turns that into a null result.
                return new FrameworkIdentifier(NuGetFramework.Parse(s));
            }
            catch
            {
                return null;
            }
        }
    }
}
