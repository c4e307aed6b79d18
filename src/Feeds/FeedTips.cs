/*
 * Tips that can be shown for a feed, as thirteen flags with one bit each from 1 to 4096. No member
 * is 0, so an empty set has no name and ToString prints 0.
 */
using System;

namespace Privobex.AlreFen.Feeds;

[Flags]
public enum FeedTips
{
    UseCiCdVersioning = 1,
    AddRetentionPolicy = 2,
    AddVulnerabilityScanner = 4,
    AddSecondaryFeed = 8,
    AggregateFeeds = 16,
    GplLicenseRestrictions = 32,
    PromotePackage = 64,
    PromoteToFeed = 128,
    AddPromoters = 256,
    AddConnectorFilters = 512,
    DownloadPackage = 1024,
    UseLicenseRestrictions = 2048,
    UseWithSca = 4096
}
