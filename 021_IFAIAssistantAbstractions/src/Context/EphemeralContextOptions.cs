/*
 * Settings for ephemeral context, defaulting to at most ten layers, a total length of 4000 and a
 * "Current Context" section header.
 */
namespace IF.AI.Assistant.Abstractions.Context;

public class EphemeralContextOptions
{
    public TimeSpan? AutoExpiry { get; set; }
    /// <summary>
    /// Left unset, Format takes the enum's default value.
    /// </summary>
    public ContextFormat Format { get; set; }
    public string? PersonaDirective { get; set; }
    public int MaxLayers { get; set; } = 10;
    public int MaxTotalLength { get; set; } = 4000;
    public string SectionHeader { get; set; } = "Current Context";
}
