/*
 * Thrown when a request names a "$" query option the server does not support. It keeps the option
 * name in SystemQueryOption and carries it through binary serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Privobex.AlreFen.Feeds.NuGet.OData
{
    [Serializable]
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

        /// <summary>
        /// Reads the value that GetObjectData stores under "SystemQueryOption", so the two keys
        /// must stay the same.
        /// </summary>
        protected SystemQueryNotSupportedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { this.SystemQueryOption = info.GetString("SystemQueryOption"); }

        public string SystemQueryOption { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SystemQueryOption", this.SystemQueryOption);
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// A null or empty name gets a generic message; "$expand" gives "The $expand system query
        /// option is not supported by this server."
        /// </summary>
        private static string FormatMessage(string systemQueryOption)
        {
            if (String.IsNullOrEmpty(systemQueryOption))
                return "One of the specified system query options is not supported by this server.";
            else
                return string.Format("The {0} system query option is not supported by this server.", systemQueryOption);
        }
    }
}
