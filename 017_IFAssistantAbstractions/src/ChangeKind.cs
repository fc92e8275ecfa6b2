namespace IF.Assistant.Abstractions;

/// <summary>
/// Describes how a tool work item changed a workspace file.
/// </summary>
public enum ChangeKind
{
    /// <summary>
    /// Created is value zero, so it is the default ChangeKind.
    /// </summary>
    Created,
    Modified,
    Deleted
}
