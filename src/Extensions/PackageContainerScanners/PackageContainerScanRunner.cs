/*
 * Runs a loop until its token is cancelled. Each pass calls ScanAllAsync and then waits the
 * configured throttle. ScanAllAsync handles one stored scanner row at a time. It restores the
 * scanner from its persisted XML, runs it, and writes the packages and containers it found. It
 * then always records a scan status for that row.
 */
using Privobex.Diagnostics;
using Privobex.AlreFen.Data;
using Privobex.Extensibility.PackageContainerScanners;
using Privobex.Serialization;

namespace Privobex.AlreFen.Extensions.PackageContainerScanners;

/// <summary>
/// Runs every stored package/container scanner each Service.PackageContainerScannerThrottle minutes and records what it
/// found: the packages in use per server, the containers, and the scanner's last scan (status S, or E with the error).
/// </summary>
public static class PackageContainerScanRunner
{
    public static async Task RunAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // When API and jobs are disabled, the scan is skipped, but the delay still runs,
                // so the setting is checked again every interval.
                if (!AlreFenConfig.Service.DisableApiAndJobs)
                    await ScanAllAsync(cancellationToken);

                // A throttle of zero or less is raised to one minute, so the loop cannot spin
                // without waiting.
                await Task.Delay(TimeSpan.FromMinutes(Math.Max(1, AlreFenConfig.Service.PackageContainerScannerThrottle)), cancellationToken);
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
        }
    }

    public static async Task ScanAllAsync(CancellationToken cancellationToken)
    {
        foreach (var row in await DB.PackageContainerScanners_GetScannersAsync())
        {
            var errors = new List<string>();
            try
            {
                var scanner = Persistence.DeserializeFromPersistedObjectXml<PackageContainerScanner>(row.Configuration_Xml);
                // Only messages at Error level or above are collected. Each one makes the row's
                // status E, even when the scan returns results.
                scanner.MessageLogged += (_, e) => { if (e.Level >= MessageLevel.Error) errors.Add(e.Message); };
                var results = await scanner.ScanAsync(cancellationToken);
                // A null result records no usage, and the row still gets status S if nothing was
                // logged as an error.
                if (results != null)
                {
                    await DB.PackageUsage_RecordPackagesAsync(row.PackageContainerScanner_Id, results.Packages.Select(p => new TableTypes.PackageUsageEntry
                    {
                        Server_Name = p.Server,
                        PackageVersion_Id = new PackageVersionId(new PackageNameId(p.Type, p.Name, p.GroupId), p.Version).EnsureDatabaseId().Id!.Value,
                        Details_Url = p.DetailsUrl,
                        Installed_Date = p.Installed?.UtcDateTime
                    }).ToList());
                    await DB.ContainerUsage_RecordContainersAsync(row.PackageContainerScanner_Id, results.Containers.Select(c => new TableTypes.ContainerUsageEntry
                    {
                        Server_Name = c.Server,
                        Container_Name = c.Name,
                        Image_Id = c.ImageId,
                        Details_Url = c.DetailsUrl,
                        ContainerStatus_Code = c.State?.ToString()!,
                        Created_Date = c.Created?.UtcDateTime ?? DateTime.UtcNow
                    }).ToList());
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation is not caught here, so it leaves the loop before the status update.
                // Any other failure becomes one more error line for this row.
                errors.Add(ex.Message);
            }
            await DB.PackageContainerScanners_UpdateScanInfoAsync(row.PackageContainerScanner_Id, DateTime.UtcNow, errors.Count == 0 ? "S" : "E", errors.Count == 0 ? null : string.Join(Environment.NewLine, errors));
        }
    }
}
