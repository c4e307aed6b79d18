/*
 * Exposes a disposable PDB file's id, age, portability, and source file names.
 */
using System.Collections.Immutable;

namespace Privobex.AlreFen.Symbols;

public interface IPdbFile : IDisposable
{
    ImmutableArray<byte> Id { get; }
    uint Age { get; }
    bool IsPortable { get; }
    IEnumerable<string> GetSourceFileNames();
}
