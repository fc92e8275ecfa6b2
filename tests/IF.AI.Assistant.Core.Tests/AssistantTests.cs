/*
 * Tests the assistant end to end against ScriptedBackend, which records every call it gets and
 * runs the scripted tool rounds itself. Build() gives each test a fresh assistant with the "You
 * are terse." system prompt, the time tool and a new backend. The tests drive turns through the
 * public API (plain, streamed, queued, scoped, routed through commands or a mind's train). They
 * then assert on what the backend saw in Seen, on the tool results it kept in Results, and on the
 * assistant's own history and state. Because the backend prefixes each answer with "thinking ", a
 * turn for "x" answers "thinking echo: x".
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Abstractions.Session;
using IF.AI.Assistant.Abstractions.Streaming;
using IF.AI.Assistant.Abstractions.Tools;
using IF.AI.Assistant.Core.Commands;
using IF.AI.Assistant.Core.Context;
using IF.AI.Assistant.Core.Features;
using IF.AI.Assistant.Core.Roles;
using IF.AI.Assistant.Core.Roles.Hats;
using IF.AI.Assistant.Core.Session;
using IF.AI.Assistant.Core.Tools;

namespace IF.AI.Assistant.Core.Tests;

public class AssistantTests
{
    /// <summary>
    /// Builds the assistant with the defaults, then applies configure so a test can add to or
    /// override them. The backend is returned so the test can script it before the first turn.
    /// </summary>
    internal static (IAssistant Assistant, ScriptedBackend Backend) Build(Action<AssistantBuilder>? configure = null)
    {
        var backend = new ScriptedBackend();
        var builder = new AssistantBuilder().WithBackend(backend).WithSystemPrompt("You are terse.").AddTool(new TimeTool());
        configure?.Invoke(builder);
        return (builder.Build(), backend);
    }

    /// <summary>
    /// Answers approval requests with the given decisions in order, one per request; a request
    /// beyond the supplied decisions makes Queue.Dequeue throw InvalidOperationException.
    /// </summary>
    private sealed class Approver(params ApprovalDecision[] decisions) : IOperationApproval
    {
        private readonly Queue<ApprovalDecision> _decisions = new(decisions);

        public Task<ApprovalOutcome> RequestApprovalAsync(ToolInvocationRequest request, CancellationToken cancellationToken = default) =>
            Task.FromResult(new ApprovalOutcome(_decisions.Dequeue()));
    }

    [Fact]
    public async Task Turn_AnswersThroughTheBackend_WithPromptAndHistory()
    {
        var (assistant, backend) = Build();

        var first = await assistant.ProcessAsync("hello");
        await assistant.ProcessAsync("again");

        Assert.Equal("thinking echo: hello", first.Content);
        // Seen[1] is the second turn, so its history carries the first exchange: the user's
        // "hello" and the full streamed reply.
        Assert.StartsWith("You are terse.", backend.Seen[1].SystemPrompt);
        Assert.Equal(["hello", "thinking echo: hello"], backend.Seen[1].History.Select(m => m.Content));
        Assert.NotNull(assistant.ConversationId);
        // Two turns leave four messages; undoing the last exchange leaves the first two.
        Assert.True(assistant.UndoLast());
        Assert.Equal(2, assistant.History.Count);
        assistant.ClearHistory();
        Assert.Empty(assistant.History);
        Assert.Null(assistant.ConversationId);
    }

    [Fact]
    public async Task StreamedTurn_FramesTheTextAroundEachToolCall()
    {
        var (assistant, backend) = Build();
        // One scripted call, taken by whichever turn reaches the backend first; the later "more"
        // turn finds the queue empty and runs no tools.
        backend.Then("GetCurrentTime", "{}");

        var frames = await assistant.ProcessStreamingFramesAsync("time?").ToListAsync();
        var chunks = await assistant.ProcessStreamingAsync("more").ToListAsync();

        // Frames come in order: text before the tool round, start, completion with the same call
        // id, then the text after it, and nothing else.
        Assert.Equal(new PreToolText("thinking "), frames[0]);
        var started = Assert.IsType<ToolStarted>(frames[1]);
        var completed = Assert.IsType<ToolCompleted>(frames[2]);
        Assert.Equal(("GetCurrentTime", started.CallId), (completed.ToolName, completed.CallId));
        Assert.True(completed.Success);
        Assert.Equal(new PostToolText("echo: time?"), frames[3]);
        Assert.Equal(4, frames.Count);
        Assert.Equal("thinking echo: more", string.Concat(chunks));
        // Both turns, framed and plain streaming, are recorded: two exchanges make four messages.
        Assert.Equal(4, assistant.History.Count);
    }

    [Fact]
    public async Task Approval_IsAskedOncePerCall_DenyKeepsTheToolFromRunning_AndDenyAndStopEndsTheTurn()
    {
        // The first turn runs two calls, approved and then denied; the third call, queued before
        // the second turn, meets DenyAndStop.
        var backend = new ScriptedBackend().Then("GetCurrentTime", "{}").Then("GetCurrentTime", "{}");
        var approval = new ToolApprovalManager(new Approver(ApprovalDecision.Approve, ApprovalDecision.Deny, ApprovalDecision.DenyAndStop),
            new() { ["GetCurrentTime"] = ToolApprovalPolicy.AlwaysAsk });
        var mind = new AssistantBuilder().WithBackend(backend).AddTool(new TimeTool()).BuildMind(approvalManager: approval);
        var train = mind.SpawnTrain(new UnifiedWorkspace { Id = "ws", Name = "ws", Path = Path.GetTempPath() });

        await train.ProcessAsync("time twice?");
        backend.Then("GetCurrentTime", "{}");
        // DenyAndStop ends the second turn with a cancellation rather than an answer.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => train.ProcessAsync("time again"));

        // The denied calls still reach Results, as failures, which shows each call asked for
        // approval once and the denied ones did not run the tool.
        Assert.Equal([true, false, false], backend.Results.Select(r => r.IsSuccess));
        Assert.Contains("[SP046:DenyAndStop]", backend.Results[2].Error);
        // Only the first turn's exchange is kept; the stopped turn adds nothing, and the train
        // returns to Idle.
        Assert.Equal(2, train.History.Count);
        Assert.Equal(AssistantState.Idle, train.State);
    }

    [Fact]
    public async Task HatSwitch_PutsTheHatPromptIntoTheNextTurn()
    {
        var rack = new HatRack([new CoderHat(), new ReviewerHat()]);
        var (assistant, backend) = Build(b => b.WithHatRack(rack));
        // The command handler and the assistant share one rack, so "/hat" commands change the
        // prompt of the assistant's next turn.
        var commands = new AssistantCommandHandler(assistant, hatRack: rack);

        Assert.Contains("Pair Programmer", commands.TryHandleCommand("/hat coder").Message);
        await assistant.ProcessAsync("one");
        commands.TryHandleCommand("/hat off");
        await assistant.ProcessAsync("two");

        Assert.Contains(new CoderHat().BehavioralPrompt, backend.Seen[0].SystemPrompt);
        Assert.DoesNotContain(new CoderHat().BehavioralPrompt, backend.Seen[1].SystemPrompt);
    }

    [Fact]
    public async Task Session_SavedExchangesAreRestoredIntoTheHistory()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // Disposing the first manager before the second one opens the same directory makes the
        // restore read a finished session.
        await using (var sessions = new SessionManager(dir, new SessionOptions()))
        {
            await sessions.StartNewSessionAsync("ws", ConversationIds.NewId());
            var turn = await sessions.BeginTurnAsync();
            await sessions.AppendExchangeAsync(turn, new SessionMessage { Role = "user", Content = "remember 42" },
                new SessionMessage { Role = "assistant", Content = "noted" });
        }
        var (assistant, backend) = Build();
        await using var restored = new SessionManager(dir, new SessionOptions());
        var commands = new AssistantCommandHandler(assistant, sessionManager: restored);

        // TryHandleCommand returns a deferred SessionCommand; invoking it performs the restore and
        // yields the message shown to the user.
        var message = await commands.TryHandleCommand("/session restore 1").SessionCommand!(CancellationToken.None);
        await assistant.ProcessAsync("what number?");

        Assert.StartsWith("Restored session 1 (2 messages)", message);
        // The restored exchange is the whole history the backend sees on the first live turn.
        Assert.Equal(["remember 42", "noted"], backend.Seen[0].History.Select(m => m.Content));
    }

    [Fact]
    public async Task ContextScope_AddsItsContextOnlyWhileOpen()
    {
        var (assistant, backend) = Build();

        // Turns run through the scope get the extra context in their system prompt; disposing the
        // scope removes it, as the second turn shows.
        await using (var scope = assistant.WithContext("ticket", "Ticket 7 is open."))
        {
            await scope.ProcessAsync("status?");
        }
        await assistant.ProcessAsync("status now?");

        Assert.Contains("Ticket 7 is open.", backend.Seen[0].SystemPrompt);
        Assert.DoesNotContain("Ticket 7 is open.", backend.Seen[1].SystemPrompt);
    }

    [Fact]
    public async Task Queue_RunsQueuedInputAfterTheCurrentTurn_AndInterruptCancelsIt()
    {
        var (assistant, backend) = Build();
        // An unset gate holds the backend inside its first call, so the turn stays running while
        // input is queued.
        backend.Gate = new TaskCompletionSource();
        var running = assistant.ProcessAsync("long task");

        await assistant.EnqueueInputAsync(ChatMessage.User("next"));
        Assert.Equal(AssistantState.Running, assistant.State);
        Assert.Single(assistant.QueuedInputs);
        // Interrupting cancels only the running turn; the queued "next" is still run afterwards.
        assistant.Interrupt(InterruptReason.UserSignaled);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => running);
        // Releasing the gate lets the queued turn's backend call pass, since the same gate is
        // shared by every call.
        backend.Gate.SetResult();
        // Polls for up to 500 × 10 ms = 5 s until the queued exchange lands in the history.
        for (var i = 0; i < 500 && assistant.History.Count < 2; i++) await Task.Delay(10);

        // The interrupted turn leaves no messages; only the queued exchange remains.
        Assert.Equal(["next", "thinking echo: next"], assistant.History.Select(m => m.Content));
    }

    [Fact]
    public async Task MindTrain_PublishesItsWorkspace_AndRedactsTheWorkspaceRootFromToolOutput()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        // Reads a file that does not exist under the workspace root by its absolute path, so the
        // tool's error contains that path.
        var backend = new ScriptedBackend().Then("Read", System.Text.Json.JsonSerializer.Serialize(new { path = Path.Combine(dir, "missing.txt") }));
        var mind = new AssistantBuilder().WithBackend(backend).AddTool(new ReadTool(null)).BuildMind();
        var workspace = new UnifiedWorkspace { Id = "ws", Name = "demo", Path = dir };
        var train = Assert.IsType<Assistant>(mind.SpawnTrain(workspace));
        // The publisher puts the workspace description into the train's prompt; "using" detaches
        // it at the end of the test.
        using var publisher = new WorkspaceContextPublisher(train, workspace);

        await train.ProcessAsync("read it");

        Assert.Equal("demo", train.DisplayName);
        Assert.Contains("Name: demo", backend.Seen[0].SystemPrompt);
        // The error shows the root as "{root}" and never the real directory.
        Assert.Contains("{root}", backend.Results[0].Error);
        Assert.DoesNotContain(dir, backend.Results[0].Error);
    }

    [Fact]
    public async Task ContextPreservation_SendsTheSummaryAndRecentWindow_AndKeepsTheFullHistory()
    {
        // Keeps a two-message active window, so by the third turn the first exchange is only sent
        // as summary.
        var (assistant, backend) = Build(b => b.WithContextPreservation(o => o.ActiveWindowSize = 2));
        // Summary requests are told apart by the "<existing-summary>" tag and answered with a
        // fixed KeyFacts section; every other prompt echoes.
        backend.Reply = p => p.Contains("<existing-summary>") ? "## KeyFacts\n- the user counted from one" : "echo: " + p;

        foreach (var prompt in new[] { "one, Password: hunter2hunter2", "two", "three" }) await assistant.ProcessAsync(prompt);

        // The third turn's history is the summary message followed by the last exchange that fits
        // the window.
        var sent = backend.Seen.Single(s => s.Prompt == "three").History;
        Assert.Contains("the user counted from one", sent[0].Content);
        Assert.Equal(["two", "thinking echo: two"], sent.Skip(1).Select(m => m.Content));
        // The assistant still holds all three exchanges even though less is sent.
        Assert.Equal(6, assistant.History.Count);
        // No summary request carries the password value from the first prompt.
        Assert.DoesNotContain(backend.Seen, s => s.Prompt.Contains("<existing-summary>") && s.Prompt.Contains("hunter2"));
    }
}
