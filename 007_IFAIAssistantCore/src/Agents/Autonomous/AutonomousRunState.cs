namespace IF.AI.Assistant.Core.Agents.Autonomous;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using IF.AI.Assistant.Abstractions;

/// <summary>
/// A run that has paused at a question, saved so another process can resume it minutes or
/// days later. The record serialises to JSON and is checked whole when it is read back.
/// </summary>
public sealed record AutonomousRunState
{
    /// <summary>
    /// The only version this library reads. A snapshot at another version is refused whole.
    /// </summary>
    public const int CurrentVersion = 1;

    /// <summary>
    /// These options are shared by ToJson and FromJson, so both sides agree on the enum-by-name
    /// format.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = false,

        // Enums are written by name, which keeps snapshots readable.
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>Must be <see cref="CurrentVersion"/>.</summary>
    public int Version { get; init; } = CurrentVersion;

    /// <summary>The run's identity.</summary>
    public required string RunId { get; init; }

    /// <summary>What the run is for.</summary>
    public required string Goal { get; init; }

    /// <summary>
    /// The pending action, always <see cref="PlannerAction.AskUser"/>: a run pauses only on a
    /// question.
    /// </summary>
    public required PlannerAction PendingAction { get; init; }

    /// <summary>The question to show. It is part of the state so the host need not re-ask.</summary>
    public required AutonomousQuestion PendingQuestion { get; init; }

    /// <summary>Plan-act-observe cycles finished before the pause.</summary>
    public required int Iteration { get; init; }

    /// <summary>Tools executed before the pause.</summary>
    public required int ToolCalls { get; init; }

    /// <summary>
    /// How many questions the run has asked. Never less than one: a run cannot pause with no
    /// question asked.
    /// </summary>
    public required int QuestionsUsed { get; init; }

    /// <summary>Model time across the run's every sitting.</summary>
    public required TimeSpan ActiveTime { get; init; }

    /// <summary>Elapsed time across every sitting, never less than <see cref="ActiveTime"/>.</summary>
    public required TimeSpan TotalTime { get; init; }

    /// <summary>The distinct actions the run has taken.</summary>
    public required IReadOnlyList<string> DistinctActions { get; init; }

    /// <summary>Recent actions.</summary>
    public required IReadOnlyList<string> RecentActions { get; init; }

    /// <summary>Every question asked.</summary>
    public required IReadOnlyList<string> AskedQuestions { get; init; }

    /// <summary>The questions answered so far.</summary>
    public required IReadOnlyList<AutonomousUserExchange> Exchanges { get; init; }

    /// <summary>The mid-run messages, capped at 20.</summary>
    public required IReadOnlyList<AutonomousUserMessage> Messages { get; init; }

    /// <summary>When the snapshot was taken.</summary>
    public DateTimeOffset SavedAt { get; init; }

    /// <summary>Serialises the snapshot to JSON.</summary>
    public string ToJson() =>
        JsonSerializer.Serialize(this, JsonOptions);

    /// <summary>
    /// Reads a snapshot back and checks it whole. A snapshot at a version other than
    /// <see cref="CurrentVersion"/>, with a pending action that is not a question, or with an
    /// empty goal, is refused with the reason instead of being resumed.
    /// </summary>
    /// <param name="json">The text <see cref="ToJson"/> produced.</param>
    /// <param name="error">
    /// Receives the reason on failure and <see langword="null"/> on success. A caller fails
    /// closed on a non-null value.
    /// </param>
    /// <returns>The snapshot, or <see langword="null"/> when it failed validation.</returns>
    public static AutonomousRunState? FromJson(string? json, out string? error)
    {
        error = null;

        AutonomousRunState? state;
        try
        {
            // Null, empty or whitespace-only text skips the parser and is reported as no saved run
            // rather than as invalid JSON.
            state = string.IsNullOrWhiteSpace(json)
                ? null
                : JsonSerializer.Deserialize<AutonomousRunState>(json!, JsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or ArgumentException)
        {
            // Only parse and conversion failures become an error result. Any other exception
            // reaches the caller.
            error = "the saved run is not valid JSON.";
            return null;
        }

        if (state is null)
        {
            error = "there is no saved run.";
            return null;
        }

        // The error is set on every path, so a caller can rely on it being null exactly when a
        // state is returned.
        return state.Checked(out error);
    }

    /// <summary>
    /// Validates the snapshot, then trims the goal and re-cleans the question, every answer and
    /// every message. A serialized run is not proof the text was written by this library.
    /// </summary>
    private AutonomousRunState? Checked(out string? error)
    {
        // Validation must come first, because the cleaning below reads the lists and the question
        // and assumes they are non-null.
        error = Problem();
        if (error is not null)
        {
            return null;
        }

        // Only the cleaned text and options are kept here. Problem has already run the same check
        // and refused a question that breaks a rule.
        AutonomousQuestionText.TryClean(
            new AutonomousQuestionRequest(PendingQuestion.Text, PendingQuestion.Options ?? Array.Empty<string>()),
            out string question, out IReadOnlyList<string>? options, out _);

        List<AutonomousUserExchange> exchanges = new(Exchanges.Count);
        foreach (AutonomousUserExchange exchange in Exchanges)
        {
            string? freeText = AutonomousQuestionText.CleanAnswer(exchange.FreeText);
            // The chosen option is cut to 60 characters and the question to 300. A question that
            // cleans to null is stored as an empty string so the exchange keeps a non-null
            // question.
            string? chosen = AutonomousQuestionText.CleanProgress(exchange.ChosenOption, 60);
            exchanges.Add(new AutonomousUserExchange(
                exchange.Number,
                AutonomousQuestionText.CleanProgress(exchange.Question, 300) ?? "",
                chosen,
                freeText,
                chosen is null && freeText is null));
        }

        List<AutonomousUserMessage> messages = new(Messages.Count);
        foreach (AutonomousUserMessage message in Messages)
        {
            string? text = AutonomousQuestionText.CleanAnswer(message.Text);
            if (text is not null)
            {
                // Messages are renumbered from one after the empty ones are dropped. Stored
                // numbers are not kept, so messages 1, 2 and 3 with the second emptied by cleaning
                // come back as 1 and 2.
                messages.Add(new AutonomousUserMessage(messages.Count + 1, text, message.Source));
            }
        }

        // The goal is trimmed, and the question's provenance is always overwritten, whatever the
        // snapshot claimed. A resumed question is therefore never treated as carrying its stored
        // provenance.
        return this with
        {
            Goal = Goal.Trim(),
            PendingQuestion = PendingQuestion with
            {
                Text = question,
                Options = options,
                Provenance = ContentProvenance.ModelAuthoredAfterExternalContent,
            },
            Exchanges = exchanges,
            Messages = messages,
        };
    }

    private string? Problem()
    {
        if (Version != CurrentVersion)
        {
            return $"the saved run is version {Version}; this library reads {CurrentVersion}.";
        }

        if (!RunContext.IsValid(RunId))
        {
            return "the saved run has no valid run id.";
        }

        if (string.IsNullOrWhiteSpace(Goal))
        {
            return "the saved run has no goal.";
        }

        if (PendingAction != PlannerAction.AskUser)
        {
            return "the saved run is not waiting on a question.";
        }

        // The serializer can still produce a null question, so it is checked before its fields are
        // read.
        if (PendingQuestion is null)
        {
            return "the saved run has no pending question.";
        }

        if (!RunContext.IsValid(PendingQuestion.QuestionId))
        {
            return "the pending question has no valid id.";
        }

        // The question must carry the same run id, compared exactly, so a question saved under one
        // run cannot be resumed in another.
        if (!string.Equals(PendingQuestion.RunId, RunId, StringComparison.Ordinal))
        {
            return "the pending question belongs to another run.";
        }

        // A snapshot is not proof it was written by this library, and the serializer does not
        // enforce the record's invariants, so a persisted question cannot be trusted to be a
        // valid one.
        if (!AutonomousQuestionText.TryClean(
            new AutonomousQuestionRequest(PendingQuestion.Text, PendingQuestion.Options ?? Array.Empty<string>()),
            out _, out _, out string breach))
        {
            return $"the pending question breaks a rule: {breach}";
        }

        // A paused run has finished at least one cycle and asked at least one question. Tool calls
        // may be zero.
        if (Iteration < 1 || ToolCalls < 0 || QuestionsUsed < 1)
        {
            return "the saved run's counters are out of range.";
        }

        // The pending question's number must fall from one to QuestionsUsed. With 3 questions
        // used, numbers 1 to 3 pass and 4 is refused.
        if (PendingQuestion.Number < 1 || PendingQuestion.Number > QuestionsUsed)
        {
            return "the pending question's number is out of range.";
        }

        if (ActiveTime < TimeSpan.Zero || TotalTime < ActiveTime)
        {
            return "the saved run's times are out of range.";
        }

        // A JSON null or a missing property can leave a list null despite `required`, so each list
        // is checked before its Count is read.
        if (DistinctActions is null || RecentActions is null || AskedQuestions is null
            || Exchanges is null || Messages is null)
        {
            return "the saved run is missing a list.";
        }

        // These lists are checked against the counters that write them.
        if (DistinctActions.Count > ToolCalls
            || RecentActions.Count > 3
            || RecentActions.Count > ToolCalls)
        {
            return "the saved run's actions do not match its tool calls.";
        }

        if (AskedQuestions.Count > QuestionsUsed)
        {
            return "the saved run's questions do not match its counters.";
        }

        // The pending question is counted in QuestionsUsed but has no answer yet. With
        // QuestionsUsed at 3, at most 2 exchanges are allowed.
        if (Exchanges.Count >= QuestionsUsed)
        {
            // A run pauses only on a fresh question, so the one being asked is not answered yet.
            return "the saved run's questions do not match its counters.";
        }

        if (Messages.Count > 20)
        {
            return "the saved run has too many messages.";
        }

        // A list may hold null entries from JSON nulls. They are refused here so the cleaning
        // loops never see one.
        foreach (AutonomousUserExchange exchange in Exchanges)
        {
            if (exchange is null)
            {
                return "the saved run has an empty answer.";
            }
        }

        foreach (AutonomousUserMessage message in Messages)
        {
            if (message is null)
            {
                return "the saved run has an empty message.";
            }
        }

        return null;
    }
}
