/*
 * Stores npm package tarballs for a feed, writing each under a per-feed folder keyed by name and
 * version and recording its metadata and SHA-1 hash in the database. After each store, the feed's
 * "latest" tag is moved to the highest stored version. The bulk method installs every .tgz below a
 * folder and then tries to delete it. The input stream must be seekable, since it is rewound
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Npm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.AlreFen.Npm
{
    public static class NpmPackageInstaller
    {
        public static void InstallPackage(int feedId, Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            var packageJson = NpmPackage.ReadMetadata(stream);
            var name = (string)packageJson.Property("name");
            var version = NpmVersion.Parse((string)packageJson.Property("version"));

            // Name and version travel as separate arguments, so they are stripped from the stored
            // metadata blob.
            packageJson.Remove("name");
            packageJson.Remove("version");
            byte[] metadataJson;
            using (var memoryStream = new MemoryStream())
            {
                using (var streamWriter = new StreamWriter(memoryStream, new UTF8Encoding(false)))
                using (var jsonWriter = new JsonTextWriter(streamWriter) { Formatting = Formatting.None })
                {
                    packageJson.WriteTo(jsonWriter);
                }
                metadataJson = memoryStream.ToArray();
            }
            var directory = Path.Combine(AlreFenConfig.NpmPackagesLibrary, "F" + feedId);
            Directory.CreateDirectory(directory);
            var packageDirectory = Path.Combine(directory, name, version.ToString());
            // The trailing separator makes the prefix test exact: for feed folder "F1", a name
            // like "../F10" resolves to ".../F10/..." and would pass a bare "F1" prefix check, but
            // fails against "F1\".
            var feedRoot = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(packageDirectory).StartsWith(feedRoot, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Invalid package name: " + name);
            Directory.CreateDirectory(packageDirectory);

            var packageFile = Path.Combine(packageDirectory, "package.tgz");
            using (var fileStream = File.Create(packageFile))
            {
                // Reading the metadata moved the stream position, so it is rewound before copying.
                stream.Position = 0;
                stream.CopyTo(fileStream);
            }

            byte[] hash;
            using (var sha1 = new SHA1Managed())
            {
                // Rewound again so the hash covers the whole tarball.
                stream.Position = 0;
                hash = sha1.ComputeHash(stream);
            }

            StoredProcs.NpmPackages_CreateOrUpdatePackage(feedId, name, version.ToString(), metadataJson, (DateTime?)DateTime.UtcNow, null, hash).Execute();

            // The latest version is the maximum of all stored versions, so uploading an older
            // version leaves "latest" unchanged.
            var latestVersion = StoredProcs.NpmPackages_GetPackage(feedId, name).Execute().NpmPackageVersions
                .Select(v => NpmVersion.Parse(v.Version_Text))
                .Max();

            StoredProcs.NpmFeeds_SetTagVersion(feedId, name, "latest", latestVersion.ToString()).Execute();
        }
        public static void InstallPackages(int feedId, string directory)
        {
            if (string.IsNullOrWhiteSpace(directory)) throw new ArgumentNullException("directory");

            foreach (var file in Directory.EnumerateFiles(directory, "*.tgz", SearchOption.AllDirectories))
            {
                // FileShare.Delete lets the file be deleted below while this handle is still open.
                using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
                {
                    InstallPackage(feedId, fileStream);
                    // An exception from InstallPackage ends the loop and leaves the file in place.
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        /* ignore errors coming from here */
                    }
                }
            }
        }
    }
}
