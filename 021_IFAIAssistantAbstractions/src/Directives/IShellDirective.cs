namespace IF.AI.Assistant.Abstractions.Directives;

/// <summary>
/// Directives the assistant can send to a shell.
/// </summary>
public interface IShellDirective
{
	/// <summary>Brings a conversation into focus.</summary>
	ValueTask<DirectiveOutcome> FocusConversationAsync(
		string conversationId,
		DirectiveUrgency urgency = DirectiveUrgency.Normal,
		string? directiveId = null,
		bool shouldReplace = false,
		CancellationToken ct = default);

	/// <summary>Opens a conversation in a workspace.</summary>
	ValueTask<DirectiveOutcome> OpenConversationAsync(
		string workspace,
		string? initialMessage = null,
		DirectiveUrgency urgency = DirectiveUrgency.Normal,
		string? directiveId = null,
		CancellationToken ct = default);

	/// <summary>Closes a conversation.</summary>
	ValueTask<DirectiveOutcome> CloseConversationAsync(string conversationId, CancellationToken ct = default);

	/// <summary>Shows a notification.</summary>
	ValueTask<DirectiveOutcome> ShowNotificationAsync(
		string text,
		DirectiveUrgency urgency = DirectiveUrgency.Normal,
		string? directiveId = null,
		bool shouldReplace = false,
		SurfacingActions? actions = null,
		CancellationToken ct = default);

	/// <summary>Surfaces text inline in a train.</summary>
	ValueTask<DirectiveOutcome> SurfaceInlineAsync(
		string text,
		string trainId,
		SurfacingActions? actions = null,
		CancellationToken ct = default);
}
