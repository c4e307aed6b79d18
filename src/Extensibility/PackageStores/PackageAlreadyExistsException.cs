/*
 * Carries the identity of a package that could not be stored because that id and version already
 * exist. Every constructor records the id, version and symbol-mismatch flag, and the serialization
 * constructor reads them back under the same keys that GetObjectData writes.
 */
using System;
using System.Runtime.Serialization;

namespace Privobex.AlreFen.Extensibility.PackageStores
{
    [Serializable]
    public class PackageAlreadyExistsException : Exception
    {
        /// <summary>
        /// No message goes to the base class here, but Message is overridden, so callers still see
        /// a full sentence.
        /// </summary>
        public PackageAlreadyExistsException(string packageId, string packageVersion, bool symbolMismatch) 
        { 
            this.PackageId = packageId;
            this.PackageVersion = packageVersion;
            this.PackageSymbolMismatch = symbolMismatch;
        }

        public PackageAlreadyExistsException(string packageId, string packageVersion)
            : this(packageId, packageVersion, false)
        {
        }

        public PackageAlreadyExistsException(string packageId, string packageVersion, bool symbolMismatch, string message)
            : base(message) 
        {
            this.PackageId = packageId;
            this.PackageVersion = packageVersion;
            this.PackageSymbolMismatch = symbolMismatch;
        }

        public PackageAlreadyExistsException(string packageId, string packageVersion, bool symbolMismatch, string message, Exception inner) 
            : base(message, inner) 
        {
            this.PackageId = packageId;
            this.PackageVersion = packageVersion;
            this.PackageSymbolMismatch = symbolMismatch;
        }

        /// <summary>
        /// The keys read here must match the nameof keys written in GetObjectData, or
        /// deserialization throws on a missing entry.
        /// </summary>
        protected PackageAlreadyExistsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.PackageId = info.GetString("PackageId");
            this.PackageVersion = info.GetString("PackageVersion");
            this.PackageSymbolMismatch = info.GetBoolean("PackageSymbolMismatch");
        }

        public string PackageId { get; }
        public string PackageVersion { get; }

        public bool PackageSymbolMismatch { get; }

        /// <summary>
        /// Any message passed to a constructor is ignored here, and the mismatch flag is not shown;
        /// for example, id "Foo" and version "1.0" give "The package Foo.1.0 already exists and
        /// ...".
        /// </summary>
        public override string Message => $"The package {this.PackageId}.{this.PackageVersion} already exists and the current user or service does not have the Feeds_OverwritePackage privilege.";

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(PackageId), this.PackageId);
            info.AddValue(nameof(PackageVersion), this.PackageVersion);
            info.AddValue(nameof(PackageSymbolMismatch), this.PackageSymbolMismatch);
            base.GetObjectData(info, context);
        }
    }
}
