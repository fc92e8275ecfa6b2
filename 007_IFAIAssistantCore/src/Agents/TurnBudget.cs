using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;

namespace IF.AI.Assistant.Core.Agents;

/// <summary>
/// Per-agent tool-call budget plus the batch stop.
///
/// The budget is <c>MaxTurns × CallsPerTurn</c> tool calls, not a count of loop iterations,
/// so a model cannot spend its whole budget inside one loop iteration.
///
/// One instance is shared by an agent's whole tool registry, so <c>MaxTurns</c> caps the
/// agent's total tool calls across every tool.
///
/// Exceeding the budget refuses the CURRENT call. Once the refusals pass a small overshoot
/// grace, the batch token is cancelled so the REST of the decided batch never begins.
/// </summary>
internal sealed class TurnBudget
{
    /// <summary>Tool calls one loop iteration may spend.</summary>
    internal const int CallsPerTurn = 3;

    /// <summary>
    /// Refusals issued PAST the budget before the batch is stopped outright.
    /// </summary>
    internal const int RefusalsBeforeStop = 3;

    private readonly int _maxCalls;
    private int _calls;
    private CancellationTokenSource? _stop;

    /// <summary>
    /// Negative turn counts give a budget of zero; for example, 5 turns allow 15 calls.
    /// </summary>
    public TurnBudget(int maxTurns) => _maxCalls = Math.Max(0, maxTurns) * CallsPerTurn;

    public int MaxCalls => _maxCalls;
    public bool Exceeded { get; private set; }

    /// <param name="stop">
    /// Token that terminates the whole decided batch when the budget runs out; left null,
    /// calls past the budget are still refused.
    /// </param>
    public void Reset(CancellationTokenSource? stop)
    {
        // Call Reset before each batch; the interlocked exchange keeps the counter consistent with
        // concurrent increments.
        Interlocked.Exchange(ref _calls, 0);
        Exceeded = false;
        _stop = stop;
    }

    /// <summary>
    /// Charges one call. Returns the refusal text when the budget is spent, else null.
    /// Once the overshoot grace is spent it also cancels the batch token.
    /// </summary>
    public string? TryConsume()
    {
        // The interlocked increment lets tools running in parallel within one batch each claim a
        // distinct call number.
        var n = Interlocked.Increment(ref _calls);
        if (n <= _maxCalls) return null;
        // With 15 allowed calls, calls 16 through 18 are only refused, and call 19 onward also
        // cancels the batch.
        if (n > _maxCalls + RefusalsBeforeStop)
        {
            Exceeded = true;
            // Calls already admitted still resolve; only the remainder of the batch is dropped.
            try { _stop?.Cancel(); } catch (ObjectDisposedException) { }
        }
        // The refusal is returned on every call past the budget, including those that also cancel
        // the batch.
        return $"Turn limit reached: this agent may make at most {_maxCalls} tool calls. " +
               "Do not call any more tools. Give your final answer now from what you already have.";
    }
}

/// <summary>
/// Wraps a sub-agent's tool so every invocation charges its <see cref="TurnBudget"/> and a
/// refusal travels as a failed result. Marker interfaces are kept in lock-step with the inner
/// tool by dispatching on concrete marker combinations.
/// </summary>
internal class TurnLimitedTool : ITool
{
    private readonly ITool _inner;
    private readonly TurnBudget _budget;

    /// <summary>
    /// The constructor is private so instances come only from Create, which keeps the marker
    /// interfaces matched to the inner tool.
    /// </summary>
    private TurnLimitedTool(ITool inner, TurnBudget budget)
    {
        _inner = inner;
        _budget = budget;
    }

    internal static ITool Create(ITool inner, TurnBudget budget) =>
        (inner is IUntrustedOutput, inner is IToolWithActionSummary) switch
        {
            (true, true) => new UntrustedSummary(inner, budget),
            (true, false) => new Untrusted(inner, budget),
            (false, true) => new Summary(inner, budget),
            _ => new TurnLimitedTool(inner, budget),
        };

    public string Name => _inner.Name;
    public string Description => _inner.Description;
    public Type ParameterType => _inner.ParameterType;

    public Task<ToolResult> ExecuteAsync(object parameters, CancellationToken cancellationToken = default)
    {
        // Charged before running, so a refused call still counts and moves the batch toward the
        // stop threshold.
        var refusal = _budget.TryConsume();
        if (refusal != null) return Task.FromResult(ToolResult.Failure(refusal));
        return _inner.ExecuteAsync(parameters, cancellationToken);
    }

    /// <summary>
    /// Callable only from the Summary subclasses, which exist only when the inner tool implements
    /// the summary interface.
    /// </summary>
    protected AssistantAction SummarizeInner(object? parameters, ToolResult? result) =>
        ((IToolWithActionSummary)_inner).GetActionSummary(parameters, result);

    private sealed class Untrusted : TurnLimitedTool, IUntrustedOutput
    {
        public Untrusted(ITool inner, TurnBudget budget) : base(inner, budget) { }
    }

    private sealed class Summary : TurnLimitedTool, IToolWithActionSummary
    {
        public Summary(ITool inner, TurnBudget budget) : base(inner, budget) { }
        public AssistantAction GetActionSummary(object? parameters, ToolResult? result) => SummarizeInner(parameters, result);
    }

    private sealed class UntrustedSummary : TurnLimitedTool, IUntrustedOutput, IToolWithActionSummary
    {
        public UntrustedSummary(ITool inner, TurnBudget budget) : base(inner, budget) { }
        public AssistantAction GetActionSummary(object? parameters, ToolResult? result) => SummarizeInner(parameters, result);
    }
}
