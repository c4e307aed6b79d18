/*
 * Package format of a feed, with every value written out. Value 2 is UNUSED; it is hidden from
 * editor completion, marked Undisclosed, and keeps its slot so Npm stays 3 and the members after
 * it keep their numbers.
 */
using System.ComponentModel;

namespace Privobex.AlreFen.Feeds;

public enum FeedType
{
    NuGet = 0,
    Chocolatey = 1,
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Undisclosed]
    UNUSED = 2,
    Npm = 3,
    Bower = 4,
    Maven = 5,
    Universal = 6,
    PowerShell = 7,
    Docker = 8,
    RubyGems = 9,
    Vsix = 10,
    Asset = 11,
    Romp = 12,
    Debian = 13,
    Pypi = 14,
    Helm = 15,
    Rpm = 16,
    Cran = 17,
    Conda = 18,
    Debian2 = 19,
    Apk = 20,
    Pub = 21,
    Maven2 = 22,
    Terraform = 23,
    Cargo = 24,
    Conan = 25,
    Composer = 26
}
