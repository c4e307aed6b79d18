/*
 * Exposes the internally stored user and group directory under a display name and description, and
 * overrides only its short description.
 */
using System.ComponentModel;

namespace Privobex.AlreFen.Security.UserDirectory
{
    [DisplayName("Built-In")]
    [Description("This directory provides access to internally-stored users and groups, and is used by the default Admin account first installed.")]
    public sealed class BuiltInDirectory : Privobex.AlreFen.Extensibility.UserDirectories.BuiltInDirectory
    {
        /// <summary>
        /// Returns a short label, spelled without the hyphen that the DisplayName attribute uses.
        /// </summary>
        public override string GetDescription() => "Built In";

    }
}
