/*
 * Flags for Conda channel data. Each member is a distinct power of two, from 1 to 64, so several
 * can be stored together in one integer and tested bit by bit.
 */
using System;

namespace Privobex.AlreFen.Feeds.Conda;

[Flags]
public enum ChannelFlags
{
    None = 0,
    ActivateD = 1,
    DeactivateD = 2,
    PostLink = 4,
    PreLink = 8,
    PreUnlink = 16,
    BinaryPrefix = 32,
    TextPrefix = 64
}
