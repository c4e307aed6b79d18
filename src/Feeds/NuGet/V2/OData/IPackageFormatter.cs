using System.Collections.Generic;
using System.IO;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData;

/// <summary>
/// Writes NuGet V2 packages to a TextWriter as a whole query, a single property, or one package.
/// The in modifier makes it contravariant, so a formatter for NuGetPackageV2 can stand in for one
/// over any derived package type.
/// </summary>
public interface IPackageFormatter<in TPackage> where TPackage : NuGetPackageV2
{
    void WriteQuery(ISequenceSubset<TPackage> packages, TextWriter writer, string methodName, string baseUrl, string feedName, InlineCountMode inlineCountMode, ISet<string> select);
    void WriteProperty(ISequenceSubset<TPackage> packages, TextWriter writer, string baseUrl, string feedName, string propertyName);
    void WritePackage(TPackage package, TextWriter writer, string baseUrl, string feedName, ISet<string> select);
}
