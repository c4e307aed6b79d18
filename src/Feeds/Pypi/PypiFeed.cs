/*
 * Serves Python packages as a feed on the standard canonical feed base, where each package version
 * can hold several files told apart by a required "file" qualifier that also forms the last part
 * of the storage path. Project names for the simple index come from local rows first, then from
 * each connector, with duplicates removed. Repackaging opens a stored wheel, renames its versioned
 * .dist-info entries, rewrites the Version line in METADATA, adds repackage history, then updates
 * RECORD with the new METADATA hash and size. Legacy import turns old records into qualified
 * version ids, and LocalPackage presents stored rows as IPypiPackage.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using Privobex.Diagnostics;
using Privobex.Extensibility.FileSystems;
using Privobex.IO;
using Privobex.AlreFen.Data;
using static Privobex.AlreFen.Data.Tables;
using Privobex.AlreFen.Executions.FeedDownloaders;
using Privobex.Security.PackageSignatures;
using Privobex.Web;
using Privobex.Web.Controls.SimpleHtml;

#nullable enable

namespace Privobex.AlreFen.Feeds.Pypi;

public sealed partial class PypiFeed : StandardCanonicalPackageFeed<
    FeedPackageVersions_Extended,
    PypiVersion,
    PypiPackageMetadata,
    IPypiPackage,
    PypiConnector
>, ILegacyImportableFeed, IRepackageFeed, IPackageReplicationFeed
{
    public PypiFeed(Tables.Feeds f, DB.Context? externalDbContext = null ) : base( f, externalDbContext )
    {
    }

    public override IEnumerable<string> PackageFileExtensions => [ ".whl", ".tar.gz", ".zip" ];
    public override string PUrlPackageType => "pypi";
    public override bool SupportsPackageFileAccess => true;
    public override string DefaultRootStoragePath => AlreFenConfig.Storage.PypiPackagesLibrary;
    /// <summary>
    /// Base URL plus "simple"; LocalPackage prefixes each download URL with this value.
    /// </summary>
    public override string ApiEndpointUrl => this.AlreFenBaseUrl + "simple";
    public override Type FeedDownloadExecutionType => typeof( PypiFeedDownloadExecution );

    /// <summary>
    /// Gets a value indicating whether the feed supports the marking of packages as having been used.
    /// </summary>
    public override bool SupportsUsage => false;

    /// <summary>
    /// Gets a value indicating whether the feed supports deprecating packages.
    /// </summary>
    public override bool SupportsDeprecation => true;

    public override bool IsDevFeedType => true;
    /// <summary>
    /// One version can carry several files, such as wheels and source archives, each identified by
    /// its "file" qualifier.
    /// </summary>
    protected override bool HasMultipleFilesPerPackage => true;

    /// <summary>
    /// Returns null when no feed row matches the id; the name overload below does the same.
    /// </summary>
    public static PypiFeed? GetPypiFeed( int feedId )
    {
        var feed = DB.Feeds_GetFeed( feedId );
        return feed is null ? null : new PypiFeed( feed );
    }
    public static PypiFeed? GetPypiFeed( string feedName )
    {
        var feed = DB.Feeds_GetFeed( Feed_Name: feedName );
        return feed is null ? null : new PypiFeed( feed );
    }

    /// <summary>
    /// True only for non-empty names made of ASCII letters, digits, hyphen, underscore and period;
    /// the attribute tells the compiler that name is not null when this returns true.
    /// </summary>
    public static bool IsValidName( [NotNullWhen( true )] string? name ) => !string.IsNullOrEmpty( name ) && ValidNameRegex().IsMatch( name );
    public static string NormalizeName( string name )
    {
        ArgumentException.ThrowIfNullOrEmpty( name );
        // Each run of hyphens, underscores or periods becomes one hyphen and the result is
        // lowercased, e.g. "My__Package.Name" becomes "my-package-name"; null or empty input
        // throws.
        return NameSymbolsRegex().Replace( name, "-" ).ToLowerInvariant();
    }

    public async IAsyncEnumerable<string> GetSimpleProjectNamesAsync( [EnumeratorCancellation] CancellationToken cancellationToken )
    {
        // Case-insensitive, so the first spelling seen is yielded and later ones differing only in
        // case are dropped.
        var projectNames = new HashSet<string>( StringComparer.OrdinalIgnoreCase );

        foreach ( var row in this.GetPackageVersions() )
        {
            if ( projectNames.Add( row.Package_Name ) )
                yield return row.Package_Name;
        }

        // Connectors are queried only after every local row has been enumerated, and lazily, as
        // the caller pulls more names.
        foreach ( var connector in this.Connectors )
        {
            await foreach ( var projectName in connector.GetSimpleProjectNamesAsync( cancellationToken ).ConfigureAwait( false ) )
            {
                if ( projectNames.Add( projectName ) )
                    yield return projectName;
            }
        }
    }

    public override PackageVersionId GetCanonicalPackageVersionId( PackageVersionId purl )
    {
        purl = base.GetCanonicalPackageVersionId( purl );
        // The file qualifier picks the stored file and forms part of the storage path, so ids
        // without it are rejected with HTTP 400.
        if ( !purl.Qualifier.ContainsKey( "file" ) )
            throw new HttpException( 400, "Missing required qualifier component: file" );

        return purl;
    }

    protected override IPypiPackage GetLocalPackage( FeedPackageVersions_Extended row ) => new LocalPackage( row, this.ApiEndpointUrl );

    /// <summary>
    /// E.g. name "demo", version "1.0", file "demo-1.0-py3-none-any.whl" gives
    /// "demo/1.0/demo-1.0-py3-none-any.whl".
    /// </summary>
    protected override string GetStoragePath( PackageVersionId purl ) => $"{purl.Name.Name}/{purl.Version}/{purl.Qualifier["file"]}";
    protected override void TranslateToAlreFen2022( Packages_FeedSync p, FeedPackageVersions_Extended? versionRow )
    {
        // File_Type holds qualifier text here and is reduced to the value of its "file" qualifier.
        p.File_Type = new PUrlQualifier( p.File_Type )[ "file" ];
        p.Package_Hash = versionRow?.Hash_SHA256_Bytes;
    }
    /// <summary>
    /// Builds a qualifier from the file type with no group, e.g. FileType "a b.whl" gives
    /// "file=a%20b.whl".
    /// </summary>
    protected override ReplicationPackageId TranslateFromAlreFen2022( ReplicationPackageId packageId ) => new( null, packageId.Name, packageId.Version, "file=" + Uri.EscapeDataString( packageId.FileType ) );
    protected override PackageInstallContext GetInstallContextForReplication( FeedSyncPackageInfo package ) => new() { FileName = new PUrlQualifier( package.PackageId.FileType )[ "file" ] };

    protected override PackageInstallContext GetPackageInstallContextForPackage( IPypiPackage package )
    {
        var ctx = base.GetPackageInstallContextForPackage( package );
        ctx.FileName = package.FileName;
        return ctx;
    }

    /// <summary>
    /// Returns the rebuilt wheel in a TemporaryStream rewound to position 0, which the caller must
    /// dispose; if anything fails, the output is disposed before rethrowing.
    /// </summary>
    private async Task<Stream> RepackageFileAsync( FeedPackageVersions_Extended row, string newVersion, string? comments )
    {
        // We need to update information in both the .dist-info/RECORD file and the .dist-info/METADATA file
        // https://packaging.python.org/en/latest/specifications/recording-installed-packages/#the-record-file

        Stream inputStream = await this.FileSystem.OpenReadAsync( this.GetStoragePath( row ) ).ConfigureAwait( false )
            ?? throw new InvalidOperationException( "Package file " + row.Qualifier_Text + " was not found." );

        using( inputStream )
        {
            var manifest = new PypiPackageMetadata( row.Manifest_Bytes! );

            var output = new TemporaryStream();
            try
            {
                // Matches entries inside a top-level "name-version.dist-info" folder for the
                // original version; the version is escaped so its dots match literally.
                var distInfoRegex = new Regex( "^[^/\\\\]+-" + Regex.Escape( manifest.Version.OriginalString ) + "\\.dist-info[/\\\\]" );

                using( var input = new ZipArchive( inputStream, ZipArchiveMode.Read ) )
                using( var streamToWrite = new ZipArchive( output, ZipArchiveMode.Update, leaveOpen: true ) )
                {
                    string? metadataFileName = null;
                    string? metadataHash = null;
                    long metadataSize = 0;

                    foreach ( var inputEntry in input.Entries )
                    {
                        var entryName = inputEntry.FullName;
                        if ( distInfoRegex.IsMatch( inputEntry.FullName ) )
                            entryName = inputEntry.FullName.Replace( manifest.Version.OriginalString, newVersion );

                        var entryToCreate = streamToWrite.CreateEntry( entryName );
                        entryToCreate.LastWriteTime = inputEntry.LastWriteTime;

                        // Matched against the original name, but the renamed name is stored so it
                        // can be compared with the rewritten RECORD paths later.
                        if ( PypiPackageMetadata.WheelMetadataRegex().IsMatch( inputEntry.FullName ) )
                        {
                            metadataFileName = entryToCreate.FullName;

                            // Original
                            using var textStream = new TemporaryStream();
                            using( var reader = new StreamReader( inputEntry.Open(), PrivobexLib.UTF8Encoding ) )
                            using( var writer = new StreamWriter( textStream, PrivobexLib.UTF8Encoding, 16, leaveOpen: true ) )
                            {
                                string? metadataInputLine;
                                while( ( metadataInputLine = reader.ReadLine() ) is not null )
                                {
                                    // Any line beginning with "Version" and a colon is replaced;
                                    // all other lines are copied, with line endings becoming the
                                    // writer default because NewLine is not set here.
                                    if ( VersionFieldRegex().IsMatch( metadataInputLine ) )
                                        writer.WriteLine( "Version: " + newVersion );
                                    else
                                        writer.WriteLine( metadataInputLine );
                                }
                            }

                            // Write to RECORD
                            textStream.Position = 0;
                            // The hash is taken over the rewritten bytes so the RECORD row matches
                            // what is actually stored in the archive.
                            metadataHash = ComputeRecordHash( textStream );

                            // Write to our output stream
                            textStream.Position = 0;
                            using var entryStream = entryToCreate.Open();
                            textStream.CopyTo( entryStream );
                            metadataSize = textStream.Length;

                            // The rewritten METADATA has already been written, so the plain copy
                            // below must not run for this entry.
                            continue; // So we don't do a normal write to our file
                        }

                        using var innerInputStream = inputEntry.Open();
                        using var innerEntryStream = entryToCreate.Open();

                        innerInputStream.CopyTo( innerEntryStream );
                    }

                    RepackMan.WriteRepackageHistory( streamToWrite, manifest.Name, manifest.Version.OriginalString, null, DateTimeOffset.Now, comments, null, null );

                    // We have to also fix our entry in the RECORD file 
                    var recordInput = streamToWrite.Entries.FirstOrDefault( e => RecordMetadataRegex().IsMatch( e.FullName ) );
                    if ( recordInput is not null )
                    {
                        using var recordOutput = new TemporaryStream();

                        using( var reader = new StreamReader( recordInput.Open(), PrivobexLib.UTF8Encoding ) )
                        using( var writer = new StreamWriter( recordOutput, PrivobexLib.UTF8Encoding, 16, leaveOpen: true ) { NewLine = "\n" } )
                        {
                            string? metadataInputLine;
                            while( ( metadataInputLine = reader.ReadLine() ) is not null )
                            {
                                // A row is path, hash and size, e.g.
                                // "demo-1.0.dist-info/METADATA,sha256=x,1200" becomes
                                // "demo-1.1.dist-info/METADATA,sha256=<new hash>,<new size>"; rows
                                // outside the .dist-info folder are written unchanged.
                                var splitString = metadataInputLine.Split( ',' );
                                if ( distInfoRegex.IsMatch( splitString[ 0 ] ) )
                                {
                                    splitString[ 0 ] = splitString[ 0 ].Replace( manifest.Version.OriginalString, newVersion );
                                    if ( splitString[ 0 ] == metadataFileName )
                                    {
                                        splitString[ 1 ] = "sha256=" + metadataHash;
                                        splitString[ 2 ] = metadataSize.ToString();
                                    }

                                    writer.WriteLine( string.Join( ',', splitString ) );
                                }
                                else
                                {
                                    writer.WriteLine( metadataInputLine );
                                }
                            }
                        }

                        recordOutput.Position = 0;

                        // The entry is rewritten in place over its old content.
                        using var recordEntryStream = recordInput.Open();
                        recordOutput.CopyTo( recordEntryStream );
                        // Truncates the entry when the new text is shorter; otherwise old trailing
                        // bytes would remain.
                        recordEntryStream.SetLength( recordOutput.Length );
                    }
                }

                output.Position = 0;
                return output;
            }
            catch
            {
                output.Dispose();
                throw;
            }
        }
    }

    /// <summary>
    /// Hashes the stream from its current position, rewinds it to 0, and returns URL-safe base64
    /// without padding, e.g. "ab+/cd==" becomes "ab-_cd".
    /// </summary>
    private static string ComputeRecordHash( Stream stream )
    {
        using var sha256 = HashFactory.GetSHA256();
        var hash = sha256.ComputeHash( stream );
        stream.Position = 0;
        return Convert.ToBase64String( hash ).Replace( '/', '_' ).Replace( '+', '-' ).Replace( "=", string.Empty );
    }

    /// <summary>
    /// Anchored to the start of the line and case-sensitive.
    /// </summary>
    [GeneratedRegex( "^Version\\s*:\\s*" )]
    private static partial Regex VersionFieldRegex();
    /// <summary>
    /// Matches a RECORD file directly inside any .dist-info folder, with either slash style.
    /// </summary>
    [GeneratedRegex( "\\.dist-info[/\\\\]RECORD$" )]
    private static partial Regex RecordMetadataRegex();
    [GeneratedRegex( "^[a-zA-Z0-9\\-_.]+$" )]
    private static partial Regex ValidNameRegex();
    [GeneratedRegex( "[\\-_.]+" )]
    private static partial Regex NameSymbolsRegex();

    #region Local Implementation

    private sealed class LocalPackage( FeedPackageVersions_Extended row, string endpointUrl )
        : StandardLocalPackageMetadata( row ), IPypiPackage
    {
        public string FileName => this.PUrl.Qualifier[ "file" ];
        /// <summary>
        /// Joins the feed endpoint with the DownloadUrl from the base metadata interface.
        /// </summary>
        public string Url => endpointUrl + ( (IStandardCanonicalPackageMetadata)this ).DownloadUrl;
        public string RequiresPython => this.Manifest.RequiresPython;
        /// <summary>
        /// Builds a new dictionary on each read, adding lowercase hex entries only for the hashes
        /// the row actually has.
        /// </summary>
        public Dictionary<string, string> Hashes
        {
            get
            {
                var hashes = new Dictionary<string, string>();
                if ( this.MD5 is not null )
                    hashes.Add( "md5", Convert.ToHexString( this.MD5 ).ToLowerInvariant() );
                if ( this.SHA1 is not null )
                    hashes.Add( "sha1", Convert.ToHexString( this.SHA1 ).ToLowerInvariant() );
                if ( this.SHA256 is not null )
                    hashes.Add( "sha256", Convert.ToHexString( this.SHA256 ).ToLowerInvariant() );
                if ( this.SHA512 is not null )
                    hashes.Add( "sha512", Convert.ToHexString( this.SHA512 ).ToLowerInvariant() );
                return hashes;
            }
        }

        /// <summary>
        /// One group named after the package, holding every manifest dependency string parsed by
        /// Dependency.
        /// </summary>
        public IReadOnlyCollection<BrowsablePackageDependencyGroup> DependencyGroups => 
        [
            new (
                this.Name,
                this.Manifest.Dependencies.Select( d => new Dependency( d ) )
            )
        ];
        public IReadOnlyList<TitledItem<FormattedText>> DisplayProperties
        {
            get
            {

                // Blank fields are skipped, so the list holds zero to three items; the homepage is
                // rendered as an HTML link.
                var list = new List<TitledItem<FormattedText>>( 3 );

                if ( !string.IsNullOrWhiteSpace( this.Manifest.Author ) )
                    list.Add( new TitledItem<FormattedText>( "Author", new FormattedText( this.Manifest.Author, TextFormat.Text ) ) );
                if ( !string.IsNullOrWhiteSpace( this.Manifest.Maintainer ) )
                    list.Add( new TitledItem<FormattedText>( "Maintainer", new FormattedText( this.Manifest.Maintainer, TextFormat.Text ) ) );
                if ( !string.IsNullOrWhiteSpace( this.Manifest.Homepage ) )
                    list.Add( new TitledItem<FormattedText>( "Homepage", new FormattedText( new A( this.Manifest.Homepage, this.Manifest.Homepage ).ToString(), TextFormat.Html ) ) );

                return list;

            }
        }

        public string PossiblyNonnormalizedName => this.Manifest.Name;
        /// <summary>
        /// Deprecation wins, giving its reason or a fixed text; otherwise an unlisted package reads
        /// "unlisted", and null means not yanked.
        /// </summary>
        public string? Yanked
        {
            get
            {
                if ( this.Deprecated )
                    return this.DeprecationReason ?? "package has been deprecated";

                return this.Listed ? null : "unlisted";
            }
        }

        // From Metadata
        public override string? Summary => this.Manifest.Summary;
        public FormattedText Description => new( this.Manifest.Description, TextFormat.Markdown );

        private sealed class Dependency : BrowsablePackageDependency
        {
            public Dependency( string s )
            {
                // Splits at the first run of spaces only, e.g. "demo >=1.0" gives name "demo" and
                // version ">=1.0"; with no space the whole string is the name and the version is
                // empty.
                var split = s.Split( ' ', 2, StringSplitOptions.RemoveEmptyEntries );
                this.DisplayName = split[ 0 ];
                if ( split.Length == 2 )
                    this.DisplayVersion = split[ 1 ];
                else
                    this.DisplayVersion = string.Empty;
            }

            public override string DisplayName { get; }
            public override string DisplayVersion { get; }
            /// <summary>
            /// Links by name only, with no version.
            /// </summary>
            public override BrowsablePackageId LinkedPackage => new( this.DisplayName, null );
        }
    }

    /// <summary>
    /// For the named package, repackages each wheel row whose parsed version equals the original;
    /// every stream is returned in order with its new file name, and streams already built are
    /// disposed if a later step throws.
    /// </summary>
    async Task<RepackagedOutput> IRepackageFeed.RepackageAsync( RepackageOptions options, CancellationToken cancellationToken )
    {
        ArgumentNullException.ThrowIfNull( options );
        options.ValidateArguments();

        var output = new List<(Stream Stream, string FileName)>();
        try
        {
            var version = PackageVersion<PypiVersion>.Parse( options.OriginalVersion );
            foreach ( var row in this.GetPackageVersions( new PackageNameId( FeedType.Pypi, options.Name ) ) )
            {
                var rowVersion = PackageVersion<PypiVersion>.Parse( row.Package_Version );
                // Compares parsed versions, not raw text, so the row's stored spelling need not
                // match the option text.
                if ( rowVersion != version )
                    continue;

                // Only wheels are repackaged; rows without a file name and other archive types are
                // skipped.
                if ( row.FileName_Text is null || !row.FileName_Text.EndsWith( ".whl" ) )
                    continue;

                // replace version in file name; if not changed, skip it
                var newFileName = row.FileName_Text.Replace( options.OriginalVersion, options.NewVersion );
                if ( newFileName == row.FileName_Text )
                    continue;

                output.Add( (await this.RepackageFileAsync( row, options.NewVersion, options.Comments ).ConfigureAwait( false ), newFileName) );
            }

            return new PypiRepackagedOutput( output );
        }
        catch
        {
            foreach ( var file in output )
                file.Stream.Dispose();

            throw;
        }
    }

    async Task ILegacyImportableFeed.ImportLegacyPackageDataAsync( ImportLegacyPackageDataContext context, CancellationToken cancellationToken )
    {
        // Loads every old record for this feed; the shared import helper then calls the delegate
        // once per record.
        var oldRecords = await this.Db.Legacy_GetPypiPackagesAsync( this.FeedId ).ConfigureAwait( false );

        await this.ImportLegacyPackageDataAsync( context, oldRecords, async old =>
        {
            var ver = PackageVersion<PypiVersion>.Parse( old.Version_Text );

            var id = new PackageVersionId(
                new PackageNameId( "pypi", old.Package_Name ),
                ver.ToNormalizedUniqueString(),
                "file=" + Uri.EscapeDataString( old.File_Name )
            );

            if( context.VerboseLogging )
                this.LogInformation( $"Importing {id}..." );

            // Carries the old dates, counts, cache flag, metadata bytes, hashes and file name into
            // the new table.
            var newId = await this.Db.FeedPackageVersions_ImportDataAsync( this.FeedId, id.Name.Type, id.Name.Group, id.Name.Name, id.Version, id.Qualifier,
                old.Published_Date, old.Package_Size, old.Download_Count, old.LastDownloaded_Date, old.Cached_Indicator, true, old.PackageMetadata_Bytes,
                old.MD5Hash_Bytes, old.SHA1Hash_Bytes, old.SHA256Hash_Bytes, old.SHA512Hash_Bytes, old.File_Name ).ConfigureAwait( false );

            // Gives the helper the new row id, the parsed version and the download count.
            return ( newId.Value, ver, (long)old.Download_Count );
        }, cancellationToken ).ConfigureAwait( false );
    }

    private sealed class PypiRepackagedOutput : RepackagedOutput
    {
        public PypiRepackagedOutput( IEnumerable<(Stream Stream, string FileName)> files )
            : base( files.Select( f => f.Stream ) )
        {
            // File names stay in the same order as the streams passed to the base class, so the
            // two lists line up by index.
            this.FileNames = [ .. files.Select( f => f.FileName ) ];
        }

        public IReadOnlyList<string> FileNames { get; }
    }
    #endregion
}
