/*
 * Downloads a Brotli-compressed JSON stream of license records and imports each one into the
 * database inside a single transaction. The web method only fetches the stream and hands it to the
 * stream method. That method decompresses the stream, reads records one at a time, hashes each
 * license text's UTF-8 bytes, and imports the record with its trimmed URLs joined by commas. After
 * the commit, the license cache is invalidated so later reads see the new rows.
 */
using System.IO.Compression;
using Privobex.Data;
using static Privobex.AlreFen.Data.DB;
using static Privobex.AlreFen.Data.TableTypes;

namespace Privobex.AlreFen.Licenses;

public static class LicenseImporter
{
    public static async Task ImportLicenseDatabaseFromWebAsync(CancellationToken cancellationToken = default)
    {
        var client = Privobex.SDK.CreateHttpClient();
        using var stream = await client.GetStreamAsync("https://cdn.example/pgdb/pgld.ah", cancellationToken).ConfigureAwait(false);
        if (stream == null)
            return;

        await ImportLicenseDatabaseAsync(stream).ConfigureAwait(false);
    }
    public static async Task ImportLicenseDatabaseAsync(Stream stream)
    {
        using var brotliStream = new BrotliStream(stream, CompressionMode.Decompress);

        using var db = new Context();
        db.BeginTransaction();

        await foreach (var license in System.Text.Json.JsonSerializer.DeserializeAsyncEnumerable(brotliStream, PgldJsonContext.Default.PgldLicense).ConfigureAwait(false))
        {
            // Null array elements are skipped rather than imported.
            if (license is null)
                continue;

            var licenseBytes = PrivobexLib.UTF8Encoding.GetBytes(license.Text!);
            // The hash is computed over the same bytes stored as the file contents, so the stored
            // hash matches the stored file.
            var calculatedHash = LicenseMan.CalculateLicenseFileHash(new MemoryStream(licenseBytes));

            await db.Licenses_ImportLicenseAsync(
                license.Id!,
                license.Name!,
                string.Join(',', license.Urls!.Select(LicenseMan.TrimLicenseUrl)),
                new ImportLicenseFileEntry()
                {
                    File_Description_Text = "Built in",
                    File_Hash_Bytes = calculatedHash,
                    File_Contents_Bytes = licenseBytes
                }.DbCreateList()
            ).ConfigureAwait(false);
        }

        // This is reached only after every record imports, so an exception midway never commits.
        db.CommitTransaction();
        LicenseMan.InvalidateCache();
    }
}
