using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Core.Tools;

public enum SubAgentType { Explore, Plan, Research, GeneralPurpose }

public enum SubAgentStatus { Running, Completed, Failed, Cancelled }

public enum FeedbackCategory { Bug, Suggestion, Quality, Performance, UX, Praise, Other }

public enum FeedbackSeverity { Low, Normal, High, Critical }

/// <summary>Runs a sub-agent for the Task tool.</summary>
public interface ISubAgentRunner
{
    Task<SubAgentResult> RunAsync(string task, SubAgentOptions options, CancellationToken cancellationToken = default);
}
