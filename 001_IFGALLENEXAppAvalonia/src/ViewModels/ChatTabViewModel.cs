using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IF.GALLENEX.App.Avalonia.ViewModels;

/// <summary>
/// One chat tab: a transcript and a composer. The assistant joins through <see cref="Ask"/>; until it is
/// set, a message is not sent. A failed answer shows its error in the transcript.
/// </summary>
public partial class ChatTabViewModel : ViewModelBase
{
    private CancellationTokenSource? _answer;

    public ChatTabViewModel(string? tabId = null, string title = "New chat")
    {
        TabId = tabId ?? Guid.NewGuid().ToString("N");
        _title = title;
    }

    public string TabId { get; }

    [ObservableProperty]
    private string _title;

    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private string _draft = "";

    public ObservableCollection<string> Transcript { get; } = new();

    /// <summary>Streams the answer to a message (the seam where the assistant's conversation joins).</summary>
    public Func<string, CancellationToken, IAsyncEnumerable<string>>? Ask { get; set; }

    /// <summary>The train of the mind this tab talks to, once the first message has built it.</summary>
    public AvaloniaShell? Shell { get; set; }

    [RelayCommand]
    private async Task Send()
    {
        if (Ask is null || string.IsNullOrWhiteSpace(Draft)) return;
        var message = Draft;
        Draft = "";
        Transcript.Add(message);
        Transcript.Add("");
        var line = Transcript.Count - 1;
        using var answer = _answer = new CancellationTokenSource();
        try
        {
            await foreach (var chunk in Ask(message, answer.Token).WithCancellation(answer.Token))
                Transcript[line] += chunk;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Transcript[line] += ex.Message; }
        finally { _answer = null; }
    }

    /// <summary>Stops the running answer.</summary>
    [RelayCommand]
    private void Cancel() => _answer?.Cancel();
}
