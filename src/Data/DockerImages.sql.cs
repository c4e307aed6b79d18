/*
 * Builds the parameter arrays for Docker image, tag and repository storage. This covers creating
 * and updating images, tags and repositories, deleting them, and reading images by feed,
 * repository and tag or digest, by id, by digest alone within a feed, or page by page across
 * several feeds. Each static method returns a new array in its own argument order and holds no
 * state. Images are addressed either by DockerImage_Id or by feed plus repository name plus tag or
 * digest, and repositories either by a numeric id or by feed plus name. Repository names are
 * declared as AnsiString of size 255 and digests as AnsiString of size 128 in every builder here.
 */
namespace Privobex.AlreFen.Data
{
    using Privobex.Data;
    using System;
    using System.Collections.Generic;

    partial class DB
    {
        partial class Context
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Adds or updates a Docker image to the database.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_CreateImage(
                    int? Feed_Id,
                    string Repository_Name,
                    string Tag_Name,
                    string Image_Digest,
                    Privobex.Data.VarBinaryInput ManifestJson_Bytes,
                    Privobex.Data.YNIndicator? Cached_Indicator,
                    int? ContainerConfigBlob_Id,
                    int? Download_Count = null,
                    DateTime? Published_Date = null,
                    string Canonical_Tag_Name = null,
                    int? DockerImage_Id = null)
                {
                    // Eleven parameters are always sent, and the four trailing arguments default
                    // to null. ManifestJson_Bytes goes through ToSqlValue, so the database
                    // receives that conversion rather than the VarBinaryInput. Tag_Name is
                    // declared size 128 here while Canonical_Tag_Name is 255. DockerImage_Id is
                    // InputOutput, so the procedure can hand the image id back to the caller.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@Tag_Name", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Tag_Name),
                        new Privobex.Data.GenericDbParameter("@Image_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Image_Digest),
                        new Privobex.Data.GenericDbParameter("@ManifestJson_Bytes", System.Data.DbType.Binary, -1, System.Data.ParameterDirection.Input, ManifestJson_Bytes.ToSqlValue()),
                        new Privobex.Data.GenericDbParameter("@Cached_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, Cached_Indicator),
                        new Privobex.Data.GenericDbParameter("@ContainerConfigBlob_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ContainerConfigBlob_Id),
                        new Privobex.Data.GenericDbParameter("@Download_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Download_Count),
                        new Privobex.Data.GenericDbParameter("@Published_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Published_Date),
                        new Privobex.Data.GenericDbParameter("@Canonical_Tag_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Canonical_Tag_Name),
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, DockerImage_Id)
                    };
                }

                /// <summary>
                /// Adds or updates a Docker repository to the database.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_CreateOrUpdateRepository(
                    int? Feed_Id,
                    string Repository_Name,
                    string RepositoryIcon_Url,
                    string ShortDescription_Text,
                    string FullDescription_Text,
                    DateTime? Modified_Date = null,
                    int? DockerRepository_Id = null)
                {
                    // RepositoryIcon_Url is an AnsiString of size 1000, ShortDescription_Text is
                    // Unicode of size 100, and FullDescription_Text is Unicode with size -1.
                    // Modified_Date and DockerRepository_Id default to null, and the id is
                    // InputOutput so a value can come back from the procedure.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@RepositoryIcon_Url", System.Data.DbType.AnsiString, 1000, System.Data.ParameterDirection.Input, RepositoryIcon_Url),
                        new Privobex.Data.GenericDbParameter("@ShortDescription_Text", System.Data.DbType.String, 100, System.Data.ParameterDirection.Input, ShortDescription_Text),
                        new Privobex.Data.GenericDbParameter("@FullDescription_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, FullDescription_Text),
                        new Privobex.Data.GenericDbParameter("@Modified_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Modified_Date),
                        new Privobex.Data.GenericDbParameter("@DockerRepository_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.InputOutput, DockerRepository_Id)
                    };
                }

                /// <summary>
                /// Adds or updates the existing tag.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_CreateOrUpdateTag(
                    int? Feed_Id,
                    string Repository_Name,
                    string Tag_Name,
                    string Image_Digest,
                    string Comments_Text,
                    DateTime? Created_Date = null)
                {
                    // The tag is named by feed, repository and tag name, and Image_Digest gives
                    // the image it should point at. Tag_Name is declared 255 here, against 128 in
                    // the CreateImage and DeleteTag builders, so a change to tag length must touch
                    // each of them. Created_Date defaults to null and is sent as DateTime.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@Tag_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Tag_Name),
                        new Privobex.Data.GenericDbParameter("@Image_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Image_Digest),
                        new Privobex.Data.GenericDbParameter("@Comments_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, Comments_Text),
                        new Privobex.Data.GenericDbParameter("@Created_Date", System.Data.DbType.DateTime, -1, System.Data.ParameterDirection.Input, Created_Date)
                    };
                }

                /// <summary>
                /// Adds a new tag (without updating the image that it references).
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_CreateTag(
                    int? DockerImage_Id,
                    string Tag_Name,
                    string Comments_Text)
                {
                    // This refers to the image by DockerImage_Id rather than by feed, repository
                    // and digest, so no digest is passed. Comments_Text is Unicode with size -1,
                    // the same as in CreateOrUpdateTag.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerImage_Id),
                        new Privobex.Data.GenericDbParameter("@Tag_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Tag_Name),
                        new Privobex.Data.GenericDbParameter("@Comments_Text", System.Data.DbType.String, -1, System.Data.ParameterDirection.Input, Comments_Text)
                    };
                }

                /// <summary>
                /// Deletes a Docker image from the database based on its full name.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_DeleteImage(
                    int? Feed_Id,
                    string Repository_Name,
                    string Image_Digest)
                {
                    // The image is named by feed, repository and digest. No tag is passed, so this
                    // builder cannot target an image by tag.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@Image_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Image_Digest)
                    };
                }

                /// <summary>
                /// Deletes the specified repository
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_DeleteRepository(
                    int? DockerRepository_Id)
                {
                    // Only the numeric repository id is sent, unlike DeleteImage and DeleteTag,
                    // which name their target by feed and repository name.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerRepository_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerRepository_Id)
                    };
                }

                /// <summary>
                /// Deletes a Docker tag from the database.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_DeleteTag(
                    int? Feed_Id,
                    string Repository_Name,
                    string Tag_Name)
                {
                    // The tag is named by feed, repository and tag, with Tag_Name declared size
                    // 128 as in CreateImage.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@Tag_Name", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Tag_Name)
                    };
                }

                /// <summary>
                /// Gets the analysis of a Docker image based on its ID.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetAnalysis(
                    int? DockerImage_Id)
                {
                    // Only the image id is sent. Nothing here checks that the image exists or that
                    // the id is non-null.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerImage_Id)
                    };
                }

                /// <summary>
                /// Gets edge node Docker data related to a feed.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetEdgeNodeData(
                    int? Feed_Id)
                {
                    // This sends one Int32 feed id, passed as given, with the same shape as the
                    // feed sync data builder.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id)
                    };
                }

                /// <summary>
                /// Gets feed data used for Docker image sync
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetFeedSyncData(
                    int? Feed_Id)
                {
                    // This has the same single @Feed_Id shape as the edge node builder; the two
                    // differ only in the call the caller makes with the array.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id)
                    };
                }

                /// <summary>
                /// Gets the specified Docker image from the database.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetImage(
                    int? Feed_Id,
                    string Repository_Name,
                    string TagOrDigest_Name)
                {
                    // TagOrDigest_Name is one AnsiString of size 128 holding either a tag or a
                    // digest. This method does not tell the two apart, so both a tag such as
                    // latest and a digest go into the same parameter unchanged.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name),
                        new Privobex.Data.GenericDbParameter("@TagOrDigest_Name", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, TagOrDigest_Name)
                    };
                }

                /// <summary>
                /// Gets a Docker image from the database.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetImageById(
                    int? DockerImage_Id)
                {
                    // This looks up by the id that CreateImage can return through its InputOutput
                    // DockerImage_Id parameter.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerImage_Id)
                    };
                }

                /// <summary>
                /// Gets a table of images from the specified feed, including digests and created dates.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetImageDiffs(
                    int? Feed_Id,
                    System.Collections.IEnumerable DockerImages_Table)
                {
                    // DockerImages_Table goes through the two-argument constructor without DbType,
                    // size or direction, while the feed id beside it is a plain Int32 input.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@DockerImages_Table", DockerImages_Table)
                    };
                }

                /// <summary>
                /// Gets the specified Docker image from the database.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetImageFromDigest(
                    int? Feed_Id,
                    string Image_Digest)
                {
                    // This looks up by feed and digest with no repository name, unlike GetImage,
                    // which also needs the repository.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Image_Digest", System.Data.DbType.AnsiString, 128, System.Data.ParameterDirection.Input, Image_Digest)
                    };
                }

                /// <summary>
                /// Gets the layers for the specified Docker image with cached data.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetImageLayers(
                    int? DockerImage_Id)
                {
                    // This sends one image id input, the same shape as the packages and analysis
                    // builders.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerImage_Id)
                    };
                }

                /// <summary>
                /// Gets the packages for the specified Docker image with cached data.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetImagePackages(
                    int? DockerImage_Id)
                {
                    // This sends the same single image id as GetImageLayers; only the call made
                    // with the array differs.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerImage_Id)
                    };
                }

                /// <summary>
                /// Gets the packages for all images in a repository
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetImagePackagesByRepository(
                    int? DockerRepository_Id)
                {
                    // The lookup is keyed by DockerRepository_Id rather than DockerImage_Id.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerRepository_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerRepository_Id)
                    };
                }

                /// <summary>
                /// Gets docker images from this feed
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetImages(
                    int? Feed_Id,
                    string Repository_Name = null)
                {
                    // Repository_Name defaults to null, so a call with only a feed id still sends
                    // @Repository_Name with a null value.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name)
                    };
                }

                /// <summary>
                /// Gets Docker images from this feed
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetLocalImages(
                    string FeedIds_Csv,
                    string RepositorySearch_Text,
                    Privobex.Data.YNIndicator? Cached_Indicator,
                    string OrderBy_Name,
                    Privobex.Data.YNIndicator? OrderByDesc_Indicator,
                    int? Skip_Count,
                    int? Take_Count)
                {
                    // FeedIds_Csv carries several feed ids as one AnsiString with size -1, for
                    // example "1,4,9", with no splitting or validation here. OrderBy_Name is
                    // likewise free text. The two indicators are nullable YNIndicator values
                    // passed as is. Skip_Count and Take_Count are plain Int32 inputs, so
                    // Skip_Count 40 and Take_Count 20 become @Skip_Count=40 and @Take_Count=20
                    // unchanged.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@FeedIds_Csv", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, FeedIds_Csv),
                        new Privobex.Data.GenericDbParameter("@RepositorySearch_Text", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, RepositorySearch_Text),
                        new Privobex.Data.GenericDbParameter("@Cached_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, Cached_Indicator),
                        new Privobex.Data.GenericDbParameter("@OrderBy_Name", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, OrderBy_Name),
                        new Privobex.Data.GenericDbParameter("@OrderByDesc_Indicator", System.Data.DbType.AnsiStringFixedLength, -1, System.Data.ParameterDirection.Input, OrderByDesc_Indicator),
                        new Privobex.Data.GenericDbParameter("@Skip_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Skip_Count),
                        new Privobex.Data.GenericDbParameter("@Take_Count", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Take_Count)
                    };
                }

                /// <summary>
                /// Gets the potential base images of the specified Docker image.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetPotentialBaseImages(
                    int? DockerImage_Id)
                {
                    // This sends one image id input and nothing else, so any rules for matching
                    // base images live outside this builder.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@DockerImage_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, DockerImage_Id)
                    };
                }

                /// <summary>
                /// Gets Docker repositories from this feed
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetRepositories(
                    int? Feed_Id,
                    string SearchTerm_Text = null)
                {
                    // SearchTerm_Text defaults to null and is declared as an AnsiString of size
                    // 255, the same size as repository names.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@SearchTerm_Text", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, SearchTerm_Text)
                    };
                }

                /// <summary>
                /// Gets the specified repository
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetRepository(
                    int? Repository_Id)
                {
                    // This uses the name @Repository_Id, where DeleteRepository and
                    // GetImagePackagesByRepository use @DockerRepository_Id for a repository id.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Repository_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Repository_Id)
                    };
                }

                /// <summary>
                /// Gets a repository in the specified feed by its name.
                /// </summary>
                public static Privobex.Data.GenericDbParameter[] DockerImages_GetRepositoryByName(
                    int? Feed_Id,
                    string Repository_Name)
                {
                    // This finds a repository by feed and name, the same pair that
                    // CreateOrUpdateRepository takes, rather than by numeric id.
                    return new Privobex.Data.GenericDbParameter[]
                    {
                        new Privobex.Data.GenericDbParameter("@Feed_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Feed_Id),
                        new Privobex.Data.GenericDbParameter("@Repository_Name", System.Data.DbType.AnsiString, 255, System.Data.ParameterDirection.Input, Repository_Name)
                    };
                }
            }
        }
    }
}
