/*
 * Lets the model hand a prompt to a sub-agent through an ISubAgentRunner and turns the runner's
 * SubAgentResult into a ToolResult. ExecuteAsync rejects a blank prompt, then a missing runner. It
 * builds SubAgentOptions from per-type turn and token defaults and picks the timeout from
 * background mode. Completed and Running map to success and every other status to failure.
 * GetActionSummary builds a short activity entry from the same parameters and result, and
 * ExecuteAsync turns any exception, including one from the runner, into a failure result.
 */
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Activity;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Tool that allows the LLM to spawn sub-agents for complex tasks.
    /// </summary>
    [LocalOnly]
    public sealed class TaskTool : ToolBase<TaskParams>, IToolWithActionSummary, IUntrustedOutput
    {
        /// <summary>
        /// Null when built with the parameterless constructor or when null is passed in;
        /// ExecuteAsync then returns a failure asking the model to do the work directly.
        /// </summary>
        private readonly ISubAgentRunner? _subAgentRunner;
        private readonly ILogger<TaskTool> _logger;

        /// <summary>
        /// Creates a TaskTool without a sub-agent runner.
        /// </summary>
        public TaskTool()
        {
            _subAgentRunner = null;
            _logger = Microsoft.Extensions.Logging.Abstractions.NullLogger<TaskTool>.Instance;
        }

        /// <summary>
        /// Creates a new instance of TaskTool with sub-agent runner.
        /// </summary>
        /// <param name="subAgentRunner">Sub-agent runner (can be null if not available).</param>
        /// <param name="logger">Logger instance.</param>
        public TaskTool(ISubAgentRunner? subAgentRunner, ILogger<TaskTool>? logger = null)
        {
            _subAgentRunner = subAgentRunner;
            _logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<TaskTool>.Instance;
        }

        public override string Name => "Task";

        public IF.AI.Assistant.Abstractions.Activity.AssistantAction? GetActionSummary(object parameters, ToolResult result)
        {
            // Returns null whenever the parameters are not TaskParams.
            if (parameters is not TaskParams taskParams)
                return null;

            // A prompt over 40 characters is cut to its first 40 plus "...", so a 100-character
            // prompt shows 43 characters; a null prompt shows "unknown".
            var prompt = taskParams.Prompt?.Length > 40
                ? taskParams.Prompt.Substring(0, 40) + "..."
                : taskParams.Prompt ?? "unknown";

            return new IF.AI.Assistant.Abstractions.Activity.AssistantAction
            {
                Description = result.IsSuccess
                    ? $"Completed {taskParams.Type} task"
                    : $"Failed {taskParams.Type} task",
                Category = IF.AI.Assistant.Abstractions.Activity.ActionCategory.Task,
                Success = result.IsSuccess,
                Details = prompt
            };
        }

        public override string Description =>
            "Spawn a sub-agent for complex tasks. Types: Explore (codebase search), Plan (design approach), Research (gather info), GeneralPurpose (multi-step).";

        public override async Task<ToolResult> ExecuteAsync(TaskParams parameters, CancellationToken cancellationToken = default)
        {
            try
            {
                // Whitespace-only prompts count as empty; both the log line and the failure text
                // say whether null or empty arrived.
                if (string.IsNullOrWhiteSpace(parameters.Prompt))
                {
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

                // Checked after the prompt, so an empty prompt reports the prompt error even when
                // no runner is configured.
                if (_subAgentRunner == null)
                {
                    _logger.LogWarning("Task tool called but sub-agent runner not available");
                    return ToolResult.Failure(
                        "Sub-agent support is not enabled. The Task tool requires multi-agent infrastructure to be configured. " +
                        "For now, please perform this task directly.");
                }

                // A MaxTurns supplied by the caller wins, otherwise the type default applies;
                // background runs get 5 minutes and foreground runs 2. The token budget always
                // comes from the type and cannot be set by the caller, and MaxDepth keeps its
                // SubAgentOptions default of 2.
                var options = new SubAgentOptions
                {
                    Type = parameters.Type,
                    MaxTurns = parameters.MaxTurns ?? GetDefaultMaxTurns(parameters.Type),
                    RunInBackground = parameters.RunInBackground,
                    Timeout = TimeSpan.FromMinutes(parameters.RunInBackground ? 5 : 2),
                    MaxTokenBudget = GetMaxTokenBudget(parameters.Type)
                };

                // The log preview cuts at 100 characters, unlike the 40-character cut in the
                // action summary.
                _logger.LogDebug(
                    "Spawning {Type} sub-agent for task: {TaskPreview}",
                    parameters.Type,
                    parameters.Prompt.Length > 100 ? parameters.Prompt.Substring(0, 100) + "..." : parameters.Prompt);

                var result = await _subAgentRunner.RunAsync(parameters.Prompt, options, cancellationToken);

                // Format result based on status
                if (result.Status == SubAgentStatus.Completed)
                {
                    // A completed run with no text reports "Task completed."; the metadata carries
                    // the agent id, the status name and the output file, or an empty string when
                    // there is none.
                    return ToolResult.Success(result.Result ?? "Task completed.", new System.Collections.Generic.Dictionary<string, object>
                    {
                        ["agentId"] = result.AgentId,
                        ["status"] = result.Status.ToString(),
                        ["outputFile"] = result.OutputFile ?? ""
                    });
                }
                else if (result.Status == SubAgentStatus.Running)
                {
                    // Background task
                    return ToolResult.Success(
                        $"Task started in background. Agent ID: {result.AgentId}. Output will be written to: {result.OutputFile}",
                        new System.Collections.Generic.Dictionary<string, object>
                        {
                            ["agentId"] = result.AgentId,
                            ["status"] = result.Status.ToString(),
                            ["outputFile"] = result.OutputFile ?? ""
                        });
                }
                else
                {
                    // Any status other than Completed or Running lands here, with the runner's
                    // Result text as the reason.
                    return ToolResult.Failure($"Sub-agent failed: {result.Result}");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building options or from the runner, cancellation included, are
                // logged and returned as a failure result instead of propagating.
                _logger.LogWarning(ex, "Task tool error");
                return ToolResult.Failure($"Error spawning sub-agent: {ex.Message}");
            }
        }

        /// <summary>
        /// Unknown types fall back to 10 turns, the same as the SubAgentOptions default.
        /// </summary>
        private static int GetDefaultMaxTurns(SubAgentType type)
        {
            return type switch
            {
                SubAgentType.Explore => 5,
                SubAgentType.Plan => 10,
                SubAgentType.Research => 8,
                SubAgentType.GeneralPurpose => 15,
                _ => 10
            };
        }

        /// <summary>
        /// Unknown types fall back to 5000 tokens, matching Research and the SubAgentOptions
        /// default.
        /// </summary>
        private static int GetMaxTokenBudget(SubAgentType type)
        {
            return type switch
            {
                SubAgentType.Explore => 3000,
                SubAgentType.Plan => 8000,
                SubAgentType.Research => 5000,
                SubAgentType.GeneralPurpose => 10000,
                _ => 5000
            };
        }
    }

    /// <summary>
    /// Parameters for Task tool.
    /// </summary>
    public sealed class TaskParams
    {
        /// <summary>
        /// Serialized as "prompt"; the Task alias below reads and writes the same value but is left
        /// out of JSON.
        /// </summary>
        [Required]
        [Description("The prompt describing what you want the sub-agent to do")]
        [JsonPropertyName("prompt")]
        public string? Prompt { get; set; }

        /// <summary>
        /// Alias for Prompt.
        /// </summary>
        [JsonIgnore]
        public string? Task
        {
            get => Prompt;
            set => Prompt = value;
        }

        [Required]
        [Description("Type: Explore (search code), Plan (design), Research (gather info), GeneralPurpose")]
        public SubAgentType Type { get; set; }

        /// <summary>
        /// Null lets GetDefaultMaxTurns choose, for example 5 for Explore; no range is enforced
        /// here, so zero or a negative value is passed to the runner as is.
        /// </summary>
        [Description("Maximum turns before stopping (optional, has sensible defaults per type)")]
        public int? MaxTurns { get; set; }

        /// <summary>
        /// Also selects the 5-minute timeout instead of 2.
        /// </summary>
        [Description("Run in background and return immediately (default: false)")]
        public bool RunInBackground { get; set; }
    }
}
