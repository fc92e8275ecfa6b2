namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Why an assistant's current operation was cut short (SP-050).
/// </summary>
public enum InterruptReason
{
	/// <summary>
	/// Wake-phrase detection (SP-051) detected the wake phrase during a response.
	/// </summary>
	WakePhrase,

	/// <summary>
	/// User explicitly invoked an interrupt (UI affordance, hotkey).
	/// </summary>
	UserSignaled,

	/// <summary>
	/// System-initiated cancellation (per-task budget, shutdown).
	/// </summary>
	SystemCancel,

	/// <summary>
	/// Timeout enforcement triggered the interrupt.
	/// </summary>
	Timeout,
}
