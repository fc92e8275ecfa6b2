namespace IF.AI.Assistant.Abstractions;

/// <summary>The rule for a backend's tool-round cap: at least one round.</summary>
public static class ToolRoundLimit
{
	public static int Validate(int value, string? paramName = null) =>
		value >= 1 ? value : throw new ArgumentOutOfRangeException(paramName ?? nameof(value), value, "MaxToolRounds must be at least 1.");
}

/// <summary>
/// Keeps the images of only the last <c>retained</c> history messages that carry images; older
/// messages keep their text parts and lose their image parts.
/// </summary>
public static class HistoryImagePolicy
{
	public static IReadOnlyList<ChatMessage> ApplyBound(IReadOnlyList<ChatMessage> history, int retained)
	{
		var result = new List<ChatMessage>(history.Count);
		int kept = 0;
		for (int i = history.Count - 1; i >= 0; i--)
		{
			var message = history[i];
			if (message.ContentParts?.Any(p => p is ImageContent) == true && kept++ >= retained)
			{
				var nonImageParts = message.ContentParts.Where(p => p is not ImageContent).ToList();
				message = message with { ContentParts = nonImageParts.Count > 0 ? nonImageParts : null };
			}
			result.Add(message);
		}
		result.Reverse();
		return result;
	}
}

/// <summary>The ambient id of the autonomous run the current async flow belongs to.</summary>
public static class RunContext
{
	private static readonly AsyncLocal<string?> Current = new();

	public static string? CurrentRunId => Current.Value;

	/// <summary>A run id is 32 lowercase hex digits (a GUID in "N" format or 16 random bytes).</summary>
	public static bool IsValid(string? runId) =>
		runId is { Length: 32 } && runId.All(c => c is >= '0' and <= '9' or >= 'a' and <= 'f');

	/// <summary>Sets the run id for the current flow until the returned scope is disposed.</summary>
	public static IDisposable Enter(string runId)
	{
		var previous = Current.Value;
		Current.Value = runId;
		return new Scope(() => Current.Value = previous);
	}

	private sealed class Scope(Action restore) : IDisposable
	{
		public void Dispose() => restore();
	}
}
