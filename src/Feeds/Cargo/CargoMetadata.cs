/*
 * Holds the metadata of one Cargo crate version, built either from a registry index JSON entry
 * (with optional API JSON for the license) or from a parsed Cargo.toml table.
 * ReadAndParseMetadataFromPackage scans a gzip-compressed tar crate for a Cargo.toml entry, parses
 * it through ParseToml and returns the raw bytes too; ReadMetadataFromDataRow reparses stored
 * manifest bytes the same way. The source object is kept in manifest so TryGetProperty can look up
 * keys that the constructors do not map. Dependencies are split into normal, dev, build and target
 * collections, and LicenseDeclaration is derived from License or LicenseFile.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Text.Json;
using Tomlyn;
using Tomlyn.Model;
using E = System.Text.Json.JsonElement;

namespace Privobex.AlreFen.Feeds.Cargo;

public sealed class CargoMetadata : IPackageManifest<CargoMetadata>
{
    /// <summary>
    /// Holds either the JsonElement index entry or the TomlTable the instance was built from. The
    /// name/version/description constructor never assigns it, so it stays null there and
    /// TryGetProperty takes its last branch.
    /// </summary>
    private readonly object manifest;

    /// <summary>
    /// Builds bare metadata from three strings with empty dependency collections; the version
    /// string goes through PackageVersion&lt;SemanticVersion2&gt;.Parse, and every other optional
    /// field stays null.
    /// </summary>
    public CargoMetadata(string name, string version, string description)
    {
        this.Name = name;
        this.Version = PackageVersion<SemanticVersion2>.Parse(version, null);
        this.Description = description;
        this.Dependencies = [];
        this.DevDependencies = [];
        this.BuildDependencies = [];
        this.TargetDependencies = [];
    }
    /// <summary>
    /// Build a <see cref="CargoMetadata"/> from the <see cref="JsonElement"/> of a registry index entry.
    /// </summary>
    /// <remarks>
    /// https://doc.rust-lang.org/cargo/reference/registries.html#json-schema
    /// </remarks>
    public CargoMetadata(E root, E? apiRoot = null)
    {
        // name and vers must be present as strings, otherwise GetRequiredString throws
        // InvalidPackageException; a missing or non-string description gives null.
        this.Name = root.GetRequiredString("name");
        this.Version = PackageVersion<SemanticVersion2>.Parse(root.GetRequiredString("vers"), null);
        this.Description = root.GetOptionalString("description");

        (List<CargoDependency> dependencies, List<CargoDependency> devDependencies, List<CargoDependency> buildDependencies, List<CargoDependency> targetDependencies) = (
            [],
            [],
            [],
            []
        );
        // A missing deps array leaves all four lists empty.
        if (root.TryGetProperty("deps", out var deps))
        {
            // For every dep, req becomes the version requirement, optional and default_features
            // become false when absent, and features becomes null when absent.
            foreach (var dep in deps.EnumerateArray())
            {
                // kind is required on every dep object, so an entry without it throws even when it
                // has a target.
                var kind = dep.GetRequiredString("kind");
                // Any dep with a string target goes to targetDependencies whatever its kind, and
                // the kind then only picks the Dependency label; e.g. kind "dev" with target
                // "cfg(windows)" becomes a target dependency labelled "Dev Dependencies". Without
                // a target, dev and build get their own lists, and every other kind, including
                // unknown ones, lands in dependencies.
                if (dep.GetOptionalString("target") is not null)
                    targetDependencies.Add(new CargoDependency(
                        name: dep.GetRequiredString("name"),
                        version: dep.GetRequiredString("req"),
                        optional: dep.TryGetProperty("optional", out var optional) ? optional.GetBoolean() : false,
                        package: dep.GetOptionalString("package"),
                        target: dep.GetOptionalString("target"),
                        dependency: kind == nameof(CargoFeed.CargoDependencyKind.normal) ? "Dependencies" :
                            kind == nameof(CargoFeed.CargoDependencyKind.dev) ? "Dev Dependencies" :
                            kind == nameof(CargoFeed.CargoDependencyKind.build) ? "Build Dependencies" :
                            "Target Dependencies"
                    )
                    {
                        DefaultFeatures = dep.TryGetProperty("default_features", out var df) ? df.GetBoolean() : false,
                        Features = dep.TryGetProperty("features", out var features) ? features.EnumerateArray().Select(p => p.GetString()!).ToArray() : null,
                        Registry = dep.GetOptionalString("registry"),
                    });
                else if (kind == nameof(CargoFeed.CargoDependencyKind.dev))
                    devDependencies.Add(new CargoDependency(
                        name: dep.GetRequiredString("name"),
                        version: dep.GetRequiredString("req"),
                        optional: dep.TryGetProperty("optional", out var optional) ? optional.GetBoolean() : false,
                        package: dep.GetOptionalString("package"),
                        target: dep.GetOptionalString("target"),
                        dependency: kind == nameof(CargoFeed.CargoDependencyKind.normal) ? "Dependencies" :
                            kind == nameof(CargoFeed.CargoDependencyKind.dev) ? "Dev Dependencies" :
                            kind == nameof(CargoFeed.CargoDependencyKind.build) ? "Build Dependencies" :
                            "Target Dependencies"
                    )
                    {
                        DefaultFeatures = dep.TryGetProperty("default_features", out var df) ? df.GetBoolean() : false,
                        Features = dep.TryGetProperty("features", out var features) ? features.EnumerateArray().Select(p => p.GetString()!).ToArray() : null,
                        Registry = dep.GetOptionalString("registry"),
                    });
                else if (kind == nameof(CargoFeed.CargoDependencyKind.build))
                    buildDependencies.Add(new CargoDependency(
                        name: dep.GetRequiredString("name"),
                        version: dep.GetRequiredString("req"),
                        optional: dep.TryGetProperty("optional", out var optional) ? optional.GetBoolean() : false,
                        package: dep.GetOptionalString("package"),
                        target: dep.GetOptionalString("target"),
                        dependency: kind == nameof(CargoFeed.CargoDependencyKind.normal) ? "Dependencies" :
                            kind == nameof(CargoFeed.CargoDependencyKind.dev) ? "Dev Dependencies" :
                            kind == nameof(CargoFeed.CargoDependencyKind.build) ? "Build Dependencies" :
                            "Target Dependencies"
                    )
                    {
                        DefaultFeatures = dep.TryGetProperty("default_features", out var df) ? df.GetBoolean() : false,
                        Features = dep.TryGetProperty("features", out var features) ? features.EnumerateArray().Select(p => p.GetString()!).ToArray() : null,
                        Registry = dep.GetOptionalString("registry"),
                    });
                else
                    dependencies.Add(new CargoDependency(
                        name: dep.GetRequiredString("name"),
                        version: dep.GetRequiredString("req"),
                        optional: dep.TryGetProperty("optional", out var optional) ? optional.GetBoolean() : false,
                        package: dep.GetOptionalString("package"),
                        target: dep.GetOptionalString("target"),
                        dependency: kind == nameof(CargoFeed.CargoDependencyKind.normal) ? "Dependencies" :
                            kind == nameof(CargoFeed.CargoDependencyKind.dev) ? "Dev Dependencies" :
                            kind == nameof(CargoFeed.CargoDependencyKind.build) ? "Build Dependencies" :
                            "Target Dependencies"
                    )
                    {
                        DefaultFeatures = dep.TryGetProperty("default_features", out var df) ? df.GetBoolean() : false,
                        Features = dep.TryGetProperty("features", out var features) ? features.EnumerateArray().Select(p => p.GetString()!).ToArray() : null,
                        Registry = dep.GetOptionalString("registry"),
                    });
            }
        }

        // The lists keep the order of the deps array.
        this.Dependencies = dependencies;
        this.DevDependencies = devDependencies;
        this.BuildDependencies = buildDependencies;
        this.TargetDependencies = targetDependencies;

        // "The publish algorithm will fill this in with an empty object if it is missing"
        var entryFeatures = root.TryGetProperty("features", out var featuresProp)
            ? featuresProp.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.Null ? [] : p.Value.EnumerateArray().Select(b => b.GetString()!).ToArray())
            : null;
        // An entry of index schema "v": 2 keeps some features in "features2"; they are merged into
        // Features. "v" is the entry's schema version, not a resolver, so Resolver stays null here.
        if (root.TryGetProperty("features2", out var features2Prop))
            foreach (var f in features2Prop.EnumerateObject())
                (entryFeatures ??= [])[f.Name] = f.Value.ValueKind == JsonValueKind.Null ? [] : f.Value.EnumerateArray().Select(b => b.GetString()!).ToArray();
        // Stays null only if the entry has neither features nor features2. A null feature value
        // becomes an empty array, and a features2 key overwrites a features key of the same name.
        this.Features = entryFeatures;
        // links and rust_version use the underscored index names, unlike the hyphenated TOML keys
        // read by the other constructor; non-string values become null.
        this.Links = root.GetOptionalString("links");
        this.RustVersion = root.GetOptionalString("rust_version");

        // License comes only from the optional API JSON. Without it, LicenseDeclaration gives None
        // unless LicenseFile is set later through its public setter.
        if (apiRoot is {} api)
            this.License = api.GetOptionalString("license");

        // Keeping the JSON root lets TryGetProperty read index keys this constructor does not map.
        this.manifest = root;
    }

    /// <summary>
    /// Builds metadata from a parsed Cargo.toml: descriptive fields come from the package table,
    /// and the features and dependency sections come from the root table.
    /// </summary>
    public CargoMetadata(TomlTable root)
    {
        // The package table and its name and version are read with GetProperty; the optional
        // fields use GetNullableProperty or GetArrayProperty.
        var package = root.GetProperty<TomlTable>("package");
        this.Name = package.GetProperty<string>("name");
        this.Version = PackageVersion<SemanticVersion2>.Parse(package.GetProperty<string>("version"), null);
        this.Authors = package.GetArrayProperty<string>("authors");
        this.Description = package.GetNullableProperty<string>("description");
        this.Readme = package.GetNullableProperty<string>("readme");
        this.License = package.GetNullableProperty<string>("license");
        this.LicenseFile = package.GetNullableProperty<string>("license-file");
        // The resolver value decides below whether the feature map is exposed as Features or as
        // Features2.
        this.Resolver = package.GetNullableIntProperty("resolver");

        // Each feature value that is a TOML array is cast to strings, and any other value becomes
        // an empty array; an array holding a non-string item makes Cast throw during ToArray. A
        // missing features table gives null.
        var features = root.GetTable("features")?.ToDictionary(p => p.Key, p => p.Value is TomlArray a ? a.Cast<string>().ToArray() : []);
        // With resolver 2 the map goes only to Features2 and Features is null; with any other
        // resolver, or none, it goes only to Features. Example: resolver 2 with features { std =
        // [] } gives Features null and Features2 holding std.
        this.Features = this.Resolver == 2 ? null : features is null ? null : new ReadOnlyDictionary<string, string[]>(features);
        this.Features2 = this.Resolver == 2 ? features is null ? null : new ReadOnlyDictionary<string, string[]>(features) : null;

        // These keys are hyphenated in the package table, e.g. rust-version rather than the
        // index's rust_version.
        this.RustVersion = package.GetNullableProperty<string>("rust-version");
        this.Links = package.GetNullableProperty<string>("links");
        this.Categories = package.GetArrayProperty<string>("categories");
        this.Keywords = package.GetArrayProperty<string>("keywords");
        this.Homepage = package.GetNullableProperty<string>("homepage");
        this.Repository = package.GetNullableProperty<string>("repository");

        // Each section entry may expand to several dependencies through parseDependency, and a
        // missing section gives an empty sequence. SelectMany is deferred, so the entries are
        // parsed again on each enumeration and a malformed entry throws then rather than here.
        this.Dependencies = root.GetTable("dependencies")?.SelectMany(CargoMetadata.parseDependency) ?? [];
        this.DevDependencies = root.GetTable("dev-dependencies")?.SelectMany(CargoMetadata.parseDependency) ?? [];
        this.BuildDependencies = root.GetTable("build-dependencies")?.SelectMany(CargoMetadata.parseDependency) ?? [];
        // Under target, each key is a platform or cfg expression whose table holds dependencies or
        // dev-dependencies, and parseDependency stores that key as Target.
        this.TargetDependencies = root.GetTable("target")?.SelectMany(CargoMetadata.parseDependency) ?? [];

        this.manifest = root;
    }

    /// <summary>
    /// The package URL identifier pairs the Cargo feed type with the crate name and the version's
    /// string form.
    /// </summary>
    public PackageVersionId PUrl => new(
        new PackageNameId(FeedType.Cargo, this.Name),
        this.Version.ToString()
    );

    public string Name { get; }

    public PackageVersion<SemanticVersion2> Version { get; }
    public string[]? Authors { get; }
    public string? Description { get; }
    public string? Readme { get; }
    /// <summary>
    /// Features from the manifest, or from the registry index entry with its "features2" merged in. <see langword="null"/> if a manifest's <see cref="Resolver"/> is <c>2</c>.
    /// </summary>
    public IReadOnlyDictionary<string, string[]>? Features { get; }
    /// <summary>
    /// Features from a manifest whose <see cref="Resolver"/> is <c>2</c>; otherwise <see langword="null"/>.
    /// </summary>
    public IReadOnlyDictionary<string, string[]>? Features2 { get; }
    public string? Links { get; }
    public string? RustVersion { get; }
    /// <summary>
    /// Set only by the TOML constructor; null for index entries and for instances built from plain
    /// strings.
    /// </summary>
    public int? Resolver { get; }

    public string[]? Categories { get; }
    public string[]? Keywords { get; }
    public string? Homepage { get; }
    public string? Repository { get; }
    /// <summary>
    /// A filled list for index entries and for the string constructor's empty list; a deferred
    /// query for TOML manifests.
    /// </summary>
    public IEnumerable<CargoDependency> Dependencies { get; }
    public IEnumerable<CargoDependency> DevDependencies { get; }
    public IEnumerable<CargoDependency> BuildDependencies { get; }
    public IEnumerable<CargoDependency> TargetDependencies { get; }
    public string? License { get; }
    /// <summary>
    /// The only settable property, so a license file can be supplied after construction, and
    /// LicenseDeclaration picks it up.
    /// </summary>
    public string? LicenseFile { get; set; }

    /// <summary>
    /// Recomputed on each access, so it follows later changes to LicenseFile.
    /// </summary>
    public Privobex.AlreFen.Licenses.PackageLicenseDeclaration LicenseDeclaration => this.GetLicenseDeclaration();

    /// <summary>
    /// Reads the crate as a gzip-compressed tar and stops at the first entry whose name ends in
    /// /Cargo.toml; e.g. pkg-1.0.0/Cargo.toml matches, while pkg-1.0.0/Cargo.toml.orig and a
    /// root-level Cargo.toml do not. Both wrappers leave packageStream open for the caller to
    /// dispose. If no entry matches, InvalidPackageException is thrown.
    /// </summary>
    public static (CargoMetadata, byte[]) ReadAndParseMetadataFromPackage(Stream packageStream, PackageInstallContext context)
    {
        using var memory = new MemoryStream();
        using (var gzip = new GZipStream(packageStream, CompressionMode.Decompress, leaveOpen: true))
        using (var tar = new ICSharpCode.SharpZipLib.Tar.TarInputStream(gzip, PrivobexLib.UTF8Encoding) { IsStreamOwner = false })
        {
            var entry = tar.GetNextEntry();
            while (entry is not null)
            {
                if (entry.Name.EndsWith("/Cargo.toml"))
                {
                    // TarInputStream reads only the current entry's data, so this copies just the
                    // matched file into memory.
                    tar.CopyTo(memory);
                    byte[] toml = memory.ToArray();
                    // The same bytes are parsed and returned, so a stored copy will reparse to the
                    // same metadata through ReadMetadataFromDataRow.
                    return (ParseToml(toml), toml);
                }

                entry = tar.GetNextEntry();
            }

            throw new InvalidPackageException("Cargo.toml was not found in the crate.");
        }
    }
    /// <summary>
    /// Looks up a raw manifest value by key. For TOML a root key such as dependencies wins, then
    /// the package table is tried, so "edition" is found under package. For JSON the lookup goes
    /// through TryGetJsonProperty, which also reports false for null or unmapped values. Instances
    /// without a manifest return false.
    /// </summary>
    public bool TryGetProperty(string name, [MaybeNullWhen(false)] out object? value)
    {
        if (this.manifest is TomlTable root)
        {
            if (root.TryGetValue(name, out value))
                return true;

            var table = root.GetTable("package");
            return table.TryGetValue(name, out value);
        }
        else if (this.manifest is E element)
        {
            return element.TryGetJsonProperty(name, out value);
        }
        else
        {
            value = null;
            return false;
        }
    }

    private Privobex.AlreFen.Licenses.PackageLicenseDeclaration GetLicenseDeclaration()
    {
        if (!string.IsNullOrWhiteSpace(this.License))
        {
            // The license string is passed whole, e.g. "MIT OR Apache-2.0" becomes one entry
            // rather than being split.
            return new Privobex.AlreFen.Licenses.PackageLicenseDeclaration.Spdx([this.License]);
        }
        else if (!string.IsNullOrWhiteSpace(this.LicenseFile))
        {
            if (this.LicenseFile.StartsWith("http://") || this.LicenseFile.StartsWith("https://"))
                return new Privobex.AlreFen.Licenses.PackageLicenseDeclaration.Url(this.LicenseFile);
            else
                return new Privobex.AlreFen.Licenses.PackageLicenseDeclaration.File(this.LicenseFile);
        }
        else
        {
            return new Privobex.AlreFen.Licenses.PackageLicenseDeclaration.None();
        }
    }

    /// <summary>
    /// Decodes the bytes with PrivobexLib.UTF8Encoding, the encoding also used for tar entry names,
    /// then builds the TOML model with Tomlyn.
    /// </summary>
    private static CargoMetadata ParseToml(byte[] toml)
    {
        var text = PrivobexLib.UTF8Encoding.GetString(toml);
        var table = Toml.ToModel(text);
        return new CargoMetadata(table);
    }

    /// <summary>
    /// Rebuilds metadata from the manifest bytes stored with a package version, so the result
    /// carries TOML fields only and nothing from the index or API JSON.
    /// </summary>
    public static CargoMetadata ReadMetadataFromDataRow(Data.IPackageVersionTable row)
    {
        return ParseToml(row.Manifest_Bytes);
    }
    /// <summary>
    /// Turns one key/value pair of a dependency section into CargoDependency objects. A string
    /// value is a version requirement, e.g. serde = "1.0" gives name serde and version 1.0. A table
    /// with dependencies or dev-dependencies is a target entry whose key becomes Target. Any other
    /// table is a detailed dependency whose fields map to the init-only properties, with rev stored
    /// as Revision.
    /// </summary>
    private static IEnumerable<CargoDependency> parseDependency(KeyValuePair<string, object> dependency)
    {
        if (dependency.Value is TomlTable d)
        {
            // For a target entry the output holds the inner dependencies first, then the
            // dev-dependencies, each in table order.
            if (d.ContainsKey("dependencies") || d.ContainsKey("dev-dependencies"))
            {
                var output = new List<CargoDependency>();
                // The is { } pattern skips an absent section, so an entry holding only
                // dev-dependencies still works.
                if (d.GetTable("dependencies") is { } dependencies)
                {
                    foreach (var item in dependencies)
                    {
                        if (item.Value is TomlTable t)
                        {
                            // An inner table needs a version string; target takes the outer key,
                            // e.g. cfg(windows).
                            output.Add(new CargoDependency(
                                name: item.Key,
                                version: t.GetProperty<string>("version"),
                                optional: t.GetBoolProperty("optional"),
                                package: t.GetNullableProperty<string>("package"),
                                target: dependency.Key,
                                dependency: "Dependencies"
                            )
                            {
                                DefaultFeatures = t.GetNullableBoolProperty("default-features"),
                                Features = t.GetArrayProperty<string>("features"),
                                Workspace = t.GetNullableBoolProperty("workspace"),
                                Registry = t.GetNullableProperty<string>("registry"),
                                Path = t.GetNullableProperty<string>("path"),
                                Git = t.GetNullableProperty<string>("git"),
                                Branch = t.GetNullableProperty<string>("branch"),
                                Tag = t.GetNullableProperty<string>("tag"),
                                Revision = t.GetNullableProperty<string>("rev"),
                            });
                        }
                        else
                        {
                            // A non-table inner value is taken as the version with optional false
                            // and no package; a value that is not a string makes the cast throw
                            // InvalidCastException.
                            output.Add(new CargoDependency(
                                name: item.Key,
                                version: (string)item.Value,
                                optional: false,
                                package: null,
                                target: dependency.Key,
                                dependency: "Dependencies"
                            ));
                        }
                    }
                }
                // Same mapping as the dependencies block above, labelled "Dev Dependencies".
                if (d.GetTable("dev-dependencies") is { } devDependencies)
                {
                    foreach (var item in devDependencies)
                    {
                        if (item.Value is TomlTable t)
                        {
                            output.Add(new CargoDependency(
                                name: item.Key,
                                version: t.GetProperty<string>("version"),
                                optional: t.GetBoolProperty("optional"),
                                package: t.GetNullableProperty<string>("package"),
                                target: dependency.Key,
                                dependency: "Dev Dependencies"
                            )
                            {
                                DefaultFeatures = t.GetNullableBoolProperty("default-features"),
                                Features = t.GetArrayProperty<string>("features"),
                                Workspace = t.GetNullableBoolProperty("workspace"),
                                Registry = t.GetNullableProperty<string>("registry"),
                                Path = t.GetNullableProperty<string>("path"),
                                Git = t.GetNullableProperty<string>("git"),
                                Branch = t.GetNullableProperty<string>("branch"),
                                Tag = t.GetNullableProperty<string>("tag"),
                                Revision = t.GetNullableProperty<string>("rev"),
                            });
                        }
                        else
                        {
                            output.Add(new CargoDependency(
                                name: item.Key,
                                version: (string)item.Value,
                                optional: false,
                                package: null,
                                target: dependency.Key,
                                dependency: "Dev Dependencies"
                            ));
                        }
                    }
                }

                // Empty when neither section holds entries.
                return output;
            }
            else
            {
                // Target and Dependency stay null here, since the entry's section is known only to
                // the caller.
                return [new CargoDependency(
                    name: dependency.Key,
                    version: d.GetProperty<string>("version"),
                    optional: d.GetBoolProperty("optional"),
                    package: d.GetNullableProperty<string>("package")
                )
                {
                    DefaultFeatures = d.GetNullableBoolProperty("default-features"),
                    Features = d.GetArrayProperty<string>("features"),
                    Workspace = d.GetNullableBoolProperty("workspace"),
                    Registry = d.GetNullableProperty<string>("registry"),
                    Path = d.GetNullableProperty<string>("path"),
                    Git = d.GetNullableProperty<string>("git"),
                    Branch = d.GetNullableProperty<string>("branch"),
                    Tag = d.GetNullableProperty<string>("tag"),
                    Revision = d.GetNullableProperty<string>("rev"),
                }];
            }
        }
        else
        {
            // A bare value must be a string; the cast throws InvalidCastException for other TOML
            // types, such as integers.
            return [new CargoDependency(
                name: dependency.Key,
                version: (string)dependency.Value
            )];
        }
    }
}
