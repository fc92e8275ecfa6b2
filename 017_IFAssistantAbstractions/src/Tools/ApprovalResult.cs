namespace IF.Assistant.Abstractions.Tools;

/// <summary>
/// Rich result from an approval request.
/// </summary>
public sealed class ApprovalResult
{
    /// <summary>Whether the operation is approved.</summary>
    public required bool Approved { get; init; }

    /// <summary>If true, remember this decision for the session.</summary>
    public bool RememberForSession { get; init; }

    /// <summary>Create an approved result.</summary>
    public static ApprovalResult Allow(bool rememberForSession = false) => new() { Approved = true, RememberForSession = rememberForSession };

    /// <summary>Create a denied result.</summary>
    public static ApprovalResult Deny() => new() { Approved = false };
}
