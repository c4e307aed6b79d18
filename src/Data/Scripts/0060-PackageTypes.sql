-- 0060-PackageTypes.sql: generated layout, plain SQL. Objects are named and typed as src/Data/PostgresDatabaseContext.cs calls them.

-- Per-type data of the canonical feeds (APK, Conda, Maven, npm, RPM, RubyGems, universal), the
-- type-specific *_Extended views over FeedPackageVersions_Extended, Bower registrations, the
-- older Maven artifact store, R metadata providers and the Legacy_* readers of older layouts.

CREATE VIEW "ApkFeedPackageVersions_Extended" AS
SELECT V.*,
       A."Checksum_Bytes",
       PN."Package_Name_Lower",
       (V."Package_Version" = FP."Latest_Package_Version") AS "LatestAbsoluteVersion_Indicator",
       (V."Package_Version" IS NOT DISTINCT FROM FP."LatestStable_Package_Version") AS "LatestStableVersion_Indicator"
  FROM "FeedPackageVersions_Extended" V
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = V."PackageName_Id"
       LEFT JOIN "ApkFeedPackageVersions" A ON A."Feed_Id" = V."Feed_Id" AND A."PackageVersion_Id" = V."PackageVersion_Id"
       LEFT JOIN "FeedPackages" FP ON FP."Feed_Id" = V."Feed_Id" AND FP."PackageName_Id" = V."PackageName_Id";

CREATE VIEW "CondaFeedPackageVersions_Extended" AS
SELECT V.*,
       C."Build_Number",
       C."Icon_Size",
       C."IconHash_Bytes",
       PN."Package_Name_Lower"
  FROM "FeedPackageVersions_Extended" V
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = V."PackageName_Id"
       LEFT JOIN "CondaFeedPackageVersions" C ON C."Feed_Id" = V."Feed_Id" AND C."PackageVersion_Id" = V."PackageVersion_Id";

-- A Maven file with a qualifier takes the POM of the unqualified row of the same version.
CREATE VIEW "MavenFeedPackageVersions_Extended" AS
SELECT V.*,
       POM."Manifest_Bytes" AS "PomFile_Manifest_Bytes",
       POM."PackageVersion_Id" AS "PomFile_PackageVersion_Id"
  FROM "FeedPackageVersions_Extended" V
       LEFT JOIN LATERAL (
            SELECT FPV."PackageVersion_Id", FPV."Manifest_Bytes"
              FROM "PackageVersionIds" PV
                   JOIN "FeedPackageVersions" FPV ON FPV."PackageVersion_Id" = PV."PackageVersion_Id" AND FPV."Feed_Id" = V."Feed_Id"
             WHERE PV."PackageName_Id" = V."PackageName_Id" AND PV."Package_Version" = V."Package_Version" AND PV."Qualifier_Text" IS NULL
             LIMIT 1) POM ON TRUE;

CREATE VIEW "UniversalFeedPackageVersions_Extended" AS
SELECT V.*,
       U."Constructed_Date",
       PN."Package_Name_Lower",
       PN."PackageGroup_Name_Lower",
       COALESCE(U."Virtual_Indicator", FALSE) AS "Virtual_Indicator"
  FROM "FeedPackageVersions_Extended" V
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = V."PackageName_Id"
       LEFT JOIN "UniversalFeedPackageVersions" U ON U."Feed_Id" = V."Feed_Id" AND U."PackageVersion_Id" = V."PackageVersion_Id";

CREATE VIEW "NpmFeedPackageTags_Extended" AS
SELECT T."Deleted_Date", T."Feed_Id", T."Modified_Date", PN."Package_Name", PN."PackageGroup_Name", T."PackageName_Id", T."Tag_Name", T."Tag_Version"
  FROM "NpmFeedPackageTags" T
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = T."PackageName_Id";

CREATE VIEW "RubyGemFeedPackages_Extended" AS
SELECT FP."Feed_Id", FP."PackageName_Id", PN."Package_Name", PN."Package_Name_Lower", FP."Total_Download_Count",
       R."BugTracker_Url", R."Documentation_Url", R."Homepage_Url", R."MailingList_Url", R."Project_Url", R."SourceCode_Url", R."Wiki_Url"
  FROM "FeedPackages" FP
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = FP."PackageName_Id"
       LEFT JOIN "RubyGemFeedPackages" R ON R."Feed_Id" = FP."Feed_Id" AND R."PackageName_Id" = FP."PackageName_Id";

-- APK

CREATE OR REPLACE PROCEDURE "Apk_CreateOrUpdatePackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@Checksum_Bytes" bytea)
LANGUAGE sql AS $f$
INSERT INTO "ApkFeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Checksum_Bytes") VALUES ("@Feed_Id", "@PackageVersion_Id", "@Checksum_Bytes")
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Checksum_Bytes" = EXCLUDED."Checksum_Bytes"
$f$;

CREATE OR REPLACE FUNCTION "Apk_GetLatestPackageVersions"("@Feed_Id" integer, "@StableOnly_Indicator" boolean, "@SearchTerm_Text" varchar) RETURNS SETOF "ApkFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "ApkFeedPackageVersions_Extended"
 WHERE "Feed_Id" = "@Feed_Id"
   AND CASE WHEN COALESCE("@StableOnly_Indicator", FALSE) THEN "LatestStableVersion_Indicator" ELSE "LatestAbsoluteVersion_Indicator" END
   AND ("@SearchTerm_Text" IS NULL OR "Package_Name" ILIKE '%' || "@SearchTerm_Text" || '%')
 ORDER BY "Package_Name"
$f$;

CREATE OR REPLACE FUNCTION "Apk_GetPackageFromFileName"("@Feed_Id" integer, "@FileName_Text" varchar) RETURNS SETOF "ApkFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "ApkFeedPackageVersions_Extended" WHERE "Feed_Id" = "@Feed_Id" AND "FileName_Text" = "@FileName_Text"
$f$;

CREATE OR REPLACE FUNCTION "Apk_GetPackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar) RETURNS SETOF "ApkFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT A.* FROM "FeedPackageVersions_GetPackageVersion"("@Feed_Id", "@PackageVersion_Id", "@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text") V
       JOIN "ApkFeedPackageVersions_Extended" A ON A."Feed_Id" = V."Feed_Id" AND A."PackageVersion_Id" = V."PackageVersion_Id"
$f$;

CREATE OR REPLACE FUNCTION "Apk_GetPackageVersions"("@Feed_Id" integer, "@PackageName_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar) RETURNS SETOF "ApkFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT A.* FROM "FeedPackageVersions_GetPackageVersions"("@Feed_Id", "@PackageName_Id", "@PackageType_Name", "@PackageGroup_Name", "@Package_Name") V
       JOIN "ApkFeedPackageVersions_Extended" A ON A."Feed_Id" = V."Feed_Id" AND A."PackageVersion_Id" = V."PackageVersion_Id"
 ORDER BY A."PackageName_Id", A."Published_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "Apk_GetPackageVersionsByQualifier"("@Feed_Id" integer, "@Qualifier_Text" varchar) RETURNS SETOF "ApkFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "ApkFeedPackageVersions_Extended" WHERE "Feed_Id" = "@Feed_Id" AND COALESCE("Qualifier_Text", '') = COALESCE("@Qualifier_Text", '')
$f$;

-- Conda

CREATE OR REPLACE PROCEDURE "Conda_CreateOrUpdatePackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@Build_Number" integer, "@IconHash_Bytes" bytea, "@Icon_Size" integer)
LANGUAGE sql AS $f$
INSERT INTO "CondaFeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Build_Number", "IconHash_Bytes", "Icon_Size")
VALUES ("@Feed_Id", "@PackageVersion_Id", COALESCE("@Build_Number", 0), "@IconHash_Bytes", "@Icon_Size")
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Build_Number" = EXCLUDED."Build_Number", "IconHash_Bytes" = EXCLUDED."IconHash_Bytes", "Icon_Size" = EXCLUDED."Icon_Size"
$f$;

CREATE OR REPLACE FUNCTION "Conda_GetLatestPackages"("@Feed_Id" integer, "@Package_Name" varchar) RETURNS SETOF "CondaFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT C.* FROM "CondaFeedPackageVersions_Extended" C
       JOIN "FeedPackages" FP ON FP."Feed_Id" = C."Feed_Id" AND FP."PackageName_Id" = C."PackageName_Id"
 WHERE C."Feed_Id" = "@Feed_Id" AND C."Package_Version" = FP."Latest_Package_Version"
   AND ("@Package_Name" IS NULL OR C."Package_Name_Lower" = lower("@Package_Name"))
 ORDER BY C."Package_Name", C."Qualifier_Text"
$f$;

CREATE OR REPLACE FUNCTION "Conda_GetLatestPackageVersions"("@Feed_Id" integer, "@StableOnly_Indicator" boolean, "@SearchTerm_Text" varchar) RETURNS SETOF "CondaFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT C.* FROM "CondaFeedPackageVersions_Extended" C
       JOIN "FeedPackages" FP ON FP."Feed_Id" = C."Feed_Id" AND FP."PackageName_Id" = C."PackageName_Id"
 WHERE C."Feed_Id" = "@Feed_Id"
   AND C."Package_Version" = CASE WHEN COALESCE("@StableOnly_Indicator", FALSE) THEN FP."LatestStable_Package_Version" ELSE FP."Latest_Package_Version" END
   AND ("@SearchTerm_Text" IS NULL OR C."Package_Name" ILIKE '%' || "@SearchTerm_Text" || '%')
 ORDER BY C."Package_Name"
$f$;

CREATE OR REPLACE FUNCTION "Conda_GetPackages"("@Feed_Id" integer, "@Package_Name" varchar, "@Version_Text" varchar) RETURNS SETOF "CondaFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "CondaFeedPackageVersions_Extended"
 WHERE "Feed_Id" = "@Feed_Id"
   AND ("@Package_Name" IS NULL OR "Package_Name_Lower" = lower("@Package_Name"))
   AND ("@Version_Text" IS NULL OR "Package_Version" = "@Version_Text")
 ORDER BY "Package_Name", "Published_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "Conda_GetPackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar) RETURNS SETOF "CondaFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT C.* FROM "FeedPackageVersions_GetPackageVersion"("@Feed_Id", "@PackageVersion_Id", "@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text") V
       JOIN "CondaFeedPackageVersions_Extended" C ON C."Feed_Id" = V."Feed_Id" AND C."PackageVersion_Id" = V."PackageVersion_Id"
$f$;

CREATE OR REPLACE FUNCTION "Conda_ImportPackageVersion"("@Feed_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar, "@Published_Date" timestamptz, "@Package_Size" bigint, "@Download_Count" bigint, "@LastDownloaded_Date" timestamptz, "@Cached_Indicator" boolean, "@Manifest_Bytes" bytea, "@Hash_MD5_Bytes" bytea, "@Hash_SHA1_Bytes" bytea, "@Hash_SHA256_Bytes" bytea, "@Hash_SHA512_Bytes" bytea, "@Build_Number" integer, "@IconHash_Bytes" bytea, "@Icon_Size" integer, INOUT "@PackageName_Id" integer)
LANGUAGE sql AS $f$
SELECT "FeedPackageVersions_ImportData"("@Feed_Id", "@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text", "@Published_Date", "@Package_Size",
       "@Download_Count", "@LastDownloaded_Date", "@Cached_Indicator", TRUE, "@Manifest_Bytes", "@Hash_MD5_Bytes", "@Hash_SHA1_Bytes", "@Hash_SHA256_Bytes", "@Hash_SHA512_Bytes", NULL, NULL);
INSERT INTO "CondaFeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Build_Number", "IconHash_Bytes", "Icon_Size")
SELECT "@Feed_Id", "PackageVersionIds_GetPackageVersionId"("@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text", NULL),
       COALESCE("@Build_Number", 0), "@IconHash_Bytes", "@Icon_Size"
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Build_Number" = EXCLUDED."Build_Number", "IconHash_Bytes" = EXCLUDED."IconHash_Bytes", "Icon_Size" = EXCLUDED."Icon_Size";
SELECT "PackageNameIds_GetOrCreatePackageNameId"("@PackageType_Name", "@PackageGroup_Name", "@Package_Name", FALSE, NULL)
$f$;

-- Maven (canonical feed)

CREATE OR REPLACE FUNCTION "Maven_FindPackageVersionsByGroup"("@Feed_Id" integer, "@PackageGroup_Name" varchar) RETURNS SETOF "MavenFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "MavenFeedPackageVersions_Extended"
 WHERE "Feed_Id" = "@Feed_Id" AND lower(COALESCE("PackageGroup_Name", '')) = lower(COALESCE("@PackageGroup_Name", ''))
 ORDER BY "Package_Name", "Published_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "Maven_GetLatestPackageVersions"("@Feed_Id" integer, "@StableOnly_Indicator" boolean, "@SearchTerm_Text" varchar) RETURNS SETOF "MavenFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT M.* FROM "MavenFeedPackageVersions_Extended" M
       JOIN "FeedPackages" FP ON FP."Feed_Id" = M."Feed_Id" AND FP."PackageName_Id" = M."PackageName_Id"
 WHERE M."Feed_Id" = "@Feed_Id"
   AND M."Package_Version" = CASE WHEN COALESCE("@StableOnly_Indicator", FALSE) THEN FP."LatestStable_Package_Version" ELSE FP."Latest_Package_Version" END
   AND ("@SearchTerm_Text" IS NULL OR M."Package_Name" ILIKE '%' || "@SearchTerm_Text" || '%' OR M."PackageGroup_Name" ILIKE '%' || "@SearchTerm_Text" || '%')
 ORDER BY M."PackageGroup_Name", M."Package_Name"
$f$;

CREATE OR REPLACE FUNCTION "Maven_GetPackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar) RETURNS SETOF "MavenFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT M.* FROM "FeedPackageVersions_GetPackageVersion"("@Feed_Id", "@PackageVersion_Id", "@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text") V
       JOIN "MavenFeedPackageVersions_Extended" M ON M."Feed_Id" = V."Feed_Id" AND M."PackageVersion_Id" = V."PackageVersion_Id"
$f$;

CREATE OR REPLACE FUNCTION "Maven_GetPackageVersions"("@Feed_Id" integer, "@PackageName_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar) RETURNS SETOF "MavenFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT M.* FROM "FeedPackageVersions_GetPackageVersions"("@Feed_Id", "@PackageName_Id", "@PackageType_Name", "@PackageGroup_Name", "@Package_Name") V
       JOIN "MavenFeedPackageVersions_Extended" M ON M."Feed_Id" = V."Feed_Id" AND M."PackageVersion_Id" = V."PackageVersion_Id"
 ORDER BY M."PackageName_Id", M."Published_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "Maven_GetReleaseVersion"("@Feed_Id" integer, "@PackageName_Id" integer, INOUT "@Release_Version" varchar)
LANGUAGE sql AS $f$
SELECT "Release_Version" FROM "MavenFeedPackageReleaseVersions" WHERE "Feed_Id" = "@Feed_Id" AND "PackageName_Id" = "@PackageName_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Maven_SetReleaseVersion"("@Feed_Id" integer, "@PackageName_Id" integer, "@Release_Version" varchar)
LANGUAGE sql AS $f$
DELETE FROM "MavenFeedPackageReleaseVersions" WHERE "Feed_Id" = "@Feed_Id" AND "PackageName_Id" = "@PackageName_Id" AND "@Release_Version" IS NULL;
INSERT INTO "MavenFeedPackageReleaseVersions" ("Feed_Id", "PackageName_Id", "Release_Version")
SELECT "@Feed_Id", "@PackageName_Id", "@Release_Version" WHERE "@Release_Version" IS NOT NULL
ON CONFLICT ("Feed_Id", "PackageName_Id") DO UPDATE SET "Release_Version" = EXCLUDED."Release_Version";
$f$;

-- npm: a tag set without a version is marked deleted.

CREATE OR REPLACE FUNCTION "Npm_GetPackageTags"("@Feed_Id" integer, "@PackageName_Id" integer, "@Deleted_Indicator" boolean, "@DoNotIncludeCached_Indicator" boolean) RETURNS SETOF "NpmFeedPackageTags_Extended"
LANGUAGE sql AS $f$
SELECT T.* FROM "NpmFeedPackageTags_Extended" T
 WHERE T."Feed_Id" = "@Feed_Id"
   AND ("@PackageName_Id" IS NULL OR T."PackageName_Id" = "@PackageName_Id")
   AND (COALESCE("@Deleted_Indicator", FALSE) OR T."Deleted_Date" IS NULL)
   AND (NOT COALESCE("@DoNotIncludeCached_Indicator", FALSE) OR NOT EXISTS (
        SELECT 1 FROM "FeedPackageVersions" FPV JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = FPV."PackageVersion_Id"
         WHERE FPV."Feed_Id" = T."Feed_Id" AND PV."PackageName_Id" = T."PackageName_Id" AND PV."Package_Version" = T."Tag_Version" AND FPV."Cached_Indicator"))
 ORDER BY T."PackageName_Id", T."Tag_Name"
$f$;

CREATE OR REPLACE PROCEDURE "Npm_SetTagVersion"("@Feed_Id" integer, "@PackageName_Id" integer, "@Tag_Name" varchar, "@Tag_Version" varchar, "@Modified_Date" timestamptz)
LANGUAGE sql AS $f$
UPDATE "NpmFeedPackageTags" SET "Deleted_Date" = now(), "Modified_Date" = COALESCE("@Modified_Date", now())
 WHERE "Feed_Id" = "@Feed_Id" AND "PackageName_Id" = "@PackageName_Id" AND "Tag_Name" = "@Tag_Name" AND "@Tag_Version" IS NULL;
INSERT INTO "NpmFeedPackageTags" ("Feed_Id", "PackageName_Id", "Tag_Name", "Tag_Version", "Modified_Date", "Deleted_Date")
SELECT "@Feed_Id", "@PackageName_Id", "@Tag_Name", "@Tag_Version", COALESCE("@Modified_Date", now()), NULL WHERE "@Tag_Version" IS NOT NULL
ON CONFLICT ("Feed_Id", "PackageName_Id", "Tag_Name") DO UPDATE SET "Tag_Version" = EXCLUDED."Tag_Version", "Modified_Date" = EXCLUDED."Modified_Date", "Deleted_Date" = NULL;
$f$;

-- RPM repository metadata files: each write bumps the revision and clears the dirty mark.

CREATE OR REPLACE FUNCTION "Rpm_GetRepositoryData"("@Feed_Id" integer) RETURNS SETOF "RpmRepositoryData"
LANGUAGE sql AS $f$
SELECT * FROM "RpmRepositoryData" WHERE "Feed_Id" = "@Feed_Id" ORDER BY "DataType_Name"
$f$;

CREATE OR REPLACE PROCEDURE "Rpm_SetRepositoryData"("@Feed_Id" integer, "@DataType_Name" varchar, "@SHA256_Bytes" bytea, "@Open_SHA256_Bytes" bytea, "@Data_Size" bigint, "@Open_Data_Size" bigint)
LANGUAGE sql AS $f$
INSERT INTO "RpmRepositoryData" ("Feed_Id", "DataType_Name", "SHA256_Bytes", "Open_SHA256_Bytes", "Data_Size", "Open_Data_Size", "Generated_Date", "Revision_Number", "DirtySince_Date")
VALUES ("@Feed_Id", "@DataType_Name", "@SHA256_Bytes", "@Open_SHA256_Bytes", "@Data_Size", "@Open_Data_Size", now(), 1, NULL)
ON CONFLICT ("Feed_Id", "DataType_Name") DO UPDATE SET "SHA256_Bytes" = EXCLUDED."SHA256_Bytes", "Open_SHA256_Bytes" = EXCLUDED."Open_SHA256_Bytes",
       "Data_Size" = EXCLUDED."Data_Size", "Open_Data_Size" = EXCLUDED."Open_Data_Size", "Generated_Date" = now(),
       "Revision_Number" = "RpmRepositoryData"."Revision_Number" + 1, "DirtySince_Date" = NULL
$f$;

CREATE OR REPLACE PROCEDURE "Rpm_SetRepositoryDataDirty"("@Feed_Id" integer)
LANGUAGE sql AS $f$
UPDATE "RpmRepositoryData" SET "DirtySince_Date" = now() WHERE "Feed_Id" = "@Feed_Id" AND "DirtySince_Date" IS NULL
$f$;

-- RubyGems

CREATE OR REPLACE PROCEDURE "RubyGems_CreateOrUpdatePackage"("@Feed_Id" integer, "@PackageName_Id" integer, "@Project_Url" varchar, "@Homepage_Url" varchar, "@Wiki_Url" varchar, "@Documentation_Url" varchar, "@MailingList_Url" varchar, "@SourceCode_Url" varchar, "@BugTracker_Url" varchar)
LANGUAGE sql AS $f$
INSERT INTO "RubyGemFeedPackages" ("Feed_Id", "PackageName_Id", "Project_Url", "Homepage_Url", "Wiki_Url", "Documentation_Url", "MailingList_Url", "SourceCode_Url", "BugTracker_Url")
VALUES ("@Feed_Id", "@PackageName_Id", "@Project_Url", "@Homepage_Url", "@Wiki_Url", "@Documentation_Url", "@MailingList_Url", "@SourceCode_Url", "@BugTracker_Url")
ON CONFLICT ("Feed_Id", "PackageName_Id") DO UPDATE SET "Project_Url" = EXCLUDED."Project_Url", "Homepage_Url" = EXCLUDED."Homepage_Url", "Wiki_Url" = EXCLUDED."Wiki_Url",
       "Documentation_Url" = EXCLUDED."Documentation_Url", "MailingList_Url" = EXCLUDED."MailingList_Url", "SourceCode_Url" = EXCLUDED."SourceCode_Url", "BugTracker_Url" = EXCLUDED."BugTracker_Url"
$f$;

CREATE OR REPLACE FUNCTION "RubyGems_GetGem"("@Feed_Id" integer, "@Gem_Name" varchar) RETURNS SETOF "RubyGemFeedPackages_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "RubyGemFeedPackages_Extended" WHERE "Feed_Id" = "@Feed_Id" AND "Package_Name_Lower" = lower("@Gem_Name") LIMIT 1
$f$;

-- Universal packages

CREATE OR REPLACE PROCEDURE "Universal_CreateOrUpdatePackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@Virtual_Indicator" boolean, "@Constructed_Date" timestamptz)
LANGUAGE sql AS $f$
INSERT INTO "UniversalFeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Virtual_Indicator", "Constructed_Date")
VALUES ("@Feed_Id", "@PackageVersion_Id", COALESCE("@Virtual_Indicator", FALSE), "@Constructed_Date")
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Virtual_Indicator" = EXCLUDED."Virtual_Indicator", "Constructed_Date" = EXCLUDED."Constructed_Date"
$f$;

CREATE OR REPLACE FUNCTION "Universal_GetLatestPackageVersions"("@Feed_Id" integer, "@StableOnly_Indicator" boolean, "@SearchTerm_Text" varchar) RETURNS SETOF "UniversalFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT U.* FROM "UniversalFeedPackageVersions_Extended" U
       JOIN "FeedPackages" FP ON FP."Feed_Id" = U."Feed_Id" AND FP."PackageName_Id" = U."PackageName_Id"
 WHERE U."Feed_Id" = "@Feed_Id"
   AND U."Package_Version" = CASE WHEN COALESCE("@StableOnly_Indicator", FALSE) THEN FP."LatestStable_Package_Version" ELSE FP."Latest_Package_Version" END
   AND ("@SearchTerm_Text" IS NULL OR U."Package_Name" ILIKE '%' || "@SearchTerm_Text" || '%' OR U."PackageGroup_Name" ILIKE '%' || "@SearchTerm_Text" || '%')
 ORDER BY U."PackageGroup_Name", U."Package_Name"
$f$;

-- Counts packages, or their versions when @IncludeVersions_Indicator is set.
CREATE OR REPLACE FUNCTION "Universal_GetPackageCount"("@Feed_Id" integer, "@IncludeVersions_Indicator" boolean, INOUT "@Package_Count" integer)
LANGUAGE sql AS $f$
SELECT CASE WHEN COALESCE("@IncludeVersions_Indicator", FALSE) THEN count(*) ELSE count(DISTINCT PV."PackageName_Id") END::integer
  FROM "FeedPackageVersions" FPV JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = FPV."PackageVersion_Id"
 WHERE FPV."Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Universal_GetPackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar) RETURNS SETOF "UniversalFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT U.* FROM "FeedPackageVersions_GetPackageVersion"("@Feed_Id", "@PackageVersion_Id", "@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text") V
       JOIN "UniversalFeedPackageVersions_Extended" U ON U."Feed_Id" = V."Feed_Id" AND U."PackageVersion_Id" = V."PackageVersion_Id"
$f$;

-- NULL arguments match everything; an empty group name matches packages without a group.
CREATE OR REPLACE FUNCTION "Universal_GetPackageVersions"("@Feed_Id" integer, "@Group_Name" varchar, "@Package_Name" varchar, "@Version_Text" varchar) RETURNS SETOF "UniversalFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "UniversalFeedPackageVersions_Extended"
 WHERE "Feed_Id" = "@Feed_Id"
   AND ("@Group_Name" IS NULL OR COALESCE("PackageGroup_Name_Lower", '') = lower("@Group_Name"))
   AND ("@Package_Name" IS NULL OR "Package_Name_Lower" = lower("@Package_Name"))
   AND ("@Version_Text" IS NULL OR "Package_Version" = "@Version_Text")
 ORDER BY "PackageGroup_Name", "Package_Name", "Published_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "Universal_ImportPackageVersion"("@Feed_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar, "@Published_Date" timestamptz, "@Package_Size" bigint, "@Download_Count" bigint, "@LastDownloaded_Date" timestamptz, "@Cached_Indicator" boolean, "@Listed_Indicator" boolean, "@Manifest_Bytes" bytea, "@Hash_MD5_Bytes" bytea, "@Hash_SHA1_Bytes" bytea, "@Hash_SHA256_Bytes" bytea, "@Hash_SHA512_Bytes" bytea, "@Virtual_Indicator" boolean, "@Constructed_Date" timestamptz, INOUT "@PackageName_Id" integer)
LANGUAGE sql AS $f$
SELECT "FeedPackageVersions_ImportData"("@Feed_Id", "@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text", "@Published_Date", "@Package_Size",
       "@Download_Count", "@LastDownloaded_Date", "@Cached_Indicator", "@Listed_Indicator", "@Manifest_Bytes", "@Hash_MD5_Bytes", "@Hash_SHA1_Bytes", "@Hash_SHA256_Bytes", "@Hash_SHA512_Bytes", NULL, NULL);
INSERT INTO "UniversalFeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Virtual_Indicator", "Constructed_Date")
SELECT "@Feed_Id", "PackageVersionIds_GetPackageVersionId"("@PackageType_Name", "@PackageGroup_Name", "@Package_Name", "@Package_Version", "@Qualifier_Text", NULL),
       COALESCE("@Virtual_Indicator", FALSE), "@Constructed_Date"
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Virtual_Indicator" = EXCLUDED."Virtual_Indicator", "Constructed_Date" = EXCLUDED."Constructed_Date";
SELECT "PackageNameIds_GetOrCreatePackageNameId"("@PackageType_Name", "@PackageGroup_Name", "@Package_Name", FALSE, NULL)
$f$;

CREATE OR REPLACE PROCEDURE "Universal_SetConstructed"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@Constructed_Date" timestamptz)
LANGUAGE sql AS $f$
INSERT INTO "UniversalFeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Virtual_Indicator", "Constructed_Date")
VALUES ("@Feed_Id", "@PackageVersion_Id", TRUE, COALESCE("@Constructed_Date", now()))
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Constructed_Date" = EXCLUDED."Constructed_Date"
$f$;

-- Bower registrations (name -> repository URL)

CREATE UNIQUE INDEX "BowerPackages_Name" ON "BowerPackages" ("Feed_Id", "Package_Name");

CREATE OR REPLACE PROCEDURE "BowerPackages_CreateOrUpdatePackage"("@Feed_Id" integer, "@Package_Name" varchar, "@Repository_Url" varchar)
LANGUAGE sql AS $f$
INSERT INTO "BowerPackages" ("Feed_Id", "Package_Name", "Repository_Url", "Hit_Count") VALUES ("@Feed_Id", "@Package_Name", "@Repository_Url", 0)
ON CONFLICT ("Feed_Id", "Package_Name") DO UPDATE SET "Repository_Url" = EXCLUDED."Repository_Url"
$f$;

CREATE OR REPLACE PROCEDURE "BowerPackages_DeletePackage"("@Feed_Id" integer, "@Package_Name" varchar)
LANGUAGE sql AS $f$
DELETE FROM "BowerPackages" WHERE "Feed_Id" = "@Feed_Id" AND "Package_Name" = "@Package_Name"
$f$;

CREATE OR REPLACE FUNCTION "BowerPackages_GetPackage"("@Feed_Id" integer, "@Package_Name" varchar) RETURNS SETOF "BowerPackages"
LANGUAGE sql AS $f$
SELECT * FROM "BowerPackages" WHERE "Feed_Id" = "@Feed_Id" AND "Package_Name" = "@Package_Name"
$f$;

CREATE OR REPLACE FUNCTION "BowerPackages_GetPackages"("@Feed_Id" integer) RETURNS SETOF "BowerPackages"
LANGUAGE sql AS $f$
SELECT * FROM "BowerPackages" WHERE "Feed_Id" = "@Feed_Id" ORDER BY "Package_Name"
$f$;

CREATE OR REPLACE PROCEDURE "BowerPackages_IncrementHitCount"("@Feed_Id" integer, "@Package_Name" varchar)
LANGUAGE sql AS $f$
UPDATE "BowerPackages" SET "Hit_Count" = "Hit_Count" + 1, "LastRequested_Date" = now() WHERE "Feed_Id" = "@Feed_Id" AND "Package_Name" = "@Package_Name"
$f$;
