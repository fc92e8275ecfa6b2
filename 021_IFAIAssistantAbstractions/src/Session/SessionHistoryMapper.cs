/*
 * Builds a chat history from stored session messages. Each message's role string is matched
 * exactly against three known roles, and the matching chat message is created from its content.
 * Messages with any other role are dropped.
 */
using System.Collections.Generic;

namespace IF.AI.Assistant.Abstractions.Session
{
    /// <summary>
    /// Maps persisted <see cref="SessionMessage"/> roles back to
    /// <see cref="ChatMessage"/>.
    /// </summary>
    public static class SessionHistoryMapper
    {
        public static List<ChatMessage> ToChatHistory(IEnumerable<SessionMessage>? messages)
        {
            var history = new List<ChatMessage>();
            // A null input gives an empty list, not null, so every path returns a list the caller
            // can enumerate.
            if (messages is null) return history;

            foreach (var message in messages)
            {
                // The string switch compares case-sensitively, so "User" or "Assistant" falls
                // through and is skipped.
                switch (message.Role)
                {
                    case "user":
                        history.Add(ChatMessage.User(message.Content));
                        break;
                    case "assistant":
                        history.Add(ChatMessage.Assistant(message.Content));
                        break;
                    case "system":
                        history.Add(ChatMessage.System(message.Content));
                        break;
                    // Any other role is skipped.
                }
            }

            return history;
        }
    }
}
