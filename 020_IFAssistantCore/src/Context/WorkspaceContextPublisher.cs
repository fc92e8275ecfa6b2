using System;
using IF.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.Assistant.Core.Context;

/// <summary>
/// Publishes a "Current Workspace" block into the Assistant's context stack
/// for a fixed workspace supplied at construction.
/// </summary>
/// <remarks>
/// <para><b>Dispose contract</b>: Call <see cref="Dispose"/> when the session ends.
/// After disposal no further pushes are made.</para>
/// <para>Passing null as the workspace produces a "none set" placeholder block.</para>
/// <para><b>Singleton lifetime</b>: DO NOT register this as a DI singleton.
/// The publisher captures a <see cref="UnifiedWorkspace"/> and freezes
/// its content at construction. Always construct explicitly with the appropriate
/// workspace and dispose when the session ends.</para>
/// </remarks>
public sealed class WorkspaceContextPublisher : IDisposable
{
    public const int MaxFieldLength = 512;
    public const string ContextKey = "workspace";

    private readonly Assistant _assistant;
    private readonly UnifiedWorkspace? _fixedWorkspace;
    private readonly ILogger<WorkspaceContextPublisher> _logger;
    private readonly bool _redactPaths;
    private int _disposed; // 0 = active, 1 = disposed (accessed via Interlocked)

    /// <summary>
    /// Captures the workspace and pushes its description into context.
    /// </summary>
    /// <param name="assistant">Assistant whose context stack receives the block.</param>
    /// <param name="workspace">Workspace to describe; null yields a "none set" block.</param>
    /// <param name="logger">Logger; defaults to <see cref="NullLogger{T}.Instance"/>.</param>
    /// <param name="options">Options; defaults to <see cref="WorkspaceContextOptions"/>.</param>
    public WorkspaceContextPublisher(
        Assistant assistant,
        UnifiedWorkspace? workspace,
        ILogger<WorkspaceContextPublisher>? logger = null,
        WorkspaceContextOptions? options = null)
    {
        _assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
        _fixedWorkspace = workspace;
        _logger = logger ?? NullLogger<WorkspaceContextPublisher>.Instance;
        _redactPaths = (options ?? new WorkspaceContextOptions()).RedactPaths;

        // The block is pushed once at construction; later changes to the workspace are not
        // reflected.
        PushCurrent();
    }

    private void PushCurrent()
    {
        // After Dispose no push is made, even if this is called again.
        if (Volatile.Read(ref _disposed) == 1) return;

        // A push failure is logged and swallowed, so a context-stack error never fails
        // construction.
        try
        {
            var content = _fixedWorkspace == null
                ? "## Current Workspace\n(none set)"
                : BuildContent(_fixedWorkspace);
            _assistant.PushWorkspaceContext(ContextKey, content);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to push workspace context");
        }
    }

    private string BuildContent(UnifiedWorkspace ws)
    {
        var name = WorkspacePathRedactor.SanitizeField(ws.Name, MaxFieldLength);
        // The path is always sanitized; redaction, when enabled, additionally replaces the
        // host-specific prefix before sanitizing.
        var path = _redactPaths
            ? WorkspacePathRedactor.Redact(ws.Path, MaxFieldLength)
            : WorkspacePathRedactor.SanitizeField(ws.Path, MaxFieldLength);
        var hasContext = ws.HasContext ? "yes" : "no";
        return $"## Current Workspace\nName: {name}\nPath: {path}\nKind: {ws.Kind}\nHas .context: {hasContext}\n\n(Workspaces may change mid-session. To verify current state, call the `Workspace` tool with `action='current'`.)";
    }

    public void Dispose()
    {
        // Interlocked makes disposal visible to the Volatile read in PushCurrent; repeated calls
        // are harmless.
        System.Threading.Interlocked.Exchange(ref _disposed, 1);
    }
}
