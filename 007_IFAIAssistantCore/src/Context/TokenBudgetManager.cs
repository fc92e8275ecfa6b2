using System;
using IF.AI.Assistant.Abstractions.Context;

namespace IF.AI.Assistant.Core.Context;

/// <summary>
/// Computes a <see cref="ContextBudget"/> from the configured context window size
/// and the actual sizes of all context components.
/// </summary>
/// <remarks>
/// <para>This class runs <b>before</b> PreemptiveTruncationStrategy (Layer 5) in every
/// <see cref="IAssistantBackend.ProcessAsync"/> call. It provides slot-level awareness
/// to all downstream pipeline steps (prompt assembly, eviction, summarization gating).</para>
///
/// <para><b>Priority order:</b></para>
/// <list type="number">
/// <item>System prompt + tools + context stack (fixed, cannot be reduced)</item>
/// <item>Reserve tokens (safety margin for response generation)</item>
/// <item>Summary allocation (bounded by <see cref="ContextPreservationOptions.MaxSummaryTokens"/>)</item>
/// <item>Recent history (gets whatever remains, bounded by
///       <see cref="ContextPreservationOptions.MaxTotalHistoryTokens"/> minus summary)</item>
/// </list>
///
/// <para>If <see cref="ContextBudgetInputs.SystemPromptTokens"/> plus reserve exceeds
/// <see cref="TotalContextWindow"/> entirely, the recent-history allocation and the
/// available remainder are zero, and <see cref="ContextBudget.IsUnderPressure"/>
/// is true. Layer 5 already guards against zero-message prompts.</para>
/// </remarks>
/// <seealso href="canonical-contracts.md#canonical-assistant-session-pipeline">ADR-Y-001</seealso>
public sealed class TokenBudgetManager : ITokenBudgetManager
{
    private readonly ContextPreservationOptions _options;

    /// <summary>
    /// Creates a new budget manager from the specified options.
    /// </summary>
    public TokenBudgetManager(ContextPreservationOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <inheritdoc />
    public int TotalContextWindow => _options.ContextWindowTokens;

    /// <inheritdoc />
    public ContextBudget ComputeBudget(ContextBudgetInputs inputs)
    {
        if (inputs is null) throw new ArgumentNullException(nameof(inputs));

        var budget = new ContextBudget();

        // Phase 1: Fixed allocations (not negotiable)
        budget.FixedAllocation = inputs.SystemPromptTokens + inputs.ContextStackTokens;
        budget.ReserveAllocation = _options.ReserveTokens;

        // Phase 2: Summary — bounded by MaxSummaryTokens, prioritized over recent history
        int availableAfterFixed = TotalContextWindow - budget.FixedAllocation - budget.ReserveAllocation;
        // Clamped at zero so an oversized system prompt yields zero allocations instead of
        // negative budgets flowing downstream.
        if (availableAfterFixed < 0) availableAfterFixed = 0;

        // The summary is capped by its own maximum but not by what is available here; it can
        // exceed availableAfterFixed, and the history allocation then clamps to zero.
        budget.SummaryAllocation = Math.Min(inputs.SummaryTokens, _options.MaxSummaryTokens);

        // Recent history allocation = min(MaxTotalHistory - Summary, available budget - Summary)
        int historyBudget = _options.MaxTotalHistoryTokens - budget.SummaryAllocation;
        if (historyBudget < 0) historyBudget = 0;

        int availableForHistory = availableAfterFixed - budget.SummaryAllocation;
        if (availableForHistory < 0) availableForHistory = 0;

        // Example: window 8000, fixed 2000, reserve 1000, summary 500 gives 4500 available for
        // history; with MaxTotalHistoryTokens 4000 the history gets 3500.
        budget.RecentHistoryAllocation = Math.Min(availableForHistory, historyBudget);

        // Phase 3: Compute available remainder
        budget.Available = availableAfterFixed - budget.SummaryAllocation - budget.RecentHistoryAllocation;
        // Available is only what remains after the summary and history allocations; it is
        // non-negative and often zero when the history cap is loose.
        if (budget.Available < 0) budget.Available = 0;

        // Phase 4: Pressure flag — suppress proactive eviction but allow reactive eviction
        int totalUsed = budget.FixedAllocation + budget.SummaryAllocation
                      + inputs.RecentHistoryTokens + budget.ReserveAllocation;
        // Pressure uses the actual recent-history tokens, not the allocation, against 80% of the
        // window; e.g. window 8000 flags above 6400.
        budget.IsUnderPressure = totalUsed > TotalContextWindow * 0.8;

        return budget;
    }
}
