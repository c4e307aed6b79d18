/*
 * Pairs a Conan revision identifier with its time.
 */
namespace Privobex.AlreFen.Feeds.Conan;

public sealed record ConanRevision(
    string Revision,
    DateTime Time
);
