using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;
using IF.Assistant.Abstractions.Activity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace IF.Assistant.Core.Tools
{
    /// <summary>
    /// Tool for spawning sub-agents to handle complex tasks in isolated context.
    /// </summary>
    [LocalOnly("Sub-agent processing must remain on-device to protect sensitive context")]
    public sealed class TaskTool : ToolBase<TaskParams>, IToolWithActionSummary, IUntrustedOutput
    {
        private readonly ISubAgentRunner? _subAgentRunner;
        private readonly ILogger<TaskTool> _logger;

        /// <summary>
        /// Parameterless constructor for ToolLoader discovery.
        /// Use Configure() to wire up dependencies.
        /// </summary>
        public TaskTool()
        {
            _subAgentRunner = null;
            _logger = NullLogger<TaskTool>.Instance;
        }

        public TaskTool(ISubAgentRunner? subAgentRunner, ILogger<TaskTool>? logger = null)
        {
            _subAgentRunner = subAgentRunner;
            _logger = logger ?? NullLogger<TaskTool>.Instance;
        }

        public override string Name => "Task";

        public override string Description =>
            "Spawn a sub-agent for complex tasks. " +
            "Types: Explore (codebase search), Plan (design approach), Research (gather info), GeneralPurpose (multi-step). " +
            "Sub-agents have read-only access.";

        /// <summary>
        /// Returns null when parameters are not TaskParams, so no action is recorded.
        /// </summary>
        public AssistantAction? GetActionSummary(object parameters, ToolResult result)
        {
            var args = parameters as TaskParams;
            if (args == null) return null;

            // A null prompt shows "unknown". A prompt of 50 characters becomes its first 40 plus
            // "...", 43 characters in all.
            var summary = args.Prompt?.Length > 40
                ? args.Prompt[..40] + "..."
                : args.Prompt ?? "unknown";

            return new AssistantAction
            {
                Description = result.IsSuccess
                    ? $"Completed {args.Type} task"
                    : $"Failed {args.Type} task",
                Category = ActionCategory.Search,
                Success = result.IsSuccess,
                Details = summary
            };
        }

        public override async Task<ToolResult> ExecuteAsync(TaskParams parameters, CancellationToken cancellationToken = default)
        {
            try
            {
                // Debug logging for diagnostic purposes
                if (string.IsNullOrWhiteSpace(parameters.Prompt))
                {
                    // Whitespace-only prompts are logged as received and then reported as "empty"
                    // in the failure message.
                    _logger.LogWarning(
                        "Task tool called with empty prompt. Params received: Prompt='{Prompt}', Type={Type}, MaxTurns={MaxTurns}, RunInBackground={RunInBackground}",
                        parameters.Prompt ?? "(null)",
                        parameters.Type,
                        parameters.MaxTurns,
                        parameters.RunInBackground);
                    return ToolResult.Failure(
                        "Prompt is required. Use the 'prompt' parameter to describe what the sub-agent should do. " +
                        $"Received: prompt={(parameters.Prompt == null ? "null" : "empty")}, type={parameters.Type}");
                }

                // The parameterless constructor leaves the runner null, so such an instance fails
                // here for every non-empty prompt.
                if (_subAgentRunner == null)
                {
                    _logger.LogWarning("Task tool called but sub-agent runner not available");
                    return ToolResult.Failure(
                        "Sub-agent support is not enabled. " +
                        "The Task tool requires multi-agent infrastructure to be configured. " +
                        "For now, please perform this task directly.");
                }

                // An explicit MaxTurns replaces the per-type default, but the token budget always
                // comes from the type. Background runs get 5 minutes, foreground runs 2. MaxDepth
                // keeps its default of 2.
                var options = new SubAgentOptions
                {
                    Type = parameters.Type,
                    MaxTurns = parameters.MaxTurns ?? GetDefaultMaxTurns(parameters.Type),
                    RunInBackground = parameters.RunInBackground,
                    Timeout = TimeSpan.FromMinutes(parameters.RunInBackground ? 5 : 2),
                    MaxTokenBudget = GetMaxTokenBudget(parameters.Type)
                };

                // Only the first 100 characters go to the log. Longer prompts are cut and marked
                // with "...".
                _logger.LogDebug(
                    "Spawning {Type} sub-agent for task: {TaskPreview}",
                    parameters.Type,
                    parameters.Prompt.Length > 100 ? parameters.Prompt[..100] + "..." : parameters.Prompt);

                var result = await _subAgentRunner.RunAsync(parameters.Prompt, options, cancellationToken);

                if (result.Status == SubAgentStatus.Completed)
                {
                    // A completed run with a null Result still returns success, with a fixed text.
                    return ToolResult.Success(result.Result ?? "Task completed.", new Dictionary<string, object?>
                    {
                        ["agentId"] = result.AgentId,
                        ["status"] = result.Status.ToString(),
                        ["outputFile"] = result.OutputFile ?? ""
                    });
                }
                else if (result.Status == SubAgentStatus.Running)
                {
                    // A background start counts as success. A null OutputFile prints as nothing in
                    // the message and as "" in the metadata.
                    return ToolResult.Success(
                        $"Task started in background. Agent ID: {result.AgentId}. Output will be written to: {result.OutputFile}",
                        new Dictionary<string, object?>
                        {
                            ["agentId"] = result.AgentId,
                            ["status"] = result.Status.ToString(),
                            ["outputFile"] = result.OutputFile ?? ""
                        });
                }
                else
                {
                    // Any status other than Completed or Running is treated as a failure, with the
                    // runner's Result as the reason.
                    return ToolResult.Failure($"Sub-agent failed: {result.Result}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Task tool error");
                return ToolResult.Failure($"Error spawning sub-agent: {ex.Message}");
            }
        }

        /// <summary>
        /// Type values not listed here get 10 turns, the same as Plan.
        /// </summary>
        private static int GetDefaultMaxTurns(SubAgentType type)
        {
            return type switch
            {
                // Calibrated for ≤12GB VRAM single-GPU budgets (research-07):
                // Explore: 3-5 turn simple, 8-12 complex → cap 5
                SubAgentType.Explore => 5,
                // Plan: design tasks need extended turns for multi-step reasoning → keep 10
                SubAgentType.Plan => 10,
                // Research: literature review, multi-source synthesis → cap 8
                SubAgentType.Research => 8,
                // GeneralPurpose: safety rail for open-ended tasks; KV context = real limiter → 15
                SubAgentType.GeneralPurpose => 15,
                _ => 10
            };
        }

        /// <summary>
        /// Type values not listed here get 5000 tokens, the same as Research.
        /// </summary>
        private static int GetMaxTokenBudget(SubAgentType type)
        {
            return type switch
            {
                // Token budgets already sized for 12GB (research-07): scout-fast scanning
                SubAgentType.Explore => 3000,
                // Plan: structured output, multi-step reasoning → keep 8k
                SubAgentType.Plan => 8000,
                SubAgentType.Research => 5000,
                SubAgentType.GeneralPurpose => 10000,
                _ => 5000
            };
        }
    }

    /// <summary>
    /// Parameters for the Task tool.
    /// Uses [JsonPropertyName] to map JSON "prompt" to C# "Prompt" property.
    /// </summary>
    public sealed class TaskParams
    {
        [Required]
        [Description("The prompt describing what you want the sub-agent to do")]
        [JsonPropertyName("prompt")]
        public string? Prompt { get; set; }

        /// <summary>
        /// Alias for Prompt - LLMs sometimes use "task" instead of "prompt".
        /// </summary>
        [JsonIgnore]
        public string? Task
        {
            // JsonIgnore keeps System.Text.Json from binding "task". Setting this from code
            // overwrites Prompt, and the last write wins.
            get => Prompt;
            set => Prompt = value;
        }

        /// <summary>
        /// Being a non-nullable enum, a missing value leaves the enum's default, not null.
        /// </summary>
        [Required]
        [Description("Type: Explore (search code), Plan (design), Research (gather info), GeneralPurpose")]
        public SubAgentType Type { get; set; }

        /// <summary>
        /// Null selects the per-type default in GetDefaultMaxTurns.
        /// </summary>
        [Description("Maximum turns before stopping (optional, has sensible defaults per type)")]
        public int? MaxTurns { get; set; }

        [Description("Run in background and return immediately (default: false)")]
        public bool RunInBackground { get; set; }
    }

    /// <summary>
    /// Options for sub-agent execution.
    /// </summary>
    public sealed class SubAgentOptions
    {
        public SubAgentType Type { get; set; }
        /// <summary>
        /// Calibrated for ≤12GB VRAM single-GPU budgets (research-07).
        /// Per-type defaults applied in TaskTool.GetDefaultMaxTurns():
        /// Explore=5, Plan=10, Research=8, GeneralPurpose=15.
        /// This base default matches Plan type (84% of tasks).
        /// </summary>
        public int MaxTurns { get; set; } = 10;
        /// <summary>
        /// Wall-clock timeout is a safety rail only; the real throttle is VRAM
        /// ceiling via ConcurrencyGate (research-07).
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(2);
        /// <summary>
        /// TaskTool always sets MaxTurns, Timeout and MaxTokenBudget, so these defaults apply only
        /// to options built elsewhere.
        /// </summary>
        public int MaxTokenBudget { get; set; } = 5000;

        // SP-034 H6: Maximum nesting depth for sub_task tool loops (prevents context window exhaustion)
        public int MaxDepth { get; set; } = 2;

        public bool RunInBackground { get; set; }
    }

    /// <summary>
    /// Result from a sub-agent execution.
    /// </summary>
    public sealed class SubAgentResult
    {
        public string AgentId { get; set; } = "";
        public string? Result { get; set; }
        public SubAgentStatus Status { get; set; }
        public string? OutputFile { get; set; }
    }
}
