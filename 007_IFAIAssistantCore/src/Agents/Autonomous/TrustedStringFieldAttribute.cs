using System;

namespace IF.AI.Assistant.Core.Agents.Autonomous
{
    /// <summary>
    /// Marks a string property as trusted, with the reason it may be trusted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class TrustedStringFieldAttribute : Attribute
    {
        public TrustedStringFieldAttribute(string reason)
        {
            // A reason is required so every trusted field carries its justification; null is
            // rejected at construction.
            Reason = reason ?? throw new ArgumentNullException(nameof(reason));
        }

        /// <summary>
        /// Why this field may be trusted.
        /// </summary>
        public string Reason { get; }
    }
}
