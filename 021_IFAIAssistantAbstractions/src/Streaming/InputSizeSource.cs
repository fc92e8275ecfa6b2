/*
 * Names three sources of input size: user prompt, tool output and raw completion.
 */
namespace IF.AI.Assistant.Abstractions.Streaming;

public enum InputSizeSource
{
    UserPrompt,

    ToolOutput,

    RawCompletion
}
