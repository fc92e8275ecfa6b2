using System;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IF.AI.Assistant.Core")]

namespace IF.AI.Assistant.Abstractions.Session
{
    /// <summary>
    /// Identifies a session target captured at acquisition: its generation,
    /// existing path or pending workspace/conversation, and its issuer.
    /// Immutable.
    /// </summary>
    public sealed class SessionTarget
    {
        /// <summary>
        /// Internal so only this assembly and the Core session manager can issue targets; workspace,
        /// conversation and path may be null.
        /// </summary>
        internal SessionTarget(long generation, string existingPath, string pendingWorkspaceId, string pendingConversationId, object issuer)
        {
            Generation = generation;
            ExistingPath = existingPath;
            PendingWorkspaceId = pendingWorkspaceId;
            PendingConversationId = pendingConversationId;
            // Issuer is the only argument checked, so each target always records an owner.
            Issuer = issuer ?? throw new ArgumentNullException(nameof(issuer));
        }

        /// <summary>
        /// Generation is fixed at acquisition; the exception below reports targets that are no
        /// longer available.
        /// </summary>
        public long Generation { get; }

        public string? ExistingPath { get; }

        public string? PendingWorkspaceId { get; }

        public string? PendingConversationId { get; }

        /// <summary>
        /// The owner that issued this target.
        /// </summary>
        internal object Issuer { get; }
    }

    /// <summary>
    /// Thrown when a supplied <see cref="SessionTarget"/> is no longer available.
    /// </summary>
    public sealed class SessionTargetUnavailableException : InvalidOperationException
    {
        public SessionTargetUnavailableException(string message)
            : base(message)
        {
        }
    }
}
