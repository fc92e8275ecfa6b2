namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// The outcome of one tool call: a value on success, an error text on failure. Wrappers
/// (redaction, untrusted-output marking) rewrite Value, Error and Metadata in place.
/// </summary>
public sealed class ToolResult
{
	/// <summary>Gets a value indicating whether the tool succeeded.</summary>
	public bool IsSuccess { get; init; }

	/// <summary>Gets or sets the value the tool produced (usually text).</summary>
	public object? Value { get; set; }

	/// <summary>Gets or sets the error text of a failed call.</summary>
	public string? Error { get; set; }

	/// <summary>Gets the structured side data of the call, if any.</summary>
	public IDictionary<string, object?>? Metadata { get; init; }

	/// <summary>Gets the files the call changed, if any.</summary>
	public IReadOnlyList<ToolChange>? Changes { get; init; }

	/// <summary>Creates a successful result.</summary>
	public static ToolResult Success(object? value, IDictionary<string, object?>? metadata = null) =>
		new() { IsSuccess = true, Value = value, Metadata = metadata };

	/// <summary>Creates a successful result that records the files it changed.</summary>
	public static ToolResult Success(object? value, List<ToolChange> changes) =>
		new() { IsSuccess = true, Value = value, Changes = changes };

	/// <summary>Creates a failed result.</summary>
	public static ToolResult Failure(string error) => new() { IsSuccess = false, Error = error };
}

/// <summary>One file change made by a tool call.</summary>
public sealed record ToolChange
{
	public string Path { get; init; } = string.Empty;

	public ChangeKind Kind { get; init; }

	public string? Before { get; init; }

	public string? After { get; init; }
}
