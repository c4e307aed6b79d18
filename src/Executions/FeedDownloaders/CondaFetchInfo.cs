/*
 * Identifies one Conda archive to download by name, version, subdir, build and archive format, and
 * prints it as a file name relative to its subdir.
 */
using Privobex.AlreFen.Feeds.Conda;
using Privobex.AlreFen.Feeds.Pypi;

namespace Privobex.AlreFen.Executions.FeedDownloaders;

public readonly struct CondaFetchInfo : IPackageFetchInfo
{
	public string Name { get; }

	public PackageVersion<PypiVersion> Version { get; }

	public string Subdir { get; }

	public string Build { get; }

	public CondaArchiveFormat Format { get; }

	private string Extension
	{
		get
		{
			if (Format != CondaArchiveFormat.TarBz2)
			{
				return ".conda";
			}
			return ".tar.bz2";
		}
	}

	string IPackageFetchInfo.Name => Name;

	public CondaFetchInfo(string name, PackageVersion<PypiVersion> version, string subdir, string build, CondaArchiveFormat format)
	{
		Name = name;
		Version = version;
		Subdir = subdir;
		Build = build;
		Format = format;
	}

	public override string ToString()
	{
		// For Subdir noarch, Name foo, Build 0 and TarBz2, this gives
		// noarch/foo-<version>-0.tar.bz2, and any other format ends in .conda.
		return $"{Subdir}/{Name}-{Version}-{Build}{Extension}";
	}
}
