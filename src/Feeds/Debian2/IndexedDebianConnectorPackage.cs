/*
 * Immutable record holding one package's name, version, raw control bytes, component, architecture
 * and file name.
 */
namespace Privobex.AlreFen.Feeds.Debian2;

internal sealed record IndexedDebianConnectorPackage(
    string Name,
    string Version,
    byte[] Control,
    string Component,
    string Arch,
    string Filename
);
