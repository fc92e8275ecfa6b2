using System;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// Flow-level limits for an autonomous conversation: run count and questions asked —
/// distinct from <see cref="AutonomousRunOptions"/>'s per-run settings.
/// </summary>
public sealed record AutonomousFlowLimits
{
    /// <summary>Maximum number of runs across the whole conversation.</summary>
    public required int MaxRuns { get; init; }

    /// <summary>Budget of questions the agent may ask across the whole conversation.</summary>
    public required int MaxQuestions { get; init; }

    /// <summary>A sensible starting point: up to 5 runs and 8 questions.</summary>
    public static AutonomousFlowLimits Recommended() => new()
    {
        MaxRuns = 5,
        MaxQuestions = 8,
    };

    /// <summary>
    /// Validates these limits, throwing if any value is out of range. Called once when
    /// an <see cref="AutonomousFlow"/> is constructed with them, so an invalid set fails
    /// at configuration time rather than mid-conversation.
    /// </summary>
    /// <exception cref="ArgumentException"><see cref="MaxRuns"/> is not positive, or <see cref="MaxQuestions"/> is negative.</exception>
    public void Validate()
    {
        // At least one run is required, since a flow that could never start a run is useless; zero
        // questions is allowed and means the agent may not ask any.
        if (MaxRuns <= 0)
            throw new ArgumentException($"{nameof(MaxRuns)} must be positive (got {MaxRuns}).");
        if (MaxQuestions < 0)
            throw new ArgumentException($"{nameof(MaxQuestions)} must not be negative (got {MaxQuestions}).");
    }
}

/// <summary>
/// Flow-level state for an autonomous conversation: the limit on how many runs it may
/// start and the budget of questions the agent may ask across all of them, tracked
/// across runs. Runs within a conversation are sequential — at most one runs at a time.
/// </summary>
public sealed class AutonomousFlow
{
    private readonly object _gate = new();
    private bool _active;

    /// <summary>Creates the flow's state from validated <see cref="AutonomousFlowLimits"/>.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="limits"/> is null.</exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="limits"/> fail <see cref="AutonomousFlowLimits.Validate"/> — a
    /// non-positive <see cref="AutonomousFlowLimits.MaxRuns"/>, or a negative
    /// <see cref="AutonomousFlowLimits.MaxQuestions"/>.
    /// </exception>
    public AutonomousFlow(AutonomousFlowLimits limits)
    {
        Limits = limits ?? throw new ArgumentNullException(nameof(limits));
        limits.Validate();
    }

    /// <summary>The limits this flow enforces.</summary>
    public AutonomousFlowLimits Limits { get; }

    /// <summary>How many runs this flow has started so far.</summary>
    public int RunsStarted { get; private set; }

    /// <summary>How many questions have been asked across all runs so far.</summary>
    public int QuestionsAsked { get; private set; }

    /// <summary>
    /// Whether a run is currently in progress on this flow.
    /// </summary>
    public bool IsRunActive
    {
        // Read under the lock so callers see the value last written by TryBeginRun,
        // TryBeginRevival or EndRun on another thread.
        get { lock (_gate) return _active; }
    }

    /// <summary>
    /// Attempts to start a fresh run, which consumes one run against <see cref="Limits"/>.
    /// On success <paramref name="questionsLeft"/> is the remaining question budget;
    /// on failure <paramref name="refusal"/> explains why — a run is already in progress,
    /// or <see cref="Limits"/>' run budget is spent.
    /// </summary>
    internal bool TryBeginRun(out int questionsLeft, out string? refusal)
    {
        lock (_gate)
        {
            questionsLeft = 0;
            // The active check comes before the budget check, so a busy conversation reports that
            // a run is going rather than that its runs are spent.
            if (_active)
            {
                refusal = "A run is already going in this conversation; wait for it to finish.";
                return false;
            }
            // With MaxRuns 5 the sixth call is refused; a refused call never sets the active flag
            // or counts as a run.
            if (RunsStarted >= Limits.MaxRuns)
            {
                refusal = $"This conversation has used all {Limits.MaxRuns} of its runs.";
                return false;
            }
            _active = true;
            RunsStarted++;
            // Clamped at zero, so if the asked count already exceeds the budget, e.g. 10 asked
            // against 8, the result is 0 rather than negative.
            questionsLeft = Math.Max(0, Limits.MaxQuestions - QuestionsAsked);
            refusal = null;
            return true;
        }
    }

    /// <summary>
    /// Attempts to revive an <i>existing</i> session, which consumes no run budget.
    /// On success <paramref name="questionsLeft"/> is the remaining question budget;
    /// on failure <paramref name="refusal"/> explains that a run is already in progress.
    /// </summary>
    internal bool TryBeginRevival(out int questionsLeft, out string? refusal)
    {
        lock (_gate)
        {
            questionsLeft = 0;
            if (_active)
            {
                refusal = "A run is already going in this conversation; wait for it to finish.";
                return false;
            }
            // Revival still sets the active flag, so it blocks a new run until EndRun, but
            // RunsStarted is not incremented.
            _active = true;
            questionsLeft = Math.Max(0, Limits.MaxQuestions - QuestionsAsked);
            refusal = null;
            return true;
        }
    }

    /// <summary>
    /// Marks the run in progress as finished and adds <paramref name="questionsAsked"/>
    /// to the conversation-wide question count.
    /// </summary>
    internal void EndRun(int questionsAsked)
    {
        lock (_gate)
        {
            // Negative counts are ignored so the total never decreases. EndRun clears the active
            // flag even when no run is active, so an unmatched call is harmless to the flag.
            QuestionsAsked += Math.Max(0, questionsAsked);
            _active = false;
        }
    }
}
