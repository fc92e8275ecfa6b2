/*
 * Runs an unattended loop that asks a planner for the next step toward a fixed goal, executes the
 * chosen tool, and feeds a summarised observation back to the planner until the planner finishes
 * or a limit halts the run. Each iteration checks cancellation, active and total time, the
 * iteration count, the distinct-action budget and the tool-call budget, then drains queued user
 * messages and plans. Questions to the user go through an observer; without one, or without an
 * answer in time, the run saves a snapshot and suspends, and Resume later feeds that snapshot into
 * a fresh agent. Per-run counters live in a LoopState and a RunClock, and halts, tool calls,
 * questions, answers and messages are written to the audit sink. RunAsync may be called once per
 * instance, and OpenInput and Resume are meant to precede it.
 */
namespace IF.AI.Assistant.Core.Agents.Autonomous
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading;
    using System.Threading.Tasks;
    using IF.AI.Assistant.Abstractions;
    using IF.AI.Assistant.Abstractions.Session;
    using IF.AI.Assistant.Abstractions.Tools;
    using IF.AI.Assistant.Abstractions.Trust;
    using IF.AI.Assistant.Core.Tools;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions;

    /// <summary>
    /// An unattended agent that pursues one goal across many tool calls. It plans, calls tools, watches
    /// what the tools bring back, and goes again — until it finishes, runs out of budget, or is stopped.
    /// </summary>
    /// <remarks>
    /// When there is no one to answer a question — no observer, or no answer in time — the run suspends
    /// with <see cref="AgentResult.Suspended"/>. It does not become a timeout.
    /// </remarks>
    public sealed class AutonomousAgent : IAgent
    {
        /// <summary>
        /// The name of a tool the autonomous tool list cannot contain.
        /// </summary>
        public const string ProhibitedToolName = "Task";

        /// <summary>
        /// Checked case-insensitively in the constructor, so a tool named "task" or
        /// "startautonomousrun" in any casing is refused as well.
        /// </summary>
        private static readonly string[] ProhibitedToolNames = { ProhibitedToolName, "StartAutonomousRun" };

        /// <summary>
        /// Already checked by Validate in the constructor; the optional organisational validator
        /// checks it again when the run starts.
        /// </summary>
        private readonly AutonomousRunOptions _options;
        /// <summary>
        /// Compared ordinally against a saved run's goal in Resume, so any difference in case or
        /// whitespace rejects the revival.
        /// </summary>
        private readonly string _goal;
        /// <summary>
        /// Offered to the planner unchanged on every iteration, and searched linearly and
        /// case-insensitively by ResolveTool.
        /// </summary>
        private readonly IReadOnlyList<ITool> _tools;
        private readonly IAutonomousPlanner _planner;
        private readonly IAuditSink _auditSink;
        /// <summary>
        /// Checked only when RunAsync starts. A rejection there fails the run before Status becomes
        /// Running.
        /// </summary>
        private readonly IAutonomousRunOptionsValidator? _optionsValidator;
        /// <summary>
        /// Copied onto every audit event this agent emits, whatever the event's decision.
        /// </summary>
        private readonly string _approverIdentity;
        /// <summary>
        /// When null, every question that passes its checks suspends the run instead of waiting for
        /// an answer.
        /// </summary>
        private readonly IAutonomousRunObserver? _observer;
        private readonly IAutonomousStatusHook? _statusHook;
        private readonly IAutonomousPlanHook? _planHook;
        private readonly ILogger<AutonomousAgent> _logger;
        /// <summary>
        /// Set at most once by OpenInput through CompareExchange. It is read with Volatile.Read
        /// because the run loop and the closing code read it from the running task.
        /// </summary>
        private AutonomousRunInput? _input;

        // Both directions of an exchange with the user reach the audit stream under these fixed names, so
        // they are distinguishable from tool calls without reading FullParameters.
        /// <summary>The audited name of a question to the user and its answer.</summary>
        public const string AskUserObservationName = "(ask)";

        /// <summary>The audited name of a user message drained between iterations.</summary>
        public const string UserMessageObservationName = "(message)";

        // RunAsync is single-use. A resumed run takes its restored state from Resume, not from a second call.
        private int _started;
        /// <summary>
        /// Holds the snapshot and answer handed over by Resume. RunLoopAsync restores from it
        /// before the first iteration, and its run id becomes the session id.
        /// </summary>
        private (AutonomousRunState State, AutonomousAnswer Answer)? _resume;

        /// <summary>
        /// Gets the unique identifier for this agent instance.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the specification that defines this agent's configuration and metadata.
        /// </summary>
        public AgentSpec Spec { get; }

        /// <summary>
        /// Gets the current execution status of the agent.
        /// </summary>
        public AgentStatus Status { get; private set; }

        /// <summary>
        /// Gets the question a suspended run is waiting on, or <c>null</c> while it has not stopped to ask one.
        /// </summary>
        public AutonomousQuestion? PendingQuestion { get; private set; }

        /// <summary>
        /// Gets the number of questions this run has put to the user.
        /// </summary>
        public int QuestionsAsked { get; private set; }

        /// <summary>
        /// Gets the state a suspended run saved, or <c>null</c> while it has not suspended.
        /// </summary>
        public AutonomousRunState? SavedState { get; private set; }

        /// <summary>
        /// Optional per-step session recorder, injected by the driver. When present the agent records each
        /// completed tool step as a session message. <c>null</c> leaves the loop transient, and it has no other
        /// effect. The driver — not the agent — owns the session; the agent carries no session reference.
        /// </summary>
        internal Func<SessionMessage, Task>? StepRecorder { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutonomousAgent"/> class.
        /// </summary>
        /// <param name="id">The agent instance identifier.</param>
        /// <param name="spec">The agent specification.</param>
        /// <param name="goal">The goal the planner pursues.</param>
        /// <param name="tools">The tools the planner is offered on every iteration.</param>
        /// <param name="planner">The planner that decides what to do next.</param>
        /// <param name="options">The limits under which the run must stop. Validated here, before any work.</param>
        /// <param name="auditSink">The sink every tool call's audit event is emitted to.</param>
        /// <param name="approverIdentity">
        /// The identity the runtime is operating on behalf of. Carried onto every audit event.
        /// </param>
        /// <param name="optionsValidator">
        /// An optional organisational gate over the run's limits, checked when the run starts, in addition to
        /// <see cref="AutonomousRunOptions.Validate"/>.
        /// </param>
        /// <param name="logger">Optional logger for iteration-level diagnostics. Does not receive raw tool output.</param>
        /// <param name="observer">How the run asks the user a question and receives their answers. Leave it
        /// null and the run suspends whenever it wants to ask.</param>
        /// <param name="statusHook">
        /// Receives a progress report when the run asks the user, starts a tool, and finishes a tool. Leave it
        /// null and the run reports nothing — the loop is otherwise unchanged.
        /// </param>
        /// <param name="planHook">
        /// Receives the plan each time the planner drafts a changed one. Leave it null and the plan is not
        /// requested at all.
        /// </param>
        public AutonomousAgent(
            string id,
            AgentSpec spec,
            string goal,
            IReadOnlyList<ITool> tools,
            IAutonomousPlanner planner,
            AutonomousRunOptions options,
            IAuditSink auditSink,
            string approverIdentity,
            IAutonomousRunOptionsValidator? optionsValidator = null,
            ILogger<AutonomousAgent>? logger = null,
            IAutonomousRunObserver? observer = null,
            IAutonomousStatusHook? statusHook = null,
            IAutonomousPlanHook? planHook = null)
        {
            // Each required argument is checked for null in declaration order, so the first
            // missing one names itself in the exception.
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Spec = spec ?? throw new ArgumentNullException(nameof(spec));
            _goal = goal ?? throw new ArgumentNullException(nameof(goal));
            _tools = tools ?? throw new ArgumentNullException(nameof(tools));
            _planner = planner ?? throw new ArgumentNullException(nameof(planner));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _auditSink = auditSink ?? throw new ArgumentNullException(nameof(auditSink));
            _optionsValidator = optionsValidator;
            _approverIdentity = approverIdentity ?? throw new ArgumentNullException(nameof(approverIdentity));
            _observer = observer;
            _statusHook = statusHook;
            _planHook = planHook;
            _logger = logger ?? NullLogger<AutonomousAgent>.Instance;

            // Refuse prohibited tools before anything runs.
            for (var i = 0; i < tools.Count; i++)
            {
                // Every tool is compared against every prohibited name. The first match throws, so
                // no agent is ever built with a prohibited tool in its list.
                foreach (var prohibited in ProhibitedToolNames)
                {
                    if (string.Equals(tools[i].Name, prohibited, StringComparison.OrdinalIgnoreCase))
                    {
                        // The message names the prohibited entry rather than the tool as supplied,
                        // so a tool named "task" is reported as 'Task'.
                        throw new ArgumentException(
                            $"Tool '{prohibited}' is prohibited from the autonomous tool list (CC-004). " +
                            $"Autonomous agents cannot spawn sub-agents or start runs.",
                            nameof(tools));
                    }
                }
            }

            // Options are validated after the tool check, so a prohibited tool is reported even
            // when the options are also invalid.
            options.Validate();
        }

        /// <summary>
        /// Open the channel a running agent takes further messages on.
        /// </summary>
        /// <remarks>
        /// Obtain it before <see cref="RunAsync"/>. The input is closed when the run ends.
        /// </remarks>
        /// <returns>
        /// The writing half of this run's input. There is one per agent instance; a second call throws.
        /// </returns>
        public AutonomousRunInput OpenInput()
        {
            // A new input is created on every call, but only the first one is published.
            var input = new AutonomousRunInput();
            // CompareExchange installs the input only while the field is still null. Two
            // concurrent calls therefore leave exactly one winner, and the loser throws.
            if (Interlocked.CompareExchange(ref _input, input, null) is not null)
            {
                throw new InvalidOperationException("The input for this run is already open.");
            }

            // The caller writes into this input, and TakeMessagesAsync drains it at the top of
            // each iteration.
            return input;
        }

        /// <summary>
        /// Gives the agent the answer a suspended run was waiting for.
        /// </summary>
        /// <remarks>
        /// Call this before <see cref="RunAsync"/> and it revives that run: the same goal, the same
        /// budget position, carrying on from the step it had reached.
        /// </remarks>
        /// <param name="state">What the run saved. Its goal must match this agent's.</param>
        /// <param name="answer">The answer to <paramref name="state"/>'s pending question.</param>
        internal void Resume(AutonomousRunState state, AutonomousAnswer answer)
        {
            // The four checks run in order: null state, null answer, goal mismatch, question
            // mismatch, and then whether the run has already started.
            if (state is null)
            {
                throw new ArgumentNullException(nameof(state));
            }
            if (answer is null)
            {
                throw new ArgumentNullException(nameof(answer));
            }
            // An ordinal comparison, so the saved goal must match this agent's goal exactly.
            if (!string.Equals(state.Goal, _goal, StringComparison.Ordinal))
            {
                throw new ArgumentException("The saved run is for a different goal.", nameof(state));
            }
            // The answer must carry the same question id that the suspended run stored, which ties
            // it to that one question.
            if (!string.Equals(answer.QuestionId, state.PendingQuestion.QuestionId, StringComparison.Ordinal))
            {
                throw new ArgumentException("The answer is for a different question.", nameof(answer));
            }
            // Only reads the start flag. RunAsync is the one that sets it, so a call made after
            // the run starts is refused here.
            if (Volatile.Read(ref _started) != 0)
            {
                throw new InvalidOperationException("This autonomous agent has already run; start a new one.");
            }

            // Stored only. Nothing is restored until RunLoopAsync reads it at the start of the
            // run.
            _resume = (state, answer);
        }

        /// <summary>
        /// Pursues the goal until it finishes or a limit stops it.
        /// </summary>
        /// <param name="workflowState">
        /// Accepted for <see cref="IAgent"/> conformance; not used.
        /// </param>
        public async Task<AgentResult> RunAsync(
            Workflow.WorkflowState? workflowState = null,
            CancellationToken cancellationToken = default)
        {
            // Exchange sets the flag and returns the old value in one step. Only the first caller
            // sees 0, and any later or concurrent call throws.
            if (Interlocked.Exchange(ref _started, 1) != 0)
            {
                throw new InvalidOperationException("This autonomous agent has already run; start a new one.");
            }

            // Validation precedes "Status = Running" deliberately: a run rejected by policy never started.
            if (_optionsValidator is not null &&
                !_optionsValidator.Validate(_options, out var deploymentViolation))
            {
                // Only the violation text is logged. A null violation falls back to "(no message)"
                // in the failure result below.
                _logger.LogWarning(
                    "AutonomousAgent {Id}: org-level validator rejected options: {Violation}",
                    Id, deploymentViolation);
                // The run is marked Failed without ever being marked Running, and no audit event
                // is emitted for this rejection.
                Status = AgentStatus.Failed;
                return AgentResult.Failed(
                    Id,
                    Spec,
                    "Autonomous run rejected by org policy: " + (deploymentViolation ?? "(no message)"));
            }

            // Set only after the policy check passes. Later paths overwrite it with Completed,
            // Failed, Cancelled, TimedOut or Suspended.
            Status = AgentStatus.Running;

            // Our own cancellation: a bound token we link to so RunAsync can stop the planner/tools.
            var internalCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // The outer finally disposes the linked source after the inner finally has closed the
            // input, whichever way the loop left.
            try
            {
                // Marks everything the loop calls, including tools and the audit sink, as running
                // under the agent-loop origin for the length of the scope.
                using (InvocationContext.EnterScope(InvocationOrigin.AgentLoop))
                {
                    try
                    {
                        // Both tokens are passed on: the linked source stops planner, tool and
                        // observer calls, and the caller's token decides whether a stop is
                        // reported as Cancelled.
                        return await RunLoopAsync(internalCts, cancellationToken);
                    }
                    finally
                    {
                        // The input closes with the run whether it finished, was halted, or was cancelled.
                        var input = Volatile.Read(ref _input);
                        // Closing is skipped when OpenInput was never called.
                        input?.Close();
                    }
                }
            }
            finally
            {
                // Disposed only after the loop has returned or thrown, so no pending call still
                // holds a token from a disposed source.
                internalCts.Dispose();
            }
        }

        private async Task<AgentResult> RunLoopAsync(CancellationTokenSource internalCts, CancellationToken callerToken)
        {
            // Both stopwatches start here, so time spent before this line is not counted. A
            // revival adds the saved times through the offsets below.
            var clock = new RunClock();
            // A fresh LoopState starts every counter at zero. A revived run overwrites these from
            // the snapshot.
            var loop = new LoopState();

            // A revived run reuses the saved run id, so it keeps the session the original run was built on.
            var sessionId = _resume?.State.RunId ?? Guid.NewGuid().ToString("N");

            // Sets the session id for the rest of the loop.
            using (RunContext.Enter(sessionId))
            {
                // Stays null on a fresh run until the first plan, so the planner first sees no
                // observation unless a user message arrived.
                AgentObservation? observation = null;
                try
                {
                    // Only a run handed a snapshot through Resume takes this branch. It restores
                    // the run and applies the waiting answer before the first new iteration.
                    if (_resume is { } resume)
                    {
                        // Picking the numbers back up rather than starting them again: counters, loop detector
                        // state, budgets and the exchanges so far.
                        loop.Restore(resume.State);
                        // The offsets carry the saved active and total time forward. For example,
                        // a run suspended after 4 active minutes checks MaxWallClock against 4
                        // minutes plus whatever the new stopwatch adds.
                        clock.ActiveOffset = resume.State.ActiveTime;
                        clock.TotalOffset = resume.State.TotalTime;
                        // QuestionsAsked mirrors LoopState.QuestionsUsed here and after every question, so
                        // it reports the same count a suspended run saved.
                        QuestionsAsked = loop.QuestionsUsed;

                        // The audit records the restored iteration number, which is the iteration
                        // on which the question was asked.
                        await EmitAuditAsync("(loop)", $"revived at step {loop.Iteration}", AuditDecision.Revived, Guid.NewGuid(), callerToken);

                        // The answer is applied to the saved question at the restored iteration. A
                        // mismatched, stopped or out-of-range answer ends the run here, before any
                        // planning.
                        var (resumedResult, answerObservation) = await ApplyAnswerAsync(
                            resume.State.PendingQuestion, resume.Answer, loop, clock, sessionId, internalCts, callerToken);
                        if (resumedResult is not null)
                        {
                            return resumedResult;
                        }

                        // On success, the planner's first call after revival sees the
                        // answered-question observation.
                        observation = answerObservation;
                    }

                    // Each pass is one iteration. Questions and tool calls both count, and only a
                    // return leaves the loop.
                    while (true)
                    {
                        // Incremented before the checks, so a run revived at step 4 starts this
                        // loop at 5. With MaxIterations 10, the eleventh pass halts before
                        // planning.
                        var iteration = ++loop.Iteration;

                        // Checked before the budgets, so a cancelled caller gets Cancelled even
                        // when a budget is also exhausted.
                        if (callerToken.IsCancellationRequested)
                        {
                            Status = AgentStatus.Cancelled;
                            return AgentResult.Cancelled(Id, Spec);
                        }

                        // Active time excludes time spent waiting for an answer, because
                        // AskUserAsync pauses that stopwatch.
                        if (clock.Active >= _options.MaxWallClock)
                        {
                            await EmitAuditAsync("(loop)", $"wall-clock budget exhausted at iteration {iteration}", AuditDecision.HaltedByLoop, Guid.NewGuid(), callerToken);
                            Status = AgentStatus.TimedOut;
                            return AgentResult.TimedOut(Id, Spec);
                        }

                        // Total time keeps running while a question waits. MaxLifetime therefore
                        // bounds the whole run, answer waits included.
                        if (clock.Total >= _options.MaxLifetime)
                        {
                            await EmitAuditAsync("(loop)", $"lifetime exhausted at iteration {iteration}", AuditDecision.HaltedByLoop, Guid.NewGuid(), callerToken);
                            Status = AgentStatus.TimedOut;
                            return AgentResult.TimedOut(Id, Spec);
                        }

                        // Strictly greater, so exactly MaxIterations iterations are allowed to
                        // plan.
                        if (iteration > _options.MaxIterations)
                        {
                            return await HaltAsync($"Max iterations reached ({_options.MaxIterations}).", AuditDecision.HaltedByLoop, callerToken);
                        }

                        // Triggers only when the count already exceeds the limit on entry. The
                        // usual limit check sits just before a tool call, further down.
                        if (loop.DistinctActions.Count > _options.MaxDistinctActions)
                        {
                            return await HaltAsync(
                                $"Max distinct actions reached ({loop.DistinctActions.Count} >= {_options.MaxDistinctActions}).",
                                AuditDecision.HaltedByLoop,
                                callerToken);
                        }

                        // Messages are drained before planning, so the planner sees them on this
                        // same iteration.
                        if (await TakeMessagesAsync(loop, callerToken))
                        {
                            // With no observation yet, a message observation is created. Otherwise
                            // the previous tool or ask observation is kept, and its message list
                            // is replaced with the full history so far.
                            observation = (observation ?? MessageObservation(loop, iteration, clock.Active, sessionId)) with
                            {
                                UserMessages = loop.Messages.ToArray(),
                            };
                        }

                        // The flag tells the planner whether anyone wants a plan, so the planner
                        // need not draft one when no plan hook is present.
                        var decision = await _planner.PlanNextAsync(
                            _goal, _tools, observation, new AutonomousPlanningContext(_planHook != null), internalCts.Token);
                        // Runs before the action is examined, so even a Finish or AskUser decision
                        // can publish its plan.
                        ReportPlan(decision, loop, iteration, sessionId);

                        if (decision.Kind == PlannerAction.Finish)
                        {
                            Status = AgentStatus.Completed;
                            // Reports active milliseconds as the duration. A null final answer
                            // becomes "(finished)".
                            return AgentResult.Success(Id, Spec, decision.FinalAnswer ?? "(finished)", null, (long)clock.Active.TotalMilliseconds, 0, 0);
                        }

                        // A question takes the whole iteration. Continue skips tool resolution and
                        // leaves the repeat-detection window untouched.
                        if (decision.Kind == PlannerAction.AskUser)
                        {
                            // The planner's status text goes to the hook, trimmed to 200
                            // characters by CleanProgress, before the question is checked or
                            // asked.
                            ReportStatus(AutonomousStep.AskingUser, null, null, decision.Status, loop, iteration, sessionId);
                            var (askResult, askObservation) = await AskUserAsync(decision, loop, iteration, clock, sessionId, internalCts, callerToken);
                            if (askResult is not null)
                            {
                                // A non-null result means the run halted, was cancelled, was
                                // stopped by the user or suspended; the loop ends with it.
                                return askResult;
                            }

                            observation = askObservation;
                            continue;
                        }

                        // Catches any decision kind other than Finish, AskUser or Action, and an
                        // Action without a tool name.
                        if (decision.Kind != PlannerAction.Action || string.IsNullOrEmpty(decision.ToolName))
                        {
                            return await HaltAsync("Planner returned an Action decision without a tool name.", AuditDecision.HaltedByLoop, callerToken);
                        }

                        // A case-insensitive match, so "readfile" resolves a tool named
                        // "ReadFile".
                        var tool = ResolveTool(decision.ToolName);
                        if (tool is null)
                        {
                            return await HaltAsync(
                                $"Planner requested tool '{decision.ToolName}' that is not in the autonomous tool list.",
                                AuditDecision.HaltedByLoop,
                                callerToken);
                        }

                        // The fingerprint is built from the tool name exactly as the planner
                        // spelled it, not from the resolved tool's own name.
                        var fingerprint = ComputeFingerprint(decision.ToolName, decision.ToolParameters);
                        // The window holds the fingerprints of the last three executed calls. When
                        // all three equal this one, the planner is about to make a fourth
                        // identical call in a row, and the run halts.
                        if (loop.RecentActions.Count == 3 && loop.RecentActions.All(f => f == fingerprint))
                        {
                            return await HaltAsync(
                                $"Loop detector: tool '{decision.ToolName}' invoked 3 times in a row with the same fingerprint.",
                                AuditDecision.HaltedByLoop,
                                callerToken);
                        }

                        // Only a call that would add a new fingerprint is refused at the limit;
                        // the planner may still finish or repeat an earlier call.
                        if (!loop.DistinctActions.Contains(fingerprint) && loop.DistinctActions.Count >= _options.MaxDistinctActions)
                        {
                            return await HaltAsync(
                                $"Max distinct actions reached ({loop.DistinctActions.Count} >= {_options.MaxDistinctActions}).",
                                AuditDecision.HaltedByLoop,
                                callerToken);
                        }

                        // Every executed tool call counts against MaxApprovalPrompts, whether or
                        // not the tool actually prompted for approval.
                        if (loop.ToolCalls >= _options.MaxApprovalPrompts)
                        {
                            return await HaltAsync($"Approval prompt limit reached ({_options.MaxApprovalPrompts}).", AuditDecision.HaltedByLoop, callerToken);
                        }

                        // The counters advance before execution, so a call that throws or is
                        // denied still spends its budget.
                        loop.ToolCalls++;
                        loop.DistinctActions.Add(fingerprint);
                        // Reported before execution, with the planner's status text and no success
                        // flag.
                        ReportStatus(AutonomousStep.RunningTool, decision.ToolName, null, decision.Status, loop, iteration, sessionId);

                        // One correlation id joins this call's audit event. Loop-level events each
                        // get their own new id.
                        var correlationId = Guid.NewGuid();
                        ToolResult result;
                        try
                        {
                            // The tool gets the linked token, so cancelling the caller or the
                            // internal source stops it.
                            result = await tool.ExecuteAsync(decision.ToolParameters, internalCts.Token);
                        }
                        catch (OperationCanceledException) when (callerToken.IsCancellationRequested)
                        {
                            Status = AgentStatus.Cancelled;
                            return AgentResult.Cancelled(Id, Spec);
                        }

                        // A tool the user declined with "deny and stop" ends the run.
                        if (ApprovalGuardedTool.IsDenyAndStopFailure(result))
                        {
                            // The full serialized parameters go to the audit event. Unlike user
                            // answers, tool parameters are not hashed.
                            await EmitAuditAsync(decision.ToolName, SerializeParameters(decision.ToolParameters), AuditDecision.DeniedAndStopped, correlationId, callerToken);
                            // Cancelling the internal source stops any remaining work that holds
                            // its token before the failure is returned.
                            internalCts.Cancel();
                            Status = AgentStatus.Failed;
                            return AgentResult.Failed(Id, Spec, $"Autonomous run halted by user (DenyAndStop) on '{decision.ToolName}'.");
                        }

                        // The finished report carries the success flag but no model text.
                        ReportStatus(AutonomousStep.ToolFinished, decision.ToolName, result.IsSuccess, null, loop, iteration, sessionId);
                        // A tool failure is audited as Denied and a success as Approved.
                        await EmitAuditAsync(
                            decision.ToolName,
                            SerializeParameters(decision.ToolParameters),
                            result.IsSuccess ? AuditDecision.Approved : AuditDecision.Denied,
                            correlationId,
                            callerToken);
                        // Awaited, but failures inside the recorder are logged and swallowed, so a
                        // broken recorder never ends the run.
                        await RecordStepAsync(decision.ToolName, decision.ToolParameters, result);

                        // The tool observation is extended with the full exchange and message
                        // history and the questions left, so the planner keeps all user context on
                        // every tool iteration.
                        observation = ProjectObservation(decision.ToolName, decision.ToolParameters, result, iteration, clock.Active, sessionId, fingerprint, tool) with
                        {
                            UserExchanges = loop.Exchanges.ToArray(),
                            UserMessages = loop.Messages.ToArray(),
                            RemainingQuestions = Math.Max(0, _options.MaxQuestions - loop.QuestionsUsed),
                        };
                        // From here on, questions, status reports and plans are marked as written
                        // after external content.
                        loop.SawToolOutput = true;

                        // Keeps the window at three entries: the oldest fingerprint leaves before
                        // the newest enters.
                        if (loop.RecentActions.Count == 3)
                        {
                            loop.RecentActions.Dequeue();
                        }

                        loop.RecentActions.Enqueue(fingerprint);
                    }
                }
                catch (OperationCanceledException) when (callerToken.IsCancellationRequested)
                {
                    // Catches cancellations from the planner, from the audit-free paths and from
                    // ApplyAnswerAsync that escaped the inner handlers, but only when the caller
                    // asked for them.
                    Status = AgentStatus.Cancelled;
                    return AgentResult.Cancelled(Id, Spec);
                }
            }
        }

        private async Task<(AgentResult?, AgentObservation?)> AskUserAsync(
            PlannerDecision decision,
            LoopState loop,
            int iteration,
            RunClock clock,
            string sessionId,
            CancellationTokenSource internalCts,
            CancellationToken callerToken)
        {
            // Checked before anything is spent. With MaxQuestions 3 and three already used, the
            // fourth request halts the run.
            if (loop.QuestionsUsed >= _options.MaxQuestions)
            {
                return (await HaltAsync($"Question limit reached ({_options.MaxQuestions}).", AuditDecision.HaltedByLoop, callerToken), null);
            }

            // Spent before the question is validated, so a question refused by TryClean still uses
            // up one of the budget.
            loop.QuestionsUsed++;
            QuestionsAsked = loop.QuestionsUsed;

            // A refused question does not end the run. The planner receives the reason as an
            // observation and may ask again or go on.
            if (!AutonomousQuestionText.TryClean(decision.Question, out var text, out var options, out var reason))
            {
                return (null, AskObservation(
                    "Question not asked: " + reason + " Ask again within the rules, or continue without asking.",
                    loop,
                    iteration,
                    clock.Active,
                    sessionId));
            }

            // Duplicates are detected on the normalized text, so questions that normalize to the
            // same string count as repeats.
            var normalized = AutonomousQuestionText.Normalize(text);
            // An ordinal lookup across this run and any revived run, because Restore reloads the
            // saved list.
            if (loop.Asked.Contains(normalized, StringComparer.Ordinal))
            {
                return (await HaltAsync("Repeated question: the planner asked a question it had already asked.", AuditDecision.HaltedByLoop, callerToken), null);
            }

            loop.Asked.Add(normalized);

            // The question carries its number and the budget so the observer can show "question 2
            // of 3", plus where its text came from.
            var question = new AutonomousQuestion(sessionId, NewQuestionId(), loop.QuestionsUsed, _options.MaxQuestions, text, options, Provenance(loop));
            // The question text is audited verbatim, unlike answers, which are audited only by
            // shape.
            await EmitAuditAsync(AskUserObservationName, $"question {question.Number}: {text}", AuditDecision.AskedUser, Guid.NewGuid(), callerToken);

            if (_observer is null)
            {
                // The question is recorded before suspending. The snapshot then holds the
                // incremented count and the normalized text, so a revived run counts this question
                // as asked.
                return (await SuspendAsync(question, true, loop, clock, callerToken), null);
            }

            // Waiting on the user does not spend the active budget.
            clock.Pause();
            AutonomousAnswer answer;
            try
            {
                // Two linked sources let the timeout stop the observer call, and the answer stop
                // the delay, without cancelling the run itself.
                using (var askCts = CancellationTokenSource.CreateLinkedTokenSource(internalCts.Token))
                using (var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(internalCts.Token))
                {
                    var askTask = _observer.AskAsync(question, askCts.Token);
                    // The wait is the shorter of the answer timeout and what remains of the
                    // lifetime. For example, 5 minutes of lifetime left and a 10 minute timeout
                    // gives a 5 minute wait.
                    var remainingLifetime = _options.MaxLifetime - clock.Total;
                    var wait = remainingLifetime < _options.AnswerTimeout ? remainingLifetime : _options.AnswerTimeout;
                    // A lifetime already spent gives a zero delay, so the timeout completes at
                    // once unless the observer has already answered.
                    var timeout = Task.Delay(wait > TimeSpan.Zero ? wait : TimeSpan.Zero, timeoutCts.Token);

                    // Whichever task finishes first decides the outcome. A caller cancellation
                    // cancels the delay through the linked tokens, which also ends the wait.
                    var first = await Task.WhenAny(askTask, timeout).ConfigureAwait(false);
                    // Stops the delay timer when the answer arrived first. It has no effect if the
                    // timeout already fired.
                    timeoutCts.Cancel();

                    if (first != askTask)
                    {
                        // Tells the observer to give up on the question it is still waiting on.
                        askCts.Cancel();

                        // Observe a late fault so it does not go unobserved.
                        _ = askTask.ContinueWith(
                            t => t.Exception,
                            CancellationToken.None,
                            TaskContinuationOptions.OnlyOnFaulted,
                            TaskScheduler.Default);

                        // A wait ended by the caller's cancellation is reported as Cancelled, not
                        // as a missing answer.
                        if (callerToken.IsCancellationRequested)
                        {
                            Status = AgentStatus.Cancelled;
                            return (AgentResult.Cancelled(Id, Spec), null);
                        }

                        // A timeout suspends with the "no answer in time" wording and saves the
                        // snapshot.
                        return (await SuspendAsync(question, false, loop, clock, callerToken), null);
                    }

                    // Awaiting the finished task surfaces any exception the observer threw, so the
                    // handlers below see it.
                    answer = await askTask.ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (callerToken.IsCancellationRequested)
            {
                Status = AgentStatus.Cancelled;
                return (AgentResult.Cancelled(Id, Spec), null);
            }
            catch (Exception ex)
            {
                // Only the exception's type name is logged, not its message.
                _logger.LogWarning(
                    "AutonomousAgent {Id}: run observer threw {Type} on question {Number}",
                    Id, ex.GetType().Name, question.Number);
                // Any failure of the observer other than a caller cancellation halts the run
                // rather than suspending it.
                return (await HaltAsync("The question could not be asked: the answer channel failed.", AuditDecision.HaltedByLoop, callerToken), null);
            }
            finally
            {
                // Runs on every exit, so the active stopwatch restarts even after a halt or
                // suspension.
                clock.Resume();
            }

            return await ApplyAnswerAsync(question, answer, loop, clock, sessionId, internalCts, callerToken);
        }

        /// <summary>
        /// Shared by live answers and revived answers. It validates the answer, records the
        /// exchange and audit entry, and returns the observation for the next plan.
        /// </summary>
        private async Task<(AgentResult?, AgentObservation?)> ApplyAnswerAsync(
            AutonomousQuestion question,
            AutonomousAnswer? answer,
            LoopState loop,
            RunClock clock,
            string sessionId,
            CancellationTokenSource internalCts,
            CancellationToken callerToken)
        {
            var options = question.Options;
            var questionText = question.Text;
            // The current iteration is used, which for a revived run is the saved iteration on
            // which the question was asked.
            var iteration = loop.Iteration;

            // A null answer and an answer for another question are both treated as a broken
            // channel and halt the run.
            if (answer is null || !string.Equals(answer.QuestionId, question.QuestionId, StringComparison.Ordinal))
            {
                return (await HaltAsync("The answer channel returned an answer for a different question.", AuditDecision.HaltedByLoop, callerToken), null);
            }

            // A stop answer ends the run as Failed and cancels the internal source, without
            // recording an exchange.
            if (answer.Kind == AutonomousAnswerKind.Stop)
            {
                await EmitAuditAsync(AskUserObservationName, $"question {question.Number}: stop", AuditDecision.StoppedByUser, Guid.NewGuid(), callerToken);
                internalCts.Cancel();
                Status = AgentStatus.Failed;
                return (AgentResult.Failed(Id, Spec, $"Autonomous run stopped by the user on question {question.Number}."), null);
            }

            string? chosenOption = null;
            string? answerText = null;
            // Only an Answered reply can carry an option or text. Any other kind falls through
            // with both left null and counts as declined.
            if (answer.Kind == AutonomousAnswerKind.Answered)
            {
                // The option index is optional, so a reply may give free text only.
                if (answer.OptionIndex is int index)
                {
                    // Options are chosen by position only; an index out of range is refused, not clamped.
                    if (index < 0 || index >= options.Count)
                    {
                        return (await HaltAsync(
                            $"The answer channel returned option {index}, but the question had {options.Count}.",
                            AuditDecision.HaltedByLoop,
                            callerToken), null);
                    }

                    // Records the option's text. The audit below still reports its index.
                    chosenOption = options[index];
                }

                // Free text is cleaned whether or not an option was picked.
                answerText = AutonomousQuestionText.CleanAnswer(answer.Text);
            }

            // A reply counts as declined when it yields neither an option nor any answer text.
            var declined = chosenOption is null && answerText is null;
            // The exchange keeps the full question and answer for the planner. Only the audit
            // hides the answer's words.
            loop.Exchanges.Add(new AutonomousUserExchange(question.Number, questionText, chosenOption, answerText, declined));

            // The audit records the shape of the answer, not its words.
            var auditText = declined
                ? $"question {question.Number}: declined"
                : $"question {question.Number}: option {(chosenOption != null ? answer.OptionIndex!.Value.ToString() : "none")}, " +
                  $"text length {answerText?.Length ?? 0}, sha256 {Sha256Hex(answerText ?? "")}";
            // Audited under the ask name with its own correlation id, separate from the id used
            // when the question was asked.
            await EmitAuditAsync(AskUserObservationName, auditText, AuditDecision.UserAnswered, Guid.NewGuid(), callerToken);

            var message = declined
                ? $"The user declined to answer question {question.Number}."
                : $"The user answered question {question.Number}.";
            // The observation says only that the user answered; the answer itself reaches the
            // planner through the exchanges it carries.
            return (null, AskObservation(message, loop, iteration, clock.Active, sessionId));
        }

        /// <summary>
        /// Audits the suspension, builds the user-facing explanation, and snapshots every counter
        /// that Restore reads back.
        /// </summary>
        private async Task<AgentResult> SuspendAsync(AutonomousQuestion question, bool couldNotAsk, LoopState loop, RunClock clock, CancellationToken callerToken)
        {
            await EmitAuditAsync(
                AskUserObservationName,
                $"question {question.Number}: {(couldNotAsk ? "no answer channel" : "no answer in time")}",
                AuditDecision.Suspended,
                Guid.NewGuid(),
                callerToken);

            // The text is returned as the suspended result's message, which the user sees.
            var text = new StringBuilder();
            text.Append(couldNotAsk
                ? "I need your answer to go on, but I had no way to ask you, so I stopped instead of guessing."
                : "I need your answer to go on, and I didn't hear back in time, so I stopped instead of guessing.");
            text.Append("\n\nMy question: ").Append(question.Text);
            for (var i = 0; i < question.Options.Count; i++)
            {
                // Options are listed from 1 for the reader, while answers choose them by 0-based
                // index.
                text.Append('\n').Append(i + 1).Append(". ").Append(question.Options[i]);
            }

            text.Append(question.Options.Count > 0
                ? "\n\nPick one, or answer in your own words."
                : "\n\nAnswer in your own words.");

            // Stored on the agent so the driver can read the question and the snapshot after
            // RunAsync returns.
            PendingQuestion = question;
            // Captures every counter and collection Restore reads, plus the timings. The last plan
            // is not saved, so a revived run reports its first plan again.
            SavedState = new AutonomousRunState
            {
                RunId = question.RunId,
                Goal = _goal,
                PendingAction = PlannerAction.AskUser,
                PendingQuestion = question,
                Iteration = loop.Iteration,
                ToolCalls = loop.ToolCalls,
                QuestionsUsed = loop.QuestionsUsed,
                ActiveTime = clock.Active,
                TotalTime = clock.Total,
                DistinctActions = loop.DistinctActions.ToArray(),
                RecentActions = loop.RecentActions.ToArray(),
                AskedQuestions = loop.Asked.ToArray(),
                Exchanges = loop.Exchanges.ToArray(),
                Messages = loop.Messages.ToArray(),
                SavedAt = DateTimeOffset.UtcNow,
            };

            // Suspended is the only status that leaves a saved snapshot behind.
            Status = AgentStatus.Suspended;
            // Reports active milliseconds, the same measure a finished run reports.
            return AgentResult.Suspended(Id, Spec, text.ToString(), (long)clock.Active.TotalMilliseconds);
        }

        /// <summary>
        /// Builds the observation for a question outcome. Its remaining figures are clamped at zero
        /// so an overrun never shows a negative budget.
        /// </summary>
        private AgentObservation AskObservation(string message, LoopState loop, int iteration, TimeSpan elapsed, string sessionId)
        {
            // Questions carry no risk tier, unlike tool observations, which are always High.
            return new AgentObservation
            {
                ToolName = AskUserObservationName,
                RiskTier = OperationRisk.None,
                IterationNumber = iteration,
                RemainingIterations = Math.Max(0, _options.MaxIterations - iteration),
                RemainingWallClock = _options.MaxWallClock > elapsed ? _options.MaxWallClock - elapsed : TimeSpan.Zero,
                IsMuted = false,
                IsSpeaking = false,
                SessionId = sessionId,
                ActionDescription = NonceWrappedString.Wrap(AskUserObservationName, message),
                ActionFingerprint = "ask:" + iteration.ToString(CultureInfo.InvariantCulture),
                UserExchanges = loop.Exchanges.ToArray(),
                UserMessages = loop.Messages.ToArray(),
                RemainingQuestions = Math.Max(0, _options.MaxQuestions - loop.QuestionsUsed),
            };
        }

        /// <summary>
        /// Starts from the ask observation so it carries the same budgets, then renames it, rewraps
        /// its description and changes its fingerprint to mark a user message.
        /// </summary>
        private AgentObservation MessageObservation(LoopState loop, int iteration, TimeSpan elapsed, string sessionId)
        {
            return AskObservation("The user sent a message.", loop, iteration, elapsed, sessionId) with
            {
                ToolName = UserMessageObservationName,
                ActionDescription = NonceWrappedString.Wrap(UserMessageObservationName, "The user sent a message."),
                ActionFingerprint = "message:" + iteration.ToString(CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// Returns whether any message arrived, which decides whether the loop attaches messages to
        /// the observation.
        /// </summary>
        private async Task<bool> TakeMessagesAsync(LoopState loop, CancellationToken callerToken)
        {
            // Read fresh each time, so an input opened after the run started is still drained from
            // the next iteration on.
            var input = Volatile.Read(ref _input);
            if (input is null)
            {
                return false;
            }

            var drained = input.Drain();
            foreach (var (text, source) in drained)
            {
                // Messages are numbered from 1 across the whole run, including messages restored
                // by a revival.
                var message = new AutonomousUserMessage(loop.Messages.Count + 1, text, source);
                loop.Messages.Add(message);
                // Each message is audited by source, length and SHA-256 hash, not by its words.
                await EmitAuditAsync(
                    UserMessageObservationName,
                    $"message {message.Number}: source {source}, text length {text.Length}, sha256 {Sha256Hex(text)}",
                    AuditDecision.UserMessage,
                    Guid.NewGuid(),
                    callerToken);
            }

            return drained.Count > 0;
        }

        /// <summary>
        /// Marks model text written after any tool output was seen. A revived run always gets the
        /// second value, because Restore sets the flag.
        /// </summary>
        private static ContentProvenance Provenance(LoopState loop)
        {
            return loop.SawToolOutput
                ? ContentProvenance.ModelAuthoredAfterExternalContent
                : ContentProvenance.ModelAuthored;
        }

        /// <summary>
        /// Builds a progress report and passes it to the hook. Without a hook it does nothing and
        /// has no other effect.
        /// </summary>
        private void ReportStatus(AutonomousStep step, string? toolName, bool? toolSucceeded, string? modelText, LoopState loop, int iteration, string sessionId)
        {
            if (_statusHook is null)
            {
                return;
            }

            var status = new AutonomousStatus(
                sessionId,
                iteration,
                _options.MaxIterations,
                step,
                toolName,
                toolSucceeded,
                AutonomousQuestionText.CleanProgress(modelText, 200),
                Provenance(loop));
            // A throwing hook is logged by exception type only, and the run goes on.
            try
            {
                _statusHook.OnStatus(status);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("AutonomousAgent {Id}: status hook threw {Type}", Id, ex.GetType().Name);
            }
        }

        /// <summary>
        /// Publishes the planner's plan when the plan hook is present and the cleaned plan differs
        /// from the last one published.
        /// </summary>
        private void ReportPlan(PlannerDecision decision, LoopState loop, int iteration, string sessionId)
        {
            if (_planHook is null || decision.Plan is null)
            {
                return;
            }

            var steps = new List<AutonomousPlanStep>();
            // Null steps and steps that clean to nothing are skipped, and the rest keep their
            // order.
            foreach (var step in decision.Plan)
            {
                if (step is null)
                {
                    continue;
                }

                // Each step's text is trimmed to 100 characters by CleanProgress.
                var text = AutonomousQuestionText.CleanProgress(step.Text, 100);
                if (text is null)
                {
                    continue;
                }

                steps.Add(new AutonomousPlanStep(text, step.State));
                // At most eight cleaned steps are kept; later steps are dropped.
                if (steps.Count == 8)
                {
                    break;
                }
            }

            // An empty cleaned plan is not published and does not replace the last one.
            if (steps.Count == 0)
            {
                return;
            }

            // Only a changed plan is reported.
            if (loop.LastPlan is not null && loop.LastPlan.SequenceEqual(steps))
            {
                return;
            }

            // Stored before the hook runs, so a hook that throws still counts as having received
            // this plan.
            loop.LastPlan = steps;
            try
            {
                _planHook.OnPlan(new AutonomousPlan(sessionId, iteration, steps, Provenance(loop)));
            }
            catch (Exception ex)
            {
                _logger.LogWarning("AutonomousAgent {Id}: plan hook threw {Type}", Id, ex.GetType().Name);
            }
        }

        /// <summary>
        /// Draws 16 bytes from a cryptographic random source and returns them as 32 lowercase hex
        /// characters.
        /// </summary>
        private static string NewQuestionId()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Returns the UTF-8 SHA-256 digest of the value as 64 lowercase hex characters.
        /// </summary>
        private static string Sha256Hex(string value)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(value))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Records one finished tool step through the driver's recorder. It is skipped when no
        /// recorder has been set.
        /// </summary>
        private async Task RecordStepAsync(string toolName, object? parameters, ToolResult result)
        {
            // Read once into a local, so the delegate cannot change between the null check and the
            // call.
            var recorder = StepRecorder;
            if (recorder is null)
            {
                return;
            }

            try
            {
                // Only a successful call's value is recorded, capped at its first 500 characters.
                var output = result.IsSuccess && result.Value != null ? SerializeParameters(result.Value) : null;
                if (output != null && output.Length > 500)
                {
                    output = output.Substring(0, 500);
                }

                // Parameters are stored serialized, and the result as a small success, error and
                // output object.
                await recorder(SessionMessage.Tool(
                    toolName,
                    SerializeParameters(parameters),
                    new { success = result.IsSuccess, error = result.Error, output })).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failing recorder is logged by exception type and otherwise ignored.
                _logger.LogWarning("AutonomousAgent {Id}: step recorder threw {Type}", Id, ex.GetType().Name);
            }
        }

        /// <summary>
        /// Every halt logs its reason, audits it as a loop event and fails the run with the same
        /// reason text.
        /// </summary>
        private async Task<AgentResult> HaltAsync(string reason, AuditDecision decision, CancellationToken callerToken)
        {
            _logger.LogInformation("AutonomousAgent {Id}: halting — {Reason}", Id, reason);
            await EmitAuditAsync("(loop)", reason, decision, Guid.NewGuid(), callerToken);
            Status = AgentStatus.Failed;
            return AgentResult.Failed(Id, Spec, reason);
        }

        /// <summary>
        /// Builds one audit event with the current UTC time and the agent-loop origin, then sends
        /// it to the sink.
        /// </summary>
        private async Task EmitAuditAsync(string toolName, string? fullParameters, AuditDecision decision, Guid correlationId, CancellationToken cancellationToken)
        {
            var auditEvent = new AuditEvent
            {
                Timestamp = DateTimeOffset.UtcNow,
                ToolName = toolName,
                FullParameters = fullParameters,
                Origin = InvocationOrigin.AgentLoop,
                Decision = decision,
                ApproverIdentity = _approverIdentity,
                CorrelationId = correlationId,
            };

            // Every exception is caught, a cancellation included, so a failing sink can never stop
            // a halt, a suspension or a tool step from completing.
            try
            {
                await _auditSink.EmitAsync(auditEvent, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "AutonomousAgent {Id}: audit sink threw on emit (sink should not throw)", Id);
            }
        }

        /// <summary>
        /// Returns the first tool whose name matches case-insensitively, or null when none does.
        /// </summary>
        private ITool? ResolveTool(string toolName)
        {
            for (var i = 0; i < _tools.Count; i++)
            {
                if (string.Equals(_tools[i].Name, toolName, StringComparison.OrdinalIgnoreCase))
                {
                    return _tools[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The NUL separator keeps the name and the parameters apart when both are joined. Null
        /// parameters add nothing after it, so every parameterless call to one tool shares one
        /// fingerprint.
        /// </summary>
        private static string ComputeFingerprint(string toolName, object? parameters)
        {
            var serialized = SerializeParameters(parameters);
            using (var sha = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(toolName + "\0" + serialized);
                return Convert.ToBase64String(sha.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// Returns null for null input. Serializing as object writes the runtime type's properties,
        /// omits null-valued ones, and falls back to ToString if serialization throws.
        /// </summary>
        private static string? SerializeParameters(object? parameters)
        {
            if (parameters is null)
            {
                return null;
            }

            try
            {
                return JsonSerializer.Serialize<object>(parameters, new JsonSerializerOptions
                {
                    WriteIndented = false,
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                });
            }
            catch
            {
                return parameters.ToString();
            }
        }

        /// <summary>
        /// Turns one tool result into the planner's observation: a summary, a JSON details record,
        /// the remaining budgets and the call's fingerprint.
        /// </summary>
        private AgentObservation ProjectObservation(
            string toolName,
            object? parameters,
            ToolResult result,
            int iteration,
            TimeSpan elapsed,
            string sessionId,
            string fingerprint,
            ITool tool)
        {
            string summary;
            // A tool that supplies its own summary is asked for it, and a throwing summary falls
            // back to a generic success or failure text.
            if (tool is IAutonomousCueSource cueSource)
            {
                try
                {
                    summary = cueSource.GetCueSummary(parameters, result);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "AutonomousAgent {Id}: tool '{Tool}' threw from GetCueSummary", Id, toolName);
                    summary = result.IsSuccess ? "(tool succeeded)" : "(tool failed)";
                }
            }
            else
            {
                // The default summary names the tool and, on failure, includes the tool's error
                // text.
                summary = result.IsSuccess ? toolName + " succeeded." : toolName + " failed: " + result.Error;
            }

            var serializedValue = result.IsSuccess && result.Value != null ? SerializeParameters(result.Value) : null;
            // The output is capped at 500 characters. Taking the smaller of 500 and the length
            // keeps shorter output whole.
            var output = serializedValue?.Substring(0, Math.Min(500, serializedValue.Length));
            // The details record always has the tool name, success flag, error and output, even
            // when the output is null.
            var details = JsonSerializer.Serialize(new
            {
                tool = toolName,
                success = result.IsSuccess,
                error = result.Error,
                output,
            });

            return new AgentObservation
            {
                ToolName = toolName,
                RiskTier = OperationRisk.High,
                IterationNumber = iteration,
                RemainingIterations = Math.Max(0, _options.MaxIterations - iteration),
                RemainingWallClock = _options.MaxWallClock > elapsed ? _options.MaxWallClock - elapsed : TimeSpan.Zero,
                IsMuted = false,
                IsSpeaking = false,
                SessionId = sessionId,
                ActionDescription = NonceWrappedString.Wrap(toolName, summary),
                ActionDetails = NonceWrappedString.Wrap(toolName, details),
                ToolOutputSummary = null,
                ActionFingerprint = fingerprint,
            };
        }

        /// <summary>
        /// Holds every counter and collection one run mutates. SuspendAsync copies them into the
        /// snapshot and Restore loads them back.
        /// </summary>
        private sealed class LoopState
        {
            public int Iteration { get; set; }

            public int ToolCalls { get; set; }

            /// <summary>
            /// The last plan sent to the plan hook. It is not restored after a revival.
            /// </summary>
            public IReadOnlyList<AutonomousPlanStep>? LastPlan { get; set; }

            public int QuestionsUsed { get; set; }

            public bool SawToolOutput { get; set; }

            /// <summary>
            /// Ordinal set of every fingerprint executed this run, counted against
            /// MaxDistinctActions.
            /// </summary>
            public HashSet<string> DistinctActions { get; } = new HashSet<string>(StringComparer.Ordinal);

            /// <summary>
            /// Sliding window of the last three executed fingerprints, used by the loop detector.
            /// </summary>
            public Queue<string> RecentActions { get; } = new Queue<string>(3);

            public List<AutonomousUserExchange> Exchanges { get; } = new List<AutonomousUserExchange>();

            public List<AutonomousUserMessage> Messages { get; } = new List<AutonomousUserMessage>();

            /// <summary>
            /// Normalized question texts already asked. It is kept as a list, with lookups done
            /// ordinally.
            /// </summary>
            public List<string> Asked { get; } = new List<string>();

            /// <summary>
            /// Reloads a snapshot into a fresh state. Recent actions keep their saved order, and
            /// asked questions are loaded without duplicates.
            /// </summary>
            public void Restore(AutonomousRunState state)
            {
                Iteration = state.Iteration;
                ToolCalls = state.ToolCalls;
                foreach (var action in state.DistinctActions)
                {
                    DistinctActions.Add(action);
                }

                foreach (var action in state.RecentActions)
                {
                    RecentActions.Enqueue(action);
                }

                Exchanges.AddRange(state.Exchanges);
                Messages.AddRange(state.Messages);
                foreach (var asked in state.AskedQuestions)
                {
                    if (!Asked.Contains(asked, StringComparer.Ordinal))
                    {
                        Asked.Add(asked);
                    }
                }

                QuestionsUsed = state.QuestionsUsed;
                // Set unconditionally, so every model text after a revival is treated as written
                // after external content.
                SawToolOutput = true;
            }
        }

        /// <summary>
        /// Keeps two measures of run time. Active time can be paused while a question waits, and
        /// total time never pauses.
        /// </summary>
        private sealed class RunClock
        {
            /// <summary>
            /// Both stopwatches start when the clock is created, at the start of each run.
            /// </summary>
            private readonly Stopwatch _total = Stopwatch.StartNew();
            private readonly Stopwatch _active = Stopwatch.StartNew();

            public TimeSpan ActiveOffset { get; set; }

            public TimeSpan TotalOffset { get; set; }

            /// <summary>
            /// The offset holds time saved by a suspended run. For example, 3 saved minutes plus 1
            /// minute of new running gives 4 minutes.
            /// </summary>
            public TimeSpan Active => ActiveOffset + _active.Elapsed;

            public TimeSpan Total => TotalOffset + _total.Elapsed;

            /// <summary>
            /// Only the active stopwatch stops, so answer waits still count toward the run's
            /// lifetime.
            /// </summary>
            public void Pause()
            {
                _active.Stop();
            }

            public void Resume()
            {
                _active.Start();
            }
        }
    }
}
