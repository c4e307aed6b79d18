// Stand-in for the maker's SDK: Privobex.Extensibility extension manager (PrivobexExtensionsManager, ExtensionsManagerConfiguration, ExtensionComponent, PrivobexExtension, AppliesToAttribute; written from their callers in src/).
using System.Reflection;

namespace Privobex.Extensibility;

[Flags]
public enum TargetProducts
{
    None = 0,
    AlreFen = 1
}

public enum PrivobexProduct
{
    AlreFen = TargetProducts.AlreFen
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false)]
public sealed class AppliesToAttribute(PrivobexProduct products) : Attribute
{
    public TargetProducts Products { get; } = (TargetProducts)products;
}

public enum ExtensionComponentFilterOptions
{
    None = 0
}

/// <summary>
/// A concrete class found in a scanned assembly that derives from one of the extensible types.
/// </summary>
public sealed class ExtensionComponent(Type componentType, Type baseType, PrivobexExtension? extension)
{
    public Type ComponentType { get; } = componentType;
    public Type ExtensibleType { get; } = baseType;
    public PrivobexExtension? Extension { get; } = extension;
    public override string ToString() => this.ComponentType.FullName ?? this.ComponentType.Name;
}

public sealed class ExtensionLoadResult
{
    public bool Loaded { get; init; }
    public Exception[] LoadExceptions { get; init; } = [];
}

/// <summary>
/// An extension package found in one of the extension paths.
/// </summary>
public sealed class PrivobexExtension
{
    public required string Name { get; init; }
    public required Version Version { get; init; }
    public required string Path { get; init; }
    public required ExtensionLoadResult LoadResult { get; init; }
}

public sealed class ExtensionsManagerConfiguration
{
    public Assembly? Core { get; init; }
    public string[] RedirectedAssemblyNames { get; init; } = [];
    public string? ExtensionsPath { get; init; }
    public string? ExtensionsTempPath { get; init; }
    public string? BuiltInExtensionsPath { get; init; }
    public string[] FileExtensions { get; init; } = [];
    public Version MinimumExtensionVersion { get; init; } = new();
    public Func<ExtensionComponent, bool>? ComponentFilter { get; init; }
    public Type[] ExtensibleTypes { get; init; } = [];
}

/// <summary>
/// Finds, by reflection, the components of the core assemblies. Extension packages found in the
/// extension paths are listed, but this stand-in loads none of them, so each reports a load
/// error.
/// </summary>
public sealed class PrivobexExtensionsManager(ExtensionsManagerConfiguration configuration)
{
    private readonly object sync = new();
    private string[] coreAssemblyNames = [];
    private List<ExtensionComponent> components = [];
    private List<PrivobexExtension> extensions = [];

    public void Initialize(string[] coreAssemblyNames)
    {
        this.coreAssemblyNames = coreAssemblyNames ?? [];
        this.Reload();
    }

    public void Reload()
    {
        var found = new List<ExtensionComponent>();
        foreach (var name in this.coreAssemblyNames)
        {
            var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
                ?? Assembly.Load(new AssemblyName(name));
            found.AddRange(this.FindComponents(asm, null));
        }

        var packages = new List<PrivobexExtension>();
        foreach (var path in new[] { configuration.BuiltInExtensionsPath, configuration.ExtensionsPath })
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                continue;
            foreach (var file in Directory.EnumerateFiles(path).Where(f => configuration.FileExtensions.Contains(System.IO.Path.GetExtension(f), StringComparer.OrdinalIgnoreCase)))
            {
                packages.Add(new PrivobexExtension
                {
                    Name = System.IO.Path.GetFileNameWithoutExtension(file),
                    Version = new Version(0, 0),
                    Path = file,
                    LoadResult = new ExtensionLoadResult { Loaded = false, LoadExceptions = [new NotSupportedException("Extension packages are not loaded by this installation: " + file)] }
                });
            }
        }

        lock (this.sync)
        {
            this.components = found;
            this.extensions = packages;
        }
    }

    public bool IsExtensibleType(Type type) => configuration.ExtensibleTypes.Contains(type);

    public Type GetComponentBaseType(Type componentType)
    {
        ArgumentNullException.ThrowIfNull(componentType);
        return configuration.ExtensibleTypes.FirstOrDefault(t => t.IsAssignableFrom(componentType))
            ?? throw new ArgumentException($"{componentType.FullName} is not an extensible component type.");
    }

    public IEnumerable<PrivobexExtension> GetExtensions()
    {
        lock (this.sync)
            return [.. this.extensions];
    }

    public ExtensionComponent? GetComponent(Type componentType)
    {
        lock (this.sync)
            return this.components.FirstOrDefault(c => c.ComponentType == componentType);
    }

    public IEnumerable<ExtensionComponent> GetAllComponents(ExtensionComponentFilterOptions options = ExtensionComponentFilterOptions.None)
    {
        lock (this.sync)
            return [.. this.components];
    }

    public IEnumerable<ExtensionComponent> GetComponentsByBaseClass<TExtensible>(ExtensionComponentFilterOptions options = ExtensionComponentFilterOptions.None)
        => this.GetAllComponents(options).Where(c => typeof(TExtensible).IsAssignableFrom(c.ComponentType));

    private IEnumerable<ExtensionComponent> FindComponents(Assembly assembly, PrivobexExtension? extension)
    {
        Type[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            types = [.. ex.Types.OfType<Type>()];
        }

        foreach (var type in types)
        {
            if (!type.IsClass || type.IsAbstract || !type.IsPublic || type.ContainsGenericParameters)
                continue;
            var baseType = configuration.ExtensibleTypes.FirstOrDefault(t => t.IsAssignableFrom(type));
            if (baseType == null)
                continue;
            var component = new ExtensionComponent(type, baseType, extension);
            if (configuration.ComponentFilter?.Invoke(component) ?? true)
                yield return component;
        }
    }
}
