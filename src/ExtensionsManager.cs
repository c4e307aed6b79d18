/*
 * Exposes one process-wide extensions manager through static members that forward to it. The three
 * path fields are copied into the manager's configuration only when it is first built, so
 * SetEnvironmentConfiguration has to run before any other member; later calls do not change an
 * already built manager. The build sets the core assembly, redirected assembly names, package file
 * extensions, a minimum extension version, the extensible base types and a product filter, then
 * calls Initialize with two names before returning the manager.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.FileSystems;
using Privobex.Extensibility.PackageContainerScanners;
using Privobex.Extensibility.SecretStores;
using Privobex.Extensibility.UserDirectories;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Web.Handlers;

namespace Privobex.AlreFen;

/// <summary>
/// Static front for one lazily built PrivobexExtensionsManager; every member except
/// SetEnvironmentConfiguration forces that build on first use.
/// </summary>
public static class ExtensionsManager
{
    /// <summary>
    /// Each path stays null until SetEnvironmentConfiguration runs and is read only once, inside
    /// InitializeExtensionsManager.
    /// </summary>
    private static string? ExtensionsPath;
    private static string? ExtensionsTempPath;
    private static string? BuiltInExtensionsPath;

    /// <summary>
    /// Only stores the paths and does not build the manager.
    /// </summary>
    public static void SetEnvironmentConfiguration(string? extensionsPath, string? extensionsTempPath, string? builtInExtensionsPath)
    {
        ExtensionsPath = extensionsPath;
        ExtensionsTempPath = extensionsTempPath;
        BuiltInExtensionsPath = builtInExtensionsPath;
    }

    /// <summary>
    /// Returns the async side of the lazy manager, whose second factory runs the same builder
    /// through Task.Factory.StartNew.
    /// </summary>
    public static Task WaitForInitializationAsync() => manager.ValueAsync;
    public static bool IsExtensibleType(Type type) => manager.Value.IsExtensibleType(type);
    public static Type GetComponentBaseType(Type componentType) => manager.Value.GetComponentBaseType(componentType);
    public static IEnumerable<PrivobexExtension> GetExtensions() => manager.Value.GetExtensions();
    public static ExtensionComponent? GetComponent(Type componentType) => manager.Value.GetComponent(componentType);
    public static IEnumerable<ExtensionComponent> GetAllComponents(ExtensionComponentFilterOptions options = ExtensionComponentFilterOptions.None)
    {
        return manager.Value.GetAllComponents(options);
    }
    public static IEnumerable<ExtensionComponent> GetComponentsByBaseClass<TExtensible>(ExtensionComponentFilterOptions options = ExtensionComponentFilterOptions.None)
    {
        return manager.Value.GetComponentsByBaseClass<TExtensible>(options);
    }
    /// <summary>
    /// Acts on the built instance, whose configuration already holds the path values copied at
    /// build time.
    /// </summary>
    public static void Reload() => manager.Value.Reload();

    /// <summary>
    /// Two factories are given: InitializeExtensionsManager directly for Value, and the same method
    /// started as a task for ValueAsync.
    /// </summary>
    private static readonly LazyAsync<PrivobexExtensionsManager> manager = new(InitializeExtensionsManager, () => Task.Factory.StartNew(InitializeExtensionsManager));

    private static PrivobexExtensionsManager InitializeExtensionsManager()
    {
        // ExtensibleTypes lists five base types, and ComponentFilter below is applied to each
        // component before it is kept.
        var manager = new PrivobexExtensionsManager(
            new ExtensionsManagerConfiguration
            {
                Core = typeof(AlreFenConfig).Assembly,
                RedirectedAssemblyNames = ["Privobex.SDK", "PrivobexLib", "Privobex.ExecutionEngine"],
                ExtensionsPath = ExtensionsPath,
                ExtensionsTempPath = ExtensionsTempPath,
                BuiltInExtensionsPath = BuiltInExtensionsPath,
                FileExtensions = [".upack", ".inedox"],
                MinimumExtensionVersion = new Version(3, 0, 0, 0),
                ComponentFilter = c =>
                {
                    var appliesTo = c.ComponentType.GetCustomAttribute<AppliesToAttribute>();
                    // A component with no AppliesTo attribute is always kept; one that has it is
                    // kept only when its Products flags include AlreFen.
                    return appliesTo == null || (appliesTo.Products & TargetProducts.AlreFen) == TargetProducts.AlreFen;
                },
                ExtensibleTypes = [typeof(FileSystem), typeof(UserDirectory), typeof(SecureCredentials), typeof(VariableFunction), typeof(PackageContainerScanner)]
            }
        );
        // Initialize is called after construction, and the manager is returned only after it
        // finishes.
        manager.Initialize(["AlreFenCoreEx", "Privobex.SDK"]);
        return manager;
    }
}
