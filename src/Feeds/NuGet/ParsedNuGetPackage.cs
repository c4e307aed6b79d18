using System.IO.Compression;
using System.Xml.Linq;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Symbols;
using NP = global::NuGet.Packaging;

namespace Privobex.AlreFen.Feeds.NuGet;

/// <summary>
/// A .nupkg file read and checked with NuGet.Packaging: it must be a zip archive with a .nuspec manifest at its root
/// that names a package id and a version. Its target frameworks, source files (under src/) and the symbol files (.pdb)
/// it carries are read with it.
/// </summary>
public sealed class ParsedNuGetPackage
{
    private readonly XElement? symbols;

    private ParsedNuGetPackage(byte[] nuspec, string targetFrameworks, bool hasSourceFiles, XElement? symbols)
    {
        this.Nuspec = nuspec;
        this.TargetFrameworks = targetFrameworks;
        this.HasSourceFiles = hasSourceFiles;
        this.symbols = symbols;
    }

    /// <summary>
    /// The bytes of the package's .nuspec manifest, as stored in the package.
    /// </summary>
    public byte[] Nuspec { get; }
    public NuGetPackageMetadata Package => new(this.Nuspec);
    /// <summary>
    /// The short folder names of the frameworks the package supports (lib/, ref/, build/, ... folders and framework
    /// assemblies), separated by '|', e.g. "net8.0|netstandard2.0".
    /// </summary>
    public string TargetFrameworks { get; }
    public bool HasSourceFiles { get; }

    /// <summary>
    /// Reads the package from <paramref name="stream"/>, which stays open; throws <see cref="InvalidDataException"/>
    /// when it is not a valid package.
    /// </summary>
    public static ParsedNuGetPackage Read(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);

        try
        {
            using var reader = new NP.PackageArchiveReader(stream, leaveStreamOpen: true);

            using var nuspecStream = reader.GetNuspec();
            using var buffer = new MemoryStream();
            nuspecStream.CopyTo(buffer);

            // NuspecReader checks the manifest: it throws when id or version is missing or malformed.
            var nuspec = reader.NuspecReader;
            if (string.IsNullOrWhiteSpace(nuspec.GetId()))
                throw new InvalidDataException("The package manifest has no id.");
            _ = nuspec.GetVersion();

            var targetFrameworks = string.Join("|", reader.GetSupportedFrameworks().Select(f => f.GetShortFolderName()));
            var files = reader.GetFiles().ToList();
            var symbolFiles = new List<XElement>();
            foreach (var path in files.Where(f => f.EndsWith(".pdb", StringComparison.OrdinalIgnoreCase)))
            {
                // A file that is not a readable PDB is not a symbol file.
                using var pdbStream = reader.GetStream(path);
                IPdbFile pdb;
                try
                {
                    pdb = PdbFile.Read(pdbStream);
                }
                catch (InvalidDataException)
                {
                    continue;
                }
                using (pdb)
                    symbolFiles.Add(new XElement("SymbolFile", new XAttribute("Id", Convert.ToHexString(pdb.Id.AsSpan())), new XAttribute("Age", pdb.Age), new XAttribute("FileName", Path.GetFileName(path)), new XAttribute("Path", path)));
            }

            return new ParsedNuGetPackage(
                buffer.ToArray(),
                targetFrameworks,
                files.Any(f => f.StartsWith("src/", StringComparison.OrdinalIgnoreCase)),
                symbolFiles.Count > 0 ? new XElement("Symbols", symbolFiles) : null
            );
        }
        catch (Exception ex) when (ex is InvalidDataException or NP.Core.PackagingException or InvalidOperationException or ArgumentException or FormatException or System.Xml.XmlException)
        {
            throw new InvalidDataException("The file is not a valid NuGet package: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// The symbol files of the package as &lt;Symbols&gt; with one &lt;SymbolFile Id Age FileName Path&gt; each; null when
    /// it has none.
    /// </summary>
    public XElement? GetSymbolsXml() => this.symbols is null ? null : new XElement(this.symbols);
    /// <summary>
    /// The rows of <see cref="GetSymbolsXml"/> as NuGet_CreateOrUpdatePackageVersion takes them; null for null, which
    /// leaves the symbols recorded for the version (e.g. those of its .snupkg) as they are.
    /// </summary>
    public static IEnumerable<TableTypes.NuGetSymbolEntry>? GetSymbolEntries(XElement? symbolsXml)
    {
        return symbolsXml?.Elements("SymbolFile").Select(e => new TableTypes.NuGetSymbolEntry
        {
            Symbol_Id = Convert.FromHexString((string)e.Attribute("Id")!),
            Symbol_Age = (int)(uint)e.Attribute("Age")!,
            SymbolFileName_Text = (string)e.Attribute("FileName")!,
            Package_SymbolFilePath_Text = (string)e.Attribute("Path")!
        }).ToList();
    }

    public static explicit operator NuGetPackageMetadata(ParsedNuGetPackage package)
    {
        ArgumentNullException.ThrowIfNull(package);
        return new NuGetPackageMetadata(package.Nuspec);
    }
}
