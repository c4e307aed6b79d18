// Stand-in for the maker's SDK: Privobex.NuGet.Packages (NuGetPackage, NuGetPackagePropertyInfo) and
// Privobex.NuGet.Packages.Dependencies.PackageDependency (written from their callers in src/); the .nuspec is read by the served
// NuGet.Packaging package.
using System.Collections.ObjectModel;
using System.Globalization;
using NuGet.Packaging;
using Privobex.NuGet.Packages.Dependencies;

namespace Privobex.NuGet.Packages
{
    /// <summary>One named property of a package, as the NuGet V2 (OData) API carries it.</summary>
    public readonly struct NuGetPackagePropertyInfo
    {
        public NuGetPackagePropertyInfo(string propertyName, object? propertyValue)
        {
            ArgumentException.ThrowIfNullOrEmpty(propertyName);
            this.PropertyName = propertyName;
            this.PropertyValue = propertyValue;
        }

        public string PropertyName { get; }
        public object? PropertyValue { get; }

        public override string ToString() => this.PropertyName + "=" + this.PropertyValue;
    }

    /// <summary>
    /// A NuGet package described by its V2 property bag (Id, Version, Title, Authors, Tags, Dependencies, ...).
    /// A later property with the same name replaces an earlier one; the order of first appearance is kept.
    /// </summary>
    public class NuGetPackage
    {
        private readonly Dictionary<string, NuGetPackagePropertyInfo> properties = new(StringComparer.Ordinal);
        private readonly List<string> order = [];

        public NuGetPackage(IEnumerable<NuGetPackagePropertyInfo> properties)
        {
            ArgumentNullException.ThrowIfNull(properties);
            foreach (var p in properties)
            {
                if (!this.properties.ContainsKey(p.PropertyName))
                    this.order.Add(p.PropertyName);
                this.properties[p.PropertyName] = p;
            }

            this.Authors = Array.AsReadOnly(SplitList(this.GetPropertyValueOrDefault<string>("Authors")));
            this.Dependencies = Array.AsReadOnly(PackageDependency.ParseList(this.GetPropertyValueOrDefault<string>("Dependencies")));
        }

        public string Id => this.GetPropertyValueOrDefault<string>("Id");
        /// <summary>The "Version" property; text values are parsed.</summary>
        public SemanticVersion Version => this.TryGetProperty("Version")?.PropertyValue switch
        {
            SemanticVersion v => v,
            string s when !string.IsNullOrWhiteSpace(s) => SemanticVersion.Parse(s),
            _ => null
        };
        public string Title => this.GetPropertyValueOrDefault<string>("Title");
        public string Tags => this.GetPropertyValueOrDefault<string>("Tags");
        /// <summary>The comma-separated "Authors" property, split and trimmed.</summary>
        public ReadOnlyCollection<string> Authors { get; }
        /// <summary>The "Dependencies" property ("id:range:framework|..."), parsed.</summary>
        public ReadOnlyCollection<PackageDependency> Dependencies { get; }

        public IEnumerable<NuGetPackagePropertyInfo> GetAllProperties() => this.order.Select(n => this.properties[n]).ToList();

        /// <summary>Null when the package has no property of that name.</summary>
        public virtual NuGetPackagePropertyInfo? TryGetProperty(string propertyName)
        {
            return this.properties.TryGetValue(propertyName, out var p) ? p : null;
        }

        /// <summary>
        /// The property's value as T: converted where it is convertible (an Int64 count read as Int32, text read as a number or
        /// boolean, any value read as text); default(T) when the property is missing, null or cannot be converted.
        /// </summary>
        public T GetPropertyValueOrDefault<T>(string propertyName)
        {
            var value = this.TryGetProperty(propertyName)?.PropertyValue;
            if (value is null)
                return default!;
            if (value is T t)
                return t;

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target == typeof(string))
                return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture)!;

            try
            {
                if (target == typeof(DateTime) && value is DateTimeOffset dto)
                    return (T)(object)dto.UtcDateTime;
                if (value is IConvertible)
                    return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
            {
            }

            return default!;
        }

        /// <summary>Reads the metadata of a .nuspec file into the V2 property set.</summary>
        public static NuGetPackage ReadFromNuspecFile(Stream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);
            var nuspec = new NuspecReader(stream);
            var props = new List<NuGetPackagePropertyInfo>
            {
                new("Id", nuspec.GetId()),
                new("Version", new SemanticVersion(nuspec.GetVersion()))
            };

            void Add(string name, string? value)
            {
                if (!string.IsNullOrEmpty(value))
                    props.Add(new NuGetPackagePropertyInfo(name, value));
            }

            Add("Title", nuspec.GetTitle());
            Add("Authors", nuspec.GetAuthors());
            Add("Owners", nuspec.GetOwners());
            Add("Description", nuspec.GetDescription());
            Add("Summary", nuspec.GetSummary());
            Add("ReleaseNotes", nuspec.GetReleaseNotes());
            Add("Copyright", nuspec.GetCopyright());
            Add("Language", nuspec.GetLanguage());
            Add("Tags", nuspec.GetTags());
            Add("ProjectUrl", nuspec.GetProjectUrl());
            Add("IconUrl", nuspec.GetIconUrl());
            Add("LicenseUrl", nuspec.GetLicenseUrl());
            props.Add(new NuGetPackagePropertyInfo("RequireLicenseAcceptance", nuspec.GetRequireLicenseAcceptance()));
            props.Add(new NuGetPackagePropertyInfo("DevelopmentDependency", nuspec.GetDevelopmentDependency()));
            var minClient = nuspec.GetMinClientVersion();
            if (minClient != null)
                Add("MinClientVersion", minClient.ToNormalizedString());

            var dependencies = new List<string>();
            foreach (var group in nuspec.GetDependencyGroups())
            {
                var framework = group.TargetFramework.IsAny ? string.Empty : group.TargetFramework.GetShortFolderName();
                var any = false;
                foreach (var d in group.Packages)
                {
                    dependencies.Add(new PackageDependency(d.Id, d.VersionRange.ToLegacyShortString(), framework).ToString("N"));
                    any = true;
                }

                // a framework group without packages is written "::framework", as the V2 API does
                if (!any && framework.Length > 0)
                    dependencies.Add("::" + framework);
            }
            props.Add(new NuGetPackagePropertyInfo("Dependencies", string.Join("|", dependencies)));

            return new NuGetPackage(props);
        }

        public override string ToString() => this.Id + " " + this.Version;

        private static string[] SplitList(string? list)
        {
            if (string.IsNullOrWhiteSpace(list))
                return [];
            return list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
    }
}

namespace Privobex.NuGet.Packages.Dependencies
{
    /// <summary>A dependency of a package on another package id, a version range and optionally a target framework.</summary>
    public sealed class PackageDependency
    {
        public PackageDependency(string id, string? versionSpec, string? targetFramework)
        {
            ArgumentException.ThrowIfNullOrEmpty(id);
            this.Id = id;
            this.VersionSpec = versionSpec ?? string.Empty;
            this.TargetFramework = targetFramework ?? string.Empty;
        }

        public string Id { get; }
        public string VersionSpec { get; }
        public string TargetFramework { get; }

        /// <summary>
        /// "N": the V2 API form "id:range:framework" (the framework part left empty when there is none);
        /// any other format: "id range" for display.
        /// </summary>
        public string ToString(string? format)
        {
            if (format == "N")
                return this.Id + ":" + this.VersionSpec + ":" + this.TargetFramework;
            return string.IsNullOrEmpty(this.VersionSpec) ? this.Id : this.Id + " " + this.VersionSpec;
        }

        public override string ToString() => this.ToString(null);

        /// <summary>Parses the V2 "Dependencies" text: entries separated by '|', each "id:range[:framework]"; entries without an id are framework markers and skipped.</summary>
        internal static PackageDependency[] ParseList(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return [];

            var list = new List<PackageDependency>();
            foreach (var entry in text.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = entry.Split(':');
                if (parts[0].Length == 0)
                    continue;
                list.Add(new PackageDependency(parts[0], parts.Length > 1 ? parts[1] : null, parts.Length > 2 ? parts[2] : null));
            }

            return [.. list];
        }
    }
}
