/*
 * Persisted settings shared by every feed download: the target feed, the package limit, the
 * overwrite choice and the key of the stored connection file.
 */
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public abstract class FeedDownloadExecution : ManualExecution
{
	private protected FeedDownloadExecution()
	{
	}

	[Persistent]
	public int FeedId { get; set; }

	[Persistent]
	public int MaxCount { get; set; }

	[Persistent]
	public bool Overwrite { get; set; }

	[Persistent]
	public string ConnectionInfoId { get; set; }
}
