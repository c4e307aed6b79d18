/*
 * Conda archive format: TarBz2 (0) or Conda (1).
 */
namespace Privobex.AlreFen.Feeds.Conda;

public enum CondaArchiveFormat
{
    TarBz2 = 0,
    Conda = 1
}
