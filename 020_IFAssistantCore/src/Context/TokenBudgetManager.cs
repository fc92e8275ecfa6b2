using IF.Assistant.Abstractions.Context;

namespace IF.Assistant.Core.Context;

/// <summary>
/// Computes token budget allocation from the configured context window size.
/// All budget decisions go through this manager.
/// </summary>
public sealed class TokenBudgetManager : ITokenBudgetManager
{
    private readonly ContextPreservationOptions _options;

    public TokenBudgetManager(ContextPreservationOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <inheritdoc />
    public int TotalContextWindow => _options.ContextWindowTokens;

    /// <inheritdoc />
    public ContextBudget ComputeBudget(ContextBudgetInputs inputs)
    {
        if (inputs == null)
            throw new ArgumentNullException(nameof(inputs));

        // Fixed allocations: system prompt + context stack (workspace, skills, memories)
        var fixedAllocation = inputs.SystemPromptTokens + inputs.ContextStackTokens;
        // The reserve is held back from every allocation, leaving room for the model's reply.
        var reserveAllocation = _options.ReserveTokens;

        // Available = total - fixed - reserve
        var availableAfterFixed = TotalContextWindow - fixedAllocation - reserveAllocation;

        // Guard: if fixed + reserve exceeds total, clamp available to 0.
        // The caller (buildContext) is responsible for fitting fixed content into
        // the model budget. We just ensure no downstream code sees negative values.
        if (availableAfterFixed < 0)
            availableAfterFixed = 0;

        // Summary allocation: bounded by config or current summary size
        var summaryAllocation = Math.Min(inputs.SummaryTokens, _options.MaxSummaryTokens);

        // Recent history allocation: bounded by max history budget
        var historyBudget = _options.MaxTotalHistoryTokens - summaryAllocation;
        // A summary allocation larger than the history cap would make the history budget negative,
        // so it is floored at 0.
        if (historyBudget < 0)
            historyBudget = 0;
        // Recent history is limited both by what remains after fixed content and summary and by
        // the history cap. Example: window 8000, fixed 2000, reserve 1000, summary 500, cap 3000
        // gives available after fixed 5000, history min(4500, 2500) = 2500, leaving 2000 for
        // retrieved chunks.
        var recentHistoryAllocation = Math.Min(
            availableAfterFixed - summaryAllocation,
            historyBudget);
        if (recentHistoryAllocation < 0)
            recentHistoryAllocation = 0;

        // Available for retrieved chunks = remainder
        var available = availableAfterFixed - summaryAllocation - recentHistoryAllocation;
        if (available < 0)
            available = 0;

        // Under pressure if projected usage (fixed + summary + recent history + reserve) exceeds 80% of total
        var isUnderPressure = (fixedAllocation + summaryAllocation + inputs.RecentHistoryTokens + reserveAllocation)
            > TotalContextWindow * 0.8;

        return new ContextBudget
        {
            FixedAllocation = fixedAllocation,
            SummaryAllocation = summaryAllocation,
            RecentHistoryAllocation = recentHistoryAllocation,
            Available = available,
            ReserveAllocation = reserveAllocation,
            IsUnderPressure = isUnderPressure
        };
    }
}
