-- 0040-Assets.sql: generated layout, plain SQL. Objects are named and typed as src/Data/PostgresDatabaseContext.cs calls them.

-- Asset directories: items form a tree per feed (Parent_AssetItem_Id NULL = root); a path is
-- resolved one name at a time. Assets_GetItem* return the item as the XML data set that
-- src/Data/AssetItemsExtensions.cs reads.
CREATE FUNCTION "Assets_ResolvePath"("@Feed_Id" integer, "@AssetPath_Text" text, "@IncludeDeleted_Indicator" boolean, "@AllowCaseInsensitiveMatch_Indicator" boolean)
RETURNS TABLE("AssetItem_Id" integer, "CanonicalAssetPath_Text" text, "Inherited_CacheConfiguration_XML" xml)
LANGUAGE sql STABLE AS $f$
WITH RECURSIVE parts AS (
    SELECT p, n FROM unnest(string_to_array(trim(BOTH '/' FROM replace(COALESCE("@AssetPath_Text", ''), '\', '/')), '/')) WITH ORDINALITY AS u(p, n) WHERE p <> ''
), walk AS (
    SELECT NULL::integer AS id, ''::text AS path, NULL::xml AS cache, 0::bigint AS n
    UNION ALL
    SELECT A."AssetItem_Id", CASE WHEN w.path = '' THEN A."AssetItem_Name" ELSE w.path || '/' || A."AssetItem_Name" END, COALESCE(A."CacheConfiguration_XML", w.cache), w.n + 1
      FROM walk w JOIN parts ON parts.n = w.n + 1
      JOIN LATERAL (SELECT * FROM "AssetItems" A
                     WHERE A."Feed_Id" = "@Feed_Id" AND A."Parent_AssetItem_Id" IS NOT DISTINCT FROM w.id
                       AND (A."AssetItem_Name" = parts.p OR (COALESCE("@AllowCaseInsensitiveMatch_Indicator", FALSE) AND A."AssetItem_Lower_Name" = lower(parts.p)))
                       AND (A."Deleted_Date" IS NULL OR COALESCE("@IncludeDeleted_Indicator", FALSE))
                     ORDER BY A."AssetItem_Name" = parts.p DESC, A."Deleted_Date" IS NULL DESC, A."AssetItem_Id" DESC LIMIT 1) A ON TRUE
)
SELECT id, path, cache FROM walk WHERE n = (SELECT count(*) FROM parts) AND n > 0
$f$;

CREATE FUNCTION "Assets_GetDataSet"("@AssetItem_Id" integer, "@CanonicalAssetPath_Text" text, "@Inherited_CacheConfiguration_XML" xml)
RETURNS xml
LANGUAGE sql STABLE AS $f$
SELECT xmlelement(name "AssetItem_DataSet",
         xmlelement(name "AssetItems_Extended_Items",
           (SELECT xmlelement(name "AssetItems_Extended", xmlforest(A."AssetItem_Id", A."AssetItem_Lower_Name", A."AssetItem_Name", A."AssetItem_Size", A."CacheConfiguration_XML"::text AS "CacheConfiguration_XML",
                   A."ContentType_Text", A."Created_Date", A."CreatedBy_User_Name", A."Deleted_Date", A."Directory_Indicator", A."Download_Count", A."Feed_Id", A."LastDownloaded_Date",
                   A."MD5Hash_Bytes", A."Modified_Date", A."ModifiedBy_User_Name", A."Parent_AssetItem_Id", A."SHA1Hash_Bytes", A."SHA256Hash_Bytes", A."SHA512Hash_Bytes"))
              FROM "AssetItems" A WHERE A."AssetItem_Id" = "@AssetItem_Id")),
         xmlelement(name "AssetItemMetadata_Items",
           (SELECT xmlagg(xmlelement(name "AssetItemMetadata", xmlforest(M."AssetItem_Id", M."IncludeInResponseHeader_Boolean", M."Key_Name", M."Value_Text")) ORDER BY M."Key_Name")
              FROM "AssetItemMetadata" M WHERE M."AssetItem_Id" = "@AssetItem_Id")),
         xmlforest("@CanonicalAssetPath_Text" AS "CanonicalAssetPath", "@Inherited_CacheConfiguration_XML"::text AS "Inherited_CacheConfiguration"))
 WHERE "@AssetItem_Id" IS NOT NULL
$f$;

CREATE FUNCTION "Assets_GetCanonicalPath"("@AssetItem_Id" integer)
RETURNS TABLE("CanonicalAssetPath_Text" text, "Inherited_CacheConfiguration_XML" xml)
LANGUAGE sql STABLE AS $f$
WITH RECURSIVE up AS (
    SELECT A."Parent_AssetItem_Id" AS parent, A."AssetItem_Name"::text AS path, A."CacheConfiguration_XML" AS cache FROM "AssetItems" A WHERE A."AssetItem_Id" = "@AssetItem_Id"
    UNION ALL
    SELECT A."Parent_AssetItem_Id", A."AssetItem_Name" || '/' || up.path, COALESCE(up.cache, A."CacheConfiguration_XML") FROM up JOIN "AssetItems" A ON A."AssetItem_Id" = up.parent
)
SELECT path, cache FROM up WHERE parent IS NULL
$f$;

CREATE OR REPLACE FUNCTION "Assets_FindFromPath"("@Feed_Id" integer, "@AssetPath_Text" text, "@IncludeDeleted_Indicator" boolean, "@AllowCaseInsensitiveMatch_Indicator" boolean, INOUT "@AssetItem_Id" integer, INOUT "@CanonicalAssetPath_Text" text, INOUT "@Inherited_CacheConfiguration_XML" xml)
LANGUAGE sql AS $f$
SELECT R."AssetItem_Id", R."CanonicalAssetPath_Text", R."Inherited_CacheConfiguration_XML"
  FROM "Assets_ResolvePath"("@Feed_Id", "@AssetPath_Text", "@IncludeDeleted_Indicator", "@AllowCaseInsensitiveMatch_Indicator") R
$f$;

CREATE OR REPLACE FUNCTION "Assets_GetItemFromPath"("@Feed_Id" integer, "@AssetPath_Text" text, "@IncludeDeleted_Indicator" boolean, "@AllowCaseInsensitiveMatch_Indicator" boolean, "@CanonicalAssetPath_Text" text, "@Inherited_CacheConfiguration_XML" xml, INOUT "@AssetItem_DataSet" xml)
LANGUAGE sql AS $f$
SELECT "Assets_GetDataSet"(R."AssetItem_Id", COALESCE("@CanonicalAssetPath_Text", R."CanonicalAssetPath_Text"), COALESCE("@Inherited_CacheConfiguration_XML", R."Inherited_CacheConfiguration_XML"))
  FROM "Assets_ResolvePath"("@Feed_Id", "@AssetPath_Text", "@IncludeDeleted_Indicator", "@AllowCaseInsensitiveMatch_Indicator") R
$f$;

CREATE OR REPLACE FUNCTION "Assets_GetItem"("@AssetItem_Id" integer, "@CanonicalAssetPath_Text" text, "@Inherited_CacheConfiguration_XML" xml, INOUT "@AssetItem_DataSet" xml)
LANGUAGE sql AS $f$
SELECT "Assets_GetDataSet"("@AssetItem_Id", COALESCE("@CanonicalAssetPath_Text", P."CanonicalAssetPath_Text"), COALESCE("@Inherited_CacheConfiguration_XML", P."Inherited_CacheConfiguration_XML"))
  FROM "Assets_GetCanonicalPath"("@AssetItem_Id") P
$f$;

CREATE OR REPLACE FUNCTION "Assets_CreateOrUpdateItem"("@Feed_Id" integer, "@AssetItem_Name" varchar, "@Parent_AssetItem_Id" integer, "@AssetItem_Size" bigint, "@ContentType_Text" varchar, "@MD5Hash_Bytes" bytea, "@SHA1Hash_Bytes" bytea, "@SHA256Hash_Bytes" bytea, "@SHA512Hash_Bytes" bytea, "@Modified_Date" timestamptz, "@Created_Date" timestamptz, "@Directory_Indicator" boolean, "@CacheConfiguration_XML" xml, INOUT "@AssetItem_Id" integer)
LANGUAGE plpgsql AS $f$
DECLARE item_id integer := "@AssetItem_Id";
        parent_id integer := NULLIF("@Parent_AssetItem_Id", -1);
BEGIN
    IF item_id IS NULL THEN
        SELECT "AssetItem_Id" INTO item_id FROM "AssetItems"
         WHERE "Feed_Id" = "@Feed_Id" AND "Parent_AssetItem_Id" IS NOT DISTINCT FROM parent_id AND "AssetItem_Name" = "@AssetItem_Name" AND "Deleted_Date" IS NULL;
    END IF;
    IF item_id IS NULL THEN
        INSERT INTO "AssetItems" ("Feed_Id", "AssetItem_Name", "AssetItem_Lower_Name", "Parent_AssetItem_Id", "AssetItem_Size", "ContentType_Text", "MD5Hash_Bytes", "SHA1Hash_Bytes",
                    "SHA256Hash_Bytes", "SHA512Hash_Bytes", "Modified_Date", "Created_Date", "Directory_Indicator", "CacheConfiguration_XML", "CreatedBy_User_Name", "ModifiedBy_User_Name", "Download_Count")
        VALUES ("@Feed_Id", "@AssetItem_Name", lower("@AssetItem_Name"), parent_id, "@AssetItem_Size", "@ContentType_Text", "@MD5Hash_Bytes", "@SHA1Hash_Bytes",
                "@SHA256Hash_Bytes", "@SHA512Hash_Bytes", COALESCE("@Modified_Date", now()), COALESCE("@Created_Date", now()), COALESCE("@Directory_Indicator", FALSE), "@CacheConfiguration_XML",
                "Session_GetUserName"(), "Session_GetUserName"(), 0)
        RETURNING "AssetItem_Id" INTO item_id;
    ELSE
        UPDATE "AssetItems" SET
               "AssetItem_Name" = COALESCE("@AssetItem_Name", "AssetItem_Name"), "AssetItem_Lower_Name" = lower(COALESCE("@AssetItem_Name", "AssetItem_Name")),
               "Parent_AssetItem_Id" = CASE WHEN "@Parent_AssetItem_Id" IS NULL THEN "Parent_AssetItem_Id" ELSE parent_id END,
               "AssetItem_Size" = COALESCE("@AssetItem_Size", "AssetItem_Size"), "ContentType_Text" = COALESCE("@ContentType_Text", "ContentType_Text"),
               "MD5Hash_Bytes" = COALESCE("@MD5Hash_Bytes", "MD5Hash_Bytes"), "SHA1Hash_Bytes" = COALESCE("@SHA1Hash_Bytes", "SHA1Hash_Bytes"),
               "SHA256Hash_Bytes" = COALESCE("@SHA256Hash_Bytes", "SHA256Hash_Bytes"), "SHA512Hash_Bytes" = COALESCE("@SHA512Hash_Bytes", "SHA512Hash_Bytes"),
               "Modified_Date" = COALESCE("@Modified_Date", "Modified_Date"), "Created_Date" = COALESCE("@Created_Date", "Created_Date"),
               "Directory_Indicator" = COALESCE("@Directory_Indicator", "Directory_Indicator"), "CacheConfiguration_XML" = COALESCE("@CacheConfiguration_XML", "CacheConfiguration_XML"),
               "ModifiedBy_User_Name" = "Session_GetUserName"(), "Deleted_Date" = NULL
         WHERE "AssetItem_Id" = item_id;
    END IF;
    "@AssetItem_Id" := item_id;
END
$f$;

CREATE OR REPLACE PROCEDURE "Assets_DeleteItem"("@AssetItem_Id" integer, "@AddToHistory_Indicator" boolean)
LANGUAGE sql AS $f$
WITH RECURSIVE tree AS (
    SELECT "AssetItem_Id" FROM "AssetItems" WHERE "AssetItem_Id" = "@AssetItem_Id"
    UNION ALL
    SELECT A."AssetItem_Id" FROM "AssetItems" A JOIN tree ON A."Parent_AssetItem_Id" = tree."AssetItem_Id"
), history AS (
    INSERT INTO "AssetItemOldVersions" ("AssetItem_Id", "AssetItem_Size", "SHA256Hash_Bytes", "Modified_Date", "ModifiedBy_User_Name", "Deleted_Date", "DeletedBy_User_Name")
    SELECT A."AssetItem_Id", COALESCE(A."AssetItem_Size", 0), A."SHA256Hash_Bytes", COALESCE(A."Modified_Date", A."Created_Date"), A."ModifiedBy_User_Name", now(), "Session_GetUserName"()
      FROM "AssetItems" A JOIN tree ON tree."AssetItem_Id" = A."AssetItem_Id"
     WHERE COALESCE("@AddToHistory_Indicator", FALSE) AND NOT A."Directory_Indicator" AND A."SHA256Hash_Bytes" IS NOT NULL AND A."Deleted_Date" IS NULL
    RETURNING 1
), marked AS (
    UPDATE "AssetItems" SET "Deleted_Date" = now(), "ModifiedBy_User_Name" = "Session_GetUserName"()
     WHERE COALESCE("@AddToHistory_Indicator", FALSE) AND "AssetItem_Id" IN (SELECT "AssetItem_Id" FROM tree) AND "Deleted_Date" IS NULL
    RETURNING 1
)
DELETE FROM "AssetItems" WHERE NOT COALESCE("@AddToHistory_Indicator", FALSE) AND "AssetItem_Id" IN (SELECT "AssetItem_Id" FROM tree)
$f$;

CREATE OR REPLACE FUNCTION "Assets_GetItems"("@Feed_Id" integer, "@Parent_AssetItem_Id" integer, "@Recursive_Indicator" boolean, "@IncludeDeleted_Indicator" boolean) RETURNS TABLE("AssetItem_Id" integer, "AssetItem_Lower_Name" text, "AssetItem_Name" varchar, "AssetItem_Size" bigint, "CacheConfiguration_XML" xml, "ContentType_Text" varchar, "Created_Date" timestamptz, "CreatedBy_User_Name" text, "Deleted_Date" timestamptz, "Directory_Indicator" boolean, "Download_Count" integer, "Feed_Id" integer, "LastDownloaded_Date" timestamptz, "MD5Hash_Bytes" bytea, "Modified_Date" timestamptz, "ModifiedBy_User_Name" text, "Parent_AssetItem_Id" integer, "SHA1Hash_Bytes" bytea, "SHA256Hash_Bytes" bytea, "SHA512Hash_Bytes" bytea)
LANGUAGE sql AS $f$
WITH RECURSIVE tree AS (
    SELECT A.* FROM "AssetItems" A
     WHERE A."Feed_Id" = "@Feed_Id" AND A."Parent_AssetItem_Id" IS NOT DISTINCT FROM "@Parent_AssetItem_Id"
       AND (A."Deleted_Date" IS NULL OR COALESCE("@IncludeDeleted_Indicator", FALSE))
    UNION ALL
    SELECT A.* FROM "AssetItems" A JOIN tree T ON A."Parent_AssetItem_Id" = T."AssetItem_Id"
     WHERE COALESCE("@Recursive_Indicator", FALSE) AND (A."Deleted_Date" IS NULL OR COALESCE("@IncludeDeleted_Indicator", FALSE))
)
SELECT "AssetItem_Id", "AssetItem_Lower_Name", "AssetItem_Name", "AssetItem_Size", "CacheConfiguration_XML", "ContentType_Text", "Created_Date", "CreatedBy_User_Name", "Deleted_Date",
       "Directory_Indicator", "Download_Count", "Feed_Id", "LastDownloaded_Date", "MD5Hash_Bytes", "Modified_Date", "ModifiedBy_User_Name", "Parent_AssetItem_Id",
       "SHA1Hash_Bytes", "SHA256Hash_Bytes", "SHA512Hash_Bytes"
  FROM tree ORDER BY "Directory_Indicator" DESC, "AssetItem_Name"
$f$;

CREATE OR REPLACE FUNCTION "Assets_GetItemHistory"("@AssetItem_Id" integer) RETURNS SETOF "AssetItemOldVersions"
LANGUAGE sql AS $f$
SELECT * FROM "AssetItemOldVersions" WHERE "AssetItem_Id" = "@AssetItem_Id" ORDER BY "Deleted_Date" DESC
$f$;

CREATE OR REPLACE PROCEDURE "Assets_IncrementDownloadCount"("@AssetItem_Id" integer)
LANGUAGE sql AS $f$
UPDATE "AssetItems" SET "Download_Count" = "Download_Count" + 1, "LastDownloaded_Date" = now() WHERE "AssetItem_Id" = "@AssetItem_Id"
$f$;

CREATE OR REPLACE PROCEDURE "Assets_UpdateUserMetadata"("@AssetItem_Id" integer, "@AssetItemMetadataEntry_Table" jsonb, "@DeleteMissingEntries_Indicator" boolean)
LANGUAGE sql AS $f$
DELETE FROM "AssetItemMetadata" WHERE COALESCE("@DeleteMissingEntries_Indicator", FALSE) AND "AssetItem_Id" = "@AssetItem_Id"
   AND "Key_Name" NOT IN (SELECT E->>'Key_Name' FROM jsonb_array_elements(COALESCE("@AssetItemMetadataEntry_Table", '[]')) E);
INSERT INTO "AssetItemMetadata" ("AssetItem_Id", "Key_Name", "Value_Text", "IncludeInResponseHeader_Boolean")
SELECT "@AssetItem_Id", E."Key_Name", COALESCE(E."Value_Text", ''), COALESCE(E."IncludeInResponseHeader_Boolean", FALSE)
  FROM jsonb_to_recordset(COALESCE("@AssetItemMetadataEntry_Table", '[]')) AS E("Key_Name" text, "Value_Text" text, "IncludeInResponseHeader_Boolean" boolean)
ON CONFLICT ("AssetItem_Id", "Key_Name") DO UPDATE SET "Value_Text" = EXCLUDED."Value_Text", "IncludeInResponseHeader_Boolean" = EXCLUDED."IncludeInResponseHeader_Boolean";
$f$;

CREATE OR REPLACE PROCEDURE "Assets_CreateOrUpdateUserMetadataEntry"("@AssetItem_Id" integer, "@Key_Name" varchar, "@Value_Text" text, "@IncludeInResponseHeader_Indicator" boolean, "@SetModifiedDate_Indicator" boolean)
LANGUAGE sql AS $f$
INSERT INTO "AssetItemMetadata" ("AssetItem_Id", "Key_Name", "Value_Text", "IncludeInResponseHeader_Boolean")
VALUES ("@AssetItem_Id", "@Key_Name", COALESCE("@Value_Text", ''), COALESCE("@IncludeInResponseHeader_Indicator", FALSE))
ON CONFLICT ("AssetItem_Id", "Key_Name") DO UPDATE SET "Value_Text" = EXCLUDED."Value_Text", "IncludeInResponseHeader_Boolean" = EXCLUDED."IncludeInResponseHeader_Boolean";
UPDATE "AssetItems" SET "Modified_Date" = now() WHERE COALESCE("@SetModifiedDate_Indicator", FALSE) AND "AssetItem_Id" = "@AssetItem_Id";
$f$;

CREATE OR REPLACE PROCEDURE "Assets_DeleteUserMetadataEntry"("@AssetItem_Id" integer, "@Key_Name" varchar, "@SetModifiedDate_Indicator" boolean)
LANGUAGE sql AS $f$
DELETE FROM "AssetItemMetadata" WHERE "AssetItem_Id" = "@AssetItem_Id" AND "Key_Name" = "@Key_Name";
UPDATE "AssetItems" SET "Modified_Date" = now() WHERE COALESCE("@SetModifiedDate_Indicator", FALSE) AND "AssetItem_Id" = "@AssetItem_Id";
$f$;
