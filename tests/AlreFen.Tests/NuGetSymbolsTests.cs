/*
 * Tests how the NuGet feed handles debug symbols and the PDB reader beneath it. Helpers build
 * every input in memory. PortablePdb and WindowsPdb write a minimal PDB of each kind with a chosen
 * identity. Nupkg zips a .nuspec and the given files into a rewound stream, and Row fetches one
 * version's database row. The feed tests install packages through AddPackageAsync and then check
 * what the database and the feed's file system hold. The re-index test first strips a version's
 * record and deletes another version's file, so the run has something to restore and an orphan to
 * remove.
 */
using System.Collections.Immutable;
using System.IO.Compression;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Text;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Executions;
using Privobex.AlreFen.Feeds.NuGet;
using Privobex.AlreFen.Symbols;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// NuGet symbols: a .snupkg and a package with .pdb files installed into a feed whose symbol server takes
/// them, the symbols re-index run from its queued execution; then the PDB identity they rest on.
/// </summary>
[Collection("AlreFenCore")]
public class NuGetSymbolsTests
{
    /// <summary>
    /// One fixed identity shared by the legacy-symbol and reader checks. It is always compared
    /// through ToByteArray, which is the same 16-byte form that WindowsPdb copies into its info
    /// stream.
    /// </summary>
    private static readonly Guid PdbGuid = new("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0");

    /// <summary>A portable PDB with one document, made with System.Reflection.Metadata.</summary>
    private static byte[] PortablePdb(Guid guid)
    {
        // A single document row is enough for the reader to report a source file name. Its hash
        // algorithm, hash and language are all left at their defaults.
        var metadata = new MetadataBuilder();
        metadata.AddDocument(metadata.GetOrAddDocumentName("/src/Lib/Hello.cs"), metadata.GetOrAddGuid(default), default, metadata.GetOrAddGuid(default));
        // No assembly metadata comes with this PDB, so the type-system row counts are all zero.
        // The id provider ignores the content and returns the caller's Guid with a constant stamp,
        // which makes the PDB's id predictable.
        var pdb = new PortablePdbBuilder(metadata, ImmutableArray.Create(new int[MetadataTokens.TableCount]), default, _ => new BlobContentId(guid, 0x01020304));
        var blob = new BlobBuilder();
        pdb.Serialize(blob);
        return blob.ToArray();
    }

    /// <summary>
    /// A Windows PDB (MSF 7.00, 512-byte blocks): superblock, directory block list in block 3, directory in block 4,
    /// PDB info stream (age 7, with "/names" in its named stream map) in block 5, the "/names" string table in block 6.
    /// </summary>
    private static byte[] WindowsPdb(Guid guid, uint age, params string[] names)
    {
        // The file is seven 512-byte blocks, 3584 bytes in all. Block 0 is the superblock and
        // block 1 the free block map, which is named but left zero. Block 2 is not used; block 3
        // holds the directory block list, block 4 the directory, block 5 the info stream and block
        // 6 the string table.
        var data = new byte[7 * 512];
        // Writes the values as consecutive 32-bit words in BitConverter's byte order, 4 bytes
        // apart, starting at offset.
        void Put(int offset, params uint[] values)
        {
            for (int i = 0; i < values.Length; i++)
                BitConverter.GetBytes(values[i]).CopyTo(data, offset + 4 * i);
        }
        // The signature string is 32 bytes long, so the superblock fields that follow begin at
        // offset 32.
        Encoding.ASCII.GetBytes("Microsoft C/C++ MSF 7.00\r\n\u001aDS\0\0\0").CopyTo(data, 0);
        // The names are joined with NULs and wrapped in NULs. For "c:\src\a.cs" and "c:\src\b.cs"
        // this gives 1 + 11 + 1 + 11 + 1 = 25 bytes; with no names it is just 2.
        var strings = Encoding.UTF8.GetBytes("\0" + string.Join("\0", names) + "\0");
        // The info stream is 67 bytes long. That is 28 bytes of header (three words and the Guid),
        // the 4-byte name buffer length, "/names" with its NUL (7 bytes) and the seven words of
        // the named-stream table.
        var info = 28 + 4 + 7 + 4 * 7;
        // Superblock fields, in order: block size 512, free block map in block 1, 7 blocks, a
        // 24-byte directory, a zero word, and the directory block list in block 3.
        Put(32, 512, 1, 7, 4 * 6, 0, 3);
        Put(3 * 512, 4);
        // The directory is six words, 24 bytes as the superblock says. It records three streams
        // sized 0, 67 and 12 + string bytes, then block 5 for stream 1 and block 6 for stream 2.
        // Stream 0 is empty and takes no block.
        Put(4 * 512, 3, 0, (uint)info, (uint)(12 + strings.Length), 5, 6);
        // Info stream header: two fixed words, then the age at offset 8 and the Guid at 12 through
        // 27.
        Put(5 * 512, 20000404, 0x5F000000, age);
        guid.ToByteArray().CopyTo(data, 5 * 512 + 12);
        // The name buffer length of 7 matches "/names\0", which is written next at offset 32.
        Put(5 * 512 + 28, 7);
        Encoding.ASCII.GetBytes("/names\0").CopyTo(data, 5 * 512 + 32);
        // The named-stream table starts at offset 39 (32 + 7). It holds size 1, capacity 1, one
        // present-bit word set to 1 and no deleted words. Its one entry maps name offset 0
        // ("/names") to stream 2, the string table in block 6.
        Put(5 * 512 + 39, 1, 1, 1, 1, 0, 0, 2);
        // String table stream: a fixed first word, then 1, then the byte length of the names. The
        // names follow at +12, for a total of 12 + strings.Length as the directory records.
        Put(6 * 512, 0xEFFEEFFE, 1, (uint)strings.Length);
        strings.CopyTo(data, 6 * 512 + 12);
        return data;
    }

    /// <summary>
    /// Returns a zip positioned at 0, holding "{id}.nuspec" first and then the given files. Passing
    /// "SymbolsPackage" marks the package as a .snupkg here; null leaves packageTypes out.
    /// </summary>
    private static MemoryStream Nupkg(string id, string version, string? packageType, params (string Name, byte[] Data)[] files)
    {
        var ms = new MemoryStream();
        // leaveOpen is true so the MemoryStream outlives the archive, whose disposal writes the
        // zip's central directory.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            var types = packageType == null ? "" : $"""<packageTypes><packageType name="{packageType}" /></packageTypes>""";
            var nuspec = $"""<?xml version="1.0"?><package xmlns="http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd"><metadata><id>{id}</id><version>{version}</version><authors>me</authors><description>d</description>{types}</metadata></package>""";
            foreach (var (name, data) in files.Prepend(($"{id}.nuspec", Encoding.UTF8.GetBytes(nuspec))))
            {
                using var entry = zip.CreateEntry(name).Open();
                entry.Write(data);
            }
        }
        // The stream is rewound so the feed reads it from the start. Length and ToArray, which
        // callers also use, do not depend on Position.
        ms.Position = 0;
        return ms;
    }

    private static NuGetFeed NewFeed(SymbolServerSupport support)
        => NewFeed<NuGetFeed>("NuGet", new NuGetFeedConfig { SymbolServerSupport = support });

    /// <summary>
    /// Single throws when the version is missing or appears twice, so every call also checks that
    /// exactly one row exists.
    /// </summary>
    private static Tables.NuGetFeedPackageVersions_Extended Row(NuGetFeed feed, string version)
        => DB.NuGet_GetPackages(feed.FeedId).Single(r => r.Package_Version == version);

    [Fact]
    public async Task NuGet_SnupkgAndLegacySymbols_RecordedOnInstall_SymbolPackageDeletedWithVersion()
    {
        TestDatabase.InitCore();
        // A two-byte DLL entry. Its lib/net8.0 folder is what TargetFrameworks_Text reports.
        var dll = (Name: "lib/net8.0/Lib.dll", Data: new byte[] { 0x4D, 0x5A });
        var feed = NewFeed(SymbolServerSupport.Mixed);

        // legacy: .pdb and src/ inside the package
        await feed.AddPackageAsync(Nupkg("Sym.Lib", "2.0.0", null, dll, ("lib/net8.0/Lib.pdb", PortablePdb(PdbGuid)), ("src/Lib/Hello.cs", "class A {}"u8.ToArray())));
        // The portable PDB has age 1 and id PdbGuid. The symbol row pairs these with the file's
        // name and its path inside the package.
        var legacy = Row(feed, "2.0.0");
        Assert.True((bool)legacy.Symbols_Indicator);
        Assert.True((bool)legacy.Source_Indicator);
        Assert.Equal("net8.0", legacy.TargetFrameworks_Text);
        var symbol = Assert.Single(DB.NuGet_GetPackageSymbols(feed.FeedId, legacy.PackageVersion_Id));
        Assert.Equal(("Lib.pdb", "lib/net8.0/Lib.pdb", 1), (symbol.SymbolFileName_Text, symbol.Package_SymbolFilePath_Text, symbol.Symbol_Age));
        Assert.Equal(PdbGuid.ToByteArray(), symbol.Symbol_Id);

        // snupkg: stored beside its package, recorded as the version's symbol package
        await feed.AddPackageAsync(Nupkg("Sym.Lib", "1.0.0", null, dll));
        var snupkgPdb = Guid.NewGuid();
        var snupkg = Nupkg("Sym.Lib", "1.0.0", "SymbolsPackage", ("lib/net8.0/Lib.pdb", PortablePdb(snupkgPdb)));
        await feed.AddPackageAsync(snupkg);
        var package = Row(feed, "1.0.0");
        // Symbols that arrive in a separate symbol package leave the version's own
        // Symbols_Indicator false.
        Assert.False((bool)package.Symbols_Indicator);
        Assert.Equal(snupkg.Length, DB.NuGet_GetSymbolPackage(feed.FeedId, "Sym.Lib", "1.0.0")!.Package_Size);
        // The lookup asks for "lib.pdb" although the file is Lib.pdb, so the match on file name
        // ignores case.
        Assert.Equal("lib/net8.0/Lib.pdb", Assert.Single(DB.NuGet_GetMatchingSymbols(feed.FeedId, snupkgPdb.ToByteArray(), "lib.pdb", 1)).Package_SymbolFilePath_Text);
        Assert.True(await feed.FileSystem.FileExistsAsync("Sym.Lib/Sym.Lib.1.0.0.snupkg"));
        // Only two rows exist, 2.0.0 and 1.0.0; the .snupkg adds no package row of its own.
        Assert.Equal(2, DB.NuGet_GetPackages(feed.FeedId).Count);

        // Deleting the version takes its symbol package row, its .snupkg file and its symbol
        // records with it.
        await feed.DeletePackageAsync(package.GetPUrl());
        Assert.Null(DB.NuGet_GetSymbolPackage(feed.FeedId, "Sym.Lib", "1.0.0"));
        Assert.False(await feed.FileSystem.FileExistsAsync("Sym.Lib/Sym.Lib.1.0.0.snupkg"));
        Assert.Empty(DB.NuGet_GetMatchingSymbols(feed.FeedId, snupkgPdb.ToByteArray(), "Lib.pdb", 1));

        // a drop-path import takes a .snupkg after the package it belongs to
        var drop = Directory.CreateTempSubdirectory("nuget-drop").FullName;
        // The .snupkg is written into the folder before its package. The import, with its flag
        // true, still ends in status "S" with the symbol package recorded.
        File.WriteAllBytes(Path.Combine(drop, "Sym.Lib.4.0.0.snupkg"), Nupkg("Sym.Lib", "4.0.0", "SymbolsPackage", ("lib/net8.0/Lib.pdb", PortablePdb(snupkgPdb))).ToArray());
        File.WriteAllBytes(Path.Combine(drop, "Sym.Lib.4.0.0.nupkg"), Nupkg("Sym.Lib", "4.0.0", null, dll).ToArray());
        Assert.Equal("S", (await FeedTypesUniversalVsixBowerComposerCargoPubConanTerraformTests.ImportFromPathAsync(feed.FeedId, drop, true)).ExecutionStatus_Code);
        Assert.NotNull(DB.NuGet_GetSymbolPackage(feed.FeedId, "Sym.Lib", "4.0.0"));

        // a feed that takes no symbols refuses a .snupkg and records no legacy symbols
        var plain = NewFeed(SymbolServerSupport.Disabled);
        // With symbols Disabled, the .pdb inside the package is not recorded, but frameworks still
        // are, and a symbol package is refused with InvalidPackageException.
        await plain.AddPackageAsync(Nupkg("Sym.Lib", "2.0.0", null, dll, ("lib/net8.0/Lib.pdb", PortablePdb(PdbGuid))));
        Assert.False((bool)Row(plain, "2.0.0").Symbols_Indicator);
        Assert.Equal("net8.0", Row(plain, "2.0.0").TargetFrameworks_Text);
        await Assert.ThrowsAsync<InvalidPackageException>(() => plain.AddPackageAsync(Nupkg("Sym.Lib", "2.0.0", "SymbolsPackage")));
    }

    [Fact]
    public async Task ReIndexNuGetFeedSymbolsExecution_FromQueuedRow_RecordsSymbolsAndRemovesOrphans()
    {
        TestDatabase.InitCore();
        var feed = NewFeed(SymbolServerSupport.Legacy);
        await feed.AddPackageAsync(Nupkg("Sym.Lib", "3.0.0", null, ("lib/netstandard2.0/Lib.dll", [0x4D, 0x5A]), ("lib/netstandard2.0/Lib.pdb", PortablePdb(PdbGuid))));
        // 3.1.0 contains only its .nuspec.
        await feed.AddPackageAsync(Nupkg("Sym.Lib", "3.1.0", null));
        // Overwrites 3.0.0's record with no symbols, no source and an empty symbol list, so only
        // the re-index can bring them back.
        DB.NuGet_CreateOrUpdatePackageVersion(feed.FeedId, Row(feed, "3.0.0").PackageVersion_Id, false, false, null, new List<TableTypes.NuGetSymbolEntry>());
        // Deleting 3.1.0's file leaves a row with no package behind it, which is the orphan the
        // run is expected to remove.
        await feed.FileSystem.DeleteFileAsync("Sym.Lib/Sym.Lib.3.1.0.nupkg");

        var execution = new ReIndexNuGetFeedSymbolsExecution { FeedId = feed.FeedId, UseTransaction = true, LogEveryPackage = true, DeleteOrphanedRecords = true };
        var (run, entries) = await RunAsync(execution);

        Assert.Equal("W", run.ExecutionStatus_Code); // the orphan's warnings
        var log = entries.Select(e => e.Text).ToList();
        Assert.Contains("Found 2 packages.", log);
        Assert.Contains("Package Sym.Lib:3.0.0 has 1 symbol files but no source code.", log);
        Assert.Contains("Package Sym.Lib.3.1.0 removed from index.", log);
        // Only 3.0.0 remains, with its symbols and framework read again from its file.
        var row = Assert.Single(DB.NuGet_GetPackages(feed.FeedId));
        Assert.True((bool)row.Symbols_Indicator);
        Assert.Equal("netstandard2.0", row.TargetFrameworks_Text);
        Assert.Equal(PdbGuid.ToByteArray(), Assert.Single(DB.NuGet_GetPackageSymbols(feed.FeedId, row.PackageVersion_Id)).Symbol_Id);
    }

    [Fact]
    public void PdbFile_ReadsPortableAndWindowsIdentity()
    {
        // The portable PDB reports PdbGuid as Id, age 1 and the one document name added in
        // PortablePdb.
        using (var portable = PdbFile.Read(new MemoryStream(PortablePdb(PdbGuid))))
        {
            Assert.True(portable.IsPortable);
            Assert.Equal(PdbGuid.ToByteArray(), portable.Id.ToArray());
            Assert.Equal(1u, portable.Age);
            Assert.Equal(new[] { "/src/Lib/Hello.cs" }, portable.GetSourceFileNames());
        }

        // The Windows PDB reports the age and Guid from its info stream and the names from its
        // string table, in order. The empty entries around the names are not returned.
        using (var windows = PdbFile.Read(new MemoryStream(WindowsPdb(PdbGuid, 7, @"c:\src\a.cs", @"c:\src\b.cs"))))
        {
            Assert.False(windows.IsPortable);
            Assert.Equal(PdbGuid.ToByteArray(), windows.Id.ToArray());
            Assert.Equal(7u, windows.Age);
            Assert.Equal(new[] { @"c:\src\a.cs", @"c:\src\b.cs" }, windows.GetSourceFileNames());
        }

        // Nine bytes of text throw InvalidDataException. So does the PDB cut to 600 bytes, which
        // ends inside block 1, before the directory block list at offset 1536 that its superblock
        // points to.
        Assert.Throws<InvalidDataException>(() => PdbFile.Read(new MemoryStream("not a pdb"u8.ToArray())));
        Assert.Throws<InvalidDataException>(() => PdbFile.Read(new MemoryStream(WindowsPdb(PdbGuid, 7)[..600])));
    }

    [Fact]
    public void ParsedNuGetPackage_ReadsFrameworksSourcesAndSymbols()
    {
        // Two framework folders are present. A.pdb is a Windows PDB of age 3; Broken.pdb is three
        // bytes that do not read as a PDB.
        var package = ParsedNuGetPackage.Read(Nupkg("A", "1.0.0", null, ("lib/net8.0/A.dll", [1]), ("lib/netstandard2.0/A.dll", [1]), ("lib/net8.0/A.pdb", WindowsPdb(PdbGuid, 3)), ("lib/net8.0/Broken.pdb", [1, 2, 3])));
        // The framework folder names are joined with '|', net8.0 first.
        Assert.Equal("net8.0|netstandard2.0", package.TargetFrameworks);
        Assert.False(package.HasSourceFiles);
        // GetSymbolsXml gives the symbol list as XML and GetSymbolEntries reads it back; only
        // A.pdb is in it.
        var entry = Assert.Single(ParsedNuGetPackage.GetSymbolEntries(package.GetSymbolsXml())!); // a file that is not a PDB is no symbol file
        Assert.Equal((3, "A.pdb"), (entry.Symbol_Age, entry.SymbolFileName_Text));
        // A package with no .pdb gives null here, not an empty list.
        Assert.Null(ParsedNuGetPackage.Read(Nupkg("A", "1.0.0", null)).GetSymbolsXml());
    }
}
