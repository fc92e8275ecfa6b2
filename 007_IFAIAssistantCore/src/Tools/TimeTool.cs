/*
 * Reports the current moment to the model as one sentence: the host's local clock time, date and
 * UTC offset, plus the same instant in UTC. It takes no parameters and does no I/O, so it returns
 * a task that has already completed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Tool that answers "what time is it" questions.
    /// </summary>
    [ExecuteWhileSpeaking]
    public sealed class TimeTool : ToolBase<EmptyParameters>
    {
        public override string Name => "GetCurrentTime";
        public override string Description =>
            "Gets the current time, in both UTC and the user's local time. Use this whenever " +
            "a relative time range has to be anchored -- \"the last 15 minutes\", \"this morning\", " +
            "\"an hour ago\" -- before calling any tool that takes a time range, as well as when " +
            "the user asks what the time is.";

        public override Task<ToolResult> ExecuteAsync(EmptyParameters parameters, CancellationToken cancellationToken = default)
        {
            // Local time follows the host's time zone setting, and UtcDateTime below is the same
            // instant.
            var now = DateTimeOffset.Now;
            // zzz gives an offset such as +02:00, O gives the round-trip ISO 8601 form, and the
            // tt, month and day names follow the current culture.
            var message = $"The current time is {now:h:mm tt} on {now:dddd, MMMM d, yyyy} " +
                $"(local, UTC{now:zzz}). In UTC that is {now.UtcDateTime:O}.";
            return Task.FromResult(ToolResult.Success(message));
        }
    }
}
