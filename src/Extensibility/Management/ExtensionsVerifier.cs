/*
 * Unpacks every .progetx package in a folder into a scratch folder and loads each package's
 * assembly in a separate AppDomain, returning one ExtensionLoadResult per package.
 * GetAssemblyLoadResults wipes and recreates the scratch folder, creates the second domain, runs
 * binding redirection there, and creates an ExtensionsVerifier inside it, so
 * GetAssemblyLoadResultsInternal runs in that domain through the MarshalByRefObject proxy. It then
 * unloads the domain. Each assembly found goes through VerifyAssembly, which checks its attributes
 * against this assembly's version. Most per-package failures are stored in LoadExceptions instead
 * of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace Privobex.AlreFen.Extensibility.Management
{
    internal sealed class ExtensionsVerifier : MarshalByRefObject
    {
        /// <summary>
        /// Checks with the AlreFen assembly attribute required.
        /// </summary>
        public static void VerifyAssembly(Assembly asm)
        {
            VerifyAssembly(asm, true);
        }
        public static void VerifyAssembly(Assembly asm, bool requireAlreFenAssemblyAttribute)
        {
            if (requireAlreFenAssemblyAttribute)
            {
                // This is the version of the assembly holding the verifier. For example, a current
                // version of 2.1 and a MinimumVersion of 2.2 fail the check below, because 2.1 <
                // 2.2.
                var currentVersion = typeof(ExtensionsVerifier).Assembly.GetName().Version;
                if (asm.GetCustomAttribute<AlreFenAssemblyAttribute>() == null)
                    throw new MissingExtensionAttributeException(asm, typeof(AlreFenAssemblyAttribute));

                var deprecatedVersion = asm.GetCustomAttribute<DeprecatedInAlreFenVersionAttribute>();
                // Deprecation fails only when the current version has reached the deprecated
                // version and ErrorIfUsed is set. Otherwise the attribute is ignored.
                if (deprecatedVersion != null && currentVersion >= deprecatedVersion.DeprecatedVersion && deprecatedVersion.ErrorIfUsed)
                    throw new DeprecatedExtensionException(deprecatedVersion.DeprecatedVersion);

                var requiredVersion = asm.GetCustomAttribute<RequiredAlreFenVersionAttribute>();
                if (requiredVersion != null && currentVersion < requiredVersion.MinimumVersion)
                    throw new ExtensionNotSupportedException(requiredVersion.MinimumVersion);
            }
            // The returned types are discarded. The call forces the public types to load, so load
            // failures come out here as exceptions.
            asm.GetExportedTypes();
        }

        /// <summary>
        /// Runs inside the second domain, so every assembly loaded here belongs to that domain.
        /// </summary>
        private ExtensionLoadResult[] GetAssemblyLoadResultsInternal(string path, string shadowRoot)
        {
            var results = new List<ExtensionLoadResult>();

            if (Directory.Exists(shadowRoot))
            {
                var cleared = false;
                var attempts = 0;
                // Tries up to five times and sleeps one second after each of the first four
                // failures. That is about four seconds of waiting before the IOException on the
                // fifth failure.
                do
                {
                    try
                    {
                        ClearFolder(shadowRoot);
                        cleared = true;
                    }
                    catch (SystemException ex)
                    {
                        attempts++;
                        if (attempts >= 5)
                            throw new IOException(string.Format("The extension temporary directory ({0}) could not be cleared. A file in the directory may be locked.", shadowRoot), ex);
                        Thread.Sleep(1000);
                    }
                } while (!cleared);
            }
            else
            {
                Directory.CreateDirectory(shadowRoot);
            }

            foreach (var file in Directory.EnumerateFiles(path, "*.progetx"))
            {
                // Keeps only names that really end in .progetx, ignoring case.
                if (!file.EndsWith(".progetx", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Each result starts as a non-extension with no exceptions. The branches below set
                // it before it is added.
                var result = new ExtensionLoadResult { ExtensionPath = file, LoadExceptions = new Exception[0], IsExtension = false };

                try
                {
                    var fastzip = new FastZip();
                    // Each package goes into a subfolder named after the package file, and
                    // existing files are overwritten.
                    fastzip.ExtractZip(file, Path.Combine(shadowRoot, Path.GetFileNameWithoutExtension(file)), FastZip.Overwrite.Always, null, null, null, true);
                }
                catch (Exception ex)
                {
                    // A package that fails to extract is recorded with this single exception, and
                    // loading is skipped.
                    result.LoadExceptions = new[] { new FileLoadException(string.Format("The contents of extension '{0}' could not be extracted: {1}", Path.GetFileName(file), ex.Message), ex) };
                    results.Add(result);
                    continue;
                }

                try
                {
                    var fileName = Path.GetFileNameWithoutExtension(file);
                    var extractDir = Path.Combine(shadowRoot, Path.GetFileNameWithoutExtension(file));

                    var tempPath = Path.Combine(extractDir, fileName + ".dll");

                    // The lookup order is <name>.dll at the top level, then the same file inside
                    // progetx32 or progetx64, chosen by process bitness. IntPtr.Size of 4 means a
                    // 32-bit process.
                    if (!File.Exists(tempPath))
                    {
                        tempPath = Path.Combine(extractDir, IntPtr.Size == 4 ? "progetx32" : "progetx64");
                        if (Directory.Exists(tempPath))
                        {
                            tempPath = Path.Combine(tempPath, fileName + ".dll");
                            if (!File.Exists(tempPath))
                            {
                                // The architecture folder exists but holds no matching dll, so the
                                // result is kept with no exceptions and IsExtension false.
                                results.Add(result);
                                continue;
                            }
                        }
                        else if (Directory.Exists(Path.Combine(extractDir, IntPtr.Size == 4 ? "progetx64" : "progetx32")))
                        {
                            // For example, a 64-bit process given package Foo that has only a
                            // progetx32 folder throws with target 32.
                            throw new ExtensionTargetArchitectureException(fileName, IntPtr.Size == 4 ? 64 : 32);
                        }
                        else
                        {
                            // A package with neither a top-level dll nor any architecture folder
                            // is skipped and produces no result.
                            continue;
                        }
                    }

                    // AssemblyPath is set before verification, so a failed result still names the
                    // loaded file.
                    var asm = Assembly.LoadFrom(tempPath);
                    result.AssemblyPath = tempPath;
                    VerifyAssembly(asm);
                    result.IsExtension = true;
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Keeps the loader's individual exceptions instead of the wrapper.
                    result.LoadExceptions = ex.LoaderExceptions;
                }
                catch (Exception ex)
                {
                    result.LoadExceptions = new[] { ex };
                }

                results.Add(result);
            }

            return results.ToArray();
        }

        public static ExtensionLoadResult[] GetAssemblyLoadResults(string extensionsPath, string tempPath)
        {
            if (!Directory.Exists(extensionsPath))
                throw new ArgumentException("extensionsPath");
            if (string.IsNullOrEmpty(tempPath))
                throw new ArgumentNullException("tempPath");

            // The whole folder is deleted and recreated empty. A failed delete propagates to the
            // caller.
            if (Directory.Exists(tempPath))
                Directory.Delete(tempPath, true);

            Directory.CreateDirectory(tempPath);

            var secondDomain = AppDomain.CreateDomain("ExtensionsVerifier_tempDomain", AppDomain.CurrentDomain.Evidence, AppDomain.CurrentDomain.SetupInformation);
            // Binding redirection is turned on inside the new domain before any extension is
            // loaded there.
            secondDomain.DoCallBack(CoreRedirection.EnableAssemblyBinding);

            var redir =
                (ExtensionsVerifier) secondDomain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof (ExtensionsVerifier).FullName);

            // The call goes through the proxy and runs in the second domain.
            var results = redir.GetAssemblyLoadResultsInternal(extensionsPath, tempPath);

            // Unloading the domain releases the extension assemblies loaded by the verification.
            AppDomain.Unload(secondDomain);

            return results;
        }

        /// <summary>
        /// Deletes every file at every depth, then every subdirectory, and leaves the root folder
        /// in place.
        /// </summary>
        private static void ClearFolder(string path)
        {
            var toDelete = new List<string>();
            var enumerable = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories);
            foreach (var file in enumerable)
            {
                var attributes = File.GetAttributes(file);
                // The read-only flag is cleared first because File.Delete fails on read-only
                // files.
                if ((attributes & FileAttributes.ReadOnly) != 0)
                    File.SetAttributes(file, attributes & ~FileAttributes.ReadOnly);
                toDelete.Add(file);
            }

            foreach (var file in toDelete)
                File.Delete(file);

            var subPaths = Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);
            foreach (var subPath in subPaths)
                Directory.Delete(subPath, true);
        }
    }

    [Serializable]
    public sealed class ExtensionTargetArchitectureException : ExtensionException
    {
        /// <summary>
        /// target is a bit count. For example, 64 produces "requires platform of x64".
        /// </summary>
        public ExtensionTargetArchitectureException(string extensionName, int target)
            : base(string.Format("Extension {0} requires platform of x{1}.", extensionName, target))
        {
        }

        /// <summary>
        /// The serialization constructor needed by a [Serializable] exception so it can be rebuilt
        /// when deserialized.
        /// </summary>
        private ExtensionTargetArchitectureException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }

    [Serializable]
    public sealed class MissingExtensionAttributeException : ExtensionException
    {
        /// <summary>
        /// Used when a type, not an assembly, lacks the attribute. The message uses the type's full
        /// name.
        /// </summary>
        public MissingExtensionAttributeException(Type extensionType, Type attributeType)
            : base(string.Format("Type {0} is missing the required attribute {1}.", extensionType.FullName, attributeType.Name))
        {
        }
        public MissingExtensionAttributeException(Assembly extensionAssembly, Type attributeType)
            : base(string.Format("Assembly {0} is missing the required attribute {1}.", extensionAssembly.FullName, attributeType.Name))
        {
        }

        private MissingExtensionAttributeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            
            : base(info, context)
        {

        }
    }
}
