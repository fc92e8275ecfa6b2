namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Why an assistant's current operation was cut short.
/// </summary>
public enum InterruptReason
{
	/// <summary>
	/// Wake-phrase detection detected the wake phrase during a response.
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
