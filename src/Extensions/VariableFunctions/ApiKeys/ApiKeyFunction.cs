/*
 * Gives scripts the API keys of the running activity as a list of maps, one per key, with every
 * property turned into text. Execution fails when the activity carries no keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.AlreFen.Notifiers;

namespace Privobex.AlreFen.Extensions.VariableFunctions.ApiKeys
{
    [ScriptAlias("ApiKeys")]
    [Description("Returns a list of API Keys in the current scope, with each API Key " +
        " containing a \"Name\", \"LastUsedDate\", \"ExpirationDate\", \"ExpiresDays\", and \"User\" string properties")]
    public sealed class ApiKeyFunction : VectorVariableFunction
    {
        protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
        {
            // The direct cast requires an ActivityDispatchContext. An activity that is not an
            // IApiKeyActivity, or whose ApiKeys is null, leads to the failure below.
            IList<Data.Tables.ApiKeys> keys = (((ActivityDispatchContext)context).Activity as IApiKeyActivity)?.ApiKeys;

            if (keys == null)
                throw new ExecutionEngine.Executer.ExecutionFailureException("@ApiKeys can only be used when there is an API Key in context.");

            return keys.Select(i =>
                 new ExecutionEngine.RuntimeValue(new Dictionary<string, ExecutionEngine.RuntimeValue>
                 {
                     { "Name", i.ApiKey_Name ?? $"(id={i.ApiKey_Id})" },
                     {"LastUsedDate", i.LastUsed_Date?.ToString() ?? "never used"},
                     {"ExpirationDate", i.Expiration_Date?.ToString() ?? "never expires"},
                     {"ExpiresDays", i.Expiration_Date != null ? (i.Expiration_Date - DateTime.UtcNow)?.Days.ToString() : "never expires"},
                     {"User", i.ApiKey_Configuration.IsValid ? (i.ApiKey_Configuration.Value?.ImpersonateUser ?? "System") : "System" }
                 }));
        }
    }
}
