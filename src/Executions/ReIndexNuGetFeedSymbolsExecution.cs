/*
 * Re-indexes every package in one NuGet, Chocolatey or PowerShell feed by opening each stored
 * package file and writing its target frameworks, source flag and symbol entries back to the
 * database. ExecuteAsync drives the loop and calls OpenPackageStreamAsync to find each file, which
 * may first rename a misnamed file. After the loop, ProcessDeletedRecordsAsync records deletions
 * again for versions that carry build metadata. The two counters are shared with GetProgress. With
 * UseTransaction set, the writes share one transaction on the same context: it is rolled back if
 * any package failed to parse, and committed otherwise.
 */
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
	public sealed class ReIndexNuGetFeedSymbolsExecution : ManualExecution
	{
		/// <summary>
		/// Stays null until the package list is loaded, so GetProgress reports no percentage before
		/// then.
		/// </summary>
		private int? totalPackages;
		/// <summary>
		/// Counts each package once on every path (missing, failed or recorded), so it ends equal
		/// to totalPackages.
		/// </summary>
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
			// Integer percentage, for example 37 of 120 gives 3700 / 120 = 30; a null or zero
			// total yields null, which also avoids dividing by zero.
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
					db.BeginTransaction();
					context.Log.LogDebug("Database transaction created.");
				}

				// When UseTransaction is set, this read already runs inside the transaction begun
				// above.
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
				var packages = await db.NuGet_GetPackagesAsync(this.FeedId);
				this.totalPackages = packages.Count;
				context.Log.LogInformation($"Found {this.totalPackages} packages.");
				// Grouping by name id makes all versions of one package run one after another;
				// each version is still handled on its own.
				var packagesByName = packages.GroupBy(p => p.PackageName_Id);

				foreach (var group in packagesByName)
				{
					foreach (var package in group)
					{
						//parse package file
						string targetFrameworks;
						bool hasSource;
						XElement symbols;
						try
						{
							// A null stream means no usable file was found, including when a
							// rename failed.
							using (var packageStream = await this.OpenPackageStreamAsync(package.Package_Name, package.Package_Version, feed.FileSystem, context))
							{
								if (packageStream == null)
								{
									// Missing files never set hadError, so they never cause a
									// rollback; the database row is only removed when
									// DeleteOrphanedRecords is set.
									if (this.DeleteOrphanedRecords)
									{
										context.Log.LogWarning($"Package {package.Package_Name}.{package.Package_Version} not found; removing database entry...");
										await feed.DeletePackageAsync(Data.PackageVersionIdExtensions.GetPUrl(package), db: db);
										context.Log.LogInformation($"Package {package.Package_Name}.{package.Package_Version} removed from index.");
									}
									else
									{
										context.Log.LogError($"Package {package.Package_Name}.{package.Package_Version} not found.");
									}
									this.processedPackages++;
									continue;
								}

								var metadata = Feeds.NuGet.ParsedNuGetPackage.Read(packageStream);

								// The value is read and discarded inside the try, so any exception
								// it raises is logged as an error for this package.
								_ = metadata.Package;
								targetFrameworks = metadata.TargetFrameworks;
								hasSource = metadata.HasSourceFiles;

								// A null result means the package has no symbol files, as the
								// logging and the has-symbols flag below treat it.
								symbols = metadata.GetSymbolsXml();
							}
						}
						catch (Exception ex)
						{
							context.Log.LogError($"Error processing package {package.Package_Name}.{package.Package_Version}: {ex}");
							// Setting this flag makes the later transaction step roll back instead
							// of commit; the loop still carries on with the next package.
							hadError = true;
							this.processedPackages++;
							continue;
						}

						//log results
						if (this.LogEveryPackage)
						{
							if (symbols != null)
							{
								// Only direct SymbolFile child elements are counted.
								var filesCount = symbols.Elements("SymbolFile").Count();
								if (hasSource)
								{
									context.Log.LogDebug($"Package {package.Package_Name}:{package.Package_Version} has source code and {filesCount} symbol files.");
								}
								else
								{
									context.Log.LogDebug($"Package {package.Package_Name}:{package.Package_Version} has {filesCount} symbol files but no source code.");
								}
							}
							else if (hasSource)
							{
								context.Log.LogDebug($"Package {package.Package_Name}:{package.Package_Version} has source code but no symbol files.");
							}
							else
							{
								context.Log.LogDebug($"Package {package.Package_Name}:{package.Package_Version} has no source code or symbol files.");
							}
						}

						//record results
						await db.NuGet_CreateOrUpdatePackageVersionAsync(feed.FeedId, package.PackageVersion_Id, symbols != null, hasSource, targetFrameworks, Feeds.NuGet.ParsedNuGetPackage.GetSymbolEntries(symbols));
						this.processedPackages++;
					}
				}

				// Runs once after every package has been handled, on the same context, so it falls
				// inside any open transaction.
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
		/// Opens the package file under its unique version name, renaming a misnamed file in the
		/// feed's storage first; returns null when nothing usable is found.
		/// </summary>
		private async Task<Stream> OpenPackageStreamAsync(string name, string version, Privobex.Extensibility.FileSystems.FileSystem fileSystem, IManualExecutionContext context)
		{
			// Every file name below is built from the unique part of the version, not from its
			// full text.
			var parsedVersion = Feeds.NuGet.NuGetVersion.Parse(version);
			// The file name uses the unique part of the version, so files named with the full
			// version text are not found here.
			var correctPath = $"{name}/{name}.{parsedVersion.OriginalUniquePart}.nupkg";
			// When the correctly named file exists, it is opened directly and the folder is never
			// listed.
			if (await fileSystem.FileExistsAsync(correctPath, context.CancellationToken))
				return await fileSystem.OpenReadAsync(correctPath, cancellationToken: context.CancellationToken);

			context.Log.LogWarning($"Package file {name}.{parsedVersion.OriginalUniquePart}.nupkg not found; looking for potential matches...");

			//look for any possible bad versions
			var files = await fileSystem.ListContentsAsync(name, context.CancellationToken).ToListAsync();

			//first look for one that matches exactly
			var bad = files.FirstOrDefault(p => string.Equals(p.Name, $"{name}.{version}.nupkg", StringComparison.OrdinalIgnoreCase));
			if (bad == null)
			{
				//then look for one with extra build metadata
				var matchRegex = new Regex($"^{Regex.Escape(name)}\\.{Regex.Escape(parsedVersion.OriginalUniquePart)}\\+.+\\.nupkg$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
				bad = files.FirstOrDefault(p => matchRegex.IsMatch(p.Name));
			}
			if (bad != null)
			{
				context.Log.LogInformation($"Found {bad.Name}; renaming to {name}.{parsedVersion.OriginalUniquePart}.nupkg...");
				try
				{
					await fileSystem.MoveFileAsync(name + "/" + bad.Name, $"{name}/{name}.{parsedVersion.OriginalUniquePart}.nupkg", false, context.CancellationToken);
					context.Log.LogDebug("Package renamed.");
				}
				catch (Exception ex)
				{
					context.Log.LogError("Package rename failed: " + ex);
					// Returning null makes the caller treat the package as missing, so its record
					// may be deleted when DeleteOrphanedRecords is set.
					return null;
				}
				// Reopened under the corrected name so the caller reads the renamed file.
				return await fileSystem.OpenReadAsync(correctPath, cancellationToken: context.CancellationToken);
			}

			// Neither an exact nor a build-metadata match was found.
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
				// Name and version are stored as UTF-8 bytes and are decoded only for parsing and
				// logging.
				var ver = Feeds.NuGet.NuGetVersion.Parse(PrivobexLib.UTF8Encoding.GetString(p.Version_Text));
				// A unique part that differs from the full version string is treated as build
				// metadata, and only those deletion records are written again, with their raw byte
				// values unchanged.
				if (ver.OriginalUniquePart != ver.ToString())
				{
					context.Log.LogWarning($"{PrivobexLib.UTF8Encoding.GetString(p.Package_Name)}.{ver} contains build metadata; deleting...");
					await db.Packages_RecordPackageDeleteAsync(p.Feed_Id, p.Group_Name, p.Package_Name, p.Version_Text, p.File_Type, p.DeletedOn_Date);
				}
			}
		}
	}
}
