using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions
{
	/// <summary>
	/// Re-reads every stored package of one NuGet, Chocolatey or PowerShell feed, records symbol
	/// and source presence, and repairs misnamed package files.
	/// </summary>
	public sealed class ReIndexNuGetFeedSymbolsExecution : ManualExecution
	{
		/// <summary>
		/// Null until the package list is loaded, so progress reports no percentage before then.
		/// </summary>
		private int? totalPackages;
		private int processedPackages;

		[Persistent]
		public int FeedId { get; set; }
		[Persistent]
		public bool UseTransaction { get; set; }
		[Persistent]
		public bool LogEveryPackage { get; set; }
		[Persistent]
		public bool DeleteOrphanedRecords { get; set; }

		public override ActiveExecutionStatus GetProgress()
		{
			// Integer percentage, e.g. 37 of 200 processed gives 18; a total of zero gives null
			// rather than dividing by zero.
			return new ActiveExecutionStatus("Indexing packages", totalPackages == null || totalPackages.Value == 0 ? null : 100 * this.processedPackages / totalPackages.Value);
		}

		public override async Task ExecuteAsync(IManualExecutionContext context)
		{
			using (var db = new Data.DB.Context())
			{
				var hadError = false;

				if (this.UseTransaction)
				{
					context.Log.LogDebug("Beginning database transaction...");
					// The transaction is begun before the feed checks, so an early return leaves
					// it neither committed nor rolled back.
					db.BeginTransaction();
					context.Log.LogDebug("Database transaction created.");
				}

				var feedConfig = await db.Feeds_GetFeedAsync(this.FeedId);
				if (feedConfig == null)
				{
					context.Log.LogError($"Feed (id={this.FeedId}) not found.");
					return;
				}
				if (feedConfig.FeedType_Name != "NuGet" && feedConfig.FeedType_Name != "Chocolatey" && feedConfig.FeedType_Name != "PowerShell")
				{
					context.Log.LogError($"Feed \"{feedConfig.FeedType_Name}\" is not a NuGet, Chocolatey, or PowerShell feed.");
					return;
				}

				var feed = new Privobex.AlreFen.Feeds.NuGet.NuGetFeed(feedConfig, db);

				//get packages
				context.Log.LogInformation("Gathering list of packages in feed...");
				var packages = await db.NuGetPackagesV2_GetPackagesAsync(this.FeedId);
				this.totalPackages = packages.Count;
				context.Log.LogInformation($"Found {this.totalPackages} packages.");
				// Grouping by package id lets the max version and max stable be computed once per
				// package name.
				var packagesByName = packages.GroupBy(p => p.NuGetPackageV2_Id);

				foreach (var group in packagesByName)
				{
					//pre-compute some version info so that we're not recalculating for every package
					var versions = group
						.Where(v => v.Listed_Indicator)
						.Select(p => Feeds.NuGet.NuGetVersion.Parse(p.FullVersion_Text))
						.ToList();
					string maxVersion, maxStable;
					// Only listed versions count toward the max versions written with each record.
					UpdateMaxVersions();

					foreach (var package in group)
					{
						//parse package file
						byte[] nuspecBytes;
						string targetFrameworks;
						bool hasSource;
						XElement symbols;
						try
						{
							var fakeId = new Extensibility.PackageStores.PackageStorePackageId(null, package.Package_Id, package.FullVersion_Text);

							using (var packageStream = await this.OpenPackageStreamAsync(package.Package_Id, package.FullVersion_Text, feed.PackageStore, context))
							{
								if (packageStream == null)
								{
									if (this.DeleteOrphanedRecords)
									{
										context.Log.LogWarning($"Package {package.Package_Id}.{package.FullVersion_Text} not found; removing database entry...");

										// Removing the orphan first keeps the recomputed max
										// values from pointing at a version whose record is being
										// deleted.
										versions.Remove(Feeds.NuGet.NuGetVersion.Parse(package.FullVersion_Text));
										UpdateMaxVersions();

										await db.NuGetPackagesV2_DeletePackageAsync(package.Feed_Id, package.Package_Id, package.Version_Text, maxVersion, maxStable);
										context.Log.LogInformation($"Package {package.Package_Id}.{package.FullVersion_Text} removed from index.");
									}
									else
									{
										context.Log.LogError($"Package {package.Package_Id}.{package.FullVersion_Text} not found.");
									}
									// Skipped and failed packages still count so progress reaches
									// 100 percent.
									this.processedPackages++;
									continue;
								}

								var metadata = Feeds.NuGet.ParsedNuGetPackage.Read(packageStream);

								nuspecBytes = metadata.Nuspec;
								_ = metadata.Package;
								targetFrameworks = metadata.TargetFrameworks;
								hasSource = metadata.HasSourceFiles;

								symbols = metadata.GetSymbolsXml();
							}
						}
						catch (Exception ex)
						{
							context.Log.LogError($"Error processing package {package.Package_Id}.{package.FullVersion_Text}: {ex}");
							// Any parse or read failure forces a rollback at the end when a
							// transaction is used; without one, earlier writes stay.
							hadError = true;
							this.processedPackages++;
							continue;
						}

						//log results
						if (this.LogEveryPackage)
						{
							if (symbols != null)
							{
								var filesCount = symbols.Elements("SymbolFile").Count();
								if (hasSource)
								{
									context.Log.LogDebug($"Package {package.Package_Id}:{package.FullVersion_Text} has source code and {filesCount} symbol files.");
								}
								else
								{
									context.Log.LogDebug($"Package {package.Package_Id}:{package.FullVersion_Text} has {filesCount} symbol files but no source code.");
								}
							}
							else if (hasSource)
							{
								context.Log.LogDebug($"Package {package.Package_Id}:{package.FullVersion_Text} has source code but no symbol files.");
							}
							else
							{
								context.Log.LogDebug($"Package {package.Package_Id}:{package.FullVersion_Text} has no source code or symbol files.");
							}
						}

						//record results
						await db.NuGetPackagesV2_CreateOrUpdatePackageAsync(
							FeedId: feed.FeedId,
							PackageName: package.Package_Id,
							FormattedVersion: package.Version_Text,
							FullVersion: package.FullVersion_Text,
							PublishDate: package.Published_Date,
							PackageSize: package.Package_Size,
							PackageHash_SHA1: package.PackageHash_SHA1_Bytes,
							PackageHash_SHA512: package.PackageHash_SHA512_Bytes,
							TargetFrameworks: targetFrameworks,
							Nuspec: nuspecBytes,
							Symbols_Indicator: symbols != null,
							SourceCode_Indicator: hasSource,
							Cached_Indicator: package.Cached_Indicator,
							Listed_Indicator: package.Listed_Indicator,
							OverwriteMaxVersion: maxVersion,
							OverwriteMaxStable: maxStable,
							SymbolsXml: symbols?.ToString(SaveOptions.DisableFormatting),
							PackageHash_Verified: true
						);
						// Every record is rewritten with the hash marked verified, even though the
						// hashes are copied unchanged from the existing row.
						this.processedPackages++;
					}

					void UpdateMaxVersions()
					{
						// DefaultIfEmpty gives null when no listed version remains, so the max
						// value becomes null instead of Max throwing.
						maxVersion = versions.DefaultIfEmpty().Max()?.UniquePart;
						maxStable = versions.Where(v => !v.IsPrerelease).DefaultIfEmpty().Max()?.UniquePart;
					}
				}

				// Deletion records are processed even when package errors occurred; they are
				// rolled back with everything else in that case.
				await ProcessDeletedRecordsAsync(db, context);

				if (this.UseTransaction)
				{
					if (hadError)
					{
						context.Log.LogDebug("Attempting rollback...");
						db.RollbackTransaction();
						context.Log.LogDebug("Rollback successful.");
					}
					else
					{
						context.Log.LogDebug("Committing database transaction...");
						db.CommitTransaction();
						context.Log.LogDebug("Database transaction committed.");
					}
				}
			}
		}

		/// <summary>
		/// Opens the package file under its unique version name, renaming a misnamed file on a file
		/// system store first; returns null when nothing usable is found.
		/// </summary>
		private async Task<Stream> OpenPackageStreamAsync(string name, string version, Extensibility.PackageStores.PackageStore packageStore, IManualExecutionContext context)
		{
			var parsedVersion = Feeds.NuGet.NuGetVersion.Parse(version);
			// The store id uses the unique part of the version, so files named with the full
			// version text are not found here.
			var correctId = new Extensibility.PackageStores.PackageStorePackageId(null, name, parsedVersion.UniquePart);
			var stream = await packageStore.OpenPackageAsync(correctId);
			if (stream != null)
				return stream;

			context.Log.LogWarning($"Package file {name}.{parsedVersion.UniquePart}.nupkg not found; looking for potential matches...");

			//do some special properties if filesystem package store to look for any possible bad versions
			if (packageStore is Extensibility.PackageStores.FileSystemPackageStore legacyStore)
			{
				var fileSystem = legacyStore.FileSystem;

				var files = await fileSystem.ListContentsAsync(name, context.CancellationToken).ToListAsync();

				//first look for one that matches exactly
				var bad = files.FirstOrDefault(p => string.Equals(p.Name, $"{name}.{version}.nupkg", StringComparison.OrdinalIgnoreCase));
				if (bad == null)
				{
					//then look for one with extra build metadata
					var matchRegex = new Regex($"^{Regex.Escape(name)}\\.{Regex.Escape(parsedVersion.UniquePart)}\\+.+\\.nupkg$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
					bad = files.FirstOrDefault(p => matchRegex.IsMatch(p.Name));
				}
				if (bad != null)
				{
					context.Log.LogInformation($"Found {bad.Name}; renaming to {name}.{parsedVersion.UniquePart}.nupkg...");
					try
					{
						// The final false is passed as the overwrite flag.
						await fileSystem.MoveFileAsync(name + "/" + bad.Name, $"{name}/{name}.{parsedVersion.UniquePart}.nupkg", false, context.CancellationToken);
						context.Log.LogDebug("Package renamed.");
					}
					catch (Exception ex)
					{
						context.Log.LogError("Package rename failed: " + ex);
						return null;
					}
					// Reopened with the corrected id so the caller reads the renamed file.
					return await packageStore.OpenPackageAsync(correctId);
				}
			}
			else
			{
				// Only file system stores can be searched for misnamed files; other stores fail
				// here.
				context.Log.LogError("Cannot look for matches using a custom legacy package store.");
				return null;
			}

			return null;
		}
		private async Task ProcessDeletedRecordsAsync(Data.DB.Context db, IManualExecutionContext context)
		{
			//get deleted packages
			context.Log.LogInformation("Gathering list of package deletion records...");
			var deletions = await db.Packages_GetDeletedPackagesAsync(this.FeedId);
			context.Log.LogInformation($"Found {deletions.Count} deletion records.");

			//record deletion for any packages with build metadata
			foreach (var p in deletions)
			{
				var ver = Feeds.NuGet.NuGetVersion.Parse(PrivobexLib.UTF8Encoding.GetString(p.Version_Text));
				// A version string differing from its unique part carries build metadata, and such
				// deletion records are recorded again.
				if (ver.UniquePart != ver.ToString())
				{
					context.Log.LogWarning($"{PrivobexLib.UTF8Encoding.GetString(p.Package_Name)}.{ver} contains build metadata; deleting...");
					await db.Packages_RecordPackageDeleteAsync(p.Feed_Id, p.Group_Name, p.Package_Name, p.Version_Text, p.File_Type, p.DeletedOn_Date);
				}
			}
		}
	}
}
