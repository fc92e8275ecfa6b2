using System;

namespace IF.AI.Assistant.Core.Agents.Autonomous;

/// <summary>
/// One message the host posted into a running autonomous run.
/// </summary>
/// <remarks>
/// The <see cref="Source"/> survives the trip into the transcript, because a
/// reply an agent fetched from the web is not the user's word and must not be
/// rendered as one.
/// </remarks>
public sealed record AutonomousUserMessage(int Number, string Text, UserInputSource Source);

/// <summary>
/// The seam between a running autonomous loop and the host that started it.
/// </summary>
/// <remarks>
/// The host posts here, into a per-run mailbox, and the loop drains it.
/// </remarks>
public sealed class AutonomousRunInput
{
    /// <summary>
    /// Holds cleaned text only. Every access to it and to the counters below goes through _gate,
    /// because Post and Drain can run concurrently.
    /// </summary>
    private readonly System.Collections.Generic.Queue<(string Text, UserInputSource Source)> _pending = new();
    private readonly object _gate = new();
    private int _accepted;
    private bool _closed;

    internal AutonomousRunInput()
    {
    }

    /// <summary>
    /// Queues one message for the loop. Returns false when the run has
    /// finished, the text is empty, or the mailbox or per-run budget is full —
    /// a caller that cannot deliver must say so rather than swallow the text.
    /// </summary>
    public bool Post(string text, UserInputSource source)
    {
        // Cleaning and scrubbing run outside the lock. Blank text is refused here and does not
        // count against the run's budget.
        string? clean = AutonomousQuestionText.CleanAnswer(text);
        if (clean is null)
        {
            return false;
        }

        lock (_gate)
        {
            // There are two separate limits: at most 8 waiting at once, and 20 accepted over the
            // whole run. Drain never resets _accepted, so the 21st post fails even with an empty
            // queue. Refused posts do not count.
            if (_closed || _pending.Count >= 8 || _accepted >= 20)
            {
                return false;
            }
            _pending.Enqueue((clean, source));
            _accepted++;
            return true;
        }
    }

    /// <summary>
    /// Everything queued since the last drain, oldest first. Draining closes
    /// nothing — a long run may be steered many times over.
    /// </summary>
    internal System.Collections.Generic.List<(string Text, UserInputSource Source)> Drain()
    {
        lock (_gate)
        {
            // Copying and clearing under one lock means a concurrent post lands in this batch or
            // the next, never in both or neither. The caller gets its own list.
            var drained = new System.Collections.Generic.List<(string, UserInputSource)>(_pending);
            _pending.Clear();
            return drained;
        }
    }

    /// <summary>
    /// Refuses further posts once the run has ended, so a late caller is told
    /// the truth instead of queueing an answer nobody will ever read.
    /// </summary>
    internal void Close()
    {
        lock (_gate)
        {
            // Messages still queued are discarded, not delivered. Calling Close again changes
            // nothing.
            _closed = true;
            _pending.Clear();
        }
    }
}

/// <summary>
/// A request to run an agent loop autonomously: it acts without asking, and
/// stops on success, a budget, or cancellation.
/// </summary>
/// <remarks>
/// A run is bounded several independent ways because no single bound is right:
/// <list type="bullet">
/// <item><see cref="MaxIterations"/> counts model calls, so a tool that
/// succeeds forever still stops.</item>
/// <item><see cref="MaxWallClock"/> bounds the active phase.</item>
/// <item><see cref="MaxDistinctActions"/> bounds the distinct actions of the run.</item>
/// <item><see cref="MaxLifetime"/> is the wall-clock of the run itself,
/// waiting included.</item>
/// </list>
/// </remarks>
public sealed record AutonomousRunOptions
{
    /// <summary>How many model calls the run may make.</summary>
    public required int MaxIterations { get; init; }

    /// <summary>The longest the <i>active</i> phase may run.</summary>
    public required System.TimeSpan MaxWallClock { get; init; }

    /// <summary>The longest the run may exist in total, however it is spent.</summary>
    public required System.TimeSpan MaxLifetime { get; init; }

    /// <summary>Distinct tool calls across the run.</summary>
    public required int MaxDistinctActions { get; init; }

    /// <summary>How many approval prompts the user will tolerate.</summary>
    public required int MaxApprovalPrompts { get; init; }

    /// <summary>How many questions one run may put to the user. Zero forbids
    /// asking.</summary>
    public required int MaxQuestions { get; init; }

    /// <summary>How long the agent waits on the user for an answer.</summary>
    public required System.TimeSpan AnswerTimeout { get; init; }

    /// <summary>The recommended, conservative bounds — an hour of work, four of
    /// them from dispatch to finish.</summary>
    public static AutonomousRunOptions Recommended() => new()
    {
        MaxIterations = 50,
        MaxWallClock = System.TimeSpan.FromHours(1),
        MaxLifetime = System.TimeSpan.FromHours(4),
        MaxDistinctActions = 200,
        MaxApprovalPrompts = 20,
        MaxQuestions = 5,
        AnswerTimeout = System.TimeSpan.FromMinutes(15)
    };

    /// <summary>Rejects nonsense before touching the model: a non-positive
    /// bound would start a run that ends at once having done nothing.</summary>
    public void Validate()
    {
        if (MaxIterations <= 0)
        {
            throw new System.ArgumentException($"{nameof(MaxIterations)} must be positive (got {MaxIterations}).");
        }
        if (MaxWallClock <= System.TimeSpan.Zero)
        {
            throw new System.ArgumentException($"{nameof(MaxWallClock)} must be positive (got {MaxWallClock}).");
        }
        // Together with the check above, this also makes MaxLifetime positive. Equal values are
        // allowed and leave no time for waiting.
        if (MaxLifetime < MaxWallClock)
        {
            throw new System.ArgumentException($"{nameof(MaxLifetime)} must be at least {nameof(MaxWallClock)} (got {MaxLifetime} < {MaxWallClock}).");
        }
        if (MaxDistinctActions <= 0)
        {
            throw new System.ArgumentException($"{nameof(MaxDistinctActions)} must be positive (got {MaxDistinctActions}).");
        }
        if (MaxApprovalPrompts <= 0)
        {
            throw new System.ArgumentException($"{nameof(MaxApprovalPrompts)} must be positive (got {MaxApprovalPrompts}).");
        }
        // Zero is allowed here, unlike the other counts, because it forbids asking.
        if (MaxQuestions < 0)
        {
            throw new System.ArgumentException($"{nameof(MaxQuestions)} must not be negative (got {MaxQuestions}).");
        }
        if (AnswerTimeout <= System.TimeSpan.Zero)
        {
            throw new System.ArgumentException($"{nameof(AnswerTimeout)} must be positive (got {AnswerTimeout}).");
        }
    }
}

/// <summary>
/// An upper bound on the options a supervising caller may request, applied
/// at the point a request is made.
/// </summary>
public sealed class AutonomousRunOptionsCeiling : IAutonomousRunOptionsValidator
{
    public AutonomousRunOptions Ceiling { get; }

    /// <summary>
    /// With no argument the recommended bounds are the ceiling, so a request can only stay within
    /// them.
    /// </summary>
    public AutonomousRunOptionsCeiling() : this(AutonomousRunOptions.Recommended())
    {
    }

    public AutonomousRunOptionsCeiling(AutonomousRunOptions ceiling)
    {
        Ceiling = ceiling ?? throw new System.ArgumentNullException(nameof(ceiling));
    }

    /// <inheritdoc />
    public bool Validate(AutonomousRunOptions options, out string? violationMessage)
    {
        // A null request throws rather than being reported as a violation.
        if (options is null)
        {
            throw new System.ArgumentNullException(nameof(options));
        }

        // The chain stops at the first field over its ceiling, in this order, so only one
        // violation is reported per call. Only upper bounds are checked here: non-positive values
        // pass and are left to AutonomousRunOptions.Validate.
        violationMessage =
            Over(nameof(AutonomousRunOptions.MaxIterations), options.MaxIterations, Ceiling.MaxIterations)
            ?? Over(nameof(AutonomousRunOptions.MaxWallClock), options.MaxWallClock, Ceiling.MaxWallClock)
            ?? Over(nameof(AutonomousRunOptions.MaxLifetime), options.MaxLifetime, Ceiling.MaxLifetime)
            ?? Over(nameof(AutonomousRunOptions.MaxDistinctActions), options.MaxDistinctActions, Ceiling.MaxDistinctActions)
            ?? Over(nameof(AutonomousRunOptions.MaxApprovalPrompts), options.MaxApprovalPrompts, Ceiling.MaxApprovalPrompts)
            ?? Over(nameof(AutonomousRunOptions.MaxQuestions), options.MaxQuestions, Ceiling.MaxQuestions)
            ?? Over(nameof(AutonomousRunOptions.AnswerTimeout), options.AnswerTimeout, Ceiling.AnswerTimeout);

        return violationMessage is null;
    }

    /// <summary>
    /// Only a value strictly greater fails, so a value equal to the ceiling passes. A TimeSpan
    /// prints in its default form, e.g. "MaxWallClock 02:00:00 is above the ceiling of 01:00:00."
    /// </summary>
    private static string? Over<T>(string name, T value, T ceiling) where T : System.IComparable<T> =>
        value.CompareTo(ceiling) > 0 ? $"{name} {value} is above the ceiling of {ceiling}." : null;
}
