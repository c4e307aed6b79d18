/*
 * Single place to raise IndexOutOfRangeException, for callers to invoke instead of throwing
 * inline.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Privobex.AlreFen.Feeds.RubyGems.Marshal
{
    internal static class ThrowHelpers
    {
        /// <summary>
        /// NoInlining keeps the throw out of callers' bodies, and DoesNotReturn tells flow analysis
        /// that the call ends the path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DoesNotReturn]
        public static void ThrowIndexOutOfRangeException() => throw new IndexOutOfRangeException();
    }
}
