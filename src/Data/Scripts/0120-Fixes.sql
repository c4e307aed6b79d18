-- 0120-Fixes.sql: corrections to objects of earlier scripts, and PgvcVulnerabilities_UpdateIndex.

-- Assets_GetItemFromPath / Assets_GetItem: a path that does not resolve (or an unknown id) yields a
-- data set without the item element, not NULL; AssetItemsExtensions.GetAssetItemFromXml parses the
-- data set and reads the missing element as a null item (AssetFeed.CreateFileAsync then adds the file).
CREATE OR REPLACE FUNCTION "Assets_GetItemFromPath"("@Feed_Id" integer, "@AssetPath_Text" text, "@IncludeDeleted_Indicator" boolean, "@AllowCaseInsensitiveMatch_Indicator" boolean, "@CanonicalAssetPath_Text" text, "@Inherited_CacheConfiguration_XML" xml, INOUT "@AssetItem_DataSet" xml)
LANGUAGE sql AS $f$
SELECT COALESCE(
       (SELECT "Assets_GetDataSet"(R."AssetItem_Id", COALESCE("@CanonicalAssetPath_Text", R."CanonicalAssetPath_Text"), COALESCE("@Inherited_CacheConfiguration_XML", R."Inherited_CacheConfiguration_XML"))
          FROM "Assets_ResolvePath"("@Feed_Id", "@AssetPath_Text", "@IncludeDeleted_Indicator", "@AllowCaseInsensitiveMatch_Indicator") R),
       xmlelement(name "AssetItem_DataSet"))
$f$;

CREATE OR REPLACE FUNCTION "Assets_GetItem"("@AssetItem_Id" integer, "@CanonicalAssetPath_Text" text, "@Inherited_CacheConfiguration_XML" xml, INOUT "@AssetItem_DataSet" xml)
LANGUAGE sql AS $f$
SELECT COALESCE(
       (SELECT "Assets_GetDataSet"("@AssetItem_Id", COALESCE("@CanonicalAssetPath_Text", P."CanonicalAssetPath_Text"), COALESCE("@Inherited_CacheConfiguration_XML", P."Inherited_CacheConfiguration_XML"))
          FROM "Assets_GetCanonicalPath"("@AssetItem_Id") P),
       xmlelement(name "AssetItem_DataSet"))
$f$;

-- Per-version rows of APK and Conda packages belong to their FeedPackageVersions row: deleting the
-- version (FeedPackageVersions_DeletePackageVersion, feed cleanup, ...) removes them, and a merge
-- that renumbers the version carries them along. Rows left behind by earlier deletes are removed first.
DELETE FROM "ApkFeedPackageVersions" A
 WHERE NOT EXISTS (SELECT 1 FROM "FeedPackageVersions" V WHERE V."Feed_Id" = A."Feed_Id" AND V."PackageVersion_Id" = A."PackageVersion_Id");
ALTER TABLE "ApkFeedPackageVersions" ADD CONSTRAINT "FK_ApkFeedPackageVersions_FeedPackageVersions"
      FOREIGN KEY ("Feed_Id", "PackageVersion_Id") REFERENCES "FeedPackageVersions" ("Feed_Id", "PackageVersion_Id") ON DELETE CASCADE ON UPDATE CASCADE;

DELETE FROM "CondaFeedPackageVersions" C
 WHERE NOT EXISTS (SELECT 1 FROM "FeedPackageVersions" V WHERE V."Feed_Id" = C."Feed_Id" AND V."PackageVersion_Id" = C."PackageVersion_Id");
ALTER TABLE "CondaFeedPackageVersions" ADD CONSTRAINT "FK_CondaFeedPackageVersions_FeedPackageVersions"
      FOREIGN KEY ("Feed_Id", "PackageVersion_Id") REFERENCES "FeedPackageVersions" ("Feed_Id", "PackageVersion_Id") ON DELETE CASCADE ON UPDATE CASCADE;

-- CVSS 3.x base score of a vector string ("CVSS:3.1/AV:N/AC:L/PR:N/UI:N/S:U/C:H/I:H/A:H"), as in the
-- CVSS 3.1 specification (Vulnerabilities/CVSS31.cs); NULL for anything else.
CREATE FUNCTION "PgvdVulnerabilities_CvssBaseScore"("@CVSSScore_Text" text) RETURNS numeric
LANGUAGE plpgsql IMMUTABLE AS $f$
DECLARE m jsonb;
        av numeric; ac numeric; pr numeric; ui numeric; c numeric; i numeric; a numeric; changed boolean;
        iss numeric; impact numeric; expl numeric; raw numeric; n bigint;
BEGIN
    IF "@CVSSScore_Text" IS NULL OR "@CVSSScore_Text" NOT LIKE 'CVSS:3.%' THEN
        RETURN NULL;
    END IF;
    SELECT jsonb_object_agg(split_part(p, ':', 1), split_part(p, ':', 2)) INTO m
      FROM unnest(string_to_array("@CVSSScore_Text", '/')) AS p WHERE p LIKE '%:%';
    changed := m->>'S' = 'C';
    av := CASE m->>'AV' WHEN 'N' THEN 0.85 WHEN 'A' THEN 0.62 WHEN 'L' THEN 0.55 WHEN 'P' THEN 0.2 END;
    ac := CASE m->>'AC' WHEN 'L' THEN 0.77 WHEN 'H' THEN 0.44 END;
    pr := CASE m->>'PR' WHEN 'N' THEN 0.85 WHEN 'L' THEN CASE WHEN changed THEN 0.68 ELSE 0.62 END WHEN 'H' THEN CASE WHEN changed THEN 0.5 ELSE 0.27 END END;
    ui := CASE m->>'UI' WHEN 'N' THEN 0.85 WHEN 'R' THEN 0.62 END;
    c := CASE m->>'C' WHEN 'H' THEN 0.56 WHEN 'L' THEN 0.22 WHEN 'N' THEN 0 END;
    i := CASE m->>'I' WHEN 'H' THEN 0.56 WHEN 'L' THEN 0.22 WHEN 'N' THEN 0 END;
    a := CASE m->>'A' WHEN 'H' THEN 0.56 WHEN 'L' THEN 0.22 WHEN 'N' THEN 0 END;
    IF av IS NULL OR ac IS NULL OR pr IS NULL OR ui IS NULL OR c IS NULL OR i IS NULL OR a IS NULL OR m->>'S' NOT IN ('U', 'C') THEN
        RETURN NULL;
    END IF;
    iss := 1 - (1 - c) * (1 - i) * (1 - a);
    impact := CASE WHEN changed THEN 7.52 * (iss - 0.029) - 3.25 * power(iss - 0.02, 15) ELSE 6.42 * iss END;
    IF impact <= 0 THEN
        RETURN 0;
    END IF;
    expl := 8.22 * av * ac * pr * ui;
    raw := least(CASE WHEN changed THEN 1.08 * (impact + expl) ELSE impact + expl END, 10);
    -- Roundup: the smallest number with one decimal that is >= raw.
    n := round(raw * 100000);
    RETURN round(CASE WHEN n % 10000 = 0 THEN n / 100000.0 ELSE (floor(n / 10000.0) + 1) / 10.0 END, 1);
END
$f$;

-- PgvcVulnerabilities_UpdateIndex (Vulnerabilities/OsvDownloader.cs): writes the OSV advisories of one
-- ecosystem (TableTypes.IPgvcIndexEntry / IPgvcIndexPackageEntry rows as jsonb) into the vulnerability
-- index, so PgvdVulnerabilities_* see them. An advisory is one PgvdVulnerabilities row, keyed by its OSV id
-- (External_Id, also PgvdId_Text when it fits); its affected package names of this ecosystem's package type
-- are replaced (Maven "group:artifact", npm "@scope/name"). With DeleteMissing_Indicator, advisories
-- written from this ecosystem that are absent from Entries_Table lose this ecosystem's package names, and
-- are removed (with their assessments and comments) when no package names are left.
CREATE OR REPLACE PROCEDURE "PgvcVulnerabilities_UpdateIndex"("@Ecosystem_Name" varchar, "@Entries_Table" jsonb, "@Packages_Table" jsonb, "@DeleteMissing_Indicator" boolean)
LANGUAGE plpgsql AS $f$
DECLARE package_type varchar := CASE "@Ecosystem_Name" WHEN 'Maven' THEN 'maven' WHEN 'npm' THEN 'npm' WHEN 'NuGet' THEN 'nuget' WHEN 'PyPI' THEN 'pypi' WHEN 'RubyGems' THEN 'gem'
                                                    ELSE lower("@Ecosystem_Name") END;
BEGIN
    CREATE TEMP TABLE pgvc_entries ON COMMIT DROP AS
    SELECT DISTINCT ON (E."External_Id") E.*, "PgvdVulnerabilities_CvssBaseScore"(E."CVSSScore_Text") AS "Score", NULL::integer AS "Pgvd_Id"
      FROM jsonb_to_recordset(COALESCE("@Entries_Table", '[]')) AS E("External_Id" varchar, "Modified_Date" timestamptz, "Published_Date" timestamptz, "Summary_Text" text,
           "Details_Text" text, "Withdrawn_Date" timestamptz, "CVSSScore_Text" text)
     WHERE E."External_Id" IS NOT NULL AND length(E."External_Id") <= 100
     ORDER BY E."External_Id", E."Modified_Date" DESC;

    CREATE TEMP TABLE pgvc_packages ON COMMIT DROP AS
    SELECT P."External_Id",
           CASE WHEN package_type = 'maven' AND P."Package_Name" LIKE '%:%' THEN split_part(P."Package_Name", ':', 1)
                WHEN package_type = 'npm' AND P."Package_Name" LIKE '@%/%' THEN split_part(P."Package_Name", '/', 1) END AS "PackageGroup_Name",
           CASE WHEN package_type = 'maven' AND P."Package_Name" LIKE '%:%' THEN substr(P."Package_Name", strpos(P."Package_Name", ':') + 1)
                WHEN package_type = 'npm' AND P."Package_Name" LIKE '@%/%' THEN substr(P."Package_Name", strpos(P."Package_Name", '/') + 1)
                ELSE P."Package_Name" END AS "Package_Name",
           P."AffectedVersions_Text"
      FROM jsonb_to_recordset(COALESCE("@Packages_Table", '[]')) AS P("External_Id" varchar, "Package_Name" varchar, "AffectedVersions_Text" text)
     WHERE P."External_Id" IS NOT NULL AND COALESCE(P."Package_Name", '') <> '';
    DELETE FROM pgvc_packages WHERE "Package_Name" = '' OR length("Package_Name") > 200 OR length("PackageGroup_Name") > 200;

    -- Existing rows of these advisories, then new ones.
    UPDATE pgvc_entries E SET "Pgvd_Id" = (SELECT min(PV."Pgvd_Id") FROM "PgvdVulnerabilities" PV WHERE PV."External_Id" = E."External_Id"
                                               AND (PV."PgvdId_Text" = PV."External_Id" OR PV."PgvdId_Text" IS NULL));
    UPDATE "PgvdVulnerabilities" PV
       SET "Ecosystem_Name" = "@Ecosystem_Name", "Modified_Date" = COALESCE(E."Modified_Date", now()), "Published_Date" = E."Published_Date", "Withdrawn_Date" = E."Withdrawn_Date",
           "Summary_Text" = E."Summary_Text", "Details_Text" = E."Details_Text", "CVSSScore_Text" = E."CVSSScore_Text", "Score" = E."Score"
      FROM pgvc_entries E
     WHERE PV."Pgvd_Id" = E."Pgvd_Id";
    WITH ins AS (
        INSERT INTO "PgvdVulnerabilities" ("PgvdId_Text", "External_Id", "Ecosystem_Name", "Modified_Date", "Published_Date", "Withdrawn_Date", "Summary_Text", "Details_Text",
                    "CVSSScore_Text", "Score")
        SELECT CASE WHEN length(E."External_Id") <= 20 THEN E."External_Id" END, E."External_Id", "@Ecosystem_Name", COALESCE(E."Modified_Date", now()), E."Published_Date",
               E."Withdrawn_Date", E."Summary_Text", E."Details_Text", E."CVSSScore_Text", E."Score"
          FROM pgvc_entries E
         WHERE E."Pgvd_Id" IS NULL
        ON CONFLICT ("PgvdId_Text") DO NOTHING
        RETURNING "Pgvd_Id", "External_Id")
    UPDATE pgvc_entries E SET "Pgvd_Id" = ins."Pgvd_Id" FROM ins WHERE ins."External_Id" = E."External_Id";

    -- This ecosystem's package names of these advisories are replaced.
    DELETE FROM "PgvdPackageNames" PPN USING pgvc_entries E, "PackageNameIds" PN
     WHERE PPN."Pgvd_Id" = E."Pgvd_Id" AND PN."PackageName_Id" = PPN."PackageName_Id" AND PN."PackageType_Name" = package_type;

    INSERT INTO "PackageNameIds" ("PackageType_Name", "PackageGroup_Name", "PackageGroup_Name_Lower", "Package_Name", "Package_Name_Lower")
    SELECT DISTINCT ON (lower(COALESCE(P."PackageGroup_Name", '')), lower(P."Package_Name")) package_type, P."PackageGroup_Name", lower(P."PackageGroup_Name"), P."Package_Name", lower(P."Package_Name")
      FROM pgvc_packages P JOIN pgvc_entries E ON E."External_Id" = P."External_Id"
    ON CONFLICT DO NOTHING;

    INSERT INTO "PgvdPackageNames" ("Pgvd_Id", "PackageName_Id", "AffectedVersions_Text")
    SELECT E."Pgvd_Id", PN."PackageName_Id", string_agg(P."AffectedVersions_Text", ',')
      FROM pgvc_packages P
           JOIN pgvc_entries E ON E."External_Id" = P."External_Id"
           JOIN "PackageNameIds" PN ON PN."PackageType_Name" = package_type AND COALESCE(PN."PackageGroup_Name_Lower", '') = lower(COALESCE(P."PackageGroup_Name", ''))
                                   AND PN."Package_Name_Lower" = lower(P."Package_Name")
     WHERE E."Pgvd_Id" IS NOT NULL
     GROUP BY E."Pgvd_Id", PN."PackageName_Id"
    ON CONFLICT ("Pgvd_Id", "PackageName_Id") DO UPDATE SET "AffectedVersions_Text" = EXCLUDED."AffectedVersions_Text";

    IF COALESCE("@DeleteMissing_Indicator", FALSE) THEN
        CREATE TEMP TABLE pgvc_missing ON COMMIT DROP AS
        SELECT PV."Pgvd_Id" FROM "PgvdVulnerabilities" PV
         WHERE (PV."PgvdId_Text" = PV."External_Id" OR PV."PgvdId_Text" IS NULL)
           AND (PV."Ecosystem_Name" = "@Ecosystem_Name"
                OR EXISTS (SELECT 1 FROM "PgvdPackageNames" PPN JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PPN."PackageName_Id"
                            WHERE PPN."Pgvd_Id" = PV."Pgvd_Id" AND PN."PackageType_Name" = package_type))
           AND NOT EXISTS (SELECT 1 FROM pgvc_entries E WHERE E."External_Id" = PV."External_Id");
        DELETE FROM "PgvdPackageNames" PPN USING pgvc_missing M, "PackageNameIds" PN
         WHERE PPN."Pgvd_Id" = M."Pgvd_Id" AND PN."PackageName_Id" = PPN."PackageName_Id" AND PN."PackageType_Name" = package_type;
        DELETE FROM pgvc_missing M WHERE EXISTS (SELECT 1 FROM "PgvdPackageNames" PPN WHERE PPN."Pgvd_Id" = M."Pgvd_Id");
        DELETE FROM "PgvdAssessments" X USING pgvc_missing M WHERE X."Pgvd_Id" = M."Pgvd_Id";
        DELETE FROM "PgvdComments" X USING pgvc_missing M WHERE X."Pgvd_Id" = M."Pgvd_Id";
        DELETE FROM "PgvdVulnerabilities" X USING pgvc_missing M WHERE X."Pgvd_Id" = M."Pgvd_Id";
        DROP TABLE pgvc_missing;
    END IF;

    DROP TABLE pgvc_entries;
    DROP TABLE pgvc_packages;
END
$f$;

-- The tasks the code names by Task_Id (AlreFenSecuredTask, ApiKeys/TaskType); an install starts with them,
-- and roles grant them by name (ImportPrivilegesExecution, Security_GetTasks).
INSERT INTO "Tasks" ("Task_Id", "Task_Name", "Feed_Scopeable_Indicator") VALUES
    (1, 'Feeds_Read', TRUE),
    (2, 'Feeds_DownloadPackage', TRUE),
    (3, 'Feeds_ViewPackageDetails', TRUE),
    (4, 'Feeds_PushPackage', TRUE),
    (5, 'Feeds_PromotePackage', TRUE),
    (6, 'Feeds_OverwritePackage', TRUE),
    (7, 'Feeds_DeletePackage', TRUE)
ON CONFLICT ("Task_Id") DO NOTHING;
SELECT setval(pg_get_serial_sequence('"Tasks"', 'Task_Id'), GREATEST((SELECT max("Task_Id") FROM "Tasks"), 7));
