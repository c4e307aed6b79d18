/*
 * Declares how a package type is written as text for an OData feed: a whole query result, one
 * named property across a package subset, or a single package.
 */
using Privobex.NuGet.Packages;
using System.Collections.Generic;
using System.IO;

namespace Privobex.AlreFen.OData
{
    public interface IPackageFormatter<in TPackage>
        where TPackage : NuGetPackage
    {
        void WriteQuery(ISequenceSubset<TPackage> packages, TextWriter writer, string methodName, string baseUrl, string feedName, InlineCountMode inlineCountMode, ISet<string> select);
        void WriteProperty(ISequenceSubset<TPackage> packages, TextWriter writer, string baseUrl, string feedName, string propertyName);
        void WritePackage(TPackage package, TextWriter writer, string baseUrl, string feedName, ISet<string> select);
    }
}
