-- 0050-Docker.sql: generated layout, plain SQL. Objects are named and typed as src/Data/PostgresDatabaseContext.cs calls them.

-- Container feeds: repositories, images, tags, layers, blobs (Feed_Id NULL = common blob
-- storage), uploads, analyses, Helm chart references; the views and filter functions that the
-- PostgreSQL override batches of DockerImages_* and PgvdVulnerabilities_* read.

CREATE VIEW "DockerImages_Extended" AS
SELECT
       BI."BlobInfo_Configuration",
       DI."Cached_Indicator" AS "Cached_Indicator",
       DI."Canonical_Tag_Name",
       CB."Blob_Digest" AS "ContainerConfigBlob_Digest",
       DI."ContainerConfigBlob_Id",
       DI."DockerImage_Id",
       DI."DockerRepository_Id",
       DI."Download_Count" AS "Download_Count",
       DR."Feed_Id",
       (SELECT count(*)::int FROM "HelmChartDockerImages23" H JOIN "DockerRepositoryTags" T ON T."DockerRepository_Id" = H."DockerRepository_Id" AND T."Tag_Name" = H."Tag_Name" WHERE T."DockerImage_Id" = DI."DockerImage_Id") AS "HelmChartCount",
       DI."Image_Digest",
       DI."ImageType_Code",
       DI."LastDownload_Date",
       CB."LastScan_Date" AS "LastScan_Date",
       DI."ManifestJson_Bytes",
       DI."Published_Date",
       DR."Repository_Name"
  FROM "DockerImages" DI
       JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = DI."DockerRepository_Id"
       LEFT JOIN "DockerBlobs" CB ON CB."DockerBlob_Id" = DI."ContainerConfigBlob_Id"
       LEFT JOIN "DockerBlobInfos" BI ON BI."DockerBlob_Id" = DI."ContainerConfigBlob_Id";

CREATE VIEW "DockerRepositoryTags_Extended" AS
SELECT
       F."Active_Indicator",
       DI."Cached_Indicator",
       DI."Canonical_Tag_Name",
       T."Comments_Text",
       T."Created_Date",
       T."CreatedBy_User_Name",
       T."DockerImage_Id",
       (SELECT sum(B."Blob_Size")::bigint FROM "DockerImageLayers" L JOIN "DockerBlobs" B ON B."DockerBlob_Id" = L."DockerBlob_Id" WHERE L."DockerImage_Id" = T."DockerImage_Id") AS "DockerImage_Size",
       T."DockerRepository_Id",
       DI."Download_Count",
       F."Feed_Description",
       DR."Feed_Id" AS "Feed_Id",
       F."Feed_Name",
       F."FeedType_Name",
       (SELECT count(*)::int FROM "HelmChartDockerImages23" H WHERE H."DockerRepository_Id" = T."DockerRepository_Id" AND H."Tag_Name" = T."Tag_Name") AS "HelmChartCount",
       DI."Image_Digest",
       DI."Published_Date",
       DR."Repository_Name",
       T."Tag_Name"
  FROM "DockerRepositoryTags" T
       JOIN "DockerImages" DI ON DI."DockerImage_Id" = T."DockerImage_Id"
       JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = T."DockerRepository_Id"
       JOIN "Feeds" F ON F."Feed_Id" = DR."Feed_Id";

CREATE VIEW "DockerRepositories_Extended" AS
SELECT
       S."Cached_Indicator" AS "Cached_Indicator",
       DR."DockerRepository_Id",
       S."Download_Count" AS "Download_Count",
       DR."Feed_Id",
       DR."FullDescription_Text",
       (SELECT count(*)::int FROM "HelmChartDockerImages23" H WHERE H."DockerRepository_Id" = DR."DockerRepository_Id") AS "HelmChartCount",
       S."Image_Count" AS "Image_Count",
       L."Canonical_Tag_Name" AS "Latest_Canonical_Tag_Name",
       L."DockerImage_Id" AS "Latest_DockerImage_Id",
       L."Published_Date" AS "Latest_Published_Date",
       L."Tag_Name" AS "Latest_Tag_Name",
       DR."Modified_Date",
       DR."Repository_Name",
       DR."RepositoryIcon_Url",
       DR."ShortDescription_Text",
       S."Updated_Date" AS "Updated_Date"
  FROM "DockerRepositories" DR
       LEFT JOIN LATERAL (SELECT count(*)::int AS "Image_Count", sum(I."Download_Count")::int AS "Download_Count", bool_and(I."Cached_Indicator") AS "Cached_Indicator",
                                 max(I."Published_Date") AS "Updated_Date"
                            FROM "DockerImages" I WHERE I."DockerRepository_Id" = DR."DockerRepository_Id") S ON TRUE
       LEFT JOIN LATERAL (SELECT I."DockerImage_Id", I."Published_Date", I."Canonical_Tag_Name", (SELECT min(T."Tag_Name") FROM "DockerRepositoryTags" T WHERE T."DockerImage_Id" = I."DockerImage_Id") AS "Tag_Name"
                            FROM "DockerImages" I WHERE I."DockerRepository_Id" = DR."DockerRepository_Id" ORDER BY I."Published_Date" DESC, I."DockerImage_Id" DESC LIMIT 1) L ON TRUE;

CREATE VIEW "DockerImageLayers_Extended" AS
SELECT
       B."Blob_Digest",
       B."Blob_Size",
       B."Cached_Indicator",
       L."DockerBlob_Id",
       L."DockerImage_Id",
       DI."DockerRepository_Id",
       B."Download_Count",
       DR."Feed_Id" AS "Feed_Id",
       B."LastRequested_Date",
       L."Layer_Sequence",
       B."MediaType_Name",
       DR."Repository_Name"
  FROM "DockerImageLayers" L
       JOIN "DockerBlobs" B ON B."DockerBlob_Id" = L."DockerBlob_Id"
       JOIN "DockerImages" DI ON DI."DockerImage_Id" = L."DockerImage_Id"
       JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = DI."DockerRepository_Id";

CREATE VIEW "DockerRepositories_Slim" AS
SELECT
       DR."DockerRepository_Id",
       DR."Feed_Id",
       DR."Modified_Date",
       DR."Repository_Name"
  FROM "DockerRepositories" DR;

CREATE VIEW "DockerImages_Slim" AS
SELECT
       DI."Canonical_Tag_Name",
       CB."Blob_Digest" AS "ContainerConfigBlob_Digest",
       DI."DockerImage_Id",
       DI."DockerRepository_Id",
       DI."Download_Count" AS "Download_Count",
       DR."Feed_Id",
       DI."Image_Digest",
       DI."Published_Date"
  FROM "DockerImages" DI
       JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = DI."DockerRepository_Id"
       LEFT JOIN "DockerBlobs" CB ON CB."DockerBlob_Id" = DI."ContainerConfigBlob_Id";

CREATE VIEW "DockerRepositoryTags_Slim" AS
SELECT
       T."Comments_Text",
       T."Created_Date",
       T."DockerImage_Id",
       DR."Feed_Id",
       T."Tag_Name"
  FROM "DockerRepositoryTags" T
       JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = T."DockerRepository_Id";

CREATE VIEW "HelmChartDockerImages_Extended" AS
SELECT
       V."Cached_Indicator",
       V."Package_Name" AS "Chart_Name",
       V."Package_Size" AS "Chart_Size",
       H."DockerFeed_Id" AS "Docker_Feed_Id",
       H."DockerRepository_Id" AS "DockerRepository_Id",
       V."Download_Count",
       H."Chart_Feed_Id" AS "Feed_Id",
       V."Hash_SHA256_Bytes",
       H."HelmChartDockerImages_Id",
       V."LastDownloaded_Date",
       V."Manifest_Bytes",
       lower(V."Package_Name") AS "Package_Name_Lower",
       V."PackageVersion_Id",
       V."Published_Date",
       H."Repository_Name" AS "Repository_Name",
       H."Tag_Name" AS "Tag_Name",
       V."Package_Version" AS "Version_Text"
  FROM "HelmChartDockerImages23" H
       JOIN "FeedPackageVersions_Extended" V ON V."Feed_Id" = H."Chart_Feed_Id" AND V."PackageVersion_Id" = H."Chart_PackageVersion_Id";

CREATE FUNCTION "DockerImages_GetPotentialBaseImages_Filter"("@DockerImage_Id" integer)
RETURNS TABLE("Base_DockerImage_Id" integer, "Base_Feed_Id" integer, "Base_Image_Digest" text, "Base_Repository_Name" text, "DockerImage_Id" integer,
              "Image_Digest" varchar, "Max_LayerMatch_Sequence" integer, "Repository_Name" varchar)
LANGUAGE sql STABLE AS $f$
SELECT B."DockerImage_Id", BR."Feed_Id", B."Image_Digest", BR."Repository_Name", I."DockerImage_Id", I."Image_Digest", max(BL."Layer_Sequence"), IR."Repository_Name"
  FROM "DockerImages" I
       JOIN "DockerRepositories" IR ON IR."DockerRepository_Id" = I."DockerRepository_Id"
       JOIN "DockerImages" B ON B."DockerImage_Id" <> I."DockerImage_Id" AND B."Image_Digest" <> I."Image_Digest"
       JOIN "DockerRepositories" BR ON BR."DockerRepository_Id" = B."DockerRepository_Id"
       JOIN "DockerImageLayers" BL ON BL."DockerImage_Id" = B."DockerImage_Id"
 WHERE I."DockerImage_Id" = "@DockerImage_Id"
 GROUP BY B."DockerImage_Id", BR."Feed_Id", B."Image_Digest", BR."Repository_Name", I."DockerImage_Id", I."Image_Digest", IR."Repository_Name"
HAVING bool_and(EXISTS (SELECT 1 FROM "DockerImageLayers" IL WHERE IL."DockerImage_Id" = I."DockerImage_Id" AND IL."Layer_Sequence" = BL."Layer_Sequence" AND IL."DockerBlob_Id" = BL."DockerBlob_Id"))
   AND count(*) < (SELECT count(*) FROM "DockerImageLayers" IL WHERE IL."DockerImage_Id" = I."DockerImage_Id")
$f$;

CREATE FUNCTION "DockerImages_EnsureBlob"("@Feed_Id" integer, "@Blob_Digest" text, "@MediaType_Name" text)
RETURNS integer
LANGUAGE sql AS $f$
INSERT INTO "DockerBlobs" ("Feed_Id", "Blob_Digest", "Blob_Size", "MediaType_Name", "Cached_Indicator", "Download_Count")
SELECT "@Feed_Id", "@Blob_Digest", 0, NULLIF("@MediaType_Name", ''), FALSE, 0
 WHERE NOT EXISTS (SELECT 1 FROM "DockerBlobs" WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND "Blob_Digest" = "@Blob_Digest");
SELECT "DockerBlob_Id" FROM "DockerBlobs" WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND "Blob_Digest" = "@Blob_Digest" ORDER BY "DockerBlob_Id" LIMIT 1;
$f$;

CREATE OR REPLACE FUNCTION "DockerBlobs_CreateOrUpdateBlob"("@Feed_Id" integer, "@Blob_Digest" varchar, "@Blob_Size" bigint, "@MediaType_Name" varchar, "@Cached_Indicator" boolean, "@Download_Count" integer, INOUT "@DockerBlob_Id" integer)
LANGUAGE sql AS $f$
UPDATE "DockerBlobs" SET "Blob_Size" = COALESCE("@Blob_Size", "Blob_Size"), "MediaType_Name" = COALESCE("@MediaType_Name", "MediaType_Name"),
       "Cached_Indicator" = COALESCE("@Cached_Indicator", "Cached_Indicator"), "Download_Count" = COALESCE("@Download_Count", "Download_Count")
 WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND "Blob_Digest" = "@Blob_Digest";
INSERT INTO "DockerBlobs" ("Feed_Id", "Blob_Digest", "Blob_Size", "MediaType_Name", "Cached_Indicator", "Download_Count")
SELECT "@Feed_Id", "@Blob_Digest", COALESCE("@Blob_Size", 0), "@MediaType_Name", COALESCE("@Cached_Indicator", FALSE), COALESCE("@Download_Count", 0)
 WHERE NOT EXISTS (SELECT 1 FROM "DockerBlobs" WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND "Blob_Digest" = "@Blob_Digest");
SELECT "DockerBlob_Id" FROM "DockerBlobs" WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND "Blob_Digest" = "@Blob_Digest" ORDER BY "DockerBlob_Id" LIMIT 1
$f$;

CREATE OR REPLACE PROCEDURE "DockerBlobs_DeleteBlob"("@Feed_Id" integer, "@Blob_Digest" varchar)
LANGUAGE sql AS $f$
DELETE FROM "DockerBlobs" WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND "Blob_Digest" = "@Blob_Digest"
   AND NOT EXISTS (SELECT 1 FROM "DockerImageLayers" L WHERE L."DockerBlob_Id" = "DockerBlobs"."DockerBlob_Id")
   AND NOT EXISTS (SELECT 1 FROM "DockerImages" I WHERE I."ContainerConfigBlob_Id" = "DockerBlobs"."DockerBlob_Id")
$f$;

CREATE OR REPLACE FUNCTION "DockerBlobs_GetAllBlobs"("@Feed_Id" integer) RETURNS SETOF "DockerBlobs"
LANGUAGE sql AS $f$
SELECT * FROM "DockerBlobs" WHERE "@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id" ORDER BY "DockerBlob_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerBlobs_GetBlob"("@Blob_Digest" varchar) RETURNS SETOF "DockerBlobs"
LANGUAGE sql AS $f$
SELECT * FROM "DockerBlobs" WHERE "Blob_Digest" = "@Blob_Digest" ORDER BY "Feed_Id" NULLS FIRST LIMIT 1
$f$;

CREATE OR REPLACE FUNCTION "DockerBlobs_GetBlobFromId"("@DockerBlob_Id" integer) RETURNS SETOF "DockerBlobs"
LANGUAGE sql AS $f$
SELECT * FROM "DockerBlobs" WHERE "DockerBlob_Id" = "@DockerBlob_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerBlobs_GetBlobs"("@Feed_Id" integer, "@Blob_Digest" varchar) RETURNS SETOF "DockerBlobs"
LANGUAGE sql AS $f$
SELECT * FROM "DockerBlobs" WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND ("@Blob_Digest" IS NULL OR "Blob_Digest" = "@Blob_Digest") ORDER BY "DockerBlob_Id"
$f$;

CREATE OR REPLACE PROCEDURE "DockerBlobs_IncrementDownloadCount"("@Feed_Id" integer, "@Blob_Digest" varchar)
LANGUAGE sql AS $f$
UPDATE "DockerBlobs" SET "Download_Count" = "Download_Count" + 1, "LastRequested_Date" = now() WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND "Blob_Digest" = "@Blob_Digest"
$f$;

CREATE OR REPLACE PROCEDURE "DockerBlobs_StartUpload"("@Feed_Id" integer, "@Upload_Id" varchar)
LANGUAGE sql AS $f$
INSERT INTO "DockerBlobUploads" ("Feed_Id", "Upload_Id", "BytesReceived_Count", "LatestChunkReceived_Date") VALUES ("@Feed_Id", "@Upload_Id", 0, now())
$f$;

CREATE OR REPLACE PROCEDURE "DockerBlobs_RecordChunkUpload"("@Feed_Id" integer, "@Upload_Id" varchar, "@BytesReceived_Count" bigint, "@AdditionalData_Bytes" bytea, "@HashState_Bytes" bytea)
LANGUAGE sql AS $f$
UPDATE "DockerBlobUploads" SET "BytesReceived_Count" = COALESCE("@BytesReceived_Count", "BytesReceived_Count"), "AdditionalData_Bytes" = COALESCE("@AdditionalData_Bytes", "AdditionalData_Bytes"),
       "HashState_Bytes" = COALESCE("@HashState_Bytes", "HashState_Bytes"), "LatestChunkReceived_Date" = now()
 WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND "Upload_Id" = "@Upload_Id"
$f$;

CREATE OR REPLACE PROCEDURE "DockerBlobs_CompleteUpload"("@Feed_Id" integer, "@Upload_Id" varchar)
LANGUAGE sql AS $f$
DELETE FROM "DockerBlobUploads" WHERE "Feed_Id" IS NOT DISTINCT FROM "@Feed_Id" AND "Upload_Id" = "@Upload_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerBlobs_GetUploads"("@Feed_Id" integer, "@Upload_Id" varchar) RETURNS SETOF "DockerBlobUploads"
LANGUAGE sql AS $f$
SELECT * FROM "DockerBlobUploads" WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND ("@Upload_Id" IS NULL OR "Upload_Id" = "@Upload_Id") ORDER BY "DockerBlobUpload_Id"
$f$;

CREATE OR REPLACE PROCEDURE "DockerBlobs_RecordScanData"("@DockerBlob_Id" integer, "@BlobInfo_Configuration" xml, "@BlobPackages_Table" jsonb)
LANGUAGE sql AS $f$
UPDATE "DockerBlobs" SET "LastScan_Date" = now() WHERE "DockerBlob_Id" = "@DockerBlob_Id";
INSERT INTO "DockerBlobInfos" ("DockerBlob_Id", "BlobInfo_Configuration") SELECT "@DockerBlob_Id", "@BlobInfo_Configuration" WHERE "@BlobInfo_Configuration" IS NOT NULL
ON CONFLICT ("DockerBlob_Id") DO UPDATE SET "BlobInfo_Configuration" = EXCLUDED."BlobInfo_Configuration";
DELETE FROM "DockerBlobPackages" WHERE "DockerBlob_Id" = "@DockerBlob_Id";
INSERT INTO "DockerBlobPackages" ("DockerBlob_Id", "PackageVersion_Id", "DatabasePath_Text")
SELECT DISTINCT ON (E."PackageVersion_Id") "@DockerBlob_Id", E."PackageVersion_Id", COALESCE(E."DatabasePath_Text", '')
  FROM jsonb_to_recordset(COALESCE("@BlobPackages_Table", '[]')) AS E("DatabasePath_Text" text, "PackageVersion_Id" int);
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_CreateOrUpdateRepository"("@Feed_Id" integer, "@Repository_Name" varchar, "@RepositoryIcon_Url" varchar, "@ShortDescription_Text" varchar, "@FullDescription_Text" text, "@Modified_Date" timestamptz, INOUT "@DockerRepository_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "DockerRepositories" ("Feed_Id", "Repository_Name", "RepositoryIcon_Url", "ShortDescription_Text", "FullDescription_Text", "Modified_Date")
VALUES ("@Feed_Id", "@Repository_Name", "@RepositoryIcon_Url", "@ShortDescription_Text", "@FullDescription_Text", COALESCE("@Modified_Date", now()))
ON CONFLICT ("Feed_Id", "Repository_Name") DO UPDATE SET "RepositoryIcon_Url" = COALESCE(EXCLUDED."RepositoryIcon_Url", "DockerRepositories"."RepositoryIcon_Url"),
       "ShortDescription_Text" = COALESCE(EXCLUDED."ShortDescription_Text", "DockerRepositories"."ShortDescription_Text"),
       "FullDescription_Text" = COALESCE(EXCLUDED."FullDescription_Text", "DockerRepositories"."FullDescription_Text"), "Modified_Date" = EXCLUDED."Modified_Date"
RETURNING "DockerRepository_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_CreateImage"("@Feed_Id" integer, "@Repository_Name" varchar, "@Tag_Name" varchar, "@Image_Digest" varchar, "@ManifestJson_Bytes" bytea, "@Cached_Indicator" boolean, "@ContainerConfigBlob_Id" integer, "@Download_Count" integer, "@Published_Date" timestamptz, "@Canonical_Tag_Name" varchar, INOUT "@DockerImage_Id" integer)
LANGUAGE plpgsql AS $f$
DECLARE repo_id integer;
        image_id integer;
BEGIN
    INSERT INTO "DockerRepositories" ("Feed_Id", "Repository_Name", "Modified_Date") VALUES ("@Feed_Id", "@Repository_Name", now()) ON CONFLICT ("Feed_Id", "Repository_Name") DO NOTHING;
    SELECT "DockerRepository_Id" INTO repo_id FROM "DockerRepositories" WHERE "Feed_Id" = "@Feed_Id" AND "Repository_Name" = "@Repository_Name";
    SELECT "DockerImage_Id" INTO image_id FROM "DockerImages" WHERE "DockerRepository_Id" = repo_id AND "Image_Digest" = "@Image_Digest";
    IF image_id IS NULL THEN
        INSERT INTO "DockerImages" ("DockerRepository_Id", "Image_Digest", "ManifestJson_Bytes", "Cached_Indicator", "ContainerConfigBlob_Id", "Download_Count", "Published_Date", "Canonical_Tag_Name")
        VALUES (repo_id, "@Image_Digest", "@ManifestJson_Bytes", COALESCE("@Cached_Indicator", FALSE), "@ContainerConfigBlob_Id", COALESCE("@Download_Count", 0), COALESCE("@Published_Date", now()), "@Canonical_Tag_Name")
        RETURNING "DockerImage_Id" INTO image_id;
    ELSE
        UPDATE "DockerImages" SET "ManifestJson_Bytes" = COALESCE("@ManifestJson_Bytes", "ManifestJson_Bytes"), "Cached_Indicator" = COALESCE("@Cached_Indicator", "Cached_Indicator"),
               "ContainerConfigBlob_Id" = COALESCE("@ContainerConfigBlob_Id", "ContainerConfigBlob_Id"), "Download_Count" = COALESCE("@Download_Count", "Download_Count"),
               "Published_Date" = COALESCE("@Published_Date", "Published_Date"), "Canonical_Tag_Name" = COALESCE("@Canonical_Tag_Name", "Canonical_Tag_Name")
         WHERE "DockerImage_Id" = image_id;
    END IF;
    IF "@Tag_Name" IS NOT NULL AND "@Tag_Name" <> '' THEN
        INSERT INTO "DockerRepositoryTags" ("DockerRepository_Id", "Tag_Name", "DockerImage_Id", "Created_Date", "CreatedBy_User_Name")
        VALUES (repo_id, "@Tag_Name", image_id, now(), "Session_GetUserName"())
        ON CONFLICT ("DockerRepository_Id", "Tag_Name") DO UPDATE SET "DockerImage_Id" = EXCLUDED."DockerImage_Id", "Created_Date" = EXCLUDED."Created_Date", "CreatedBy_User_Name" = EXCLUDED."CreatedBy_User_Name";
    END IF;
    UPDATE "DockerRepositories" SET "Modified_Date" = now() WHERE "DockerRepository_Id" = repo_id;
    "@DockerImage_Id" := image_id;
END
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_SetData"("@DockerImage_Id" integer, "@BlobDigests_Csv" text, "@BlobContentTypes_Csv" text, "@UseCommonBlobStorage_Indicator" boolean, "@ContainerConfigBlob_Digest" varchar, "@ContainerConfigBlob_ContentType" varchar, "@ImageType_Code" char)
LANGUAGE plpgsql AS $f$
DECLARE feed_id integer;
BEGIN
    SELECT CASE WHEN "@UseCommonBlobStorage_Indicator" THEN NULL ELSE DR."Feed_Id" END INTO feed_id
      FROM "DockerImages" DI JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = DI."DockerRepository_Id" WHERE DI."DockerImage_Id" = "@DockerImage_Id";
    DELETE FROM "DockerImageLayers" WHERE "DockerImage_Id" = "@DockerImage_Id";
    INSERT INTO "DockerImageLayers" ("DockerImage_Id", "Layer_Sequence", "DockerBlob_Id")
    SELECT "@DockerImage_Id", D.n, "DockerImages_EnsureBlob"(feed_id, D.digest, (string_to_array(COALESCE("@BlobContentTypes_Csv", ''), ','))[D.n])
      FROM unnest(string_to_array(NULLIF("@BlobDigests_Csv", ''), ',')) WITH ORDINALITY AS D(digest, n);
    UPDATE "DockerImages" SET "ImageType_Code" = "@ImageType_Code",
           "ContainerConfigBlob_Id" = CASE WHEN NULLIF("@ContainerConfigBlob_Digest", '') IS NULL THEN "ContainerConfigBlob_Id"
                                           ELSE "DockerImages_EnsureBlob"(feed_id, "@ContainerConfigBlob_Digest", "@ContainerConfigBlob_ContentType") END
     WHERE "DockerImage_Id" = "@DockerImage_Id";
END
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_CreateTag"("@DockerImage_Id" integer, "@Tag_Name" varchar, "@Comments_Text" text)
LANGUAGE sql AS $f$
INSERT INTO "DockerRepositoryTags" ("DockerRepository_Id", "Tag_Name", "DockerImage_Id", "Comments_Text", "Created_Date", "CreatedBy_User_Name")
SELECT "DockerRepository_Id", "@Tag_Name", "DockerImage_Id", "@Comments_Text", now(), "Session_GetUserName"() FROM "DockerImages" WHERE "DockerImage_Id" = "@DockerImage_Id"
ON CONFLICT ("DockerRepository_Id", "Tag_Name") DO UPDATE SET "DockerImage_Id" = EXCLUDED."DockerImage_Id", "Comments_Text" = EXCLUDED."Comments_Text",
       "Created_Date" = EXCLUDED."Created_Date", "CreatedBy_User_Name" = EXCLUDED."CreatedBy_User_Name"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_SetTag"("@DockerRepository_Id" integer, "@DockerImage_Id" integer, "@Tag_Name" varchar, "@Comments_Text" text, "@Created_Date" timestamptz)
LANGUAGE sql AS $f$
INSERT INTO "DockerRepositoryTags" ("DockerRepository_Id", "Tag_Name", "DockerImage_Id", "Comments_Text", "Created_Date", "CreatedBy_User_Name")
VALUES ("@DockerRepository_Id", "@Tag_Name", "@DockerImage_Id", "@Comments_Text", COALESCE("@Created_Date", now()), "Session_GetUserName"())
ON CONFLICT ("DockerRepository_Id", "Tag_Name") DO UPDATE SET "DockerImage_Id" = EXCLUDED."DockerImage_Id", "Comments_Text" = COALESCE(EXCLUDED."Comments_Text", "DockerRepositoryTags"."Comments_Text"),
       "Created_Date" = EXCLUDED."Created_Date"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_CreateOrUpdateTag"("@Feed_Id" integer, "@Repository_Name" varchar, "@Tag_Name" varchar, "@Image_Digest" varchar, "@Comments_Text" text, "@Created_Date" timestamptz)
LANGUAGE sql AS $f$
INSERT INTO "DockerRepositoryTags" ("DockerRepository_Id", "Tag_Name", "DockerImage_Id", "Comments_Text", "Created_Date", "CreatedBy_User_Name")
SELECT DR."DockerRepository_Id", "@Tag_Name", DI."DockerImage_Id", "@Comments_Text", COALESCE("@Created_Date", now()), "Session_GetUserName"()
  FROM "DockerRepositories" DR JOIN "DockerImages" DI ON DI."DockerRepository_Id" = DR."DockerRepository_Id"
 WHERE DR."Feed_Id" = "@Feed_Id" AND DR."Repository_Name" = "@Repository_Name" AND DI."Image_Digest" = "@Image_Digest"
ON CONFLICT ("DockerRepository_Id", "Tag_Name") DO UPDATE SET "DockerImage_Id" = EXCLUDED."DockerImage_Id", "Comments_Text" = EXCLUDED."Comments_Text", "Created_Date" = EXCLUDED."Created_Date"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_DeleteTag"("@Feed_Id" integer, "@Repository_Name" varchar, "@Tag_Name" varchar)
LANGUAGE sql AS $f$
DELETE FROM "DockerRepositoryTags" T USING "DockerRepositories" DR
 WHERE DR."DockerRepository_Id" = T."DockerRepository_Id" AND DR."Feed_Id" = "@Feed_Id" AND DR."Repository_Name" = "@Repository_Name" AND T."Tag_Name" = "@Tag_Name"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_DeleteImage"("@Feed_Id" integer, "@Repository_Name" varchar, "@Image_Digest" varchar)
LANGUAGE sql AS $f$
DELETE FROM "DockerImages" DI USING "DockerRepositories" DR
 WHERE DR."DockerRepository_Id" = DI."DockerRepository_Id" AND DR."Feed_Id" = "@Feed_Id" AND DR."Repository_Name" = "@Repository_Name" AND DI."Image_Digest" = "@Image_Digest"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_DeleteRepository"("@DockerRepository_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "DockerRepositories" WHERE "DockerRepository_Id" = "@DockerRepository_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetAnalysis"("@DockerImage_Id" integer) RETURNS SETOF "DockerImageAnalyses"
LANGUAGE sql AS $f$
SELECT * FROM "DockerImageAnalyses" WHERE "DockerImage_Id" = "@DockerImage_Id"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_SetAnalysis"("@DockerImage_Id" integer, "@Result_Code" char, "@Detail_Text" varchar)
LANGUAGE sql AS $f$
INSERT INTO "DockerImageAnalyses" ("DockerImage_Id", "Result_Code", "Detail_Text", "Analysis_Date") VALUES ("@DockerImage_Id", "@Result_Code", "@Detail_Text", now())
ON CONFLICT ("DockerImage_Id") DO UPDATE SET "Result_Code" = EXCLUDED."Result_Code", "Detail_Text" = EXCLUDED."Detail_Text", "Analysis_Date" = EXCLUDED."Analysis_Date"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_SetCanonicalTag"("@DockerImage_Id" integer, "@Tag_Name" varchar)
LANGUAGE sql AS $f$
UPDATE "DockerImages" SET "Canonical_Tag_Name" = "@Tag_Name" WHERE "DockerImage_Id" = "@DockerImage_Id"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_SetPublishedDate"("@Feed_Id" integer, "@Repository_Name" varchar, "@Image_Digest" varchar, "@Published_Date" timestamptz)
LANGUAGE sql AS $f$
UPDATE "DockerImages" DI SET "Published_Date" = "@Published_Date" FROM "DockerRepositories" DR
 WHERE DR."DockerRepository_Id" = DI."DockerRepository_Id" AND DR."Feed_Id" = "@Feed_Id" AND DR."Repository_Name" = "@Repository_Name" AND DI."Image_Digest" = "@Image_Digest"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_IncrementDownloadCount"("@Feed_Id" integer, "@Repository_Name" varchar, "@Image_Digest" varchar)
LANGUAGE sql AS $f$
UPDATE "DockerImages" DI SET "Download_Count" = DI."Download_Count" + 1, "LastDownload_Date" = now() FROM "DockerRepositories" DR
 WHERE DR."DockerRepository_Id" = DI."DockerRepository_Id" AND DR."Feed_Id" = "@Feed_Id" AND DR."Repository_Name" = "@Repository_Name" AND DI."Image_Digest" = "@Image_Digest"
$f$;

CREATE OR REPLACE PROCEDURE "DockerImages_PullCached"("@DockerImage_Id" integer)
LANGUAGE sql AS $f$
UPDATE "DockerImages" SET "Cached_Indicator" = FALSE WHERE "DockerImage_Id" = "@DockerImage_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetImage"("@Feed_Id" integer, "@Repository_Name" varchar, "@TagOrDigest_Name" varchar) RETURNS SETOF "DockerImages_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerImages_Extended" I
 WHERE I."Feed_Id" = "@Feed_Id" AND I."Repository_Name" = "@Repository_Name"
   AND (I."Image_Digest" = "@TagOrDigest_Name"
        OR I."DockerImage_Id" IN (SELECT T."DockerImage_Id" FROM "DockerRepositoryTags" T WHERE T."DockerRepository_Id" = I."DockerRepository_Id" AND T."Tag_Name" = "@TagOrDigest_Name"))
 LIMIT 1
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetImageById"("@DockerImage_Id" integer) RETURNS SETOF "DockerImages_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerImages_Extended" WHERE "DockerImage_Id" = "@DockerImage_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetImageFromDigest"("@Feed_Id" integer, "@Image_Digest" varchar) RETURNS SETOF "DockerImages_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerImages_Extended" WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND "Image_Digest" = "@Image_Digest"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetImages"("@Feed_Id" integer, "@Repository_Name" varchar) RETURNS SETOF "DockerImages_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerImages_Extended" WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND ("@Repository_Name" IS NULL OR "Repository_Name" = "@Repository_Name") ORDER BY "Published_Date" DESC
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetImageLayers"("@DockerImage_Id" integer) RETURNS SETOF "DockerImageLayers_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerImageLayers_Extended" WHERE "DockerImage_Id" = "@DockerImage_Id" ORDER BY "Layer_Sequence"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetImagePackages"("@DockerImage_Id" integer) RETURNS TABLE("DatabasePath_Text" text, "DockerImage_Id" integer, "Package_Name" varchar, "Package_Version" varchar, "PackageGroup_Name" varchar, "PackageName_Id" integer, "PackageType_Name" varchar, "PackageVersion_Id" integer, "Qualifier_Text" varchar)
LANGUAGE sql AS $f$
SELECT DISTINCT ON (BP."PackageVersion_Id") BP."DatabasePath_Text", L."DockerImage_Id", PN."Package_Name", PV."Package_Version", PN."PackageGroup_Name", PN."PackageName_Id", PN."PackageType_Name", PV."PackageVersion_Id", PV."Qualifier_Text"
  FROM "DockerImageLayers" L JOIN "DockerBlobPackages" BP ON BP."DockerBlob_Id" = L."DockerBlob_Id"
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = BP."PackageVersion_Id" JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id"
 WHERE L."DockerImage_Id" = "@DockerImage_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetImagePackagesByRepository"("@DockerRepository_Id" integer) RETURNS TABLE("DatabasePath_Text" text, "DockerImage_Id" integer, "Package_Name" varchar, "Package_Version" varchar, "PackageGroup_Name" varchar, "PackageName_Id" integer, "PackageType_Name" varchar, "PackageVersion_Id" integer, "Qualifier_Text" varchar)
LANGUAGE sql AS $f$
SELECT DISTINCT ON (L."DockerImage_Id", BP."PackageVersion_Id") BP."DatabasePath_Text", L."DockerImage_Id", PN."Package_Name", PV."Package_Version", PN."PackageGroup_Name", PN."PackageName_Id", PN."PackageType_Name", PV."PackageVersion_Id", PV."Qualifier_Text"
  FROM "DockerImages" DI JOIN "DockerImageLayers" L ON L."DockerImage_Id" = DI."DockerImage_Id" JOIN "DockerBlobPackages" BP ON BP."DockerBlob_Id" = L."DockerBlob_Id"
       JOIN "PackageVersionIds" PV ON PV."PackageVersion_Id" = BP."PackageVersion_Id" JOIN "PackageNameIds" PN ON PN."PackageName_Id" = PV."PackageName_Id"
 WHERE DI."DockerRepository_Id" = "@DockerRepository_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetRepositories"("@Feed_Id" integer, "@SearchTerm_Text" varchar) RETURNS SETOF "DockerRepositories_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerRepositories_Extended" WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id") AND ("@SearchTerm_Text" IS NULL OR "Repository_Name" ILIKE '%' || "@SearchTerm_Text" || '%') ORDER BY "Repository_Name"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetRepository"("@Repository_Id" integer) RETURNS SETOF "DockerRepositories_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerRepositories_Extended" WHERE "DockerRepository_Id" = "@Repository_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetRepositoryByName"("@Feed_Id" integer, "@Repository_Name" varchar) RETURNS SETOF "DockerRepositories_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerRepositories_Extended" WHERE "Feed_Id" = "@Feed_Id" AND "Repository_Name" = "@Repository_Name"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetTag"("@Feed_Id" integer, "@Repository_Name" varchar, "@Tag_Name" varchar) RETURNS SETOF "DockerRepositoryTags_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerRepositoryTags_Extended" WHERE "Feed_Id" = "@Feed_Id" AND "Repository_Name" = "@Repository_Name" AND "Tag_Name" = "@Tag_Name"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetTags"("@Feed_Id" integer, "@Repository_Name" varchar, "@PublishedBefore_Date" timestamptz, "@DockerImageTags_Count" integer, "@FeedIds_Csv" text) RETURNS SETOF "DockerRepositoryTags_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerRepositoryTags_Extended"
 WHERE ("@Feed_Id" IS NULL OR "Feed_Id" = "@Feed_Id")
   AND ("@FeedIds_Csv" IS NULL OR "Feed_Id"::text = ANY (string_to_array(replace("@FeedIds_Csv", ' ', ''), ',')))
   AND ("@Repository_Name" IS NULL OR "Repository_Name" = "@Repository_Name")
   AND ("@PublishedBefore_Date" IS NULL OR "Published_Date" < "@PublishedBefore_Date")
 ORDER BY "Published_Date" DESC
 LIMIT "@DockerImageTags_Count"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetTagsForImage"("@DockerImage_Id" integer) RETURNS SETOF "DockerRepositoryTags_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerRepositoryTags_Extended" WHERE "DockerImage_Id" = "@DockerImage_Id" ORDER BY "Tag_Name"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetLocalImages"("@FeedIds_Csv" text, "@RepositorySearch_Text" text, "@Cached_Indicator" boolean, "@OrderBy_Name" text, "@OrderByDesc_Indicator" boolean, "@Skip_Count" integer, "@Take_Count" integer) RETURNS SETOF "DockerRepositoryTags_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "DockerRepositoryTags_Extended"
 WHERE ("@FeedIds_Csv" IS NULL OR "Feed_Id"::text = ANY (string_to_array(replace("@FeedIds_Csv", ' ', ''), ',')))
   AND ("@RepositorySearch_Text" IS NULL OR "Repository_Name" ILIKE '%' || "@RepositorySearch_Text" || '%')
   AND ("@Cached_Indicator" IS NULL OR "Cached_Indicator" = "@Cached_Indicator")
 ORDER BY CASE WHEN COALESCE("@OrderByDesc_Indicator", FALSE) THEN NULL ELSE "Published_Date" END, "Published_Date" DESC
 OFFSET COALESCE("@Skip_Count", 0) LIMIT "@Take_Count"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetRetentionDataImages"("@Feed_Id" integer) RETURNS TABLE("Cached_Indicator" boolean, "DockerImage_Id" integer, "DockerRepository_Id" integer, "Download_Count" bigint, "Feed_Id" integer, "HasActiveUsage_Indicator" boolean, "Image_Digest" varchar, "Image_Size" bigint, "LastUsed_Date" timestamptz, "ManifestJson_Bytes" bytea, "Repository_Name" varchar, "Usage_LatestRemoved_Date" timestamptz)
LANGUAGE sql AS $f$
SELECT DI."Cached_Indicator", DI."DockerImage_Id", DI."DockerRepository_Id", DI."Download_Count"::bigint, DR."Feed_Id",
       EXISTS (SELECT 1 FROM "ContainerUsage" CU WHERE CU."Image_Id" = DI."Image_Digest" AND CU."ContainerStatus_Code" <> 'R'),
       DI."Image_Digest", (SELECT sum(B."Blob_Size")::bigint FROM "DockerImageLayers" L JOIN "DockerBlobs" B ON B."DockerBlob_Id" = L."DockerBlob_Id" WHERE L."DockerImage_Id" = DI."DockerImage_Id"),
       COALESCE(DI."LastDownload_Date", DI."Published_Date"), DI."ManifestJson_Bytes", DR."Repository_Name",
       (SELECT max(CU."Updated_Date") FROM "ContainerUsage" CU WHERE CU."Image_Id" = DI."Image_Digest")
  FROM "DockerImages" DI JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = DI."DockerRepository_Id"
 WHERE DR."Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetRetentionDataTags"("@Feed_Id" integer) RETURNS TABLE("DockerImage_Id" integer, "DockerRepository_Id" integer, "Feed_Id" integer, "ReferencedByHelmChart_Indicator" boolean, "Tag_Name" varchar)
LANGUAGE sql AS $f$
SELECT T."DockerImage_Id", T."DockerRepository_Id", DR."Feed_Id",
       EXISTS (SELECT 1 FROM "HelmChartDockerImages23" H WHERE H."DockerRepository_Id" = T."DockerRepository_Id" AND H."Tag_Name" = T."Tag_Name"), T."Tag_Name"
  FROM "DockerRepositoryTags" T JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = T."DockerRepository_Id"
 WHERE DR."Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE FUNCTION "DockerImages_GetEdgeNodeData"("@Feed_Id" integer) RETURNS TABLE("Download_Count" integer, "Feed_Id" integer, "Image_Digest" varchar, "LastDownload_Date" timestamptz)
LANGUAGE sql AS $f$
SELECT DI."Download_Count", DR."Feed_Id", DI."Image_Digest", DI."LastDownload_Date"
  FROM "DockerImages" DI JOIN "DockerRepositories" DR ON DR."DockerRepository_Id" = DI."DockerRepository_Id" WHERE DR."Feed_Id" = "@Feed_Id"
$f$;

CREATE OR REPLACE PROCEDURE "HelmChartDockerImages_CreateImage"("@DockerRepository_Name" varchar, "@Tag_Name" varchar, "@DockerFeed_Id" integer, "@DockerRepository_Id" integer, "@Chart_Feed_Id" integer, "@Chart_PackageVersion_Id" integer)
LANGUAGE sql AS $f$
INSERT INTO "HelmChartDockerImages23" ("Repository_Name", "Tag_Name", "DockerFeed_Id", "DockerRepository_Id", "Chart_Feed_Id", "Chart_PackageVersion_Id")
SELECT "@DockerRepository_Name", "@Tag_Name", "@DockerFeed_Id", "@DockerRepository_Id", "@Chart_Feed_Id", "@Chart_PackageVersion_Id"
 WHERE NOT EXISTS (SELECT 1 FROM "HelmChartDockerImages23" WHERE "Repository_Name" = "@DockerRepository_Name" AND "Tag_Name" = "@Tag_Name"
                      AND "Chart_Feed_Id" = "@Chart_Feed_Id" AND "Chart_PackageVersion_Id" = "@Chart_PackageVersion_Id")
$f$;

CREATE OR REPLACE PROCEDURE "HelmChartDockerImages_DeleteImage"("@HelmChartDockerImages_Id" integer)
LANGUAGE sql AS $f$
DELETE FROM "HelmChartDockerImages23" WHERE "HelmChartDockerImages_Id" = "@HelmChartDockerImages_Id"
$f$;

CREATE OR REPLACE FUNCTION "HelmChartDockerImages_GetImages"("@Chart_Feed_Id" integer, "@Chart_PackageVersion_Id" integer) RETURNS SETOF "HelmChartDockerImages_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "HelmChartDockerImages_Extended"
 WHERE ("@Chart_Feed_Id" IS NULL OR "Feed_Id" = "@Chart_Feed_Id") AND ("@Chart_PackageVersion_Id" IS NULL OR "PackageVersion_Id" = "@Chart_PackageVersion_Id")
$f$;

CREATE OR REPLACE FUNCTION "HelmChartDockerImages_GetImagesByTag"("@DockerFeed_Id" integer, "@Repository_Name" varchar, "@Tag_Name" varchar) RETURNS SETOF "HelmChartDockerImages_Extended"
LANGUAGE sql AS $f$
SELECT * FROM "HelmChartDockerImages_Extended"
 WHERE ("@DockerFeed_Id" IS NULL OR "Docker_Feed_Id" = "@DockerFeed_Id") AND "Repository_Name" = "@Repository_Name" AND ("@Tag_Name" IS NULL OR "Tag_Name" = "@Tag_Name")
$f$;
