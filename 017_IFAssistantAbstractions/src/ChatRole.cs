/*
 * Names the speaker roles in a conversation, including Tool for tool output.
 */
namespace IF.Assistant.Abstractions;

public enum ChatRole
{
    System,
    User,
    Assistant,
    Tool
}
