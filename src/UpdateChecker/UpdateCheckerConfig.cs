/*
 * Exposes the update checker's settings as static properties backed by one private instance
 * created with the name "UpdateChecker". Each getter and setter goes through the base class, and
 * IncludeBeta falls back to false when no boolean is stored. Versions are stored as text: a null
 * version is written as an empty string, and a blank or unparseable stored value reads back as
 * null. For example, "1.2.3" round-trips, while "abc" reads as null.
 */
using System;
using Privobex.AlreFen.Data;

namespace Privobex.AlreFen.UpdateChecker
{
    public sealed class UpdateCheckerConfig : AlreFenConfigBase
    {
        private UpdateCheckerConfig()
            : base("UpdateChecker")
        {
        }

        private static UpdateCheckerConfig i = new UpdateCheckerConfig();

        public static bool IncludeBeta
        {
            get { return i.ReadBoolean("IncludeBeta") ?? false; }
            set { i.WriteValue("IncludeBeta", value); }
        }
        public static Version SkipVersion
        {
            get { return i.ReadVersion("SkipVersion"); }
            set { i.WriteValue("SkipVersion", value); }
        }
        public static DateTime? HideUntil
        {
            get { return i.ReadDateTime("HideUntil"); }
            set { i.WriteValue("HideUntil", value); }
        }

        public static string LatestUpdates
        {
            get { return i.ReadValue("LatestUpdates"); }
            set { i.WriteValue("LatestUpdates", value); }
        }

        private Version ReadVersion(string key)
        {
            var value = base.ReadValue(key);
            if (string.IsNullOrWhiteSpace(value))
                return null;
            Version ver;
            Version.TryParse(value, out ver);
            return ver;
        }
        private void WriteValue(string key, Version value)
        {
            if (value == null)
            {
                base.WriteValue(key, string.Empty);
                return;
            }
            base.WriteValue(key, value.ToString());
        }
    }
}
