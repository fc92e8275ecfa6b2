namespace IF.GALLENEX.App.Avalonia.Models;

/// <summary>Role of a message in a chat transcript.</summary>
public enum ChatRole
{
    /// <summary>Human user message.</summary>
    User,
    /// <summary>AI assistant message.</summary>
    Assistant,
    /// <summary>System message.</summary>
    System,
}
