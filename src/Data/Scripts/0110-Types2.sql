-- 0110-Types2.sql: objects the feed types Universal, VSIX, Bower, Composer, Cargo, Pub, Conan and Terraform need.

-- Universal_GetPackageVersions: Tables.UniversalFeedPackageVersions_Extended.EnumerateRows passes the group as "*" when it
-- lists every package of a feed (AH.CoalesceString(nameId?.Group, "*")), so "*" matches every group, as NULL does.
CREATE OR REPLACE FUNCTION "Universal_GetPackageVersions"("@Feed_Id" integer, "@Group_Name" varchar, "@Package_Name" varchar, "@Version_Text" varchar) RETURNS SETOF "UniversalFeedPackageVersions_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "UniversalFeedPackageVersions_Extended"
 WHERE "Feed_Id" = "@Feed_Id"
   AND ("@Group_Name" IS NULL OR "@Group_Name" = '*' OR COALESCE("PackageGroup_Name_Lower", '') = lower("@Group_Name"))
   AND ("@Package_Name" IS NULL OR "Package_Name_Lower" = lower("@Package_Name"))
   AND ("@Version_Text" IS NULL OR "Package_Version" = "@Version_Text")
 ORDER BY "PackageGroup_Name", "Package_Name", "Published_Date" DESC
$f$;
