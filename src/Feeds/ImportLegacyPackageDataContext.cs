/*
 * Carries two import flags: ignore failed packages, and verbose logging.
 */
using System.Runtime.CompilerServices;

namespace Privobex.AlreFen.Feeds;

internal sealed record ImportLegacyPackageDataContext(
    bool IgnoreFailedPackages,
    bool VerboseLogging
);
