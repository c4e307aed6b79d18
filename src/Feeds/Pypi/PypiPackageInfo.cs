/*
 * Carries light listing data for one package version: name, version string, summary, publish time,
 * whether it came through a connector, and an optional allow flag, all fixed at construction.
 */
using System;

namespace Privobex.AlreFen.Feeds.Pypi
{
    public sealed class PypiPackageInfo(
        string name, 
        string version, 
        string summary, 
        DateTimeOffset? published, 
        bool fromConnector, 
        bool? allow = null
    ) : IFilterablePackage
    {
        public string Name { get; } = name;
        public string Version { get; } = version;
        public string Summary { get; } = summary;
        public bool FromConnector { get; } = fromConnector;
        public DateTimeOffset? Published { get; } = published;
        public bool? Allow { get; } = allow;

        string IFilterablePackage.Name => this.Name;
        /// <summary>
        /// The only mutable member, reachable only through IFilterablePackage.
        /// </summary>
        PackageFilterStatus IFilterablePackage.FilterStatus { get; set; }
    }
}
