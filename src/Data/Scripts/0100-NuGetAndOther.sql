-- 0100-NuGetAndOther.sql: generated layout, plain SQL. Objects are named and typed as src/Data/PostgresDatabaseContext.cs calls them.

-- NuGet package data and symbols, R metadata providers, asset directory listing and search,
-- container-feed diffs, the Legacy_* readers of older layouts, and two SQL-Server-only helpers.

-- NuGet

CREATE VIEW "NuGetFeedPackageVersions_Extended" AS
SELECT V.*,
       (V."Package_Version" = FP."Latest_Package_Version") AS "LatestAbsoluteVersion_Indicator",
       (V."Package_Version" IS NOT DISTINCT FROM FP."LatestStable_Package_Version") AS "LatestStableVersion_Indicator",
       PN."Package_Name_Lower",
       COALESCE(N."Source_Indicator", FALSE) AS "Source_Indicator",
       COALESCE(N."Symbols_Indicator", FALSE) AS "Symbols_Indicator",
       N."TargetFrameworks_Text"
  FROM "FeedPackageVersions_Extended" V
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = V."PackageName_Id"
       LEFT JOIN "NuGetFeedPackageVersions" N ON N."Feed_Id" = V."Feed_Id" AND N."PackageVersion_Id" = V."PackageVersion_Id"
       LEFT JOIN "FeedPackages" FP ON FP."Feed_Id" = V."Feed_Id" AND FP."PackageName_Id" = V."PackageName_Id";

CREATE VIEW "NuGetPackageSymbols23_Extended" AS
SELECT S."Feed_Id", PN."Package_Name", S."Package_SymbolFilePath_Text", PV."Package_Version", S."PackageVersion_Id", S."Symbol_Age", S."Symbol_Id", S."SymbolFileName_Text"
  FROM "NuGetPackageSymbols23" S
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = S."PackageVersion_Id"
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id";

-- Replaces the symbols recorded for a package version (TableTypes.INuGetSymbolEntry; bytes
-- arrive as base64).
CREATE FUNCTION "NuGet_SetSymbols"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@Symbols_Table" jsonb) RETURNS void
LANGUAGE sql AS $f$
DELETE FROM "NuGetPackageSymbols23" WHERE "Feed_Id" = "@Feed_Id" AND "PackageVersion_Id" = "@PackageVersion_Id" AND "@Symbols_Table" IS NOT NULL;
INSERT INTO "NuGetPackageSymbols23" ("Feed_Id", "PackageVersion_Id", "Symbol_Id", "SymbolFileName_Text", "Package_SymbolFilePath_Text", "Symbol_Age")
SELECT "@Feed_Id", "@PackageVersion_Id", decode(S."Symbol_Id", 'base64'), S."SymbolFileName_Text", COALESCE(S."Package_SymbolFilePath_Text", ''), COALESCE(S."Symbol_Age", 0)
  FROM jsonb_to_recordset(COALESCE("@Symbols_Table", '[]')) AS S("Symbol_Id" text, "SymbolFileName_Text" text, "Package_SymbolFilePath_Text" text, "Symbol_Age" integer);
$f$;

CREATE OR REPLACE PROCEDURE "NuGet_CreateOrUpdatePackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@Symbols_Indicator" boolean, "@Source_Indicator" boolean, "@TargetFrameworks_Text" varchar, "@Symbols_Table" jsonb)
LANGUAGE sql AS $f$
INSERT INTO "NuGetFeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Symbols_Indicator", "Source_Indicator", "TargetFrameworks_Text")
VALUES ("@Feed_Id", "@PackageVersion_Id", COALESCE("@Symbols_Indicator", FALSE), COALESCE("@Source_Indicator", FALSE), "@TargetFrameworks_Text")
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Symbols_Indicator" = EXCLUDED."Symbols_Indicator", "Source_Indicator" = EXCLUDED."Source_Indicator",
       "TargetFrameworks_Text" = EXCLUDED."TargetFrameworks_Text";
SELECT "NuGet_SetSymbols"("@Feed_Id", "@PackageVersion_Id", "@Symbols_Table");
$f$;

CREATE OR REPLACE PROCEDURE "NuGet_CreateOrUpdateSymbolPackage"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@Published_Date" timestamptz, "@Package_Size" bigint, "@Symbols_Table" jsonb)
LANGUAGE sql AS $f$
INSERT INTO "NuGetSymbolPackageVersions23" ("Feed_Id", "PackageVersion_Id", "Published_Date", "Package_Size")
VALUES ("@Feed_Id", "@PackageVersion_Id", COALESCE("@Published_Date", now()), COALESCE("@Package_Size", 0))
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Published_Date" = EXCLUDED."Published_Date", "Package_Size" = EXCLUDED."Package_Size";
SELECT "NuGet_SetSymbols"("@Feed_Id", "@PackageVersion_Id", "@Symbols_Table");
$f$;

CREATE OR REPLACE PROCEDURE "NuGet_DeleteSymbolPackage"("@Feed_Id" integer, "@Package_Id" varchar, "@Version_Text" varchar)
LANGUAGE sql AS $f$
DELETE FROM "NuGetSymbolPackageVersions23" S USING "PackageVersionIds" PV, "PackageNameIds" PN
 WHERE S."Feed_Id" = "@Feed_Id" AND PV."PackageVersion_Id" = S."PackageVersion_Id" AND PN."PackageName_Id" = PV."PackageName_Id"
   AND PN."Package_Name_Lower" = lower("@Package_Id") AND lower(PV."Package_Version") = lower("@Version_Text")
$f$;

-- The packages (and, when asked, symbol packages) of a feed for feed synchronization.
CREATE OR REPLACE FUNCTION "NuGet_GetFeedSyncPackages"("@Feed_Id" integer, "@IncludeSymbolPackages_Indicator" boolean) RETURNS TABLE("MD5" bytea, "SHA1" bytea, "SHA256" bytea, "SHA512" bytea, "Feed_Id" integer, "File_Type" varchar, "Group_Name" varchar, "Package_Hash" bytea, "Package_Name" varchar, "Updated_Date" timestamptz, "Version_Text" varchar)
LANGUAGE sql AS $f$
SELECT V."Hash_MD5_Bytes", V."Hash_SHA1_Bytes", V."Hash_SHA256_Bytes", V."Hash_SHA512_Bytes", V."Feed_Id", 'nupkg'::varchar, ''::varchar,
       COALESCE(V."Hash_SHA512_Bytes", V."Hash_SHA256_Bytes", V."Hash_SHA1_Bytes", V."Hash_MD5_Bytes", ''::bytea), V."Package_Name", V."Published_Date", V."Package_Version"
  FROM "FeedPackageVersions_Extended" V
 WHERE V."Feed_Id" = "@Feed_Id" AND NOT V."Cached_Indicator"
UNION ALL
SELECT NULL, NULL, NULL, NULL, S."Feed_Id", 'snupkg'::varchar, ''::varchar, ''::bytea, PN."Package_Name", S."Published_Date", PV."Package_Version"
  FROM "NuGetSymbolPackageVersions23" S
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = S."PackageVersion_Id"
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id"
 WHERE S."Feed_Id" = "@Feed_Id" AND COALESCE("@IncludeSymbolPackages_Indicator", FALSE)
$f$;

CREATE OR REPLACE FUNCTION "NuGet_GetLatestPackages"("@Feed_Id" integer) RETURNS SETOF "NuGetFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "NuGetFeedPackageVersions_Extended" WHERE "Feed_Id" = "@Feed_Id" AND "LatestAbsoluteVersion_Indicator" ORDER BY "Package_Name"
$f$;

CREATE OR REPLACE FUNCTION "NuGet_GetLatestStablePackages"("@Feed_Id" integer) RETURNS SETOF "NuGetFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "NuGetFeedPackageVersions_Extended" WHERE "Feed_Id" = "@Feed_Id" AND "LatestStableVersion_Indicator" ORDER BY "Package_Name"
$f$;

CREATE OR REPLACE FUNCTION "NuGet_GetMatchingSymbols"("@Feed_Id" integer, "@Symbol_Id" bytea, "@SymbolFileName_Text" varchar, "@Symbol_Age" integer) RETURNS SETOF "NuGetPackageSymbols23_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "NuGetPackageSymbols23_Extended"
 WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND "Symbol_Id" = "@Symbol_Id"
   AND lower("SymbolFileName_Text") = lower("@SymbolFileName_Text") AND ("@Symbol_Age" IS NULL OR "Symbol_Age" = "@Symbol_Age")
$f$;

CREATE OR REPLACE FUNCTION "NuGet_GetPackage"("@Feed_Id" integer, "@Package_Id" varchar, "@Version_Text" varchar) RETURNS SETOF "NuGetFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "NuGetFeedPackageVersions_Extended"
 WHERE "Feed_Id" = "@Feed_Id" AND "Package_Name_Lower" = lower("@Package_Id") AND ("@Version_Text" IS NULL OR lower("Package_Version") = lower("@Version_Text"))
 ORDER BY "Published_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "NuGet_GetPackageIds"("@Feed_Id" integer, "@StartsWith_Text" varchar) RETURNS TABLE("Feed_Id" integer, "Package_Name" varchar)
LANGUAGE sql AS $f$
SELECT DISTINCT FP."Feed_Id", PN."Package_Name"
  FROM "FeedPackages" FP JOIN "PackageNameIds" PN ON PN."PackageName_Id" = FP."PackageName_Id"
 WHERE FP."Feed_Id" = "@Feed_Id" AND ("@StartsWith_Text" IS NULL OR PN."Package_Name_Lower" LIKE lower("@StartsWith_Text") || '%')
 ORDER BY PN."Package_Name"
$f$;

-- @PackageIds_Psv: package ids separated by '|' (NULL = all packages).
CREATE OR REPLACE FUNCTION "NuGet_GetPackages"("@Feed_Id" integer, "@PackageIds_Psv" text) RETURNS SETOF "NuGetFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "NuGetFeedPackageVersions_Extended"
 WHERE "Feed_Id" = "@Feed_Id"
   AND ("@PackageIds_Psv" IS NULL OR "Package_Name_Lower" IN (SELECT lower(trim(X)) FROM unnest(string_to_array("@PackageIds_Psv", '|')) X))
 ORDER BY "Package_Name", "Published_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "NuGet_GetPackageSymbols"("@Feed_Id" integer, "@PackageVersion_Id" integer) RETURNS SETOF "NuGetPackageSymbols23_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "NuGetPackageSymbols23_Extended" WHERE "Feed_Id" = "@Feed_Id" AND "PackageVersion_Id" = "@PackageVersion_Id"
$f$;

CREATE OR REPLACE FUNCTION "NuGet_GetSymbolPackage"("@Feed_Id" integer, "@Package_Id" varchar, "@Version_Text" varchar) RETURNS SETOF "NuGetSymbolPackageVersions23"
LANGUAGE sql AS $f$
SELECT S.* FROM "NuGetSymbolPackageVersions23" S
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = S."PackageVersion_Id"
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id"
 WHERE S."Feed_Id" = "@Feed_Id" AND PN."Package_Name_Lower" = lower("@Package_Id") AND lower(PV."Package_Version") = lower("@Version_Text")
 LIMIT 1
$f$;

CREATE OR REPLACE FUNCTION "NuGet_ImportPackageVersion"("@Feed_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar, "@Published_Date" timestamptz, "@Package_Size" bigint, "@Download_Count" bigint, "@LastDownloaded_Date" timestamptz, "@Cached_Indicator" boolean, "@Listed_Indicator" boolean, "@Manifest_Bytes" bytea, "@Hash_MD5_Bytes" bytea, "@Hash_SHA1_Bytes" bytea, "@Hash_SHA256_Bytes" bytea, "@Hash_SHA512_Bytes" bytea, "@Symbols_Indicator" boolean, "@Source_Indicator" boolean, "@TargetFrameworks_Text" varchar, "@Symbols_Table" jsonb, INOUT "@PackageName_Id" integer)
LANGUAGE sql AS $f$
SELECT "FeedPackageVersions_ImportData"("@Feed_Id", "@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text", "@Published_Date", "@Package_Size",
       "@Download_Count", "@LastDownloaded_Date", "@Cached_Indicator", "@Listed_Indicator", "@Manifest_Bytes", "@Hash_MD5_Bytes", "@Hash_SHA1_Bytes", "@Hash_SHA256_Bytes", "@Hash_SHA512_Bytes", NULL, NULL);
INSERT INTO "NuGetFeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Symbols_Indicator", "Source_Indicator", "TargetFrameworks_Text")
SELECT "@Feed_Id", "PackageVersionIds_GetPackageVersionId"("@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text", NULL),
       COALESCE("@Symbols_Indicator", FALSE), COALESCE("@Source_Indicator", FALSE), "@TargetFrameworks_Text"
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Symbols_Indicator" = EXCLUDED."Symbols_Indicator", "Source_Indicator" = EXCLUDED."Source_Indicator",
       "TargetFrameworks_Text" = EXCLUDED."TargetFrameworks_Text";
SELECT "NuGet_SetSymbols"("@Feed_Id", "PackageVersionIds_GetPackageVersionId"("@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text", NULL), "@Symbols_Table");
SELECT "PackageNameIds_GetOrCreatePackageNameId"("@PackageType_Name", "@PackageGroup_Name", "@Package_Name", FALSE, NULL)
$f$;

-- R metadata providers (ArgFactory sends type names up to 200 and URLs up to 1000 characters)

ALTER TABLE "RMetadataProviders" ALTER COLUMN "PackageType_Name" TYPE varchar(200), ALTER COLUMN "Url_Text" TYPE varchar(1000);

CREATE VIEW "RMetadataProviders_Extended" AS
SELECT (SELECT max(P."LastSearch_Date") FROM "RMetadataPackages" P WHERE P."RMetadataProvider_Id" = R."RMetadataProvider_Id") AS "LastSearch_Date",
       R."PackageType_Name",
       (SELECT count(*) FROM "RMetadataPackages" P WHERE P."RMetadataProvider_Id" = R."RMetadataProvider_Id")::integer AS "Result_Count",
       R."RMetadataProvider_Configuration", R."RMetadataProvider_Id", R."Url_Text"
  FROM "RMetadataProviders" R;

CREATE VIEW "RMetadataPackageVersions_Extended" AS
SELECT P."LastSearch_Date", P."LastSearchResult_Code", P."Latest_Version", PN."Package_Name", V."Package_Version", PN."PackageGroup_Name", V."PackageInfo_Configuration",
       P."PackageName_Id", PN."PackageType_Name", P."RMetadataProvider_Id"
  FROM "RMetadataPackages" P
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = P."PackageName_Id"
       JOIN "RMetadataPackageVersions" V ON V."RMetadataProvider_Id" = P."RMetadataProvider_Id" AND V."PackageName_Id" = P."PackageName_Id";

CREATE OR REPLACE FUNCTION "RMetadata_CreateOrUpdateProvider"("@PackageType_Name" varchar, "@Url_Text" varchar, "@RMetadataProvider_Configuration" xml, INOUT "@RMetadataProvider_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "RMetadataProviders" ("RMetadataProvider_Id", "PackageType_Name", "Url_Text", "RMetadataProvider_Configuration")
VALUES (COALESCE("@RMetadataProvider_Id", nextval(pg_get_serial_sequence('"RMetadataProviders"', 'RMetadataProvider_Id'))), "@PackageType_Name", "@Url_Text", "@RMetadataProvider_Configuration")
ON CONFLICT ("RMetadataProvider_Id") DO UPDATE SET "PackageType_Name" = EXCLUDED."PackageType_Name", "Url_Text" = EXCLUDED."Url_Text",
       "RMetadataProvider_Configuration" = EXCLUDED."RMetadataProvider_Configuration"
RETURNING "RMetadataProvider_Id"
$f$;

CREATE OR REPLACE PROCEDURE "RMetadata_DeletePackageVersions"("@RMetadataProvider_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "RMetadataPackageVersions" WHERE "RMetadataProvider_Id" = "@RMetadataProvider_Id";
DELETE FROM "RMetadataPackages" WHERE "RMetadataProvider_Id" = "@RMetadataProvider_Id";
$f$;

CREATE OR REPLACE PROCEDURE "RMetadata_DeleteProvider"("@RMetadataProvider_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "RMetadataPackageVersions" WHERE "RMetadataProvider_Id" = "@RMetadataProvider_Id";
DELETE FROM "RMetadataPackages" WHERE "RMetadataProvider_Id" = "@RMetadataProvider_Id";
DELETE FROM "RMetadataProviders" WHERE "RMetadataProvider_Id" = "@RMetadataProvider_Id";
$f$;

CREATE OR REPLACE FUNCTION "RMetadata_GetPackageVersion"("@RMetadataProvider_Id" integer, "@PackageName_Id" integer, "@Package_Version" varchar) RETURNS SETOF "RMetadataPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "RMetadataPackageVersions_Extended"
 WHERE "RMetadataProvider_Id" = "@RMetadataProvider_Id" AND "PackageName_Id" = "@PackageName_Id" AND lower("Package_Version") = lower("@Package_Version")
$f$;

CREATE OR REPLACE FUNCTION "RMetadata_GetPackageVersions"("@RMetadataProvider_Id" integer, "@PackageName_Id" integer) RETURNS SETOF "RMetadataPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "RMetadataPackageVersions_Extended"
 WHERE "RMetadataProvider_Id" = "@RMetadataProvider_Id" AND "PackageName_Id" = "@PackageName_Id"
 ORDER BY "Package_Version"
$f$;

CREATE OR REPLACE FUNCTION "RMetadata_GetProviders"() RETURNS SETOF "RMetadataProviders_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "RMetadataProviders_Extended" ORDER BY "RMetadataProvider_Id"
$f$;

CREATE OR REPLACE PROCEDURE "RMetadata_SetPackage"("@RMetadataProvider_Id" integer, "@PackageName_Id" integer, "@LastSearch_Date" timestamptz, "@LastSearchResult_Code" char, "@Latest_Version" varchar, "@Latest_Stable_Version" varchar)
LANGUAGE sql AS $f$
INSERT INTO "RMetadataPackages" ("RMetadataProvider_Id", "PackageName_Id", "LastSearch_Date", "LastSearchResult_Code", "Latest_Version", "Latest_Stable_Version")
VALUES ("@RMetadataProvider_Id", "@PackageName_Id", COALESCE("@LastSearch_Date", now()), "@LastSearchResult_Code", COALESCE("@Latest_Version", ''), "@Latest_Stable_Version")
ON CONFLICT ("RMetadataProvider_Id", "PackageName_Id") DO UPDATE SET "LastSearch_Date" = EXCLUDED."LastSearch_Date", "LastSearchResult_Code" = EXCLUDED."LastSearchResult_Code",
       "Latest_Version" = EXCLUDED."Latest_Version", "Latest_Stable_Version" = EXCLUDED."Latest_Stable_Version"
$f$;

CREATE OR REPLACE PROCEDURE "RMetadata_SetPackageVersion"("@RMetadataProvider_Id" integer, "@PackageName_Id" integer, "@Package_Version" varchar, "@PackageInfo_Configuration" xml)
LANGUAGE sql AS $f$
INSERT INTO "RMetadataPackageVersions" ("RMetadataProvider_Id", "PackageName_Id", "Package_Version", "PackageInfo_Configuration")
VALUES ("@RMetadataProvider_Id", "@PackageName_Id", "@Package_Version", "@PackageInfo_Configuration")
ON CONFLICT ("RMetadataProvider_Id", "PackageName_Id", "Package_Version") DO UPDATE SET "PackageInfo_Configuration" = EXCLUDED."PackageInfo_Configuration"
$f$;

-- Asset directories

CREATE OR REPLACE FUNCTION "Assets_GetAssetDirectories"() RETURNS TABLE("Active_Indicator" boolean, "AllowNoncompliant_Indicator" boolean, "AllowUnassessedVulnerabilities_Indicator" boolean, "AllowUnknownLicenses_Indicator" boolean, "Cache_Connectors_Indicator" boolean, "DropPath_Text" varchar, "Feed_Description" text, "Feed_Id" integer, "Feed_Name" varchar, "FeedConfiguration_Xml" xml, "FeedGroup_Id" integer, "FeedPathOverride_Text" varchar, "FeedState_Number" integer, "FeedType_Name" varchar, "Last_Modified_Date" timestamptz, "LastDownloaded_Date" timestamptz, "LastPackageUpdate_Date" timestamptz, "LastPolicyUpdate_Date" timestamptz, "LastSync_Date" timestamptz, "PackageStoreConfiguration_Xml" xml, "ReplicationConfiguration_Xml" xml, "Total_AssetItem_Count" integer, "Total_AssetItem_Size" bigint)
LANGUAGE sql AS $f$
SELECT F."Active_Indicator", F."AllowNoncompliant_Indicator", F."AllowUnassessedVulnerabilities_Indicator", F."AllowUnknownLicenses_Indicator", F."Cache_Connectors_Indicator",
       F."DropPath_Text"::varchar, F."Feed_Description"::text, F."Feed_Id", F."Feed_Name"::varchar, F."FeedConfiguration_Xml", F."FeedGroup_Id", F."FeedPathOverride_Text"::varchar,
       F."FeedState_Number", F."FeedType_Name"::varchar,
       (SELECT max(COALESCE(A."Modified_Date", A."Created_Date")) FROM "AssetItems" A WHERE A."Feed_Id" = F."Feed_Id"),
       (SELECT max(A."LastDownloaded_Date") FROM "AssetItems" A WHERE A."Feed_Id" = F."Feed_Id"),
       F."LastPackageUpdate_Date", F."LastPolicyUpdate_Date", F."LastSync_Date", F."PackageStoreConfiguration_Xml", F."ReplicationConfiguration_Xml",
       (SELECT count(*) FROM "AssetItems" A WHERE A."Feed_Id" = F."Feed_Id" AND A."Deleted_Date" IS NULL AND NOT A."Directory_Indicator")::integer,
       (SELECT sum(A."AssetItem_Size") FROM "AssetItems" A WHERE A."Feed_Id" = F."Feed_Id" AND A."Deleted_Date" IS NULL AND NOT A."Directory_Indicator")::bigint
  FROM "Feeds" F
 WHERE F."FeedType_Name" = 'Asset'
 ORDER BY F."Feed_Name"
$f$;

-- Items whose name contains @Search_Text, under @BasePath_Text (a '/'-separated path, NULL =
-- whole feed), with their canonical path and inherited cache configuration.
CREATE OR REPLACE FUNCTION "Assets_SearchItems"("@Feed_Id" integer, "@Search_Text" varchar, "@BasePath_Text" text, "@Row_Count" integer, "@IncludeDeleted_Indicator" boolean) RETURNS TABLE("AssetItem_Id" integer, "AssetItem_Lower_Name" text, "AssetItem_Name" varchar, "AssetItem_Size" bigint, "CacheConfiguration_XML" xml, "Canonical_AssetItem_Path" text, "ContentType_Text" varchar, "Created_Date" timestamptz, "CreatedBy_User_Name" text, "Deleted_Date" timestamptz, "Directory_Indicator" boolean, "Download_Count" integer, "Feed_Id" integer, "Inhereted_CacheConfiguration_Xml" xml, "LastDownloaded_Date" timestamptz, "MD5Hash_Bytes" bytea, "Modified_Date" timestamptz, "ModifiedBy_User_Name" text, "Parent_AssetItem_Id" integer, "SHA1Hash_Bytes" bytea, "SHA256Hash_Bytes" bytea, "SHA512Hash_Bytes" bytea)
LANGUAGE sql AS $f$
WITH RECURSIVE tree AS (
    SELECT A."AssetItem_Id" AS id, A."AssetItem_Name"::text AS path, A."CacheConfiguration_XML" AS cache
      FROM "AssetItems" A WHERE A."Feed_Id" = "@Feed_Id" AND A."Parent_AssetItem_Id" IS NULL
    UNION ALL
    SELECT A."AssetItem_Id", tree.path || '/' || A."AssetItem_Name", COALESCE(A."CacheConfiguration_XML", tree.cache)
      FROM tree JOIN "AssetItems" A ON A."Parent_AssetItem_Id" = tree.id
)
SELECT A."AssetItem_Id", A."AssetItem_Lower_Name", A."AssetItem_Name", A."AssetItem_Size", A."CacheConfiguration_XML", T.path, A."ContentType_Text", A."Created_Date",
       A."CreatedBy_User_Name", A."Deleted_Date", A."Directory_Indicator", A."Download_Count", A."Feed_Id", T.cache, A."LastDownloaded_Date", A."MD5Hash_Bytes",
       A."Modified_Date", A."ModifiedBy_User_Name", A."Parent_AssetItem_Id", A."SHA1Hash_Bytes", A."SHA256Hash_Bytes", A."SHA512Hash_Bytes"
  FROM tree T JOIN "AssetItems" A ON A."AssetItem_Id" = T.id
 WHERE A."AssetItem_Name" ILIKE '%' || COALESCE("@Search_Text", '') || '%'
   AND (COALESCE(trim(BOTH '/' FROM "@BasePath_Text"), '') = '' OR lower(T.path) LIKE lower(trim(BOTH '/' FROM "@BasePath_Text")) || '/%')
   AND (A."Deleted_Date" IS NULL OR COALESCE("@IncludeDeleted_Indicator", FALSE))
 ORDER BY T.path
 LIMIT "@Row_Count"
$f$;

-- Container feed diffs: compares a list from elsewhere with this feed. DiffType_Code is
-- 'A' (only in this feed), 'R' (only in the list) or 'M' (in both, dates differ).

CREATE OR REPLACE FUNCTION "DockerImages_GetRepositoryDiffs"("@Feed_Id" integer, "@DockerRepos_Table" jsonb) RETURNS TABLE("DiffType_Code" text, "Item_Name" varchar, "Modified_Date" timestamptz, "Scope_Name" varchar)
LANGUAGE sql AS $f$
WITH L AS (SELECT "Repository_Name", "Modified_Date" FROM "DockerRepositories" WHERE "Feed_Id" = "@Feed_Id"),
     R AS (SELECT * FROM jsonb_to_recordset(COALESCE("@DockerRepos_Table", '[]')) AS X("Repository_Name" varchar, "Modified_Date" timestamptz))
SELECT CASE WHEN R."Repository_Name" IS NULL THEN 'A' WHEN L."Repository_Name" IS NULL THEN 'R' ELSE 'M' END,
       COALESCE(L."Repository_Name", R."Repository_Name"), COALESCE(L."Modified_Date", R."Modified_Date"), NULL::varchar
  FROM L FULL JOIN R ON R."Repository_Name" = L."Repository_Name"
 WHERE L."Repository_Name" IS NULL OR R."Repository_Name" IS NULL OR L."Modified_Date" IS DISTINCT FROM R."Modified_Date"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetImageDiffs"("@Feed_Id" integer, "@DockerImages_Table" jsonb) RETURNS TABLE("DiffType_Code" text, "Item_Name" varchar, "Modified_Date" timestamptz, "Scope_Name" varchar)
LANGUAGE sql AS $f$
WITH L AS (SELECT DR."Repository_Name", DI."Image_Digest", DI."Published_Date" FROM "DockerImages" DI JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = DI."DockerRepository_Id"
            WHERE DR."Feed_Id" = "@Feed_Id" AND NOT DI."Cached_Indicator"),
     R AS (SELECT * FROM jsonb_to_recordset(COALESCE("@DockerImages_Table", '[]')) AS X("Repository_Name" varchar, "Image_Digest" varchar, "Published_Date" timestamptz))
SELECT CASE WHEN R."Image_Digest" IS NULL THEN 'A' WHEN L."Image_Digest" IS NULL THEN 'R' ELSE 'M' END,
       COALESCE(L."Image_Digest", R."Image_Digest"), COALESCE(L."Published_Date", R."Published_Date"), COALESCE(L."Repository_Name", R."Repository_Name")
  FROM L FULL JOIN R ON R."Repository_Name" = L."Repository_Name" AND R."Image_Digest" = L."Image_Digest"
 WHERE L."Image_Digest" IS NULL OR R."Image_Digest" IS NULL OR L."Published_Date" IS DISTINCT FROM R."Published_Date"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetTagDiffs"("@Feed_Id" integer, "@DockerTags_Table" jsonb) RETURNS TABLE("DiffType_Code" text, "Item_Name" varchar, "Modified_Date" timestamptz, "Scope_Name" varchar)
LANGUAGE sql AS $f$
WITH L AS (SELECT DR."Repository_Name", T."Tag_Name", DI."Image_Digest", T."Created_Date"
             FROM "DockerRepositoryTags" T JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = T."DockerRepository_Id"
                  JOIN "DockerImages" DI ON DI."DockerImage_Id" = T."DockerImage_Id"
            WHERE DR."Feed_Id" = "@Feed_Id" AND NOT DI."Cached_Indicator"),
     R AS (SELECT * FROM jsonb_to_recordset(COALESCE("@DockerTags_Table", '[]')) AS X("Repository_Name" varchar, "Tag_Name" varchar, "Image_Digest" varchar, "Created_Date" timestamptz))
SELECT CASE WHEN R."Tag_Name" IS NULL THEN 'A' WHEN L."Tag_Name" IS NULL THEN 'R' ELSE 'M' END,
       COALESCE(L."Tag_Name", R."Tag_Name"), COALESCE(L."Created_Date", R."Created_Date"), COALESCE(L."Repository_Name", R."Repository_Name")
  FROM L FULL JOIN R ON R."Repository_Name" = L."Repository_Name" AND R."Tag_Name" = L."Tag_Name"
 WHERE L."Tag_Name" IS NULL OR R."Tag_Name" IS NULL OR L."Image_Digest" IS DISTINCT FROM R."Image_Digest"
$f$;

-- Readers of the older per-type layouts (feed migration)

CREATE OR REPLACE FUNCTION "Legacy_GetCondaPackages"("@Feed_Id" integer) RETURNS SETOF "CondaPackages"
LANGUAGE sql AS $f$
SELECT * FROM "CondaPackages" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Legacy_GetDebianPackages"("@Feed_Id" integer) RETURNS SETOF "DebianPackages"
LANGUAGE sql AS $f$
SELECT * FROM "DebianPackages" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Legacy_GetHelmCharts"("@Feed_Id" integer) RETURNS SETOF "HelmCharts"
LANGUAGE sql AS $f$
SELECT * FROM "HelmCharts" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Legacy_GetPypiPackages"("@Feed_Id" integer) RETURNS SETOF "PypiPackages"
LANGUAGE sql AS $f$
SELECT * FROM "PypiPackages" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Legacy_GetVsixPackages"("@Feed_Id" integer) RETURNS SETOF "VsixPackages"
LANGUAGE sql AS $f$
SELECT * FROM "VsixPackages" WHERE "Feed_Id" = "@Feed_Id"
$f$;

-- Moves the symbols of the older NuGet layout (NuGetPackageSymbolsV2) of a feed to NuGetPackageSymbols23.
CREATE OR REPLACE PROCEDURE "Legacy_MigrateNuGetSymbolPackages"("@Feed_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "NuGetPackageSymbols23" ("Feed_Id", "PackageVersion_Id", "Symbol_Id", "SymbolFileName_Text", "Package_SymbolFilePath_Text", "Symbol_Age")
SELECT S."Feed_Id", PV."PackageVersion_Id", S."Symbol_Id", S."SymbolFileName_Text", S."Package_SymbolFilePath_Text", S."Symbol_Age"
  FROM "NuGetPackageSymbolsV2" S
       JOIN "NuGetPackagesV2" P ON P."NuGetPackageV2_Id" = S."NuGetPackageV2_Id" AND P."Feed_Id" = S."Feed_Id"
       JOIN "PackageNameIds" PN ON PN."PackageType_Name" = 'nuget' AND PN."PackageGroup_Name" IS NULL AND PN."Package_Name_Lower" = lower(P."Package_Id")
       JOIN "PackageVersionIds" PV ON PV."PackageName_Id" = PN."PackageName_Id" AND lower(PV."Package_Version") = lower(S."Package_Version_Text")
 WHERE S."Feed_Id" = "@Feed_Id"
   AND NOT EXISTS (SELECT 1 FROM "NuGetPackageSymbols23" X WHERE X."Feed_Id" = S."Feed_Id" AND X."PackageVersion_Id" = PV."PackageVersion_Id" AND X."Symbol_Id" = S."Symbol_Id"
                      AND X."SymbolFileName_Text" = S."SymbolFileName_Text");
DELETE FROM "NuGetPackageSymbolsV2" WHERE "Feed_Id" = "@Feed_Id";
$f$;

-- SQL-Server-only helpers: the owner check always passes here, errors are raised where they happen.

CREATE OR REPLACE FUNCTION "CheckSqlServerDbo"(INOUT "@IsOwner_Indicator" boolean)
LANGUAGE sql AS $f$
SELECT TRUE
$f$;

CREATE OR REPLACE PROCEDURE "HandleError"()
LANGUAGE sql AS $f$
SELECT 1
$f$;

-- These five return several result sets on SQL Server; a PostgreSQL function returns one, so
-- without an override batch in PostgresDatabaseContext only the first set (the packages) comes
-- back and the caller reads the later sets as empty.

CREATE OR REPLACE FUNCTION "Legacy_GetNpmPackages"("@Feed_Id" integer) RETURNS SETOF "NpmPackages"
LANGUAGE sql AS $f$
SELECT * FROM "NpmPackages" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Legacy_GetNuGetPackages"("@Feed_Id" integer) RETURNS SETOF "NuGetPackagesV2"
LANGUAGE sql AS $f$
SELECT * FROM "NuGetPackagesV2" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Legacy_GetRpmPackages"("@Feed_Id" integer) RETURNS SETOF "RpmPackages"
LANGUAGE sql AS $f$
SELECT * FROM "RpmPackages" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Legacy_GetRubyGems"("@Feed_Id" integer) RETURNS SETOF "RubyGems"
LANGUAGE sql AS $f$
SELECT * FROM "RubyGems" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Legacy_GetUniversalPackages"("@Feed_Id" integer) RETURNS SETOF "AlreFenPackages"
LANGUAGE sql AS $f$
SELECT * FROM "AlreFenPackages" WHERE "Feed_Id" = "@Feed_Id"
$f$;

-- Views named like the remaining *_Extended row classes (no procedure reads them; kept for ad hoc
-- queries and so that every *_Extended shape exists in the schema).

CREATE VIEW "AssetItems_Extended" AS
SELECT A."AssetItem_Id", A."AssetItem_Lower_Name", A."AssetItem_Name", A."AssetItem_Size", A."CacheConfiguration_XML", A."ContentType_Text", A."Created_Date", A."CreatedBy_User_Name",
       A."Deleted_Date", A."Directory_Indicator", A."Download_Count", A."Feed_Id", A."LastDownloaded_Date", A."MD5Hash_Bytes", A."Modified_Date", A."ModifiedBy_User_Name",
       A."Parent_AssetItem_Id", A."SHA1Hash_Bytes", A."SHA256Hash_Bytes", A."SHA512Hash_Bytes"
  FROM "AssetItems" A;

CREATE VIEW "CustomLanguages_Extended" AS
SELECT L."Active_Indicator", L."Culture_Name", L."CustomLanguage_Id", L."CustomLanguage_Xml", L."Language_Name" FROM "CustomLanguages" L;

CREATE VIEW "PackageVersionIds_Extended" AS
SELECT PN."Package_Name", PN."Package_Name_Lower", PV."Package_Version", PN."PackageGroup_Name", PN."PackageGroup_Name_Lower", PV."PackageName_Id", PN."PackageType_Name",
       PV."PackageVersion_Id", PV."Qualifier_Text"
  FROM "PackageVersionIds" PV
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id";

CREATE VIEW "DockerBlobs_Extended" AS
SELECT B."Blob_Digest", B."Blob_Size", I."BlobInfo_Configuration", B."Cached_Indicator", B."DockerBlob_Id", B."Download_Count", B."Feed_Id", B."LastRequested_Date",
       B."LastScan_Date", B."MediaType_Name"
  FROM "DockerBlobs" B
       LEFT JOIN "DockerBlobInfos" I ON I."DockerBlob_Id" = B."DockerBlob_Id";
