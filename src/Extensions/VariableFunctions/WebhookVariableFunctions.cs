/*
 * Gives scripts read-only access to details of the webhook running in the current context. Each
 * function casts the evaluation context to IWebhookContext and returns null when the context is
 * not a webhook one.
 */
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.AlreFen.Extensions.VariableFunctions;

[ScriptAlias("WebhookEvent")]
[Description("Return the name of the event which triggered the current webhook.")]
[Tag("webhooks")]
public sealed class WebhookEventVariableFunction : ScalarVariableFunction
{
	protected override object? EvaluateScalar(IVariableFunctionContext context)
	{
		// The conditional access yields null instead of throwing when evaluated outside a webhook.
		return (context as IWebhookContext)?.WebhookEvent;
	}
}

[ScriptAlias("WebhookId")]
[Description("Return the ID of the currently executing webhook.")]
[Tag("webhooks")]
public sealed class WebhookIdVariableFunction : ScalarVariableFunction
{
	/// <summary>
	/// The identifier is returned as a string, or null outside a webhook context.
	/// </summary>
	protected override object? EvaluateScalar(IVariableFunctionContext context)
		=> (context as IWebhookContext)?.WebhookId.ToString();
}

[ScriptAlias("WebhookName")]
[Description("Return the name of the currently executing webhook.")]
[Tag("webhooks")]
public sealed class WebhookNameVariableFunction : ScalarVariableFunction
{
	protected override object? EvaluateScalar(IVariableFunctionContext context)
		=> (context as IWebhookContext)?.WebhookName.ToString();
}
