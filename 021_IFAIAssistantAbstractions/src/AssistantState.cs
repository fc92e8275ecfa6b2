namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// The operating state of an assistant.
/// Operator-controllable surface consumed by TUI, Launcher, API, Platform App.
/// </summary>
public enum AssistantState
{
	/// <summary>
	/// Assistant is idle — no current operation. Ready to accept a prompt.
	/// </summary>
	Idle,

	/// <summary>
	/// Assistant is actively running a prompt.
	/// </summary>
	Running,

	/// <summary>
	/// Assistant is idle but has queued inputs waiting to run.
	/// </summary>
	Queuing,
}
