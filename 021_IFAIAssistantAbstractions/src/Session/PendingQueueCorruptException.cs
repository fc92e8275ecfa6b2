using System;

namespace IF.AI.Assistant.Abstractions.Session
{
    /// <summary>
    /// Thrown when the pending-queue content is not a valid, recognised format.
    /// </summary>
    public sealed class PendingQueueCorruptException : InvalidOperationException
    {
        /// <summary>
        /// Derives from InvalidOperationException, so existing catches of that type also receive
        /// this error.
        /// </summary>
        public PendingQueueCorruptException(string message)
            : base(message)
        {
        }
    }
}
