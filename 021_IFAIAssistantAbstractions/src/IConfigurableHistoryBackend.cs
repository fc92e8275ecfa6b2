namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Marker contract for backends whose per-turn history-strip policy is wired
/// at composition time via the <c>SOVEREIGN_RETAIN_HISTORY_IMAGES</c>
/// environment variable. Implemented by the SK adapter.
///
/// Distinguished as its own marker rather than folded into
/// <see cref="IConfigurableAdapter"/> so the reconfiguration path
/// (<c>AssistantBridge.UpdateBackendAsync</c>) can opt in to this single
/// setter without disturbing the adapter's generic option surface, which is
/// otherwise an empty <c>IReadOnlyList&lt;ConfigurationOption&gt;</c> for v1.
/// </summary>
public interface IConfigurableHistoryBackend
{
	/// <summary>
	/// Per-backend number of recent prior turns whose base64 image
	/// <c>DataContent</c> is preserved verbatim in the multi-turn request.
	/// Older turns have any such <c>(Image, base64)</c> content stripped by
	/// the per-turn filter; the user's text content stays intact.
	///
	/// Default <c>1</c> (only immediately-prior turn carries its images).
	/// <c>3</c> richer back-reference for local image-capable backends.
	/// Resolved in priority: this adapter setter &gt; <c>SOVEREIGN_RETAIN_HISTORY_IMAGES</c>
	/// env var &gt; configuration file default &gt; backend's own default.
	/// </summary>
	int RetainedHistoryImages { get; set; }
}
