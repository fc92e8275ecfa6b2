/*
 * Carries the input for one agent run: a required task plus optional context, output format,
 * quality criteria, earlier agents' summaries and string metadata. All of it is set only at
 * initialization.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public sealed class AgentBrief
{
    public required string Task { get; init; }

    public string? Context { get; init; }

    public string? OutputFormat { get; init; }

    public string? QualityCriteria { get; init; }

    public IReadOnlyList<PriorAgentOutput>? PriorOutputs { get; init; }

    public IReadOnlyDictionary<string, string>? Metadata { get; init; }
}

public sealed class PriorAgentOutput
{
    public required string AgentId { get; init; }

    public required string Summary { get; init; }

    public string? ArtifactPath { get; init; }
}
