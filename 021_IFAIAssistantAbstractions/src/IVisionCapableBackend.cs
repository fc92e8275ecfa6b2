namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Marker contract for backends that can honor image content parts (vision input).
///
/// Distinguished from <see cref="IAssistantBackend"/> so subsystems can probe
/// at the type level rather than relying on non-obvious string checks inside
/// the per-turn cleaner. Implemented by the SK adapter. The ModelLadder's
/// downward fallback queries this marker to find a vision-capable
/// underlying backend when the requested tier (e.g. Heavy → text-only
/// OpenAIChatCompletionService) cannot honor an image part.
/// </summary>
public interface IVisionCapableBackend
{
	/// <summary>
	/// True when the backend has a vision instance available (SK adapter's
	/// <c>_visionInstance != null</c>); false when the only chat instance
	/// is text-only and image parts cannot be honored directly.
	/// </summary>
	bool SupportsVision { get; }
}
