using System.Collections.Generic;

namespace Privobex.AlreFen.Feeds.NuGet
{
    /// <summary>
    /// Common interface to handle queries which modify a sequence, but also need to record the total count
    /// of records before filtering.
    /// </summary>
    /// <typeparam name="T">Type of the contents</typeparam>
    public interface ISequenceSubset<out T>:IEnumerable<T>
    {
        /// <summary>
        /// Originally query count.
        /// </summary>
        int? TotalCount { get; }
    }
}
