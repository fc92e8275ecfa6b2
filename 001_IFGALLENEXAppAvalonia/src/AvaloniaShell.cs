using System.Runtime.CompilerServices;
using System.Text;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Session;

namespace IF.GALLENEX.App.Avalonia;

/// <summary>
/// The desktop's <see cref="IAssistantShell"/>: one train of the mind, for one chat tab and its workspace.
/// Disposing it closes the train.
/// </summary>
public sealed class AvaloniaShell(IAssistantMind mind, IAssistant train) : IAssistantShell
{
    public IAssistant Train { get; } = train;

    public string TrainId { get; } = ((IF.AI.Assistant.Core.Assistant)train).TrainId!;

    public event Action? OnProcessing;

    public event Action<string>? OnProcessed;

    public event Action<string>? OnError;

    public string? LastPrompt { get; private set; }

    public IReadOnlyList<ChatMessage> History => Train.History;

    public async Task<string> ProcessAsync(string prompt, CancellationToken cancellationToken = default)
    {
        var answer = new StringBuilder();
        await foreach (var chunk in ProcessStreamingAsync(prompt, cancellationToken)) answer.Append(chunk);
        return answer.ToString();
    }

    /// <summary>A failure (not a cancellation) is reported through <see cref="OnError"/> and rethrown.</summary>
    public async IAsyncEnumerable<string> ProcessStreamingAsync(string prompt, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        LastPrompt = prompt;
        OnProcessing?.Invoke();
        var answer = new StringBuilder();
        await using var chunks = Train.ProcessStreamingAsync(prompt, cancellationToken).GetAsyncEnumerator(cancellationToken);
        while (true)
        {
            try
            {
                if (!await chunks.MoveNextAsync()) break;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                OnError?.Invoke(ex.Message);
                throw;
            }
            answer.Append(chunks.Current);
            yield return chunks.Current;
        }
        OnProcessed?.Invoke(answer.ToString());
    }

    public void ClearHistory() => Train.ClearHistory();

    /// <summary>Clearing the history also drops the conversation id, so the next prompt starts a new conversation.</summary>
    public Task NewSessionAsync(CancellationToken ct = default)
    {
        Train.ClearHistory();
        return Task.CompletedTask;
    }

    public bool UndoLast() => Train.UndoLast();

    /// <summary>This client has no session restore coordinator, so there is never anything to restore.</summary>
    public Task<SessionRestoreResult?> RestoreSessionAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<SessionRestoreResult?>(null);

    public void Dispose() => mind.CloseTrain(Train);
}
