using System;
using System.Security.Cryptography;

namespace Privobex.AlreFen.Packages
{
    /// <summary>
    /// Provides an implementation of <see cref="SHA512"/> that may work in a number of environments.
    /// </summary>
    public static class NuGetPackageHashFactory
    {
        private static bool skipManaged = false;
        private static bool skipCng = false;

        /// <summary>
        /// Returns a new instance of an implementation of <see cref="SHA512"/>.
        /// Callers must attempt to dispose.
        /// </summary>
        public static SHA512 GetSHA512()
        {
            // A failure sets the flag for the rest of the process, so later calls go straight to
            // the next implementation instead of failing again.
            if (!skipManaged)
            {
                try
                {
                    // On .NET Framework this throws InvalidOperationException when Windows
                    // enforces FIPS-compliant algorithms.
                    return new SHA512Managed();
                }
                catch (InvalidOperationException)
                {
                    skipManaged = true;
                }
            }

            if (!skipCng)
            {
                try
                {
                    return SHA512.Create();
                }
                catch
                {
                    // Any exception here falls through to the crypto service provider.
                    skipCng = true;
                }
            }

            // This is the last fallback and is not guarded, so its exceptions reach the caller.
            return new SHA512CryptoServiceProvider();
        }
    }
}
