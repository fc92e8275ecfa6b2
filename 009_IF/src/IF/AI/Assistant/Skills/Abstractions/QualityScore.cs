/*
 * Rates an output on six dimensions and folds them into one weighted composite that is checked
 * against a threshold.
 */
namespace IF.AI.Assistant.Skills.Abstractions;

public sealed class QualityScore
{
    public double Completeness { get; init; }

    public double InternalConsistency { get; init; }

    public double MethodologicalRigor { get; init; }

    public double EvidenceQuality { get; init; }

    public double Actionability { get; init; }

    public double Traceability { get; init; }

    /// <summary>
    /// The weights sum to 1.0, so dimensions on a shared scale give a composite on that scale. For
    /// example, all six at 0.8 give 0.8.
    /// </summary>
    public double Composite =>
        Completeness * 0.20 +
        InternalConsistency * 0.20 +
        MethodologicalRigor * 0.20 +
        EvidenceQuality * 0.15 +
        Actionability * 0.15 +
        Traceability * 0.10;

    public string? Feedback { get; init; }

    public IReadOnlyList<string> MissingDimensions { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Inclusive: a composite equal to the threshold passes.
    /// </summary>
    public bool Passes(double threshold) => Composite >= threshold;
}
