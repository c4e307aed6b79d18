using static Privobex.AlreFen.Data.Tables;

namespace Privobex.AlreFen.ScheduledTasks.Feed;

// The constructor half of AssetFeedCleanupTask.SmallAsset (the cleanup listing's compact row), as in AssetFeed.SmallAsset.
internal sealed partial class AssetFeedCleanupTask
{
    private readonly partial struct SmallAsset
    {
        /// <summary>
        /// A directory keeps a negative size (see IsDirectory); an item without a parent gets ParentId -1, which
        /// the listing reads as the feed root. LastUsed is the last download, else the last change.
        /// </summary>
        public SmallAsset(AssetItems_Extended item)
        {
            this.size = item.Directory_Indicator ? -1 : item.AssetItem_Size.GetValueOrDefault();
            this.ParentId = item.Parent_AssetItem_Id ?? -1;
            this.Downloads = item.Download_Count;
            this.Name = item.AssetItem_Name;
            this.LastUsed = item.LastDownloaded_Date ?? item.Modified_Date ?? item.Created_Date;
        }
    }
}
