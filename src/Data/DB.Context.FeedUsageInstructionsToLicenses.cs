using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

#nullable disable
namespace Privobex.AlreFen.Data
{
    /// <summary>
    /// Data access layer for the AlreFen operations.
    /// </summary>
    public static partial class DB
    {
        /// <summary>
        /// Represents the AlreFen database.
        /// </summary>
        public sealed partial class Context : AlreFenDatabaseContext
        {
            public System.Threading.Tasks.Task FeedUsageInstructions_DeleteUsageInstructionAsync(int? FeedUsageInstruction_Id)
            {
                // The procedure name and the ArgFactory method share one name; both must change
                // together.
                return this.ExecuteNonQueryAsync("FeedUsageInstructions_DeleteUsageInstruction", DB.Context.ArgFactory.FeedUsageInstructions_DeleteUsageInstruction(FeedUsageInstruction_Id));
            }

            public System.Collections.Generic.IEnumerable<Tables.FeedUsageInstructions> FeedUsageInstructions_GetUsageInstructions(int? Feed_Id, int? FeedUsageInstruction_Id = default)
            {
                // The instruction id defaults to null, and the same value is passed on to the
                // procedure along with Feed_Id.
                return this.EnumerateTable<Tables.FeedUsageInstructions>("FeedUsageInstructions_GetUsageInstructions", DB.Context.ArgFactory.FeedUsageInstructions_GetUsageInstructions(Feed_Id, FeedUsageInstruction_Id));
            }

            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.FeedUsageInstructions>> FeedUsageInstructions_GetUsageInstructionsAsync(int? Feed_Id, int? FeedUsageInstruction_Id = default)
            {
                // This is the task form of the call above. It returns a list that has already been
                // materialized rather than an enumeration.
                return this.ExecuteTableAsync<Tables.FeedUsageInstructions>("FeedUsageInstructions_GetUsageInstructions", DB.Context.ArgFactory.FeedUsageInstructions_GetUsageInstructions(Feed_Id, FeedUsageInstruction_Id));
            }

            public void HandleError()
            {
                // The HandleError procedure takes no arguments, and its ArgFactory call builds
                // none from this method.
                this.ExecuteNonQuery("HandleError", DB.Context.ArgFactory.HandleError());
            }

            public System.Threading.Tasks.Task HandleErrorAsync()
            {
                return this.ExecuteNonQueryAsync("HandleError", DB.Context.ArgFactory.HandleError());
            }

            /// <summary>
            /// Creates a link between a Docker image and a Helm chart.
            /// </summary>
            /// <param name="DockerRepository_Name">@DockerRepository_Name.</param>
            /// <param name="Tag_Name">@Tag_Name.</param>
            /// <param name="DockerFeed_Id">@DockerFeed_Id.</param>
            /// <param name="DockerRepository_Id">@DockerRepository_Id.</param>
            /// <param name="Chart_Feed_Id">@Chart_Feed_Id.</param>
            /// <param name="Chart_PackageVersion_Id">@Chart_PackageVersion_Id.</param>
            public void HelmChartDockerImages_CreateImage(string DockerRepository_Name, string Tag_Name, int? DockerFeed_Id, int? DockerRepository_Id, int? Chart_Feed_Id, int? Chart_PackageVersion_Id)
            {
                // All six values are passed positionally, in the order ArgFactory expects.
                // Reordering the parameters here would send values to the wrong procedure
                // arguments.
                this.ExecuteNonQuery("HelmChartDockerImages_CreateImage", DB.Context.ArgFactory.HelmChartDockerImages_CreateImage(DockerRepository_Name, Tag_Name, DockerFeed_Id, DockerRepository_Id, Chart_Feed_Id, Chart_PackageVersion_Id));
            }

            /// <summary>
            /// Creates a link between a Docker image and a Helm chart.
            /// </summary>
            /// <param name="DockerRepository_Name">@DockerRepository_Name.</param>
            /// <param name="Tag_Name">@Tag_Name.</param>
            /// <param name="DockerFeed_Id">@DockerFeed_Id.</param>
            /// <param name="DockerRepository_Id">@DockerRepository_Id.</param>
            /// <param name="Chart_Feed_Id">@Chart_Feed_Id.</param>
            /// <param name="Chart_PackageVersion_Id">@Chart_PackageVersion_Id.</param>
            /// <returns>Task</returns>
            public System.Threading.Tasks.Task HelmChartDockerImages_CreateImageAsync(string DockerRepository_Name, string Tag_Name, int? DockerFeed_Id, int? DockerRepository_Id, int? Chart_Feed_Id, int? Chart_PackageVersion_Id)
            {
                return this.ExecuteNonQueryAsync("HelmChartDockerImages_CreateImage", DB.Context.ArgFactory.HelmChartDockerImages_CreateImage(DockerRepository_Name, Tag_Name, DockerFeed_Id, DockerRepository_Id, Chart_Feed_Id, Chart_PackageVersion_Id));
            }

            /// <summary>
            /// Deletes the link between a Docker image and a Helm chart.
            /// </summary>
            /// <param name="HelmChartDockerImages_Id">@HelmChartDockerImages_Id.</param>
            public void HelmChartDockerImages_DeleteImage(int? HelmChartDockerImages_Id)
            {
                this.ExecuteNonQuery("HelmChartDockerImages_DeleteImage", DB.Context.ArgFactory.HelmChartDockerImages_DeleteImage(HelmChartDockerImages_Id));
            }

            /// <summary>
            /// Deletes the link between a Docker image and a Helm chart.
            /// </summary>
            /// <param name="HelmChartDockerImages_Id">@HelmChartDockerImages_Id.</param>
            /// <returns>Task</returns>
            public System.Threading.Tasks.Task HelmChartDockerImages_DeleteImageAsync(int? HelmChartDockerImages_Id)
            {
                return this.ExecuteNonQueryAsync("HelmChartDockerImages_DeleteImage", DB.Context.ArgFactory.HelmChartDockerImages_DeleteImage(HelmChartDockerImages_Id));
            }

            /// <summary>
            /// Gets a list of Docker-based links for the specified chart.
            /// </summary>
            /// <param name="Chart_Feed_Id">@Chart_Feed_Id.</param>
            /// <param name="Chart_PackageVersion_Id">@Chart_PackageVersion_Id.</param>
            /// <returns>IEnumerable&lt;Tables.HelmChartDockerImages_Extended&gt;</returns>
            public System.Collections.Generic.IEnumerable<Tables.HelmChartDockerImages_Extended> HelmChartDockerImages_GetImages(int? Chart_Feed_Id, int? Chart_PackageVersion_Id)
            {
                // Both the chart feed and the package version identify the chart whose image links
                // are returned.
                return this.EnumerateTable<Tables.HelmChartDockerImages_Extended>("HelmChartDockerImages_GetImages", DB.Context.ArgFactory.HelmChartDockerImages_GetImages(Chart_Feed_Id, Chart_PackageVersion_Id));
            }

            /// <summary>
            /// Gets a list of Docker-based links for the specified chart.
            /// </summary>
            /// <param name="Chart_Feed_Id">@Chart_Feed_Id.</param>
            /// <param name="Chart_PackageVersion_Id">@Chart_PackageVersion_Id.</param>
            /// <returns>IList&lt;Tables.HelmChartDockerImages_Extended&gt;</returns>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.HelmChartDockerImages_Extended>> HelmChartDockerImages_GetImagesAsync(int? Chart_Feed_Id, int? Chart_PackageVersion_Id)
            {
                return this.ExecuteTableAsync<Tables.HelmChartDockerImages_Extended>("HelmChartDockerImages_GetImages", DB.Context.ArgFactory.HelmChartDockerImages_GetImages(Chart_Feed_Id, Chart_PackageVersion_Id));
            }

            /// <summary>
            /// Gets a list of Docker-based links for the specified image tag.
            /// </summary>
            /// <param name="DockerFeed_Id">@DockerFeed_Id.</param>
            /// <param name="Repository_Name">@Repository_Name.</param>
            /// <param name="Tag_Name">@Tag_Name.</param>
            /// <returns>IEnumerable&lt;Tables.HelmChartDockerImages_Extended&gt;</returns>
            public System.Collections.Generic.IEnumerable<Tables.HelmChartDockerImages_Extended> HelmChartDockerImages_GetImagesByTag(int? DockerFeed_Id, string Repository_Name, string Tag_Name)
            {
                // The links are looked up by Docker feed, repository name and tag name together.
                return this.EnumerateTable<Tables.HelmChartDockerImages_Extended>("HelmChartDockerImages_GetImagesByTag", DB.Context.ArgFactory.HelmChartDockerImages_GetImagesByTag(DockerFeed_Id, Repository_Name, Tag_Name));
            }

            /// <summary>
            /// Gets a list of Docker-based links for the specified image tag.
            /// </summary>
            /// <param name="DockerFeed_Id">@DockerFeed_Id.</param>
            /// <param name="Repository_Name">@Repository_Name.</param>
            /// <param name="Tag_Name">@Tag_Name.</param>
            /// <returns>IList&lt;Tables.HelmChartDockerImages_Extended&gt;</returns>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.HelmChartDockerImages_Extended>> HelmChartDockerImages_GetImagesByTagAsync(int? DockerFeed_Id, string Repository_Name, string Tag_Name)
            {
                return this.ExecuteTableAsync<Tables.HelmChartDockerImages_Extended>("HelmChartDockerImages_GetImagesByTag", DB.Context.ArgFactory.HelmChartDockerImages_GetImagesByTag(DockerFeed_Id, Repository_Name, Tag_Name));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.CondaPackages&gt;</returns>
            public System.Collections.Generic.IEnumerable<Tables.CondaPackages> Legacy_GetCondaPackages(int? Feed_Id)
            {
                // Only a feed id is passed, and the result is a single table type.
                return this.EnumerateTable<Tables.CondaPackages>("Legacy_GetCondaPackages", DB.Context.ArgFactory.Legacy_GetCondaPackages(Feed_Id));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.CondaPackages&gt;</returns>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.CondaPackages>> Legacy_GetCondaPackagesAsync(int? Feed_Id)
            {
                return this.ExecuteTableAsync<Tables.CondaPackages>("Legacy_GetCondaPackages", DB.Context.ArgFactory.Legacy_GetCondaPackages(Feed_Id));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.DebianPackages&gt;</returns>
            public System.Collections.Generic.IEnumerable<Tables.DebianPackages> Legacy_GetDebianPackages(int? Feed_Id)
            {
                return this.EnumerateTable<Tables.DebianPackages>("Legacy_GetDebianPackages", DB.Context.ArgFactory.Legacy_GetDebianPackages(Feed_Id));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.DebianPackages&gt;</returns>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.DebianPackages>> Legacy_GetDebianPackagesAsync(int? Feed_Id)
            {
                return this.ExecuteTableAsync<Tables.DebianPackages>("Legacy_GetDebianPackages", DB.Context.ArgFactory.Legacy_GetDebianPackages(Feed_Id));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.HelmCharts&gt;</returns>
            public System.Collections.Generic.IEnumerable<Tables.HelmCharts> Legacy_GetHelmCharts(int? Feed_Id)
            {
                return this.EnumerateTable<Tables.HelmCharts>("Legacy_GetHelmCharts", DB.Context.ArgFactory.Legacy_GetHelmCharts(Feed_Id));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.HelmCharts&gt;</returns>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.HelmCharts>> Legacy_GetHelmChartsAsync(int? Feed_Id)
            {
                return this.ExecuteTableAsync<Tables.HelmCharts>("Legacy_GetHelmCharts", DB.Context.ArgFactory.Legacy_GetHelmCharts(Feed_Id));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.NpmPackages&gt;, IEnumerable&lt;Tables.NpmPackageVersions&gt;, IEnumerable&lt;Tables.NpmPackageTags&gt;</returns>
            public Outputs.Legacy_GetNpmPackages Legacy_GetNpmPackages(int? Feed_Id)
            {
                var procArgs = DB.Context.ArgFactory.Legacy_GetNpmPackages(Feed_Id);
                // The reader stays open until the result sets are read and the output values
                // copied; with `using var`, it is disposed only when the method returns, after the
                // Outputs object is built.
                using var reader = this.Execute("Legacy_GetNpmPackages", procArgs, DatabaseCommandReturnType.Auto);
                // Result sets are read in the order the procedure returns them, and each read
                // moves the reader to the next set. If this order does not match the SELECT order
                // in Legacy_GetNpmPackages, rows are mapped to the wrong table type.
                var tableNpmPackages = ReadAndAdvance<Tables.NpmPackages>(reader);
                var tableNpmPackageVersions = ReadAndAdvance<Tables.NpmPackageVersions>(reader);
                var tableNpmPackageTags = ReadAndAdvance<Tables.NpmPackageTags>(reader);
                // Output parameters are copied only after every result set has been read. Output
                // values on a data reader are not available until the reader is finished, so
                // copying them earlier would leave them unset.
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetNpmPackages()
                {
                    NpmPackages = tableNpmPackages,
                    NpmPackageVersions = tableNpmPackageVersions,
                    NpmPackageTags = tableNpmPackageTags
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.NpmPackages&gt;, IList&lt;Tables.NpmPackageVersions&gt;, IList&lt;Tables.NpmPackageTags&gt;</returns>
            public async System.Threading.Tasks.Task<Outputs.Legacy_GetNpmPackages> Legacy_GetNpmPackagesAsync(int? Feed_Id)
            {
                var procArgs = DB.Context.ArgFactory.Legacy_GetNpmPackages(Feed_Id);
                // ConfigureAwait(false) is used on every await, so the continuations do not depend
                // on the caller's synchronization context.
                using var reader = await this.ExecuteAsync("Legacy_GetNpmPackages", procArgs, DatabaseCommandReturnType.Auto).ConfigureAwait(false);
                // The three awaits must stay sequential because they share one reader. Running
                // them in parallel would read result sets out of order.
                var tableNpmPackages = await ReadAndAdvanceAsync<Tables.NpmPackages>(reader).ConfigureAwait(false);
                var tableNpmPackageVersions = await ReadAndAdvanceAsync<Tables.NpmPackageVersions>(reader).ConfigureAwait(false);
                var tableNpmPackageTags = await ReadAndAdvanceAsync<Tables.NpmPackageTags>(reader).ConfigureAwait(false);
                // This runs after all three result sets have been consumed, for the same reason as
                // in the blocking form.
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetNpmPackages()
                {
                    NpmPackages = tableNpmPackages,
                    NpmPackageVersions = tableNpmPackageVersions,
                    NpmPackageTags = tableNpmPackageTags
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.NuGetPackagesV2&gt;, IEnumerable&lt;Tables.NuGetPackageVersionsV2&gt;, IEnumerable&lt;Tables.NuGetPackageSymbolsV2&gt;</returns>
            public Outputs.Legacy_GetNuGetPackages Legacy_GetNuGetPackages(int? Feed_Id)
            {
                var procArgs = DB.Context.ArgFactory.Legacy_GetNuGetPackages(Feed_Id);
                // The reader is disposed at method exit, after CopyOutputValues has run.
                using var reader = this.Execute("Legacy_GetNuGetPackages", procArgs, DatabaseCommandReturnType.Auto);
                // The order is packages, then versions, then symbols. It must match the order of
                // the procedure's SELECT statements.
                var tableNuGetPackagesV2 = ReadAndAdvance<Tables.NuGetPackagesV2>(reader);
                var tableNuGetPackageVersionsV2 = ReadAndAdvance<Tables.NuGetPackageVersionsV2>(reader);
                var tableNuGetPackageSymbolsV2 = ReadAndAdvance<Tables.NuGetPackageSymbolsV2>(reader);
                // Output values are copied only after the last result set has been advanced past.
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetNuGetPackages()
                {
                    NuGetPackagesV2 = tableNuGetPackagesV2,
                    NuGetPackageVersionsV2 = tableNuGetPackageVersionsV2,
                    NuGetPackageSymbolsV2 = tableNuGetPackageSymbolsV2
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.NuGetPackagesV2&gt;, IList&lt;Tables.NuGetPackageVersionsV2&gt;, IList&lt;Tables.NuGetPackageSymbolsV2&gt;</returns>
            public async System.Threading.Tasks.Task<Outputs.Legacy_GetNuGetPackages> Legacy_GetNuGetPackagesAsync(int? Feed_Id)
            {
                var procArgs = DB.Context.ArgFactory.Legacy_GetNuGetPackages(Feed_Id);
                // The awaits run one after another on a single reader, and that order is what this
                // code depends on.
                using var reader = await this.ExecuteAsync("Legacy_GetNuGetPackages", procArgs, DatabaseCommandReturnType.Auto).ConfigureAwait(false);
                var tableNuGetPackagesV2 = await ReadAndAdvanceAsync<Tables.NuGetPackagesV2>(reader).ConfigureAwait(false);
                var tableNuGetPackageVersionsV2 = await ReadAndAdvanceAsync<Tables.NuGetPackageVersionsV2>(reader).ConfigureAwait(false);
                var tableNuGetPackageSymbolsV2 = await ReadAndAdvanceAsync<Tables.NuGetPackageSymbolsV2>(reader).ConfigureAwait(false);
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetNuGetPackages()
                {
                    NuGetPackagesV2 = tableNuGetPackagesV2,
                    NuGetPackageVersionsV2 = tableNuGetPackageVersionsV2,
                    NuGetPackageSymbolsV2 = tableNuGetPackageSymbolsV2
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.PypiPackages&gt;</returns>
            public System.Collections.Generic.IEnumerable<Tables.PypiPackages> Legacy_GetPypiPackages(int? Feed_Id)
            {
                return this.EnumerateTable<Tables.PypiPackages>("Legacy_GetPypiPackages", DB.Context.ArgFactory.Legacy_GetPypiPackages(Feed_Id));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.PypiPackages&gt;</returns>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.PypiPackages>> Legacy_GetPypiPackagesAsync(int? Feed_Id)
            {
                return this.ExecuteTableAsync<Tables.PypiPackages>("Legacy_GetPypiPackages", DB.Context.ArgFactory.Legacy_GetPypiPackages(Feed_Id));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.RpmPackages&gt;, IEnumerable&lt;Tables.RpmPackageVersions&gt;</returns>
            public Outputs.Legacy_GetRpmPackages Legacy_GetRpmPackages(int? Feed_Id)
            {
                // Two result sets are read here, one fewer than in the npm and NuGet forms. The
                // reads stay tied to the procedure's SELECT order.
                var procArgs = DB.Context.ArgFactory.Legacy_GetRpmPackages(Feed_Id);
                using var reader = this.Execute("Legacy_GetRpmPackages", procArgs, DatabaseCommandReturnType.Auto);
                // Packages are read before versions. Swapping these lines would map each set onto
                // the wrong type.
                var tableRpmPackages = ReadAndAdvance<Tables.RpmPackages>(reader);
                var tableRpmPackageVersions = ReadAndAdvance<Tables.RpmPackageVersions>(reader);
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetRpmPackages()
                {
                    RpmPackages = tableRpmPackages,
                    RpmPackageVersions = tableRpmPackageVersions
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.RpmPackages&gt;, IList&lt;Tables.RpmPackageVersions&gt;</returns>
            public async System.Threading.Tasks.Task<Outputs.Legacy_GetRpmPackages> Legacy_GetRpmPackagesAsync(int? Feed_Id)
            {
                // This has the same two-set, fixed-order read as the blocking form.
                var procArgs = DB.Context.ArgFactory.Legacy_GetRpmPackages(Feed_Id);
                using var reader = await this.ExecuteAsync("Legacy_GetRpmPackages", procArgs, DatabaseCommandReturnType.Auto).ConfigureAwait(false);
                var tableRpmPackages = await ReadAndAdvanceAsync<Tables.RpmPackages>(reader).ConfigureAwait(false);
                var tableRpmPackageVersions = await ReadAndAdvanceAsync<Tables.RpmPackageVersions>(reader).ConfigureAwait(false);
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetRpmPackages()
                {
                    RpmPackages = tableRpmPackages,
                    RpmPackageVersions = tableRpmPackageVersions
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.RubyGems&gt;, IEnumerable&lt;Tables.RubyGemVersions&gt;</returns>
            public Outputs.Legacy_GetRubyGems Legacy_GetRubyGems(int? Feed_Id)
            {
                // Gems are read before versions. This depends on the procedure returning them in
                // that order.
                var procArgs = DB.Context.ArgFactory.Legacy_GetRubyGems(Feed_Id);
                using var reader = this.Execute("Legacy_GetRubyGems", procArgs, DatabaseCommandReturnType.Auto);
                var tableRubyGems = ReadAndAdvance<Tables.RubyGems>(reader);
                var tableRubyGemVersions = ReadAndAdvance<Tables.RubyGemVersions>(reader);
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetRubyGems()
                {
                    RubyGems = tableRubyGems,
                    RubyGemVersions = tableRubyGemVersions
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.RubyGems&gt;, IList&lt;Tables.RubyGemVersions&gt;</returns>
            public async System.Threading.Tasks.Task<Outputs.Legacy_GetRubyGems> Legacy_GetRubyGemsAsync(int? Feed_Id)
            {
                // This has the same two-set, fixed-order read as the blocking form.
                var procArgs = DB.Context.ArgFactory.Legacy_GetRubyGems(Feed_Id);
                using var reader = await this.ExecuteAsync("Legacy_GetRubyGems", procArgs, DatabaseCommandReturnType.Auto).ConfigureAwait(false);
                var tableRubyGems = await ReadAndAdvanceAsync<Tables.RubyGems>(reader).ConfigureAwait(false);
                var tableRubyGemVersions = await ReadAndAdvanceAsync<Tables.RubyGemVersions>(reader).ConfigureAwait(false);
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetRubyGems()
                {
                    RubyGems = tableRubyGems,
                    RubyGemVersions = tableRubyGemVersions
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.AlreFenPackages&gt;, IEnumerable&lt;Tables.AlreFenPackageVersions&gt;</returns>
            public Outputs.Legacy_GetUniversalPackages Legacy_GetUniversalPackages(int? Feed_Id)
            {
                // The AlreFenPackages set is read before AlreFenPackageVersions. This depends on the
                // procedure returning them in that order.
                var procArgs = DB.Context.ArgFactory.Legacy_GetUniversalPackages(Feed_Id);
                using var reader = this.Execute("Legacy_GetUniversalPackages", procArgs, DatabaseCommandReturnType.Auto);
                var tableAlreFenPackages = ReadAndAdvance<Tables.AlreFenPackages>(reader);
                var tableAlreFenPackageVersions = ReadAndAdvance<Tables.AlreFenPackageVersions>(reader);
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetUniversalPackages()
                {
                    AlreFenPackages = tableAlreFenPackages,
                    AlreFenPackageVersions = tableAlreFenPackageVersions
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.AlreFenPackages&gt;, IList&lt;Tables.AlreFenPackageVersions&gt;</returns>
            public async System.Threading.Tasks.Task<Outputs.Legacy_GetUniversalPackages> Legacy_GetUniversalPackagesAsync(int? Feed_Id)
            {
                // This has the same two-set, fixed-order read as the blocking form.
                var procArgs = DB.Context.ArgFactory.Legacy_GetUniversalPackages(Feed_Id);
                using var reader = await this.ExecuteAsync("Legacy_GetUniversalPackages", procArgs, DatabaseCommandReturnType.Auto).ConfigureAwait(false);
                var tableAlreFenPackages = await ReadAndAdvanceAsync<Tables.AlreFenPackages>(reader).ConfigureAwait(false);
                var tableAlreFenPackageVersions = await ReadAndAdvanceAsync<Tables.AlreFenPackageVersions>(reader).ConfigureAwait(false);
                reader.CopyOutputValues(procArgs);
                return new Outputs.Legacy_GetUniversalPackages()
                {
                    AlreFenPackages = tableAlreFenPackages,
                    AlreFenPackageVersions = tableAlreFenPackageVersions
                };
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IEnumerable&lt;Tables.VsixPackages&gt;</returns>
            public System.Collections.Generic.IEnumerable<Tables.VsixPackages> Legacy_GetVsixPackages(int? Feed_Id)
            {
                return this.EnumerateTable<Tables.VsixPackages>("Legacy_GetVsixPackages", DB.Context.ArgFactory.Legacy_GetVsixPackages(Feed_Id));
            }

            /// <summary>
            /// DEPRECATED: is no longer used; returns packages (flattened correctly) for native feeds.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>IList&lt;Tables.VsixPackages&gt;</returns>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.VsixPackages>> Legacy_GetVsixPackagesAsync(int? Feed_Id)
            {
                return this.ExecuteTableAsync<Tables.VsixPackages>("Legacy_GetVsixPackages", DB.Context.ArgFactory.Legacy_GetVsixPackages(Feed_Id));
            }

            /// <summary>
            /// Migrate legacy-style NuGet symbol packages (e.g. pkg.symbols.nupkg) to the new symbol server.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            public void Legacy_MigrateNuGetSymbolPackages(int? Feed_Id)
            {
                // This makes one procedure call for the given feed and returns no result.
                this.ExecuteNonQuery("Legacy_MigrateNuGetSymbolPackages", DB.Context.ArgFactory.Legacy_MigrateNuGetSymbolPackages(Feed_Id));
            }

            /// <summary>
            /// Migrate legacy-style NuGet symbol packages (e.g. pkg.symbols.nupkg) to the new symbol server.
            /// </summary>
            /// <param name="Feed_Id">@Feed_Id.</param>
            /// <returns>Task</returns>
            public System.Threading.Tasks.Task Legacy_MigrateNuGetSymbolPackagesAsync(int? Feed_Id)
            {
                return this.ExecuteNonQueryAsync("Legacy_MigrateNuGetSymbolPackages", DB.Context.ArgFactory.Legacy_MigrateNuGetSymbolPackages(Feed_Id));
            }

            /// <summary>
            /// Creates a database-stored license; returns the License_Id of the license if it was created;
            /// if it already exists for the specified Identifier_Text, the existing License_Id is returned
            /// and no data is updated.
            /// </summary>
            /// <param name="External_Id">@External_Id.</param>
            /// <param name="Title_Text">@Title_Text.</param>
            /// <param name="License_Id">@License_Id.</param>
            public int? Licenses_CreateLicense(string External_Id = default, string Title_Text = default, int? License_Id = default)
            {
                // The trailing 2 is passed to ExecuteScalar alongside the three arguments; the
                // License_Id parameter is third in the argument list. The result is nullable, so
                // callers must handle null.
                return this.ExecuteScalar<int?>("Licenses_CreateLicense", DB.Context.ArgFactory.Licenses_CreateLicense(External_Id, Title_Text, License_Id), 2);
            }

            /// <summary>
            /// Creates a database-stored license; returns the License_Id of the license if it was created;
            /// if it already exists for the specified Identifier_Text, the existing License_Id is returned
            /// and no data is updated.
            /// </summary>
            /// <param name="External_Id">@External_Id.</param>
            /// <param name="Title_Text">@Title_Text.</param>
            /// <param name="License_Id">@License_Id.</param>
            public System.Threading.Tasks.Task<int?> Licenses_CreateLicenseAsync(string External_Id = default, string Title_Text = default, int? License_Id = default)
            {
                // This passes the same trailing 2 as the blocking form. Keep the two in step if
                // the argument list changes.
                return this.ExecuteScalarAsync<int?>("Licenses_CreateLicense", DB.Context.ArgFactory.Licenses_CreateLicense(External_Id, Title_Text, License_Id), 2);
            }

            /// <summary>
            /// Adds an entry to an existing license's internal file collection, which can contain
            /// built-in licenses (for instance, the standard MIT license), or the full text of a
            /// non-standard license.
            /// </summary>
            /// <param name="License_Id">@License_Id.</param>
            /// <param name="File_Hash_Bytes">@File_Hash_Bytes.</param>
            /// <param name="File_Description_Text">@File_Description_Text.</param>
            /// <param name="File_Contents_Bytes">@File_Contents_Bytes.</param>
            public void Licenses_CreateLicenseFile(int? License_Id, byte[] File_Hash_Bytes, string File_Description_Text, VarBinaryInput File_Contents_Bytes)
            {
                // The hash, description and contents are passed through unchanged. Both forms
                // build their arguments with the same ArgFactory call, so they cannot drift apart.
                this.ExecuteNonQuery("Licenses_CreateLicenseFile", DB.Context.ArgFactory.Licenses_CreateLicenseFile(License_Id, File_Hash_Bytes, File_Description_Text, File_Contents_Bytes));
            }

            /// <summary>
            /// Adds an entry to an existing license's internal file collection, which can contain
            /// built-in licenses (for instance, the standard MIT license), or the full text of a
            /// non-standard license.
            /// </summary>
            /// <param name="License_Id">@License_Id.</param>
            /// <param name="File_Hash_Bytes">@File_Hash_Bytes.</param>
            /// <param name="File_Description_Text">@File_Description_Text.</param>
            /// <param name="File_Contents_Bytes">@File_Contents_Bytes.</param>
            /// <returns>Task</returns>
            public System.Threading.Tasks.Task Licenses_CreateLicenseFileAsync(int? License_Id, byte[] File_Hash_Bytes, string File_Description_Text, VarBinaryInput File_Contents_Bytes)
            {
                return this.ExecuteNonQueryAsync("Licenses_CreateLicenseFile", DB.Context.ArgFactory.Licenses_CreateLicenseFile(License_Id, File_Hash_Bytes, File_Description_Text, File_Contents_Bytes));
            }

            /// <summary>
            /// Removes a license; license files are cascade deleted; packages are fixed later.
            /// </summary>
            /// <param name="License_Id">@License_Id.</param>
            public void Licenses_DeleteLicense(int? License_Id)
            {
                // Per the summary above, deleting a license also cascade-deletes its license
                // files, while package records are left to be fixed later.
                this.ExecuteNonQuery("Licenses_DeleteLicense", DB.Context.ArgFactory.Licenses_DeleteLicense(License_Id));
            }

            /// <summary>
            /// Removes a license; license files are cascade deleted; packages are fixed later.
            /// </summary>
            /// <param name="License_Id">@License_Id.</param>
            /// <returns>Task</returns>
            public System.Threading.Tasks.Task Licenses_DeleteLicenseAsync(int? License_Id)
            {
                return this.ExecuteNonQueryAsync("Licenses_DeleteLicense", DB.Context.ArgFactory.Licenses_DeleteLicense(License_Id));
            }

            /// <summary>
            /// Removes an orphaned, non-external license file, from LicenseFiles table only
            /// (data stored externally, by the application, must be removed by the application). 
            /// </summary>
            /// <param name="File_Hash_Bytes">@File_Hash_Bytes.</param>
            public void Licenses_DeleteLicenseFile(byte[] File_Hash_Bytes)
            {
                // Per the summary above, only the LicenseFiles row is removed. Contents stored
                // outside the database stay until the application deletes them.
                this.ExecuteNonQuery("Licenses_DeleteLicenseFile", DB.Context.ArgFactory.Licenses_DeleteLicenseFile(File_Hash_Bytes));
            }

            /// <summary>
            /// Removes an orphaned, non-external license file, from LicenseFiles table only
            /// (data stored externally, by the application, must be removed by the application). 
            /// </summary>
            /// <param name="File_Hash_Bytes">@File_Hash_Bytes.</param>
            /// <returns>Task</returns>
            public System.Threading.Tasks.Task Licenses_DeleteLicenseFileAsync(byte[] File_Hash_Bytes)
            {
                return this.ExecuteNonQueryAsync("Licenses_DeleteLicenseFile", DB.Context.ArgFactory.Licenses_DeleteLicenseFile(File_Hash_Bytes));
            }

            /// <summary>
            /// Fetch all license data in 6 SELECT statements (a single round-trip to the database).
            /// </summary>
            /// <returns>IEnumerable&lt;Tables.Licenses&gt;, IEnumerable&lt;Tables.LicensePackageVersionIds_Extended&gt;, IEnumerable&lt;Tables.LicensePackageNameIds_Extended&gt;, IEnumerable&lt;Tables.LicenseSpdxIds&gt;, IEnumerable&lt;Tables.LicenseFiles&gt;, IEnumerable&lt;Tables.LicenseUrls&gt;</returns>
            public Outputs.Licenses_GetAllLicenseData Licenses_GetAllLicenseData()
            {
                // The procedure takes no parameters, but procArgs is kept so that CopyOutputValues
                // has a target.
                var procArgs = DB.Context.ArgFactory.Licenses_GetAllLicenseData();
                // One call returns six result sets in a single round-trip. The reader must not be
                // disposed before all six have been read.
                using var reader = this.Execute("Licenses_GetAllLicenseData", procArgs, DatabaseCommandReturnType.Auto);
                var tableLicenses = ReadAndAdvance<Tables.Licenses>(reader);
                var tableLicensePackageVersionIds_Extended = ReadAndAdvance<Tables.LicensePackageVersionIds_Extended>(reader);
                var tableLicensePackageNameIds_Extended = ReadAndAdvance<Tables.LicensePackageNameIds_Extended>(reader);
                var tableLicenseSpdxIds = ReadAndAdvance<Tables.LicenseSpdxIds>(reader);
                var tableLicenseFiles = ReadAndAdvance<Tables.LicenseFiles>(reader);
                var tableLicenseUrls = ReadAndAdvance<Tables.LicenseUrls>(reader);
                // Output values are copied only after the sixth result set has been consumed.
                reader.CopyOutputValues(procArgs);
                return new Outputs.Licenses_GetAllLicenseData()
                {
                    Licenses = tableLicenses,
                    LicensePackageVersionIds_Extended = tableLicensePackageVersionIds_Extended,
                    LicensePackageNameIds_Extended = tableLicensePackageNameIds_Extended,
                    LicenseSpdxIds = tableLicenseSpdxIds,
                    LicenseFiles = tableLicenseFiles,
                    LicenseUrls = tableLicenseUrls
                };
            }

            /// <summary>
            /// Fetch all license data in 6 SELECT statements (a single round-trip to the database).
            /// </summary>
            /// <returns>IList&lt;Tables.Licenses&gt;, IList&lt;Tables.LicensePackageVersionIds_Extended&gt;, IList&lt;Tables.LicensePackageNameIds_Extended&gt;, IList&lt;Tables.LicenseSpdxIds&gt;, IList&lt;Tables.LicenseFiles&gt;, IList&lt;Tables.LicenseUrls&gt;</returns>
            public async System.Threading.Tasks.Task<Outputs.Licenses_GetAllLicenseData> Licenses_GetAllLicenseDataAsync()
            {
                var procArgs = DB.Context.ArgFactory.Licenses_GetAllLicenseData();
                // All six sets come from one reader, so the awaits below must stay sequential and
                // in the same order.
                using var reader = await this.ExecuteAsync("Licenses_GetAllLicenseData", procArgs, DatabaseCommandReturnType.Auto).ConfigureAwait(false);
                var tableLicenses = await ReadAndAdvanceAsync<Tables.Licenses>(reader).ConfigureAwait(false);
                var tableLicensePackageVersionIds_Extended = await ReadAndAdvanceAsync<Tables.LicensePackageVersionIds_Extended>(reader).ConfigureAwait(false);
                var tableLicensePackageNameIds_Extended = await ReadAndAdvanceAsync<Tables.LicensePackageNameIds_Extended>(reader).ConfigureAwait(false);
                var tableLicenseSpdxIds = await ReadAndAdvanceAsync<Tables.LicenseSpdxIds>(reader).ConfigureAwait(false);
                var tableLicenseFiles = await ReadAndAdvanceAsync<Tables.LicenseFiles>(reader).ConfigureAwait(false);
                var tableLicenseUrls = await ReadAndAdvanceAsync<Tables.LicenseUrls>(reader).ConfigureAwait(false);
                // This runs only after every result set has been read, as in the blocking form.
                reader.CopyOutputValues(procArgs);
                return new Outputs.Licenses_GetAllLicenseData()
                {
                    Licenses = tableLicenses,
                    LicensePackageVersionIds_Extended = tableLicensePackageVersionIds_Extended,
                    LicensePackageNameIds_Extended = tableLicensePackageNameIds_Extended,
                    LicenseSpdxIds = tableLicenseSpdxIds,
                    LicenseFiles = tableLicenseFiles,
                    LicenseUrls = tableLicenseUrls
                };
            }

            /// <summary>
            /// Obtains list of builds using this license (e.g. tied to artifacts in build).
            /// </summary>
            /// <param name="License_Id">@License_Id.</param>
            /// <param name="Max_Count">@Max_Count.</param>
            /// <returns>IEnumerable&lt;Tables.ProjectBuilds_Extended&gt;</returns>
            public System.Collections.Generic.IEnumerable<Tables.ProjectBuilds_Extended> Licenses_GetBuildsByLicense(int? License_Id, int? Max_Count = default)
            {
                // Max_Count defaults to null, and the same value is passed on to the procedure.
                return this.EnumerateTable<Tables.ProjectBuilds_Extended>("Licenses_GetBuildsByLicense", DB.Context.ArgFactory.Licenses_GetBuildsByLicense(License_Id, Max_Count));
            }

            /// <summary>
            /// Obtains list of builds using this license (e.g. tied to artifacts in build).
            /// </summary>
            /// <param name="License_Id">@License_Id.</param>
            /// <param name="Max_Count">@Max_Count.</param>
            /// <returns>IList&lt;Tables.ProjectBuilds_Extended&gt;</returns>
            public System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.ProjectBuilds_Extended>> Licenses_GetBuildsByLicenseAsync(int? License_Id, int? Max_Count = default)
            {
                // The task form returns an IList that has already been materialized, while the
                // blocking form returns an IEnumerable.
                return this.ExecuteTableAsync<Tables.ProjectBuilds_Extended>("Licenses_GetBuildsByLicense", DB.Context.ArgFactory.Licenses_GetBuildsByLicense(License_Id, Max_Count));
            }

            /// <summary>
            /// Fetches the data of a single license, by ID or external ID.
            /// </summary>
            /// <param name="License_Id">@License_Id.</param>
            /// <param name="External_Id">@External_Id.</param>
            public Tables.Licenses_Extended Licenses_GetLicense(int? License_Id = default, string External_Id = default)
            {
                // Either License_Id or External_Id may be given; both default to null. ExecuteRow
                // maps one result row to Licenses_Extended.
                return this.ExecuteRow<Tables.Licenses_Extended>("Licenses_GetLicense", DB.Context.ArgFactory.Licenses_GetLicense(License_Id, External_Id));
            }
        }
    }
}
