namespace IF.AI.Assistant.Core.Localization;

/// <summary>A file inlined by the localization traversal, relative to the workspace root.</summary>
public sealed class FollowedFile
{
    public string RelativePath { get; init; } = "";

    public int ByteLength { get; init; }
}
