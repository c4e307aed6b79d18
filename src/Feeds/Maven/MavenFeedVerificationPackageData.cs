/*
 * Describes one stored Maven artifact file for feed verification and checks an uploaded POM
 * against the stored coordinates. The identifier adds file name plus type to group, artifact and
 * version, and the size and hashes come from the row. Only files of type .pom are inspected; other
 * files pass the identity check without the stream being read.
 */
using System.Xml.Linq;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Extensibility.PackageStores;

namespace Privobex.AlreFen.Feeds.Maven;

internal sealed class MavenFeedVerificationPackageData : FeedVerificationPackageData
{
    public MavenFeedVerificationPackageData(MavenArtifactFiles_Extended f)
    {
        this.File = f;
    }
    private MavenArtifactFiles_Extended File { get; }

    public override PackageStorePackageId PackageId => new(this.File.GroupId_Text, this.File.ArtifactId_Text, this.File.Version_Text, this.File.FileName_Text + this.File.File_Type);
    public override long? Size => this.File.File_Size;
    public override byte[]? MD5 => this.File.File_MD5_Bytes;
    public override byte[]? SHA1 => this.File.File_SHA1_Bytes;
    public override byte[]? SHA256 => this.File.File_SHA256_Bytes;
    public override byte[]? SHA512 => this.File.File_SHA512_Bytes;

    public override string ToString() => $"{this.File.GroupId_Text}:{this.File.ArtifactId_Text} v{this.File.Version_Text} {this.File.FileName_Text}{this.File.File_Type}";

    public override Task ValidatePackageIdAsync(Stream packageStream)
    {
        // The type match ignores case, so a file typed .POM is still validated.
        if (!string.Equals(this.File.File_Type, ".pom", StringComparison.OrdinalIgnoreCase))
            return PrivobexLib.NullTask;

        XDocument pom;
        try
        {
            pom = XDocument.Load(packageStream);
        }
        catch (Exception ex)
        {
            // Any load failure, such as malformed XML, is rethrown as InvalidPackageException and
            // keeps the original as the inner exception.
            throw new InvalidPackageException("Invalid POM file.", ex);
        }

        // Elements are looked up in the root's own namespace, so POMs with and without a declared
        // namespace both resolve.
        XNamespace ns = pom.Root.Name.Namespace;
        // The parent element's groupId and version are passed as fallbacks to the root's own
        // values.
        string groupId = AH.CoalesceString(pom.Root.Element(ns + "groupId")?.Value, pom.Root.Element(ns + "parent")?.Element(ns + "groupId")?.Value);
        string artifactId = pom.Root.Element(ns + "artifactId").Value;
        string version = AH.CoalesceString(pom.Root.Element(ns + "version")?.Value, pom.Root.Element(ns + "parent")?.Element(ns + "version")?.Value);

        // All three comparisons ignore case, and each message reports the value found in the POM,
        // not the stored one.
        if (!string.Equals(this.File.GroupId_Text, groupId, StringComparison.OrdinalIgnoreCase))
            throw new InvalidPackageException("Expected group ID to be " + groupId);
        if (!string.Equals(this.File.ArtifactId_Text, artifactId, StringComparison.OrdinalIgnoreCase))
            throw new InvalidPackageException("Expected artifact ID to be " + artifactId);
        if (!string.Equals(this.File.Version_Text, version, StringComparison.OrdinalIgnoreCase))
            throw new InvalidPackageException("Expected version to be " + version);

        return PrivobexLib.NullTask;
    }
}
