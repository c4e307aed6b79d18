/*
 * Static wrappers fetch one custom language by id, either synchronously or as a task, by passing
 * the id unchanged to Context.Default.
 */
using System.Threading.Tasks;
using static Privobex.AlreFen.Data.Tables;
#nullable enable

namespace Privobex.AlreFen.Data;

partial class DB
{
    /// <summary>
    /// The nullable result is handed back as is, so callers must check for null.
    /// </summary>
    public static CustomLanguages_Extended? CustomLanguages_GetLanguage(int? CustomLanguage_Id)
    {
        return Context.Default.CustomLanguages_GetLanguage(CustomLanguage_Id);
    }
    public static Task<CustomLanguages_Extended?> CustomLanguages_GetLanguageAsync(int? CustomLanguage_Id)
    {
        return Context.Default.CustomLanguages_GetLanguageAsync(CustomLanguage_Id);
    }
}
