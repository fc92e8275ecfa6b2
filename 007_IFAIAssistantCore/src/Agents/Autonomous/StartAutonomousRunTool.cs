using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Session;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.AI.Assistant.Core.Agents.Autonomous
{
    /// <summary>
    /// Runs an 'AutonomousAgent' to a goal, including the resume path that is the whole point of
    /// this tool: a run suspends when it needs the user, is saved, and a later turn revives it.
    /// </summary>
    /// <remarks>
    /// Architecture rules:
    /// - Construction injects; it does no work.
    /// - The resume path goes through the same 'AutonomousFlow' gate as a fresh run: reviving a
    ///   run must not be a way to exceed the per-interval question budget. 'TryBeginRevival'
    ///   grants the revival its allowance, and 'ReviveAsync' passes the answer the run is
    ///   waiting on.
    /// </remarks>
    public sealed class StartAutonomousRunTool : ToolBase<StartAutonomousRunParams>, IUntrustedOutput
    {
        /// <summary>
        /// The name this tool is registered under.
        /// </summary>
        public const string ToolName = "StartAutonomousRun";

        private readonly AutonomousAgentFactory _factory;
        private readonly AutonomousFlow _flow;
        private readonly IReadOnlyList<ITool> _tools;
        private readonly AutonomousRunOptions _options;
        private readonly string _approverIdentity;
        private readonly ILogger<StartAutonomousRunTool> _logger;
        private readonly ISessionManager? _sessions;

        /// <summary>
        /// Raised after a run's agent has been built and its input opened, before the loop runs,
        /// so the wiring can subscribe before any step happens.
        /// </summary>
        /// <remarks>
        /// A handler that throws is logged and does not fail the run.
        /// </remarks>
        public event EventHandler<AutonomousRunStartedEventArgs>? RunStarted;

        /// <summary>
        /// Initializes the tool.
        /// </summary>
        /// <param name="sessions">
        /// Where the run is saved between turns and where its steps are recorded. Optional:
        /// without one, runs cannot be revived and steps are not recorded.
        /// </param>
        /// <param name="approverIdentity">
        /// The user on whose behalf the run acts.
        /// </param>
        public StartAutonomousRunTool(
            AutonomousAgentFactory factory,
            AutonomousFlow flow,
            IReadOnlyList<ITool> tools,
            AutonomousRunOptions options,
            string approverIdentity,
            ILogger<StartAutonomousRunTool>? logger = null,
            ISessionManager? sessions = null)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _flow = flow ?? throw new ArgumentNullException(nameof(flow));
            _tools = tools ?? throw new ArgumentNullException(nameof(tools));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _approverIdentity = approverIdentity ?? throw new ArgumentNullException(nameof(approverIdentity));
            _logger = logger ?? NullLogger<StartAutonomousRunTool>.Instance;
            _sessions = sessions;
        }

        /// <inheritdoc />
        public override string Name => ToolName;

        /// <inheritdoc />
        public override string Description =>
            "Start working on a multi-step goal on your own, step by step, asking the user " +
            "when a choice is theirs. Use it for goals that need several tool calls.";

        /// <summary>
        /// Runs a fresh agent on 'goal'.
        /// </summary>
        public override async Task<ToolResult> ExecuteAsync(
            StartAutonomousRunParams parameters,
            CancellationToken cancellationToken = default)
        {
            var goal = parameters.Goal?.Trim();
            if (string.IsNullOrEmpty(goal))
            {
                return ToolResult.Failure("A goal is required.");
            }

            // The gate is taken before any agent is built, so a refused run costs nothing and
            // needs no matching EndRun.
            if (!_flow.TryBeginRun(out var budget, out var refusedBecause))
            {
                return ToolResult.Failure(refusedBecause!);
            }

            // Starts at zero so that EndRun still gets a count if building the agent throws before
            // any question is asked.
            var questionsAsked = 0;
            try
            {
                // The tighter of the two limits: this run's own cap, and what is left of the
                // interval's shared budget.
                var runOptions = _options with
                {
                    MaxQuestions = Math.Min(_options.MaxQuestions, budget)
                };

                // A fresh id per run, revived or not, so steps of a revival are never recorded
                // under the run it resumes.
                var id = "run-" + Guid.NewGuid().ToString("N");
                var agent = _factory.Create(id, new AgentSpec
                {
                    Description = "Autonomous run",
                    Prompt = goal,
                }, goal, _tools, _approverIdentity, runOptions);

                try
                {
                    var result = await RunAgentAsync(agent, cancellationToken).ConfigureAwait(false);

                    // A suspended run counts as success: its content carries the question for the
                    // user, and the saved state carries the run.
                    return result.Status is AgentStatus.Completed or AgentStatus.Suspended
                        ? ToolResult.Success(result.Content)
                        : ToolResult.Failure(result.Error ?? $"The run ended: {result.Status}.");
                }
                finally
                {
                    // Read in a finally so the questions already asked are charged to the budget
                    // even when the run throws or is cancelled.
                    questionsAsked = agent.QuestionsAsked;
                }
            }
            finally
            {
                // Always paired with the successful TryBeginRun above, whatever the outcome, so
                // the gate never stays held.
                _flow.EndRun(questionsAsked);
            }
        }

        /// <summary>
        /// Where the run stopped waiting, which a resume turn-opener needs in order to know that
        /// the user's reply is an answer to a seam and not a new message.
        /// </summary>
        /// <remarks>
        /// Parameterless, so a resume turn-opener can call it as-is. Returns 'null', rather than
        /// throwing, when there is no run saved or no session to read one from - those are
        /// ordinary states for a turn to be in.
        /// </remarks>
        public async Task<AutonomousQuestion?> GetSuspendedQuestionAsync(CancellationToken cancellationToken = default)
        {
            var saved = await ReadSavedAsync(cancellationToken).ConfigureAwait(false);
            return saved.State?.PendingQuestion;
        }

        /// <summary>
        /// Resumes a suspended run with the user's answer.
        /// </summary>
        public async Task<AgentResult> ReviveAsync(
            AutonomousAnswer answer,
            CancellationToken cancellationToken = default)
        {
            if (answer == null)
            {
                throw new ArgumentNullException(nameof(answer));
            }

            // Checked before reading, so a missing session manager throws rather than being
            // reported as an empty saved run.
            if (_sessions == null)
            {
                throw new InvalidOperationException(
                    "This tool was given no session manager, so it has no saved runs.");
            }

            var (state, error) = await ReadSavedAsync(cancellationToken).ConfigureAwait(false);
            if (state == null)
            {
                throw new InvalidOperationException("There is no saved run to revive: " + error);
            }

            // Before the gate, so a wrong answer cannot use up the interval's budget: the run
            // has not been consulted, it is still waiting on the question it asked.
            if (!string.Equals(answer.QuestionId, state.PendingQuestion.QuestionId, StringComparison.Ordinal))
            {
                throw new ArgumentException(
                    "The answer is for a different question than the saved run is waiting on.",
                    nameof(answer));
            }

            // Taken only after the answer matches, so every failure above leaves the interval
            // budget untouched and needs no EndRun.
            if (!_flow.TryBeginRevival(out var allowance, out var refusedBecause))
            {
                throw new InvalidOperationException(refusedBecause);
            }

            // Stays null if clearing or building fails, so the finally charges nothing for
            // questions that were never asked.
            AutonomousAgent? agent = null;
            try
            {
                // Cleared first, so the saved run is not revived a second time.
                await _sessions!.ClearRunStateAsync(cancellationToken).ConfigureAwait(false);

                // The revival's allowance is counted on top of what the run already used.
                var runOptions = _options with
                {
                    MaxQuestions = Math.Min(_options.MaxQuestions, state.QuestionsUsed + allowance)
                };

                var id = "run-" + Guid.NewGuid().ToString("N");
                agent = _factory.Create(id, new AgentSpec
                {
                    Description = "Autonomous run (revived)",
                    Prompt = state.Goal,
                }, state.Goal, _tools, _approverIdentity, runOptions);

                // Resume restores the saved progress and hands over the answer before the loop
                // runs. For example, a run that used 2 questions and got an allowance of 3 may
                // reach 5 in total, capped by the run option.
                agent.Resume(state, answer);

                return await RunAgentAsync(agent, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // Count every attempt, however far it got: only the questions this revival
                // asked on top of those the saved run had already used.
                _flow.EndRun(agent == null ? 0 : agent.QuestionsAsked - state.QuestionsUsed);
            }
        }

        private async Task<AgentResult> RunAgentAsync(AutonomousAgent agent, CancellationToken cancellationToken)
        {
            var target = await BeginTurnAsync(cancellationToken).ConfigureAwait(false);
            if (target != null)
            {
                // The recorder captures this turn's target, so steps of a revived run go to the
                // turn that revived it.
                agent.StepRecorder = message => _sessions!.AppendMessageAsync(target, message);
            }

            // Opened before RunStarted fires, so subscribers receive an input that is already
            // usable.
            var input = agent.OpenInput();

            try
            {
                RunStarted?.Invoke(this, new AutonomousRunStartedEventArgs(agent, input));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    "StartAutonomousRunTool: RunStarted handler threw {Type}", ex.GetType().Name);
            }

            // Handlers have already run synchronously by this point, so any subscription they made
            // is in place before the first step.
            var result = await agent.RunAsync(cancellationToken: cancellationToken).ConfigureAwait(false);

            // Only a suspended run with a session target is saved; without a target there is
            // nowhere to resume from.
            if (result.Status == AgentStatus.Suspended && target != null)
            {
                var state = agent.SavedState;
                if (state != null)
                {
                    try
                    {
                        await _sessions!.SaveRunStateAsync(target, state.ToJson(), cancellationToken)
                            .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // Losing the save loses the run, but the turn still ends reporting the
                        // question.
                        _logger.LogWarning(
                            "StartAutonomousRunTool: saving the suspended run failed with {Type}",
                            ex.GetType().Name);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Null when there is no session manager or no session, so a run is not saved and its
        /// steps go unrecorded rather than failing at the first step. A run nobody can inspect is
        /// still worth running; one whose every step throws is not.
        /// </summary>
        private async Task<SessionTarget?> BeginTurnAsync(CancellationToken cancellationToken)
        {
            if (_sessions == null)
            {
                return null;
            }

            try
            {
                return await _sessions.BeginTurnAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(
                    "StartAutonomousRunTool: no session for this run ({Type}); steps are not recorded",
                    ex.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Returns the saved run, or null and why not. The file is re-validated here by
        /// 'AutonomousRunState.FromJson', and a file that fails is treated as no run rather than
        /// resumed.
        /// </summary>
        private async Task<(AutonomousRunState? State, string Error)> ReadSavedAsync(CancellationToken cancellationToken)
        {
            if (_sessions == null)
            {
                return (null, "no session manager.");
            }

            string? json;
            try
            {
                json = await _sessions.ReadRunStateAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (InvalidDataException)
            {
                _logger.LogWarning("StartAutonomousRunTool: the saved run is over its size cap and was not read");
                return (null, "the saved run is too large.");
            }
            if (json == null)
            {
                return (null, "there is no saved run.");
            }

            // A file that fails validation gives a null state with the reason, and callers treat
            // it as no run at all.
            var state = AutonomousRunState.FromJson(json, out var error);
            if (state == null)
            {
                _logger.LogWarning("StartAutonomousRunTool: the saved run was rejected: {Error}", error);
            }

            return (state, error);
        }
    }

    /// <summary>
    /// Parameters for <see cref="StartAutonomousRunTool"/>.
    /// </summary>
    public sealed class StartAutonomousRunParams
    {
        /// <summary>
        /// The goal to work through.
        /// </summary>
        [Required]
        [Description("The goal to work through, in one or two sentences")]
        [JsonPropertyName("goal")]
        public string Goal { get; set; } = null!;
    }
}
