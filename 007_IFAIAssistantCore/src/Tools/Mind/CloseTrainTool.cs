/*
 * Exposes closing a conversation train as a tool. The parameters carry a train id; the tool looks
 * the train up through the injected mind and, only when it is found, asks the mind to close it.
 * Every outcome, including bad input and an unknown id, is returned as a ToolResult rather than
 * thrown.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;

namespace IF.AI.Assistant.Core.Tools.Mind
{
    /// <summary>
    /// Parameters for the mind tool that closes a train by its id;
    /// the tool surfaces a clear failure if the id is unknown.
    /// </summary>
    public sealed class CloseTrainParameters
    {
        public string TrainId { get; set; } = string.Empty;
    }

    public sealed class CloseTrainTool : ToolBase<CloseTrainParameters>
    {
        private readonly IAssistantMind _mind;

        public CloseTrainTool(IAssistantMind mind)
        {
            _mind = mind ?? throw new ArgumentNullException(nameof(mind));
        }

        public override string Name => "CloseTrain";

        public override string Description =>
            "Close an active conversation (train) by its id. " +
            "Use this when the user asks to dismiss or end a specific conversation. " +
            "Run ListTrains first to find the id.";

        public override Task<ToolResult> ExecuteAsync(
            CloseTrainParameters parameters,
            CancellationToken cancellationToken = default)
        {
            // Null parameters and blank or whitespace-only ids are rejected before the mind is
            // consulted, so GetTrain never receives an empty id.
            if (parameters == null || string.IsNullOrWhiteSpace(parameters.TrainId))
            {
                return Task.FromResult(ToolResult.Failure("trainId is required."));
            }

            // The lookup comes first so that an unknown id yields a failure pointing the caller at
            // ListTrains, and CloseTrain is only ever handed a real train.
            var train = _mind.GetTrain(parameters.TrainId);
            if (train == null)
            {
                return Task.FromResult(ToolResult.Failure(
                    $"No train with id '{parameters.TrainId}'. Call ListTrains for current ids."));
            }

            // The work is synchronous, so each result is wrapped with Task.FromResult instead of
            // awaiting anything.
            _mind.CloseTrain(train);
            return Task.FromResult(ToolResult.Success($"Closed train '{parameters.TrainId}'."));
        }
    }
}
