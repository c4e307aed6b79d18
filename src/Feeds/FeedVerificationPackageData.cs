/*
 * Abstract description of a package to check: subclasses supply the id, an optional size, a text
 * form and a stream check, while every hash defaults to null unless overridden.
 */
using System.IO;
using System.Threading.Tasks;
using Privobex.AlreFen.Extensibility.PackageStores;

namespace Privobex.AlreFen.Feeds
{
    internal abstract class FeedVerificationPackageData
    {
        public abstract PackageStorePackageId PackageId { get; }
        public abstract long? Size { get; }

        public virtual byte[] MD5 => null;
        public virtual byte[] SHA1 => null;
        public virtual byte[] SHA256 => null;
        public virtual byte[] SHA512 => null;

        public abstract Task ValidatePackageIdAsync(Stream packageStream);
        public abstract override string ToString();
    }
}
