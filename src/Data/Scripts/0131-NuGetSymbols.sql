-- 0131-NuGetSymbols.sql: the NuGet rows of a package version (NuGetFeedPackageVersions, the symbols of NuGetPackageSymbols23,
-- the .snupkg of NuGetSymbolPackageVersions23) belong to its FeedPackageVersions row: deleting the version (NuGetFeed, feed
-- cleanup, ReIndexNuGetFeedSymbolsExecution's orphans, ...) removes them, so NuGet_GetMatchingSymbols no longer finds the
-- symbols of a deleted package, and a merge that renumbers the version carries them along. Rows left behind by earlier
-- deletes are removed first.
DELETE FROM "NuGetFeedPackageVersions" N
 WHERE NOT EXISTS (SELECT 1 FROM "FeedPackageVersions" V WHERE V."Feed_Id" = N."Feed_Id" AND V."PackageVersion_Id" = N."PackageVersion_Id");
ALTER TABLE "NuGetFeedPackageVersions" ADD CONSTRAINT "FK_NuGetFeedPackageVersions_FeedPackageVersions"
      FOREIGN KEY ("Feed_Id", "PackageVersion_Id") REFERENCES "FeedPackageVersions" ("Feed_Id", "PackageVersion_Id") ON DELETE CASCADE ON UPDATE CASCADE;

DELETE FROM "NuGetPackageSymbols23" S
 WHERE NOT EXISTS (SELECT 1 FROM "FeedPackageVersions" V WHERE V."Feed_Id" = S."Feed_Id" AND V."PackageVersion_Id" = S."PackageVersion_Id");
ALTER TABLE "NuGetPackageSymbols23" ADD CONSTRAINT "FK_NuGetPackageSymbols23_FeedPackageVersions"
      FOREIGN KEY ("Feed_Id", "PackageVersion_Id") REFERENCES "FeedPackageVersions" ("Feed_Id", "PackageVersion_Id") ON DELETE CASCADE ON UPDATE CASCADE;

DELETE FROM "NuGetSymbolPackageVersions23" S
 WHERE NOT EXISTS (SELECT 1 FROM "FeedPackageVersions" V WHERE V."Feed_Id" = S."Feed_Id" AND V."PackageVersion_Id" = S."PackageVersion_Id");
ALTER TABLE "NuGetSymbolPackageVersions23" ADD CONSTRAINT "FK_NuGetSymbolPackageVersions23_FeedPackageVersions"
      FOREIGN KEY ("Feed_Id", "PackageVersion_Id") REFERENCES "FeedPackageVersions" ("Feed_Id", "PackageVersion_Id") ON DELETE CASCADE ON UPDATE CASCADE;
