using System.Collections.Generic;
using System.Linq;

namespace Privobex.Extensibility.PackageContainerScanners;

/// <summary>
/// Results that are returned by a package container scanner.
/// </summary>
public sealed class ScannerResults
{
    /// <summary>
    /// Null arguments become empty sequences, so Packages and Containers are never null. The
    /// sequences are stored as given and enumerated later by the consumer.
    /// </summary>
    public ScannerResults(IEnumerable<PackageUsageData>? packages, IEnumerable<ContainerUsageData>? containers)
    {
        this.Packages = packages ?? Enumerable.Empty<PackageUsageData>();
        this.Containers = containers ?? Enumerable.Empty<ContainerUsageData>();
    }
    public ScannerResults(IEnumerable<PackageUsageData>? packages)
        : this(packages, null) { }
    public ScannerResults(IEnumerable<ContainerUsageData>? containers)
        : this(null, containers) { }
    public ScannerResults()
        : this(null, null) { }

    /// <summary>
    /// Packages found during the scan.
    /// </summary>
    public IEnumerable<PackageUsageData> Packages { get; }
    /// <summary>
    /// Containers found during the scan.
    /// </summary>
    public IEnumerable<ContainerUsageData> Containers { get; }
}
