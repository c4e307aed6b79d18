/*
 * Read-only view of one package version: version and summary text, download count, optional last
 * download date, size, publish date, hash bytes, metadata and local file name.
 */
using System;

namespace Privobex.AlreFen.Data
{
	public interface IRpmVersion
	{
		string FullVersion_Text { get; }
		string Summary_Text { get; }
		int Download_Count { get; }
		DateTime? LastDownloaded_Date { get; }
		long Package_Size { get; }
		DateTime Published_Date { get; }
		byte[] SHA1_Bytes { get;}
		byte[] SHA256_Bytes { get; }
		byte[] Metadata_Bytes { get; }
		string Local_FileName_Text { get; }
	}
}
