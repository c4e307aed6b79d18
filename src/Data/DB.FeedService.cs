/*
 * Exposes feed, usage-instruction, error-handling, Helm chart image and legacy package calls as
 * static one-line methods. Each method hands its arguments to the matching method on
 * Context.Default, unchanged and in the same order. Each call comes in a blocking form and an
 * Async form with the same parameters, so a caller can pick either without changing arguments.
 * Blocking forms that return rows call ToList on what the context gives back, while Async forms
 * return the context's task as is. Nothing is stored here, and every call reads Context.Default
 * again when it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Data;

namespace Privobex.AlreFen.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Every argument after Feed_Id defaults to null, so a caller can name only the properties
        /// it wants to pass, and the rest reach the context as null. Arguments are forwarded by
        /// position, and many of them are strings, so reordering parameters here or in the context
        /// would swap values without a compile error. AllowUnknownLicenses_Indicator2 and
        /// AllowNoncompliant_Indicator are strings, unlike the YNIndicator? flags, and pass through
        /// untouched.
        /// </summary>
        public static void Feeds_SetFeedProperty(int? Feed_Id, string Feed_Name = null, string Feed_Description = null, YNIndicator? Active_Indicator = null, YNIndicator? Cache_Connectors_Indicator = null, string FeedType_Name = null, string DropPath_Text = null, string FeedPathOverride_Text = null, string PackageStoreConfiguration_Xml = null, string AllowUnknownLicenses_Indicator2 = null, string AllowNoncompliant_Indicator = null, string FeedConfiguration_Xml = null, string ReplicationConfiguration_Xml = null, YNIndicator? PolicyUpdated_Indicator = null) => Context.Default.Feeds_SetFeedProperty(Feed_Id,Feed_Name,Feed_Description,Active_Indicator,Cache_Connectors_Indicator,FeedType_Name,DropPath_Text,FeedPathOverride_Text,PackageStoreConfiguration_Xml,AllowUnknownLicenses_Indicator2,AllowNoncompliant_Indicator,FeedConfiguration_Xml,ReplicationConfiguration_Xml,PolicyUpdated_Indicator);

        /// <summary>
        /// It has the same parameter list and defaults as the blocking form. Nothing is awaited
        /// here, so the context's task is returned without wrapping and completes when that task
        /// does.
        /// </summary>
        public static System.Threading.Tasks.Task Feeds_SetFeedPropertyAsync(int? Feed_Id, string Feed_Name = null, string Feed_Description = null, YNIndicator? Active_Indicator = null, YNIndicator? Cache_Connectors_Indicator = null, string FeedType_Name = null, string DropPath_Text = null, string FeedPathOverride_Text = null, string PackageStoreConfiguration_Xml = null, string AllowUnknownLicenses_Indicator2 = null, string AllowNoncompliant_Indicator = null, string FeedConfiguration_Xml = null, string ReplicationConfiguration_Xml = null, YNIndicator? PolicyUpdated_Indicator = null) => Context.Default.Feeds_SetFeedPropertyAsync(Feed_Id,Feed_Name,Feed_Description,Active_Indicator,Cache_Connectors_Indicator,FeedType_Name,DropPath_Text,FeedPathOverride_Text,PackageStoreConfiguration_Xml,AllowUnknownLicenses_Indicator2,AllowNoncompliant_Indicator,FeedConfiguration_Xml,ReplicationConfiguration_Xml,PolicyUpdated_Indicator);

        /// <summary>
        /// Both arguments are nullable and passed on as given. This layer makes no check on Feed_Id
        /// or LastSync_Date, so a null reaches the context unchanged.
        /// </summary>
        public static void Feeds_SetLastSyncDate(int? Feed_Id, DateTime? LastSync_Date) => Context.Default.Feeds_SetLastSyncDate(Feed_Id,LastSync_Date);

        public static System.Threading.Tasks.Task Feeds_SetLastSyncDateAsync(int? Feed_Id, DateTime? LastSync_Date) => Context.Default.Feeds_SetLastSyncDateAsync(Feed_Id,LastSync_Date);

        /// <summary>
        /// The context's int? result is returned directly, so a caller must be ready for null.
        /// FeedUsageInstruction_Id is last and optional: leaving it out sends null, and passing a
        /// value sends that value, but what each case does is decided by the context.
        /// </summary>
        public static int? FeedUsageInstructions_CreateOrUpdateUsageInstructions(int? Feed_Id, string FeedUsageInstruction_Name = null, string FeedUsageInstruction_Instructions = null, int? FeedUsageInstruction_Id = null) => Context.Default.FeedUsageInstructions_CreateOrUpdateUsageInstructions(Feed_Id,FeedUsageInstruction_Name,FeedUsageInstruction_Instructions,FeedUsageInstruction_Id);

        public static System.Threading.Tasks.Task<int?> FeedUsageInstructions_CreateOrUpdateUsageInstructionsAsync(int? Feed_Id, string FeedUsageInstruction_Name = null, string FeedUsageInstruction_Instructions = null, int? FeedUsageInstruction_Id = null) => Context.Default.FeedUsageInstructions_CreateOrUpdateUsageInstructionsAsync(Feed_Id,FeedUsageInstruction_Name,FeedUsageInstruction_Instructions,FeedUsageInstruction_Id);

        /// <summary>
        /// A null FeedUsageInstruction_Id is forwarded as null, with no check here.
        /// </summary>
        public static void FeedUsageInstructions_DeleteUsageInstruction(int? FeedUsageInstruction_Id) => Context.Default.FeedUsageInstructions_DeleteUsageInstruction(FeedUsageInstruction_Id);

        public static System.Threading.Tasks.Task FeedUsageInstructions_DeleteUsageInstructionAsync(int? FeedUsageInstruction_Id) => Context.Default.FeedUsageInstructions_DeleteUsageInstructionAsync(FeedUsageInstruction_Id);

        /// <summary>
        /// ToList copies the context's sequence into a new List before returning. The query is
        /// therefore fully read inside this call, and the caller gets an indexable list it can
        /// enumerate again. If the context returned null, ToList would throw ArgumentNullException.
        /// FeedUsageInstruction_Id defaults to null, while Feed_Id has no default and must be
        /// passed, though it may be null.
        /// </summary>
        public static IList<Tables.FeedUsageInstructions> FeedUsageInstructions_GetUsageInstructions(int? Feed_Id, int? FeedUsageInstruction_Id = null) => Context.Default.FeedUsageInstructions_GetUsageInstructions(Feed_Id,FeedUsageInstruction_Id).ToList();

        /// <summary>
        /// There is no ToList here: the context's task must already produce an IList, and that task
        /// is returned as is.
        /// </summary>
        public static System.Threading.Tasks.Task<IList<Tables.FeedUsageInstructions>> FeedUsageInstructions_GetUsageInstructionsAsync(int? Feed_Id, int? FeedUsageInstruction_Id = null) => Context.Default.FeedUsageInstructions_GetUsageInstructionsAsync(Feed_Id,FeedUsageInstruction_Id);

        /// <summary>
        /// It takes no arguments and returns nothing, so all of its effect lies in
        /// Context.Default.HandleError.
        /// </summary>
        public static void HandleError() => Context.Default.HandleError();

        public static System.Threading.Tasks.Task HandleErrorAsync() => Context.Default.HandleErrorAsync();

        /// <summary>
        /// Four of the six arguments are int? in a row: DockerFeed_Id, DockerRepository_Id,
        /// Chart_Feed_Id and Chart_PackageVersion_Id. Transposing any two would still compile, so
        /// their order must keep matching the context's signature.
        /// </summary>
        public static void HelmChartDockerImages_CreateImage(string DockerRepository_Name, string Tag_Name, int? DockerFeed_Id, int? DockerRepository_Id, int? Chart_Feed_Id, int? Chart_PackageVersion_Id) => Context.Default.HelmChartDockerImages_CreateImage(DockerRepository_Name,Tag_Name,DockerFeed_Id,DockerRepository_Id,Chart_Feed_Id,Chart_PackageVersion_Id);

        public static System.Threading.Tasks.Task HelmChartDockerImages_CreateImageAsync(string DockerRepository_Name, string Tag_Name, int? DockerFeed_Id, int? DockerRepository_Id, int? Chart_Feed_Id, int? Chart_PackageVersion_Id) => Context.Default.HelmChartDockerImages_CreateImageAsync(DockerRepository_Name,Tag_Name,DockerFeed_Id,DockerRepository_Id,Chart_Feed_Id,Chart_PackageVersion_Id);

        public static void HelmChartDockerImages_DeleteImage(int? HelmChartDockerImages_Id) => Context.Default.HelmChartDockerImages_DeleteImage(HelmChartDockerImages_Id);

        public static System.Threading.Tasks.Task HelmChartDockerImages_DeleteImageAsync(int? HelmChartDockerImages_Id) => Context.Default.HelmChartDockerImages_DeleteImageAsync(HelmChartDockerImages_Id);

        /// <summary>
        /// Both ids are required parameters but may be null. As with the other row-returning calls,
        /// the result is copied into a list before returning.
        /// </summary>
        public static IList<Tables.HelmChartDockerImages_Extended> HelmChartDockerImages_GetImages(int? Chart_Feed_Id, int? Chart_PackageVersion_Id) => Context.Default.HelmChartDockerImages_GetImages(Chart_Feed_Id,Chart_PackageVersion_Id).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.HelmChartDockerImages_Extended>> HelmChartDockerImages_GetImagesAsync(int? Chart_Feed_Id, int? Chart_PackageVersion_Id) => Context.Default.HelmChartDockerImages_GetImagesAsync(Chart_Feed_Id,Chart_PackageVersion_Id);

        /// <summary>
        /// It returns the same row type as HelmChartDockerImages_GetImages but is keyed by
        /// DockerFeed_Id, Repository_Name and Tag_Name instead of chart ids. The rows are copied
        /// with ToList.
        /// </summary>
        public static IList<Tables.HelmChartDockerImages_Extended> HelmChartDockerImages_GetImagesByTag(int? DockerFeed_Id, string Repository_Name, string Tag_Name) => Context.Default.HelmChartDockerImages_GetImagesByTag(DockerFeed_Id,Repository_Name,Tag_Name).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.HelmChartDockerImages_Extended>> HelmChartDockerImages_GetImagesByTagAsync(int? DockerFeed_Id, string Repository_Name, string Tag_Name) => Context.Default.HelmChartDockerImages_GetImagesByTagAsync(DockerFeed_Id,Repository_Name,Tag_Name);

        /// <summary>
        /// The Legacy_ getters for Conda, Debian, Helm, PyPI and VSIX each return one list of rows
        /// and call ToList. The npm, NuGet, RPM, Ruby gem and universal getters instead return a
        /// DB.Outputs type that is passed back untouched.
        /// </summary>
        public static IList<Tables.CondaPackages> Legacy_GetCondaPackages(int? Feed_Id) => Context.Default.Legacy_GetCondaPackages(Feed_Id).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.CondaPackages>> Legacy_GetCondaPackagesAsync(int? Feed_Id) => Context.Default.Legacy_GetCondaPackagesAsync(Feed_Id);

        public static IList<Tables.DebianPackages> Legacy_GetDebianPackages(int? Feed_Id) => Context.Default.Legacy_GetDebianPackages(Feed_Id).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.DebianPackages>> Legacy_GetDebianPackagesAsync(int? Feed_Id) => Context.Default.Legacy_GetDebianPackagesAsync(Feed_Id);

        public static IList<Tables.HelmCharts> Legacy_GetHelmCharts(int? Feed_Id) => Context.Default.Legacy_GetHelmCharts(Feed_Id).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.HelmCharts>> Legacy_GetHelmChartsAsync(int? Feed_Id) => Context.Default.Legacy_GetHelmChartsAsync(Feed_Id);

        /// <summary>
        /// The context's DB.Outputs.Legacy_GetNpmPackages object is returned directly with no
        /// ToList, so its contents keep the shape the context built.
        /// </summary>
        public static DB.Outputs.Legacy_GetNpmPackages Legacy_GetNpmPackages(int? Feed_Id) => Context.Default.Legacy_GetNpmPackages(Feed_Id);

        public static System.Threading.Tasks.Task<DB.Outputs.Legacy_GetNpmPackages> Legacy_GetNpmPackagesAsync(int? Feed_Id) => Context.Default.Legacy_GetNpmPackagesAsync(Feed_Id);

        public static DB.Outputs.Legacy_GetNuGetPackages Legacy_GetNuGetPackages(int? Feed_Id) => Context.Default.Legacy_GetNuGetPackages(Feed_Id);

        public static System.Threading.Tasks.Task<DB.Outputs.Legacy_GetNuGetPackages> Legacy_GetNuGetPackagesAsync(int? Feed_Id) => Context.Default.Legacy_GetNuGetPackagesAsync(Feed_Id);

        public static IList<Tables.PypiPackages> Legacy_GetPypiPackages(int? Feed_Id) => Context.Default.Legacy_GetPypiPackages(Feed_Id).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.PypiPackages>> Legacy_GetPypiPackagesAsync(int? Feed_Id) => Context.Default.Legacy_GetPypiPackagesAsync(Feed_Id);

        public static DB.Outputs.Legacy_GetRpmPackages Legacy_GetRpmPackages(int? Feed_Id) => Context.Default.Legacy_GetRpmPackages(Feed_Id);

        public static System.Threading.Tasks.Task<DB.Outputs.Legacy_GetRpmPackages> Legacy_GetRpmPackagesAsync(int? Feed_Id) => Context.Default.Legacy_GetRpmPackagesAsync(Feed_Id);

        public static DB.Outputs.Legacy_GetRubyGems Legacy_GetRubyGems(int? Feed_Id) => Context.Default.Legacy_GetRubyGems(Feed_Id);

        public static System.Threading.Tasks.Task<DB.Outputs.Legacy_GetRubyGems> Legacy_GetRubyGemsAsync(int? Feed_Id) => Context.Default.Legacy_GetRubyGemsAsync(Feed_Id);

        public static DB.Outputs.Legacy_GetUniversalPackages Legacy_GetUniversalPackages(int? Feed_Id) => Context.Default.Legacy_GetUniversalPackages(Feed_Id);

        public static System.Threading.Tasks.Task<DB.Outputs.Legacy_GetUniversalPackages> Legacy_GetUniversalPackagesAsync(int? Feed_Id) => Context.Default.Legacy_GetUniversalPackagesAsync(Feed_Id);

        public static IList<Tables.VsixPackages> Legacy_GetVsixPackages(int? Feed_Id) => Context.Default.Legacy_GetVsixPackages(Feed_Id).ToList();

        public static System.Threading.Tasks.Task<IList<Tables.VsixPackages>> Legacy_GetVsixPackagesAsync(int? Feed_Id) => Context.Default.Legacy_GetVsixPackagesAsync(Feed_Id);

        /// <summary>
        /// No result comes back to the caller, and Feed_Id is forwarded as given.
        /// </summary>
        public static void Legacy_MigrateNuGetSymbolPackages(int? Feed_Id) => Context.Default.Legacy_MigrateNuGetSymbolPackages(Feed_Id);

        /// <summary>
        /// It returns the context's task directly, with the same single Feed_Id argument as the
        /// blocking form.
        /// </summary>
        public static System.Threading.Tasks.Task Legacy_MigrateNuGetSymbolPackagesAsync(int? Feed_Id) => Context.Default.Legacy_MigrateNuGetSymbolPackagesAsync(Feed_Id);

    }
}
