/*
 * Covariant sequence with a nullable TotalCount that can differ from the number of items
 * enumerated.
 */
using System.Collections.Generic;

namespace Privobex.AlreFen;

public interface ISequenceSubset<out T> : IEnumerable<T>
{
    int? TotalCount { get; }
}
