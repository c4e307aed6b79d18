using System.IO;
using System.Threading.Tasks;
using Privobex.IO;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Extensibility.PackageStores;

namespace Privobex.AlreFen.Feeds.Pypi;

/// <summary>
/// Supplies only the size and MD5 for checking a stored Python file; the other hashes are null.
/// </summary>
internal sealed class PypiFeedVerificationPackageData : FeedVerificationPackageData
{
    private readonly PypiPackages package;

    public PypiFeedVerificationPackageData(PypiPackages package)
    {
        this.package = package;
    }

    /// <summary>
    /// The store id is keyed by name, version text and the rest of the file name as its file type, since a
    /// release may hold several files.
    /// </summary>
    public override PackageStorePackageId PackageId => new(null, this.package.Package_Name, this.package.Version_Text, fileType: this.package.File_Name[(this.package.Package_Name + "-" + this.package.Version_Text).Length..]);
    public override long? Size => package.Package_Size;
    public override byte[] MD5 => this.package.MD5Hash_Bytes;
    public override byte[] SHA1 => null;
    public override byte[] SHA256 => null;
    public override byte[] SHA512 => null;

    /// <summary>
    /// Does nothing, so no check is made that the stream matches the package id.
    /// </summary>
    public override Task ValidatePackageIdAsync(Stream packageStream) => PrivobexLib.NullTask;

    public override string ToString() => this.package.File_Name;
}
