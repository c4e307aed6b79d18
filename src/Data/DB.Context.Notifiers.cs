using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Web;


namespace Privobex.AlreFen.Data;

partial class DB
{
        partial class Context
        {
            /// <summary>
            /// Creates or updates a notifier.
            /// </summary>
            /// <param name="Notifier_Configuration">Notifier configuration.</param>
            /// <param name="Feed_Id">Feed_Id value.</param>
            /// <param name="Active_Indicator">Active_Indicator value.</param>
            /// <param name="Notifier_Id">Id of the notifier to modify (or null to create).</param>
            public int? Notifiers_CreateOrUpdateNotifier(string Notifier_Configuration, int? Feed_Id, YNIndicator? Active_Indicator, int? Notifier_Id = default)
            {
                // The 3 is the zero-based position of Notifier_Id in the argument list that
                // ArgFactory builds, and the scalar returned here is an id. If the parameters are
                // reordered, this number must move with Notifier_Id.
                return this.ExecuteScalar<int?>
                (
                    "Notifiers_CreateOrUpdateNotifier",
                    ArgFactory.Notifiers_CreateOrUpdateNotifier(Notifier_Configuration, Feed_Id, Active_Indicator, Notifier_Id),
                    3
                );
            }
            /// <summary>
            /// Asynchronously creates or updates a notifier.
            /// </summary>
            /// <param name="Notifier_Configuration">Notifier configuration.</param>
            /// <param name="Feed_Id">Feed_Id value.</param>
            /// <param name="Active_Indicator">Active_Indicator value.</param>
            /// <param name="Notifier_Id">Id of the notifier to modify (or null to create).</param>
            public Task<int?> Notifiers_CreateOrUpdateNotifierAsync(string Notifier_Configuration, int? Feed_Id, YNIndicator? Active_Indicator, int? Notifier_Id = default)
            {
                // Keep this in step with the synchronous form. Both pass the same procedure name,
                // the same arguments in the same order, and the same position 3 for Notifier_Id.
                return this.ExecuteScalarAsync<int?>
                (
                    "Notifiers_CreateOrUpdateNotifier",
                    ArgFactory.Notifiers_CreateOrUpdateNotifier(Notifier_Configuration, Feed_Id, Active_Indicator, Notifier_Id),
                    3
                );
            }
            /// <summary>
            /// Deletes a notifier.
            /// </summary>
            /// <param name="Notifier_Id">Id of the notifier to delete.</param>
            public void Notifiers_DeleteNotifier(int? Notifier_Id)
            {
                // Nothing is returned, so callers cannot tell from this call whether a row with
                // this id existed.
                this.ExecuteNonQuery
                (
                    "Notifiers_DeleteNotifier",
                    ArgFactory.Notifiers_DeleteNotifier(Notifier_Id)
                );
            }
            /// <summary>
            /// Asynchronously deletes a notifier.
            /// </summary>
            /// <param name="Notifier_Id">Id of the notifier to delete.</param>
            public Task Notifiers_DeleteNotifierAsync(int? Notifier_Id)
            {
                // This matches the synchronous delete, with the same procedure and argument.
                return this.ExecuteNonQueryAsync
                (
                    "Notifiers_DeleteNotifier",
                    ArgFactory.Notifiers_DeleteNotifier(Notifier_Id)
                );
            }
            /// <summary>
            /// Returns a notifier dispatch.
            /// </summary>
            /// <param name="NotifierDispatch_Id">Id of the dispatch.</param>
            public Tables.NotifierDispatches Notifiers_GetDispatch(int? NotifierDispatch_Id)
            {
                // This reads a single row by id, unlike Notifiers_GetDispatches, which reads many
                // rows.
                return this.ExecuteRow<Tables.NotifierDispatches>
                (
                    "Notifiers_GetDispatch",
                    ArgFactory.Notifiers_GetDispatch(NotifierDispatch_Id)
                );
            }
            /// <summary>
            /// Asynchronously returns a notifier dispatch.
            /// </summary>
            /// <param name="NotifierDispatch_Id">Id of the dispatch.</param>
            public Task<Tables.NotifierDispatches> Notifiers_GetDispatchAsync(int? NotifierDispatch_Id)
            {
                // The asynchronous form uses the same procedure and argument as the synchronous
                // one.
                return this.ExecuteRowAsync<Tables.NotifierDispatches>
                (
                    "Notifiers_GetDispatch",
                    ArgFactory.Notifiers_GetDispatch(NotifierDispatch_Id)
                );
            }
            /// <summary>
            /// Returns notifier dispatches.
            /// </summary>
            /// <param name="Max_Count">Maximum number of rows.</param>
            public IEnumerable<Tables.NotifierDispatches> Notifiers_GetDispatches(int? Max_Count = default)
            {
                // Max_Count defaults to null and is passed through unchanged, so any limit for a
                // null value is left to the procedure. The synchronous form returns an
                // IEnumerable, while the asynchronous form returns an IList.
                return this.EnumerateTable<Tables.NotifierDispatches>
                (
                    "Notifiers_GetDispatches",
                    ArgFactory.Notifiers_GetDispatches(Max_Count)
                );
            }
            /// <summary>
            /// Asynchronously returns notifier dispatches.
            /// </summary>
            /// <param name="Max_Count">Maximum number of rows.</param>
            public Task<IList<Tables.NotifierDispatches>> Notifiers_GetDispatchesAsync(int? Max_Count = default)
            {
                // Unlike the synchronous form, this one returns an IList, so callers get the full
                // result as a list.
                return this.ExecuteTableAsync<Tables.NotifierDispatches>
                (
                    "Notifiers_GetDispatches",
                    ArgFactory.Notifiers_GetDispatches(Max_Count)
                );
            }
            /// <summary>
            /// Returns a notifier.
            /// </summary>
            /// <param name="Notifier_Id">Id of the notifier.</param>
            public Tables.Notifiers_Extended Notifiers_GetNotifier(int? Notifier_Id)
            {
                // Notifier rows are read as Notifiers_Extended rather than as the bare notifier
                // table type, both here and in Notifiers_GetNotifiers.
                return this.ExecuteRow<Tables.Notifiers_Extended>
                (
                    "Notifiers_GetNotifier",
                    ArgFactory.Notifiers_GetNotifier(Notifier_Id)
                );
            }
            /// <summary>
            /// Asynchronously returns a notifier.
            /// </summary>
            /// <param name="Notifier_Id">Id of the notifier.</param>
            public Task<Tables.Notifiers_Extended> Notifiers_GetNotifierAsync(int? Notifier_Id)
            {
                // This uses the same procedure and row type as the synchronous form.
                return this.ExecuteRowAsync<Tables.Notifiers_Extended>
                (
                    "Notifiers_GetNotifier",
                    ArgFactory.Notifiers_GetNotifier(Notifier_Id)
                );
            }
            /// <summary>
            /// Returns all notifiers.
            /// </summary>
            public IEnumerable<Tables.Notifiers_Extended> Notifiers_GetNotifiers()
            {
                // This procedure takes no arguments, so it returns every notifier with no feed
                // filter.
                return this.EnumerateTable<Tables.Notifiers_Extended>
                (
                    "Notifiers_GetNotifiers",
                    ArgFactory.Notifiers_GetNotifiers()
                );
            }
            /// <summary>
            /// Asynchronously returns all notifiers.
            /// </summary>
            public Task<IList<Tables.Notifiers_Extended>> Notifiers_GetNotifiersAsync()
            {
                // The asynchronous form returns an IList, while the synchronous form returns an
                // IEnumerable.
                return this.ExecuteTableAsync<Tables.Notifiers_Extended>
                (
                    "Notifiers_GetNotifiers",
                    ArgFactory.Notifiers_GetNotifiers()
                );
            }
            /// <summary>
            /// Purges old dispatch results.
            /// </summary>
            /// <param name="Max_Count">Max_Count value.</param>
            public void Notifiers_PurgeOldDispatchResults(int? Max_Count = default)
            {
                // Max_Count defaults to null and is passed through unchanged. How many results are
                // purged is decided by the procedure, not here.
                this.ExecuteNonQuery
                (
                    "Notifiers_PurgeOldDispatchResults",
                    ArgFactory.Notifiers_PurgeOldDispatchResults(Max_Count)
                );
            }
            /// <summary>
            /// Asynchronously purges old dispatch results.
            /// </summary>
            /// <param name="Max_Count">Max_Count value.</param>
            public Task Notifiers_PurgeOldDispatchResultsAsync(int? Max_Count = default)
            {
                // This matches the synchronous purge, with the same procedure and Max_Count.
                return this.ExecuteNonQueryAsync
                (
                    "Notifiers_PurgeOldDispatchResults",
                    ArgFactory.Notifiers_PurgeOldDispatchResults(Max_Count)
                );
            }
        }
}
