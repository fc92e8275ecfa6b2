/*
 * Lists the three states an assistant reports through its State property.
 */
namespace IF.Assistant.Abstractions;

public enum AssistantState
{
    Idle,
    Running,
    Queuing
}
