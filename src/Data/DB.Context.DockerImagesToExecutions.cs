/*
 * Wraps named database procedures for container images, repositories and tags, event occurrences
 * and execution logs as typed methods on this part of DB.Context. Each method builds its argument
 * set with the matching ArgFactory call and passes it, with the procedure name as a string, to one
 * base-context helper: EnumerateTable or ExecuteTableAsync for row sets, ExecuteRow or
 * ExecuteRowAsync for a single nullable row, ExecuteNonQuery or ExecuteNonQueryAsync for writes,
 * and ExecuteScalar for one value. Most procedures have a synchronous and an Async twin that must
 * keep the same procedure name and argument list. DockerImages_GetPotentialBaseImages instead
 * opens a reader itself and pulls two result sets in a fixed order. No state is held here beyond
 * the context's own connection handling, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.AlreFen.Data;
#nullable enable
public static partial class DB
{
#pragma warning disable IDE1006 // Naming Styles
    public sealed partial class Context : AlreFenDatabaseContext
    {
        /// <summary>DockerImages_GetImageFromDigest table function</summary>
        public Task<IList<Tables.DockerImages_Extended>> DockerImages_GetImageFromDigestAsync(int? Feed_Id, string? Image_Digest)
        {
            // Returns every row the procedure yields as a list, so a digest lookup can come back
            // with zero or several images. Callers choose among them, and an empty list, not null,
            // is what they should expect when nothing matches.
            return this.ExecuteTableAsync<Tables.DockerImages_Extended>(
                procedureName: "DockerImages_GetImageFromDigest",
                ArgFactory.DockerImages_GetImageFromDigest(
                    Feed_Id: Feed_Id,
                    Image_Digest: Image_Digest
                )
            );
        }

        /// <summary>DockerImages_GetImageLayers table function</summary>
        public IEnumerable<Tables.DockerImageLayers_Extended> DockerImages_GetImageLayers(int? DockerImage_Id)
        {
            // Returns the result typed only as IEnumerable, unlike the Async twin's IList. Callers
            // that need Count or indexing should copy it into a list instead of relying on the
            // runtime type.
            return this.EnumerateTable<Tables.DockerImageLayers_Extended>(
                procedureName: "DockerImages_GetImageLayers",
                ArgFactory.DockerImages_GetImageLayers(
                    DockerImage_Id: DockerImage_Id
                )
            );
        }

        /// <summary>DockerImages_GetImageLayers table function</summary>
        public Task<IList<Tables.DockerImageLayers_Extended>> DockerImages_GetImageLayersAsync(int? DockerImage_Id)
        {
            // Async twin of DockerImages_GetImageLayers. The procedure name and ArgFactory call
            // must stay identical to the synchronous version, or the two paths would silently
            // return different data.
            return this.ExecuteTableAsync<Tables.DockerImageLayers_Extended>(
                procedureName: "DockerImages_GetImageLayers",
                ArgFactory.DockerImages_GetImageLayers(
                    DockerImage_Id: DockerImage_Id
                )
            );
        }

        /// <summary>DockerImages_GetImagePackages table function</summary>
        public IEnumerable<Tables.DockerImages_Packages> DockerImages_GetImagePackages(int? DockerImage_Id)
        {
            // Looks up package rows by a single image id. The nullable id is forwarded unchanged;
            // what a null id does is decided by the procedure, not by this method.
            return this.EnumerateTable<Tables.DockerImages_Packages>(
                procedureName: "DockerImages_GetImagePackages",
                ArgFactory.DockerImages_GetImagePackages(
                    DockerImage_Id: DockerImage_Id
                )
            );
        }

        /// <summary>DockerImages_GetImagePackages table function</summary>
        public Task<IList<Tables.DockerImages_Packages>> DockerImages_GetImagePackagesAsync(int? DockerImage_Id)
        {
            // Awaitable form of the package lookup by image id. It returns the helper's Task
            // directly without async/await, so any exception from building the arguments is thrown
            // synchronously, before a Task exists.
            return this.ExecuteTableAsync<Tables.DockerImages_Packages>(
                procedureName: "DockerImages_GetImagePackages",
                ArgFactory.DockerImages_GetImagePackages(
                    DockerImage_Id: DockerImage_Id
                )
            );
        }

        /// <summary>DockerImages_GetImagePackagesByRepository table function</summary>
        public IEnumerable<Tables.DockerImages_Packages> DockerImages_GetImagePackagesByRepository(int? DockerRepository_Id)
        {
            // Same row type as the per-image package query, but keyed by repository id. Code that
            // consumes DockerImages_Packages can serve both queries without mapping.
            return this.EnumerateTable<Tables.DockerImages_Packages>(
                procedureName: "DockerImages_GetImagePackagesByRepository",
                ArgFactory.DockerImages_GetImagePackagesByRepository(
                    DockerRepository_Id: DockerRepository_Id
                )
            );
        }

        /// <summary>DockerImages_GetImagePackagesByRepository table function</summary>
        public Task<IList<Tables.DockerImages_Packages>> DockerImages_GetImagePackagesByRepositoryAsync(int? DockerRepository_Id)
        {
            // Async twin of the repository-wide package query. It shares the
            // DockerImages_GetImagePackagesByRepository procedure name and argument set with the
            // synchronous method.
            return this.ExecuteTableAsync<Tables.DockerImages_Packages>(
                procedureName: "DockerImages_GetImagePackagesByRepository",
                ArgFactory.DockerImages_GetImagePackagesByRepository(
                    DockerRepository_Id: DockerRepository_Id
                )
            );
        }

        /// <summary>DockerImages_GetImages table function</summary>
        public IEnumerable<Tables.DockerImages_Extended> DockerImages_GetImages(int? Feed_Id, string? Repository_Name = null)
        {
            // Repository_Name defaults to null, so callers can pass only Feed_Id. A null name is
            // sent to the procedure as a null parameter value.
            return this.EnumerateTable<Tables.DockerImages_Extended>(
                procedureName: "DockerImages_GetImages",
                ArgFactory.DockerImages_GetImages(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name
                )
            );
        }

        /// <summary>DockerImages_GetImages table function</summary>
        public Task<IList<Tables.DockerImages_Extended>> DockerImages_GetImagesAsync(int? Feed_Id, string? Repository_Name = null)
        {
            // Async twin of DockerImages_GetImages with the same optional Repository_Name. Named
            // arguments keep Feed_Id and Repository_Name from being swapped when either changes.
            return this.ExecuteTableAsync<Tables.DockerImages_Extended>(
                procedureName: "DockerImages_GetImages",
                ArgFactory.DockerImages_GetImages(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name
                )
            );
        }

        /// <summary>DockerImages_GetLocalImages table function</summary>
        public IEnumerable<Tables.DockerRepositoryTags_Extended> DockerImages_GetLocalImages(string? FeedIds_Csv, string? RepositorySearch_Text, YNIndicator? Cached_Indicator, string? OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count)
        {
            // All seven filter, sort and window values are forwarded as given, with no checks
            // here. A negative Skip_Count, an unknown OrderBy_Name or a badly formed FeedIds_Csv
            // reaches the procedure unchanged, and the caller assembles the CSV text itself.
            return this.EnumerateTable<Tables.DockerRepositoryTags_Extended>(
                procedureName: "DockerImages_GetLocalImages",
                ArgFactory.DockerImages_GetLocalImages(
                    FeedIds_Csv: FeedIds_Csv,
                    RepositorySearch_Text: RepositorySearch_Text,
                    Cached_Indicator: Cached_Indicator,
                    OrderBy_Name: OrderBy_Name,
                    OrderByDesc_Indicator: OrderByDesc_Indicator,
                    Skip_Count: Skip_Count,
                    Take_Count: Take_Count
                )
            );
        }

        /// <summary>DockerImages_GetLocalImages table function</summary>
        public Task<IList<Tables.DockerRepositoryTags_Extended>> DockerImages_GetLocalImagesAsync(string? FeedIds_Csv, string? RepositorySearch_Text, YNIndicator? Cached_Indicator, string? OrderBy_Name, YNIndicator? OrderByDesc_Indicator, int? Skip_Count, int? Take_Count)
        {
            // Async twin of DockerImages_GetLocalImages. The seven arguments are passed by name,
            // so adding a parameter to the ArgFactory signature means updating both methods in
            // step.
            return this.ExecuteTableAsync<Tables.DockerRepositoryTags_Extended>(
                procedureName: "DockerImages_GetLocalImages",
                ArgFactory.DockerImages_GetLocalImages(
                    FeedIds_Csv: FeedIds_Csv,
                    RepositorySearch_Text: RepositorySearch_Text,
                    Cached_Indicator: Cached_Indicator,
                    OrderBy_Name: OrderBy_Name,
                    OrderByDesc_Indicator: OrderByDesc_Indicator,
                    Skip_Count: Skip_Count,
                    Take_Count: Take_Count
                )
            );
        }

        /// <summary>DockerImages_GetPotentialBaseImages table-valued function</summary>
        public Outputs.DockerImages_GetPotentialBaseImages DockerImages_GetPotentialBaseImages(int? DockerImage_Id)
        {
            // The args object is kept in a local, unlike the other methods, because it is needed
            // again after the reader has been consumed.
            var args = ArgFactory.DockerImages_GetPotentialBaseImages(
                DockerImage_Id: DockerImage_Id
            );

            // Requests a reader rather than a table or scalar so that more than one result set can
            // be read. The using block disposes the reader even if reading a result set throws.
            using (var reader = this.Execute(
                procedureName: "DockerImages_GetPotentialBaseImages",
                args,
                returnType: DatabaseCommandReturnType.Reader
            ))
            {
                // Reads the first result set and moves the reader on to the next. The order of
                // these two calls must match the order in which the procedure emits its result
                // sets, or rows would be mapped to the wrong type.
                var resultDockerImages_PotentialBaseImages = DatabaseContext.ReadAndAdvance<Tables.DockerImages_PotentialBaseImages>(reader);
                // The second result set is read only after the first has been consumed, which is
                // why these two statements cannot be swapped or parallelized.
                var resultDockerRepositoryTags_Extended = DatabaseContext.ReadAndAdvance<Tables.DockerRepositoryTags_Extended>(reader);

                // Copies output values back into args only after both result sets are read, since
                // ADO.NET makes output parameters available only once the rows before them have
                // been consumed.
                reader.CopyOutputValues(args);
                // Both lists are packed into one result object before the using block ends.
                // Dispose runs after this expression is built, so the already-read rows stay
                // valid.
                return new Outputs.DockerImages_GetPotentialBaseImages { 
                    DockerImages_PotentialBaseImages = resultDockerImages_PotentialBaseImages,
                    DockerRepositoryTags_Extended = resultDockerRepositoryTags_Extended
                };
            }
        }

        /// <summary>DockerImages_GetPotentialBaseImages table-valued function</summary>
        public async Task<Outputs.DockerImages_GetPotentialBaseImages> DockerImages_GetPotentialBaseImagesAsync(int? DockerImage_Id)
        {
            // Arguments are built before the awaited execute call, the same as in the synchronous
            // version, so that CopyOutputValues can write into them later.
            var args = ArgFactory.DockerImages_GetPotentialBaseImages(
                DockerImage_Id: DockerImage_Id
            );

            // ConfigureAwait(false) drops the captured synchronization context, so code after each
            // await may run on a thread-pool thread. Nothing in this method depends on the calling
            // thread.
            using (var reader = await this.ExecuteAsync(
                procedureName: "DockerImages_GetPotentialBaseImages",
                args,
                returnType: DatabaseCommandReturnType.Reader
            ).ConfigureAwait(false))
            {
                // The awaited reads run in sequence against one reader. Starting the second before
                // the first finishes would break the forward-only reader.
                var resultDockerImages_PotentialBaseImages = await DatabaseContext.ReadAndAdvanceAsync<Tables.DockerImages_PotentialBaseImages>(reader).ConfigureAwait(false);
                // Reads the tag rows second, matching the synchronous method's order and the
                // procedure's result set order.
                var resultDockerRepositoryTags_Extended = await DatabaseContext.ReadAndAdvanceAsync<Tables.DockerRepositoryTags_Extended>(reader).ConfigureAwait(false);

                // Runs only after both async reads have finished, for the same reason as in the
                // synchronous version: output values follow the rows.
                reader.CopyOutputValues(args);
                // Builds the same Outputs type as the synchronous method, so callers can switch
                // between the two without other changes.
                return new Outputs.DockerImages_GetPotentialBaseImages { 
                    DockerImages_PotentialBaseImages = resultDockerImages_PotentialBaseImages,
                    DockerRepositoryTags_Extended = resultDockerRepositoryTags_Extended
                };
            }
        }

        /// <summary>DockerImages_GetRepositories table function</summary>
        public IEnumerable<Tables.DockerRepositories_Extended> DockerImages_GetRepositories(int? Feed_Id, string? SearchTerm_Text = null)
        {
            // SearchTerm_Text is optional and defaults to null. With only Feed_Id given, the
            // procedure receives a null search term.
            return this.EnumerateTable<Tables.DockerRepositories_Extended>(
                procedureName: "DockerImages_GetRepositories",
                ArgFactory.DockerImages_GetRepositories(
                    Feed_Id: Feed_Id,
                    SearchTerm_Text: SearchTerm_Text
                )
            );
        }

        /// <summary>DockerImages_GetRepositories table function</summary>
        public Task<IList<Tables.DockerRepositories_Extended>> DockerImages_GetRepositoriesAsync(int? Feed_Id, string? SearchTerm_Text = null)
        {
            // Async twin of DockerImages_GetRepositories, sharing its optional SearchTerm_Text
            // default of null.
            return this.ExecuteTableAsync<Tables.DockerRepositories_Extended>(
                procedureName: "DockerImages_GetRepositories",
                ArgFactory.DockerImages_GetRepositories(
                    Feed_Id: Feed_Id,
                    SearchTerm_Text: SearchTerm_Text
                )
            );
        }

        /// <summary>DockerImages_GetRepository stored procedure</summary>
        public Tables.DockerRepositories_Extended? DockerImages_GetRepository(int? Repository_Id)
        {
            // Returns at most one row, and the nullable return type means callers must check for
            // null before using the repository.
            return this.ExecuteRow<Tables.DockerRepositories_Extended>(
                procedureName: "DockerImages_GetRepository",
                ArgFactory.DockerImages_GetRepository(
                    Repository_Id: Repository_Id
                )
            );
        }

        /// <summary>DockerImages_GetRepository stored procedure</summary>
        public Task<Tables.DockerRepositories_Extended?> DockerImages_GetRepositoryAsync(int? Repository_Id)
        {
            // The awaited result is nullable just like the synchronous method's, so awaiting it
            // does not guarantee a repository.
            return this.ExecuteRowAsync<Tables.DockerRepositories_Extended>(
                procedureName: "DockerImages_GetRepository",
                ArgFactory.DockerImages_GetRepository(
                    Repository_Id: Repository_Id
                )
            );
        }

        /// <summary>DockerImages_GetRepositoryByName stored procedure</summary>
        public Tables.DockerRepositories_Extended? DockerImages_GetRepositoryByName(int? Feed_Id, string? Repository_Name)
        {
            // Looks a repository up by feed and name rather than by id. The result is nullable, so
            // a failed lookup has to be handled by the caller.
            return this.ExecuteRow<Tables.DockerRepositories_Extended>(
                procedureName: "DockerImages_GetRepositoryByName",
                ArgFactory.DockerImages_GetRepositoryByName(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name
                )
            );
        }

        /// <summary>DockerImages_GetRepositoryByName stored procedure</summary>
        public Task<Tables.DockerRepositories_Extended?> DockerImages_GetRepositoryByNameAsync(int? Feed_Id, string? Repository_Name)
        {
            // Async twin of the by-name repository lookup. Its nullable result needs the same null
            // check.
            return this.ExecuteRowAsync<Tables.DockerRepositories_Extended>(
                procedureName: "DockerImages_GetRepositoryByName",
                ArgFactory.DockerImages_GetRepositoryByName(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name
                )
            );
        }

        /// <summary>DockerImages_GetRepositoryDiffs table function</summary>
        public IEnumerable<Tables.Docker_Diffs> DockerImages_GetRepositoryDiffs<TDockerRepositoryDiffEntry>(int? Feed_Id, IEnumerable<TDockerRepositoryDiffEntry> DockerRepos_Table)
        where TDockerRepositoryDiffEntry : TableTypes.IDockerRepositoryDiffEntry
        {
            // The generic parameter lets callers pass any sequence of a type implementing
            // IDockerRepositoryDiffEntry without first converting it to a sequence of the
            // interface. ArgFactory turns the sequence into the table-shaped argument.
            return this.EnumerateTable<Tables.Docker_Diffs>(
                procedureName: "DockerImages_GetRepositoryDiffs",
                ArgFactory.DockerImages_GetRepositoryDiffs(
                    Feed_Id: Feed_Id,
                    DockerRepos_Table: DockerRepos_Table
                )
            );
        }

        /// <summary>DockerImages_GetRepositoryDiffs table function</summary>
        public Task<IList<Tables.Docker_Diffs>> DockerImages_GetRepositoryDiffsAsync<TDockerRepositoryDiffEntry>(int? Feed_Id, IEnumerable<TDockerRepositoryDiffEntry> DockerRepos_Table)
        where TDockerRepositoryDiffEntry : TableTypes.IDockerRepositoryDiffEntry
        {
            // Async twin of the repository diff query. The same constraint on
            // TDockerRepositoryDiffEntry applies, and the entries go to ArgFactory unchanged.
            return this.ExecuteTableAsync<Tables.Docker_Diffs>(
                procedureName: "DockerImages_GetRepositoryDiffs",
                ArgFactory.DockerImages_GetRepositoryDiffs(
                    Feed_Id: Feed_Id,
                    DockerRepos_Table: DockerRepos_Table
                )
            );
        }

        /// <summary>DockerImages_GetRetentionDataImages table function</summary>
        public IEnumerable<Tables.DockerImages_Retention> DockerImages_GetRetentionDataImages(int? Feed_Id)
        {
            // Fetches image rows shaped as DockerImages_Retention for one feed. The synchronous
            // form returns IEnumerable, so it cannot be assumed to be indexable.
            return this.EnumerateTable<Tables.DockerImages_Retention>(
                procedureName: "DockerImages_GetRetentionDataImages",
                ArgFactory.DockerImages_GetRetentionDataImages(
                    Feed_Id: Feed_Id
                )
            );
        }

        /// <summary>DockerImages_GetRetentionDataImages table function</summary>
        public Task<IList<Tables.DockerImages_Retention>> DockerImages_GetRetentionDataImagesAsync(int? Feed_Id)
        {
            // Async twin of the image retention query for a feed.
            return this.ExecuteTableAsync<Tables.DockerImages_Retention>(
                procedureName: "DockerImages_GetRetentionDataImages",
                ArgFactory.DockerImages_GetRetentionDataImages(
                    Feed_Id: Feed_Id
                )
            );
        }

        /// <summary>DockerImages_GetRetentionDataTags table function</summary>
        public IEnumerable<Tables.DockerRepositoryTags_Retention> DockerImages_GetRetentionDataTags(int? Feed_Id)
        {
            // Tag counterpart of the image retention query. It also takes only Feed_Id but returns
            // DockerRepositoryTags_Retention rows.
            return this.EnumerateTable<Tables.DockerRepositoryTags_Retention>(
                procedureName: "DockerImages_GetRetentionDataTags",
                ArgFactory.DockerImages_GetRetentionDataTags(
                    Feed_Id: Feed_Id
                )
            );
        }

        /// <summary>DockerImages_GetRetentionDataTags table function</summary>
        public Task<IList<Tables.DockerRepositoryTags_Retention>> DockerImages_GetRetentionDataTagsAsync(int? Feed_Id)
        {
            // Async twin of the tag retention query.
            return this.ExecuteTableAsync<Tables.DockerRepositoryTags_Retention>(
                procedureName: "DockerImages_GetRetentionDataTags",
                ArgFactory.DockerImages_GetRetentionDataTags(
                    Feed_Id: Feed_Id
                )
            );
        }

        /// <summary>DockerImages_GetTag stored procedure</summary>
        public Tables.DockerRepositoryTags_Extended? DockerImages_GetTag(int? Feed_Id, string? Repository_Name, string? Tag_Name)
        {
            // Identifies a tag by feed, repository name and tag name together. A nullable single
            // row comes back, and callers must handle null.
            return this.ExecuteRow<Tables.DockerRepositoryTags_Extended>(
                procedureName: "DockerImages_GetTag",
                ArgFactory.DockerImages_GetTag(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name,
                    Tag_Name: Tag_Name
                )
            );
        }

        /// <summary>DockerImages_GetTag stored procedure</summary>
        public Task<Tables.DockerRepositoryTags_Extended?> DockerImages_GetTagAsync(int? Feed_Id, string? Repository_Name, string? Tag_Name)
        {
            // Async twin of DockerImages_GetTag with the same three-part key and nullable result.
            return this.ExecuteRowAsync<Tables.DockerRepositoryTags_Extended>(
                procedureName: "DockerImages_GetTag",
                ArgFactory.DockerImages_GetTag(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name,
                    Tag_Name: Tag_Name
                )
            );
        }

        /// <summary>DockerImages_GetTagDiffs table function</summary>
        public IEnumerable<Tables.Docker_Diffs> DockerImages_GetTagDiffs<TDockerTagDiffEntry>(int? Feed_Id, IEnumerable<TDockerTagDiffEntry> DockerTags_Table)
        where TDockerTagDiffEntry : TableTypes.IDockerTagDiffEntry
        {
            // Same pattern as the repository diff query but for tags. The entry type must
            // implement IDockerTagDiffEntry, and the result uses the shared Docker_Diffs row type.
            return this.EnumerateTable<Tables.Docker_Diffs>(
                procedureName: "DockerImages_GetTagDiffs",
                ArgFactory.DockerImages_GetTagDiffs(
                    Feed_Id: Feed_Id,
                    DockerTags_Table: DockerTags_Table
                )
            );
        }

        /// <summary>DockerImages_GetTagDiffs table function</summary>
        public Task<IList<Tables.Docker_Diffs>> DockerImages_GetTagDiffsAsync<TDockerTagDiffEntry>(int? Feed_Id, IEnumerable<TDockerTagDiffEntry> DockerTags_Table)
        where TDockerTagDiffEntry : TableTypes.IDockerTagDiffEntry
        {
            // Async twin of the tag diff query. The generic constraint is repeated here because C#
            // does not carry constraints across methods.
            return this.ExecuteTableAsync<Tables.Docker_Diffs>(
                procedureName: "DockerImages_GetTagDiffs",
                ArgFactory.DockerImages_GetTagDiffs(
                    Feed_Id: Feed_Id,
                    DockerTags_Table: DockerTags_Table
                )
            );
        }

        /// <summary>DockerImages_GetTags table function</summary>
        public IEnumerable<Tables.DockerRepositoryTags_Extended> DockerImages_GetTags(
            int? Feed_Id = null,
            string? Repository_Name = null,
            DateTime? PublishedBefore_Date = null,
            int? DockerImageTags_Count = null,
            string? FeedIds_Csv = null
        )
        {
            // Every parameter is optional, so a call with no arguments sends all nulls. Named
            // arguments let callers set, for example, only PublishedBefore_Date and
            // DockerImageTags_Count.
            return this.EnumerateTable<Tables.DockerRepositoryTags_Extended>(
                procedureName: "DockerImages_GetTags",
                ArgFactory.DockerImages_GetTags(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name,
                    PublishedBefore_Date: PublishedBefore_Date,
                    DockerImageTags_Count: DockerImageTags_Count,
                    FeedIds_Csv: FeedIds_Csv
                )
            );
        }

        /// <summary>DockerImages_GetTags table function</summary>
        public Task<IList<Tables.DockerRepositoryTags_Extended>> DockerImages_GetTagsAsync(
            int? Feed_Id = null,
            string? Repository_Name = null,
            DateTime? PublishedBefore_Date = null,
            int? DockerImageTags_Count = null,
            string? FeedIds_Csv = null
        )
        {
            // Async twin of DockerImages_GetTags with the same five optional parameters and null
            // defaults.
            return this.ExecuteTableAsync<Tables.DockerRepositoryTags_Extended>(
                procedureName: "DockerImages_GetTags",
                ArgFactory.DockerImages_GetTags(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name,
                    PublishedBefore_Date: PublishedBefore_Date,
                    DockerImageTags_Count: DockerImageTags_Count,
                    FeedIds_Csv: FeedIds_Csv
                )
            );
        }

        /// <summary>DockerImages_GetTagsForImage table function</summary>
        public IEnumerable<Tables.DockerRepositoryTags_Extended> DockerImages_GetTagsForImage(int? DockerImage_Id)
        {
            // Lists tag rows tied to one image id, using the same row type as
            // DockerImages_GetTags, so display code can be shared.
            return this.EnumerateTable<Tables.DockerRepositoryTags_Extended>(
                procedureName: "DockerImages_GetTagsForImage",
                ArgFactory.DockerImages_GetTagsForImage(
                    DockerImage_Id: DockerImage_Id
                )
            );
        }

        /// <summary>DockerImages_GetTagsForImage table function</summary>
        public Task<IList<Tables.DockerRepositoryTags_Extended>> DockerImages_GetTagsForImageAsync(int? DockerImage_Id)
        {
            // Async twin of the per-image tag listing.
            return this.ExecuteTableAsync<Tables.DockerRepositoryTags_Extended>(
                procedureName: "DockerImages_GetTagsForImage",
                ArgFactory.DockerImages_GetTagsForImage(
                    DockerImage_Id: DockerImage_Id
                )
            );
        }

        /// <summary>DockerImages_IncrementDownloadCount stored procedure</summary>
        public void DockerImages_IncrementDownloadCount(int? Feed_Id, string? Repository_Name, string? Image_Digest)
        {
            // Write with no result. It identifies the image by feed, repository name and digest
            // rather than by image id, so callers without an id can still use it.
            this.ExecuteNonQuery(
                procedureName: "DockerImages_IncrementDownloadCount",
                ArgFactory.DockerImages_IncrementDownloadCount(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name,
                    Image_Digest: Image_Digest
                )
            );
        }

        /// <summary>DockerImages_IncrementDownloadCount stored procedure</summary>
        public Task DockerImages_IncrementDownloadCountAsync(int? Feed_Id, string? Repository_Name, string? Image_Digest)
        {
            // Async twin of the download counter update. The returned Task must be awaited for
            // failures to be observed.
            return this.ExecuteNonQueryAsync(
                procedureName: "DockerImages_IncrementDownloadCount",
                ArgFactory.DockerImages_IncrementDownloadCount(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name,
                    Image_Digest: Image_Digest
                )
            );
        }

        /// <summary>DockerImages_PullCached stored procedure</summary>
        public void DockerImages_PullCached(int? DockerImage_Id)
        {
            // Write keyed only by image id. Nothing is returned, so the call's effect can only be
            // seen by querying again.
            this.ExecuteNonQuery(
                procedureName: "DockerImages_PullCached",
                ArgFactory.DockerImages_PullCached(
                    DockerImage_Id: DockerImage_Id
                )
            );
        }

        /// <summary>DockerImages_PullCached stored procedure</summary>
        public Task DockerImages_PullCachedAsync(int? DockerImage_Id)
        {
            // Async twin of DockerImages_PullCached.
            return this.ExecuteNonQueryAsync(
                procedureName: "DockerImages_PullCached",
                ArgFactory.DockerImages_PullCached(
                    DockerImage_Id: DockerImage_Id
                )
            );
        }

        /// <summary>DockerImages_SetAnalysis stored procedure</summary>
        public void DockerImages_SetAnalysis(int? DockerImage_Id, string? Result_Code, string? Detail_Text)
        {
            // Stores Result_Code and Detail_Text for one image id. Both strings are forwarded as
            // given, with no length or null checks in this method.
            this.ExecuteNonQuery(
                procedureName: "DockerImages_SetAnalysis",
                ArgFactory.DockerImages_SetAnalysis(
                    DockerImage_Id: DockerImage_Id,
                    Result_Code: Result_Code,
                    Detail_Text: Detail_Text
                )
            );
        }

        /// <summary>DockerImages_SetAnalysis stored procedure</summary>
        public Task DockerImages_SetAnalysisAsync(int? DockerImage_Id, string? Result_Code, string? Detail_Text)
        {
            // Async twin of DockerImages_SetAnalysis.
            return this.ExecuteNonQueryAsync(
                procedureName: "DockerImages_SetAnalysis",
                ArgFactory.DockerImages_SetAnalysis(
                    DockerImage_Id: DockerImage_Id,
                    Result_Code: Result_Code,
                    Detail_Text: Detail_Text
                )
            );
        }

        /// <summary>DockerImages_SetCanonicalTag stored procedure</summary>
        public void DockerImages_SetCanonicalTag(int? DockerImage_Id, string? Tag_Name)
        {
            // Associates Tag_Name with an image id by calling the procedure. Tag_Name is passed
            // without validation.
            this.ExecuteNonQuery(
                procedureName: "DockerImages_SetCanonicalTag",
                ArgFactory.DockerImages_SetCanonicalTag(
                    DockerImage_Id: DockerImage_Id,
                    Tag_Name: Tag_Name
                )
            );
        }

        /// <summary>DockerImages_SetCanonicalTag stored procedure</summary>
        public Task DockerImages_SetCanonicalTagAsync(int? DockerImage_Id, string? Tag_Name)
        {
            // Async twin of DockerImages_SetCanonicalTag.
            return this.ExecuteNonQueryAsync(
                procedureName: "DockerImages_SetCanonicalTag",
                ArgFactory.DockerImages_SetCanonicalTag(
                    DockerImage_Id: DockerImage_Id,
                    Tag_Name: Tag_Name
                )
            );
        }

        /// <summary>DockerImages_SetData stored procedure</summary>
        public void DockerImages_SetData(int? DockerImage_Id, string? BlobDigests_Csv, string? BlobContentTypes_Csv, YNIndicator? UseCommonBlobStorage_Indicator, string? ContainerConfigBlob_Digest, string? ContainerConfigBlob_ContentType, string? ImageType_Code)
        {
            // Sends blob digests and content types as two separate CSV strings. The caller must
            // build them so that entries line up in the same order, because they are passed as
            // independent text values.
            this.ExecuteNonQuery(
                procedureName: "DockerImages_SetData",
                ArgFactory.DockerImages_SetData(
                    DockerImage_Id: DockerImage_Id,
                    BlobDigests_Csv: BlobDigests_Csv,
                    BlobContentTypes_Csv: BlobContentTypes_Csv,
                    UseCommonBlobStorage_Indicator: UseCommonBlobStorage_Indicator,
                    ContainerConfigBlob_Digest: ContainerConfigBlob_Digest,
                    ContainerConfigBlob_ContentType: ContainerConfigBlob_ContentType,
                    ImageType_Code: ImageType_Code
                )
            );
        }

        /// <summary>DockerImages_SetData stored procedure</summary>
        public Task DockerImages_SetDataAsync(int? DockerImage_Id, string? BlobDigests_Csv, string? BlobContentTypes_Csv, YNIndicator? UseCommonBlobStorage_Indicator, string? ContainerConfigBlob_Digest, string? ContainerConfigBlob_ContentType, string? ImageType_Code)
        {
            // Async twin of DockerImages_SetData. All seven arguments must match the synchronous
            // call, in name and in meaning, for both paths to store the same data.
            return this.ExecuteNonQueryAsync(
                procedureName: "DockerImages_SetData",
                ArgFactory.DockerImages_SetData(
                    DockerImage_Id: DockerImage_Id,
                    BlobDigests_Csv: BlobDigests_Csv,
                    BlobContentTypes_Csv: BlobContentTypes_Csv,
                    UseCommonBlobStorage_Indicator: UseCommonBlobStorage_Indicator,
                    ContainerConfigBlob_Digest: ContainerConfigBlob_Digest,
                    ContainerConfigBlob_ContentType: ContainerConfigBlob_ContentType,
                    ImageType_Code: ImageType_Code
                )
            );
        }

        /// <summary>DockerImages_SetPublishedDate stored procedure</summary>
        public void DockerImages_SetPublishedDate(int? Feed_Id, string? Repository_Name, string? Image_Digest, DateTime? Published_Date)
        {
            // Keyed by feed, repository name and digest like the download counter. Published_Date
            // is nullable and is passed through unchanged.
            this.ExecuteNonQuery(
                procedureName: "DockerImages_SetPublishedDate",
                ArgFactory.DockerImages_SetPublishedDate(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name,
                    Image_Digest: Image_Digest,
                    Published_Date: Published_Date
                )
            );
        }

        /// <summary>DockerImages_SetPublishedDate stored procedure</summary>
        public Task DockerImages_SetPublishedDateAsync(int? Feed_Id, string? Repository_Name, string? Image_Digest, DateTime? Published_Date)
        {
            // Async twin of DockerImages_SetPublishedDate.
            return this.ExecuteNonQueryAsync(
                procedureName: "DockerImages_SetPublishedDate",
                ArgFactory.DockerImages_SetPublishedDate(
                    Feed_Id: Feed_Id,
                    Repository_Name: Repository_Name,
                    Image_Digest: Image_Digest,
                    Published_Date: Published_Date
                )
            );
        }

        /// <summary>DockerImages_SetTag stored procedure</summary>
        public void DockerImages_SetTag(int? DockerRepository_Id, int? DockerImage_Id, string? Tag_Name, string? Comments_Text = null, DateTime? Created_Date = null)
        {
            // Comments_Text and Created_Date default to null, so the shortest call gives
            // repository id, image id and tag name. Nulls are sent as null parameter values.
            this.ExecuteNonQuery(
                procedureName: "DockerImages_SetTag",
                ArgFactory.DockerImages_SetTag(
                    DockerRepository_Id: DockerRepository_Id,
                    DockerImage_Id: DockerImage_Id,
                    Tag_Name: Tag_Name,
                    Comments_Text: Comments_Text,
                    Created_Date: Created_Date
                )
            );
        }

        /// <summary>DockerImages_SetTag stored procedure</summary>
        public Task DockerImages_SetTagAsync(int? DockerRepository_Id, int? DockerImage_Id, string? Tag_Name, string? Comments_Text = null, DateTime? Created_Date = null)
        {
            // Async twin of DockerImages_SetTag, with the same optional trailing parameters.
            return this.ExecuteNonQueryAsync(
                procedureName: "DockerImages_SetTag",
                ArgFactory.DockerImages_SetTag(
                    DockerRepository_Id: DockerRepository_Id,
                    DockerImage_Id: DockerImage_Id,
                    Tag_Name: Tag_Name,
                    Comments_Text: Comments_Text,
                    Created_Date: Created_Date
                )
            );
        }

        /// <summary>EventOccurrences_GetOccurrence stored procedure</summary>
        public Tables.EventOccurrences? EventOccurrences_GetOccurrence(int? EventOccurrence_Id)
        {
            // Fetches one event occurrence by id. The nullable return type means callers must
            // handle null.
            return this.ExecuteRow<Tables.EventOccurrences>(
                procedureName: "EventOccurrences_GetOccurrence",
                ArgFactory.EventOccurrences_GetOccurrence(
                    EventOccurrence_Id: EventOccurrence_Id
                )
            );
        }

        /// <summary>EventOccurrences_GetOccurrence stored procedure</summary>
        public Task<Tables.EventOccurrences?> EventOccurrences_GetOccurrenceAsync(int? EventOccurrence_Id)
        {
            // Async twin of the single occurrence lookup.
            return this.ExecuteRowAsync<Tables.EventOccurrences>(
                procedureName: "EventOccurrences_GetOccurrence",
                ArgFactory.EventOccurrences_GetOccurrence(
                    EventOccurrence_Id: EventOccurrence_Id
                )
            );
        }

        /// <summary>EventOccurrences_GetOccurrences table function</summary>
        public IEnumerable<Tables.EventOccurrences> EventOccurrences_GetOccurrences(
            int? Feed_Id = null,
            string? User_Name = null,
            int? Count = null
        )
        {
            // All three filters are optional. Count is forwarded unchanged, so a null or zero
            // Count is interpreted by the procedure, not by this method.
            return this.EnumerateTable<Tables.EventOccurrences>(
                procedureName: "EventOccurrences_GetOccurrences",
                ArgFactory.EventOccurrences_GetOccurrences(
                    Feed_Id: Feed_Id,
                    User_Name: User_Name,
                    Count: Count
                )
            );
        }

        /// <summary>EventOccurrences_GetOccurrences table function</summary>
        public Task<IList<Tables.EventOccurrences>> EventOccurrences_GetOccurrencesAsync(
            int? Feed_Id = null,
            string? User_Name = null,
            int? Count = null
        )
        {
            // Async twin of the occurrence listing with the same optional filters.
            return this.ExecuteTableAsync<Tables.EventOccurrences>(
                procedureName: "EventOccurrences_GetOccurrences",
                ArgFactory.EventOccurrences_GetOccurrences(
                    Feed_Id: Feed_Id,
                    User_Name: User_Name,
                    Count: Count
                )
            );
        }

        /// <summary>EventOccurrences_GetUsers table function</summary>
        public IEnumerable<Tables.EventOccurrences_Users> EventOccurrences_GetUsers()
        {
            // Takes no arguments, but still goes through ArgFactory so that every call uses the
            // same execution path.
            return this.EnumerateTable<Tables.EventOccurrences_Users>(
                procedureName: "EventOccurrences_GetUsers",
                ArgFactory.EventOccurrences_GetUsers()
            );
        }

        /// <summary>EventOccurrences_GetUsers table function</summary>
        public Task<IList<Tables.EventOccurrences_Users>> EventOccurrences_GetUsersAsync()
        {
            // Async twin of EventOccurrences_GetUsers.
            return this.ExecuteTableAsync<Tables.EventOccurrences_Users>(
                procedureName: "EventOccurrences_GetUsers",
                ArgFactory.EventOccurrences_GetUsers()
            );
        }

        /// <summary>Events_RaiseEvent stored procedure</summary>
        public void Events_RaiseEvent(
            string? Event_Code,
            int? Feed_Id = null,
            string? Detail1_Name = null,
            string? Detail1_Value = null,
            string? Detail2_Name = null,
            string? Detail2_Value = null,
            string? Detail3_Name = null,
            string? Detail3_Value = null,
            string? Detail4_Name = null,
            string? Detail4_Value = null
        )
        {
            // Event_Code is the only required argument. Up to four name and value detail pairs
            // follow, each defaulting to null, so callers fill only the pairs they need, for
            // example Detail1 alone.
            this.ExecuteNonQuery(
                procedureName: "Events_RaiseEvent",
                ArgFactory.Events_RaiseEvent(
                    Event_Code: Event_Code,
                    Feed_Id: Feed_Id,
                    Detail1_Name: Detail1_Name,
                    Detail1_Value: Detail1_Value,
                    Detail2_Name: Detail2_Name,
                    Detail2_Value: Detail2_Value,
                    Detail3_Name: Detail3_Name,
                    Detail3_Value: Detail3_Value,
                    Detail4_Name: Detail4_Name,
                    Detail4_Value: Detail4_Value
                )
            );
        }

        /// <summary>Events_RaiseEvent stored procedure</summary>
        public Task Events_RaiseEventAsync(
            string? Event_Code,
            int? Feed_Id = null,
            string? Detail1_Name = null,
            string? Detail1_Value = null,
            string? Detail2_Name = null,
            string? Detail2_Value = null,
            string? Detail3_Name = null,
            string? Detail3_Value = null,
            string? Detail4_Name = null,
            string? Detail4_Value = null
        )
        {
            // Async twin of Events_RaiseEvent. The ten named arguments must stay in step with the
            // synchronous version.
            return this.ExecuteNonQueryAsync(
                procedureName: "Events_RaiseEvent",
                ArgFactory.Events_RaiseEvent(
                    Event_Code: Event_Code,
                    Feed_Id: Feed_Id,
                    Detail1_Name: Detail1_Name,
                    Detail1_Value: Detail1_Value,
                    Detail2_Name: Detail2_Name,
                    Detail2_Value: Detail2_Value,
                    Detail3_Name: Detail3_Name,
                    Detail3_Value: Detail3_Value,
                    Detail4_Name: Detail4_Name,
                    Detail4_Value: Detail4_Value
                )
            );
        }

        /// <summary>EventTypes_GetEventTypes table function</summary>
        public IEnumerable<Tables.EventTypes> EventTypes_GetEventTypes()
        {
            // Parameterless listing of event types, routed through ArgFactory like the other
            // methods.
            return this.EnumerateTable<Tables.EventTypes>(
                procedureName: "EventTypes_GetEventTypes",
                ArgFactory.EventTypes_GetEventTypes()
            );
        }

        /// <summary>EventTypes_GetEventTypes table function</summary>
        public Task<IList<Tables.EventTypes>> EventTypes_GetEventTypesAsync()
        {
            // Async twin of EventTypes_GetEventTypes.
            return this.ExecuteTableAsync<Tables.EventTypes>(
                procedureName: "EventTypes_GetEventTypes",
                ArgFactory.EventTypes_GetEventTypes()
            );
        }

        /// <summary>Executions_AddLogEntry stored procedure</summary>
        public void Executions_AddLogEntry(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, VarBinaryInput LogEntry_Text, DateTime? LogEntry_Date)
        {
            // Writes one log entry for an execution and scope sequence. The text is passed as
            // VarBinaryInput rather than a string, and the level is a nullable int forwarded as
            // given.
            this.ExecuteNonQuery(
                procedureName: "Executions_AddLogEntry",
                ArgFactory.Executions_AddLogEntry(
                    Execution_Id: Execution_Id,
                    Scope_Sequence: Scope_Sequence,
                    LogEntry_Level: LogEntry_Level,
                    LogEntry_Text: LogEntry_Text,
                    LogEntry_Date: LogEntry_Date
                )
            );
        }

        /// <summary>Executions_AddLogEntry stored procedure</summary>
        public Task Executions_AddLogEntryAsync(int? Execution_Id, int? Scope_Sequence, int? LogEntry_Level, VarBinaryInput LogEntry_Text, DateTime? LogEntry_Date)
        {
            // Async twin of Executions_AddLogEntry with the same five arguments.
            return this.ExecuteNonQueryAsync(
                procedureName: "Executions_AddLogEntry",
                ArgFactory.Executions_AddLogEntry(
                    Execution_Id: Execution_Id,
                    Scope_Sequence: Scope_Sequence,
                    LogEntry_Level: LogEntry_Level,
                    LogEntry_Text: LogEntry_Text,
                    LogEntry_Date: LogEntry_Date
                )
            );
        }

        /// <summary>Executions_BeginExecution stored procedure</summary>
        public void Executions_BeginExecution(int? Execution_Id)
        {
            // Takes only the Execution_Id key that the other Executions_ methods also use.
            this.ExecuteNonQuery(
                procedureName: "Executions_BeginExecution",
                ArgFactory.Executions_BeginExecution(
                    Execution_Id: Execution_Id
                )
            );
        }

        /// <summary>Executions_BeginExecution stored procedure</summary>
        public Task Executions_BeginExecutionAsync(int? Execution_Id)
        {
            // Async twin of Executions_BeginExecution.
            return this.ExecuteNonQueryAsync(
                procedureName: "Executions_BeginExecution",
                ArgFactory.Executions_BeginExecution(
                    Execution_Id: Execution_Id
                )
            );
        }

        /// <summary>Executions_CancelExecution stored procedure</summary>
        public void Executions_CancelExecution(int? Execution_Id)
        {
            // Write keyed by Execution_Id with no result returned.
            this.ExecuteNonQuery(
                procedureName: "Executions_CancelExecution",
                ArgFactory.Executions_CancelExecution(
                    Execution_Id: Execution_Id
                )
            );
        }

        /// <summary>Executions_CancelExecution stored procedure</summary>
        public Task Executions_CancelExecutionAsync(int? Execution_Id)
        {
            // Async twin of Executions_CancelExecution.
            return this.ExecuteNonQueryAsync(
                procedureName: "Executions_CancelExecution",
                ArgFactory.Executions_CancelExecution(
                    Execution_Id: Execution_Id
                )
            );
        }

        /// <summary>Executions_CompleteExecution stored procedure</summary>
        public void Executions_CompleteExecution(int? Execution_Id, string? ExecutionStatus_Code = null)
        {
            // ExecutionStatus_Code is optional. When it is omitted, a null status code is sent to
            // the procedure.
            this.ExecuteNonQuery(
                procedureName: "Executions_CompleteExecution",
                ArgFactory.Executions_CompleteExecution(
                    Execution_Id: Execution_Id,
                    ExecutionStatus_Code: ExecutionStatus_Code
                )
            );
        }

        /// <summary>Executions_CompleteExecution stored procedure</summary>
        public Task Executions_CompleteExecutionAsync(int? Execution_Id, string? ExecutionStatus_Code = null)
        {
            // Async twin of Executions_CompleteExecution with the same optional status code.
            return this.ExecuteNonQueryAsync(
                procedureName: "Executions_CompleteExecution",
                ArgFactory.Executions_CompleteExecution(
                    Execution_Id: Execution_Id,
                    ExecutionStatus_Code: ExecutionStatus_Code
                )
            );
        }

        /// <summary>Executions_CompleteLogScope stored procedure</summary>
        public void Executions_CompleteLogScope(int? Execution_Id, int? Scope_Sequence, DateTime? End_Date)
        {
            // Identifies a log scope by Execution_Id plus Scope_Sequence, the same pair
            // Executions_AddLogEntry takes, and sends End_Date with it.
            this.ExecuteNonQuery(
                procedureName: "Executions_CompleteLogScope",
                ArgFactory.Executions_CompleteLogScope(
                    Execution_Id: Execution_Id,
                    Scope_Sequence: Scope_Sequence,
                    End_Date: End_Date
                )
            );
        }

        /// <summary>Executions_CompleteLogScope stored procedure</summary>
        public Task Executions_CompleteLogScopeAsync(int? Execution_Id, int? Scope_Sequence, DateTime? End_Date)
        {
            // Async twin of Executions_CompleteLogScope.
            return this.ExecuteNonQueryAsync(
                procedureName: "Executions_CompleteLogScope",
                ArgFactory.Executions_CompleteLogScope(
                    Execution_Id: Execution_Id,
                    Scope_Sequence: Scope_Sequence,
                    End_Date: End_Date
                )
            );
        }

        /// <summary>Executions_CreateExecution stored procedure</summary>
        public int? Executions_CreateExecution(
            DateTime? Start_Date,
            string? ExecutionMode_Code,
            string? ExecutionRunState_Code = null,
            string? ExecutionType_Name = null,
            string? Execution_Configuration = null,
            int? ScheduledTask_Id = null,
            int? Feed_Id = null,
            int? Connector_Id = null,
            int? FeedReplication_Id = null,
            int? Execution_Id = null
        )
        {
            // The only method in this file that returns a scalar. The int? result may be null, so
            // callers must check it before using it as an execution id. Only Start_Date and
            // ExecutionMode_Code are required, and the trailing 9 is passed to ExecuteScalar after
            // the arguments.
            return this.ExecuteScalar<int?>(
                procedureName: "Executions_CreateExecution",
                ArgFactory.Executions_CreateExecution(
                    Start_Date: Start_Date,
                    ExecutionMode_Code: ExecutionMode_Code,
                    ExecutionRunState_Code: ExecutionRunState_Code,
                    ExecutionType_Name: ExecutionType_Name,
                    Execution_Configuration: Execution_Configuration,
                    ScheduledTask_Id: ScheduledTask_Id,
                    Feed_Id: Feed_Id,
                    Connector_Id: Connector_Id,
                    FeedReplication_Id: FeedReplication_Id,
                    Execution_Id: Execution_Id
                ),
                9
            );
        }

#pragma warning restore IDE1006 // Naming Styles
    }
}
