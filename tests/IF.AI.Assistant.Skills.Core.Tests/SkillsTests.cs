/*
 * Wires the three skill registrations into a container whose only agent factory records each spec
 * it is asked for and builds agents that answer with whatever the test's delegate computes from
 * that spec. The tests then check the registry's contents, the router's intent matching, and that
 * executing a routed decision creates its agent through that factory. Because the delegate decides
 * every outcome, no model is ever called.
 */
using IF.AI.Assistant.Core.Agents;
using IF.AI.Assistant.Core.Agents.Workflow;
using IF.AI.Assistant.Skills.Abstractions;
using IF.AI.Assistant.Skills.Core.Skills.EngTeam;
using IF.AI.Assistant.Skills.Core.Skills.NasaSe;
using IF.AI.Assistant.Skills.Core.Skills.ProblemSolving;
using Microsoft.Extensions.DependencyInjection;

namespace IF.AI.Assistant.Skills.Core.Tests;

public class SkillsTests
{
    /// <summary>
    /// Keeps every spec in Specs in creation order, which lets a test assert how many agents were
    /// made and with which permissions and personality.
    /// </summary>
    private sealed class StandInAgentFactory(Func<AgentSpec, AgentResult> run) : IAgentFactory
    {
        public List<AgentSpec> Specs { get; } = new();

        public IAgent CreateAgent(AgentSpec spec)
        {
            Specs.Add(spec);
            return new StandInAgent(spec, run);
        }

        public IReadOnlyDictionary<ModelTier, string> GetAvailableModels() => new Dictionary<ModelTier, string>();
    }

    private sealed class StandInAgent(AgentSpec spec, Func<AgentSpec, AgentResult> run) : IAgent
    {
        public string Id => "stand-in";
        public AgentSpec Spec => spec;
        public AgentStatus Status => AgentStatus.Completed;
        /// <summary>
        /// Runs the delegate on the spec at once and returns an already completed task; the
        /// workflow state and cancellation token are not used.
        /// </summary>
        public Task<AgentResult> RunAsync(WorkflowState? workflowState = null, CancellationToken cancellationToken = default) => Task.FromResult(run(spec));
    }

    private static (ServiceProvider Provider, StandInAgentFactory Factory) Build(Func<AgentSpec, AgentResult>? run = null)
    {
        // The default result echoes the prompt behind "done: ", so the prompt "Ask QA to test the
        // frontend" comes back as "done: Ask QA to test the frontend", showing which prompt
        // reached the agent.
        var factory = new StandInAgentFactory(run ?? (s => AgentResult.Success("a1", s, "done: " + s.Prompt)));
        var services = new ServiceCollection().AddSingleton<IAgentFactory>(factory);
        services.AddProblemSolvingSkill().AddEngTeamSkill().AddNasaSeSkill();
        return (services.BuildServiceProvider(), factory);
    }

    [Fact]
    public void EachSkillRegistersItsAgents()
    {
        var registry = Build().Provider.GetRequiredService<ISkillAgentRegistry>();

        // Order() sorts the ids so the check does not depend on registration order, and the
        // expected array is written in that sorted order.
        Assert.Equal(
            new[] { WellKnownSkillIds.EngTeam, WellKnownSkillIds.NasaSe, WellKnownSkillIds.ProblemSolving },
            registry.GetSkills().Select(s => s.Id).Order());
        Assert.Equal(9, registry.GetAgentsBySkill(WellKnownSkillIds.ProblemSolving).Count);
        Assert.Equal(10, registry.GetAgentsBySkill(WellKnownSkillIds.EngTeam).Count);
        Assert.Equal(10, registry.GetAgentsBySkill(WellKnownSkillIds.NasaSe).Count);
    }

    /// <summary>
    /// The last case expects an empty skill id and a null agent id for a prompt that fits no skill,
    /// while the brief still carries the prompt unchanged.
    /// </summary>
    [Theory]
    [InlineData("Find the root cause of the crash", "problem-solving", "problem-solving-researcher")]
    [InlineData("Have the security agent check the backend", "eng-team", "eng-team-security")]
    [InlineData("What time is it?", "", null)]
    public async Task RouterPicksSkillAndAgentByIntent(string prompt, string skillId, string? agentId)
    {
        var decision = await Build().Provider.GetRequiredService<ISkillRouter>().RouteAsync(prompt);

        Assert.Equal(skillId, decision.SkillId);
        Assert.Equal(agentId, decision.AgentId);
        Assert.Equal(prompt, decision.Brief.Task);
    }

    [Fact]
    public async Task RoutedAgentRunsThroughTheAgentFactory()
    {
        var (provider, factory) = Build();
        var decision = await provider.GetRequiredService<ISkillRouter>().RouteAsync("Ask QA to test the frontend");

        var result = await provider.GetRequiredService<SkillExecutorFunc>()(decision);

        Assert.True(result.IsSuccess);
        Assert.Equal("done: Ask QA to test the frontend", result.Output);
        // Assert.Single proves that exactly one agent was created for the decision and also hands
        // back its spec.
        var spec = Assert.Single(factory.Specs);
        Assert.Equal(ToolPermissions.ReadWrite, spec.Permissions);
        Assert.Contains("QA engineer", spec.Personality!.SystemPromptAppend);
    }

    [Fact]
    public async Task FailedAgentRunIsAFailedSkillResult()
    {
        // Every agent run here reports a timeout, so the registered agent's ExecuteAsync must turn
        // that into a failed skill result whose error says so.
        var agent = Build(s => AgentResult.TimedOut("a1", s)).Provider
            .GetRequiredService<ISkillAgentRegistry>().GetAgent("nasa-se-risk")!;

        var result = await agent.ExecuteAsync(new AgentBrief { Task = "Rate the risks" });

        Assert.False(result.IsSuccess);
        Assert.Contains("timed out", result.Error);
    }
}
