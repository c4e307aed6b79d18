/*
 * An exception for a system query option that the server rejects. It keeps the option's name and
 * builds a message that names the option.
 */
using System;

namespace Privobex.AlreFen.Feeds.NuGet.V2.OData
{
    public class SystemQueryNotSupportedException : Exception
    {
        public SystemQueryNotSupportedException(string systemQueryOption)
            : base(FormatMessage(systemQueryOption))
        {
            this.SystemQueryOption = systemQueryOption;
        }

        public SystemQueryNotSupportedException(string systemQueryOption, Exception inner)
            : base(FormatMessage(systemQueryOption), inner)
        {
            this.SystemQueryOption = systemQueryOption;
        }

        public string SystemQueryOption
        {
            get;
        }

        private static string FormatMessage(string systemQueryOption)
        {
            // A null or empty option name gives a generic message that names no option.
            if (string.IsNullOrEmpty(systemQueryOption))
                return "One of the specified system query options is not supported by this server.";

            return "The " + systemQueryOption + " system query option is not supported by this server.";
        }
    }
}
