/*
 * Tests sub-agents, autonomous runs and memory through the assistant that AssistantTests.Build
 * creates. Its ScriptedBackend is scripted with Then(toolName, argumentsJson), and its Results
 * hold the tool results in script order. Small doubles stand in for the rest: a planner that
 * always asks, an observer that always answers Stop, an audit sink that records events, and a
 * broker that deals consent outcomes from a queue. The memory tests check where a fact is stored
 * under each consent outcome, and that tracked work survives reopening the same folder.
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Consent;
using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Core.Agents.Autonomous;
using IF.AI.Assistant.Core.Agents.Workflow;
using IF.AI.Assistant.Core.Memory;
using IF.AI.Assistant.Core.Tools;
using IF.AI.Assistant.Memory.Local;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tests;

public class AgentAndMemoryTests
{
    /// <summary>
    /// Builds the assistant with only the given tool registered.
    /// </summary>
    private static (IAssistant Assistant, ScriptedBackend Backend) Build(ITool tool) => AssistantTests.Build(b => b.AddTool(tool));

    [Fact]
    public async Task SubAgent_TaskToolRunsAnAgentOnTheAgentBackend()
    {
        // The agent backend replies with fixed text and records each prompt in Seen, so the test
        // can check what reached the sub-agent.
        var agentBackend = new ScriptedBackend { Reply = _ => "config is in appsettings.json" };
        var factory = new AgentFactory(new AgentFactoryOptions { DefaultBackend = agentBackend });
        // One factory serves both the runner and the orchestrator, so the sub-agent runs on
        // agentBackend.
        var (assistant, backend) = Build(new TaskTool(new SubAgentRunner(factory, new AgentOrchestrator(factory))));
        backend.Then("Task", """{"prompt":"find the config file"}""");

        await assistant.ProcessAsync("where is the config?");

        Assert.True(backend.Results[0].IsSuccess, backend.Results[0].Error);
        Assert.Contains("appsettings.json", backend.Results[0].Value?.ToString());
        Assert.Contains("find the config file", agentBackend.Seen[0].Prompt);
    }

    /// <summary>
    /// Every planning step asks the same question, so the run can only end through the observer's
    /// answer.
    /// </summary>
    private sealed class AskingPlanner : IAutonomousPlanner
    {
        public Task<PlannerDecision> PlanNextAsync(string goal, IReadOnlyList<ITool> tools, AgentObservation? lastObservation,
            AutonomousPlanningContext context, CancellationToken cancellationToken) =>
            Task.FromResult(PlannerDecision.Ask("Delete the old docs?", ["yes", "no"]));
    }

    private sealed class StopObserver : IAutonomousRunObserver
    {
        public Task<AutonomousAnswer> AskAsync(AutonomousQuestion question, CancellationToken cancellationToken) =>
            Task.FromResult(new AutonomousAnswer(question.QuestionId, AutonomousAnswerKind.Stop));
    }

    private sealed class RecordingAuditSink : IAuditSink
    {
        public List<AuditEvent> Events { get; } = new();

        public Task EmitAsync(AuditEvent auditEvent, CancellationToken cancellationToken = default)
        {
            Events.Add(auditEvent);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task AutonomousRun_StopsWhenTheUserAnswersStop()
    {
        var audit = new RecordingAuditSink();
        var agent = new AutonomousAgent("run-1", new AgentSpec { Description = "tidy", Prompt = "tidy the docs" }, "tidy the docs",
            [new TimeTool()], new AskingPlanner(), AutonomousRunOptions.Recommended(), audit, "tester", observer: new StopObserver());

        var result = await agent.RunAsync();

        // A Stop answer leaves the agent Failed with "stopped by the user" in its error, and
        // records a StoppedByUser audit event.
        Assert.Equal(AgentStatus.Failed, agent.Status);
        Assert.Contains("stopped by the user", result.Error);
        Assert.Contains(audit.Events, e => e.Decision == AuditDecision.StoppedByUser);
    }

    [Fact]
    public async Task Memory_RemembersListsAndForgetsAFact()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var memory = new LocalWorkspaceMemory(dir);
        var (assistant, backend) = Build(new MemoryTool(memory, new NullUserMemory(), null));
        backend.Then("Memory", """{"action":"remember","fact":"The build runs with make"}""")
            .Then("Memory", """{"action":"list"}""")
            .Then("Memory", """{"action":"forget","topic":"build"}""")
            .Then("Memory", """{"action":"recall","topic":"build"}""")
            .Then("Memory", """{"action":"track","task":"Port the parser"}""");

        await assistant.ProcessAsync("remember how we build, then forget it");
        // Discoveries are saved to dir so that a second instance opened on the same folder can
        // read back the tracked task.
        await memory.SaveDiscoveriesAsync();
        var reopened = new LocalWorkspaceMemory(dir);
        reopened.RefreshContext();

        Assert.All(backend.Results, r => Assert.True(r.IsSuccess, r.Error));
        Assert.Contains("The build runs with make", backend.Results[1].Value?.ToString());
        Assert.StartsWith("Forgot 1", backend.Results[2].Value?.ToString());
        // After forget, recall finds nothing under the topic.
        Assert.Equal("Nothing remembered about 'build'.", backend.Results[3].Value);
        Assert.Equal("Port the parser", reopened.GetCurrentTask()?.Description);
    }

    /// <summary>
    /// Dequeue throws once the queue is empty, so the number of outcomes must match the consent
    /// requests the test triggers.
    /// </summary>
    private sealed class Broker(params ConsentOutcome[] outcomes) : IConsentBroker
    {
        private readonly Queue<ConsentOutcome> _outcomes = new(outcomes);

        public Task<ConsentDecision> RequestConsentAsync(ConsentRequest request, CancellationToken cancellationToken = default) =>
            Task.FromResult(new ConsentDecision { Outcome = _outcomes.Dequeue() });
    }

    [Fact]
    public async Task UserMemory_SavesOnlyWithConsent_ListsAndForgetsTheFact()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var userMemory = new LocalUserMemory(new LocalUserMemoryOptions { StoragePath = Path.Combine(dir, "memory") }, NullLogger.Instance);
        var tool = new MemoryTool(new LocalWorkspaceMemory(Path.Combine(dir, "repo")), userMemory,
            new Broker(ConsentOutcome.DenySkip, ConsentOutcome.Allow));
        var (assistant, backend) = Build(tool);
        const string remember = """{"action":"remember","scope":"user","fact":"I prefer tabs"}""";
        backend.Then("Memory", remember).Then("Memory", remember)
            .Then("Memory", """{"action":"list"}""")
            .Then("Memory", """{"action":"forget","topic":"tabs"}""")
            .Then("Memory", """{"action":"recall","topic":"tabs"}""");

        await assistant.ProcessAsync("remember that I prefer tabs, then forget it");

        // The last three calls succeed even though both outcomes have been used, so list, forget
        // and recall asked for no consent.
        Assert.Equal([false, true, true, true, true], backend.Results.Select(r => r.IsSuccess));
        Assert.Contains("I prefer tabs (user,", backend.Results[2].Value?.ToString());
        Assert.StartsWith("Forgot 1", backend.Results[3].Value?.ToString());
        Assert.Equal("Nothing remembered about 'tabs'.", backend.Results[4].Value);
    }

    [Fact]
    public async Task UserMemory_KeepToThisWorkspace_StoresTheFactInTheWorkspaceOnly()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var userMemory = new LocalUserMemory(new LocalUserMemoryOptions { StoragePath = Path.Combine(dir, "memory") }, NullLogger.Instance);
        var workspaceMemory = new LocalWorkspaceMemory(Path.Combine(dir, "repo"));
        // DenyKeepFallback still succeeds but stores the fact in workspace memory only, never in
        // user memory.
        var (assistant, backend) = Build(new MemoryTool(workspaceMemory, userMemory, new Broker(ConsentOutcome.DenyKeepFallback)));
        backend.Then("Memory", """{"action":"remember","scope":"user","fact":"I prefer tabs"}""");

        await assistant.ProcessAsync("remember that I prefer tabs");

        Assert.True(backend.Results[0].IsSuccess, backend.Results[0].Error);
        Assert.Contains("I prefer tabs", workspaceMemory.Recall("tabs"));
        Assert.Empty(userMemory.Recall("tabs"));
    }
}
