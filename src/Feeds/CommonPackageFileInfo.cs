/*
 * Immutable record of one package file's name, download URL, size and publish time, set once in
 * the constructor and exposed only through get-only properties.
 */
using System;

namespace Privobex.AlreFen.Feeds
{
    public sealed class CommonPackageFileInfo
    {
        public CommonPackageFileInfo(string name, string downloadUrl, long size, DateTimeOffset published)
        {
            this.Name = name;
            this.DownloadUrl = downloadUrl;
            this.Size = size;
            this.Published = published;
        }

        public string Name { get; }
        public string DownloadUrl { get; }
        public long Size { get; }
        public DateTimeOffset Published { get; }
    }
}
