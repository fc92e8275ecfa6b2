using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Core.Context;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Strips the on-disk workspace root out of a tool result before it reaches the model.
/// Request arguments are untouched, because those drive the tool's own work.
///
/// Redacting only needs the root, not the shape, so this works whatever the tool hands back.
/// </summary>
// The inner tool can offer IToolWithActionSummary, so the redaction wrapper must not hide that.
//
// Not every inner tool offers IToolWithActionSummary, and the wrapper must not manufacture it
// either: offering it for a plain tool would claim the tool describes its own invocation.
internal class PathRedactingTool : ITool
{
    protected readonly ITool _inner;
    private readonly UnifiedWorkspace _workspace;
    private readonly bool _redactPaths;

    /// <summary>
    /// Protected so that only Create and the subclasses below build wrappers, each matching the
    /// inner tool's marker interfaces.
    /// </summary>
    protected PathRedactingTool(ITool inner, UnifiedWorkspace workspace, bool redactPaths)
    {
        _inner = inner;
        _workspace = workspace;
        _redactPaths = redactPaths;
    }

    /// <summary>
    /// Picks the wrapper that preserves both of the inner tool's claims.
    /// </summary>
    public static PathRedactingTool Create(
        ITool inner,
        UnifiedWorkspace workspace,
        bool redactPaths = true) =>
        (inner is IUntrustedOutput, inner is IToolWithActionSummary) switch
        {
            (true, true)  => new PathRedactingUntrustedSummaryTool(inner, workspace, redactPaths),
            (true, false) => new PathRedactingUntrustedTool(inner, workspace, redactPaths),
            (false, true) => new PathRedactingSummaryTool(inner, workspace, redactPaths),
            (false, false) => new PathRedactingTool(inner, workspace, redactPaths),
        };

    /// <summary>
    /// Wraps every tool in the list.
    ///
    /// Skips the allocation when there is no workspace to redact against, and never
    /// double-wraps a tool that is already wrapped.
    /// </summary>
    public static IReadOnlyList<ITool> WrapAll(
        IReadOnlyList<ITool> tools,
        UnifiedWorkspace workspace,
        bool redactPaths)
    {
        // With no workspace root there is nothing to strip, so the original list is returned as
        // the same instance.
        if (workspace == null || string.IsNullOrEmpty(workspace.Path) || tools.Count == 0)
        {
            return tools;
        }

        // A tool that is already a wrapper passes through unchanged, so wrapping twice never
        // redacts twice or nests the ambient scope.
        return tools.Select(t => t is PathRedactingTool ? t : Create(t, workspace, redactPaths))
            .ToList();
    }

    /// <summary>
    /// The wrapped tool, so a wrapper laid above this one can reach what it was handed.
    /// Internal on purpose: nothing outside this assembly should reach for it.
    /// </summary>
    internal ITool Inner => _inner;

    public string Name => _inner.Name;
    public string Description => _inner.Description;
    public System.Type ParameterType => _inner.ParameterType;

    // Ambient rather than threaded through the parameters ON PURPOSE: a tool running inside
    // this wrapper can learn the workspace being redacted against without every caller that
    // builds a tool list having to pass it in.
    //
    // AsyncLocal<T> flows through every await, so nested wrapping resolves to the innermost
    // scope, and the value is restored once the inner tool has finished.
    private sealed record Ambient(UnifiedWorkspace Workspace, bool RedactPaths);

    /// <summary>
    /// Static but per async flow: concurrent executions on different flows each see only their own
    /// scope.
    /// </summary>
    private static readonly AsyncLocal<Ambient> s_ambient = new();

    /// <summary>
    /// The workspace the enclosing <see cref="ExecuteAsync"/> is redacting against, if any.
    ///
    /// <para>It is null outside a redacted execute, on purpose. A tool that needs a workspace
    /// has to decline when there isn't one rather than silently falling back to a default.</para>
    /// </summary>
    internal static UnifiedWorkspace AmbientWorkspace => s_ambient.Value?.Workspace;

    /// <summary>
    /// Whether the enclosing execute is redacting at all. A tool producing a file needs to
    /// know whether the path it returns will be rewritten downstream.
    /// </summary>
    internal static bool AmbientRedactsPaths => s_ambient.Value?.RedactPaths ?? false;

    public async Task<ToolResult> ExecuteAsync(
        object parameters,
        CancellationToken cancellationToken = default)
    {
        // Save-and-restore rather than assign-and-forget: this wrapper can run nested
        // (registry inside registry), and the inner one must not clobber the outer
        // workspace while the outer tool is still in flight after it.
        var prior = s_ambient.Value;
        // Set before the inner call so that any code the inner tool awaits sees this wrapper's
        // workspace.
        s_ambient.Value = new Ambient(_workspace, _redactPaths);
        ToolResult result;
        try
        {
            result = await _inner.ExecuteAsync(parameters, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            // Restored in finally so a throwing inner tool still hands back the outer scope; the
            // exception itself propagates unredacted.
            s_ambient.Value = prior;
        }

        // When redaction is off, the ambient scope is still set for the inner tool, but the result
        // comes back untouched.
        if (!_redactPaths)
        {
            return result;
        }

        // String results are always replaced, even when redaction changes nothing.
        if (result.Value is string text)
        {
            result.Value = ToolOutputRedactor.Redact(text, _workspace, true);
        }
        else if (result.Value != null)
        {
            // Typed results can carry the same leak in properties the model can read.
            // Detect-then-copy so a value with nothing to redact comes out as the very same object.
            var raw = result.Value.ToString();
            // Only the ToString() text is checked; properties the type does not print are never
            // seen.
            var scrubbed = ToolOutputRedactor.Redact(raw, _workspace, true);
            // When something is redacted, the typed value is replaced by its redacted string, so
            // consumers expecting the original type get a string instead.
            if (!string.Equals(raw, scrubbed, System.StringComparison.Ordinal))
            {
                result.Value = scrubbed;
            }
        }

        // Error text can quote the same resolved paths as the value.
        if (!string.IsNullOrEmpty(result.Error))
        {
            result.Error = ToolOutputRedactor.Redact(result.Error, _workspace, true);
        }

        // The "context" metadata entry can carry the same paths.
        if (result.Metadata is {} metadata && !metadata.IsReadOnly &&
            metadata.TryGetValue("context", out var context))
        {
            // Only a string context is rewritten; any other type is left as is, and so is a
            // read-only metadata dictionary.
            switch (context)
            {
                case string contextText:
                    metadata["context"] =
                        ToolOutputRedactor.Redact(contextText, _workspace, true);
                    break;
            }
        }

        return result;
    }
}

/// <summary>
/// The same wrapper for a tool that states its own actions.
/// </summary>
internal sealed class PathRedactingSummaryTool
    : PathRedactingTool, IToolWithActionSummary
{
    public PathRedactingSummaryTool(
        ITool inner, UnifiedWorkspace workspace, bool redactPaths)
        : base(inner, workspace, redactPaths) { }

    public AssistantAction GetActionSummary(object parameters, ToolResult result) =>
        ((IToolWithActionSummary)_inner).GetActionSummary(parameters, result);
}

/// <summary>
/// The same wrapper for a tool whose output comes from outside the agent's trust boundary.
///
/// This exists alongside the summary wrapper because the two claims are independent and a
/// tool can have either one without the other. Taint propagates one way: a tool whose output
/// is untrusted gets an untrusted wrapper.
/// </summary>
internal sealed class PathRedactingUntrustedTool
    : PathRedactingTool, IUntrustedOutput
{
    public PathRedactingUntrustedTool(
        ITool inner, UnifiedWorkspace workspace, bool redactPaths)
        : base(inner, workspace, redactPaths) { }
}

/// <summary>
/// Redaction, action summary, and taint for the same wrapper - for a tool that has both
/// claims to make of itself.
/// </summary>
internal sealed class PathRedactingUntrustedSummaryTool
    : PathRedactingTool, IToolWithActionSummary, IUntrustedOutput
{
    public PathRedactingUntrustedSummaryTool(
        ITool inner, UnifiedWorkspace workspace, bool redactPaths)
        : base(inner, workspace, redactPaths) { }

    public AssistantAction GetActionSummary(object parameters, ToolResult result) =>
        ((IToolWithActionSummary)_inner).GetActionSummary(parameters, result);
}
