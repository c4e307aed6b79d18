-- 0020-Feeds.sql: generated layout, plain SQL. Objects are named and typed as src/Data/PostgresDatabaseContext.cs calls them.

-- Feeds, feed groups, connectors, package name/version ids, feed package versions, downloads,
-- deletions, retention rules, replications, dashboards.

CREATE VIEW "FeedPackageVersions_Extended" AS
SELECT
       FPV."Allow_Indicator",
       FPV."Cached_Indicator",
       FPV."Deprecated_Indicator",
       FPV."DeprecationReason_Text",
       FPV."Download_Count",
       FPV."Feed_Id",
       F."Feed_Name",
       F."FeedType_Name",
       FPV."FileName_Text",
       FPV."Hash_MD5_Bytes",
       FPV."Hash_SHA1_Bytes",
       FPV."Hash_SHA256_Bytes",
       FPV."Hash_SHA512_Bytes",
       FPV."LastDownloaded_Date",
       FPV."Listed_Indicator",
       FPV."Manifest_Bytes",
       FPV."Origin_Url",
       PN."Package_Name",
       FPV."Package_Size",
       PV."Package_Version",
       PN."PackageGroup_Name",
       PV."PackageName_Id",
       PN."PackageType_Name",
       FPV."PackageVersion_Id",
       FPV."Published_Date",
       FPV."PublishedBy_User_Name",
       PV."Qualifier_Text",
       COALESCE(FP."Total_Download_Count", 0) AS "Total_Download_Count"
  FROM "FeedPackageVersions" FPV
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = FPV."PackageVersion_Id"
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id"
       JOIN "Feeds" F ON F."Feed_Id" = FPV."Feed_Id"
       LEFT JOIN "FeedPackages" FP ON FP."Feed_Id" = FPV."Feed_Id" AND FP."PackageName_Id" = PV."PackageName_Id";

CREATE VIEW "FeedConnectors_Extended" AS
SELECT
       FC."Connector_Id",
       C."Connector_Name",
       C."Connector_Url",
       C."ConnectorConfiguration_Xml",
       F."Active_Indicator" AS "Feed_Active_Indicator",
       FC."Feed_Id",
       F."Feed_Name",
       F."FeedType_Name",
       C."IndexUpdated_Date",
       C."LastTest_Date",
       C."Package_Count",
       FC."Sequence_Number",
       C."Status_Code"
  FROM "FeedConnectors" FC
       JOIN "Feeds" F ON F."Feed_Id" = FC."Feed_Id"
       JOIN "Connectors" C ON C."Connector_Id" = FC."Connector_Id";

CREATE VIEW "FeedRetentionRules_Extended" AS
SELECT
       R."Active_Indicator",
       R."Feed_Id",
       F."Feed_Name",
       R."FeedRetention_Configuration",
       F."FeedType_Name",
       R."LastDeleted_Count",
       R."LastDeleted_Date",
       R."LastDeleted_Execution_Id",
       E."ExecutionRunState_Code" AS "LastDeleted_ExecutionRunState_Code",
       E."ExecutionStatus_Code" AS "LastDeleted_ExecutionStatus_Code",
       R."ModifiedBy_User_Name",
       R."ModifiedOn_Date",
       R."Sequence_Number"
  FROM "FeedRetentionRules23" R
       JOIN "Feeds" F ON F."Feed_Id" = R."Feed_Id"
       LEFT JOIN "Executions" E ON E."Execution_Id" = R."LastDeleted_Execution_Id";

CREATE VIEW "DashboardFeeds" AS
SELECT
       F."Active_Indicator",
       V."Cache_Size" AS "Cache_Size",
       COALESCE(H."ErrorsDetected_Indicator", FALSE) AS "ErrorsDetected_Indicator",
       F."Feed_Id",
       F."Feed_Name",
       V."Feed_Size" AS "Feed_Size",
       F."FeedConfiguration_Xml",
       F."FeedType_Name",
       P."Package_Count" AS "Package_Count",
       P."Package_Download_Count" AS "Package_Download_Count",
       V."Version_Count" AS "Version_Count",
       COALESCE(H."WarningsDetected_Indicator", FALSE) AS "WarningsDetected_Indicator"
  FROM "Feeds" F
       LEFT JOIN LATERAL (SELECT * FROM "FeedHealthReports" H WHERE H."Feed_Id" = F."Feed_Id" ORDER BY H."Created_Date" DESC LIMIT 1) H ON TRUE
       LEFT JOIN LATERAL (SELECT count(*)::int AS "Version_Count", sum(FPV."Package_Size")::bigint AS "Feed_Size",
                                 sum(CASE WHEN FPV."Cached_Indicator" THEN FPV."Package_Size" ELSE 0 END)::bigint AS "Cache_Size"
                            FROM "FeedPackageVersions" FPV WHERE FPV."Feed_Id" = F."Feed_Id") V ON TRUE
       LEFT JOIN LATERAL (SELECT count(*)::int AS "Package_Count", sum(FP."Total_Download_Count")::bigint AS "Package_Download_Count"
                            FROM "FeedPackages" FP WHERE FP."Feed_Id" = F."Feed_Id") P ON TRUE;

CREATE VIEW "DashboardPackages_Latest" AS
SELECT
       V."Feed_Id",
       V."Feed_Name",
       V."FeedType_Name",
       V."PackageGroup_Name" AS "Group_Id",
       V."Package_Name" AS "Package_Id",
       V."Published_Date",
       V."Package_Version" AS "Version_Text"
  FROM "FeedPackageVersions_Extended" V;

CREATE VIEW "PackagePromotions_Extended" AS
SELECT
       PP."Comments_Text",
       PP."From_Feed_Id",
       FF."Feed_Name" AS "From_Feed_Name",
       FF."FeedType_Name" AS "From_FeedType_Name",
       PP."Group_Name",
       PP."New_Version_Text",
       PP."Package_Name",
       PP."PackagePromotion_Id",
       PP."Promoted_Date",
       PP."PromotedBy_User_Name",
       PP."To_Feed_Id",
       TF."Feed_Name" AS "To_Feed_Name",
       PP."Version_Text"
  FROM "PackagePromotions" PP
       JOIN "Feeds" FF ON FF."Feed_Id" = PP."From_Feed_Id"
       JOIN "Feeds" TF ON TF."Feed_Id" = PP."To_Feed_Id";

CREATE OR REPLACE FUNCTION "Feeds_CreateFeed"("@Feed_Name" varchar, "@FeedType_Name" varchar, "@FeedConfiguration_Xml" xml, INOUT "@Feed_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "Feeds" ("Feed_Name", "FeedType_Name", "FeedConfiguration_Xml", "Active_Indicator", "Cache_Connectors_Indicator")
VALUES ("@Feed_Name", "@FeedType_Name", "@FeedConfiguration_Xml", TRUE, FALSE)
RETURNING "Feed_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_DeleteFeed"("@Feed_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "Feeds" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "Feeds_GetFeed"("@Feed_Id" integer, "@Feed_Name" varchar) RETURNS SETOF "Feeds"
LANGUAGE sql AS $f$
SELECT * FROM "Feeds" WHERE "Feed_Id" = "@Feed_Id" OR ("@Feed_Id" IS NULL AND lower("Feed_Name") = lower("@Feed_Name"))
   OR ("@Feed_Id" IS NULL AND "Feed_Id" = (SELECT "Feed_Id" FROM "FeedAlternateNames" WHERE lower("Alternate_Feed_Name") = lower("@Feed_Name")))
$f$;

CREATE OR REPLACE FUNCTION "Feeds_GetFeeds"("@IncludeInactive_Indicator" boolean) RETURNS SETOF "Feeds"
LANGUAGE sql AS $f$
SELECT * FROM "Feeds" WHERE "Active_Indicator" OR COALESCE("@IncludeInactive_Indicator", FALSE) ORDER BY "Feed_Name"
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_SetFeedProperty"("@Feed_Id" integer, "@Feed_Name" varchar, "@Feed_Description" text, "@Active_Indicator" boolean, "@Cache_Connectors_Indicator" boolean, "@FeedType_Name" varchar, "@DropPath_Text" varchar, "@FeedPathOverride_Text" varchar, "@PackageStoreConfiguration_Xml" text, "@AllowUnknownLicenses_Indicator2" varchar, "@AllowNoncompliant_Indicator" varchar, "@FeedConfiguration_Xml" text, "@ReplicationConfiguration_Xml" text, "@PolicyUpdated_Indicator" boolean)
LANGUAGE sql AS $f$
UPDATE "Feeds" SET
       "Feed_Name" = COALESCE("@Feed_Name", "Feed_Name"),
       "Feed_Description" = COALESCE("@Feed_Description", "Feed_Description"),
       "Active_Indicator" = COALESCE("@Active_Indicator", "Active_Indicator"),
       "Cache_Connectors_Indicator" = COALESCE("@Cache_Connectors_Indicator", "Cache_Connectors_Indicator"),
       "FeedType_Name" = COALESCE("@FeedType_Name", "FeedType_Name"),
       "DropPath_Text" = COALESCE("@DropPath_Text", "DropPath_Text"),
       "FeedPathOverride_Text" = COALESCE("@FeedPathOverride_Text", "FeedPathOverride_Text"),
       "PackageStoreConfiguration_Xml" = COALESCE("@PackageStoreConfiguration_Xml"::xml, "PackageStoreConfiguration_Xml"),
       "AllowUnknownLicenses_Indicator" = COALESCE("@AllowUnknownLicenses_Indicator2" IN ('Y', 'y', 'T', 't', '1'), "AllowUnknownLicenses_Indicator"),
       "AllowNoncompliant_Indicator" = COALESCE("@AllowNoncompliant_Indicator" IN ('Y', 'y', 'T', 't', '1'), "AllowNoncompliant_Indicator"),
       "FeedConfiguration_Xml" = COALESCE("@FeedConfiguration_Xml"::xml, "FeedConfiguration_Xml"),
       "ReplicationConfiguration_Xml" = COALESCE("@ReplicationConfiguration_Xml"::xml, "ReplicationConfiguration_Xml"),
       "LastPolicyUpdate_Date" = CASE WHEN "@PolicyUpdated_Indicator" THEN now() ELSE "LastPolicyUpdate_Date" END
 WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_SetFeedGroup"("@Feed_Id" integer, "@FeedGroup_Id" integer)
LANGUAGE sql AS $f$
UPDATE "Feeds" SET "FeedGroup_Id" = "@FeedGroup_Id" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_SetLastSyncDate"("@Feed_Id" integer, "@LastSync_Date" timestamptz)
LANGUAGE sql AS $f$
UPDATE "Feeds" SET "LastSync_Date" = COALESCE("@LastSync_Date", now()) WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_AddFeedConnector"("@Feed_Id" integer, "@Connector_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "FeedConnectors" ("Feed_Id", "Connector_Id", "Sequence_Number")
SELECT "@Feed_Id", "@Connector_Id", COALESCE(max("Sequence_Number"), 0) + 1 FROM "FeedConnectors" WHERE "Feed_Id" = "@Feed_Id"
ON CONFLICT DO NOTHING
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_DeleteFeedConnector"("@Feed_Id" integer, "@Connector_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "FeedConnectors" WHERE "Feed_Id" = "@Feed_Id" AND "Connector_Id" = "@Connector_Id"
$f$;

CREATE OR REPLACE FUNCTION "Feeds_GetFeedConnectors"("@Feed_Id" integer, "@Feed_Name" varchar) RETURNS SETOF "FeedConnectors_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "FeedConnectors_Extended"
 WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND ("@Feed_Name" IS NULL OR lower("Feed_Name") = lower("@Feed_Name"))
 ORDER BY "Feed_Id", "Sequence_Number"
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_AddPackageContainerScanner"("@Feed_Id" integer, "@PackageContainerScanner_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "FeedPackageContainerScanners" ("Feed_Id", "PackageContainerScanner_Id") VALUES ("@Feed_Id", "@PackageContainerScanner_Id") ON CONFLICT DO NOTHING
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_DeletePackageContainerScanner"("@Feed_Id" integer, "@PackageContainerScanner_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "FeedPackageContainerScanners" WHERE "Feed_Id" = "@Feed_Id" AND "PackageContainerScanner_Id" = "@PackageContainerScanner_Id"
$f$;

CREATE OR REPLACE FUNCTION "Feeds_GetAlternateNames"() RETURNS SETOF "FeedAlternateNames"
LANGUAGE sql AS $f$
SELECT * FROM "FeedAlternateNames" ORDER BY "Feed_Id", "Alternate_Feed_Name"
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_SetAlternateNames"("@Feed_Id" integer, "@AlternateNames_Csv" text)
LANGUAGE sql AS $f$
DELETE FROM "FeedAlternateNames" WHERE "Feed_Id" = "@Feed_Id";
INSERT INTO "FeedAlternateNames" ("Alternate_Feed_Name", "Feed_Id")
SELECT DISTINCT trim(N), "@Feed_Id" FROM unnest(string_to_array("@AlternateNames_Csv", ',')) N WHERE trim(N) <> ''
ON CONFLICT ("Alternate_Feed_Name") DO UPDATE SET "Feed_Id" = EXCLUDED."Feed_Id";
$f$;

CREATE OR REPLACE PROCEDURE "Feeds_RecordHealth"("@Feed_Id" integer, "@Report_Xml" xml, "@ErrorsDetected_Indicator" boolean, "@WarningsDetected_Indicator" boolean)
LANGUAGE sql AS $f$
DELETE FROM "FeedHealthReports" WHERE "Feed_Id" = "@Feed_Id";
INSERT INTO "FeedHealthReports" ("Feed_Id", "Report_Xml", "ErrorsDetected_Indicator", "WarningsDetected_Indicator", "Created_Date")
VALUES ("@Feed_Id", "@Report_Xml", COALESCE("@ErrorsDetected_Indicator", FALSE), COALESCE("@WarningsDetected_Indicator", FALSE), now());
$f$;

CREATE OR REPLACE FUNCTION "Feeds_GetHealth"("@Feed_Id" integer) RETURNS SETOF "FeedHealthReports"
LANGUAGE sql AS $f$
SELECT * FROM "FeedHealthReports" WHERE "@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id" ORDER BY "Created_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "FeedGroups_CreateOrUpdateGroup"("@FeedGroup_Name" varchar, INOUT "@FeedGroup_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "FeedGroups" ("FeedGroup_Id", "FeedGroup_Name", "CreatedBy_User_Name", "CreatedOn_Date")
VALUES (COALESCE("@FeedGroup_Id", nextval(pg_get_serial_sequence('"FeedGroups"', 'FeedGroup_Id'))), "@FeedGroup_Name", "Session_GetUserName"(), now())
ON CONFLICT ("FeedGroup_Id") DO UPDATE SET "FeedGroup_Name" = EXCLUDED."FeedGroup_Name"
RETURNING "FeedGroup_Id"
$f$;

CREATE OR REPLACE PROCEDURE "FeedGroups_DeleteGroup"("@FeedGroup_Id" integer)
LANGUAGE sql AS $f$
UPDATE "Feeds" SET "FeedGroup_Id" = NULL WHERE "FeedGroup_Id" = "@FeedGroup_Id";
DELETE FROM "FeedGroups" WHERE "FeedGroup_Id" = "@FeedGroup_Id";
$f$;

CREATE OR REPLACE FUNCTION "FeedGroups_GetGroups"() RETURNS SETOF "FeedGroups"
LANGUAGE sql AS $f$
SELECT * FROM "FeedGroups" ORDER BY "FeedGroup_Name"
$f$;

CREATE OR REPLACE PROCEDURE "FeedGroups_SetGroupMembership"("@FeedGroup_Id" integer, "@FeedIds_Csv" text)
LANGUAGE sql AS $f$
UPDATE "Feeds" SET "FeedGroup_Id" = NULL WHERE "FeedGroup_Id" = "@FeedGroup_Id";
UPDATE "Feeds" SET "FeedGroup_Id" = "@FeedGroup_Id" WHERE "Feed_Id"::text = ANY (string_to_array(replace("@FeedIds_Csv", ' ', ''), ','));
$f$;

CREATE OR REPLACE FUNCTION "FeedUsageInstructions_CreateOrUpdateUsageInstructions"("@Feed_Id" integer, "@FeedUsageInstruction_Name" varchar, "@FeedUsageInstruction_Instructions" text, INOUT "@FeedUsageInstruction_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "FeedUsageInstructions" ("FeedUsageInstruction_Id", "Feed_Id", "FeedUsageInstruction_Name", "FeedUsageInstruction_Instructions")
VALUES (COALESCE("@FeedUsageInstruction_Id", nextval(pg_get_serial_sequence('"FeedUsageInstructions"', 'FeedUsageInstruction_Id'))), "@Feed_Id", "@FeedUsageInstruction_Name", "@FeedUsageInstruction_Instructions")
ON CONFLICT ("FeedUsageInstruction_Id") DO UPDATE SET "FeedUsageInstruction_Name" = EXCLUDED."FeedUsageInstruction_Name", "FeedUsageInstruction_Instructions" = EXCLUDED."FeedUsageInstruction_Instructions"
RETURNING "FeedUsageInstruction_Id"
$f$;

CREATE OR REPLACE PROCEDURE "FeedUsageInstructions_DeleteUsageInstruction"("@FeedUsageInstruction_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "FeedUsageInstructions" WHERE "FeedUsageInstruction_Id" = "@FeedUsageInstruction_Id"
$f$;

CREATE OR REPLACE FUNCTION "FeedUsageInstructions_GetUsageInstructions"("@Feed_Id" integer, "@FeedUsageInstruction_Id" integer) RETURNS SETOF "FeedUsageInstructions"
LANGUAGE sql AS $f$
SELECT * FROM "FeedUsageInstructions" WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND ("@FeedUsageInstruction_Id" IS NULL OR "FeedUsageInstruction_Id" = "@FeedUsageInstruction_Id")
$f$;

CREATE OR REPLACE FUNCTION "Packages_CreateOrUpdateInstallInstructions"("@Feed_Id" integer, "@PackageInstallInstruction_Name" varchar, "@PackageInstallInstruction_Instructions" text, INOUT "@PackageInstallInstruction_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "PackageInstallInstructions" ("PackageInstallInstruction_Id", "Feed_Id", "PackageInstallInstruction_Name", "PackageInstallInstruction_Instructions")
VALUES (COALESCE("@PackageInstallInstruction_Id", nextval(pg_get_serial_sequence('"PackageInstallInstructions"', 'PackageInstallInstruction_Id'))), "@Feed_Id", "@PackageInstallInstruction_Name", "@PackageInstallInstruction_Instructions")
ON CONFLICT ("PackageInstallInstruction_Id") DO UPDATE SET "PackageInstallInstruction_Name" = EXCLUDED."PackageInstallInstruction_Name", "PackageInstallInstruction_Instructions" = EXCLUDED."PackageInstallInstruction_Instructions"
RETURNING "PackageInstallInstruction_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Packages_DeleteInstallInstruction"("@PackageInstallInstruction_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "PackageInstallInstructions" WHERE "PackageInstallInstruction_Id" = "@PackageInstallInstruction_Id"
$f$;

CREATE OR REPLACE FUNCTION "Packages_GetInstallInstructions"("@Feed_Id" integer, "@PackageInstallInstruction_Id" integer) RETURNS SETOF "PackageInstallInstructions"
LANGUAGE sql AS $f$
SELECT * FROM "PackageInstallInstructions" WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND ("@PackageInstallInstruction_Id" IS NULL OR "PackageInstallInstruction_Id" = "@PackageInstallInstruction_Id")
$f$;

CREATE OR REPLACE FUNCTION "Connectors_CreateOrUpdateConnector"("@FeedType_Name" varchar, "@Connector_Name" varchar, "@Connector_Url" varchar, "@ConnectorConfiguration_Xml" xml, INOUT "@Connector_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "Connectors" ("Connector_Id", "FeedType_Name", "Connector_Name", "Connector_Url", "ConnectorConfiguration_Xml", "Status_Code")
VALUES (COALESCE("@Connector_Id", nextval(pg_get_serial_sequence('"Connectors"', 'Connector_Id'))), "@FeedType_Name", "@Connector_Name", "@Connector_Url", "@ConnectorConfiguration_Xml", 'U')
ON CONFLICT ("Connector_Id") DO UPDATE SET "FeedType_Name" = COALESCE(EXCLUDED."FeedType_Name", "Connectors"."FeedType_Name"), "Connector_Name" = COALESCE(EXCLUDED."Connector_Name", "Connectors"."Connector_Name"),
       "Connector_Url" = COALESCE(EXCLUDED."Connector_Url", "Connectors"."Connector_Url"), "ConnectorConfiguration_Xml" = COALESCE(EXCLUDED."ConnectorConfiguration_Xml", "Connectors"."ConnectorConfiguration_Xml")
RETURNING "Connector_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Connectors_DeleteConnector"("@Connector_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "Connectors" WHERE "Connector_Id" = "@Connector_Id"
$f$;

CREATE OR REPLACE FUNCTION "Connectors_GetConnector"("@Connector_Id" integer, "@Connector_Name" varchar) RETURNS SETOF "Connectors"
LANGUAGE sql AS $f$
SELECT * FROM "Connectors" WHERE "Connector_Id" = "@Connector_Id" OR ("@Connector_Id" IS NULL AND lower("Connector_Name") = lower("@Connector_Name"))
$f$;

CREATE OR REPLACE FUNCTION "Connectors_GetConnectors"("@Feed_Id" integer) RETURNS SETOF "Connectors"
LANGUAGE sql AS $f$
SELECT C.* FROM "Connectors" C
 WHERE "@Feed_Id" IS NULL OR C."Connector_Id" IN (SELECT "Connector_Id" FROM "FeedConnectors" WHERE "Feed_Id" = "@Feed_Id")
 ORDER BY C."Connector_Name"
$f$;

CREATE OR REPLACE FUNCTION "Connectors_GetFeeds"("@Connector_Id" integer) RETURNS SETOF "FeedConnectors_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "FeedConnectors_Extended" WHERE "Connector_Id" = "@Connector_Id" ORDER BY "Feed_Name"
$f$;

CREATE OR REPLACE FUNCTION "Connectors_GetCachedResponse"("@Connector_Id" integer, "@Request_Hash" bytea) RETURNS SETOF "ConnectorResponses"
LANGUAGE sql AS $f$
UPDATE "ConnectorResponses" SET "LastUsed_Date" = now(), "Request_Count" = "Request_Count" + 1
 WHERE "Connector_Id" = "@Connector_Id" AND "Request_Hash" = "@Request_Hash"
RETURNING *
$f$;

CREATE OR REPLACE FUNCTION "Connectors_GetCachedResponses"("@Connector_Id" integer) RETURNS TABLE("Connector_Id" integer, "ConnectorResponse_Id" integer, "Content_Length" integer, "Content_Type" varchar, "LastUsed_Date" timestamptz, "Populated_Date" timestamptz, "Request_Count" integer, "Request_Hash" bytea, "Request_Url" bytea)
LANGUAGE sql AS $f$
SELECT "Connector_Id", "ConnectorResponse_Id", "Content_Length", "Content_Type", "LastUsed_Date", "Populated_Date", "Request_Count", "Request_Hash", "Request_Url"
  FROM "ConnectorResponses" WHERE "Connector_Id" = "@Connector_Id" ORDER BY "LastUsed_Date" DESC
$f$;

CREATE OR REPLACE PROCEDURE "Connectors_UpdateCachedResponse"("@Connector_Id" integer, "@Request_Hash" bytea, "@Request_Url" bytea, "@Content_Type" varchar, "@Content_Length" integer, "@Content_Bytes" bytea)
LANGUAGE sql AS $f$
DELETE FROM "ConnectorResponses" WHERE "Connector_Id" = "@Connector_Id" AND "Request_Hash" = "@Request_Hash";
INSERT INTO "ConnectorResponses" ("Connector_Id", "Request_Hash", "Request_Url", "Content_Type", "Content_Length", "Content_Bytes", "Populated_Date", "LastUsed_Date", "Request_Count")
VALUES ("@Connector_Id", "@Request_Hash", "@Request_Url", "@Content_Type", "@Content_Length", "@Content_Bytes", now(), now(), 0);
$f$;

CREATE OR REPLACE PROCEDURE "Connectors_DeleteCachedResponse"("@ConnectorResponse_Id" integer, "@Populated_Date" timestamptz, "@Request_Count" integer)
LANGUAGE sql AS $f$
DELETE FROM "ConnectorResponses" WHERE "ConnectorResponse_Id" = "@ConnectorResponse_Id"
   AND ("@Populated_Date" IS NULL OR "Populated_Date" = "@Populated_Date") AND ("@Request_Count" IS NULL OR "Request_Count" = "@Request_Count")
$f$;

CREATE OR REPLACE FUNCTION "ConnectorIndexFiles_TryAcquireLock"("@Connector_Id" integer, "@Machine_Name" varchar, "@Status_Text" text, "@Stale_Date" timestamptz, INOUT "@Locked_Indicator" boolean)
LANGUAGE sql AS $f$
INSERT INTO "ConnectorIndexFiles" ("Connector_Id", "Machine_Name", "Locked_Indicator", "LastStatus_Text", "Updated_Date")
VALUES ("@Connector_Id", "@Machine_Name", FALSE, NULL, now()) ON CONFLICT ("Connector_Id") DO NOTHING;
UPDATE "ConnectorIndexFiles" SET "Machine_Name" = "@Machine_Name", "Locked_Indicator" = TRUE, "LastStatus_Text" = "@Status_Text", "Updated_Date" = now()
 WHERE "Connector_Id" = "@Connector_Id"
   AND (NOT "Locked_Indicator" OR "Machine_Name" = "@Machine_Name" OR ("@Stale_Date" IS NOT NULL AND "Updated_Date" < "@Stale_Date"))
RETURNING TRUE
$f$;

CREATE OR REPLACE PROCEDURE "ConnectorIndexFiles_ReleaseLock"("@Connector_Id" integer, "@Machine_Name" varchar)
LANGUAGE sql AS $f$
UPDATE "ConnectorIndexFiles" SET "Locked_Indicator" = FALSE, "Updated_Date" = now() WHERE "Connector_Id" = "@Connector_Id" AND "Machine_Name" = "@Machine_Name"
$f$;

CREATE OR REPLACE PROCEDURE "ConnectorIndexFiles_ReleaseAllLocks"("@Machine_Name" varchar)
LANGUAGE sql AS $f$
UPDATE "ConnectorIndexFiles" SET "Locked_Indicator" = FALSE, "Updated_Date" = now() WHERE "Machine_Name" = "@Machine_Name"
$f$;

CREATE OR REPLACE PROCEDURE "ConnectorIndexFiles_SetStatus"("@Connector_Id" integer, "@Machine_Name" varchar, "@Status_Text" text)
LANGUAGE sql AS $f$
UPDATE "ConnectorIndexFiles" SET "LastStatus_Text" = "@Status_Text", "Updated_Date" = now() WHERE "Connector_Id" = "@Connector_Id" AND "Machine_Name" = "@Machine_Name"
$f$;

CREATE OR REPLACE FUNCTION "ConnectorIndexFiles_IsLockTaken"("@Connector_Id" integer, "@Machine_Name" varchar, INOUT "@Locked_Indicator" boolean)
LANGUAGE sql AS $f$
SELECT EXISTS (SELECT 1 FROM "ConnectorIndexFiles" WHERE "Connector_Id" = "@Connector_Id" AND "Locked_Indicator" AND ("@Machine_Name" IS NULL OR "Machine_Name" <> "@Machine_Name"))
$f$;

CREATE OR REPLACE FUNCTION "ConnectorIndexFiles_IsLockTakenForFeed"("@Feed_Id" integer, INOUT "@Locked_Indicator" boolean)
LANGUAGE sql AS $f$
SELECT EXISTS (SELECT 1 FROM "ConnectorIndexFiles" CI JOIN "FeedConnectors" FC ON FC."Connector_Id" = CI."Connector_Id" WHERE FC."Feed_Id" = "@Feed_Id" AND CI."Locked_Indicator")
$f$;

CREATE OR REPLACE PROCEDURE "ConnectorIndexFiles_DeleteEntry"("@Connector_Id" integer, "@Machine_Name" varchar)
LANGUAGE sql AS $f$
DELETE FROM "ConnectorIndexFiles" WHERE "Connector_Id" = "@Connector_Id" AND "Machine_Name" = "@Machine_Name"
$f$;

CREATE OR REPLACE FUNCTION "ConnectorIndexFiles_GetConnectorIndexFiles"() RETURNS SETOF "ConnectorIndexFiles"
LANGUAGE sql AS $f$
SELECT * FROM "ConnectorIndexFiles" ORDER BY "Connector_Id"
$f$;

CREATE OR REPLACE PROCEDURE "ConnectorIndexFiles_PurgeUnknownNodes"()
LANGUAGE sql AS $f$
DELETE FROM "ConnectorIndexFiles" WHERE "Machine_Name" NOT IN (SELECT "Node_Name" FROM "ClusterNodes2")
$f$;

CREATE OR REPLACE FUNCTION "PackageNameIds_GetOrCreatePackageNameId"("@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@CreateId_Indicator" boolean, INOUT "@PackageName_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "PackageNameIds" ("PackageType_Name", "PackageGroup_Name", "PackageGroup_Name_Lower", "Package_Name", "Package_Name_Lower")
SELECT "@PackageType_Name", NULLIF("@PackageGroup_Name", ''), lower(NULLIF("@PackageGroup_Name", '')), "@Package_Name", lower("@Package_Name")
 WHERE COALESCE("@CreateId_Indicator", FALSE)
ON CONFLICT DO NOTHING;
SELECT "PackageName_Id" FROM "PackageNameIds"
 WHERE "PackageType_Name" = "@PackageType_Name" AND COALESCE("PackageGroup_Name_Lower", '') = lower(COALESCE("@PackageGroup_Name", '')) AND "Package_Name_Lower" = lower("@Package_Name")
$f$;

CREATE OR REPLACE FUNCTION "PackageVersionIds_GetOrCreatePackageVersionId"("@PackageName_Id" integer, "@Package_Version" varchar, "@Qualifier_Text" varchar, "@CreateId_Indicator" boolean, INOUT "@PackageVersion_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "PackageVersionIds" ("PackageName_Id", "Package_Version", "Qualifier_Text")
SELECT "@PackageName_Id", "@Package_Version", NULLIF("@Qualifier_Text", '')
 WHERE COALESCE("@CreateId_Indicator", FALSE)
ON CONFLICT DO NOTHING;
SELECT "PackageVersion_Id" FROM "PackageVersionIds"
 WHERE "PackageName_Id" = "@PackageName_Id" AND "Package_Version" = "@Package_Version" AND COALESCE("Qualifier_Text", '') = COALESCE("@Qualifier_Text", '')
$f$;

CREATE OR REPLACE FUNCTION "PackageVersionIds_GetPackageVersionId"("@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar, INOUT "@PackageVersion_Id" integer)
LANGUAGE sql AS $f$
SELECT PV."PackageVersion_Id" FROM "PackageVersionIds" PV JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id"
 WHERE PN."PackageType_Name" = "@PackageType_Name" AND COALESCE(PN."PackageGroup_Name_Lower", '') = lower(COALESCE("@PackageGroup_Name", '')) AND PN."Package_Name_Lower" = lower("@Package_Name")
   AND PV."Package_Version" = "@Package_Version" AND COALESCE(PV."Qualifier_Text", '') = COALESCE("@Qualifier_Text", '')
$f$;

CREATE OR REPLACE PROCEDURE "FeedPackageVersions_CreateOrUpdatePackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@Published_Date" timestamptz, "@PublishedBy_User_Name" varchar, "@Package_Size" bigint, "@Cached_Indicator" boolean, "@Listed_Indicator" boolean, "@Allow_Indicator" boolean, "@Manifest_Bytes" bytea, "@Hash_MD5_Bytes" bytea, "@Hash_SHA1_Bytes" bytea, "@Hash_SHA256_Bytes" bytea, "@Hash_SHA512_Bytes" bytea, "@FileName_Text" varchar, "@Deprecated_Indicator" boolean, "@DeprecationReason_Text" varchar, "@PackageData_Xml" xml, "@Origin_Url" varchar, "@ClearAllow_Indicator" boolean)
LANGUAGE sql AS $f$
INSERT INTO "FeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Published_Date", "PublishedBy_User_Name", "Package_Size", "Cached_Indicator", "Listed_Indicator", "Allow_Indicator",
            "Manifest_Bytes", "Hash_MD5_Bytes", "Hash_SHA1_Bytes", "Hash_SHA256_Bytes", "Hash_SHA512_Bytes", "FileName_Text", "Deprecated_Indicator", "DeprecationReason_Text",
            "PackageData_Xml", "Origin_Url", "Download_Count")
VALUES ("@Feed_Id", "@PackageVersion_Id", COALESCE("@Published_Date", now()), "@PublishedBy_User_Name", COALESCE("@Package_Size", 0), COALESCE("@Cached_Indicator", FALSE),
        COALESCE("@Listed_Indicator", TRUE), "@Allow_Indicator", "@Manifest_Bytes", "@Hash_MD5_Bytes", "@Hash_SHA1_Bytes", "@Hash_SHA256_Bytes", "@Hash_SHA512_Bytes",
        "@FileName_Text", "@Deprecated_Indicator", "@DeprecationReason_Text", "@PackageData_Xml", "@Origin_Url", 0)
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET
       "Published_Date" = COALESCE("@Published_Date", "FeedPackageVersions"."Published_Date"),
       "PublishedBy_User_Name" = COALESCE("@PublishedBy_User_Name", "FeedPackageVersions"."PublishedBy_User_Name"),
       "Package_Size" = COALESCE("@Package_Size", "FeedPackageVersions"."Package_Size"),
       "Cached_Indicator" = COALESCE("@Cached_Indicator", "FeedPackageVersions"."Cached_Indicator"),
       "Listed_Indicator" = COALESCE("@Listed_Indicator", "FeedPackageVersions"."Listed_Indicator"),
       "Allow_Indicator" = CASE WHEN "@ClearAllow_Indicator" THEN NULL ELSE COALESCE("@Allow_Indicator", "FeedPackageVersions"."Allow_Indicator") END,
       "Manifest_Bytes" = COALESCE("@Manifest_Bytes", "FeedPackageVersions"."Manifest_Bytes"),
       "Hash_MD5_Bytes" = COALESCE("@Hash_MD5_Bytes", "FeedPackageVersions"."Hash_MD5_Bytes"),
       "Hash_SHA1_Bytes" = COALESCE("@Hash_SHA1_Bytes", "FeedPackageVersions"."Hash_SHA1_Bytes"),
       "Hash_SHA256_Bytes" = COALESCE("@Hash_SHA256_Bytes", "FeedPackageVersions"."Hash_SHA256_Bytes"),
       "Hash_SHA512_Bytes" = COALESCE("@Hash_SHA512_Bytes", "FeedPackageVersions"."Hash_SHA512_Bytes"),
       "FileName_Text" = COALESCE("@FileName_Text", "FeedPackageVersions"."FileName_Text"),
       "Deprecated_Indicator" = COALESCE("@Deprecated_Indicator", "FeedPackageVersions"."Deprecated_Indicator"),
       "DeprecationReason_Text" = COALESCE("@DeprecationReason_Text", "FeedPackageVersions"."DeprecationReason_Text"),
       "PackageData_Xml" = COALESCE("@PackageData_Xml", "FeedPackageVersions"."PackageData_Xml"),
       "Origin_Url" = COALESCE("@Origin_Url", "FeedPackageVersions"."Origin_Url");
INSERT INTO "FeedPackages" ("Feed_Id", "PackageName_Id", "Latest_Package_Version", "Total_Download_Count")
SELECT "@Feed_Id", "PackageName_Id", "Package_Version", 0 FROM "PackageVersionIds" WHERE "PackageVersion_Id" = "@PackageVersion_Id"
ON CONFLICT DO NOTHING;
UPDATE "Feeds" SET "LastPackageUpdate_Date" = now() WHERE "Feed_Id" = "@Feed_Id";
$f$;

CREATE OR REPLACE PROCEDURE "FeedPackageVersions_DeletePackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "DeletedPackages23" ("Feed_Id", "PackageVersion_Id", "DeletedOn_Date")
SELECT "Feed_Id", "PackageVersion_Id", now() FROM "FeedPackageVersions" WHERE "Feed_Id" = "@Feed_Id" AND "PackageVersion_Id" = "@PackageVersion_Id";
DELETE FROM "FeedPackageVersions" WHERE "Feed_Id" = "@Feed_Id" AND "PackageVersion_Id" = "@PackageVersion_Id";
DELETE FROM "FeedPackages" FP WHERE FP."Feed_Id" = "@Feed_Id"
   AND FP."PackageName_Id" = (SELECT "PackageName_Id" FROM "PackageVersionIds" WHERE "PackageVersion_Id" = "@PackageVersion_Id")
   AND NOT EXISTS (SELECT 1 FROM "FeedPackageVersions" FPV JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = FPV."PackageVersion_Id"
                    WHERE FPV."Feed_Id" = FP."Feed_Id" AND PV."PackageName_Id" = FP."PackageName_Id");
UPDATE "Feeds" SET "LastPackageUpdate_Date" = now() WHERE "Feed_Id" = "@Feed_Id";
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetPackageVersion"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar) RETURNS SETOF "FeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "FeedPackageVersions_Extended"
 WHERE "Feed_Id" = "@Feed_Id"
   AND ("@PackageVersion_Id" IS NULL OR "PackageVersion_Id" = "@PackageVersion_Id")
   AND ("@PackageType_Name" IS NULL OR "PackageType_Name" = "@PackageType_Name")
   AND ("@PackageVersion_Id" IS NOT NULL OR lower(COALESCE("PackageGroup_Name", '')) = lower(COALESCE("@PackageGroup_Name", '')))
   AND ("@Package_Name" IS NULL OR lower("Package_Name") = lower("@Package_Name"))
   AND ("@Package_Version" IS NULL OR "Package_Version" = "@Package_Version")
   AND ("@PackageVersion_Id" IS NOT NULL OR COALESCE("Qualifier_Text", '') = COALESCE("@Qualifier_Text", ''))
 LIMIT 1
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetPackageVersions"("@Feed_Id" integer, "@PackageName_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar) RETURNS SETOF "FeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "FeedPackageVersions_Extended"
 WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id")
   AND ("@PackageName_Id" IS NULL OR "PackageName_Id" = "@PackageName_Id")
   AND ("@PackageType_Name" IS NULL OR "PackageType_Name" = "@PackageType_Name")
   AND ("@PackageGroup_Name" IS NULL OR lower(COALESCE("PackageGroup_Name", '')) = lower("@PackageGroup_Name"))
   AND ("@Package_Name" IS NULL OR lower("Package_Name") = lower("@Package_Name"))
 ORDER BY "PackageName_Id", "Published_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetLatestPackageVersions"("@Feed_Id" integer, "@StableOnly_Indicator" boolean, "@SearchTerm_Text" varchar) RETURNS SETOF "FeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT V.* FROM "FeedPackageVersions_Extended" V
       JOIN "FeedPackages" FP ON FP."Feed_Id" = V."Feed_Id" AND FP."PackageName_Id" = V."PackageName_Id"
 WHERE V."Feed_Id" = "@Feed_Id"
   AND V."Package_Version" = CASE WHEN COALESCE("@StableOnly_Indicator", FALSE) THEN FP."LatestStable_Package_Version" ELSE FP."Latest_Package_Version" END
   AND ("@SearchTerm_Text" IS NULL OR V."Package_Name" ILIKE '%' || "@SearchTerm_Text" || '%' OR V."PackageGroup_Name" ILIKE '%' || "@SearchTerm_Text" || '%')
 ORDER BY V."Package_Name"
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetPackageFromFileName"("@Feed_Id" integer, "@FileName_Text" varchar) RETURNS SETOF "FeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "FeedPackageVersions_Extended" WHERE "Feed_Id" = "@Feed_Id" AND "FileName_Text" = "@FileName_Text" LIMIT 1
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetPackageVersionsByQualifier"("@Feed_Id" integer, "@Qualifier_Text" varchar) RETURNS SETOF "FeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "FeedPackageVersions_Extended" WHERE "Feed_Id" = "@Feed_Id" AND COALESCE("Qualifier_Text", '') = COALESCE("@Qualifier_Text", '')
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetUniqueQualifiers"("@Feed_Id" integer) RETURNS TABLE("Feed_Id" integer, "Qualifier_Text" varchar)
LANGUAGE sql AS $f$
SELECT DISTINCT FPV."Feed_Id", PV."Qualifier_Text" FROM "FeedPackageVersions" FPV JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = FPV."PackageVersion_Id"
 WHERE FPV."Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetNoncanonical"("@Feed_Id" integer) RETURNS TABLE("Canonical_PackageName_Id" integer, "Feed_Id" integer, "Package_Name" varchar, "Package_Version" varchar, "PackageGroup_Name" varchar, "PackageName_Id" integer, "PackageType_Name" varchar, "PackageVersion_Id" integer, "Qualifier_Text" varchar)
LANGUAGE sql AS $f$
SELECT * FROM (
SELECT (SELECT min(C."PackageName_Id") FROM "PackageNameIds" C WHERE C."PackageType_Name" = V."PackageType_Name"
           AND COALESCE(C."PackageGroup_Name_Lower", '') = lower(COALESCE(V."PackageGroup_Name", '')) AND C."Package_Name_Lower" = lower(V."Package_Name")) AS "Canonical_PackageName_Id",
       V."Feed_Id", V."Package_Name", V."Package_Version", V."PackageGroup_Name", V."PackageName_Id", V."PackageType_Name", V."PackageVersion_Id", V."Qualifier_Text"
  FROM "FeedPackageVersions_Extended" V WHERE V."Feed_Id" = "@Feed_Id") N
 WHERE "Canonical_PackageName_Id" <> "PackageName_Id"
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetRetentionPackages"("@Feed_Id" integer, "@CachedOnly_Indicator" boolean) RETURNS TABLE("Cached_Indicator" boolean, "Download_Count" bigint, "Feed_Id" integer, "HasUsageData_Indicator" boolean, "LastAnalyzed_Date" timestamptz, "LastUsed_Date" timestamptz, "Package_Name" varchar, "Package_Size" bigint, "Package_Version" varchar, "PackageGroup_Name" varchar, "PackageName_Id" integer, "PackageType_Name" varchar, "PackageVersion_Id" integer, "Qualifier_Text" varchar, "Usage_LatestRemoved_Date" timestamptz, "UsedByActiveBuild_Indicator" boolean)
LANGUAGE sql AS $f$
SELECT V."Cached_Indicator", V."Download_Count", V."Feed_Id",
       EXISTS (SELECT 1 FROM "PackageUsage23" U WHERE U."PackageVersion_Id" = V."PackageVersion_Id"),
       A."Analysis_Date", COALESCE(V."LastDownloaded_Date", V."Published_Date"), V."Package_Name", V."Package_Size", V."Package_Version", V."PackageGroup_Name",
       V."PackageName_Id", V."PackageType_Name", V."PackageVersion_Id", V."Qualifier_Text",
       (SELECT max(U."Removed_Date") FROM "PackageUsage23" U WHERE U."PackageVersion_Id" = V."PackageVersion_Id"),
       EXISTS (SELECT 1 FROM "ProjectBuildPackages" BP JOIN "ProjectBuilds" B ON B."ProjectBuild_Id" = BP."ProjectBuild_Id"
                WHERE BP."PackageVersion_Id" = V."PackageVersion_Id" AND B."BuildStatus_Code" = 'A')
  FROM "FeedPackageVersions_Extended" V
       LEFT JOIN "FeedPackageVersionAnalyses" A ON A."Feed_Id" = V."Feed_Id" AND A."PackageVersion_Id" = V."PackageVersion_Id"
 WHERE V."Feed_Id" = "@Feed_Id" AND (NOT COALESCE("@CachedOnly_Indicator", FALSE) OR V."Cached_Indicator")
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetTotalSize"("@Feed_Id" integer, INOUT "@Feed_Size" bigint)
LANGUAGE sql AS $f$
SELECT COALESCE(sum("Package_Size"), 0)::bigint FROM "FeedPackageVersions" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_ImportData"("@Feed_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar, "@Qualifier_Text" varchar, "@Published_Date" timestamptz, "@Package_Size" bigint, "@Download_Count" bigint, "@LastDownloaded_Date" timestamptz, "@Cached_Indicator" boolean, "@Listed_Indicator" boolean, "@Manifest_Bytes" bytea, "@Hash_MD5_Bytes" bytea, "@Hash_SHA1_Bytes" bytea, "@Hash_SHA256_Bytes" bytea, "@Hash_SHA512_Bytes" bytea, "@FileName_Text" varchar, INOUT "@PackageName_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "PackageNameIds" ("PackageType_Name", "PackageGroup_Name", "PackageGroup_Name_Lower", "Package_Name", "Package_Name_Lower")
VALUES ("@PackageType_Name", NULLIF("@PackageGroup_Name", ''), lower(NULLIF("@PackageGroup_Name", '')), "@Package_Name", lower("@Package_Name")) ON CONFLICT DO NOTHING;
INSERT INTO "PackageVersionIds" ("PackageName_Id", "Package_Version", "Qualifier_Text")
SELECT "PackageName_Id", "@Package_Version", NULLIF("@Qualifier_Text", '') FROM "PackageNameIds"
 WHERE "PackageType_Name" = "@PackageType_Name" AND COALESCE("PackageGroup_Name_Lower", '') = lower(COALESCE("@PackageGroup_Name", '')) AND "Package_Name_Lower" = lower("@Package_Name")
ON CONFLICT DO NOTHING;
INSERT INTO "FeedPackageVersions" ("Feed_Id", "PackageVersion_Id", "Published_Date", "Package_Size", "Download_Count", "LastDownloaded_Date", "Cached_Indicator", "Listed_Indicator",
            "Manifest_Bytes", "Hash_MD5_Bytes", "Hash_SHA1_Bytes", "Hash_SHA256_Bytes", "Hash_SHA512_Bytes", "FileName_Text")
SELECT "@Feed_Id", PV."PackageVersion_Id", COALESCE("@Published_Date", now()), COALESCE("@Package_Size", 0), COALESCE("@Download_Count", 0), "@LastDownloaded_Date",
       COALESCE("@Cached_Indicator", FALSE), COALESCE("@Listed_Indicator", TRUE), "@Manifest_Bytes", "@Hash_MD5_Bytes", "@Hash_SHA1_Bytes", "@Hash_SHA256_Bytes", "@Hash_SHA512_Bytes", "@FileName_Text"
  FROM "PackageVersionIds" PV JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id"
 WHERE PN."PackageType_Name" = "@PackageType_Name" AND COALESCE(PN."PackageGroup_Name_Lower", '') = lower(COALESCE("@PackageGroup_Name", '')) AND PN."Package_Name_Lower" = lower("@Package_Name")
   AND PV."Package_Version" = "@Package_Version" AND COALESCE(PV."Qualifier_Text", '') = COALESCE("@Qualifier_Text", '')
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Download_Count" = EXCLUDED."Download_Count", "LastDownloaded_Date" = EXCLUDED."LastDownloaded_Date",
       "Package_Size" = EXCLUDED."Package_Size", "Manifest_Bytes" = COALESCE(EXCLUDED."Manifest_Bytes", "FeedPackageVersions"."Manifest_Bytes");
INSERT INTO "FeedPackages" ("Feed_Id", "PackageName_Id", "Latest_Package_Version", "Total_Download_Count")
SELECT "@Feed_Id", "PackageName_Id", "@Package_Version", 0 FROM "PackageNameIds"
 WHERE "PackageType_Name" = "@PackageType_Name" AND COALESCE("PackageGroup_Name_Lower", '') = lower(COALESCE("@PackageGroup_Name", '')) AND "Package_Name_Lower" = lower("@Package_Name")
ON CONFLICT DO NOTHING;
SELECT "PackageName_Id" FROM "PackageNameIds"
 WHERE "PackageType_Name" = "@PackageType_Name" AND COALESCE("PackageGroup_Name_Lower", '') = lower(COALESCE("@PackageGroup_Name", '')) AND "Package_Name_Lower" = lower("@Package_Name")
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_MergePackageVersion"("@Feed_Id" integer, "@Source_PackageVersion_Id" integer, "@Target_PackageVersion_Id" integer, INOUT "@SourceAction_Code" char)
LANGUAGE plpgsql AS $f$
DECLARE target_exists boolean;
BEGIN
    SELECT EXISTS (SELECT 1 FROM "FeedPackageVersions" WHERE "Feed_Id" = "@Feed_Id" AND "PackageVersion_Id" = "@Target_PackageVersion_Id") INTO target_exists;
    IF target_exists THEN
        UPDATE "FeedPackageVersions" T SET "Download_Count" = T."Download_Count" + S."Download_Count"
          FROM "FeedPackageVersions" S
         WHERE T."Feed_Id" = "@Feed_Id" AND T."PackageVersion_Id" = "@Target_PackageVersion_Id" AND S."Feed_Id" = "@Feed_Id" AND S."PackageVersion_Id" = "@Source_PackageVersion_Id";
        DELETE FROM "FeedPackageVersions" WHERE "Feed_Id" = "@Feed_Id" AND "PackageVersion_Id" = "@Source_PackageVersion_Id";
        "@SourceAction_Code" := 'D';
    ELSE
        UPDATE "FeedPackageVersions" SET "PackageVersion_Id" = "@Target_PackageVersion_Id" WHERE "Feed_Id" = "@Feed_Id" AND "PackageVersion_Id" = "@Source_PackageVersion_Id";
        "@SourceAction_Code" := 'M';
    END IF;
    INSERT INTO "FeedPackages" ("Feed_Id", "PackageName_Id", "Latest_Package_Version", "Total_Download_Count")
    SELECT "@Feed_Id", "PackageName_Id", "Package_Version", 0 FROM "PackageVersionIds" WHERE "PackageVersion_Id" = "@Target_PackageVersion_Id"
    ON CONFLICT DO NOTHING;
END
$f$;

CREATE OR REPLACE PROCEDURE "FeedPackageVersions_RecordDownload"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@PackageName_Id" integer)
LANGUAGE sql AS $f$
UPDATE "FeedPackageVersions" SET "Download_Count" = "Download_Count" + 1, "LastDownloaded_Date" = now() WHERE "Feed_Id" = "@Feed_Id" AND "PackageVersion_Id" = "@PackageVersion_Id";
UPDATE "FeedPackages" SET "Total_Download_Count" = "Total_Download_Count" + 1
 WHERE "Feed_Id" = "@Feed_Id" AND "PackageName_Id" = COALESCE("@PackageName_Id", (SELECT "PackageName_Id" FROM "PackageVersionIds" WHERE "PackageVersion_Id" = "@PackageVersion_Id"));
$f$;

CREATE OR REPLACE PROCEDURE "FeedPackageVersions_RecordDownloadBulk"("@Downloads_Table" jsonb)
LANGUAGE sql AS $f$
UPDATE "FeedPackageVersions" FPV SET "Download_Count" = FPV."Download_Count" + COALESCE(D."IncrementBy_Count", 1), "LastDownloaded_Date" = GREATEST(FPV."LastDownloaded_Date", COALESCE(D."LastDownloaded_Date", now()))
  FROM jsonb_to_recordset("@Downloads_Table") AS D("Feed_Id" int, "PackageVersion_Id" int, "PackageName_Id" int, "IncrementBy_Count" int, "LastDownloaded_Date" timestamptz)
 WHERE FPV."Feed_Id" = D."Feed_Id" AND FPV."PackageVersion_Id" = D."PackageVersion_Id";
UPDATE "FeedPackages" FP SET "Total_Download_Count" = FP."Total_Download_Count" + D."Count"
  FROM (SELECT J."Feed_Id", COALESCE(J."PackageName_Id", PV."PackageName_Id") AS "PackageName_Id", sum(COALESCE(J."IncrementBy_Count", 1)) AS "Count"
          FROM jsonb_to_recordset("@Downloads_Table") AS J("Feed_Id" int, "PackageVersion_Id" int, "PackageName_Id" int, "IncrementBy_Count" int)
               LEFT JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = J."PackageVersion_Id"
         GROUP BY 1, 2) D
 WHERE FP."Feed_Id" = D."Feed_Id" AND FP."PackageName_Id" = D."PackageName_Id";
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetAnalysis"("@Feed_Id" integer, "@PackageVersion_Id" integer) RETURNS SETOF "FeedPackageVersionAnalyses"
LANGUAGE sql AS $f$
SELECT * FROM "FeedPackageVersionAnalyses" WHERE "Feed_Id" = "@Feed_Id" AND "PackageVersion_Id" = "@PackageVersion_Id"
$f$;

CREATE OR REPLACE PROCEDURE "FeedPackageVersions_SetAnalysis"("@Feed_Id" integer, "@PackageVersion_Id" integer, "@Result_Code" char, "@Detail_Text" varchar)
LANGUAGE sql AS $f$
INSERT INTO "FeedPackageVersionAnalyses" ("Feed_Id", "PackageVersion_Id", "Result_Code", "Detail_Text", "Analysis_Date")
VALUES ("@Feed_Id", "@PackageVersion_Id", "@Result_Code", "@Detail_Text", now())
ON CONFLICT ("Feed_Id", "PackageVersion_Id") DO UPDATE SET "Result_Code" = EXCLUDED."Result_Code", "Detail_Text" = EXCLUDED."Detail_Text", "Analysis_Date" = EXCLUDED."Analysis_Date"
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetAnalysisStatistics"("@FeedIds_Csv" text) RETURNS TABLE("Feed_Id" integer, "PackageVersion_Count" integer, "Result_Code" char)
LANGUAGE sql AS $f$
SELECT "Feed_Id", count(*)::int, "Result_Code" FROM "FeedPackageVersionAnalyses"
 WHERE "@FeedIds_Csv" IS NULL OR "Feed_Id"::text = ANY (string_to_array(replace("@FeedIds_Csv", ' ', ''), ','))
 GROUP BY "Feed_Id", "Result_Code"
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetPackagesWithAnalysis"("@FeedIds_Csv" text, "@Result_Code" char, "@SinceDays_Count" integer, "@Row_Count" integer) RETURNS TABLE("Allow_Indicator" boolean, "Analysis_Date" timestamptz, "Cached_Indicator" boolean, "Deprecated_Indicator" boolean, "DeprecationReason_Text" varchar, "Detail_Text" varchar, "Download_Count" bigint, "Feed_Id" integer, "Feed_Name" varchar, "FeedType_Name" varchar, "LastDownloaded_Date" timestamptz, "Listed_Indicator" boolean, "Package_Name" varchar, "Package_Version" varchar, "PackageGroup_Name" varchar, "PackageName_Id" integer, "PackageType_Name" varchar, "PackageVersion_Id" integer, "Qualifier_Text" varchar, "Result_Code" char)
LANGUAGE sql AS $f$
SELECT V."Allow_Indicator", A."Analysis_Date", V."Cached_Indicator", V."Deprecated_Indicator", V."DeprecationReason_Text", A."Detail_Text", V."Download_Count", V."Feed_Id", V."Feed_Name",
       V."FeedType_Name", V."LastDownloaded_Date", V."Listed_Indicator", V."Package_Name", V."Package_Version", V."PackageGroup_Name", V."PackageName_Id", V."PackageType_Name",
       V."PackageVersion_Id", V."Qualifier_Text", A."Result_Code"
  FROM "FeedPackageVersions_Extended" V JOIN "FeedPackageVersionAnalyses" A ON A."Feed_Id" = V."Feed_Id" AND A."PackageVersion_Id" = V."PackageVersion_Id"
 WHERE ("@FeedIds_Csv" IS NULL OR V."Feed_Id"::text = ANY (string_to_array(replace("@FeedIds_Csv", ' ', ''), ',')))
   AND ("@Result_Code" IS NULL OR A."Result_Code" = "@Result_Code")
   AND ("@SinceDays_Count" IS NULL OR A."Analysis_Date" >= now() - make_interval(days => "@SinceDays_Count"))
 ORDER BY A."Analysis_Date" DESC
 LIMIT "@Row_Count"
$f$;

CREATE OR REPLACE FUNCTION "FeedPackageVersions_GetEdgeNodeData"("@Feed_Id" integer) RETURNS TABLE("Download_Count" bigint, "Feed_Id" integer, "LastDownloaded_Date" timestamptz, "Package_Name" varchar, "Package_Version" varchar, "PackageGroup_Name" varchar, "Qualifier_Text" varchar)
LANGUAGE sql AS $f$
SELECT "Download_Count", "Feed_Id", "LastDownloaded_Date", "Package_Name", "Package_Version", "PackageGroup_Name", "Qualifier_Text"
  FROM "FeedPackageVersions_Extended" WHERE "Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE PROCEDURE "FeedPackages_DeletePackage"("@Feed_Id" integer, "@PackageName_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "FeedPackages" WHERE "Feed_Id" = "@Feed_Id" AND "PackageName_Id" = "@PackageName_Id"
$f$;

CREATE OR REPLACE FUNCTION "FeedPackages_GetOrphaned"("@Feed_Id" integer) RETURNS TABLE("Feed_Id" integer, "Package_Name" varchar, "PackageGroup_Name" varchar, "PackageName_Id" integer, "PackageType_Name" varchar)
LANGUAGE sql AS $f$
SELECT FP."Feed_Id", PN."Package_Name", PN."PackageGroup_Name", FP."PackageName_Id", PN."PackageType_Name"
  FROM "FeedPackages" FP JOIN "PackageNameIds" PN ON PN."PackageName_Id" = FP."PackageName_Id"
 WHERE FP."Feed_Id" = "@Feed_Id"
   AND NOT EXISTS (SELECT 1 FROM "FeedPackageVersions" FPV JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = FPV."PackageVersion_Id"
                    WHERE FPV."Feed_Id" = FP."Feed_Id" AND PV."PackageName_Id" = FP."PackageName_Id")
$f$;

CREATE OR REPLACE PROCEDURE "FeedPackages_SetLatestVersions"("@Feed_Id" integer, "@PackageName_Id" integer, "@Latest_Package_Version" varchar, "@LatestStable_Package_Version" varchar)
LANGUAGE sql AS $f$
INSERT INTO "FeedPackages" ("Feed_Id", "PackageName_Id", "Latest_Package_Version", "LatestStable_Package_Version", "Total_Download_Count")
VALUES ("@Feed_Id", "@PackageName_Id", COALESCE("@Latest_Package_Version", "@LatestStable_Package_Version", ''), "@LatestStable_Package_Version", 0)
ON CONFLICT ("Feed_Id", "PackageName_Id") DO UPDATE SET "Latest_Package_Version" = EXCLUDED."Latest_Package_Version", "LatestStable_Package_Version" = EXCLUDED."LatestStable_Package_Version"
$f$;

CREATE OR REPLACE PROCEDURE "FeedPackages_UpdatePackageData"("@Feed_Id" integer, "@Packages_Table" jsonb, "@DeleteMissing_Indicator" boolean)
LANGUAGE sql AS $f$
INSERT INTO "FeedPackages" ("Feed_Id", "PackageName_Id", "Latest_Package_Version", "LatestStable_Package_Version", "Total_Download_Count")
SELECT "@Feed_Id", P."PackageName_Id", COALESCE(P."Latest_Package_Version", P."LatestStable_Package_Version", ''), P."LatestStable_Package_Version", COALESCE(P."Total_Download_Count", 0)
  FROM jsonb_to_recordset("@Packages_Table") AS P("PackageName_Id" int, "Total_Download_Count" bigint, "Latest_Package_Version" text, "LatestStable_Package_Version" text)
ON CONFLICT ("Feed_Id", "PackageName_Id") DO UPDATE SET "Latest_Package_Version" = EXCLUDED."Latest_Package_Version",
       "LatestStable_Package_Version" = EXCLUDED."LatestStable_Package_Version", "Total_Download_Count" = EXCLUDED."Total_Download_Count";
DELETE FROM "FeedPackages" FP WHERE COALESCE("@DeleteMissing_Indicator", FALSE) AND FP."Feed_Id" = "@Feed_Id"
   AND FP."PackageName_Id" NOT IN (SELECT (E->>'PackageName_Id')::int FROM jsonb_array_elements(COALESCE("@Packages_Table", '[]')) E);
$f$;

CREATE OR REPLACE PROCEDURE "Packages_RecordPackageDelete"("@Feed_Id" integer, "@Group_Name" bytea, "@Package_Name" bytea, "@Version_Text" bytea, "@File_Type" bytea, "@DeletedOn_Date" timestamptz)
LANGUAGE sql AS $f$
INSERT INTO "DeletedPackages" ("Feed_Id", "Group_Name", "Package_Name", "Version_Text", "File_Type", "DeletedOn_Date")
VALUES ("@Feed_Id", COALESCE("@Group_Name", ''::bytea), "@Package_Name", COALESCE("@Version_Text", ''::bytea), COALESCE("@File_Type", ''::bytea), COALESCE("@DeletedOn_Date", now()))
$f$;

CREATE OR REPLACE FUNCTION "Packages_GetDeletedPackages"("@Feed_Id" integer, "@Since_Date" timestamptz) RETURNS SETOF "DeletedPackages"
LANGUAGE sql AS $f$
SELECT * FROM "DeletedPackages" WHERE "Feed_Id" = "@Feed_Id" AND ("@Since_Date" IS NULL OR "DeletedOn_Date" >= "@Since_Date") ORDER BY "DeletedOn_Date"
$f$;

CREATE OR REPLACE FUNCTION "Packages_GetDeletedPackages23"("@Feed_Id" integer) RETURNS TABLE("MD5" bytea, "SHA1" bytea, "SHA256" bytea, "SHA512" bytea, "Feed_Id" integer, "File_Type" varchar, "Group_Name" varchar, "Package_Hash" bytea, "Package_Name" varchar, "Updated_Date" timestamptz, "Version_Text" varchar)
LANGUAGE sql AS $f$
SELECT NULL::bytea, NULL::bytea, NULL::bytea, NULL::bytea, D."Feed_Id", COALESCE(PV."Qualifier_Text", '')::varchar, COALESCE(PN."PackageGroup_Name", '')::varchar, ''::bytea,
       PN."Package_Name", D."DeletedOn_Date", PV."Package_Version"
  FROM "DeletedPackages23" D JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = D."PackageVersion_Id" JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id"
 WHERE D."Feed_Id" = "@Feed_Id" ORDER BY D."DeletedOn_Date"
$f$;

CREATE OR REPLACE FUNCTION "Packages_GetDeletedPackageCount"("@Feed_Id" integer, "@UseOldTable_Indicator" boolean, INOUT "@Delete_Count" integer)
LANGUAGE sql AS $f$
SELECT CASE WHEN COALESCE("@UseOldTable_Indicator", FALSE) THEN (SELECT count(*) FROM "DeletedPackages" WHERE "Feed_Id" = "@Feed_Id")
            ELSE (SELECT count(*) FROM "DeletedPackages23" WHERE "Feed_Id" = "@Feed_Id") END::int
$f$;

CREATE OR REPLACE PROCEDURE "Packages_PurgeDeleteRecords"("@Feed_Id" integer, "@Before_Date" timestamptz, "@UseOldTable_Indicator" boolean)
LANGUAGE sql AS $f$
DELETE FROM "DeletedPackages" WHERE COALESCE("@UseOldTable_Indicator", FALSE) AND ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND "DeletedOn_Date" < COALESCE("@Before_Date", now());
DELETE FROM "DeletedPackages23" WHERE NOT COALESCE("@UseOldTable_Indicator", FALSE) AND ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND "DeletedOn_Date" < COALESCE("@Before_Date", now());
$f$;

CREATE OR REPLACE FUNCTION "Packages_RecordPackageDeployment"("@Feed_Id" integer, "@Package_Name" varchar, "@Group_Name" varchar, "@Version_Text" varchar, "@Application_Name" varchar, "@Url_Text" varchar, "@DeploymentTarget_Name" varchar, "@Deployment_Date" timestamptz, "@DeployedBy_User_Name" varchar, "@Description_Text" text, INOUT "@PackageDeployment_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "PackageDeployments" ("Feed_Id", "Package_Name", "Group_Name", "Version_Text", "Application_Name", "Url_Text", "DeploymentTarget_Name", "Deployment_Date", "DeployedBy_User_Name", "Description_Text")
VALUES ("@Feed_Id", "@Package_Name", "@Group_Name", "@Version_Text", "@Application_Name", "@Url_Text", "@DeploymentTarget_Name", COALESCE("@Deployment_Date", now()),
        COALESCE("@DeployedBy_User_Name", "Session_GetUserName"()), "@Description_Text")
RETURNING "PackageDeployment_Id"
$f$;

CREATE OR REPLACE FUNCTION "Packages_GetPackageDeployments"("@Feed_Id" integer, "@Package_Name" varchar, "@Group_Name" varchar, "@Version_Text" varchar) RETURNS SETOF "PackageDeployments"
LANGUAGE sql AS $f$
SELECT * FROM "PackageDeployments"
 WHERE "Feed_Id" = "@Feed_Id" AND lower("Package_Name") = lower("@Package_Name") AND lower(COALESCE("Group_Name", '')) = lower(COALESCE("@Group_Name", ''))
   AND ("@Version_Text" IS NULL OR "Version_Text" = "@Version_Text")
 ORDER BY "Deployment_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "Packages_RecordPackagePromotion"("@Package_Name" varchar, "@Version_Text" varchar, "@Group_Name" varchar, "@From_Feed_Name" varchar, "@To_Feed_Name" varchar, "@PromotedBy_User_Name" varchar, "@Comments_Text" text, "@New_Version_Text" varchar, INOUT "@PackagePromotion_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "PackagePromotions" ("Package_Name", "Version_Text", "Group_Name", "From_Feed_Id", "To_Feed_Id", "PromotedBy_User_Name", "Comments_Text", "New_Version_Text", "Promoted_Date")
SELECT "@Package_Name", "@Version_Text", "@Group_Name", FF."Feed_Id", TF."Feed_Id", COALESCE("@PromotedBy_User_Name", "Session_GetUserName"()), "@Comments_Text", "@New_Version_Text", now()
  FROM "Feeds" FF, "Feeds" TF WHERE lower(FF."Feed_Name") = lower("@From_Feed_Name") AND lower(TF."Feed_Name") = lower("@To_Feed_Name")
RETURNING "PackagePromotion_Id"
$f$;

CREATE OR REPLACE FUNCTION "Packages_GetPackagePromotions"("@Package_Name" varchar, "@Group_Name" varchar, "@From_Feed_Name" varchar, "@To_Feed_Name" varchar, "@Version_Text" varchar) RETURNS SETOF "PackagePromotions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "PackagePromotions_Extended"
 WHERE ("@Package_Name" IS NULL OR lower("Package_Name") = lower("@Package_Name"))
   AND ("@Group_Name" IS NULL OR lower(COALESCE("Group_Name", '')) = lower("@Group_Name"))
   AND ("@From_Feed_Name" IS NULL OR lower("From_Feed_Name") = lower("@From_Feed_Name"))
   AND ("@To_Feed_Name" IS NULL OR lower("To_Feed_Name") = lower("@To_Feed_Name"))
   AND ("@Version_Text" IS NULL OR "Version_Text" = "@Version_Text")
 ORDER BY "Promoted_Date" DESC
$f$;

CREATE OR REPLACE PROCEDURE "PackageDownloads_AddDownload"("@Feed_Name" varchar, "@Package_Id" varchar, "@Version_Text" varchar, "@User_Name" varchar, "@IP_Address" varchar, "@UserAgent_Name" varchar)
LANGUAGE sql AS $f$
INSERT INTO "PackageDownloads" ("Feed_Name", "Package_Id", "Version_Text", "User_Name", "IP_Address", "UserAgent_Name", "Download_Date")
VALUES ("@Feed_Name", "@Package_Id", "@Version_Text", COALESCE("@User_Name", ''), COALESCE("@IP_Address", ''), COALESCE("@UserAgent_Name", ''), now())
$f$;

CREATE OR REPLACE FUNCTION "PackageDownloads_GetDownloads"("@Feed_Name" varchar, "@Package_Id" varchar, "@Version_Text" varchar, "@Downloads_Count" integer) RETURNS SETOF "PackageDownloads"
LANGUAGE sql AS $f$
SELECT * FROM "PackageDownloads"
 WHERE lower("Feed_Name") = lower("@Feed_Name") AND ("@Package_Id" IS NULL OR lower("Package_Id") = lower("@Package_Id")) AND ("@Version_Text" IS NULL OR "Version_Text" = "@Version_Text")
 ORDER BY "Download_Date" DESC
 LIMIT "@Downloads_Count"
$f$;

CREATE OR REPLACE PROCEDURE "PackageDownloads_DeleteFakeDownloads"("@Feed_Name" varchar, "@Package_Id" varchar, "@Version_Text" varchar)
LANGUAGE sql AS $f$
DELETE FROM "PackageDownloads" WHERE lower("Feed_Name") = lower("@Feed_Name") AND lower("Package_Id") = lower("@Package_Id") AND ("@Version_Text" IS NULL OR "Version_Text" = "@Version_Text")
$f$;

CREATE OR REPLACE FUNCTION "FeedRetentionRules_CreateOrUpdateRule"("@Feed_Id" integer, "@FeedRetention_Configuration" xml, "@Active_Indicator" boolean, INOUT "@Sequence_Number" integer)
LANGUAGE sql AS $f$
INSERT INTO "FeedRetentionRules23" ("Feed_Id", "Sequence_Number", "FeedRetention_Configuration", "Active_Indicator", "ModifiedBy_User_Name", "ModifiedOn_Date")
SELECT "@Feed_Id", COALESCE("@Sequence_Number", (SELECT COALESCE(max("Sequence_Number"), 0) + 1 FROM "FeedRetentionRules23" WHERE "Feed_Id" = "@Feed_Id")),
       "@FeedRetention_Configuration", COALESCE("@Active_Indicator", TRUE), "Session_GetUserName"(), now()
ON CONFLICT ("Feed_Id", "Sequence_Number") DO UPDATE SET "FeedRetention_Configuration" = EXCLUDED."FeedRetention_Configuration", "Active_Indicator" = EXCLUDED."Active_Indicator",
       "ModifiedBy_User_Name" = EXCLUDED."ModifiedBy_User_Name", "ModifiedOn_Date" = EXCLUDED."ModifiedOn_Date"
RETURNING "Sequence_Number"
$f$;

CREATE OR REPLACE PROCEDURE "FeedRetentionRules_DeleteRule"("@Feed_Id" integer, "@Sequence_Number" integer)
LANGUAGE sql AS $f$
DELETE FROM "FeedRetentionRules23" WHERE "Feed_Id" = "@Feed_Id" AND "Sequence_Number" = "@Sequence_Number"
$f$;

CREATE OR REPLACE FUNCTION "FeedRetentionRules_GetRules"("@Feed_Id" integer) RETURNS SETOF "FeedRetentionRules_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "FeedRetentionRules_Extended" WHERE "@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id" ORDER BY "Feed_Id", "Sequence_Number"
$f$;

CREATE OR REPLACE PROCEDURE "FeedRetentionRules_ResequenceRule"("@Feed_Id" integer, "@First_Sequence_Number" integer, "@Second_Sequence_Number" integer)
LANGUAGE sql AS $f$
UPDATE "FeedRetentionRules23" SET "Sequence_Number" = -"Sequence_Number" WHERE "Feed_Id" = "@Feed_Id" AND "Sequence_Number" IN ("@First_Sequence_Number", "@Second_Sequence_Number");
UPDATE "FeedRetentionRules23" SET "Sequence_Number" = CASE WHEN "Sequence_Number" = -"@First_Sequence_Number" THEN "@Second_Sequence_Number" ELSE "@First_Sequence_Number" END
 WHERE "Feed_Id" = "@Feed_Id" AND "Sequence_Number" IN (-"@First_Sequence_Number", -"@Second_Sequence_Number");
$f$;

CREATE OR REPLACE PROCEDURE "FeedRetentionRules_SetLastDeletedExecution"("@Feed_Id" integer, "@Sequence_Number" integer, "@LastDeleted_Execution_Id" integer, "@LastDeleted_Count" integer)
LANGUAGE sql AS $f$
UPDATE "FeedRetentionRules23" SET "LastDeleted_Execution_Id" = "@LastDeleted_Execution_Id", "LastDeleted_Count" = "@LastDeleted_Count", "LastDeleted_Date" = now()
 WHERE "Feed_Id" = "@Feed_Id" AND "Sequence_Number" = "@Sequence_Number"
$f$;

CREATE OR REPLACE FUNCTION "FeedReplications_CreateOrUpdateReplication"("@FeedReplication_Configuration" xml, "@Draft_Indicator" boolean, INOUT "@FeedReplication_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "FeedReplications" ("FeedReplication_Id", "FeedReplication_Configuration", "Draft_Indicator", "ModifiedBy_User", "ModifiedOn_Date")
VALUES (COALESCE("@FeedReplication_Id", nextval(pg_get_serial_sequence('"FeedReplications"', 'FeedReplication_Id'))), "@FeedReplication_Configuration", COALESCE("@Draft_Indicator", FALSE), "Session_GetUserName"(), now())
ON CONFLICT ("FeedReplication_Id") DO UPDATE SET "FeedReplication_Configuration" = EXCLUDED."FeedReplication_Configuration", "Draft_Indicator" = EXCLUDED."Draft_Indicator",
       "ModifiedBy_User" = EXCLUDED."ModifiedBy_User", "ModifiedOn_Date" = EXCLUDED."ModifiedOn_Date"
RETURNING "FeedReplication_Id"
$f$;

CREATE OR REPLACE PROCEDURE "FeedReplications_DeleteReplication"("@FeedReplication_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "FeedReplications" WHERE "FeedReplication_Id" = "@FeedReplication_Id"
$f$;

CREATE OR REPLACE FUNCTION "FeedReplications_GetReplication"("@FeedReplication_Id" integer) RETURNS SETOF "FeedReplications"
LANGUAGE sql AS $f$
SELECT * FROM "FeedReplications" WHERE "FeedReplication_Id" = "@FeedReplication_Id"
$f$;

CREATE OR REPLACE FUNCTION "FeedReplications_GetReplications"() RETURNS SETOF "FeedReplications"
LANGUAGE sql AS $f$
SELECT * FROM "FeedReplications" WHERE NOT "Draft_Indicator" ORDER BY "FeedReplication_Id"
$f$;

CREATE OR REPLACE PROCEDURE "FeedReplications_PurgeDrafts"("@Before_Date" timestamptz)
LANGUAGE sql AS $f$
DELETE FROM "FeedReplications" WHERE "Draft_Indicator" AND "ModifiedOn_Date" < COALESCE("@Before_Date", now())
$f$;

CREATE OR REPLACE PROCEDURE "FeedReplications_SetLastRunDate"("@FeedReplication_Id" integer)
LANGUAGE sql AS $f$
UPDATE "FeedReplications" SET "LastRun_Date" = now() WHERE "FeedReplication_Id" = "@FeedReplication_Id"
$f$;

CREATE OR REPLACE FUNCTION "DashboardFeeds_GetWithCombinedBlobStorage"() RETURNS SETOF "DashboardFeeds"
LANGUAGE sql AS $f$
SELECT * FROM "DashboardFeeds" ORDER BY "Feed_Name"
$f$;

CREATE OR REPLACE FUNCTION "Dashboards_GetLargestPackages"("@Feed_Id" integer, "@Max_Count" integer) RETURNS TABLE("Feed_Id" integer, "Group_Id" text, "Latest_Version" varchar, "Package_Id" varchar, "Package_Name" varchar, "Total_Downloads" bigint, "Total_Size" bigint)
LANGUAGE sql AS $f$
SELECT V."Feed_Id", V."PackageGroup_Name", FP."Latest_Package_Version", V."Package_Name", V."Package_Name", sum(V."Download_Count")::bigint, sum(V."Package_Size")::bigint
  FROM "FeedPackageVersions_Extended" V JOIN "FeedPackages" FP ON FP."Feed_Id" = V."Feed_Id" AND FP."PackageName_Id" = V."PackageName_Id"
 WHERE "@Feed_Id" IS NULL OR V."Feed_Id" = "@Feed_Id"
 GROUP BY V."Feed_Id", V."PackageGroup_Name", FP."Latest_Package_Version", V."Package_Name"
 ORDER BY 7 DESC
 LIMIT "@Max_Count"
$f$;
