using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Privobex.Serialization;

namespace Privobex.AlreFen.Feeds.Apk;

/// <summary>
/// Indicates a package (which may be a proxy-only placeholder) from an upstream Apk connector.
/// </summary>
/// <param name="Name">Package name.</param>
/// <param name="Version">Package Version.</param>
/// <param name="Arch">The architecture type.</param>
/// <param name="PkgInfo">Raw package index entry bytes (those values are not parsed or decoded by AlreFen's APK connector).</param>
internal sealed record IndexedApkConnectorPackage(string Name, PackageVersion<ApkVersion> Version, string Arch, byte[] PkgInfo);
