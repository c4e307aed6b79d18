/*
 * Immutable package reference with an id, a version and an optional target framework.
 */
using System;

namespace Privobex.AlreFen.Feeds.NuGet
{
    [Serializable]
    public sealed class NuGetPackageImport : IEquatable<NuGetPackageImport>
    {
        public NuGetPackageImport(string id, NuGetVersion version, string targetFramework)
        {
            this.Id = id;
            this.Version = version;
            this.TargetFramework = targetFramework;
        }

        public string Id { get; }
        public NuGetVersion Version { get; }
        public string TargetFramework { get; }

        public override string ToString()
        {
            var str = $"Id='{this.Id}',Version='{this.Version}'";
            // The framework part is added only when it is not blank, e.g. Id='A',Version='1.0'
            // with no framework suffix.
            if (!string.IsNullOrWhiteSpace(this.TargetFramework))
                str += $",TargetFramework='{this.TargetFramework}'";
            return str;
        }

        public bool Equals(NuGetPackageImport other)
        {
            if (other == null) return false;
            // The class declares no == operator, so this is a reference check.
            if (this == other) return true;

            // TargetFramework is ignored, so one package imported for two frameworks counts as
            // equal.
            return this.Id == other.Id && this.Version == other.Version;
        }

        public override bool Equals(object obj) => this.Equals(obj as NuGetPackageImport);

        /// <summary>
        /// The hash uses only Id, which stays consistent with Equals because equal imports share an
        /// Id. A null Id gives 0.
        /// </summary>
        public override int GetHashCode() => this.Id?.GetHashCode() ?? 0;
    }
}
