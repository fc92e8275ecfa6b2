namespace IF.AI.Assistant.Abstractions.Session;

/// <summary>Result of a session restore operation.</summary>
public record SessionRestoreResult(
    string SessionName,
    int MessageCount,
    bool WasRestored,
    SessionRestoreStatus Status = SessionRestoreStatus.Ok);
