-- Executions: the privilege import adds each privilege of its JSON on every run, so adding a privilege that already
-- stands (same principal, role, feed or feed group and type) returns the existing row instead of a duplicate; a mirrored
-- import then ends with the privileges of its JSON, each once.
CREATE OR REPLACE FUNCTION "Security_AddPrivilege"(INOUT "@Privilege_Id" integer, "@Principal_Name" varchar, "@PrincipalType_Code" char, "@Role_Id" integer, "@Feed_Id" integer, "@FeedGroup_Id" integer, "@PrivilegeType_Code" char)
LANGUAGE sql AS $f$
WITH "Existing" AS (
    SELECT "Privilege_Id" FROM "Privileges"
     WHERE "Principal_Name" = "@Principal_Name" AND "PrincipalType_Code" = "@PrincipalType_Code"
       AND "Role_Id" IS NOT DISTINCT FROM "@Role_Id" AND "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id"
       AND "FeedGroup_Id" IS NOT DISTINCT FROM "@FeedGroup_Id" AND "PrivilegeType_Code" = "@PrivilegeType_Code"
), "Inserted" AS (
    INSERT INTO "Privileges" ("Principal_Name", "PrincipalType_Code", "Role_Id", "Feed_Id", "FeedGroup_Id", "PrivilegeType_Code")
    SELECT "@Principal_Name", "@PrincipalType_Code", "@Role_Id", "@Feed_Id", "@FeedGroup_Id", "@PrivilegeType_Code"
     WHERE NOT EXISTS (SELECT 1 FROM "Existing")
    RETURNING "Privilege_Id"
)
SELECT "Privilege_Id" FROM "Inserted" UNION ALL SELECT "Privilege_Id" FROM "Existing" LIMIT 1
$f$;
