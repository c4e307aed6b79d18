/*
 * State of a scanned container, from Running (0) to Unhealthy (6).
 */
namespace Privobex.Extensibility.PackageContainerScanners;

public enum ContainerState
{
    Running = 0,
    Paused = 1,
    Restarting = 2,
    Dead = 3,
    Created = 4,
    Exited = 5,
    Unhealthy = 6
}
