/*
 * Lets a feed install packages given as a file name and stream, list the file extensions it
 * accepts, and choose an import order.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Privobex.Documentation;
using Privobex.AlreFen.Feeds;

#nullable enable

namespace Privobex.AlreFen.Feeds;

public interface IDropPathFeed
{
    IEnumerable<string> PackageFileExtensions { get; }

    Task InstallPackageAsync(string fileName, Stream packageStream, InstallPackageOptions options);

    /// <summary>
    /// By default the names come back in the order and sequence they were given, without sorting.
    /// </summary>
    IEnumerable<string> SortBeforeImport(IEnumerable<string> fileNames)
    {
        return fileNames;
    }
}
