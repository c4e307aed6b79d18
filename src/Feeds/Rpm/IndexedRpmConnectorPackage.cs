/*
 * Record pairing one RPM's name, version, arch and location with three byte buffers.
 */
namespace Privobex.AlreFen.Feeds.Rpm;

internal sealed record IndexedRpmConnectorPackage(string Name, PackageVersion<FullRpmVersion> Version, string Arch, string Location, byte[] Primary, byte[] Other, byte[] FileList);
