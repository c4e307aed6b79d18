-- 0070-Vulnerabilities.sql: generated layout, plain SQL. Objects are named and typed as src/Data/PostgresDatabaseContext.cs calls them.

-- Vulnerability index (PgvdVulnerabilities + affected package names), assessment types,
-- assessments and comments; the *_Extended views and the filter functions that the PostgreSQL
-- override batches of PgvdVulnerabilities_* read.

-- TableTypes.IPgvdEntry sends External_Id up to 100 characters.
ALTER TABLE "PgvdVulnerabilities" ALTER COLUMN "External_Id" TYPE varchar(100);
CREATE UNIQUE INDEX "PgvdVulnerabilities_PgvdId" ON "PgvdVulnerabilities" ("PgvdId_Text");

-- CVSS severity name of a score (0 None, <4 Low, <7 Medium, <9 High, else Critical).
CREATE FUNCTION "PgvdVulnerabilities_ScoreSeverity"("@Score" numeric) RETURNS text
LANGUAGE sql IMMUTABLE AS $f$
SELECT CASE WHEN "@Score" IS NULL THEN NULL WHEN "@Score" = 0 THEN 'None' WHEN "@Score" < 4 THEN 'Low'
            WHEN "@Score" < 7 THEN 'Medium' WHEN "@Score" < 9 THEN 'High' ELSE 'Critical' END
$f$;

CREATE VIEW "PgvdAssessments_Extended" AS
SELECT PA."AssessedBy_User_Name", PA."Assessment_Date", PA."AssessmentType_Id", AT."AssessmentType_Name", AT."AutoAssess_CVSS_Range", AT."BlockDownload_Indicator",
       AT."Custom_Color", PA."Expiry_Date", PA."Pgvd_Id", PA."PgvdAssessments_Id", PA."Policy_Id", PA."Project_Id", AT."Severity_Code"
  FROM "PgvdAssessments" PA
       JOIN "AssessmentTypes" AT ON AT."AssessmentType_Id" = PA."AssessmentType_Id";

-- The assessment shown for a vulnerability is its latest one that applies everywhere (no
-- policy, no project); AssessmentOverridden_Indicator says a policy or project has its own.
CREATE VIEW "PgvdVulnerabilities_Extended" AS
SELECT A."AssessedBy_User_Name",
       A."Assessment_Date",
       EXISTS (SELECT 1 FROM "PgvdAssessments" O WHERE O."Pgvd_Id" = PV."Pgvd_Id" AND (O."Policy_Id" IS NOT NULL OR O."Project_Id" IS NOT NULL)) AS "AssessmentOverridden_Indicator",
       A."AssessmentType_Id",
       A."AssessmentType_Name",
       A."AutoAssess_CVSS_Range",
       A."BlockDownload_Indicator",
       A."Custom_Color",
       PV."CveId_Text",
       PV."CVSSScore_Csv",
       PV."CVSSScore_Text",
       PV."Details_Text",
       PV."Ecosystem_Name",
       A."Expiry_Date",
       PV."External_Id",
       PV."Modified_Date",
       PV."Pgvd_Id",
       A."PgvdAssessments_Id",
       PV."PgvdId_Text",
       PV."Published_Date",
       PV."Score",
       "PgvdVulnerabilities_ScoreSeverity"(PV."Score") AS "ScoreSeverity_Text",
       A."Severity_Code",
       PV."Summary_Text",
       PV."Withdrawn_Date"
  FROM "PgvdVulnerabilities" PV
       LEFT JOIN LATERAL (SELECT * FROM "PgvdAssessments_Extended" E
                           WHERE E."Pgvd_Id" = PV."Pgvd_Id" AND E."Policy_Id" IS NULL AND E."Project_Id" IS NULL
                           ORDER BY E."Assessment_Date" DESC, E."PgvdAssessments_Id" DESC LIMIT 1) A ON TRUE;

CREATE VIEW "PgvdPackageNames_Extended" AS
SELECT PPN."AffectedVersions_Text", PN."Package_Name", PN."Package_Name_Lower", PN."PackageGroup_Name", PN."PackageGroup_Name_Lower", PPN."PackageName_Id", PN."PackageType_Name", PPN."Pgvd_Id"
  FROM "PgvdPackageNames" PPN
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PPN."PackageName_Id";

-- Filters used by the override batches

CREATE FUNCTION "PgvdVulnerabilities_GetVulnerability_GetId"("@Pgvd_Id" integer, "@PgvdId_Text" varchar) RETURNS integer
LANGUAGE sql STABLE AS $f$
SELECT COALESCE("@Pgvd_Id", (SELECT "Pgvd_Id" FROM "PgvdVulnerabilities" WHERE "PgvdId_Text" = "@PgvdId_Text"))
$f$;

CREATE FUNCTION "PgvdVulnerabilities_FilterVulnerabilities"("@Ecosystem_Name" varchar, "@AssessmentType_Name" varchar, "@OnlyUnassessed_Indicator" boolean, "@OrderBy_Name" text, "@OrderByDesc_Indicator" boolean, "@Skip_Count" integer, "@Take_Count" integer)
RETURNS TABLE("Pgvd_Id" integer)
LANGUAGE sql STABLE AS $f$
SELECT V."Pgvd_Id" FROM "PgvdVulnerabilities_Extended" V
 WHERE ("@Ecosystem_Name" IS NULL OR V."Ecosystem_Name" = "@Ecosystem_Name")
   AND ("@AssessmentType_Name" IS NULL OR V."AssessmentType_Name" = "@AssessmentType_Name")
   AND (NOT COALESCE("@OnlyUnassessed_Indicator", FALSE) OR V."AssessmentType_Id" IS NULL)
 ORDER BY
       CASE WHEN NOT COALESCE("@OrderByDesc_Indicator", FALSE) THEN
            CASE "@OrderBy_Name" WHEN 'Score' THEN lpad(COALESCE(V."Score", 0)::text, 8, '0')
                                 WHEN 'Published_Date' THEN to_char(V."Published_Date", 'YYYYMMDDHH24MISS')
                                 WHEN 'Modified_Date' THEN to_char(V."Modified_Date", 'YYYYMMDDHH24MISS')
                                 WHEN 'Summary_Text' THEN V."Summary_Text"
                                 WHEN 'AssessmentType_Name' THEN V."AssessmentType_Name"
                                 ELSE V."PgvdId_Text" END END ASC,
       CASE WHEN COALESCE("@OrderByDesc_Indicator", FALSE) THEN
            CASE "@OrderBy_Name" WHEN 'Score' THEN lpad(COALESCE(V."Score", 0)::text, 8, '0')
                                 WHEN 'Published_Date' THEN to_char(V."Published_Date", 'YYYYMMDDHH24MISS')
                                 WHEN 'Modified_Date' THEN to_char(V."Modified_Date", 'YYYYMMDDHH24MISS')
                                 WHEN 'Summary_Text' THEN V."Summary_Text"
                                 WHEN 'AssessmentType_Name' THEN V."AssessmentType_Name"
                                 ELSE V."PgvdId_Text" END END DESC,
       V."Pgvd_Id"
OFFSET COALESCE("@Skip_Count", 0) LIMIT "@Take_Count"
$f$;

-- Vulnerabilities of the packages found in the layers of container images (DockerBlobPackages).
CREATE FUNCTION "PgvdVulnerabilities_GetVulnerabilitiesForImage_Filter"("@DockerImage_Id" integer)
RETURNS TABLE("Pgvd_Id" integer)
LANGUAGE sql STABLE AS $f$
SELECT DISTINCT PPN."Pgvd_Id"
  FROM "DockerImageLayers" DIL
       JOIN "DockerBlobPackages" DBP ON DBP."DockerBlob_Id" = DIL."DockerBlob_Id"
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = DBP."PackageVersion_Id"
       JOIN "PgvdPackageNames" PPN ON PPN."PackageName_Id" = PV."PackageName_Id"
 WHERE DIL."DockerImage_Id" = "@DockerImage_Id"
$f$;

CREATE FUNCTION "PgvdVulnerabilities_GetVulnerabilitiesForRepository_Filter"("@DockerRepository_Id" integer)
RETURNS TABLE("Pgvd_Id" integer)
LANGUAGE sql STABLE AS $f$
SELECT DISTINCT PPN."Pgvd_Id"
  FROM "DockerImages" DI
       JOIN "DockerImageLayers" DIL ON DIL."DockerImage_Id" = DI."DockerImage_Id"
       JOIN "DockerBlobPackages" DBP ON DBP."DockerBlob_Id" = DIL."DockerBlob_Id"
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = DBP."PackageVersion_Id"
       JOIN "PgvdPackageNames" PPN ON PPN."PackageName_Id" = PV."PackageName_Id"
 WHERE DI."DockerRepository_Id" = "@DockerRepository_Id"
$f$;

CREATE FUNCTION "PgvdVulnerabilities_GetDockerVulnerabilities_Filter"("@Feed_Id" integer, "@Skip_Count" integer, "@Take_Count" integer)
RETURNS TABLE("Pgvd_Id" integer)
LANGUAGE sql STABLE AS $f$
SELECT X."Pgvd_Id" FROM (
    SELECT DISTINCT PPN."Pgvd_Id"
      FROM "DockerRepositories" DR
           JOIN "DockerImages" DI ON DI."DockerRepository_Id" = DR."DockerRepository_Id"
           JOIN "DockerImageLayers" DIL ON DIL."DockerImage_Id" = DI."DockerImage_Id"
           JOIN "DockerBlobPackages" DBP ON DBP."DockerBlob_Id" = DIL."DockerBlob_Id"
           JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = DBP."PackageVersion_Id"
           JOIN "PgvdPackageNames" PPN ON PPN."PackageName_Id" = PV."PackageName_Id"
     WHERE "@Feed_Id" IS NULL OR DR."Feed_Id" = "@Feed_Id") X
 ORDER BY X."Pgvd_Id" DESC
OFFSET COALESCE("@Skip_Count", 0) LIMIT "@Take_Count"
$f$;

-- Assessment types

CREATE OR REPLACE PROCEDURE "AssessmentTypes_CreateOrUpdateAssessmentType"("@AssessmentType_Name" varchar, "@BlockDownload_Indicator" boolean, "@Expiration_Days" integer, "@Severity_Code" char, "@Custom_Color" integer, "@AutoAssess_CVSS_Range" varchar, "@AssessmentType_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "AssessmentTypes" ("AssessmentType_Id", "AssessmentType_Name", "BlockDownload_Indicator", "Expiration_Days", "Severity_Code", "Custom_Color", "AutoAssess_CVSS_Range")
VALUES (COALESCE("@AssessmentType_Id", nextval(pg_get_serial_sequence('"AssessmentTypes"', 'AssessmentType_Id'))), "@AssessmentType_Name", COALESCE("@BlockDownload_Indicator", FALSE),
        "@Expiration_Days", COALESCE("@Severity_Code", 'N'), "@Custom_Color", "@AutoAssess_CVSS_Range")
ON CONFLICT ("AssessmentType_Id") DO UPDATE SET "AssessmentType_Name" = EXCLUDED."AssessmentType_Name", "BlockDownload_Indicator" = EXCLUDED."BlockDownload_Indicator",
       "Expiration_Days" = EXCLUDED."Expiration_Days", "Severity_Code" = EXCLUDED."Severity_Code", "Custom_Color" = EXCLUDED."Custom_Color",
       "AutoAssess_CVSS_Range" = EXCLUDED."AutoAssess_CVSS_Range"
$f$;

CREATE OR REPLACE PROCEDURE "AssessmentTypes_DeleteAssessmentType"("@AssessmentType_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "PolicyAssessmentTypeRules" WHERE "AssessmentType_Id" = "@AssessmentType_Id";
DELETE FROM "PgvdAssessments" WHERE "AssessmentType_Id" = "@AssessmentType_Id";
DELETE FROM "AssessmentTypes" WHERE "AssessmentType_Id" = "@AssessmentType_Id";
$f$;

CREATE OR REPLACE FUNCTION "AssessmentTypes_GetAssessmentTypes"() RETURNS SETOF "AssessmentTypes"
LANGUAGE sql AS $f$
SELECT * FROM "AssessmentTypes" ORDER BY "AssessmentType_Name"
$f$;

-- Assessments and comments

CREATE OR REPLACE FUNCTION "PgvdVulnerabilities_CreateAssessment"("@Pgvd_Id" integer, "@AssessmentType_Id" integer, "@Assessment_Date" timestamptz, "@Expiry_Date" timestamptz, "@AssessedBy_User_Name" varchar, "@Policy_Id" integer, "@Project_Id" integer, INOUT "@PgvdAssessment_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "PgvdAssessments" ("Pgvd_Id", "AssessmentType_Id", "Assessment_Date", "Expiry_Date", "AssessedBy_User_Name", "Policy_Id", "Project_Id")
VALUES ("@Pgvd_Id", "@AssessmentType_Id", COALESCE("@Assessment_Date", now()),
        COALESCE("@Expiry_Date", (SELECT COALESCE("@Assessment_Date", now()) + make_interval(days => "Expiration_Days") FROM "AssessmentTypes" WHERE "AssessmentType_Id" = "@AssessmentType_Id")),
        COALESCE("@AssessedBy_User_Name", "Session_GetUserName"()), "@Policy_Id", "@Project_Id")
RETURNING "PgvdAssessments_Id"
$f$;

CREATE OR REPLACE PROCEDURE "PgvdVulnerabilities_DeleteAssessment"("@PgvdAssessment_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "PgvdAssessments" WHERE "PgvdAssessments_Id" = "@PgvdAssessment_Id"
$f$;

CREATE OR REPLACE FUNCTION "PgvdVulnerabilities_CreateOrUpdateComment"("@Pgvd_Id" integer, "@Comment_Text" text, "@CommentedBy_User_Name" varchar, "@CommentedOn_Date" timestamptz, INOUT "@Comment_Sequence" integer)
LANGUAGE sql AS $f$
INSERT INTO "PgvdComments" ("Pgvd_Id", "Comment_Sequence", "Comment_Text", "Comment_User_Name", "Comment_Date")
VALUES ("@Pgvd_Id", COALESCE("@Comment_Sequence", (SELECT COALESCE(max("Comment_Sequence"), 0) + 1 FROM "PgvdComments" WHERE "Pgvd_Id" = "@Pgvd_Id")),
        "@Comment_Text", COALESCE("@CommentedBy_User_Name", "Session_GetUserName"()), COALESCE("@CommentedOn_Date", now()))
ON CONFLICT ("Pgvd_Id", "Comment_Sequence") DO UPDATE SET "Comment_Text" = EXCLUDED."Comment_Text", "Comment_User_Name" = EXCLUDED."Comment_User_Name", "Comment_Date" = EXCLUDED."Comment_Date"
RETURNING "Comment_Sequence"
$f$;

CREATE OR REPLACE PROCEDURE "PgvdVulnerabilities_DeleteComment"("@Pgvd_Id" integer, "@Comment_Sequence" integer)
LANGUAGE sql AS $f$
DELETE FROM "PgvdComments" WHERE "Pgvd_Id" = "@Pgvd_Id" AND "Comment_Sequence" = "@Comment_Sequence"
$f$;

CREATE OR REPLACE FUNCTION "PgvdVulnerabilities_GetAllVulnerabilities"("@OnlyUnassessed_Indicator" boolean) RETURNS SETOF "PgvdVulnerabilities_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "PgvdVulnerabilities_Extended"
 WHERE NOT COALESCE("@OnlyUnassessed_Indicator", FALSE) OR "AssessmentType_Id" IS NULL
 ORDER BY "Pgvd_Id"
$f$;

CREATE OR REPLACE FUNCTION "PgvdVulnerabilities_GetStatisticsAssessments"() RETURNS TABLE("Assessed_Count" integer, "Expired_Count" integer, "ExpiresInTwoWeeks_Count" integer, "Unassessed_Count" integer)
LANGUAGE sql AS $f$
SELECT count(*) FILTER (WHERE "AssessmentType_Id" IS NOT NULL AND ("Expiry_Date" IS NULL OR "Expiry_Date" > now()))::integer,
       count(*) FILTER (WHERE "AssessmentType_Id" IS NOT NULL AND "Expiry_Date" <= now())::integer,
       count(*) FILTER (WHERE "AssessmentType_Id" IS NOT NULL AND "Expiry_Date" > now() AND "Expiry_Date" <= now() + interval '14 days')::integer,
       count(*) FILTER (WHERE "AssessmentType_Id" IS NULL)::integer
  FROM "PgvdVulnerabilities_Extended"
$f$;

CREATE OR REPLACE FUNCTION "PgvdVulnerabilities_GetStatisticsAssessmentTypes"() RETURNS TABLE("AssessmentType_Count" integer, "AssessmentType_Id" integer, "AssessmentType_Name" varchar, "AutoAssess_CVSS_Range" varchar, "BlockDownload_Indicator" boolean, "Custom_Color" integer, "Expiration_Days" integer, "Severity_Code" char)
LANGUAGE sql AS $f$
SELECT (SELECT count(*) FROM "PgvdVulnerabilities_Extended" V WHERE V."AssessmentType_Id" = AT."AssessmentType_Id")::integer,
       AT."AssessmentType_Id", AT."AssessmentType_Name", AT."AutoAssess_CVSS_Range", AT."BlockDownload_Indicator", AT."Custom_Color", AT."Expiration_Days", AT."Severity_Code"
  FROM "AssessmentTypes" AT
 ORDER BY AT."AssessmentType_Name"
$f$;

CREATE OR REPLACE FUNCTION "PgvdVulnerabilities_GetStatisticsSeverities"() RETURNS TABLE("ScoreSeverity_Count" integer, "ScoreSeverity_Text" text)
LANGUAGE sql AS $f$
SELECT count(*)::integer, "PgvdVulnerabilities_ScoreSeverity"("Score") FROM "PgvdVulnerabilities" GROUP BY 2 ORDER BY 2
$f$;

-- There is no older assessment store in this schema, so nothing is migrated.
CREATE OR REPLACE FUNCTION "PgvdVulnerabilities_MigrateVulnerabilityAssessments"(INOUT "@AssessmentsMigrated_Count" integer, INOUT "@CommentsMigrated_Count" integer)
LANGUAGE sql AS $f$
SELECT 0, 0
$f$;

-- Adds or replaces the given vulnerabilities (by PgvdId_Text) and their affected package names,
-- then returns the rows written.
CREATE OR REPLACE FUNCTION "PgvdVulnerabilities_UpdateIndex"("@Entries_Table" jsonb, "@Packages_Table" jsonb) RETURNS SETOF "PgvdVulnerabilities"
LANGUAGE plpgsql AS $f$
BEGIN
    CREATE TEMP TABLE IF NOT EXISTS pgvd_entries ON COMMIT DROP AS
    SELECT * FROM jsonb_to_recordset('[]'::jsonb) AS E("PgvdId_Text" text, "CveId_Text" text, "External_Id" text, "Ecosystem_Name" text, "Modified_Date" timestamptz,
           "Published_Date" timestamptz, "Withdrawn_Date" timestamptz, "Summary_Text" text, "Details_Text" text, "CVSSScore_Text" text, "Score" numeric, "CVSSScore_Csv" text);
    DELETE FROM pgvd_entries;
    INSERT INTO pgvd_entries
    SELECT * FROM jsonb_to_recordset(COALESCE("@Entries_Table", '[]')) AS E("PgvdId_Text" text, "CveId_Text" text, "External_Id" text, "Ecosystem_Name" text, "Modified_Date" timestamptz,
           "Published_Date" timestamptz, "Withdrawn_Date" timestamptz, "Summary_Text" text, "Details_Text" text, "CVSSScore_Text" text, "Score" numeric, "CVSSScore_Csv" text);

    INSERT INTO "PgvdVulnerabilities" ("PgvdId_Text", "CveId_Text", "External_Id", "Ecosystem_Name", "Modified_Date", "Published_Date", "Withdrawn_Date", "Summary_Text",
                "Details_Text", "CVSSScore_Text", "Score", "CVSSScore_Csv")
    SELECT E."PgvdId_Text", E."CveId_Text", COALESCE(E."External_Id", E."PgvdId_Text"), COALESCE(E."Ecosystem_Name", ''), COALESCE(E."Modified_Date", now()), E."Published_Date",
           E."Withdrawn_Date", E."Summary_Text", E."Details_Text", E."CVSSScore_Text", E."Score", E."CVSSScore_Csv"
      FROM pgvd_entries E
    ON CONFLICT ("PgvdId_Text") DO UPDATE SET "CveId_Text" = EXCLUDED."CveId_Text", "External_Id" = EXCLUDED."External_Id", "Ecosystem_Name" = EXCLUDED."Ecosystem_Name",
           "Modified_Date" = EXCLUDED."Modified_Date", "Published_Date" = EXCLUDED."Published_Date", "Withdrawn_Date" = EXCLUDED."Withdrawn_Date",
           "Summary_Text" = EXCLUDED."Summary_Text", "Details_Text" = EXCLUDED."Details_Text", "CVSSScore_Text" = EXCLUDED."CVSSScore_Text", "Score" = EXCLUDED."Score",
           "CVSSScore_Csv" = EXCLUDED."CVSSScore_Csv";

    DELETE FROM "PgvdPackageNames" PPN USING "PgvdVulnerabilities" PV, pgvd_entries E
     WHERE PPN."Pgvd_Id" = PV."Pgvd_Id" AND PV."PgvdId_Text" = E."PgvdId_Text";

    INSERT INTO "PackageNameIds" ("PackageType_Name", "PackageGroup_Name", "PackageGroup_Name_Lower", "Package_Name", "Package_Name_Lower")
    SELECT DISTINCT P."PackageType_Name", NULLIF(P."PackageGroup_Name", ''), lower(NULLIF(P."PackageGroup_Name", '')), P."Package_Name", lower(P."Package_Name")
      FROM jsonb_to_recordset(COALESCE("@Packages_Table", '[]')) AS P("PgvdId_Text" text, "PackageType_Name" text, "PackageGroup_Name" text, "Package_Name" text, "AffectedVersions_Text" text)
    ON CONFLICT DO NOTHING;

    INSERT INTO "PgvdPackageNames" ("Pgvd_Id", "PackageName_Id", "AffectedVersions_Text")
    SELECT PV."Pgvd_Id", PN."PackageName_Id", string_agg(P."AffectedVersions_Text", ',')
      FROM jsonb_to_recordset(COALESCE("@Packages_Table", '[]')) AS P("PgvdId_Text" text, "PackageType_Name" text, "PackageGroup_Name" text, "Package_Name" text, "AffectedVersions_Text" text)
           JOIN "PgvdVulnerabilities" PV ON PV."PgvdId_Text" = P."PgvdId_Text"
           JOIN "PackageNameIds" PN ON PN."PackageType_Name" = P."PackageType_Name" AND COALESCE(PN."PackageGroup_Name_Lower", '') = lower(COALESCE(P."PackageGroup_Name", ''))
                                   AND PN."Package_Name_Lower" = lower(P."Package_Name")
     GROUP BY PV."Pgvd_Id", PN."PackageName_Id";

    RETURN QUERY SELECT PV.* FROM "PgvdVulnerabilities" PV JOIN pgvd_entries E ON E."PgvdId_Text" = PV."PgvdId_Text";
END
$f$;
