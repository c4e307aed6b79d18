-- 0030-Security.sql: generated layout, plain SQL. Objects are named and typed as src/Data/PostgresDatabaseContext.cs calls them.

-- Users, groups, roles, tasks, privileges, user directories, API keys, notifiers, licensing
-- violations, custom languages, container scanners, package usage, replication clients.

CREATE VIEW "Privileges_Extended" AS
SELECT
       P."Feed_Id",
       F."Feed_Name",
       P."FeedGroup_Id",
       G."FeedGroup_Name",
       P."Principal_Name",
       P."PrincipalType_Code",
       P."Privilege_Id",
       P."PrivilegeType_Code",
       P."Role_Id",
       R."Role_Name"
  FROM "Privileges" P
       JOIN "Roles" R ON R."Role_Id" = P."Role_Id"
       LEFT JOIN "Feeds" F ON F."Feed_Id" = P."Feed_Id"
       LEFT JOIN "FeedGroups" G ON G."FeedGroup_Id" = P."FeedGroup_Id";

CREATE VIEW "RoleTasks_Extended" AS
SELECT
       R."Role_Description",
       RT."Role_Id",
       R."Role_Name",
       RT."Task_Id",
       T."Task_Name"
  FROM "RoleTasks" RT
       JOIN "Roles" R ON R."Role_Id" = RT."Role_Id"
       JOIN "Tasks" T ON T."Task_Id" = RT."Task_Id";

CREATE VIEW "Notifiers_Extended" AS
SELECT
       N."Active_Indicator",
       N."CreatedBy_User_Name",
       N."CreatedOn_Date",
       N."Feed_Id",
       F."Feed_Name",
       F."FeedType_Name",
       D."Details_Bytes" AS "Last_Details_Bytes",
       D."Dispatch_Date" AS "Last_Dispatch_Date",
       D."NotifierDispatch_Id" AS "Last_Dispatch_Id",
       D."Result_Code" AS "Last_Result_Code",
       N."ModifiedBy_User_Name",
       N."ModifiedOn_Date",
       N."Notifier_Configuration",
       N."Notifier_Id"
  FROM "Notifiers" N
       LEFT JOIN "Feeds" F ON F."Feed_Id" = N."Feed_Id"
       LEFT JOIN LATERAL (SELECT * FROM "NotifierDispatches" D WHERE D."Notifier_Id" = N."Notifier_Id" ORDER BY D."NotifierDispatch_Id" DESC LIMIT 1) D ON TRUE;

CREATE VIEW "AlreFenLicensingViolations_Extended" AS
SELECT
       V."ConnectedFrom_IP",
       V."ConnectedFrom_UserAgent",
       V."ConnectedTo_Url",
       V."Connector_Id",
       C."Connector_Name",
       V."Feed_Id",
       F."Feed_Name",
       V."LastModified_Date",
       V."Violation_Count",
       V."Violation_Id"
  FROM "AlreFenLicensingViolations" V
       JOIN "Feeds" F ON F."Feed_Id" = V."Feed_Id"
       LEFT JOIN "Connectors" C ON C."Connector_Id" = V."Connector_Id";

CREATE VIEW "PackageUsage_Extended" AS
SELECT
       U."Details_Url",
       U."Installed_Date",
       PN."Package_Name",
       PV."Package_Version",
       U."PackageContainerScanner_Id",
       PN."PackageGroup_Name",
       PV."PackageName_Id",
       U."PackageStatus_Code",
       PN."PackageType_Name",
       U."PackageUsage_Id",
       U."PackageVersion_Id",
       PV."Qualifier_Text",
       U."Removed_Date",
       U."Server_Name",
       U."Updated_Date"
  FROM "PackageUsage23" U
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = U."PackageVersion_Id"
       JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id";

CREATE VIEW "EdgeNodePackageVersionStats_Extended" AS
SELECT
       RC."Client_Name",
       S."Download_Count",
       RC."Feed_Id",
       RC."InstanceCategory_Name",
       RC."InstanceSubcategory_Name",
       RC."IPAddress_Text",
       S."LastDownloaded_Date",
       S."PackageVersion_Id",
       S."ReplicationClient_Id"
  FROM "EdgeNodePackageVersionStats" S
       JOIN "ReplicationClients" RC ON RC."ReplicationClient_Id" = S."ReplicationClient_Id";

CREATE OR REPLACE PROCEDURE "Users_CreateOrUpdateUser"("@User_Name" varchar, "@Display_Name" varchar, "@Email_Address" varchar, "@Groups_Xml" xml)
LANGUAGE sql AS $f$
INSERT INTO "Users" ("User_Name", "Display_Name", "Email_Address") VALUES ("@User_Name", COALESCE("@Display_Name", "@User_Name"), "@Email_Address")
ON CONFLICT ("User_Name") DO UPDATE SET "Display_Name" = COALESCE("@Display_Name", "Users"."Display_Name"), "Email_Address" = COALESCE("@Email_Address", "Users"."Email_Address");
DELETE FROM "UserGroups" WHERE "@Groups_Xml" IS NOT NULL AND "User_Name" = "@User_Name";
INSERT INTO "Groups" ("Group_Name") SELECT G::text FROM unnest(xpath('/groups/group/text()', "@Groups_Xml")) G ON CONFLICT DO NOTHING;
INSERT INTO "UserGroups" ("User_Name", "Group_Name") SELECT "@User_Name", G::text FROM unnest(xpath('/groups/group/text()', "@Groups_Xml")) G ON CONFLICT DO NOTHING;
$f$;

CREATE OR REPLACE PROCEDURE "Users_DeleteUser"("@User_Name" varchar)
LANGUAGE sql AS $f$
DELETE FROM "Users" WHERE "User_Name" = "@User_Name"
$f$;

CREATE OR REPLACE PROCEDURE "Users_CreateGroup"("@Group_Name" varchar)
LANGUAGE sql AS $f$
INSERT INTO "Groups" ("Group_Name") VALUES ("@Group_Name") ON CONFLICT DO NOTHING
$f$;

CREATE OR REPLACE PROCEDURE "Users_DeleteGroup"("@Group_Name" varchar)
LANGUAGE sql AS $f$
DELETE FROM "UserGroups" WHERE "Group_Name" = "@Group_Name";
DELETE FROM "Groups" WHERE "Group_Name" = "@Group_Name";
$f$;

CREATE OR REPLACE FUNCTION "Users_GetGroups"() RETURNS SETOF "Groups"
LANGUAGE sql AS $f$
SELECT * FROM "Groups" ORDER BY "Group_Name"
$f$;

CREATE OR REPLACE FUNCTION "Users_GetUserGroups"("@User_Name" varchar) RETURNS SETOF "UserGroups"
LANGUAGE sql AS $f$
SELECT * FROM "UserGroups" WHERE "@User_Name" IS NULL OR lower("User_Name") = lower("@User_Name") ORDER BY "User_Name", "Group_Name"
$f$;

CREATE OR REPLACE FUNCTION "Users_GetUsers"("@User_Name" varchar) RETURNS SETOF "Users"
LANGUAGE sql AS $f$
SELECT * FROM "Users" WHERE "@User_Name" IS NULL OR lower("User_Name") = lower("@User_Name") ORDER BY "User_Name"
$f$;

CREATE OR REPLACE FUNCTION "Users_GetUsersInGroup"("@Group_Name" varchar) RETURNS SETOF "Users"
LANGUAGE sql AS $f$
SELECT U.* FROM "Users" U JOIN "UserGroups" UG ON UG."User_Name" = U."User_Name" WHERE lower(UG."Group_Name") = lower("@Group_Name") ORDER BY U."User_Name"
$f$;

CREATE OR REPLACE PROCEDURE "Users_SetPassword"("@User_Name" varchar, "@Password_Bytes" bytea, "@Salt_Bytes" bytea)
LANGUAGE sql AS $f$
UPDATE "Users" SET "Password_Bytes" = "@Password_Bytes", "Salt_Bytes" = "@Salt_Bytes" WHERE "User_Name" = "@User_Name"
$f$;

CREATE OR REPLACE FUNCTION "Security_CreateOrUpdateRole"(INOUT "@Role_Id" integer, "@Role_Name" varchar, "@Role_Description" text, "@Tasks_Csv" text)
LANGUAGE sql AS $f$
INSERT INTO "Roles" ("Role_Id", "Role_Name", "Role_Description", "FeedScopable_Indicator")
VALUES (COALESCE("@Role_Id", nextval(pg_get_serial_sequence('"Roles"', 'Role_Id'))), "@Role_Name", "@Role_Description", TRUE)
ON CONFLICT ("Role_Id") DO UPDATE SET "Role_Name" = EXCLUDED."Role_Name", "Role_Description" = EXCLUDED."Role_Description";
DELETE FROM "RoleTasks" WHERE "Role_Id" = COALESCE("@Role_Id", currval(pg_get_serial_sequence('"Roles"', 'Role_Id')));
INSERT INTO "RoleTasks" ("Role_Id", "Task_Id")
SELECT R."Role_Id", T."Task_Id" FROM "Roles" R, "Tasks" T
 WHERE R."Role_Name" = "@Role_Name" AND T."Task_Id"::text = ANY (string_to_array(replace(COALESCE("@Tasks_Csv", ''), ' ', ''), ','));
UPDATE "Roles" R SET "FeedScopable_Indicator" = NOT EXISTS (SELECT 1 FROM "RoleTasks" RT JOIN "Tasks" T ON T."Task_Id" = RT."Task_Id" WHERE RT."Role_Id" = R."Role_Id" AND NOT T."Feed_Scopeable_Indicator")
 WHERE R."Role_Name" = "@Role_Name";
SELECT "Role_Id" FROM "Roles" WHERE "Role_Name" = "@Role_Name"
$f$;

CREATE OR REPLACE PROCEDURE "Security_DeleteRole"("@Role_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "Roles" WHERE "Role_Id" = "@Role_Id"
$f$;

CREATE OR REPLACE FUNCTION "Security_GetRoles"("@Role_Id" integer) RETURNS SETOF "Roles"
LANGUAGE sql AS $f$
SELECT * FROM "Roles" WHERE "@Role_Id" IS NULL OR "Role_Id" = "@Role_Id" ORDER BY "Role_Name"
$f$;

CREATE OR REPLACE FUNCTION "Security_GetRoleTasks"("@Role_Id" integer) RETURNS SETOF "RoleTasks_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "RoleTasks_Extended" WHERE "@Role_Id" IS NULL OR "Role_Id" = "@Role_Id" ORDER BY "Role_Name", "Task_Name"
$f$;

CREATE OR REPLACE FUNCTION "Security_GetTasks"() RETURNS SETOF "Tasks"
LANGUAGE sql AS $f$
SELECT * FROM "Tasks" ORDER BY "Task_Name"
$f$;

CREATE OR REPLACE FUNCTION "Security_AddPrivilege"(INOUT "@Privilege_Id" integer, "@Principal_Name" varchar, "@PrincipalType_Code" char, "@Role_Id" integer, "@Feed_Id" integer, "@FeedGroup_Id" integer, "@PrivilegeType_Code" char)
LANGUAGE sql AS $f$
INSERT INTO "Privileges" ("Principal_Name", "PrincipalType_Code", "Role_Id", "Feed_Id", "FeedGroup_Id", "PrivilegeType_Code")
VALUES ("@Principal_Name", "@PrincipalType_Code", "@Role_Id", "@Feed_Id", "@FeedGroup_Id", "@PrivilegeType_Code")
RETURNING "Privilege_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Security_RemovePrivilege"("@Privilege_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "Privileges" WHERE "Privilege_Id" = "@Privilege_Id"
$f$;

CREATE OR REPLACE FUNCTION "Security_GetPrivileges"("@PrincipalType_Code" char) RETURNS SETOF "Privileges_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "Privileges_Extended" WHERE "@PrincipalType_Code" IS NULL OR "PrincipalType_Code" = "@PrincipalType_Code" ORDER BY "Principal_Name"
$f$;

CREATE OR REPLACE FUNCTION "UserDirectories_CreateOrUpdateDirectory"("@UserDirectory_Name" varchar, "@UserDirectory_Configuration" xml, "@Enabled_Indicator" boolean, INOUT "@UserDirectory_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "UserDirectories" ("UserDirectory_Id", "UserDirectory_Name", "UserDirectory_Configuration", "Enabled_Indicator")
VALUES (COALESCE("@UserDirectory_Id", nextval(pg_get_serial_sequence('"UserDirectories"', 'UserDirectory_Id'))), "@UserDirectory_Name", "@UserDirectory_Configuration", COALESCE("@Enabled_Indicator", TRUE))
ON CONFLICT ("UserDirectory_Id") DO UPDATE SET "UserDirectory_Name" = EXCLUDED."UserDirectory_Name", "UserDirectory_Configuration" = EXCLUDED."UserDirectory_Configuration",
       "Enabled_Indicator" = EXCLUDED."Enabled_Indicator"
RETURNING "UserDirectory_Id"
$f$;

CREATE OR REPLACE PROCEDURE "UserDirectories_DeleteDirectory"("@UserDirectory_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "UserDirectories" WHERE "UserDirectory_Id" = "@UserDirectory_Id"
$f$;

CREATE OR REPLACE FUNCTION "UserDirectories_GetDirectories"() RETURNS SETOF "UserDirectories"
LANGUAGE sql AS $f$
SELECT * FROM "UserDirectories" ORDER BY "UserDirectory_Id"
$f$;

CREATE OR REPLACE PROCEDURE "UserDirectories_SetEnabled"("@UserDirectory_Id" integer, "@Enabled_Indicator" boolean)
LANGUAGE sql AS $f$
UPDATE "UserDirectories" SET "Enabled_Indicator" = "@Enabled_Indicator" WHERE "UserDirectory_Id" = "@UserDirectory_Id"
$f$;

CREATE OR REPLACE FUNCTION "ApiKeys_CreateOrUpdateApiKey"("@ApiKey_Text" varchar, "@ApiKey_Description" text, "@ApiKey_Configuration" xml, "@ApiKey_Name" varchar, "@ApiKeyTasks_Table" jsonb, "@Expiration_Date" timestamptz, "@ApiKey_Bytes" bytea, INOUT "@ApiKey_Id" integer)
LANGUAGE plpgsql AS $f$
DECLARE new_id integer;
BEGIN
    INSERT INTO "ApiKeys" ("ApiKey_Id", "ApiKey_Text", "ApiKey_Description", "ApiKey_Configuration", "ApiKey_Name", "Expiration_Date", "ApiKey_Bytes")
    VALUES (COALESCE("@ApiKey_Id", nextval(pg_get_serial_sequence('"ApiKeys"', 'ApiKey_Id'))), "@ApiKey_Text", "@ApiKey_Description", "@ApiKey_Configuration", "@ApiKey_Name", "@Expiration_Date", "@ApiKey_Bytes")
    ON CONFLICT ("ApiKey_Id") DO UPDATE SET "ApiKey_Text" = COALESCE(EXCLUDED."ApiKey_Text", "ApiKeys"."ApiKey_Text"), "ApiKey_Description" = EXCLUDED."ApiKey_Description",
           "ApiKey_Configuration" = EXCLUDED."ApiKey_Configuration", "ApiKey_Name" = EXCLUDED."ApiKey_Name", "Expiration_Date" = EXCLUDED."Expiration_Date",
           "ApiKey_Bytes" = COALESCE(EXCLUDED."ApiKey_Bytes", "ApiKeys"."ApiKey_Bytes")
    RETURNING "ApiKey_Id" INTO new_id;
    DELETE FROM "ApiKeyTasks" WHERE "ApiKey_Id" = new_id;
    INSERT INTO "ApiKeyTasks" ("ApiKey_Id", "Feed_Id", "FeedGroup_Id", "Task_Id")
    SELECT new_id, T."Feed_Id", T."FeedGroup_Id", T."Task_Id" FROM jsonb_to_recordset(COALESCE("@ApiKeyTasks_Table", '[]')) AS T("Feed_Id" int, "FeedGroup_Id" int, "Task_Id" int);
    "@ApiKey_Id" := new_id;
END
$f$;

CREATE OR REPLACE PROCEDURE "ApiKeys_DeleteApiKey"("@ApiKey_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "ApiKeys" WHERE "ApiKey_Id" = "@ApiKey_Id"
$f$;

CREATE OR REPLACE FUNCTION "ApiKeys_GetApiKey"("@ApiKey_Id" integer) RETURNS SETOF "ApiKeys"
LANGUAGE sql AS $f$
SELECT * FROM "ApiKeys" WHERE "ApiKey_Id" = "@ApiKey_Id"
$f$;

CREATE OR REPLACE FUNCTION "ApiKeys_GetApiKeyByKey"("@ApiKey_Text" varchar, "@ApiKey_Bytes" bytea) RETURNS SETOF "ApiKeys"
LANGUAGE sql AS $f$
SELECT * FROM "ApiKeys" WHERE ("@ApiKey_Text" IS NOT NULL AND "ApiKey_Text" = "@ApiKey_Text") OR ("@ApiKey_Bytes" IS NOT NULL AND "ApiKey_Bytes" = "@ApiKey_Bytes") LIMIT 1
$f$;

CREATE OR REPLACE FUNCTION "ApiKeys_GetApiKeyTasks"("@ApiKey_Id" integer) RETURNS SETOF "ApiKeyTasks"
LANGUAGE sql AS $f$
SELECT * FROM "ApiKeyTasks" WHERE "ApiKey_Id" = "@ApiKey_Id" ORDER BY "ApiKeyTask_Id"
$f$;

CREATE OR REPLACE PROCEDURE "ApiKeys_LogRequest"("@ApiKey_Text" varchar, "@Request_Date" timestamptz, "@Request_Url" text, "@Request_Method" varchar, "@Request_Ip_Address" varchar, "@Response_StatusCode" integer, "@Request_Body" bytea, "@Response_Body" bytea)
LANGUAGE sql AS $f$
UPDATE "ApiKeys" SET "LastUsed_Date" = COALESCE("@Request_Date", now()) WHERE "ApiKey_Text" = "@ApiKey_Text";
INSERT INTO "ApiKeyAccessLogs" ("ApiKey_Text", "Request_Date", "Request_Url", "Request_Method", "Request_Ip_Address", "Response_StatusCode", "Request_Body", "Response_Body")
VALUES ("@ApiKey_Text", COALESCE("@Request_Date", now()), "@Request_Url", "@Request_Method", "@Request_Ip_Address", "@Response_StatusCode", "@Request_Body", "@Response_Body");
$f$;

CREATE OR REPLACE FUNCTION "ApiKeys_GetAccessLog"("@ApiKeyAccessLog_Id" integer) RETURNS SETOF "ApiKeyAccessLogs"
LANGUAGE sql AS $f$
SELECT * FROM "ApiKeyAccessLogs" WHERE "ApiKeyAccessLog_Id" = "@ApiKeyAccessLog_Id"
$f$;

CREATE OR REPLACE FUNCTION "ApiKeys_GetAccessLogs"("@ApiKey_Id" integer, "@Log_Count" integer) RETURNS SETOF "ApiKeyAccessLogs"
LANGUAGE sql AS $f$
SELECT L.* FROM "ApiKeyAccessLogs" L
 WHERE "@ApiKey_Id" IS NULL OR L."ApiKey_Text" = (SELECT "ApiKey_Text" FROM "ApiKeys" WHERE "ApiKey_Id" = "@ApiKey_Id")
 ORDER BY L."ApiKeyAccessLog_Id" DESC LIMIT "@Log_Count"
$f$;

CREATE OR REPLACE FUNCTION "Notifiers_CreateOrUpdateNotifier"("@Notifier_Configuration" xml, "@Feed_Id" integer, "@Active_Indicator" boolean, INOUT "@Notifier_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "Notifiers" ("Notifier_Id", "Notifier_Configuration", "Feed_Id", "Active_Indicator", "CreatedBy_User_Name", "CreatedOn_Date", "ModifiedBy_User_Name", "ModifiedOn_Date")
VALUES (COALESCE("@Notifier_Id", nextval(pg_get_serial_sequence('"Notifiers"', 'Notifier_Id'))), "@Notifier_Configuration", "@Feed_Id", COALESCE("@Active_Indicator", TRUE),
        "Session_GetUserName"(), now(), "Session_GetUserName"(), now())
ON CONFLICT ("Notifier_Id") DO UPDATE SET "Notifier_Configuration" = EXCLUDED."Notifier_Configuration", "Feed_Id" = EXCLUDED."Feed_Id", "Active_Indicator" = EXCLUDED."Active_Indicator",
       "ModifiedBy_User_Name" = EXCLUDED."ModifiedBy_User_Name", "ModifiedOn_Date" = EXCLUDED."ModifiedOn_Date"
RETURNING "Notifier_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Notifiers_DeleteNotifier"("@Notifier_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "Notifiers" WHERE "Notifier_Id" = "@Notifier_Id"
$f$;

CREATE OR REPLACE FUNCTION "Notifiers_GetNotifier"("@Notifier_Id" integer) RETURNS SETOF "Notifiers_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "Notifiers_Extended" WHERE "Notifier_Id" = "@Notifier_Id"
$f$;

CREATE OR REPLACE FUNCTION "Notifiers_GetNotifiers"() RETURNS SETOF "Notifiers_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "Notifiers_Extended" ORDER BY "Notifier_Id"
$f$;

CREATE OR REPLACE FUNCTION "Notifiers_AddDispatchResults"("@Notifier_Id" integer, "@Dispatch_Date" timestamptz, "@Result_Code" char, "@Details_Bytes" bytea, INOUT "@NotifierDispatch_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "NotifierDispatches" ("Notifier_Id", "Dispatch_Date", "Result_Code", "Details_Bytes")
VALUES ("@Notifier_Id", COALESCE("@Dispatch_Date", now()), "@Result_Code", "@Details_Bytes")
RETURNING "NotifierDispatch_Id"
$f$;

CREATE OR REPLACE FUNCTION "Notifiers_GetDispatch"("@NotifierDispatch_Id" integer) RETURNS SETOF "NotifierDispatches"
LANGUAGE sql AS $f$
SELECT * FROM "NotifierDispatches" WHERE "NotifierDispatch_Id" = "@NotifierDispatch_Id"
$f$;

CREATE OR REPLACE FUNCTION "Notifiers_GetDispatches"("@Max_Count" integer) RETURNS SETOF "NotifierDispatches"
LANGUAGE sql AS $f$
SELECT * FROM "NotifierDispatches" ORDER BY "NotifierDispatch_Id" DESC LIMIT "@Max_Count"
$f$;

CREATE OR REPLACE PROCEDURE "Notifiers_PurgeOldDispatchResults"("@Max_Count" integer)
LANGUAGE sql AS $f$
DELETE FROM "NotifierDispatches" WHERE "NotifierDispatch_Id" NOT IN (SELECT "NotifierDispatch_Id" FROM "NotifierDispatches" ORDER BY "NotifierDispatch_Id" DESC LIMIT COALESCE("@Max_Count", 1000))
$f$;

CREATE OR REPLACE PROCEDURE "AlreFenLicensingViolations_RecordViolation"("@Feed_Id" integer, "@Connector_Id" integer, "@Lookup_Hash" bytea, "@ConnectedTo_Url" text, "@ConnectedFrom_IP" varchar, "@ConnectedFrom_UserAgent" varchar)
LANGUAGE sql AS $f$
UPDATE "AlreFenLicensingViolations" SET "Violation_Count" = "Violation_Count" + 1, "LastModified_Date" = now(), "ConnectedTo_Url" = "@ConnectedTo_Url",
       "ConnectedFrom_IP" = "@ConnectedFrom_IP", "ConnectedFrom_UserAgent" = "@ConnectedFrom_UserAgent"
 WHERE "Feed_Id" = "@Feed_Id" AND "Lookup_Hash" = "@Lookup_Hash";
INSERT INTO "AlreFenLicensingViolations" ("Feed_Id", "Connector_Id", "Lookup_Hash", "ConnectedTo_Url", "ConnectedFrom_IP", "ConnectedFrom_UserAgent", "Violation_Count", "LastModified_Date")
SELECT "@Feed_Id", "@Connector_Id", "@Lookup_Hash", "@ConnectedTo_Url", "@ConnectedFrom_IP", "@ConnectedFrom_UserAgent", 1, now()
 WHERE NOT EXISTS (SELECT 1 FROM "AlreFenLicensingViolations" WHERE "Feed_Id" = "@Feed_Id" AND "Lookup_Hash" = "@Lookup_Hash");
$f$;

CREATE OR REPLACE FUNCTION "AlreFenLicensingViolations_GetViolations"("@Feed_Id" integer, "@Violation_Count" integer) RETURNS SETOF "AlreFenLicensingViolations_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "AlreFenLicensingViolations_Extended" WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND "Violation_Count" >= COALESCE("@Violation_Count", 0)
 ORDER BY "LastModified_Date" DESC
$f$;

CREATE OR REPLACE PROCEDURE "AlreFenLicensingViolations_DeleteAllViolations"()
LANGUAGE sql AS $f$
DELETE FROM "AlreFenLicensingViolations"
$f$;

CREATE OR REPLACE FUNCTION "CustomLanguages_CreateOrUpdateLanguage"("@Culture_Name" varchar, "@Language_Name" varchar, "@Active_Indicator" boolean, "@CustomLanguage_Xml" xml, INOUT "@CustomLanguage_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "CustomLanguages" ("CustomLanguage_Id", "Culture_Name", "Language_Name", "Active_Indicator", "CustomLanguage_Xml")
VALUES (COALESCE("@CustomLanguage_Id", nextval(pg_get_serial_sequence('"CustomLanguages"', 'CustomLanguage_Id'))), "@Culture_Name", "@Language_Name", COALESCE("@Active_Indicator", TRUE), "@CustomLanguage_Xml")
ON CONFLICT ("CustomLanguage_Id") DO UPDATE SET "Culture_Name" = EXCLUDED."Culture_Name", "Language_Name" = EXCLUDED."Language_Name", "Active_Indicator" = EXCLUDED."Active_Indicator",
       "CustomLanguage_Xml" = EXCLUDED."CustomLanguage_Xml"
RETURNING "CustomLanguage_Id"
$f$;

CREATE OR REPLACE PROCEDURE "CustomLanguages_DeleteLanguage"("@CustomLanguage_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "CustomLanguages" WHERE "CustomLanguage_Id" = "@CustomLanguage_Id"
$f$;

CREATE OR REPLACE FUNCTION "CustomLanguages_GetLanguage"("@CustomLanguage_Id" integer) RETURNS TABLE("Active_Indicator" boolean, "Culture_Name" varchar, "CustomLanguage_Id" integer, "CustomLanguage_Xml" xml, "Language_Name" varchar)
LANGUAGE sql AS $f$
SELECT "Active_Indicator", "Culture_Name", "CustomLanguage_Id", "CustomLanguage_Xml", "Language_Name" FROM "CustomLanguages" WHERE "CustomLanguage_Id" = "@CustomLanguage_Id"
$f$;

CREATE OR REPLACE FUNCTION "CustomLanguages_GetLanguages"() RETURNS TABLE("Active_Indicator" boolean, "Culture_Name" varchar, "CustomLanguage_Id" integer, "Language_Name" varchar)
LANGUAGE sql AS $f$
SELECT "Active_Indicator", "Culture_Name", "CustomLanguage_Id", "Language_Name" FROM "CustomLanguages" ORDER BY "Language_Name"
$f$;

CREATE OR REPLACE FUNCTION "PackageContainerScanners_CreateOrUpdateScanner"("@Configuration_Xml" xml, INOUT "@PackageContainerScanner_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "PackageContainerScanners" ("PackageContainerScanner_Id", "Configuration_Xml")
VALUES (COALESCE("@PackageContainerScanner_Id", nextval(pg_get_serial_sequence('"PackageContainerScanners"', 'PackageContainerScanner_Id'))), "@Configuration_Xml")
ON CONFLICT ("PackageContainerScanner_Id") DO UPDATE SET "Configuration_Xml" = EXCLUDED."Configuration_Xml"
RETURNING "PackageContainerScanner_Id"
$f$;

CREATE OR REPLACE PROCEDURE "PackageContainerScanners_DeleteScanner"("@PackageContainerScanner_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "PackageContainerScanners" WHERE "PackageContainerScanner_Id" = "@PackageContainerScanner_Id"
$f$;

CREATE OR REPLACE FUNCTION "PackageContainerScanners_GetScanners"("@Feed_Id" integer) RETURNS SETOF "PackageContainerScanners"
LANGUAGE sql AS $f$
SELECT S.* FROM "PackageContainerScanners" S
 WHERE "@Feed_Id" IS NULL OR S."PackageContainerScanner_Id" IN (SELECT "PackageContainerScanner_Id" FROM "FeedPackageContainerScanners" WHERE "Feed_Id" = "@Feed_Id")
 ORDER BY S."PackageContainerScanner_Id"
$f$;

CREATE OR REPLACE PROCEDURE "PackageContainerScanners_UpdateScanInfo"("@PackageContainerScanner_Id" integer, "@LastScan_Date" timestamptz, "@LastScan_Status" char, "@LastScan_Error_Text" text)
LANGUAGE sql AS $f$
UPDATE "PackageContainerScanners" SET "LastScan_Date" = COALESCE("@LastScan_Date", now()), "LastScan_Status" = "@LastScan_Status", "LastScan_Error_Text" = "@LastScan_Error_Text"
 WHERE "PackageContainerScanner_Id" = "@PackageContainerScanner_Id"
$f$;

CREATE OR REPLACE PROCEDURE "PackageUsage_AddManualUsage"("@Server_Name" varchar, "@PackageVersion_Id" integer, "@Details_Url" varchar, "@PackageStatus_Code" char)
LANGUAGE sql AS $f$
INSERT INTO "PackageUsage23" ("Server_Name", "PackageVersion_Id", "Details_Url", "PackageStatus_Code", "Installed_Date", "Updated_Date")
VALUES ("@Server_Name", "@PackageVersion_Id", "@Details_Url", COALESCE("@PackageStatus_Code", 'I'), now(), now())
$f$;

CREATE OR REPLACE PROCEDURE "PackageUsage_DeleteUsage"("@PackageUsage_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "PackageUsage23" WHERE "PackageUsage_Id" = "@PackageUsage_Id"
$f$;

CREATE OR REPLACE FUNCTION "PackageUsage_GetUsage"("@Feed_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar) RETURNS SETOF "PackageUsage_Extended"
LANGUAGE sql AS $f$
SELECT U.* FROM "PackageUsage_Extended" U
 WHERE ("@Feed_Id" IS NULL OR U."PackageVersion_Id" IN (SELECT "PackageVersion_Id" FROM "FeedPackageVersions" WHERE "Feed_Id" = "@Feed_Id"))
   AND ("@PackageType_Name" IS NULL OR U."PackageType_Name" = "@PackageType_Name")
   AND ("@PackageGroup_Name" IS NULL OR lower(COALESCE(U."PackageGroup_Name", '')) = lower("@PackageGroup_Name"))
   AND ("@Package_Name" IS NULL OR lower(U."Package_Name") = lower("@Package_Name"))
   AND ("@Package_Version" IS NULL OR U."Package_Version" = "@Package_Version")
 ORDER BY U."Server_Name"
$f$;

CREATE OR REPLACE PROCEDURE "PackageUsage_RecordPackages"("@PackageContainerScanner_Id" integer, "@PackageUsageEntry_Table" jsonb)
LANGUAGE sql AS $f$
UPDATE "PackageUsage23" U SET "PackageStatus_Code" = 'R', "Removed_Date" = now(), "Updated_Date" = now()
 WHERE U."PackageContainerScanner_Id" = "@PackageContainerScanner_Id" AND U."PackageStatus_Code" = 'I'
   AND NOT EXISTS (SELECT 1 FROM jsonb_to_recordset("@PackageUsageEntry_Table") AS E("Server_Name" text, "PackageVersion_Id" int)
                    WHERE E."Server_Name" = U."Server_Name" AND E."PackageVersion_Id" = U."PackageVersion_Id");
UPDATE "PackageUsage23" U SET "Details_Url" = E."Details_Url", "Updated_Date" = now()
  FROM jsonb_to_recordset("@PackageUsageEntry_Table") AS E("Server_Name" text, "PackageVersion_Id" int, "Details_Url" text)
 WHERE U."PackageContainerScanner_Id" = "@PackageContainerScanner_Id" AND U."PackageStatus_Code" = 'I' AND E."Server_Name" = U."Server_Name" AND E."PackageVersion_Id" = U."PackageVersion_Id";
INSERT INTO "PackageUsage23" ("PackageContainerScanner_Id", "Server_Name", "PackageVersion_Id", "Details_Url", "Installed_Date", "PackageStatus_Code", "Updated_Date")
SELECT "@PackageContainerScanner_Id", E."Server_Name", E."PackageVersion_Id", E."Details_Url", E."Installed_Date", 'I', now()
  FROM jsonb_to_recordset("@PackageUsageEntry_Table") AS E("Server_Name" text, "PackageVersion_Id" int, "Details_Url" text, "Installed_Date" timestamptz)
 WHERE NOT EXISTS (SELECT 1 FROM "PackageUsage23" U WHERE U."PackageContainerScanner_Id" = "@PackageContainerScanner_Id" AND U."PackageStatus_Code" = 'I'
                      AND U."Server_Name" = E."Server_Name" AND U."PackageVersion_Id" = E."PackageVersion_Id");
$f$;

CREATE OR REPLACE FUNCTION "ContainerUsage_GetUsage"("@Feed_Id" integer, "@Image_Id" varchar) RETURNS SETOF "ContainerUsage"
LANGUAGE sql AS $f$
SELECT CU.* FROM "ContainerUsage" CU
 WHERE ("@Image_Id" IS NULL OR CU."Image_Id" = "@Image_Id")
   AND ("@Feed_Id" IS NULL OR CU."PackageContainerScanner_Id" IN (SELECT "PackageContainerScanner_Id" FROM "FeedPackageContainerScanners" WHERE "Feed_Id" = "@Feed_Id"))
 ORDER BY CU."Server_Name", CU."Container_Name"
$f$;

CREATE OR REPLACE PROCEDURE "ContainerUsage_RecordContainers"("@PackageContainerScanner_Id" integer, "@ContainerUsageEntry_Table" jsonb)
LANGUAGE sql AS $f$
DELETE FROM "ContainerUsage" WHERE "PackageContainerScanner_Id" = "@PackageContainerScanner_Id";
INSERT INTO "ContainerUsage" ("PackageContainerScanner_Id", "Server_Name", "Container_Name", "Image_Id", "Details_Url", "ContainerStatus_Code", "Created_Date", "Updated_Date")
SELECT "@PackageContainerScanner_Id", E."Server_Name", E."Container_Name", E."Image_Id", E."Details_Url", E."ContainerStatus_Code", COALESCE(E."Created_Date", now()), now()
  FROM jsonb_to_recordset("@ContainerUsageEntry_Table") AS E("Server_Name" text, "Container_Name" text, "Image_Id" text, "Details_Url" text, "ContainerStatus_Code" text, "Created_Date" timestamptz);
$f$;

CREATE OR REPLACE PROCEDURE "ReplicationClients_CreateOrUpdateEntry"("@Feed_Id" integer, "@IPAddress_Text" varchar, "@Client_Name" varchar, "@UserAgent_Text" varchar, "@EdgeNode_Indicator" boolean, "@InstanceCategory_Name" varchar, "@InstanceSubcategory_Name" varchar, "@Error_Indicator" boolean, "@Status_Text" text, "@LastEvent_Text" text, "@ExecutionLog_Url" varchar, "@Completed_Indicator" boolean, "@LastSpokeExecution_XML" xml)
LANGUAGE sql AS $f$
UPDATE "ReplicationClients" SET "Client_Name" = "@Client_Name", "UserAgent_Text" = "@UserAgent_Text", "EdgeNode_Indicator" = COALESCE("@EdgeNode_Indicator", FALSE),
       "InstanceCategory_Name" = "@InstanceCategory_Name", "InstanceSubcategory_Name" = "@InstanceSubcategory_Name", "Error_Indicator" = COALESCE("@Error_Indicator", FALSE),
       "Status_Text" = "@Status_Text", "LastEvent_Text" = "@LastEvent_Text", "ExecutionLog_Url" = "@ExecutionLog_Url", "Completed_Indicator" = "@Completed_Indicator",
       "LastSpokeExecution_XML" = "@LastSpokeExecution_XML", "LastConnection_Date" = now(), "LastEvent_Date" = now()
 WHERE "Feed_Id" = "@Feed_Id" AND "IPAddress_Text" = "@IPAddress_Text" AND COALESCE("Client_Name", '') = COALESCE("@Client_Name", '');
INSERT INTO "ReplicationClients" ("Feed_Id", "IPAddress_Text", "Client_Name", "UserAgent_Text", "EdgeNode_Indicator", "InstanceCategory_Name", "InstanceSubcategory_Name",
            "Error_Indicator", "Status_Text", "LastEvent_Text", "ExecutionLog_Url", "Completed_Indicator", "LastSpokeExecution_XML", "LastConnection_Date", "LastEvent_Date")
SELECT "@Feed_Id", "@IPAddress_Text", "@Client_Name", "@UserAgent_Text", COALESCE("@EdgeNode_Indicator", FALSE), "@InstanceCategory_Name", "@InstanceSubcategory_Name",
       COALESCE("@Error_Indicator", FALSE), "@Status_Text", "@LastEvent_Text", "@ExecutionLog_Url", "@Completed_Indicator", "@LastSpokeExecution_XML", now(), now()
 WHERE NOT EXISTS (SELECT 1 FROM "ReplicationClients" WHERE "Feed_Id" = "@Feed_Id" AND "IPAddress_Text" = "@IPAddress_Text" AND COALESCE("Client_Name", '') = COALESCE("@Client_Name", ''));
$f$;

CREATE OR REPLACE PROCEDURE "ReplicationClients_DeleteClient"("@ReplicationClient_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "ReplicationClients" WHERE "ReplicationClient_Id" = "@ReplicationClient_Id"
$f$;

CREATE OR REPLACE FUNCTION "ReplicationClients_GetClients"() RETURNS SETOF "ReplicationClients"
LANGUAGE sql AS $f$
SELECT * FROM "ReplicationClients" ORDER BY "ReplicationClient_Id"
$f$;

CREATE OR REPLACE FUNCTION "ReplicationClients_GetEdgeNode"("@Client_Name" varchar, "@IPAddress_Text" varchar, "@Feed_Name" varchar) RETURNS SETOF "ReplicationClients"
LANGUAGE sql AS $f$
SELECT RC.* FROM "ReplicationClients" RC JOIN "Feeds" F ON F."Feed_Id" = RC."Feed_Id"
 WHERE RC."EdgeNode_Indicator" AND COALESCE(RC."Client_Name", '') = COALESCE("@Client_Name", '') AND RC."IPAddress_Text" = "@IPAddress_Text" AND lower(F."Feed_Name") = lower("@Feed_Name")
$f$;

CREATE OR REPLACE FUNCTION "ReplicationClients_GetEdgeNodeCount"(INOUT "@EdgeNode_Count" integer)
LANGUAGE sql AS $f$
SELECT count(*)::int FROM "ReplicationClients" WHERE "EdgeNode_Indicator"
$f$;

CREATE OR REPLACE FUNCTION "ReplicationClients_GetEdgeNodePackageData"("@Feed_Id" integer, "@PackageType_Name" varchar, "@PackageGroup_Name" varchar, "@Package_Name" varchar, "@Package_Version" varchar) RETURNS SETOF "EdgeNodePackageVersionStats_Extended"
LANGUAGE sql AS $f$
SELECT S.* FROM "EdgeNodePackageVersionStats_Extended" S
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = S."PackageVersion_Id" JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id"
 WHERE S."Feed_Id" = "@Feed_Id" AND PN."PackageType_Name" = "@PackageType_Name" AND lower(COALESCE(PN."PackageGroup_Name", '')) = lower(COALESCE("@PackageGroup_Name", ''))
   AND PN."Package_Name_Lower" = lower("@Package_Name") AND ("@Package_Version" IS NULL OR PV."Package_Version" = "@Package_Version")
$f$;

CREATE OR REPLACE PROCEDURE "ReplicationClients_RecordEdgeNodePackageStats"("@ReplicationClient_Id" integer, "@PackageType_Name" varchar, "@Packages_Table" jsonb)
LANGUAGE sql AS $f$
INSERT INTO "EdgeNodePackageVersionStats" ("ReplicationClient_Id", "PackageVersion_Id", "Download_Count", "LastDownloaded_Date")
SELECT "@ReplicationClient_Id", PV."PackageVersion_Id", max(E."Download_Count"), max(E."LastDownloaded_Date")
  FROM jsonb_to_recordset("@Packages_Table") AS E("PackageGroup_Name" text, "Package_Name" text, "Package_Version" text, "Qualifier_Text" text, "Download_Count" bigint, "LastDownloaded_Date" timestamptz)
       JOIN "PackageNameIds" PN ON PN."PackageType_Name" = "@PackageType_Name" AND COALESCE(PN."PackageGroup_Name_Lower", '') = lower(COALESCE(E."PackageGroup_Name", '')) AND PN."Package_Name_Lower" = lower(E."Package_Name")
       JOIN "PackageVersionIds" PV ON PV."PackageName_Id" = PN."PackageName_Id" AND PV."Package_Version" = E."Package_Version" AND COALESCE(PV."Qualifier_Text", '') = COALESCE(E."Qualifier_Text", '')
 GROUP BY PV."PackageVersion_Id"
ON CONFLICT ("ReplicationClient_Id", "PackageVersion_Id") DO UPDATE SET "Download_Count" = EXCLUDED."Download_Count", "LastDownloaded_Date" = EXCLUDED."LastDownloaded_Date"
$f$;

CREATE OR REPLACE PROCEDURE "ReplicationClients_RecordEdgeNodeDockerStats"("@Feed_Id" integer, "@ReplicationClient_Id" integer, "@Images_Table" jsonb)
LANGUAGE sql AS $f$
INSERT INTO "EdgeNodeDockerImageStats" ("ReplicationClient_Id", "DockerImage_Id", "Download_Count", "LastDownloaded_Date")
SELECT "@ReplicationClient_Id", DI."DockerImage_Id", max(E."Download_Count"), max(E."LastDownloaded_Date")
  FROM jsonb_to_recordset("@Images_Table") AS E("Image_Digest" text, "Download_Count" bigint, "LastDownloaded_Date" timestamptz)
       JOIN "DockerImages" DI ON DI."Image_Digest" = E."Image_Digest"
       JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = DI."DockerRepository_Id" AND DR."Feed_Id" = "@Feed_Id"
 GROUP BY DI."DockerImage_Id"
ON CONFLICT ("ReplicationClient_Id", "DockerImage_Id") DO UPDATE SET "Download_Count" = EXCLUDED."Download_Count", "LastDownloaded_Date" = EXCLUDED."LastDownloaded_Date"
$f$;

CREATE OR REPLACE FUNCTION "Database_GetInfo"() RETURNS TABLE("Collation_Name" text, "Database_Name" text, "IsAutoUpdateStatsOn" integer, "IsReadCommittedSnapshotOn" integer, "RecoveryModel" integer, "RecoveryModelDesc_Text" text, "ServerVersion_Text" text)
LANGUAGE sql AS $f$
SELECT current_setting('lc_collate'), current_database()::text, 1, 1, NULL::int, NULL::text, version()
$f$;

CREATE OR REPLACE PROCEDURE "Database_UpdateStats"()
LANGUAGE sql AS $f$
ANALYZE
$f$;
