/*
 * Reports the local clock as one sentence of text; it takes no parameters, does no I/O and
 * completes synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;

namespace IF.Assistant.Core.Tools
{
    /// <summary>
    /// Tool for getting current time.
    /// </summary>
    [ExecuteWhileSpeaking("Simple read-only query, no side effects")]
    public sealed class TimeTool : ToolBase<EmptyParameters>
    {
        public override string Name => "GetCurrentTime";

        public override string Description =>
            "Gets the current local time for the user. Only use when the user asks about the time.";

        public override Task<ToolResult> ExecuteAsync(EmptyParameters parameters, CancellationToken cancellationToken = default)
        {
            // One read of the clock feeds both the time and the date, so they always come from the
            // same instant.
            var now = DateTimeOffset.Now;
            // Uses 12-hour time without a leading zero plus AM/PM, formatted in the current
            // culture.
            return Task.FromResult(ToolResult.Success($"The current time is {now:h:mm tt} on {now:dddd, MMMM d, yyyy}."));
        }
    }
}
