-- 0080-Projects.sql: generated layout, plain SQL. Objects are named and typed as src/Data/PostgresDatabaseContext.cs calls them.

-- Projects (SCA), their builds, build packages, stages, comments, SBOMs and issues; policies and
-- their rules and exceptions; the *_Extended views and functions that the override batches of
-- Projects_GetBuildInfo read.

-- Helper: the integers of a comma-separated list (blank items are skipped).
CREATE FUNCTION "Csv_ToIntegers"("@Csv" text) RETURNS TABLE("Value" integer)
LANGUAGE sql IMMUTABLE AS $f$
SELECT trim(X)::integer FROM unnest(string_to_array("@Csv", ',')) X WHERE trim(X) <> ''
$f$;

CREATE VIEW "ProjectBuilds_Extended" AS
SELECT B."Build_Number",
       B."BuildStatus_Code",
       B."Created_Date",
       (SELECT count(*) FROM "ProjectIssues" I WHERE I."ProjectBuild_Id" = B."ProjectBuild_Id")::integer AS "IssueCount",
       B."LastAnalyzed_Date",
       B."LastAnalyzed_Result_Code",
       (SELECT count(DISTINCT PL."License_Id") FROM "ProjectBuildPackages" BP JOIN "PackageLicenses23" PL ON PL."PackageVersion_Id" = BP."PackageVersion_Id"
         WHERE BP."ProjectBuild_Id" = B."ProjectBuild_Id")::integer AS "LicenseCount",
       (SELECT count(*) FROM "ProjectBuildPackages" BP WHERE BP."ProjectBuild_Id" = B."ProjectBuild_Id")::integer AS "PackageCount",
       P."Project_Description",
       B."Project_Id",
       P."Project_Name",
       B."ProjectBuild_Configuration",
       B."ProjectBuild_Id",
       B."ProjectBuildStage_Name",
       B."Release_Number",
       (SELECT count(*) FROM "ProjectIssues" I WHERE I."ProjectBuild_Id" = B."ProjectBuild_Id" AND I."ResolvedOn_Date" IS NULL)::integer AS "Unresolved_Issue_Count",
       B."Updated_Date",
       B."Vulnerability_Count"
  FROM "ProjectBuilds" B
       JOIN "Projects" P ON P."Project_Id" = B."Project_Id";

CREATE VIEW "ProjectBuildPackages_Extended" AS
SELECT BP."Analysis_Date", B."Build_Number", BP."Detail_Text", B."LastAnalyzed_Date", PN."Package_Name", PV."Package_Version", PN."PackageGroup_Name", PV."PackageName_Id",
       PN."PackageType_Name", BP."PackageVersion_Id", B."Project_Id", P."Project_Name", BP."ProjectBuild_Id", PV."Qualifier_Text", B."Release_Number", BP."Result_Code"
  FROM "ProjectBuildPackages" BP
       JOIN "ProjectBuilds" B ON B."ProjectBuild_Id" = BP."ProjectBuild_Id"
       JOIN "Projects" P ON P."Project_Id" = B."Project_Id"
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = BP."PackageVersion_Id"
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id";

-- The feeds that hold each build package (Feed_Id NULL when none does).
CREATE VIEW "ProjectBuildPackages_Feeds" AS
SELECT FPV."Feed_Id", BP."PackageVersion_Id", BP."ProjectBuild_Id"
  FROM "ProjectBuildPackages" BP
       LEFT JOIN "FeedPackageVersions" FPV ON FPV."PackageVersion_Id" = BP."PackageVersion_Id";

CREATE VIEW "ProjectIssues_Extended" AS
SELECT B."Build_Number", I."CreatedOn_Date", I."Detail_Text", I."Issue_Sequence", PN."Package_Name", PV."Package_Version", PN."PackageGroup_Name", PV."PackageName_Id",
       PN."PackageType_Name", I."PackageVersion_Id", I."Project_Id", P."Project_Name", P."Project_Owner", I."ProjectBuild_Id", PV."Qualifier_Text", B."Release_Number", I."ResolvedOn_Date"
  FROM "ProjectIssues" I
       JOIN "Projects" P ON P."Project_Id" = I."Project_Id"
       LEFT JOIN "ProjectBuilds" B ON B."ProjectBuild_Id" = I."ProjectBuild_Id"
       LEFT JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = I."PackageVersion_Id"
       LEFT JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id";

CREATE VIEW "Projects_WithLatestBuild" AS
SELECT (SELECT count(*) FROM "ProjectBuilds" X WHERE X."Project_Id" = P."Project_Id" AND X."BuildStatus_Code" = 'A')::integer AS "Active_Build_Count",
       L."Build_Number" AS "Latest_Build_Number",
       L."ProjectBuildStage_Name" AS "Latest_BuildStage_Name",
       L."LastAnalyzed_Date" AS "Latest_LastAnalyzed_Date",
       L."LastAnalyzed_Result_Code" AS "Latest_LastAnalyzed_Result_Code",
       L."ProjectBuild_Id" AS "Latest_ProjectBuild_Id",
       L."IssueCount" AS "Latest_Total_Issue_Count",
       L."Unresolved_Issue_Count" AS "Latest_Unresolved_Issue_Count",
       L."Vulnerability_Count" AS "Latest_Vulnerability_Count",
       P."Project_Configuration",
       P."Project_Description",
       P."Project_Id",
       P."Project_Name",
       P."Project_Owner",
       (SELECT count(*) FROM "ProjectBuilds" X WHERE X."Project_Id" = P."Project_Id")::integer AS "Total_Build_Count",
       (SELECT count(*) FROM "ProjectBuilds" X WHERE X."Project_Id" = P."Project_Id" AND X."BuildStatus_Code" = 'A' AND X."LastAnalyzed_Date" IS NULL)::integer AS "Unassessed_Build_Count"
  FROM "Projects" P
       LEFT JOIN LATERAL (SELECT * FROM "ProjectBuilds_Extended" B WHERE B."Project_Id" = P."Project_Id" ORDER BY B."Created_Date" DESC, B."ProjectBuild_Id" DESC LIMIT 1) L ON TRUE;

CREATE FUNCTION "Projects_GetBuildInfo_Packages"("@ProjectBuild_Id" integer) RETURNS SETOF "ProjectBuildPackages_Extended"
LANGUAGE sql STABLE AS $f$
SELECT * FROM "ProjectBuildPackages_Extended" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id"
$f$;

CREATE FUNCTION "Projects_GetBuildInfo_PgvdPackageNames"("@ProjectBuild_Id" integer) RETURNS SETOF "PgvdPackageNames_Extended"
LANGUAGE sql STABLE AS $f$
SELECT * FROM "PgvdPackageNames_Extended"
 WHERE "PackageName_Id" IN (SELECT PV."PackageName_Id" FROM "ProjectBuildPackages" BP JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = BP."PackageVersion_Id"
                             WHERE BP."ProjectBuild_Id" = "@ProjectBuild_Id")
$f$;

-- Projects

CREATE OR REPLACE FUNCTION "Projects_CreateOrUpdateProject"("@Project_Name" varchar, "@Project_Description" text, "@Project_Owner" varchar, "@Project_Configuration" xml, "@PolicyIds_Csv" text, "@FeedIds_Csv" text, INOUT "@Project_Id" integer)
LANGUAGE plpgsql AS $f$
BEGIN
    IF "@Project_Id" IS NULL THEN
        SELECT "Project_Id" INTO "@Project_Id" FROM "Projects" WHERE lower("Project_Name") = lower("@Project_Name");
    END IF;
    IF "@Project_Id" IS NULL THEN
        INSERT INTO "Projects" ("Project_Name", "Project_Description", "Project_Owner", "Project_Configuration")
        VALUES ("@Project_Name", "@Project_Description", "@Project_Owner", "@Project_Configuration")
        RETURNING "Project_Id" INTO "@Project_Id";
    ELSE
        UPDATE "Projects" SET "Project_Name" = COALESCE("@Project_Name", "Project_Name"), "Project_Description" = "@Project_Description",
               "Project_Owner" = "@Project_Owner", "Project_Configuration" = COALESCE("@Project_Configuration", "Project_Configuration")
         WHERE "Project_Id" = "@Project_Id";
    END IF;
    IF "@PolicyIds_Csv" IS NOT NULL THEN
        DELETE FROM "ProjectPolicies" WHERE "Project_Id" = "@Project_Id";
        INSERT INTO "ProjectPolicies" ("Project_Id", "Policy_Id") SELECT DISTINCT "@Project_Id", "Value" FROM "Csv_ToIntegers"("@PolicyIds_Csv");
    END IF;
    IF "@FeedIds_Csv" IS NOT NULL THEN
        DELETE FROM "ProjectFeeds" WHERE "Project_Id" = "@Project_Id";
        INSERT INTO "ProjectFeeds" ("Project_Id", "Feed_Id") SELECT DISTINCT "@Project_Id", "Value" FROM "Csv_ToIntegers"("@FeedIds_Csv");
    END IF;
END
$f$;

CREATE OR REPLACE PROCEDURE "Projects_DeleteProject"("@Project_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "ProjectIssues" WHERE "Project_Id" = "@Project_Id";
DELETE FROM "ProjectBuildPackages" WHERE "ProjectBuild_Id" IN (SELECT "ProjectBuild_Id" FROM "ProjectBuilds" WHERE "Project_Id" = "@Project_Id");
DELETE FROM "ProjectBuildComments" WHERE "ProjectBuild_Id" IN (SELECT "ProjectBuild_Id" FROM "ProjectBuilds" WHERE "Project_Id" = "@Project_Id");
DELETE FROM "ProjectBuildSboms" WHERE "ProjectBuild_Id" IN (SELECT "ProjectBuild_Id" FROM "ProjectBuilds" WHERE "Project_Id" = "@Project_Id");
DELETE FROM "ProjectBuilds" WHERE "Project_Id" = "@Project_Id";
DELETE FROM "ProjectPolicies" WHERE "Project_Id" = "@Project_Id";
DELETE FROM "ProjectFeeds" WHERE "Project_Id" = "@Project_Id";
DELETE FROM "PgvdAssessments" WHERE "Project_Id" = "@Project_Id";
DELETE FROM "Projects" WHERE "Project_Id" = "@Project_Id";
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetProject"("@Project_Id" integer, "@Project_Name" varchar) RETURNS SETOF "Projects"
LANGUAGE sql AS $f$
SELECT * FROM "Projects" WHERE "Project_Id" = "@Project_Id" OR ("@Project_Id" IS NULL AND lower("Project_Name") = lower("@Project_Name")) LIMIT 1
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetProjects"() RETURNS SETOF "Projects"
LANGUAGE sql AS $f$
SELECT * FROM "Projects" ORDER BY "Project_Name"
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetProjectsDashboard"() RETURNS SETOF "Projects_WithLatestBuild"
LANGUAGE sql AS $f$
SELECT * FROM "Projects_WithLatestBuild" ORDER BY "Project_Name"
$f$;

-- Builds

CREATE OR REPLACE FUNCTION "Projects_CreateOrUpdateBuild"("@Project_Id" integer, "@Release_Number" varchar, "@Build_Number" varchar, "@ProjectBuildStage_Name" varchar, "@BuildStatus_Code" char, "@ProjectBuild_Configuration" xml, "@LastAnalyzed_Date" timestamptz, "@LastAnalyzed_Result_Code" char, "@Vulnerability_Count" integer, INOUT "@ProjectBuild_Id" integer)
LANGUAGE plpgsql AS $f$
BEGIN
    IF "@ProjectBuild_Id" IS NULL THEN
        SELECT "ProjectBuild_Id" INTO "@ProjectBuild_Id" FROM "ProjectBuilds" WHERE "Project_Id" = "@Project_Id" AND "Build_Number" = "@Build_Number";
    END IF;
    IF "@ProjectBuild_Id" IS NULL THEN
        INSERT INTO "ProjectBuilds" ("Project_Id", "Release_Number", "Build_Number", "ProjectBuildStage_Name", "BuildStatus_Code", "ProjectBuild_Configuration",
                    "LastAnalyzed_Date", "LastAnalyzed_Result_Code", "Vulnerability_Count", "Created_Date", "Updated_Date")
        VALUES ("@Project_Id", "@Release_Number", "@Build_Number", COALESCE("@ProjectBuildStage_Name", 'Build'), COALESCE("@BuildStatus_Code", 'A'), "@ProjectBuild_Configuration",
                "@LastAnalyzed_Date", "@LastAnalyzed_Result_Code", COALESCE("@Vulnerability_Count", 0), now(), now())
        RETURNING "ProjectBuild_Id" INTO "@ProjectBuild_Id";
    ELSE
        UPDATE "ProjectBuilds" SET "Project_Id" = COALESCE("@Project_Id", "Project_Id"), "Release_Number" = "@Release_Number", "Build_Number" = COALESCE("@Build_Number", "Build_Number"),
               "ProjectBuildStage_Name" = COALESCE("@ProjectBuildStage_Name", "ProjectBuildStage_Name"), "BuildStatus_Code" = COALESCE("@BuildStatus_Code", "BuildStatus_Code"),
               "ProjectBuild_Configuration" = COALESCE("@ProjectBuild_Configuration", "ProjectBuild_Configuration"), "LastAnalyzed_Date" = "@LastAnalyzed_Date",
               "LastAnalyzed_Result_Code" = "@LastAnalyzed_Result_Code", "Vulnerability_Count" = COALESCE("@Vulnerability_Count", "Vulnerability_Count"), "Updated_Date" = now()
         WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
    END IF;
END
$f$;

CREATE OR REPLACE PROCEDURE "Projects_DeleteBuild"("@ProjectBuild_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "ProjectIssues" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
DELETE FROM "ProjectBuildPackages" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
DELETE FROM "ProjectBuildComments" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
DELETE FROM "ProjectBuildSboms" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
DELETE FROM "ProjectBuilds" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetBuild"("@ProjectBuild_Id" integer) RETURNS SETOF "ProjectBuilds_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectBuilds_Extended" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id"
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetBuildByProject"("@Project_Id" integer, "@Build_Number" varchar) RETURNS SETOF "ProjectBuilds_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectBuilds_Extended" WHERE "Project_Id" = "@Project_Id" AND "Build_Number" = "@Build_Number" LIMIT 1
$f$;

-- Archived builds (status U) are left out unless asked for; newest first.
CREATE OR REPLACE FUNCTION "Projects_GetBuilds"("@Project_Id" integer, "@IncludeArchived_Indicator" boolean, "@BuildStatus_Code" char, "@Release_Number" varchar, "@Count" integer) RETURNS SETOF "ProjectBuilds_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectBuilds_Extended"
 WHERE ("@Project_Id" IS NULL OR "Project_Id" = "@Project_Id")
   AND (COALESCE("@IncludeArchived_Indicator", FALSE) OR "BuildStatus_Code" <> 'U' OR "@BuildStatus_Code" = 'U')
   AND ("@BuildStatus_Code" IS NULL OR "BuildStatus_Code" = "@BuildStatus_Code")
   AND ("@Release_Number" IS NULL OR "Release_Number" = "@Release_Number")
 ORDER BY "Created_Date" DESC, "ProjectBuild_Id" DESC
 LIMIT "@Count"
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetBuildsByPackage"("@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@PackageVersion_Id" integer, "@IncludeInactive_Indicator" boolean) RETURNS SETOF "ProjectBuilds_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectBuilds_Extended" B
 WHERE (COALESCE("@IncludeInactive_Indicator", FALSE) OR B."BuildStatus_Code" = 'A')
   AND B."ProjectBuild_Id" IN (
       SELECT BP."ProjectBuild_Id" FROM "ProjectBuildPackages_Extended" BP
        WHERE BP."PackageVersion_Id" = "@PackageVersion_Id"
           OR ("@PackageVersion_Id" IS NULL AND BP."PackageType_Name" = "@PackageType_Name"
               AND lower(COALESCE(BP."PackageGroup_Name", '')) = lower(COALESCE("@PackageGroup_Name", ''))
               AND lower(BP."Package_Name") = lower("@Package_Name")
               AND ("@Package_Version" IS NULL OR BP."Package_Version" = "@Package_Version")))
 ORDER BY B."Created_Date" DESC
$f$;

CREATE OR REPLACE PROCEDURE "Projects_PromoteBuild"("@ProjectBuild_Id" integer, "@ProjectBuildStage_Name" varchar)
LANGUAGE sql AS $f$
UPDATE "ProjectBuilds" SET "ProjectBuildStage_Name" = "@ProjectBuildStage_Name", "Updated_Date" = now() WHERE "ProjectBuild_Id" = "@ProjectBuild_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Projects_SetBuildStatus"("@ProjectBuild_Id" integer, "@BuildStatus_Code" char)
LANGUAGE sql AS $f$
UPDATE "ProjectBuilds" SET "BuildStatus_Code" = "@BuildStatus_Code", "Updated_Date" = now() WHERE "ProjectBuild_Id" = "@ProjectBuild_Id"
$f$;

-- Build packages: a new package is "I" (inconclusive) until it is analyzed.
CREATE OR REPLACE PROCEDURE "Projects_CreateBuildPackage"("@ProjectBuild_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar)
LANGUAGE sql AS $f$
INSERT INTO "ProjectBuildPackages" ("ProjectBuild_Id", "PackageVersion_Id", "Result_Code")
SELECT "@ProjectBuild_Id",
       "PackageVersionIds_GetOrCreatePackageVersionId"("PackageNameIds_GetOrCreatePackageNameId"("@PackageType_Name", "@PackageGroup_Name", "@Package_Name", TRUE, NULL),
                                                       "@Package_Version", "@Qualifier_Text", TRUE, NULL),
       'I'
ON CONFLICT ("ProjectBuild_Id", "PackageVersion_Id") DO NOTHING;
UPDATE "ProjectBuilds" SET "Updated_Date" = now() WHERE "ProjectBuild_Id" = "@ProjectBuild_Id";
$f$;

CREATE OR REPLACE PROCEDURE "Projects_DeleteBuildPackage"("@ProjectBuild_Id" integer, "@PackageVersion_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "ProjectBuildPackages" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id" AND "PackageVersion_Id" = "@PackageVersion_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Projects_SetPackageAnalysis"("@ProjectBuild_Id" integer, "@PackageVersion_Id" integer, "@Result_Code" char, "@Detail_Text" varchar)
LANGUAGE sql AS $f$
UPDATE "ProjectBuildPackages" SET "Result_Code" = "@Result_Code", "Detail_Text" = "@Detail_Text", "Analysis_Date" = now()
 WHERE "ProjectBuild_Id" = "@ProjectBuild_Id" AND "PackageVersion_Id" = "@PackageVersion_Id"
$f$;

-- Issues: one per noncompliant (N) package of the build; issues of packages that are no longer
-- noncompliant are resolved. Returns the build's unresolved issues.
CREATE OR REPLACE FUNCTION "Projects_UpdateIssuesForBuild"("@ProjectBuild_Id" integer) RETURNS SETOF "ProjectIssues_Extended"
LANGUAGE sql AS $f$
UPDATE "ProjectIssues" I SET "ResolvedOn_Date" = now()
 WHERE I."ProjectBuild_Id" = "@ProjectBuild_Id" AND I."ResolvedOn_Date" IS NULL
   AND NOT EXISTS (SELECT 1 FROM "ProjectBuildPackages" BP WHERE BP."ProjectBuild_Id" = I."ProjectBuild_Id" AND BP."PackageVersion_Id" = I."PackageVersion_Id" AND BP."Result_Code" = 'N');
INSERT INTO "ProjectIssues" ("Project_Id", "Issue_Sequence", "ProjectBuild_Id", "PackageVersion_Id", "Detail_Text", "CreatedOn_Date")
SELECT B."Project_Id",
       (SELECT COALESCE(max(X."Issue_Sequence"), 0) FROM "ProjectIssues" X WHERE X."Project_Id" = B."Project_Id") + row_number() OVER (ORDER BY BP."PackageVersion_Id"),
       BP."ProjectBuild_Id", BP."PackageVersion_Id", BP."Detail_Text", now()
  FROM "ProjectBuildPackages" BP JOIN "ProjectBuilds" B ON B."ProjectBuild_Id" = BP."ProjectBuild_Id"
 WHERE BP."ProjectBuild_Id" = "@ProjectBuild_Id" AND BP."Result_Code" = 'N'
   AND NOT EXISTS (SELECT 1 FROM "ProjectIssues" I WHERE I."ProjectBuild_Id" = BP."ProjectBuild_Id" AND I."PackageVersion_Id" = BP."PackageVersion_Id" AND I."ResolvedOn_Date" IS NULL);
SELECT * FROM "ProjectIssues_Extended" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id" AND "ResolvedOn_Date" IS NULL ORDER BY "Issue_Sequence";
$f$;

CREATE OR REPLACE PROCEDURE "Projects_DeleteIssue"("@Project_Id" integer, "@Issue_Sequence" integer)
LANGUAGE sql AS $f$
DELETE FROM "ProjectIssues" WHERE "Project_Id" = "@Project_Id" AND "Issue_Sequence" = "@Issue_Sequence"
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetIssue"("@Project_Id" integer, "@Issue_Sequence" integer) RETURNS SETOF "ProjectIssues_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectIssues_Extended" WHERE "Project_Id" = "@Project_Id" AND "Issue_Sequence" = "@Issue_Sequence"
$f$;

CREATE OR REPLACE PROCEDURE "Projects_ResolveIssue"("@Project_Id" integer, "@Issue_Sequence" integer)
LANGUAGE sql AS $f$
UPDATE "ProjectIssues" SET "ResolvedOn_Date" = now() WHERE "Project_Id" = "@Project_Id" AND "Issue_Sequence" = "@Issue_Sequence" AND "ResolvedOn_Date" IS NULL
$f$;

-- Build comments (author = the session's user)

CREATE OR REPLACE FUNCTION "Projects_CreateOrUpdateBuildComment"("@ProjectBuild_Id" integer, "@Comment_Text" text, INOUT "@Comment_Sequence" integer)
LANGUAGE sql AS $f$
INSERT INTO "ProjectBuildComments" ("ProjectBuild_Id", "Comment_Sequence", "Comment_Text", "CommentedBy_User_Name", "CommentedOn_Date")
VALUES ("@ProjectBuild_Id", COALESCE("@Comment_Sequence", (SELECT COALESCE(max("Comment_Sequence"), 0) + 1 FROM "ProjectBuildComments" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id")),
        "@Comment_Text", COALESCE("Session_GetUserName"(), 'SYSTEM'), now())
ON CONFLICT ("ProjectBuild_Id", "Comment_Sequence") DO UPDATE SET "Comment_Text" = EXCLUDED."Comment_Text", "CommentedOn_Date" = EXCLUDED."CommentedOn_Date"
RETURNING "Comment_Sequence"
$f$;

CREATE OR REPLACE PROCEDURE "Projects_DeleteBuildComment"("@ProjectBuild_Id" integer, "@Comment_Sequence" integer)
LANGUAGE sql AS $f$
DELETE FROM "ProjectBuildComments" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id" AND "Comment_Sequence" = "@Comment_Sequence"
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetBuildComment"("@ProjectBuild_Id" integer, "@Comment_Sequence" integer) RETURNS SETOF "ProjectBuildComments"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectBuildComments" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id" AND "Comment_Sequence" = "@Comment_Sequence"
$f$;

-- Build stages

CREATE OR REPLACE FUNCTION "Projects_CreateOrUpdateBuildStage"("@ProjectBuildStage_Name" varchar, "@ProjectBuildStage_Configuration" xml, INOUT "@ProjectBuildStage_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "ProjectBuildStages" ("ProjectBuildStage_Id", "ProjectBuildStage_Name", "ProjectBuildStage_Configuration")
VALUES (COALESCE("@ProjectBuildStage_Id", nextval(pg_get_serial_sequence('"ProjectBuildStages"', 'ProjectBuildStage_Id'))), "@ProjectBuildStage_Name", "@ProjectBuildStage_Configuration")
ON CONFLICT ("ProjectBuildStage_Id") DO UPDATE SET "ProjectBuildStage_Name" = EXCLUDED."ProjectBuildStage_Name", "ProjectBuildStage_Configuration" = EXCLUDED."ProjectBuildStage_Configuration"
RETURNING "ProjectBuildStage_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Projects_DeleteBuildStage"("@ProjectBuildStage_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "ProjectBuildStages" WHERE "ProjectBuildStage_Id" = "@ProjectBuildStage_Id"
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetBuildStages"() RETURNS SETOF "ProjectBuildStages"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectBuildStages" ORDER BY "ProjectBuildStage_Id"
$f$;

-- SBOMs

CREATE OR REPLACE PROCEDURE "Projects_ImportBuildSbom"("@ProjectBuild_Id" integer, "@OriginalSbom_Bytes" bytea, "@Format_Code" char, "@Upload_Date" timestamptz)
LANGUAGE sql AS $f$
INSERT INTO "ProjectBuildSboms" ("ProjectBuild_Id", "OriginalSbom_Bytes", "Format_Code", "Upload_Date")
VALUES ("@ProjectBuild_Id", "@OriginalSbom_Bytes", "@Format_Code", COALESCE("@Upload_Date", now()))
$f$;

CREATE OR REPLACE PROCEDURE "Projects_DeleteBuildSbom"("@ProjectBuildSbom_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "ProjectBuildSboms" WHERE "ProjectBuildSbom_Id" = "@ProjectBuildSbom_Id"
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetBuildSbom"("@ProjectBuildSbom_Id" integer) RETURNS SETOF "ProjectBuildSboms"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectBuildSboms" WHERE "ProjectBuildSbom_Id" = "@ProjectBuildSbom_Id"
$f$;

CREATE OR REPLACE FUNCTION "Projects_GetBuildSboms"("@ProjectBuild_Id" integer, "@Row_Count" integer) RETURNS SETOF "ProjectBuildSboms"
LANGUAGE sql AS $f$
SELECT * FROM "ProjectBuildSboms" WHERE "ProjectBuild_Id" = "@ProjectBuild_Id" ORDER BY "Upload_Date" DESC, "ProjectBuildSbom_Id" DESC LIMIT "@Row_Count"
$f$;

-- Policies

CREATE OR REPLACE FUNCTION "Policies_CreateOrUpdatePolicy"("@Policy_Name" varchar, "@PriorityOverride_Code" char, "@OtherRules_Configuration" xml, INOUT "@Policy_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "Policies" ("Policy_Id", "Policy_Name", "PriorityOverride_Code", "OtherRules_Configuration", "LastUpdated_Date", "LastUpdated_User")
VALUES (COALESCE("@Policy_Id", nextval(pg_get_serial_sequence('"Policies"', 'Policy_Id'))), "@Policy_Name", "@PriorityOverride_Code", "@OtherRules_Configuration", now(), "Session_GetUserName"())
ON CONFLICT ("Policy_Id") DO UPDATE SET "Policy_Name" = EXCLUDED."Policy_Name", "PriorityOverride_Code" = EXCLUDED."PriorityOverride_Code",
       "OtherRules_Configuration" = EXCLUDED."OtherRules_Configuration", "LastUpdated_Date" = EXCLUDED."LastUpdated_Date", "LastUpdated_User" = EXCLUDED."LastUpdated_User"
RETURNING "Policy_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Policies_DeletePolicy"("@Policy_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "PolicyAssessmentTypeRules" WHERE "Policy_Id" = "@Policy_Id";
DELETE FROM "PolicyLicenseRules" WHERE "Policy_Id" = "@Policy_Id";
DELETE FROM "PolicyExceptions" WHERE "Policy_Id" = "@Policy_Id";
DELETE FROM "FeedPolicies" WHERE "Policy_Id" = "@Policy_Id";
DELETE FROM "ProjectPolicies" WHERE "Policy_Id" = "@Policy_Id";
DELETE FROM "Policies" WHERE "Policy_Id" = "@Policy_Id";
$f$;

CREATE OR REPLACE FUNCTION "Policies_CreateOrUpdateException"("@Policy_Id" integer, "@PolicyException_Configuration" xml, INOUT "@PolicyException_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "PolicyExceptions" ("PolicyException_Id", "Policy_Id", "PolicyException_Configuration")
VALUES (COALESCE("@PolicyException_Id", nextval(pg_get_serial_sequence('"PolicyExceptions"', 'PolicyException_Id'))), "@Policy_Id", "@PolicyException_Configuration")
ON CONFLICT ("PolicyException_Id") DO UPDATE SET "Policy_Id" = EXCLUDED."Policy_Id", "PolicyException_Configuration" = EXCLUDED."PolicyException_Configuration"
RETURNING "PolicyException_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Policies_DeleteException"("@PolicyException_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "PolicyExceptions" WHERE "PolicyException_Id" = "@PolicyException_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Policies_SetFeeds"("@Policy_Id" integer, "@FeedIds_Csv" text)
LANGUAGE sql AS $f$
DELETE FROM "FeedPolicies" WHERE "Policy_Id" = "@Policy_Id";
INSERT INTO "FeedPolicies" ("Policy_Id", "Feed_Id") SELECT DISTINCT "@Policy_Id", "Value" FROM "Csv_ToIntegers"("@FeedIds_Csv");
UPDATE "Feeds" SET "LastPolicyUpdate_Date" = now() WHERE "Feed_Id" IN (SELECT "Value" FROM "Csv_ToIntegers"("@FeedIds_Csv"));
$f$;

CREATE OR REPLACE PROCEDURE "Policies_UpdatePolicyAssessmentRules"("@Policy_Id" integer, "@AssessmentRules_Table" jsonb)
LANGUAGE sql AS $f$
DELETE FROM "PolicyAssessmentTypeRules" WHERE "Policy_Id" = "@Policy_Id";
INSERT INTO "PolicyAssessmentTypeRules" ("Policy_Id", "AssessmentType_Id", "Rule_Code")
SELECT "@Policy_Id", R."AssessmentType_Id", R."Rule_Code" FROM jsonb_to_recordset(COALESCE("@AssessmentRules_Table", '[]')) AS R("AssessmentType_Id" integer, "Rule_Code" char(1));
UPDATE "Policies" SET "LastUpdated_Date" = now(), "LastUpdated_User" = "Session_GetUserName"() WHERE "Policy_Id" = "@Policy_Id";
$f$;

CREATE OR REPLACE PROCEDURE "Policies_UpdatePolicyLicenseRules"("@Policy_Id" integer, "@LicenseRules_Table" jsonb)
LANGUAGE sql AS $f$
DELETE FROM "PolicyLicenseRules" WHERE "Policy_Id" = "@Policy_Id";
INSERT INTO "PolicyLicenseRules" ("Policy_Id", "License_Id", "Rule_Code")
SELECT "@Policy_Id", R."License_Id", R."Rule_Code" FROM jsonb_to_recordset(COALESCE("@LicenseRules_Table", '[]')) AS R("License_Id" integer, "Rule_Code" char(1));
UPDATE "Policies" SET "LastUpdated_Date" = now(), "LastUpdated_User" = "Session_GetUserName"() WHERE "Policy_Id" = "@Policy_Id";
$f$;
