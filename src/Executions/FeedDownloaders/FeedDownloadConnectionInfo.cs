/*
 * Carries the settings for reaching a remote feed. The generic download execution deserializes it
 * from persisted-object XML stored as a temporary file, builds a connector from it and passes
 * PackageNames on.
 */
using System;
using Privobex.AlreFen.Feeds;
using Privobex.Serialization;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

[Serializable]
public sealed record class FeedDownloadConnectionInfo
{
	[Persistent]
	public ConnectionType? ConnectionType { get; set; }

	[Persistent]
	public FeedType? ConnectorType { get; set; }

	[Persistent]
	public string Url { get; set; }

	[Persistent]
	public string ApiKey { get; set; }

	[Persistent]
	public string UserName { get; set; }

	[Persistent]
	public string Password { get; set; }

	[Persistent]
	public bool? UseBearerAuth { get; set; }

	[Persistent]
	public string AlreFenFeedName { get; set; }

	[Persistent]
	public int? MaximumPacakgesToImport { get; set; }

	[Persistent]
	public bool? Overwrite { get; set; }

	[Persistent]
	public string[] AllowFilter { get; set; }

	[Persistent]
	public string[] DenyFilter { get; set; }

	/// <summary>
	/// Null or empty selects every package; otherwise the downloaders match names against it
	/// ignoring case.
	/// </summary>
	[Persistent]
	public string[] PackageNames { get; set; }
}
