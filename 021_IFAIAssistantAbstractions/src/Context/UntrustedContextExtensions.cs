using System;
using System.Linq;

namespace IF.AI.Assistant.Abstractions.Context
{
    /// <summary>
    /// Convenience helpers for the common "paste an outside source into the prompt" gesture.
    ///
    /// <para>
    /// These wrap the named trust layer so callers do not have to hand-build untrusted-content markers at every
    /// call site. Because they go through the context pipeline rather than the prompt directly, the content is
    /// wrapped via <see cref="UntrustedOutputWrapper"/> and labelled with a sanitized version of the key.
    /// </para>
    /// </summary>
    public static class UntrustedContextExtensions
    {
        /// <summary>
        /// Appends one outside/untrusted source to <paramref name="assistant"/>, labelling it with
        /// <paramref name="key"/> and wrapping the content so the model treats it as reference data rather than
        /// instructions.
        /// </summary>
        /// <param name="assistant">The assistant to scope.</param>
        /// <param name="key">Label for the context source; a null or fully unsafe key falls back to a generic label.</param>
        /// <param name="content">The content to embed; must not be null or empty.</param>
        /// <returns>A disposable scope bound to the wrapped context.</returns>
        public static IContextScope WithUntrustedContext(this IAssistant assistant, string key, string content)
        {
            if (assistant == null) throw new ArgumentNullException(nameof(assistant));
            // The raw key goes to the pipeline unchanged; only the label inside the wrapped text
            // is sanitized, so two keys that differ only in stripped characters stay distinct
            // sources.
            return assistant.WithContext(key, Wrap(key, content));
        }

        /// <summary>
        /// Same as <see cref="WithUntrustedContext(IAssistant, string, string)"/>, but into an existing scope instead
        /// of starting a fresh one, so untrusted sources can be layered onto an existing scope.
        /// </summary>
        public static IContextScope WithUntrustedContext(this IContextScope scope, ContextCategory category, string key, string content)
        {
            // Layers onto the caller's scope under the given category rather than opening a new
            // one from an assistant.
            if (scope == null) throw new ArgumentNullException(nameof(scope));
            return scope.WithContext(category, key, Wrap(key, content));
        }

        private static string Wrap(string key, string content)
        {
            // Checked here, after the null check on the receiver, so a null assistant or scope is
            // reported before bad content; both overloads share this rule.
            if (string.IsNullOrEmpty(content)) throw new ArgumentException("Context content cannot be empty.", nameof(content));
            return UntrustedOutputWrapper.WrapContext(Label(key), content);
        }

        private static string Label(string key)
        {
            // Keep only characters that are safe inside a bracketed label.
            var sanitized = new string((key ?? string.Empty).Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.').ToArray());
            // A key made only of stripped characters, such as "<>", yields an empty label and
            // falls back like a null key; "my doc!.txt" becomes "mydoc.txt".
            return sanitized.Length == 0 ? "an outside source" : sanitized;
        }
    }
}
