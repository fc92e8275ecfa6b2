using System;
using System.Threading;
using System.Threading.Tasks;

namespace IF.AI.Assistant.Abstractions.Session
{
    /// <summary>
    /// Rebinds the session manager to an assistant's active conversation.
    /// </summary>
    public static class SessionRebind
    {
        /// <summary>
        /// Starts a new session with no parent for the assistant's current
        /// conversation, unless the session manager is already on it.
        /// </summary>
        /// <param name="assistant">The assistant whose active conversation the new session mirrors.</param>
        /// <param name="sessionManager">The session manager to start the session on.</param>
        public static async Task ToCurrentConversationAsync(IAssistant assistant, ISessionManager? sessionManager, CancellationToken cancellationToken = default)
        {
            // The assistant is required even when there is no session manager, so this check runs
            // first.
            if (assistant is null) throw new ArgumentNullException(nameof(assistant));
            // A missing session manager is a no-op rather than an error.
            if (sessionManager is null) return;

            // Already current: nothing to start.
            if (string.Equals(
                sessionManager.CurrentConversationId,
                assistant.ConversationId,
                StringComparison.Ordinal))
            {
                // Ordinal comparison means IDs differing only in case count as different and
                // trigger a new session; two nulls count as equal.
                return;
            }

            // The null first argument starts the session with no parent, as the summary states.
            await sessionManager.StartNewSessionAsync(
                null,
                assistant.ConversationId,
                cancellationToken).ConfigureAwait(false);
        }
    }
}
