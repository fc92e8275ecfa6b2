using System;
using System.Threading;

namespace IF.AI.Assistant.Core.Agents.Autonomous
{
    /// <summary>
    /// Where a tool call came from, carried in the execution context so it flows through every
    /// 'await' in that call and does not leak across calls.
    /// </summary>
    /// <remarks>
    /// 'AsyncLocal' values flow to the callees of an 'await' and are isolated per logical call
    /// tree. That isolation matters for one specific reason here: the origin of a call must not
    /// be settable by whatever the model wrote in the tool's arguments. The 'Origin' the tools
    /// branch on is derived by the agent that invoked them and stamped on for the duration of
    /// that invocation, so it is true here, at the moment the check runs - not true in a field,
    /// which the last invocation would overwrite and which parameters could set to anything.
    /// 
    /// It is a scope rather than a field for a second reason. A scope restores the value it
    /// replaced when it is disposed, so a nested invocation cannot leave a grant standing that
    /// foreground code then inherits.
    /// </remarks>
    public static class InvocationContext
    {
        private static readonly AsyncLocal<InvocationOrigin> _current = new AsyncLocal<InvocationOrigin>();

        /// <summary>
        /// The origin of the tool call currently executing, or the default origin outside one.
        /// </summary>
        public static InvocationOrigin Current => _current.Value;

        /// <summary>
        /// Stamps 'origin' onto the current context until the returned scope is disposed, which
        /// restores the origin that was there.
        /// </summary>
        internal static IDisposable EnterScope(InvocationOrigin origin)
        {
            // The prior value is captured before the swap so the scope can put back exactly what
            // it replaced, including the default origin when no scope was open.
            var prior = _current.Value;
            _current.Value = origin;
            return new ScopeRestorer(prior);
        }

        /// <summary>
        /// Disposal order matters: scopes must be disposed innermost first, since each restores
        /// only the value it saw on entry.
        /// </summary>
        private sealed class ScopeRestorer : IDisposable
        {
            private readonly InvocationOrigin _prior;
            private bool _disposed;

            public ScopeRestorer(InvocationOrigin prior)
            {
                _prior = prior;
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    // Restored once. A scope used twice must not stomp a value entered inside
                    // the first use.
                    return;
                }

                _disposed = true;
                // Setting the value inside Dispose changes only the current execution context, so
                // a scope disposed on another flow does not restore this one.
                _current.Value = _prior;
            }
        }
    }
}
