/*
 * Lists custom languages through Context.Default: the sync form copies the rows into a list with
 * ToList, while the async form returns Context's task untouched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.Tables;
#nullable enable

namespace Privobex.AlreFen.Data;

public static partial class DB
{
    public static IList<CustomLanguages_Slim> CustomLanguages_GetLanguages()
    {
        return Context.Default.CustomLanguages_GetLanguages().ToList();
    }
    public static Task<IList<CustomLanguages_Slim>> CustomLanguages_GetLanguagesAsync()
    {
        return Context.Default.CustomLanguages_GetLanguagesAsync();
    }
}
