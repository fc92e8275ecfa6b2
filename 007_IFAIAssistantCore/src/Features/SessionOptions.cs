namespace IF.AI.Assistant.Core.Features;

/// <summary>Settings for session persistence, bound from configuration.</summary>
public sealed class SessionOptions
{
    /// <summary>Folder that holds the sessions; null means "&lt;home&gt;/.ifa".</summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>How many session files <c>CleanupOldSessionsAsync</c> keeps, newest first.</summary>
    public int MaxSessions { get; set; } = 50;
}
