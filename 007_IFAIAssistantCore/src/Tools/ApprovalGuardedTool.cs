using System.Text.Json;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using IF.AI.Assistant.Abstractions.Tools;
using Polyfills;

namespace IF.AI.Assistant.Core.Tools;

/// <summary>
/// Decorator that checks with ToolApprovalManager before every tool execution.
/// If the tool requires approval and hasn't been approved yet this session,
/// the caller is asked via the callback following this ordered check:
/// 1. Tool has RequireApproval policy
/// 2. Tool is NOT in the ApprovedThisSession set
/// 3. Callback asks the caller (UI or autonomous-loop approver)
/// 4. If denied, return failure ToolResult without executing
/// 5. If approved, execute normally
///
/// This overrides <see cref="ITool.Description"/> and appends an approval
/// legend matching the tool's <i>effective</i> policy
/// (<see cref="ToolApprovalManager.GetPolicy"/>), so the model is told when
/// gated execution needs a user decision and when a tool is blocked outright
/// rather than learning that only from a failed call. The same wrap applies to
/// autonomous wiring so the model sees the same approval/block facts in both
/// modes. The describe-to-deny sentinel is the "[approval] Operation denied"
/// prefix of the deny message below.
/// </summary>
internal class ApprovalGuardedTool : ITool
{
    /// <summary>
    /// Sentinel an approver signals to stop the train loop instead of just
    /// denying this one call (The App "Deny &amp; Stop" in the
    /// autonomous confirm modal). Emitted in the failure produced for a
    /// denied call when the caller requested a stop.
    /// `AgentTrainOrchestrator` keys on this marker (NOT on the denial phrase)
    /// to stop, so stopping is an explicit user signal, not an automatic cue
    /// taken from a denial message. An ordinary per-call denial contains no
    /// marker and is NOT understood as a request to stop.
    /// </summary>
    public const string DenyAndStopMarker = "[SP046:DenyAndStop]";

    /// <summary>
    /// Protected so the sealed marker variants can forward GetActionSummary to the wrapped tool.
    /// </summary>
    protected readonly ITool _inner;
    private readonly ToolApprovalManager _approvalManager;

    // The producing mind's identity (or null for a standalone
    // loop), keying the in-memory session approval.
    private readonly string? _agentContext;

    /// <summary>
    /// Creates the right approval-guarded wrapper for the inner tool, preserving
    /// the capability markers the text-mode loop uses: <c>IToolWithActionSummary</c>
    /// (chat activity log) and <c>IUntrustedOutput</c> (running-tool-output
    /// guardrail). Plain subclasses lose both because internal tools are sealed
    /// and prior approval wrapping was one-way — use this factory wherever a
    /// guarded tool is created, not <c>new ApprovalGuardedTool(...)</c>.
    /// </summary>
    /// <param name="agentContext">The producing mind's identity (or null for a
    /// standalone loop) — keys the in-memory session approval.</param>
    public static ApprovalGuardedTool Create(ITool inner, ToolApprovalManager approvalManager, string? agentContext = null)
    {
        // agentContext labels who produced a run so an approval carries the train
        // that requested it; null (the common case) defers to the bound access context.
        return (inner is IUntrustedOutput, inner is IToolWithActionSummary) switch
        {
            (true, true) => new ApprovalGuardedUntrustedSummaryTool(inner, approvalManager, agentContext),
            (true, false) => new ApprovalGuardedUntrustedTool(inner, approvalManager, agentContext),
            (false, true) => new ApprovalGuardedSummaryTool(inner, approvalManager, agentContext),
            (false, false) => new ApprovalGuardedTool(inner, approvalManager, agentContext)
        };
    }

    public ApprovalGuardedTool(ITool inner, ToolApprovalManager approvalManager, string? agentContext = null)
    {
        _inner = inner;
        _approvalManager = approvalManager;
        _agentContext = agentContext;
    }

    /// <summary>Manager that resolves and records approvals for this tool;
    /// the evolve-workflow proposal view binds it to surface and record an approval.</summary>
    internal ToolApprovalManager ApprovalManager => _approvalManager;

    /// <summary>Run-scoping context used to key the session approval record.</summary>
    internal string? AgentContext => _agentContext;

    public string Name => _inner.Name;
    /// <summary>
    /// The policy is looked up on every read, so a policy change shows up in the description
    /// without re-wrapping.
    /// </summary>
    public string Description => ApprovalDescription.Compose(_inner.Description, _approvalManager.GetPolicy(_inner.Name));
    public Type ParameterType => _inner.ParameterType;

    public async Task<ToolResult> ExecuteAsync(object? parameters, CancellationToken cancellationToken = default)
    {
        // The full JSON goes to the approval manager, while only the truncated form is shown to
        // the user and echoed in failures.
        var paramsJson = SerializeParameters(parameters);
        var summary = TruncateForDisplay(paramsJson);

        var decision = await _approvalManager.CheckApprovalAsync(
            _inner.Name, summary, _agentContext, paramsJson, cancellationToken);

        switch (decision)
        {
            case Abstractions.Tools.ApprovalDecision.Approve:
                // Only an explicit Approve runs the inner tool; every other outcome returns a
                // failure without executing.
                return await _inner.ExecuteAsync(parameters, cancellationToken);

            case Abstractions.Tools.ApprovalDecision.Deny:
                // The message starts with DenialMarker, which the model-facing legend tells the
                // model to treat as a final decline.
                return ToolResult.Failure($"{ApprovalDescription.DenialMarker}: user declined approval for '{_inner.Name}' with: {summary}");

            case Abstractions.Tools.ApprovalDecision.DenyAndStop:
                // Carry the stop sentinel in the failure so the orchestrator
                // halts the loop instead of just moving to the next tool call.
                return ToolResult.Failure($"{ApprovalDescription.DenialMarker} with stop request {DenyAndStopMarker}: user halted the loop while approving '{_inner.Name}' with: {summary}");

            default:
                // Fail closed on an undocumented decision value so a decoded
                // wire value can never be silently executed.
                return ToolResult.Failure($"{ApprovalDescription.DenialMarker}: unrecognized approval decision '{decision}' for '{_inner.Name}'.");
        }
    }

    /// <summary>
    /// True when an approval denial also asked the loop to stop
    /// (<see cref="DenyAndStopMarker"/> present in the failure). Public
    /// so the loop orchestrator can detect a deliberate "stop the run".
    /// </summary>
    public static bool IsDenyAndStopFailure(ToolResult result) =>
        !result.IsSuccess && result.Error is not null && result.Error.Contains(DenyAndStopMarker, StringComparison.Ordinal);

    private static string SerializeParameters(object? parameters)
    {
        // Null parameters get a readable placeholder instead of the JSON text "null".
        if (parameters == null) return "(no parameters)";
        try
        {
            return JsonSerializer.Serialize(parameters, new JsonSerializerOptions
            {
                WriteIndented = false,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            });
        }
        catch
        {
            // Types that fail to serialize fall back to ToString so an approval prompt can still
            // be shown.
            return parameters.ToString() ?? "(unknown)";
        }
    }

    /// <summary>
    /// Shortens long JSON for the dialog display.
    /// </summary>
    private static string TruncateForDisplay(string fullJson)
    {
        const int maxDisplayLength = 200;
        // Slicing counts UTF-16 units and can split a surrogate pair at position 200.
        return fullJson.Length <= maxDisplayLength
            ? fullJson
            : fullJson[..maxDisplayLength] + "...";
    }
}

/// <summary>
/// Marker-preserving wrapper variants picked by <see cref="ApprovalGuardedTool.Create"/>,
/// mirroring <see cref="AuditedTool"/>'s four sealed variants: a plain subclass
/// with the interface declared on the <i>subclass</i> instead of the base.
/// </summary>
internal sealed class ApprovalGuardedSummaryTool : ApprovalGuardedTool, IToolWithActionSummary
{
    /// <summary>
    /// Chosen by Create only when the inner tool implements IToolWithActionSummary, which makes the
    /// cast below valid.
    /// </summary>
    public ApprovalGuardedSummaryTool(ITool inner, ToolApprovalManager approvalManager, string? agentContext = null)
        : base(inner, approvalManager, agentContext) { }

    public AssistantAction? GetActionSummary(object? parameters, ToolResult result)
        => ((IToolWithActionSummary)_inner).GetActionSummary(parameters, result);
}

/// <summary>
/// Declares IUntrustedOutput on the wrapper so pattern matches on the wrapped tool still see it.
/// </summary>
internal sealed class ApprovalGuardedUntrustedTool : ApprovalGuardedTool, IUntrustedOutput
{
    public ApprovalGuardedUntrustedTool(ITool inner, ToolApprovalManager approvalManager, string? agentContext = null)
        : base(inner, approvalManager, agentContext) { }
}

internal sealed class ApprovalGuardedUntrustedSummaryTool : ApprovalGuardedTool, IToolWithActionSummary, IUntrustedOutput
{
    public ApprovalGuardedUntrustedSummaryTool(ITool inner, ToolApprovalManager approvalManager, string? agentContext = null)
        : base(inner, approvalManager, agentContext) { }

    public AssistantAction? GetActionSummary(object? parameters, ToolResult result)
        => ((IToolWithActionSummary)_inner).GetActionSummary(parameters, result);
}
