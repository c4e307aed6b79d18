/*
 * Holds typed results for database operations that return several result sets, plus a record of a
 * feed's last replication run. Each operation class has one property per result set, and each
 * property is tagged with the row type it holds. Most of these properties are lists. A few are a
 * single nullable row, for a result set read as exactly one row. All properties are set once
 * through init accessors. The Deconstruct methods return those properties in declaration order, so
 * callers can unpack a result with tuple syntax. The replication record stores times as UTC ticks
 * and exposes DateTime views that JSON serialization skips.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Common;
using System.IO.Compression;
using System.IO.Pipelines;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks.Sources;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Credentials;
using Privobex.ExecutionEngine.Packaging;
using Privobex.ExecutionEngine.Persistence;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility;
using Privobex.Extensibility.Configuration;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Files;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.Packages;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.SourceControl;
using Privobex.Extensibility.UserDirectories;
using Privobex.Extensibility.VariableFunctions;
using Privobex.IO;
using Privobex.AlreFen;
using Privobex.AlreFen.Data;
using Privobex.AlreFen.Web;
using Privobex.Serialization;
using Microsoft.Data.SqlClient;
using Npgsql;
using Tables = Privobex.AlreFen.Data.Tables;
using UPackMetadataPackage = System.Collections.Immutable.ImmutableDictionary<string, object?>;

#nullable enable

namespace Privobex.AlreFen.Data
{
#pragma warning disable IDE1006 // Naming Styles

    public static partial class DB
    {
        public static partial class Outputs
        {
            public sealed partial class Legacy_GetNuGetPackages
            {
                /// <summary>
                /// Hands back the three package lists in the order packages, versions, symbols. The
                /// out values are the same list instances the properties hold, not copies, so a
                /// caller that changes one changes this object's data too.
                /// </summary>
                public void Deconstruct(out IList<Tables.NuGetPackagesV2> nuGetPackagesV2, out IList<Tables.NuGetPackageVersionsV2> nuGetPackageVersionsV2, out IList<Tables.NuGetPackageSymbolsV2> nuGetPackageSymbolsV2)
                {
                    // The order of these assignments must match the parameter order. Callers
                    // unpack by position, so swapping two outs of the same element type would
                    // compile and silently mix up the data.
                    nuGetPackagesV2 = NuGetPackagesV2;
                    nuGetPackageVersionsV2 = NuGetPackageVersionsV2;
                    nuGetPackageSymbolsV2 = NuGetPackageSymbolsV2;
                }
            }
            /// <summary>
            /// Result of the RPM package query, with one result set of packages and one of their
            /// versions. Both are required, so the object cannot be built without either list.
            /// </summary>
            [CompiledOperation]
            public sealed class Legacy_GetRpmPackages
            {
                /// <summary>
                /// The attribute names the row type this list is filled with. Keep it in step with
                /// the property's element type.
                /// </summary>
                [CompiledOperation.Resultset2(typeof(Tables.RpmPackages))]
                public required IList<Tables.RpmPackages> RpmPackages { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.RpmPackageVersions))]
                public required IList<Tables.RpmPackageVersions> RpmPackageVersions { get; init; }

                /// <summary>
                /// Lets a caller write var (packages, versions) = result. The outs are the stored
                /// references, not copies.
                /// </summary>
                public void Deconstruct(out IList<Tables.RpmPackages> rpmPackages, out IList<Tables.RpmPackageVersions> rpmPackageVersions)
                {
                    rpmPackages = RpmPackages;
                    rpmPackageVersions = RpmPackageVersions;
                }
            }
            /// <summary>
            /// Result of the Ruby gem query: a list of gems and a list of gem versions, each tied
            /// to its row type by the attribute.
            /// </summary>
            [CompiledOperation]
            public sealed class Legacy_GetRubyGems
            {
                [CompiledOperation.Resultset2(typeof(Tables.RubyGems))]
                public required IList<Tables.RubyGems> RubyGems { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.RubyGemVersions))]
                public required IList<Tables.RubyGemVersions> RubyGemVersions { get; init; }

                /// <summary>
                /// Returns gems first, then versions, matching the order in which the properties
                /// are declared.
                /// </summary>
                public void Deconstruct(out IList<Tables.RubyGems> rubyGems, out IList<Tables.RubyGemVersions> rubyGemVersions)
                {
                    rubyGems = RubyGems;
                    rubyGemVersions = RubyGemVersions;
                }
            }
            /// <summary>
            /// Result of the universal package query: a list of package rows and a list of package
            /// version rows.
            /// </summary>
            [CompiledOperation]
            public sealed class Legacy_GetUniversalPackages
            {
                [CompiledOperation.Resultset2(typeof(Tables.AlreFenPackages))]
                public required IList<Tables.AlreFenPackages> AlreFenPackages { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.AlreFenPackageVersions))]
                public required IList<Tables.AlreFenPackageVersions> AlreFenPackageVersions { get; init; }

                /// <summary>
                /// The two outs alias the stored lists. A caller that needs an independent copy
                /// must make one itself.
                /// </summary>
                public void Deconstruct(out IList<Tables.AlreFenPackages> alreFenPackages, out IList<Tables.AlreFenPackageVersions> alreFenPackageVersions)
                {
                    alreFenPackages = AlreFenPackages;
                    alreFenPackageVersions = AlreFenPackageVersions;
                }
            }
            [CompiledOperation]
            public sealed class Licenses_GetAllLicenseData
            {
                [CompiledOperation.Resultset2(typeof(Tables.Licenses))]
                public required IList<Tables.Licenses> Licenses { get; init; }
                /// <summary>
                /// The attribute and the element type name the same row type. A mismatch here would
                /// pair rows with the wrong shape.
                /// </summary>
                [CompiledOperation.Resultset2(typeof(Tables.LicensePackageVersionIds_Extended))]
                public required IList<Tables.LicensePackageVersionIds_Extended> LicensePackageVersionIds_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.LicensePackageNameIds_Extended))]
                public required IList<Tables.LicensePackageNameIds_Extended> LicensePackageNameIds_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.LicenseSpdxIds))]
                public required IList<Tables.LicenseSpdxIds> LicenseSpdxIds { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.LicenseFiles))]
                public required IList<Tables.LicenseFiles> LicenseFiles { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.LicenseUrls))]
                public required IList<Tables.LicenseUrls> LicenseUrls { get; init; }

                /// <summary>
                /// Returns the six lists in declaration order. Callers that unpack positionally
                /// depend on this order, so adding a result set means appending a parameter here as
                /// well.
                /// </summary>
                public void Deconstruct(out IList<Tables.Licenses> licenses, out IList<Tables.LicensePackageVersionIds_Extended> licensePackageVersionIds_Extended, out IList<Tables.LicensePackageNameIds_Extended> licensePackageNameIds_Extended, out IList<Tables.LicenseSpdxIds> licenseSpdxIds, out IList<Tables.LicenseFiles> licenseFiles, out IList<Tables.LicenseUrls> licenseUrls)
                {
                    // The this qualifier makes it explicit that this reads the property, which
                    // shares its name with the row type.
                    licenses = this.Licenses;
                    licensePackageVersionIds_Extended = LicensePackageVersionIds_Extended;
                    licensePackageNameIds_Extended = LicensePackageNameIds_Extended;
                    licenseSpdxIds = LicenseSpdxIds;
                    licenseFiles = LicenseFiles;
                    licenseUrls = LicenseUrls;
                }
            }
            /// <summary>
            /// A smaller license query result: extended license rows plus their URL rows, without
            /// the package and file mappings of the all-data variant.
            /// </summary>
            [CompiledOperation]
            public sealed class Licenses_GetLicenses
            {
                [CompiledOperation.Resultset2(typeof(Tables.Licenses_Extended))]
                public required IList<Tables.Licenses_Extended> Licenses_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.LicenseUrls))]
                public required IList<Tables.LicenseUrls> LicenseUrls { get; init; }

                /// <summary>
                /// Unpacks in the order extended licenses, then URLs.
                /// </summary>
                public void Deconstruct(out IList<Tables.Licenses_Extended> licenses_Extended, out IList<Tables.LicenseUrls> licenseUrls)
                {
                    licenses_Extended = Licenses_Extended;
                    licenseUrls = LicenseUrls;
                }
            }
            /// <summary>
            /// Vulnerability lists scoped to Docker. It has the same three result sets as the other
            /// multi-row vulnerability queries in this group: vulnerabilities, affected package
            /// names and assessments.
            /// </summary>
            [CompiledOperation]
            public sealed class PgvdVulnerabilities_GetDockerVulnerabilities
            {
                [CompiledOperation.Resultset2(typeof(Tables.PgvdVulnerabilities_Extended))]
                public required IList<Tables.PgvdVulnerabilities_Extended> PgvdVulnerabilities_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdPackageNames_Extended))]
                public required IList<Tables.PgvdPackageNames_Extended> PgvdPackageNames_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdAssessments_Extended))]
                public required IList<Tables.PgvdAssessments_Extended> PgvdAssessments_Extended { get; init; }

                /// <summary>
                /// The parameter list is identical to the sibling vulnerability results. Code that
                /// unpacks one of them can unpack the others the same way.
                /// </summary>
                public void Deconstruct(out IList<Tables.PgvdVulnerabilities_Extended> pgvdVulnerabilities_Extended, out IList<Tables.PgvdPackageNames_Extended> pgvdPackageNames_Extended, out IList<Tables.PgvdAssessments_Extended> pgvdAssessments_Extended)
                {
                    pgvdVulnerabilities_Extended = PgvdVulnerabilities_Extended;
                    pgvdPackageNames_Extended = PgvdPackageNames_Extended;
                    pgvdAssessments_Extended = PgvdAssessments_Extended;
                }
            }
            /// <summary>
            /// Unscoped vulnerability query result with the same three-list shape as the Docker,
            /// image, package and repository variants.
            /// </summary>
            [CompiledOperation]
            public sealed class PgvdVulnerabilities_GetVulnerabilities
            {
                [CompiledOperation.Resultset2(typeof(Tables.PgvdVulnerabilities_Extended))]
                public required IList<Tables.PgvdVulnerabilities_Extended> PgvdVulnerabilities_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdPackageNames_Extended))]
                public required IList<Tables.PgvdPackageNames_Extended> PgvdPackageNames_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdAssessments_Extended))]
                public required IList<Tables.PgvdAssessments_Extended> PgvdAssessments_Extended { get; init; }

                /// <summary>
                /// Returns vulnerabilities, package names and assessments, in that order.
                /// </summary>
                public void Deconstruct(out IList<Tables.PgvdVulnerabilities_Extended> pgvdVulnerabilities_Extended, out IList<Tables.PgvdPackageNames_Extended> pgvdPackageNames_Extended, out IList<Tables.PgvdAssessments_Extended> pgvdAssessments_Extended)
                {
                    pgvdVulnerabilities_Extended = PgvdVulnerabilities_Extended;
                    pgvdPackageNames_Extended = PgvdPackageNames_Extended;
                    pgvdAssessments_Extended = PgvdAssessments_Extended;
                }
            }
            /// <summary>
            /// Vulnerability result limited to one image, shaped like the other three-list
            /// vulnerability results.
            /// </summary>
            [CompiledOperation]
            public sealed class PgvdVulnerabilities_GetVulnerabilitiesForImage
            {
                [CompiledOperation.Resultset2(typeof(Tables.PgvdVulnerabilities_Extended))]
                public required IList<Tables.PgvdVulnerabilities_Extended> PgvdVulnerabilities_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdPackageNames_Extended))]
                public required IList<Tables.PgvdPackageNames_Extended> PgvdPackageNames_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdAssessments_Extended))]
                public required IList<Tables.PgvdAssessments_Extended> PgvdAssessments_Extended { get; init; }

                /// <summary>
                /// The outs refer to the stored lists. The order matches the declarations above.
                /// </summary>
                public void Deconstruct(out IList<Tables.PgvdVulnerabilities_Extended> pgvdVulnerabilities_Extended, out IList<Tables.PgvdPackageNames_Extended> pgvdPackageNames_Extended, out IList<Tables.PgvdAssessments_Extended> pgvdAssessments_Extended)
                {
                    pgvdVulnerabilities_Extended = PgvdVulnerabilities_Extended;
                    pgvdPackageNames_Extended = PgvdPackageNames_Extended;
                    pgvdAssessments_Extended = PgvdAssessments_Extended;
                }
            }
            /// <summary>
            /// Vulnerability result limited to one package, with the same three result sets as its
            /// siblings.
            /// </summary>
            [CompiledOperation]
            public sealed class PgvdVulnerabilities_GetVulnerabilitiesForPackage
            {
                [CompiledOperation.Resultset2(typeof(Tables.PgvdVulnerabilities_Extended))]
                public required IList<Tables.PgvdVulnerabilities_Extended> PgvdVulnerabilities_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdPackageNames_Extended))]
                public required IList<Tables.PgvdPackageNames_Extended> PgvdPackageNames_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdAssessments_Extended))]
                public required IList<Tables.PgvdAssessments_Extended> PgvdAssessments_Extended { get; init; }

                /// <summary>
                /// The unpack order is vulnerabilities, package names, assessments, the same as the
                /// other variants.
                /// </summary>
                public void Deconstruct(out IList<Tables.PgvdVulnerabilities_Extended> pgvdVulnerabilities_Extended, out IList<Tables.PgvdPackageNames_Extended> pgvdPackageNames_Extended, out IList<Tables.PgvdAssessments_Extended> pgvdAssessments_Extended)
                {
                    pgvdVulnerabilities_Extended = PgvdVulnerabilities_Extended;
                    pgvdPackageNames_Extended = PgvdPackageNames_Extended;
                    pgvdAssessments_Extended = PgvdAssessments_Extended;
                }
            }
            /// <summary>
            /// Vulnerability result limited to one repository, again with the three-list shape.
            /// </summary>
            [CompiledOperation]
            public sealed class PgvdVulnerabilities_GetVulnerabilitiesForRepository
            {
                [CompiledOperation.Resultset2(typeof(Tables.PgvdVulnerabilities_Extended))]
                public required IList<Tables.PgvdVulnerabilities_Extended> PgvdVulnerabilities_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdPackageNames_Extended))]
                public required IList<Tables.PgvdPackageNames_Extended> PgvdPackageNames_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdAssessments_Extended))]
                public required IList<Tables.PgvdAssessments_Extended> PgvdAssessments_Extended { get; init; }

                /// <summary>
                /// Returns the same three lists in the same order as the other vulnerability
                /// variants.
                /// </summary>
                public void Deconstruct(out IList<Tables.PgvdVulnerabilities_Extended> pgvdVulnerabilities_Extended, out IList<Tables.PgvdPackageNames_Extended> pgvdPackageNames_Extended, out IList<Tables.PgvdAssessments_Extended> pgvdAssessments_Extended)
                {
                    pgvdVulnerabilities_Extended = PgvdVulnerabilities_Extended;
                    pgvdPackageNames_Extended = PgvdPackageNames_Extended;
                    pgvdAssessments_Extended = PgvdAssessments_Extended;
                }
            }
            /// <summary>
            /// Detail result for a single vulnerability. It holds the vulnerability row itself plus
            /// four related lists: package names, assessments, comments and the project builds
            /// linked to it.
            /// </summary>
            [CompiledOperation]
            public sealed class PgvdVulnerabilities_GetVulnerability
            {
                /// <summary>
                /// This result set is read as one row, not a list. The property is nullable and not
                /// required, so it can be left unset, and callers must check for null before use.
                /// </summary>
                [CompiledOperation.Resultset(typeof(Tables.PgvdVulnerabilities_Extended), ResultMode = CompiledOperation.ResultCardinality.One)]
                public Tables.PgvdVulnerabilities_Extended? PgvdVulnerabilities_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdPackageNames_Extended))]
                public required IList<Tables.PgvdPackageNames_Extended> PgvdPackageNames_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdAssessments_Extended))]
                public required IList<Tables.PgvdAssessments_Extended> PgvdAssessments_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdComments))]
                public required IList<Tables.PgvdComments> PgvdComments { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.ProjectBuilds_Extended))]
                public required IList<Tables.ProjectBuilds_Extended> ProjectBuilds_Extended { get; init; }

                /// <summary>
                /// The first out is nullable because it mirrors the single-row property. The four
                /// list outs follow in declaration order.
                /// </summary>
                public void Deconstruct(out Tables.PgvdVulnerabilities_Extended? pgvdVulnerabilities_Extended, out IList<Tables.PgvdPackageNames_Extended> pgvdPackageNames_Extended, out IList<Tables.PgvdAssessments_Extended> pgvdAssessments_Extended, out IList<Tables.PgvdComments> pgvdComments, out IList<Tables.ProjectBuilds_Extended> projectBuilds_Extended)
                {
                    pgvdVulnerabilities_Extended = PgvdVulnerabilities_Extended;
                    pgvdPackageNames_Extended = PgvdPackageNames_Extended;
                    pgvdAssessments_Extended = PgvdAssessments_Extended;
                    pgvdComments = PgvdComments;
                    projectBuilds_Extended = ProjectBuilds_Extended;
                }
            }
            /// <summary>
            /// Result holding every policy-related table: the policies, their assessment-type and
            /// license rules, their exceptions, and the feed and project links to policies.
            /// </summary>
            [CompiledOperation]
            public sealed class Policies_GetAllPolicyData
            {
                [CompiledOperation.Resultset2(typeof(Tables.Policies))]
                public required IList<Tables.Policies> Policies { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PolicyAssessmentTypeRules))]
                public required IList<Tables.PolicyAssessmentTypeRules> PolicyAssessmentTypeRules { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PolicyLicenseRules))]
                public required IList<Tables.PolicyLicenseRules> PolicyLicenseRules { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PolicyExceptions))]
                public required IList<Tables.PolicyExceptions> PolicyExceptions { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.FeedPolicies))]
                public required IList<Tables.FeedPolicies> FeedPolicies { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.ProjectPolicies))]
                public required IList<Tables.ProjectPolicies> ProjectPolicies { get; init; }

                /// <summary>
                /// Returns six lists in declaration order. Appending a result set means updating
                /// this signature to match, or positional unpacking will be off by one.
                /// </summary>
                public void Deconstruct(out IList<Tables.Policies> policies, out IList<Tables.PolicyAssessmentTypeRules> policyAssessmentTypeRules, out IList<Tables.PolicyLicenseRules> policyLicenseRules, out IList<Tables.PolicyExceptions> policyExceptions, out IList<Tables.FeedPolicies> feedPolicies, out IList<Tables.ProjectPolicies> projectPolicies)
                {
                    policies = this.Policies;
                    policyAssessmentTypeRules = PolicyAssessmentTypeRules;
                    policyLicenseRules = PolicyLicenseRules;
                    policyExceptions = PolicyExceptions;
                    feedPolicies = FeedPolicies;
                    projectPolicies = ProjectPolicies;
                }
            }
            /// <summary>
            /// Full detail for one project build. It holds the build row plus its packages, the
            /// feeds of those packages, license rows, comments, issues, and the vulnerability data
            /// tied to the build.
            /// </summary>
            [CompiledOperation]
            public sealed class Projects_GetBuildInfo
            {
                /// <summary>
                /// The build itself is a single nullable row. The other eight result sets are
                /// required lists.
                /// </summary>
                [CompiledOperation.Resultset(typeof(Tables.ProjectBuilds_Extended), ResultMode = CompiledOperation.ResultCardinality.One)]
                public Tables.ProjectBuilds_Extended? ProjectBuilds_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.ProjectBuildPackages_Extended))]
                public required IList<Tables.ProjectBuildPackages_Extended> ProjectBuildPackages_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.ProjectBuildPackages_Feeds))]
                public required IList<Tables.ProjectBuildPackages_Feeds> ProjectBuildPackages_Feeds { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PackageLicenses_Extended))]
                public required IList<Tables.PackageLicenses_Extended> PackageLicenses_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.ProjectBuildComments))]
                public required IList<Tables.ProjectBuildComments> ProjectBuildComments { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.ProjectIssues_Extended))]
                public required IList<Tables.ProjectIssues_Extended> ProjectIssues_Extended { get; init; }
                /// <summary>
                /// These three vulnerability lists have the same element types as the vulnerability
                /// query results above, so code that handles one can handle the other.
                /// </summary>
                [CompiledOperation.Resultset2(typeof(Tables.PgvdVulnerabilities_Extended))]
                public required IList<Tables.PgvdVulnerabilities_Extended> PgvdVulnerabilities_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdPackageNames_Extended))]
                public required IList<Tables.PgvdPackageNames_Extended> PgvdPackageNames_Extended { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.PgvdAssessments_Extended))]
                public required IList<Tables.PgvdAssessments_Extended> PgvdAssessments_Extended { get; init; }

                /// <summary>
                /// Nine outs in declaration order. Only the first can be null, and the rest are the
                /// stored list references.
                /// </summary>
                public void Deconstruct(out Tables.ProjectBuilds_Extended? projectBuilds_Extended, out IList<Tables.ProjectBuildPackages_Extended> projectBuildPackages_Extended, out IList<Tables.ProjectBuildPackages_Feeds> projectBuildPackages_Feeds, out IList<Tables.PackageLicenses_Extended> packageLicenses_Extended, out IList<Tables.ProjectBuildComments> projectBuildComments, out IList<Tables.ProjectIssues_Extended> projectIssues_Extended, out IList<Tables.PgvdVulnerabilities_Extended> pgvdVulnerabilities_Extended, out IList<Tables.PgvdPackageNames_Extended> pgvdPackageNames_Extended, out IList<Tables.PgvdAssessments_Extended> pgvdAssessments_Extended)
                {
                    projectBuilds_Extended = ProjectBuilds_Extended;
                    projectBuildPackages_Extended = ProjectBuildPackages_Extended;
                    projectBuildPackages_Feeds = ProjectBuildPackages_Feeds;
                    packageLicenses_Extended = PackageLicenses_Extended;
                    projectBuildComments = ProjectBuildComments;
                    projectIssues_Extended = ProjectIssues_Extended;
                    pgvdVulnerabilities_Extended = PgvdVulnerabilities_Extended;
                    pgvdPackageNames_Extended = PgvdPackageNames_Extended;
                    pgvdAssessments_Extended = PgvdAssessments_Extended;
                }
            }
            /// <summary>
            /// Project detail result: one project row plus its feed and policy link rows.
            /// </summary>
            [CompiledOperation]
            public sealed class Projects_GetProjectInfo
            {
                /// <summary>
                /// The project is read as one row and may be null, so callers must check it before
                /// using the lists.
                /// </summary>
                [CompiledOperation.Resultset(typeof(Tables.Projects), ResultMode = CompiledOperation.ResultCardinality.One)]
                public Tables.Projects? Projects { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.ProjectFeeds))]
                public required IList<Tables.ProjectFeeds> ProjectFeeds { get; init; }
                [CompiledOperation.Resultset2(typeof(Tables.ProjectPolicies))]
                public required IList<Tables.ProjectPolicies> ProjectPolicies { get; init; }

                /// <summary>
                /// Returns the project row first, then feeds, then policies.
                /// </summary>
                public void Deconstruct(out Tables.Projects? projects, out IList<Tables.ProjectFeeds> projectFeeds, out IList<Tables.ProjectPolicies> projectPolicies)
                {
                    projects = this.Projects;
                    projectFeeds = ProjectFeeds;
                    projectPolicies = ProjectPolicies;
                }
            }
        }
    }

    /// <summary>
    /// Adds tuple unpacking to an output type from outside that class, through an extension
    /// Deconstruct.
    /// </summary>
    public static class DBExtensions
    {
        /// <summary>
        /// Unpacks into the potential base image rows and their extended tag rows, in that order.
        /// </summary>
        public static void Deconstruct(this DB.Outputs.DockerImages_GetPotentialBaseImages output, out IList<Tables.DockerImages_PotentialBaseImages> baseImage, out IList<Tables.DockerRepositoryTags_Extended> baseTags)
        {
            // Unlike an instance method, an extension method can be called with a null receiver,
            // so the check turns a later null dereference into a clear argument error.
            if (output == null) { throw new ArgumentNullException(nameof(output)); }
            baseImage = output.DockerImages_PotentialBaseImages;
            baseTags = output.DockerRepositoryTags_Extended;
        }
    }
    
#pragma warning restore IDE1006 // Naming Styles


    #region FEED_Replicate cs

    /// <summary>
    /// Snapshot of the last replication execution: its id, state, status, run time and optional
    /// last download time. Times are stored as raw ticks, with derived DateTime properties.
    /// </summary>
    [SlimSerializable]
    public sealed class LastReplicationInformation
    {
        /// <summary>
        /// Id of the execution that this snapshot describes.
        /// </summary>
        [Persistent] public int ExecutionId { get; set; }
        [Persistent] public string? ExecutionState { get; set; }
        [Persistent] public string? ExecutionStatus { get; set; }
        /// <summary>
        /// Stored as ticks, meaning 100-nanosecond intervals from DateTime.MinValue. For example,
        /// 10,000,000 ticks is one second after MinValue.
        /// </summary>
        [Persistent] public long ExecutionRunDateTicks { get; set; }
        /// <summary>
        /// Builds a UTC DateTime from the stored ticks on each read. JSON serialization skips it,
        /// so only the ticks travel. Ticks outside the DateTime range make the constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        [JsonIgnore] public DateTime ExecutionRunDate => new(this.ExecutionRunDateTicks, DateTimeKind.Utc);

        /// <summary>
        /// Null means there is no download time to report, and the derived date is then null as
        /// well.
        /// </summary>
        [Persistent] public long? LastDownloadDateTicks { get; set; }
        /// <summary>
        /// Returns null when no ticks are stored. Otherwise it returns a UTC DateTime built from
        /// them, so 0 ticks gives DateTime.MinValue marked as UTC.
        /// </summary>
        [JsonIgnore] public DateTime? LastDownloadDate => LastDownloadDateTicks.HasValue ? new(this.LastDownloadDateTicks.Value, DateTimeKind.Utc) : (DateTime?)null;
    }
    #endregion
}
#nullable disable
