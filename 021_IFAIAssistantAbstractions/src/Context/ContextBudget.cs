/*
 * Mutable set of allocation figures for fixed content, summary, recent history and reserve, plus
 * the remaining amount and a pressure flag.
 */
namespace IF.AI.Assistant.Abstractions.Context;

public sealed class ContextBudget
{
    public int FixedAllocation { get; set; }
    public int SummaryAllocation { get; set; }
    public int RecentHistoryAllocation { get; set; }
    public int ReserveAllocation { get; set; }
    public int Available { get; set; }
    public bool IsUnderPressure { get; set; }
}
