/*
 * Builds a CycloneDX component's full name by prefixing its group, when one is set.
 */
using CycloneDX.Models;

namespace Privobex.AlreFen.Projects
{
    public static class Extensions
    {
        public static string GetFullName(this Component component)
        {
            ArgumentNullException.ThrowIfNull(component, nameof(component));
            // For example, group "tools" and name "parser" give "tools/parser"; a null or empty
            // group gives "parser".
            return string.IsNullOrEmpty(component.Group) ? component.Name : component.Group + "/" + component.Name;
        }
    }
}
