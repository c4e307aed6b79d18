/*
 * Exception for an OData system query option the server does not handle, such as $expand. It
 * carries the option name and keeps it through runtime serialization, writing it in GetObjectData
 * and reading it back in the protected constructor under the same key.
 */
using System;
using System.Runtime.Serialization;

namespace Privobex.AlreFen.OData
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
        protected SystemQueryNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This key must match the one written in GetObjectData, or deserialization fails to
            // find the value.
            this.SystemQueryOption = info.GetString("SystemQueryOption");
        }

        public string SystemQueryOption { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SystemQueryOption", this.SystemQueryOption);
            base.GetObjectData(info, context);
        }

        private static string FormatMessage(string systemQueryOption)
        {
            // A null or empty option gives the generic message. For "$expand", the result is "The
            // $expand system query option is not supported by this server."
            if (string.IsNullOrEmpty(systemQueryOption))
                return "One of the specified system query options is not supported by this server.";
            else
                return string.Format("The {0} system query option is not supported by this server.", systemQueryOption);
        }
    }
}
