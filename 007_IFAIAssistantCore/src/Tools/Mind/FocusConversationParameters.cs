using IF.AI.Assistant.Abstractions.Directives;

namespace IF.AI.Assistant.Core.Tools.Mind
{
    /// <summary>
    /// Parameters for surfacing an existing conversation to the foreground
    /// by its identifier.
    /// </summary>
    public sealed class FocusConversationParameters
    {
        /// <summary>
        /// Gets or sets the conversation identifier the mind wants surfaced.
        /// </summary>
        public string ConversationId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the urgency the mind attaches to the surface ask. Defaults
        /// to Routine.
        /// </summary>
        public DirectiveUrgency Urgency { get; set; } = DirectiveUrgency.Routine;
    }
}
