/*
 * Immutable value-type record of a package's name, version and raw control bytes; equality
 * compares the byte array by reference.
 */
namespace Privobex.AlreFen.Feeds.Debian2;

internal readonly record struct IndexedPackageStanza(
    string Name,
    string Version,
    byte[] Control
);
