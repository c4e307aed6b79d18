/*
 * Immutable value naming a package by name, version, architecture and location, compared by value.
 */
namespace Privobex.AlreFen.Feeds.Rpm.Xml;

public readonly record struct RpmPackageId(string Name, string Version, string Arch, string Location);
