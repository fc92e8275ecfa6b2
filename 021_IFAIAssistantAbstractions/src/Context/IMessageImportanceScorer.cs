namespace IF.AI.Assistant.Abstractions.Context;

/// <summary>
/// Scores how important a message is for keeping in context.
/// </summary>
public interface IMessageImportanceScorer
{
	/// <summary>Returns the importance score of the message.</summary>
	double Score(ChatMessage message, int recencyIndex, int totalMessages);
}
