using System;
using System.Threading;
using IF.AI.Assistant.Abstractions.FileSystem;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Context;

/// <summary>
/// Options for workspace-context prompt integration.
/// </summary>
public sealed class WorkspaceContextOptions
{
    /// <summary>
    /// When true (default), the user's home-directory prefix is replaced with <c>~</c> and
    /// home paths under <c>C:\Users\&lt;name&gt;</c> with <c>{user}</c> before the path is
    /// sent to an LLM provider. This reduces the risk that a telemetry-enabled cloud
    /// provider stores the local username or folder layout.
    /// </summary>
    public bool RedactPaths { get; set; } = true;
}

/// <summary>
/// Shared workspace-path redactor for prompt-injection surfaces.
/// </summary>
/// <remarks>
/// <para>
/// Placed alongside <see cref="WorkspaceContextPublisher"/> — the canonical
/// another surface consumer — so other surfaces agent-planning prompts can reuse the
/// same rules instead of reimplementing their own redaction.
/// </para>
/// <para>
/// Does <b>not</b> redact the tool layer itself (<c>WorkspaceTools.EnrichResponse</c>
/// returns the real absolute path). Redaction belongs at the prompt/surface boundary —
/// the <em>same</em> string is useful to the agent when it passes the path back into
/// another tool call.
/// </para>
/// </remarks>
public static class WorkspacePathRedactor
{
    /// <summary>
    /// Headers are stripped only at the start or after whitespace, so "#" inside a word such as
    /// "C#" stays.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex MarkdownHeader =
        new(@"(?:^|(?<=\s))#+\s+", System.Text.RegularExpressions.RegexOptions.Compiled);
    // Role-shaped prefix at the START of the field: SYSTEM:/ASSISTANT:/USER:
    // in any case. A label carrying such a prefix could otherwise be read as a
    // real turn by a prompt assembler that searches for role markers.
    private static readonly System.Text.RegularExpressions.Regex RoleToken =
        new(
            @"^\s*(SYSTEM|ASSISTANT|USER)\s*:\s*",
            System.Text.RegularExpressions.RegexOptions.Compiled |
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    private static readonly System.Text.RegularExpressions.Regex WindowsUserProfile =
        new(@"^[A-Za-z]:[\\/]Users[\\/][^\\/]+", System.Text.RegularExpressions.RegexOptions.Compiled);
    private static readonly System.Text.RegularExpressions.Regex UnixUserProfile =
        new(@"^/(home|Users)/[^/]+", System.Text.RegularExpressions.RegexOptions.Compiled);
    // Any drive letter, any case, with either separator. The drive is dropped so
    // the volume layout is not fingerprinted; callers that need the path identity
    // use the real value, not the redacted one.
    private static readonly System.Text.RegularExpressions.Regex WindowsDrivePrefix =
        new(@"^[A-Za-z]:[\\/]", System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Applies redaction rules to a workspace path before display.
    /// </summary>
    public static string Redact(string? path, int maxLength)
    {
        if (string.IsNullOrEmpty(path)) return string.Empty;

        var redacted = path!;
        // Only one rule applies, in this order: Windows profile, then Unix home, then bare drive.
        // A profile path keeps its full subpath after {user}.
        if (WindowsUserProfile.IsMatch(redacted))
        {
            redacted = WindowsUserProfile.Replace(redacted, "{user}");
        }
        else if (UnixUserProfile.IsMatch(redacted))
        {
            redacted = UnixUserProfile.Replace(redacted, "~");
        }
        else if (WindowsDrivePrefix.IsMatch(redacted))
        {
            // Drop "C:\" (or any drive letter, any case). Keep only the final
            // folder name as a breadcrumb so the agent can reason about "which
            // project am I in" without leaking org/path structure. Callers needing
            // the real value read it from the tool call directly.
            var tail = WindowsDrivePrefix.Replace(redacted, "");
            var lastSep = Math.Max(tail.LastIndexOf('\\'), tail.LastIndexOf('/'));
            // Example: "D:\src\org\app" becomes "{root}\app"; a path directly under the drive,
            // like "D:\app", also becomes "{root}\app".
            redacted = lastSep >= 0 ? "{root}\\" + tail.Substring(lastSep + 1) : "{root}\\" + tail;
        }

        // Redacted output still goes through field sanitization and the length cap, same as
        // unredacted paths.
        return SanitizeField(redacted, maxLength);
    }

    /// <summary>
    /// Markdown/control sanitization for field rendering. Duplicated here to avoid
    /// taking a dependency on the Core tool assembly from the Core.Context namespace;
    /// keep in lock-step with <c>WorkspaceTools.SanitizeField</c>.
    /// </summary>
    public static string SanitizeField(string? value, int maxLength)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;

        // Newlines are flattened first so the header and role patterns, which anchor at the start
        // of the text or after whitespace, cannot be dodged by line breaks.
        var sanitized = value!
            .Replace("\r", " ")
            .Replace("\n", " ")
            .Replace("\t", " ");
        sanitized = MarkdownHeader.Replace(sanitized, "");
        // Two passes so a stacked prefix ("USER: SYSTEM: ...") does not survive
        // the first strip.
        sanitized = RoleToken.Replace(sanitized, "");
        sanitized = RoleToken.Replace(sanitized, "");
        // Backticks become quotes so a field cannot open a code span or fence in the rendered
        // block.
        sanitized = sanitized.Replace("`", "'");
        sanitized = System.Text.RegularExpressions.Regex.Replace(sanitized, "\\s+", " ").Trim();

        if (sanitized.Length > maxLength)
        {
            // The marker is counted within maxLength, so the result is exactly maxLength
            // characters; when maxLength is below the marker's 14 characters, the budget is 0 and
            // the output is only the marker, longer than maxLength.
            var budget = Math.Max(0, maxLength - "...[truncated]".Length);
            sanitized = sanitized.Substring(0, budget) + "...[truncated]";
        }

        return sanitized;
    }
}

/// <summary>
/// Publishes a snapshot of a workspace onto the assistant's context stack when
/// constructed, so the LLM sees the workspace on the next turn.
/// </summary>
public sealed class WorkspaceContextPublisher : IDisposable
{
    /// <summary>Stable context key used for the published frame on the assistant's context stack.</summary>
    public const string ContextKey = "workspace";

    /// <summary>Maximum length for a single untrusted field promoted into the system prompt.</summary>
    /// <remarks>Defense-in-depth ceiling per canonical-contracts Risk_327_W guidance.</remarks>
    public const int MaxFieldLength = 512;

    private readonly Assistant _assistant;
    private readonly UnifiedWorkspace? _fixedWorkspace;
    private readonly ILogger<WorkspaceContextPublisher> _logger;
    private readonly bool _redactPaths;
    private int _disposed;

    /// <summary>
    /// Creates a new publisher and pushes the workspace block to the assistant.
    /// </summary>
    /// <param name="assistant">Assistant to publish through; must not be null.</param>
    /// <param name="workspace">
    /// Workspace to publish. When null, a block stating that no workspace is set is published.
    /// </param>
    /// <param name="logger">Optional logger for diagnostics; falls back to <see cref="NullLogger{T}.Instance"/>.</param>
    /// <param name="options">Optional rendering options; default redacts the local home path.</param>
    public WorkspaceContextPublisher(
        Assistant assistant,
        UnifiedWorkspace? workspace,
        ILogger<WorkspaceContextPublisher>? logger = null,
        WorkspaceContextOptions? options = null)
    {
        _assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
        _fixedWorkspace = workspace;
        _logger = logger ?? NullLogger<WorkspaceContextPublisher>.Instance;
        // A null options object falls back to the default, which has redaction on.
        _redactPaths = (options ?? new WorkspaceContextOptions()).RedactPaths;
        // Publishing happens inside the constructor, so a constructed publisher has already pushed
        // once; PushCurrent logs failures, so construction does not throw because of them.
        PushCurrent();
    }

    private void PushCurrent()
    {
        // Skip if already disposed (e.g. event fired after teardown)
        if (Volatile.Read(ref _disposed) == 1)
        {
            return;
        }

        try
        {
            string content;
            if (_fixedWorkspace is null)
            {
                // Thin agent-loop path: no workspace at all. Still push a minimal
                // block so the prompt reflects current state rather than a stale
                // prior push from a previous workspace-holding session.
                content = "## Current Workspace\n(none set)";
            }
            else
            {
                content = BuildContent(_fixedWorkspace);
            }

            _assistant.PushWorkspaceContext(ContextKey, content);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to push workspace context");
        }
    }

    private string BuildContent(UnifiedWorkspace ws)
    {
        // Sanitize + length-cap untrusted fields before promoting them into the
        // system prompt. Canonical-contracts Risk_327_W / SEC_327_W: names and
        // paths can contain injection-shaped content (bare control chars,
        // markdown headers, chat-role markers) and an unbounded length can
        // consume the token budget [REF-Liu2023].
        //
        // Path is further redacted to avoid leaking local username + folder layout
        // to third-party providers. Provider-neutral: applies uniformly to cloud and local
        // backends. Callers that need the real path read it from the tool call response, not the prompt.
        var safeName = WorkspacePathRedactor.SanitizeField(ws.Name, MaxFieldLength);
        // With redaction off, the path is still sanitized and capped, since it reaches the system
        // prompt either way.
        var safePath = _redactPaths
            ? WorkspacePathRedactor.Redact(ws.Path, MaxFieldLength)
            : WorkspacePathRedactor.SanitizeField(ws.Path, MaxFieldLength);
        var hasContext = ws.HasContext ? "yes" : "no";

        // Keep the block small and always-accurate. The authoritative runtime cwd for
        // the MOST RECENT tool call is in that tool call's "workspace" response field;
        // the "WorkspaceTools" base prompt tells the model how to read it. On conflict
        // between this block and a tool response, trust the tool response.
        return "## Current Workspace\n" +
            $"Name: {safeName}\n" +
            $"Path: {safePath}\n" +
            $"Kind: {ws.Kind}\n" +
            $"Has .context: {hasContext}\n" +
            "\n" +
            "(Workspaces may change mid-session. To verify current state, call the `Workspace` tool with `action='current'`.)";
    }

    /// <summary>
    /// Releases subscription. Safe to call multiple times.
    /// </summary>
    public void Dispose()
    {
        // Dispose only sets the flag; it does not remove the frame already pushed to the
        // assistant.
        Interlocked.Exchange(ref _disposed, 1);
    }
}
