/*
 * Imports CycloneDX SBOM text as project and build records, and exports a stored build back out as
 * a CycloneDX XML or JSON document. On import, the input is copied to a temporary stream and
 * parsed. The stream is then Brotli-compressed in its original form and handed with the parsed Bom
 * to ImportBuild, which writes the project, build and packages in one transaction; the build is
 * then analyzed. On export, ExportBuild assembles a Bom from database rows, then Munge fills
 * remaining gaps from the SBOMs stored for that build. ExportAsync maps HTTP query parameters onto
 * the export path.
 */
using System.IO.Compression;
using System.Text;
using System.Web;
using Privobex.Web;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Licenses;
using Bom = CycloneDX.Models.Bom;
using Component = CycloneDX.Models.Component;
using ExternalReference = CycloneDX.Models.ExternalReference;
using TypeReference = CycloneDX.Models.Component.Classification;
using LicenseChoice = CycloneDX.Models.LicenseChoice;
using Metadata = CycloneDX.Models.Metadata;
using Tool = CycloneDX.Models.Tool;

namespace Privobex.AlreFen.Projects;

public static class BomUtil
{
    public static Task ImportAsync(string sbomText)
    {
        // Empty or whitespace-only input completes at once without touching the database.
        if (string.IsNullOrWhiteSpace(sbomText))
            return Task.CompletedTask;

        var bytes = Encoding.UTF8.GetBytes(sbomText);
        using var source = new MemoryStream(bytes, writable: false);
        // Text starting with an opening brace (after any BOM and whitespace) is read as JSON;
        // anything else goes to the XML reader.
        if (sbomText.TrimStart('\uFEFF', ' ', '\t', '\r', '\n').StartsWith('{'))
            return ImportJsonAsync(source);
        else
            return ImportXmlAsync(source);
    }

    /// <summary>
    /// The input is copied to a temporary stream because it is read twice: once by the parser and
    /// once by the compressor.
    /// </summary>
    public static async Task ImportXmlAsync(Stream source)
    {
        using var temp = new Privobex.IO.TemporaryStream();
        await source.CopyToAsync(temp).ConfigureAwait(false);
        temp.Position = 0;

        var bom = CycloneDX.Xml.Serializer.Deserialize(temp);
        // Rewinding again is required, otherwise the compression step would copy nothing and an
        // empty original would be stored.
        temp.Position = 0;

        using var buffer = new MemoryStream();
        // The BrotliStream must be disposed before buffer.ToArray() so its final block is written;
        // leaveOpen keeps the buffer usable afterwards.
        using (var brotli = new BrotliStream(buffer, CompressionMode.Compress, leaveOpen: true))
            await temp.CopyToAsync(brotli).ConfigureAwait(false);

        // "X" is the format code stored with the compressed original, as "J" is for JSON.
        var buildId = ImportBuild(bom, buffer.ToArray(), "X");
        using var analyzer = new ProjectBuildAnalyzer();
        await analyzer.AnalyzeBuildAsync(buildId, false, false).ConfigureAwait(false);
    }

    /// <summary>
    /// Same steps as ImportXmlAsync, but with the asynchronous JSON deserializer and format code
    /// "J".
    /// </summary>
    public static async Task ImportJsonAsync(Stream source)
    {
        using var temp = new Privobex.IO.TemporaryStream();
        await source.CopyToAsync(temp).ConfigureAwait(false);
        temp.Position = 0;

        var bom = await CycloneDX.Json.Serializer.DeserializeAsync(temp).ConfigureAwait(false);
        temp.Position = 0;

        using var buffer = new MemoryStream();
        using (var brotli = new BrotliStream(buffer, CompressionMode.Compress, leaveOpen: true))
            await temp.CopyToAsync(brotli).ConfigureAwait(false);

        var buildId = ImportBuild(bom, buffer.ToArray(), "J");
        using var analyzer = new ProjectBuildAnalyzer();
        await analyzer.AnalyzeBuildAsync(buildId, false, false).ConfigureAwait(false);
    }

    /// <summary>
    /// ExportBuild throws ArgumentException when the project or build does not exist, before
    /// anything is written to output.
    /// </summary>
    public static void ExportXml(int projectId, string buildNumber, Stream output)
    {
        ArgumentNullException.ThrowIfNull(output);

        var bom = ExportBuild(projectId, buildNumber);
        CycloneDX.Xml.Serializer.Serialize(bom, output);
    }

    public static Task ExportJsonAsync(int projectId, string buildNumber, Stream output)
    {
        ArgumentNullException.ThrowIfNull(output);

        var bom = ExportBuild(projectId, buildNumber);
        return CycloneDX.Json.Serializer.SerializeAsync(bom, output);
    }

    public static void ExportBuildXml(int projectId, string buildNumber, Stream output)
    {
        ArgumentNullException.ThrowIfNull(output);

        var bom = ExportBuild(projectId, buildNumber);
        CycloneDX.Xml.Serializer.Serialize(bom, output);
    }

    public static Task ExportBuildJsonAsync(int projectId, string buildNumber, Stream output)
    {
        ArgumentNullException.ThrowIfNull(output);

        var bom = ExportBuild(projectId, buildNumber);
        return CycloneDX.Json.Serializer.SerializeAsync(bom, output);
    }

    /// <summary>
    /// Resolves the project from a numeric projectId, falling back to a lookup by the project name;
    /// if neither yields a project, it answers 400.
    /// </summary>
    public static async Task ExportAsync(AhHttpContext context)
    {
        if (!int.TryParse(context.Request.QueryString["projectId"], out var projectId))
        {
            var projectName = context.Request.QueryString["project"];
            if (!string.IsNullOrEmpty(projectName))
                projectId = (await DB.Projects_GetProjectAsync(null, projectName).ConfigureAwait(false))?.Project_Id ?? throw new HttpException(400, "Invalid project name.");
            else
                throw new HttpException(400, "Invalid or missing projectId.");
        }

        // The build number is taken from the first of buildNumber, versionNumber or version that
        // is present.
        var build = context.Request.QueryString["buildNumber"]
            ?? context.Request.QueryString["versionNumber"]
            ?? context.Request.QueryString["version"]
            ?? throw new HttpException(400, "Invalid buildNumber.");

        // The build is checked before the output stream is opened or headers are set, so an
        // unknown build still produces a plain 400.
        var buildExtended = DB.Projects_GetBuildByProject(projectId, build) ?? throw new HttpException(400, "Invalid project or build.");

        var format = context.Request.QueryString["format"];
        using var output = context.GetOutputStreamWithCompression();
        // The format match is exact and case-sensitive, so "XML" or a missing format falls to the
        // 400 case. For project "web" and build "1.2", the XML download is named web-1.2-bom.xml.
        switch (format)
        {
            case "xml":
                context.Response.ContentType = "text/xml";
                context.Response.AppendHeader("Content-Disposition", $"attachment; filename=\"{buildExtended.Project_Name}-{buildExtended.Build_Number}-bom.xml\"");
                ExportBuildXml(projectId, build, output);
                break;

            case "json":
                context.Response.ContentType = "application/json";
                context.Response.AppendHeader("Content-Disposition", $"attachment; filename=\"{buildExtended.Project_Name}-{buildExtended.Build_Number}-bom.json\"");
                await ExportBuildJsonAsync(projectId, build, output);
                break;

            default:
                throw new HttpException(400, "Invalid export format.");
        }
    }

    /// <summary>
    /// Requires the SBOM to carry a metadata component, which supplies the project name,
    /// description, URL, type and build version. An existing project is found by name so its owner
    /// and id are kept; otherwise one is created.
    /// </summary>
    private static int ImportBuild(Bom bom, byte[] originalSbomBytes, string originalFormatCode)
    {
        var meta = bom.Metadata.Component;
        var projectName = meta.GetFullName();

        using var db = new DB.Context();
        db.BeginTransaction();
        var project = db.Projects_GetProject(null, projectName);
        var projectId = db.Projects_CreateOrUpdateProject(
            projectName,
            meta.Description.NullIf(string.Empty),
            project?.Project_Owner,
            new ProjectConfiguration
            {
                Url = meta.ExternalReferences?.FirstOrDefault()?.Url.NullIf(string.Empty),
                Type = meta.Type.NullIf(TypeReference.Null)?.ToString()
            }.ToPersistedObjectXml(),
            null,
            null,
            project?.Project_Id
        ) ?? throw new InvalidOperationException();

        // The build is matched by the metadata component's version. An existing build keeps its
        // stage, status and last-analysis fields, while a new one starts in stage "Build" with
        // status "A".
        var projectBuild = db.Projects_GetBuildByProject(projectId, meta.Version);

        var buildId = db.Projects_CreateOrUpdateBuild(
            projectId,
            null,
            meta.Version,
            projectBuild?.ProjectBuildStage_Name ?? "Build",
            projectBuild?.BuildStatus_Code ?? "A",
            new ProjectReleaseConfiguration
            {
                Url = meta.ExternalReferences?.FirstOrDefault()?.Url.NullIf(string.Empty)
            }.ToPersistedObjectXml(),
            projectBuild?.LastAnalyzed_Date,
            projectBuild?.LastAnalyzed_Result_Code,
            projectBuild?.Vulnerability_Count,
            projectBuild?.ProjectBuild_Id
        ) ?? throw new InvalidOperationException();

        // Components whose Purl does not parse as a PackageVersionId are skipped rather than
        // failing the import.
        if (bom.Components != null)
        {
            foreach (var component in bom.Components)
            {
                if (PackageVersionId.TryParse(component.Purl, out var purl))
                    db.Projects_CreateBuildPackage(buildId, purl.Name.Type, purl.Name.Group, purl.Name.Name, purl.Version, (string?)purl.Qualifier);
            }
        }

        // The compressed original is stored with its format code and a UTC timestamp, and the
        // transaction commits only after every package row is written.
        db.Projects_ImportBuildSbom(buildId, originalSbomBytes, originalFormatCode, DateTime.UtcNow);
        db.CommitTransaction();

        return buildId;
    }

    /// <summary>
    /// Builds the export from database rows first. The SBOMs stored for the build are used
    /// afterwards only to fill values that are still null.
    /// </summary>
    private static Bom ExportBuild(int projectId, string buildNumber)
    {
        var project = DB.Projects_GetProject(projectId, null) ?? throw new ArgumentException("Invalid project ID.");
        var projectConfig = project.GetConfiguration();
        var build = DB.Projects_GetBuildByProject(projectId, buildNumber) ?? throw new ArgumentException("Project release not found.");
        var info = DB.Projects_GetBuildInfo(build.ProjectBuild_Id);

        var pkgs = info.ProjectBuildPackages_Extended;
        var licenses = info.PackageLicenses_Extended;

        // The component Type is parsed back from the configuration string that ImportBuild stored
        // with ToString, falling back to Null when it does not parse.
        var bom = new Bom
        {
            SpecVersion = CycloneDX.SpecificationVersion.v1_4,
            Metadata = new Metadata
            {
                Timestamp = DateTime.UtcNow,
                Tools = new CycloneDX.Models.ToolChoices
                {
                    Tools = new List<Tool>(1)
                    {
                        new Tool
                        {
                            Vendor = "Privobex",
                            Name = "AlreFen",
                            Version = PrivobexLib.ApplicationVersion?.ToString(),
                        }
                    }
                },
                Component = new Component
                {
                    Name = project.Project_Name,
                    Version = build.Build_Number,
                    Description = project.Project_Description,
                    Type = Enum.TryParse<TypeReference>(project.GetConfiguration()?.Type, out var type) ? type : TypeReference.Null,
                    ExternalReferences = string.IsNullOrWhiteSpace(projectConfig.Url) ? null : [new ExternalReference { Type = ExternalReference.ExternalReferenceType.Website, Url = projectConfig.Url }]
                }
            }
        };

        // Components is not set in the initializer, so it is created here before packages are
        // added.
        bom.Components ??= [];

        // Packages with no license rows get an empty sequence from the lookup, so their Licenses
        // stay null and can later be filled by MungeComponent.
        var licensesByPackageId = licenses.ToLookup(l => l.PackageVersion_Id, l => LicenseMan.GetLicenseDefinition(l.License_Id));
        foreach (var pkg in pkgs)
        {
            var url = AhHttpContext.Current?.Request?.Url is { } u
                ? $"{u.Scheme}://{u.Host}{(u.IsDefaultPort ? string.Empty : ":" + u.Port)}"
                : null;
            url ??= AlreFenConfig.Web.BaseUrl;
            url = string.IsNullOrWhiteSpace(url) ? null : url.TrimEnd('/') + "/packages/from-purl?purl=" + HttpUtility.UrlEncode(pkg.GetPUrl()?.ToString() ?? string.Empty);

            var component = new Component
            {
                Type = TypeReference.Library,
                Name = pkg.Package_Name,
                Group = pkg.PackageGroup_Name,
                Version = pkg.Package_Version,
                ExternalReferences = url is null ? null : [
                    new ExternalReference
                    {
                        Type = ExternalReference.ExternalReferenceType.Website,
                        Url = url
                    }
                ]
            };

            foreach (var license in licensesByPackageId[pkg.PackageVersion_Id])
            {
                component.Licenses ??= [];
                component.Licenses.Add(new LicenseChoice
                {
                    License = new CycloneDX.Models.License
                    {
                        Id = license.Code
                    }
                });
            }

            // Purl must be set on every component because Munge uses it as the key when matching
            // components from the stored SBOMs.
            component.Purl = pkg.GetPUrl().ToString();
            bom.Components.Add(component);
        }

        var builds = DB.Context.Default.Projects_GetBuildSboms(build.ProjectBuild_Id);
        Munge(bom, builds.Select(b => b.Bom));
        return bom;
    }

    /// <summary>
    /// Exported components are indexed by purl; when two share a purl, the later one replaces the
    /// earlier in the dictionary, so only that one is merged. Originals are applied in order, and
    /// since merging only fills nulls, the first original to supply a value wins. External
    /// references from every original are appended without removing duplicates.
    /// </summary>
    private static void Munge(Bom bom, IEnumerable<Bom> originalBoms)
    {
        var purls = new Dictionary<string, Component>();
        foreach (var comp in bom.Components!)
            purls[comp.Purl!] = comp;

        foreach (var original in originalBoms)
        {
            MungeComponent(bom.Metadata.Component!, original.Metadata.Component!);

            if (original.Components != null)
            {
                foreach (var originalComp in original.Components)
                {
                    if (originalComp.Purl != null && purls.TryGetValue(originalComp.Purl, out var comp))
                    {
                        MungeComponent(comp, originalComp);
                    }
                }
            }

            if (original.ExternalReferences != null)
            {
                foreach (var extRef in original.ExternalReferences)
                {
                    bom.ExternalReferences ??= [];
                    bom.ExternalReferences.Add(extRef);
                }
            }
        }
    }

    /// <summary>
    /// Copies each listed property from other only where current is still null, so values built
    /// from the database are never overwritten.
    /// </summary>
    private static void MungeComponent(Component current, Component other)
    {
        current.Author ??= other.Author;
        current.BomRef ??= other.BomRef;
        current.Copyright ??= other.Copyright;
        current.Cpe ??= other.Cpe;
        current.Description ??= other.Description;
        current.Evidence ??= other.Evidence;
        current.Pedigree ??= other.Pedigree;
        current.Publisher ??= other.Publisher;
        current.Purl ??= other.Purl;
        current.ReleaseNotes ??= other.ReleaseNotes;
        current.Scope ??= other.Scope;
        current.Hashes ??= other.Hashes;
        current.Licenses ??= other.Licenses;
        current.ExternalReferences ??= other.ExternalReferences;
    }
}
