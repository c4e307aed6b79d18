namespace Privobex.AlreFen.Feeds;

/// <summary>
/// Archive kind of a package file: Unspecified (0), Zip, Tar or Tgz.
/// </summary>
public enum PackageFileArchiveType
{
    Unspecified = 0,
    Zip = 1,
    Tar = 2,
    Tgz = 3
}
