using System;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Options for spawning a sub-agent.
    /// </summary>
    public sealed class SubAgentOptions
    {
        /// <summary>
        /// Type of sub-agent to spawn.
        /// </summary>
        public SubAgentType Type { get; set; }

        /// <summary>
        /// Maximum number of turns before stopping.
        /// </summary>
        public int MaxTurns { get; set; } = 10;

        /// <summary>
        /// Whether to run in background (return immediately).
        /// </summary>
        public bool RunInBackground { get; set; }

        /// <summary>
        /// Timeout for execution.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Maximum token budget for the sub-agent.
        /// </summary>
        public int MaxTokenBudget { get; set; } = 5000;

        /// <summary>
        /// Maximum depth of nested sub-agents.
        /// </summary>
        public int MaxDepth { get; set; } = 2;
    }

    /// <summary>
    /// Result from a sub-agent execution.
    /// </summary>
    public sealed class SubAgentResult
    {
        /// <summary>
        /// Unique ID for tracking this sub-agent.
        /// </summary>
        public string AgentId { get; set; } = "";

        /// <summary>
        /// Result text from the sub-agent.
        /// </summary>
        public string? Result { get; set; }

        /// <summary>
        /// Status of execution.
        /// </summary>
        public SubAgentStatus Status { get; set; }

        /// <summary>
        /// Path to output file if applicable.
        /// </summary>
        public string? OutputFile { get; set; }
    }
}
