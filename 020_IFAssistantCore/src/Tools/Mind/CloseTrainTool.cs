using System;
using System.Threading;
using System.Threading.Tasks;
using IF.Assistant.Abstractions;

namespace IF.Assistant.Core.Tools.Mind;

/// <summary>
/// Tool that closes an active train by its id. The user asks to dismiss or end a
/// conversation; the assistant calls this tool with the matching trainId from
/// ListTrains. No shell directive involved — closing is a mind-side operation.
/// </summary>
public sealed class CloseTrainTool : ToolBase<CloseTrainParameters>
{
    private readonly IAssistantMind _mind;

    public CloseTrainTool(IAssistantMind mind)
    {
        _mind = mind ?? throw new ArgumentNullException(nameof(mind));
    }

    public override string Name => "CloseTrain";

    public override string Description =>
        "Close an active conversation (train) by its id. Use this when the user asks " +
        "to dismiss or end a specific conversation. Run ListTrains first to find the id.";

    public override Task<ToolResult> ExecuteAsync(
        CloseTrainParameters parameters,
        CancellationToken cancellationToken = default)
    {
        // A null parameter object and a blank id give the same failure, so the model gets one
        // message to retry with.
        if (parameters is null || string.IsNullOrWhiteSpace(parameters.TrainId))
            return Task.FromResult(ToolResult.Failure("trainId is required."));

        // The id is looked up before closing, so an unknown id comes back as a failure pointing to
        // ListTrains, not as a silent no-op.
        var train = _mind.GetTrain(parameters.TrainId);
        if (train is null)
            return Task.FromResult(
                ToolResult.Failure(
                    $"No train with id '{parameters.TrainId}'. Call ListTrains for current ids."));

        _mind.CloseTrain(train);
        return Task.FromResult(
            ToolResult.Success($"Closed train '{parameters.TrainId}'."));
    }
}
