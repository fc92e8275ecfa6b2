namespace IF.AI.Assistant.Abstractions;

/// <summary>
/// Marks a chat-client decorator class whose work may run while an utterance is being
/// spoken. Inherited by derived classes.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class ExecuteWhileSpeakingAttribute : Attribute
{
}
