/*
 * Declares a class-only marker attribute and a cached check for whether the code runs on Mono,
 * found by probing for the Mono.Runtime type.
 */
using System;
using System.Threading;
namespace Privobex.Data
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    internal sealed class DataDomainAttribute : Attribute { }
}

namespace Privobex.AlreFen
{
    public static class Helpers
    {
        public static bool IsMono => isMono.Value;

        /// <summary>
        /// PublicationOnly lets racing threads each run the probe, but every reader gets the first
        /// result stored.
        /// </summary>
        private static readonly Lazy<bool> isMono = new Lazy<bool>(GetIsMono, LazyThreadSafetyMode.PublicationOnly);

        private static bool GetIsMono() => Type.GetType("Mono.Runtime") != null;
    }
}
