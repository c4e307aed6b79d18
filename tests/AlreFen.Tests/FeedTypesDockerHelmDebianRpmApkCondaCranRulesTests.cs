/*
 * Unit tests for the format-level rules that the feed jobs rely on. They cover the ordering of
 * Debian, APK, RPM and CRAN versions, reading the ar container of a .deb, streams that check
 * length and hash, and the Conda manifest round trip through a data row. Each test builds its
 * inputs in memory. BuildDeb writes an ar archive by hand, with the control and data tars
 * compressed as gzip, as xz, or not at all, and the xz case runs an external xz process. The Conda
 * test borrows the tar builder from the feed tests.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Feeds;
using Privobex.AlreFen.Feeds.Apk;
using Privobex.AlreFen.Feeds.Conda;
using Privobex.AlreFen.Feeds.Cran;
using Privobex.AlreFen.Feeds.Debian;
using Privobex.AlreFen.Feeds.Debian2;
using Privobex.AlreFen.Feeds.Rpm;
using Xunit;

namespace AlreFen.Tests;

/// <summary>
/// The rules the Docker/Helm/Debian/RPM/APK/Conda/CRAN jobs rest on: version ordering, the .deb container,
/// verified downloads.
/// </summary>
public class FeedTypesDockerHelmDebianRpmApkCondaCranRulesTests
{
    /// <summary>
    /// Each pair follows dpkg ordering. A tilde sorts before the end of the string, so 1.0~rc1 &lt;
    /// 1.0. Digit runs compare as numbers, so 1.0.1 &lt; 1.10 and 0.9-9 &lt; 0.9-10. The epoch is
    /// compared first and a missing epoch counts as 0, so 9.9 &lt; 1:0.1.
    /// </summary>
    [Theory]
    [InlineData("1.0~rc1", "1.0")]
    [InlineData("1.0", "1.0-1")]
    [InlineData("1.0-1", "1.0-1ubuntu1")]
    [InlineData("1.0-1", "1.0+dfsg-1")]
    [InlineData("1.0.1", "1.10")]
    [InlineData("0.9-9", "0.9-10")]
    [InlineData("1:9.9", "2:0.1")]
    [InlineData("9.9", "1:0.1")]
    public void DebianVersions_OrderAsDpkg(string lower, string higher)
    {
        // Both version parsers are held to the same ordering, and the legacy type is also checked
        // with > so that both operators are covered.
        Assert.True(Debian2Version.Parse(lower) < Debian2Version.Parse(higher));
        Assert.True(DebianVersion.Parse(lower) < DebianVersion.Parse(higher));
        Assert.True(DebianVersion.Parse(higher) > DebianVersion.Parse(lower));
    }

    [Fact]
    public void DebianVersions_EqualForms()
    {
        // An explicit zero epoch equals no epoch.
        Assert.Equal(Debian2Version.Parse("0:1.0-1"), Debian2Version.Parse("1.0-1"));
        // Numeric parts compare by value, so 1.01 equals 1.1.
        Assert.Equal(DebianVersion.Parse("1.01"), DebianVersion.Parse("1.1"));
        // A version that starts with a letter must fail TryParse rather than throw.
        Assert.False(Debian2Version.TryParse("a1.0", out _));
        // ToString must give back the input text unchanged, including the epoch, revision and
        // tilde part.
        Assert.Equal("1:2.10-3~bpo1", DebianVersion.Parse("1:2.10-3~bpo1").ToString());
    }

    /// <summary>
    /// The expected APK order puts _alpha below _rc, any suffix below the plain release, and a -r
    /// revision above it. 1.2.4 &lt; 1.10 because 4 &lt; 10 numerically.
    /// </summary>
    [Theory]
    [InlineData("1.2.3_alpha", "1.2.3_rc1")]
    [InlineData("1.2.3_rc1", "1.2.3")]
    [InlineData("1.2.3", "1.2.3-r1")]
    [InlineData("1.2.4", "1.10")]
    public void ApkVersions_Order(string lower, string higher) => Assert.True(ApkVersion.Parse(lower) < ApkVersion.Parse(higher));

    [Fact]
    public void RpmVersions_EpochOrdersFirst()
    {
        // Epoch 1 beats epoch 0 even though 1.0 < 2.0. Releases compare numerically, so 2 < 10.
        // ToUniqueString writes the epoch as a prefix.
        Assert.True(new FullRpmVersion("1.0", "1", 1).CompareTo(new FullRpmVersion("2.0", "1", 0)) > 0);
        Assert.True(new FullRpmVersion("1.0", "2").CompareTo(new FullRpmVersion("1.0", "10")) < 0);
        Assert.Equal("1:1.0-1", new FullRpmVersion("1.0", "1", 1).ToUniqueString());
    }

    [Fact]
    public void RpmVersions_NumericSegmentOrdersAboveAlphabetic()
    {
        // When one version has a digit segment and the other has letters at the same position, the
        // digits rank higher. Both directions are checked so the comparison stays antisymmetric.
        Assert.True(new FullRpmVersion("1.0.1", "1").CompareTo(new FullRpmVersion("1.0.beta", "1")) > 0);
        Assert.True(new FullRpmVersion("1.0.beta", "1").CompareTo(new FullRpmVersion("1.0.1", "1")) < 0);
    }

    [Fact]
    public void CranVersions_Order()
    {
        // The part after '-' compares numerically (2 < 10), and a higher leading part decides the
        // order whatever follows it.
        Assert.True(CranVersion.Parse("1.0-2") < CranVersion.Parse("1.0-10"));
        Assert.True(CranVersion.Parse("0.9.9") < CranVersion.Parse("1.0"));
    }

    /// <summary>
    /// An empty string means uncompressed members named control.tar and data.tar. The xz case needs
    /// an xz executable on the PATH.
    /// </summary>
    [Theory]
    [InlineData("gz")]
    [InlineData("xz")]
    [InlineData("")]
    public void ArReader_ReadsControlAndData(string compression)
    {
        using var deb = BuildDeb("Package: hello3\nVersion: 1.0-1\nArchitecture: amd64\nDescription: hi\n", compression);
        // Read returns one reader for the data member and one for the control member, and both are
        // disposed below.
        var (data, control) = ArReader.Read(deb);
        using (data)
        using (control)
        {
            string? controlText = null;
            while (control.MoveToNextEntry())
            {
                // The control tar is scanned to its end, and only the ./control entry is kept.
                if (control.Entry.Key == "./control")
                {
                    using var r = new StreamReader(control.OpenEntryStream());
                    controlText = r.ReadToEnd();
                }
            }

            var names = new List<string>();
            while (data.MoveToNextEntry())
                names.Add(data.Entry.Key);

            // The control text is parsed as a single paragraph. Its fields are checked together
            // with the path of the only file in the data member.
            var fields = new DebianControlReader(new MemoryStream(Encoding.UTF8.GetBytes(controlText!))).Single;
            Assert.Equal("hello3", fields["Package"]);
            Assert.Equal("1.0-1", fields["Version"]);
            Assert.Contains("./usr/share/doc/hello3/README", names);
        }
    }

    /// <summary>
    /// Input that starts with a zip signature instead of the ar magic must throw
    /// InvalidDataException.
    /// </summary>
    [Fact]
    public void ArReader_RejectsOtherFiles() => Assert.Throws<InvalidDataException>(() => ArReader.Read(new MemoryStream(Encoding.ASCII.GetBytes("PK\u0003\u0004 not an ar archive"))));

    [Fact]
    public void HashVerificationStream_ChecksLengthAndHash()
    {
        var bytes = Encoding.ASCII.GetBytes("Packages content\n");
        // A matching length and SHA-256 must let a full copy finish without throwing.
        using (var ok = new HashVerificationStream(new MemoryStream(bytes), (bytes.Length, SHA256.HashData(bytes))))
            ok.CopyTo(Stream.Null);

        Assert.Throws<InvalidDataException>(() =>
        {
            // The expected digest here is SHA-512 of empty input, which cannot match these bytes,
            // so reading to the end must throw.
            using var bad = new HashVerificationStream(new MemoryStream(bytes), (bytes.Length, SHA512.HashData(Array.Empty<byte>())));
            bad.CopyTo(Stream.Null);
        });

        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, bytes);
        Assert.Throws<InvalidDataException>(() =>
        {
            // The expected length is one byte too large, so the check fails. The DeleteIfInvalid
            // option must then remove the file, which the assertion after the block confirms.
            using var cached = new HashVerificationStream(File.OpenRead(path), (bytes.Length + 1, SHA256.HashData(bytes)), new HashVerificationStream.DeleteIfInvalid(path));
            cached.CopyTo(Stream.Null);
        });
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void CondaManifest_StoredRowKeepsLinkScriptAndPrefixFlags()
    {
        var index = """{"name":"mycpkg","version":"1.0","build":"py_0","build_number":0,"subdir":"noarch"}""";
        // The tar holds a has_prefix line marked binary, an info/files entry under
        // etc/conda/activate.d, and a post-link script in bin. The test expects exactly those
        // three flags set and the pre-link and text-prefix flags clear.
        var tar = FeedTypesDockerHelmDebianRpmApkCondaCranTests.Packages.Tar(("info/index.json", Encoding.UTF8.GetBytes(index)),
            ("info/has_prefix", "/opt/prefix binary lib/x.so\n"u8.ToArray()), ("info/files", "etc/conda/activate.d/x.sh\n"u8.ToArray()), ("bin/.mycpkg-post-link.sh", []));
        var package = new MemoryStream();
        using (var bz = new SharpCompress.Compressors.BZip2.BZip2Stream(package, SharpCompress.Compressors.CompressionMode.Compress, false))
            bz.Write(tar);

        // The serialized manifest is placed in a row built in memory with the qualifier read from
        // the package. Reading it back must give the flags and the .tar.bz2 format of the
        // bz2-compressed input.
        var (read, serialized) = CondaPackageManifest.ReadAndParseMetadataFromPackage(new MemoryStream(package.ToArray()), new PackageInstallContext());
        var row = new Tables.CondaFeedPackageVersions_Extended { Feed_Name = "c", FeedType_Name = "Conda", Package_Name = "mycpkg", Package_Version = "1.0", PackageType_Name = "conda", Manifest_Bytes = serialized, Qualifier_Text = read.PUrl.Qualifier.ToString() };
        var stored = CondaPackageManifest.ReadMetadataFromDataRow(row);
        Assert.Equal((true, true, true, false, false), (stored.PostLink, stored.BinaryPrefix, stored.ActivateD, stored.PreLink, stored.TextPrefix));
        Assert.Equal((CondaArchiveFormat.TarBz2, ".tar.bz2"), (stored.Format, stored.Extension));
    }

    private static MemoryStream BuildDeb(string control, string compression)
    {
        // Writes GNU-format entries. Closing the writer at the end of the using block puts its
        // end-of-archive blocks into the buffer before ToArray.
        static byte[] Tar(params (string Name, string Text)[] files)
        {
            using var buffer = new MemoryStream();
            using (var tar = new TarWriter(buffer, TarEntryFormat.Gnu, leaveOpen: true))
            {
                foreach (var (name, text) in files)
                {
                    var entry = new GnuTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) };
                    tar.WriteEntry(entry);
                }
            }

            return buffer.ToArray();
        }
        byte[] Compress(byte[] tar)
        {
            if (compression == "gz")
            {
                using var o = new MemoryStream();
                using (var gz = new GZipStream(o, CompressionLevel.Fastest, leaveOpen: true))
                    gz.Write(tar);
                return o.ToArray();
            }
            if (compression == "xz")
            {
                // "xz -c" compresses standard input to standard output. Output is drained on a
                // separate task while the input is written, so a full pipe cannot block either
                // side, and the result is taken only after the process exits.
                var psi = new System.Diagnostics.ProcessStartInfo("xz", "-c") { RedirectStandardInput = true, RedirectStandardOutput = true };
                using var p = System.Diagnostics.Process.Start(psi)!;
                var read = Task.Run(() => { using var o = new MemoryStream(); p.StandardOutput.BaseStream.CopyTo(o); return o.ToArray(); });
                p.StandardInput.BaseStream.Write(tar);
                p.StandardInput.Close();
                p.WaitForExit();
                return read.Result;
            }
            return tar;
        }

        // For example, "gz" gives the member names control.tar.gz and data.tar.gz.
        var ext = compression.Length == 0 ? "" : "." + compression;
        var members = new (string Name, byte[] Data)[]
        {
            ("debian-binary", Encoding.ASCII.GetBytes("2.0\n")),
            ("control.tar" + ext, Compress(Tar(("./control", control)))),
            ("data.tar" + ext, Compress(Tar(("./usr/share/doc/hello3/README", "hi\n")))),
        };

        var deb = new MemoryStream();
        // The ar global magic must come first, ahead of all member headers.
        deb.Write("!<arch>\n"u8);
        foreach (var (name, data) in members)
        {
            // Each ar member header is 60 bytes of left-aligned text columns: name 16, mtime 12,
            // uid 6, gid 6, mode 8 and size 10, plus the two-byte terminator.
            deb.Write(Encoding.ASCII.GetBytes($"{name,-16}{0,-12}{0,-6}{0,-6}{"100644",-8}{data.Length,-10}`\n"));
            deb.Write(data);
            // ar members start on even offsets, so a member of odd length is followed by one
            // newline pad byte. For example, a 97-byte member is followed by 1 pad byte.
            if ((data.Length & 1) != 0)
                deb.WriteByte((byte)'\n');
        }

        // The stream is rewound so that ArReader starts at the magic.
        deb.Position = 0;
        return deb;
    }
}
