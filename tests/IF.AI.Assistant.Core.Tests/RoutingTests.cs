/*
 * Tests the two ways a turn can be answered by something other than the local backend, and the
 * per-turn choice of backend. A skill router can hand a turn to an executor, and a cloud brain
 * client can answer prompts that match a fallback trigger. In both paths the ScriptedBackend
 * answers whenever the other path declines or fails. Its Seen count shows which turns reached it.
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.FileSystem;
using IF.AI.Assistant.Core.Mind;
using IF.AI.Assistant.Skills.Abstractions;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Tests;

public class RoutingTests
{
    /// <summary>Routes to the agent named by the prompt's first word, when it is one of the two known.</summary>
    private sealed class FirstWordRouter : ISkillRouter
    {
        /// <summary>
        /// Always names the "eng-team" skill; only a first word of "reviewer" or "broken" sets an
        /// agent, so any other prompt routes to no agent.
        /// </summary>
        public Task<SkillRoutingDecision> RouteAsync(string prompt, SkillRoutingContext? context = null, CancellationToken cancellationToken = default)
        {
            var word = prompt.Split(' ')[0];
            return Task.FromResult(new SkillRoutingDecision
            {
                SkillId = "eng-team",
                AgentId = word is "reviewer" or "broken" ? word : null,
                Brief = new AgentBrief { Task = prompt },
            });
        }
    }

    [Fact]
    public async Task SkillRouting_AnAgentDecisionIsAnsweredByTheExecutor_ElseByTheBackend()
    {
        var backend = new ScriptedBackend();
        using var mind = new AssistantMind("user", new MindCompositionContext
        {
            Backend = backend,
            LoggerFactory = NullLoggerFactory.Instance,
            DefaultOptions = new AssistantOptions(),
            SkillRouter = new FirstWordRouter(),
            SkillExecutor = (d, _) => Task.FromResult(d.AgentId == "broken"
                ? SkillAgentResult.Failure("agent crashed")
                : SkillAgentResult.Success($"{d.AgentId} did: {d.Brief.Task}")),
        });
        var train = mind.SpawnTrain(new UnifiedWorkspace { Id = "ws", Name = "ws" });

        var routed = await train.ProcessAsync("reviewer check the diff");
        var fellBack = await train.ProcessAsync("broken agent please");
        var plain = await train.ProcessAsync("hello");

        Assert.Equal("reviewer did: reviewer check the diff", routed.Content);
        Assert.Equal("thinking echo: broken agent please", fellBack.Content);
        Assert.Equal("thinking echo: hello", plain.Content);
        // Only the failed route and the unrouted prompt reach the backend.
        Assert.Equal(2, backend.Seen.Count);
        // All three exchanges are kept, including the one the executor answered.
        Assert.Equal(6, train.History.Count);
    }

    private sealed class CloudBrain : ICloudBrainClient
    {
        public List<CloudBrainRequest> Requests { get; } = new();
        public bool IsAvailable => true;

        /// <summary>
        /// The throw sits in a non-async method, so a prompt containing "down" makes the call
        /// itself throw rather than return a faulted task.
        /// </summary>
        public Task<AssistantResponse> SendAsync(CloudBrainRequest request, CancellationToken cancellationToken = default)
        {
            Requests.Add(request);
            return request.Prompt.Contains("down")
                ? throw new HttpRequestException("cloud brain unreachable")
                : Task.FromResult(AssistantResponse.Success("cloud: " + request.Prompt, ResponseSource.CloudBrain));
        }

        public IAsyncEnumerable<string> SendStreamingAsync(CloudBrainRequest request, CancellationToken cancellationToken = default) =>
            throw new NotSupportedException();
    }

    [Fact]
    public async Task CloudBrain_AnswersPromptsWithAFallbackTrigger_AndTheBackendAnswersWhenItFails()
    {
        var backend = new ScriptedBackend();
        var cloud = new CloudBrain();
        var assistant = new AssistantBuilder().WithBackend(backend).WithSystemPrompt("Ops helper.").WithCloudBrain(cloud).Build();

        // Prompts are chosen to hit each path: no trigger, a trigger, and a prompt the cloud
        // client rejects.
        var plain = await assistant.ProcessAsync("hello");
        var triggered = await assistant.ProcessAsync("what is the Error Rate today?");
        var failed = await assistant.ProcessAsync("latency is down?");

        Assert.Equal("thinking echo: hello", plain.Content);
        Assert.Equal(ResponseSource.CloudBrain, triggered.Source);
        Assert.StartsWith("Ops helper.", cloud.Requests[0].SystemPrompt);
        // The cloud request carries the earlier "hello" exchange as its history and the
        // assistant's system prompt.
        Assert.Equal(2, cloud.Requests[0].History.Count);
        // When the cloud client throws, the backend's echo is returned instead of the error.
        Assert.Equal("thinking echo: latency is down?", failed.Content);
        // The triggered turn never reaches the backend.
        Assert.Equal(2, backend.Seen.Count);
    }

    [Fact]
    public async Task ModelLadder_TheChatTierAsConfiguredAtEachTurnAnswers()
    {
        // No WithBackend is set, so turns are answered by the ladder's tiers.
        var light = new ScriptedBackend { Reply = _ => "light" };
        var ladder = new ModelLadder(lightBackend: light);
        var builder = new AssistantBuilder();
        builder.State.ModelLadder = ladder;
        var assistant = builder.Build();

        var before = await assistant.ProcessAsync("one");
        // Changing the tier between turns changes which backend answers the next turn.
        ladder.SetTier(OperationTier.Medium, new ScriptedBackend { Reply = _ => "medium" });
        var after = await assistant.ProcessAsync("two");

        Assert.Equal(("thinking light", "thinking medium"), (before.Content, after.Content));
    }
}
