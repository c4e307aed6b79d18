-- 0090-Licenses.sql: generated layout, plain SQL. Objects are named and typed as src/Data/PostgresDatabaseContext.cs calls them.

-- License definitions (SPDX ids, URLs, license files, explicitly assigned package names and
-- versions), the licenses recorded for package versions, and the package list of the licenses
-- and compliance pages.

CREATE UNIQUE INDEX "Licenses_ExternalId" ON "Licenses" ("External_Id");

CREATE VIEW "Licenses_Extended" AS
SELECT L."External_Id", L."License_Id", L."Title_Text" FROM "Licenses" L;

CREATE VIEW "LicensePackageVersionIds_Extended" AS
SELECT LPV."License_Id", PN."Package_Name", PN."Package_Name_Lower", PV."Package_Version", PN."PackageGroup_Name", PN."PackageGroup_Name_Lower", PV."PackageName_Id",
       PN."PackageType_Name", LPV."PackageVersion_Id", PV."Qualifier_Text"
  FROM "LicensePackageVersionIds" LPV
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = LPV."PackageVersion_Id"
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id";

CREATE VIEW "LicensePackageNameIds_Extended" AS
SELECT LPN."License_Id", PN."Package_Name", PN."Package_Name_Lower", PN."PackageGroup_Name", PN."PackageGroup_Name_Lower", LPN."PackageName_Id", PN."PackageType_Name"
  FROM "LicensePackageNameIds" LPN
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = LPN."PackageName_Id";

CREATE VIEW "PackageLicenses_Extended" AS
SELECT L."External_Id", PL."License_Id", PN."Package_Name", PN."Package_Name_Lower", PV."Package_Version", PN."PackageGroup_Name", PN."PackageGroup_Name_Lower",
       PV."PackageName_Id", PN."PackageType_Name", PL."PackageVersion_Id", PV."Qualifier_Text", L."Title_Text"
  FROM "PackageLicenses23" PL
       JOIN "Licenses" L ON L."License_Id" = PL."License_Id"
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = PL."PackageVersion_Id"
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id";

CREATE OR REPLACE FUNCTION "Licenses_CreateLicense"("@External_Id" varchar, "@Title_Text" varchar, INOUT "@License_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "Licenses" ("External_Id", "Title_Text") VALUES ("@External_Id", COALESCE("@Title_Text", "@External_Id"))
ON CONFLICT ("External_Id") DO UPDATE SET "Title_Text" = EXCLUDED."Title_Text"
RETURNING "License_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Licenses_CreateLicenseFile"("@License_Id" integer, "@File_Hash_Bytes" bytea, "@File_Description_Text" varchar, "@File_Contents_Bytes" bytea)
LANGUAGE sql AS $f$
INSERT INTO "LicenseFiles" ("License_Id", "File_Hash_Bytes", "File_Description_Text", "File_Contents_Bytes")
VALUES ("@License_Id", "@File_Hash_Bytes", COALESCE("@File_Description_Text", ''), "@File_Contents_Bytes")
ON CONFLICT ("License_Id", "File_Hash_Bytes") DO UPDATE SET "File_Description_Text" = EXCLUDED."File_Description_Text", "File_Contents_Bytes" = EXCLUDED."File_Contents_Bytes"
$f$;

CREATE OR REPLACE PROCEDURE "Licenses_DeleteLicense"("@License_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "LicenseFiles" WHERE "License_Id" = "@License_Id";
DELETE FROM "LicenseUrls" WHERE "License_Id" = "@License_Id";
DELETE FROM "LicenseSpdxIds" WHERE "License_Id" = "@License_Id";
DELETE FROM "LicensePackageVersionIds" WHERE "License_Id" = "@License_Id";
DELETE FROM "LicensePackageNameIds" WHERE "License_Id" = "@License_Id";
DELETE FROM "PackageLicenses23" WHERE "License_Id" = "@License_Id";
DELETE FROM "PolicyLicenseRules" WHERE "License_Id" = "@License_Id";
DELETE FROM "Licenses" WHERE "License_Id" = "@License_Id";
$f$;

CREATE OR REPLACE PROCEDURE "Licenses_DeleteLicenseFile"("@File_Hash_Bytes" bytea)
LANGUAGE sql AS $f$
DELETE FROM "LicenseFiles" WHERE "File_Hash_Bytes" = "@File_Hash_Bytes"
$f$;

CREATE OR REPLACE FUNCTION "Licenses_GetLicense"("@License_Id" integer, "@External_Id" varchar) RETURNS SETOF "Licenses_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "Licenses_Extended" WHERE "License_Id" = "@License_Id" OR ("@License_Id" IS NULL AND lower("External_Id") = lower("@External_Id")) LIMIT 1
$f$;

CREATE OR REPLACE FUNCTION "Licenses_GetLicensesUsage"() RETURNS TABLE("External_Id" varchar, "License_Id" integer, "Title_Text" varchar, "TotalRules_Count" integer, "UsedByBuilds_Count" integer, "UsedByPackage_Count" integer, "UsedByProjects_Count" integer)
LANGUAGE sql AS $f$
SELECT L."External_Id", L."License_Id", L."Title_Text",
       (SELECT count(*) FROM "PolicyLicenseRules" R WHERE R."License_Id" = L."License_Id")::integer,
       (SELECT count(DISTINCT BP."ProjectBuild_Id") FROM "ProjectBuildPackages" BP JOIN "PackageLicenses23" PL ON PL."PackageVersion_Id" = BP."PackageVersion_Id"
         WHERE PL."License_Id" = L."License_Id")::integer,
       (SELECT count(*) FROM "PackageLicenses23" PL WHERE PL."License_Id" = L."License_Id")::integer,
       (SELECT count(DISTINCT B."Project_Id") FROM "ProjectBuildPackages" BP JOIN "PackageLicenses23" PL ON PL."PackageVersion_Id" = BP."PackageVersion_Id"
               JOIN "ProjectBuilds" B ON B."ProjectBuild_Id" = BP."ProjectBuild_Id"
         WHERE PL."License_Id" = L."License_Id")::integer
  FROM "Licenses" L
 ORDER BY L."External_Id"
$f$;

CREATE OR REPLACE FUNCTION "Licenses_GetBuildsByLicense"("@License_Id" integer, "@Max_Count" integer) RETURNS SETOF "ProjectBuilds_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectBuilds_Extended"
 WHERE "ProjectBuild_Id" IN (SELECT BP."ProjectBuild_Id" FROM "ProjectBuildPackages" BP JOIN "PackageLicenses23" PL ON PL."PackageVersion_Id" = BP."PackageVersion_Id"
                              WHERE PL."License_Id" = "@License_Id")
 ORDER BY "Created_Date" DESC
 LIMIT "@Max_Count"
$f$;

CREATE OR REPLACE FUNCTION "Licenses_GetPackageVersionsByLicense"("@License_Id" integer, "@Max_Count" integer) RETURNS SETOF "FeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "FeedPackageVersions_Extended"
 WHERE "PackageVersion_Id" IN (SELECT "PackageVersion_Id" FROM "PackageLicenses23" WHERE "License_Id" = "@License_Id")
 ORDER BY "Published_Date" DESC
 LIMIT "@Max_Count"
$f$;

-- Adds or updates a license by its external (SPDX) id: its SPDX id, URLs and files are added.
CREATE OR REPLACE PROCEDURE "Licenses_ImportLicense"("@External_Id" varchar, "@Title_Text" varchar, "@LicenseUrls_Csv" text, "@ImportLicenseFiles_Table" jsonb)
LANGUAGE sql AS $f$
INSERT INTO "Licenses" ("External_Id", "Title_Text") VALUES ("@External_Id", COALESCE("@Title_Text", "@External_Id"))
ON CONFLICT ("External_Id") DO UPDATE SET "Title_Text" = EXCLUDED."Title_Text";
INSERT INTO "LicenseSpdxIds" ("License_Id", "SpdxId_Text")
SELECT "License_Id", "External_Id" FROM "Licenses" WHERE "External_Id" = "@External_Id"
ON CONFLICT DO NOTHING;
INSERT INTO "LicenseUrls" ("License_Id", "License_Url")
SELECT DISTINCT L."License_Id", trim(U) FROM "Licenses" L, unnest(string_to_array("@LicenseUrls_Csv", ',')) U
 WHERE L."External_Id" = "@External_Id" AND trim(U) <> ''
ON CONFLICT DO NOTHING;
INSERT INTO "LicenseFiles" ("License_Id", "File_Hash_Bytes", "File_Description_Text", "File_Contents_Bytes")
SELECT L."License_Id", decode(F."File_Hash_Bytes", 'base64'), COALESCE(F."File_Description_Text", ''), decode(F."File_Contents_Bytes", 'base64')
  FROM "Licenses" L, jsonb_to_recordset(COALESCE("@ImportLicenseFiles_Table", '[]')) AS F("File_Hash_Bytes" text, "File_Description_Text" text, "File_Contents_Bytes" text)
 WHERE L."External_Id" = "@External_Id"
ON CONFLICT DO NOTHING;
$f$;

-- Updates the title of a license found by its external id and replaces its URLs.
CREATE OR REPLACE PROCEDURE "Licenses_UpdateLicense"("@External_Id" varchar, "@Title_Text" varchar, "@LicenseUrls_Csv" text)
LANGUAGE sql AS $f$
UPDATE "Licenses" SET "Title_Text" = COALESCE("@Title_Text", "Title_Text") WHERE "External_Id" = "@External_Id";
DELETE FROM "LicenseUrls" WHERE "@LicenseUrls_Csv" IS NOT NULL AND "License_Id" IN (SELECT "License_Id" FROM "Licenses" WHERE "External_Id" = "@External_Id");
INSERT INTO "LicenseUrls" ("License_Id", "License_Url")
SELECT DISTINCT L."License_Id", trim(U) FROM "Licenses" L, unnest(string_to_array("@LicenseUrls_Csv", ',')) U
 WHERE L."External_Id" = "@External_Id" AND trim(U) <> ''
ON CONFLICT DO NOTHING;
$f$;

-- Replaces the definition of a license: id, title, assigned package versions and names, SPDX
-- ids and URLs (a NULL list leaves that part as it is).
CREATE OR REPLACE PROCEDURE "Licenses_UpdateLicenseData"("@License_Id" integer, "@External_Id" varchar, "@Title_Text" varchar, "@PackageVersionIds_Csv" text, "@PackageNameIds_Csv" text, "@SpdxIds_Csv" text, "@Urls_Csv" text)
LANGUAGE sql AS $f$
UPDATE "Licenses" SET "External_Id" = COALESCE("@External_Id", "External_Id"), "Title_Text" = COALESCE("@Title_Text", "Title_Text") WHERE "License_Id" = "@License_Id";
DELETE FROM "LicensePackageVersionIds" WHERE "License_Id" = "@License_Id" AND "@PackageVersionIds_Csv" IS NOT NULL;
INSERT INTO "LicensePackageVersionIds" ("License_Id", "PackageVersion_Id") SELECT DISTINCT "@License_Id", "Value" FROM "Csv_ToIntegers"("@PackageVersionIds_Csv");
DELETE FROM "LicensePackageNameIds" WHERE "License_Id" = "@License_Id" AND "@PackageNameIds_Csv" IS NOT NULL;
INSERT INTO "LicensePackageNameIds" ("License_Id", "PackageName_Id") SELECT DISTINCT "@License_Id", "Value" FROM "Csv_ToIntegers"("@PackageNameIds_Csv");
DELETE FROM "LicenseSpdxIds" WHERE "License_Id" = "@License_Id" AND "@SpdxIds_Csv" IS NOT NULL;
INSERT INTO "LicenseSpdxIds" ("License_Id", "SpdxId_Text")
SELECT DISTINCT "@License_Id", trim(X) FROM unnest(string_to_array("@SpdxIds_Csv", ',')) X WHERE trim(X) <> '';
DELETE FROM "LicenseUrls" WHERE "License_Id" = "@License_Id" AND "@Urls_Csv" IS NOT NULL;
INSERT INTO "LicenseUrls" ("License_Id", "License_Url")
SELECT DISTINCT "@License_Id", trim(X) FROM unnest(string_to_array("@Urls_Csv", ',')) X WHERE trim(X) <> '';
$f$;

-- Package licenses

CREATE OR REPLACE PROCEDURE "Packages_DeletePackageLicense"("@PackageVersion_Id" integer, "@License_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "PackageLicenses23" WHERE "PackageVersion_Id" = "@PackageVersion_Id" AND "License_Id" = "@License_Id"
$f$;

-- Replaces the licenses of a package version with the known licenses that the entries name:
-- SPDX entries match a license's SPDX ids or external id, URL entries its URLs (without scheme).
CREATE OR REPLACE PROCEDURE "Packages_RecordPackageLicenses"("@PackageVersion_Id" integer, "@Licenses_Table" jsonb)
LANGUAGE sql AS $f$
DELETE FROM "PackageLicenses23" WHERE "PackageVersion_Id" = "@PackageVersion_Id";
INSERT INTO "PackageLicenses23" ("PackageVersion_Id", "License_Id")
SELECT DISTINCT "@PackageVersion_Id", L."License_Id"
  FROM jsonb_to_recordset(COALESCE("@Licenses_Table", '[]')) AS E("License_Type" text, "Value_Text" text)
       JOIN "Licenses" L ON
            (upper(E."License_Type") = 'SPDX' AND (lower(L."External_Id") = lower(E."Value_Text")
                  OR EXISTS (SELECT 1 FROM "LicenseSpdxIds" S WHERE S."License_Id" = L."License_Id" AND lower(S."SpdxId_Text") = lower(E."Value_Text"))))
         OR (upper(E."License_Type") = 'URL' AND EXISTS (SELECT 1 FROM "LicenseUrls" U WHERE U."License_Id" = L."License_Id"
                  AND lower(regexp_replace(U."License_Url", '^https?://', '', 'i')) = lower(regexp_replace(E."Value_Text", '^https?://', '', 'i'))));
$f$;

-- Package versions of the given feeds (all feeds when the list is NULL), searched by name,
-- filtered by cached / without license, ordered by a column name, one page.
CREATE OR REPLACE FUNCTION "Packages_GetPackages"("@FeedIds_Csv" text, "@PackgeIdSearch_Text" text, "@Cached_Indicator" boolean, "@NoLicense_Indicator" boolean, "@OrderBy_Name" text, "@OrderByDesc_Indicator" boolean, "@Skip_Count" integer, "@Take_Count" integer) RETURNS SETOF "FeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT V.* FROM "FeedPackageVersions_Extended" V
 WHERE ("@FeedIds_Csv" IS NULL OR V."Feed_Id" IN (SELECT "Value" FROM "Csv_ToIntegers"("@FeedIds_Csv")))
   AND ("@PackgeIdSearch_Text" IS NULL OR V."Package_Name" ILIKE '%' || "@PackgeIdSearch_Text" || '%' OR V."PackageGroup_Name" ILIKE '%' || "@PackgeIdSearch_Text" || '%')
   AND ("@Cached_Indicator" IS NULL OR V."Cached_Indicator" = "@Cached_Indicator")
   AND (NOT COALESCE("@NoLicense_Indicator", FALSE) OR NOT EXISTS (SELECT 1 FROM "PackageLicenses23" PL WHERE PL."PackageVersion_Id" = V."PackageVersion_Id"))
 ORDER BY
       CASE WHEN NOT COALESCE("@OrderByDesc_Indicator", FALSE) THEN
            CASE "@OrderBy_Name" WHEN 'Published_Date' THEN to_char(V."Published_Date", 'YYYYMMDDHH24MISS')
                                 WHEN 'Download_Count' THEN lpad(V."Download_Count"::text, 20, '0')
                                 WHEN 'Package_Size' THEN lpad(V."Package_Size"::text, 20, '0')
                                 WHEN 'Feed_Name' THEN V."Feed_Name"
                                 WHEN 'Package_Version' THEN V."Package_Version"
                                 ELSE V."Package_Name" END END ASC,
       CASE WHEN COALESCE("@OrderByDesc_Indicator", FALSE) THEN
            CASE "@OrderBy_Name" WHEN 'Published_Date' THEN to_char(V."Published_Date", 'YYYYMMDDHH24MISS')
                                 WHEN 'Download_Count' THEN lpad(V."Download_Count"::text, 20, '0')
                                 WHEN 'Package_Size' THEN lpad(V."Package_Size"::text, 20, '0')
                                 WHEN 'Feed_Name' THEN V."Feed_Name"
                                 WHEN 'Package_Version' THEN V."Package_Version"
                                 ELSE V."Package_Name" END END DESC,
       V."Feed_Id", V."PackageVersion_Id"
OFFSET COALESCE("@Skip_Count", 0) LIMIT "@Take_Count"
$f$;
