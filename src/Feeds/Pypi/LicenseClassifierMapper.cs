using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Privobex.AlreFen.Licenses;
using static Privobex.AlreFen.Licenses.LicenseMan;

namespace Privobex.AlreFen.Feeds.Pypi;

internal static partial class LicenseClassifierMapper
{
    /// <summary>
    /// Maps PyPi license classifiers to SPDX license identifiers.
    /// </summary>
    /// <remarks>
    /// The vast majority of these license identifiers are OSI Approved. The most notable
    /// exclusions are:
    /// <list type="bullet">
    /// <item><see href="https://spdx.org/licenses/Aladdin.html">Aladdin</see> via Aladdin Free Public License (AFPL).</item>
    /// <item><see href="https://spdx.org/licenses/Nokia.html">Nokia</see> via Nokia Open Source License (NOKOS).</item>
    /// </list>
    /// </remarks>
    private static readonly FrozenDictionary<string, string> classifierLookup = new Dictionary<string, string>() // https://pypi.org/classifiers/
    {
        ["License :: Aladdin Free Public License (AFPL)"] = "Aladdin",
        ["License :: CC0 1.0 Universal (CC0 1.0) Public Domain Dedication"] = "CC0-1.0",
        ["License :: CeCILL-B Free Software License Agreement (CECILL-B)"] = "CECILL-B",
        ["License :: Eiffel Forum License (EFL)"] = "EFL-1.0",
        ["License :: Netscape Public License (NPL)"] = "NPL-1.0",
        ["License :: Nokia Open Source License (NOKOS)"] = "Nokia",
        ["License :: OSI Approved :: Academic Free License (AFL)"] = "AFL-1.1",
        ["License :: OSI Approved :: Apache Software License"] = "Apache-1.0",
        ["License :: OSI Approved :: Apple Public Source License"] = "APSL-1.0",
        ["License :: OSI Approved :: Artistic License"] = "Artistic-1.0",
        ["License :: OSI Approved :: BSD License"] = "0BSD",
        ["License :: OSI Approved :: CEA CNRS Inria Logiciel Libre License, version 2.1 (CeCILL-2.1)"] = "CECILL-2.1",
        ["License :: OSI Approved :: Common Development and Distribution License 1.0 (CDDL-1.0)"] = "CDDL-1.0",
        ["License :: OSI Approved :: Common Public License"] = "CPL-1.0",
        ["License :: OSI Approved :: Eclipse Public License 1.0 (EPL-1.0)"] = "EPL-1.0",
        ["License :: OSI Approved :: Eclipse Public License 2.0 (EPL-2.0)"] = "EPL-2.0",
        ["License :: OSI Approved :: Eiffel Forum License"] = "EFL-1.0",
        ["License :: OSI Approved :: European Union Public Licence 1.0 (EUPL 1.0)"] = "EUPL-1.0",
        ["License :: OSI Approved :: European Union Public Licence 1.1 (EUPL 1.1)"] = "EUPL-1.1",
        ["License :: OSI Approved :: European Union Public Licence 1.2 (EUPL 1.2)"] = "EUPL-1.2",
        ["License :: OSI Approved :: GNU Affero General Public License v3"] = "AGPL-3.0-only",
        ["License :: OSI Approved :: GNU Affero General Public License v3 or later (AGPLv3+)"] = "AGPL-3.0-or-later",
        ["License :: OSI Approved :: GNU Free Documentation License (FDL)"] = "FDL",
        ["License :: OSI Approved :: GNU General Public License (GPL)"] = "GPL-1.0-only",
        ["License :: OSI Approved :: GNU General Public License v2 (GPLv2)"] = "GPL-2.0-only",
        ["License :: OSI Approved :: GNU General Public License v2 or later (GPLv2+)"] = "GPL-2.0-or-later",
        ["License :: OSI Approved :: GNU General Public License v3 (GPLv3)"] = "GPL-3.0-only",
        ["License :: OSI Approved :: GNU General Public License v3 or later (GPLv3+)"] = "GPL-3.0-or-later",
        ["License :: OSI Approved :: GNU Lesser General Public License v2 (LGPLv2)"] = "LGPL-2.0-only",
        ["License :: OSI Approved :: GNU Lesser General Public License v2 or later (LGPLv2+)"] = "LGPL-2.0-or-later",
        ["License :: OSI Approved :: GNU Lesser General Public License v3 (LGPLv3)"] = "LGPL-3.0-only",
        ["License :: OSI Approved :: GNU Lesser General Public License v3 or later (LGPLv3+)"] = "LGPL-3.0-or-later",
        ["License :: OSI Approved :: GNU Library or Lesser General Public License (LGPL)"] = "LGPL-2.0-only",
        ["License :: OSI Approved :: Historical Permission Notice and Disclaimer (HPND)"] = "HPND",
        ["License :: OSI Approved :: IBM Public License"] = "IPL-1.0",
        ["License :: OSI Approved :: ISC License (ISCL)"] = "ISC",
        ["License :: OSI Approved :: Intel Open Source License"] = "Intel",
        ["License :: OSI Approved :: MIT License"] = "MIT",
        ["License :: OSI Approved :: MIT No Attribution License (MIT-0)"] = "MIT-0",
        ["License :: OSI Approved :: MirOS License (MirOS)"] = "MirOS",
        ["License :: OSI Approved :: Motosoto License"] = "Motosoto",
        ["License :: OSI Approved :: Mozilla Public License 1.0 (MPL)"] = "MPL-1.0",
        ["License :: OSI Approved :: Mozilla Public License 1.1 (MPL 1.1)"] = "MPL-1.1",
        ["License :: OSI Approved :: Mozilla Public License 2.0 (MPL 2.0)"] = "MPL-2.0",
        ["License :: OSI Approved :: Mulan Permissive Software License v2 (MulanPSL-2.0)"] = "MulanPSL-2.0",
        ["License :: OSI Approved :: Nethack General Public License"] = "NPGL",
        ["License :: OSI Approved :: Nokia Open Source License"] = "Nokia",
        ["License :: OSI Approved :: Open Group Test Suite License"] = "OGTSL",
        ["License :: OSI Approved :: Open Software License 3.0 (OSL-3.0)"] = "OSL-3.0",
        ["License :: OSI Approved :: PostgreSQL License"] = "PostgreSQL",
        ["License :: OSI Approved :: Python License (CNRI Python License)"] = "CNRI-Python",
        ["License :: OSI Approved :: Python Software Foundation License"] = "PSF-2.0",
        ["License :: OSI Approved :: Qt Public License (QPL)"] = "QPL-1.0",
        ["License :: OSI Approved :: Ricoh Source Code Public License"] = "RSCPL",
        ["License :: OSI Approved :: SIL Open Font License 1.1 (OFL-1.1)"] = "OFL-1.1",
        ["License :: OSI Approved :: Sleepycat License"] = "Sleepycat",
        ["License :: OSI Approved :: Sun Industry Standards Source License (SISSL)"] = "SISSL",
        ["License :: OSI Approved :: Sun Public License"] = "SPL-1.0",
        ["License :: OSI Approved :: The Unlicense (Unlicense)"] = "Unlicense",
        ["License :: OSI Approved :: Universal Permissive License (UPL)"] = "UPL-1.0",
        ["License :: OSI Approved :: University of Illinois/NCSA Open Source License"] = "NCSA",
        ["License :: OSI Approved :: Vovida Software License 1.0"] = "VSL-1.0",
        ["License :: OSI Approved :: W3C License"] = "W3C",
        ["License :: OSI Approved :: X.Net License"] = "Xnet",
        ["License :: OSI Approved :: Zero-Clause BSD (0BSD)"] = "0BSD",
        ["License :: OSI Approved :: Zope Public License"] = "ZPL-1.1",
        ["License :: OSI Approved :: zlib/libpng License"] = "zlib"
    }.ToFrozenDictionary();

    public static PackageLicenseDeclaration GetPyPiLicenseDeclaration(IReadOnlyList<string>? classifiers, ReadOnlySpan<string?> licenses)
    {
        // An empty span goes straight to the classifiers. A non-empty span whose entries are all
        // null or unrecognized also ends up there, because nothing is returned unless builder
        // gains an entry.
        if (!licenses.IsEmpty)
        {
            var builder = new List<string>();

            foreach (var license in licenses)
            {
                // Null entries are skipped and unrecognized strings are dropped without failing
                // the whole declaration. Recognized ones keep their original order.
                if (license is not null && TryGetLicenseDefinition(license, out _))
                {
                    builder.Add(license);
                }
            }

            if (builder.Count > 0)
            {
                return new PackageLicenseDeclaration.Spdx(builder.ToArray());
            }
        }

        // A null or empty classifier list at this point means no license data was usable.
        if (classifiers is not { Count: > 0 })
        {
            return new PackageLicenseDeclaration.None();
        }

        var licenseBuilder = new List<string>();
        foreach (var classifier in classifiers)
        {
            // Only classifiers with the exact "License :: " prefix are considered. Others, such as
            // "Programming Language :: Python", are ignored, as are null entries.
            if (classifier is not null && classifier.StartsWith("License :: "))
            {
                // An exact table match wins, e.g. "License :: OSI Approved :: MIT License" gives
                // "MIT". Several classifiers can map to the same identifier, and such duplicates
                // are all added in the order they appear.
                if (classifierLookup.TryGetValue(classifier, out var id))
                {
                    licenseBuilder.Add(id);
                }
                else
                {
                    // This is the fallback for classifiers not in the table: the text inside the
                    // first pair of parentheses is taken. For example, "License :: OSI Approved ::
                    // Example License (EXL-2)" gives "EXL-2", while a classifier without
                    // parentheses contributes nothing.
                    var match = LicenseClassifierRegex().Match(classifier);
                    if (match.Success)
                    {
                        // The captured text is added as written, without being checked by
                        // TryGetLicenseDefinition.
                        licenseBuilder.Add(match.Groups[1].Value);
                    }
                }
            }
        }

        // Every classifier was non-license, unmapped or without parentheses, so there is nothing
        // to declare.
        if (licenseBuilder.Count == 0)
        {
            return new PackageLicenseDeclaration.None();
        }

        return new PackageLicenseDeclaration.Spdx(licenseBuilder.ToArray());
    }

    /// <summary>
    /// The lazy match stops at the first closing parenthesis after the first opening one.
    /// ExplicitCapture keeps only the numbered group 1, which holds the text between them.
    /// </summary>
    [GeneratedRegex(@"\((?<1>.*?)\)", RegexOptions.ExplicitCapture)]
    private static partial Regex LicenseClassifierRegex();
}
