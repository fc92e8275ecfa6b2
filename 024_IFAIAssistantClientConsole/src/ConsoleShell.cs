/*
 * Runs an interactive console session for an IAssistant. A background task copies console lines
 * into an unbounded channel, and recognized speech, either directly or after the conversation
 * state machine completes an utterance, is written to the same channel; the prompt loop and the
 * approval and consent questions all read from it, so whichever is waiting gets the next input,
 * and a null item marks the end of input. Lines are handled as commands by
 * AssistantCommandHandler, except /context, which is answered here; other lines go to ChatAsync,
 * which streams the answer to the console and to a speech channel, then records the exchange in
 * the session. Recording holds a semaphore that is also handed to the command handler, and a
 * spinner runs from a request until the first chunk or a tool call.
 */
using System.Text;
using System.Threading.Channels;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Consent;
using IF.AI.Assistant.Abstractions.Roles;
using IF.AI.Assistant.Abstractions.Session;
using IF.AI.Assistant.Abstractions.Speech;
using IF.AI.Assistant.Abstractions.Tools;
using IF.AI.Assistant.Core;
using IF.AI.Assistant.Core.Commands;
using IF.AI.Assistant.Core.Conversation;
using IF.AI.Assistant.Core.Speech;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Client.Console;

/// <summary>
/// The console front end of one train: reads lines from <see cref="System.Console.In"/> (and, with
/// speech to text, what the user says), runs commands through <see cref="AssistantCommandHandler"/>,
/// streams answers to <see cref="System.Console.Out"/>, speaks them when voice is on, and records each
/// exchange in the session. Tool approvals and consent are asked on the console and answered by the
/// next input. Failures are printed, never thrown.
/// </summary>
public sealed class ConsoleShell : ISpeechControl, IApprovalPresenter, IConsentBroker
{
    private readonly IAssistant _assistant;
    private readonly ConsoleShellOptions _options;
    private readonly ISpeechToText? _speechToText;
    private readonly ITextToSpeech? _textToSpeech;
    private readonly StreamingSpeechSynthesizer? _synthesizer;
    private readonly IHatRack? _hatRack;
    private readonly ISessionManager? _sessionManager;
    private readonly AssistantCommandHandler _commands;
    /// <summary>
    /// One permit; the same semaphore is passed to the command handler, and RecordAsync holds it
    /// while it rebinds and appends the session.
    /// </summary>
    private readonly SemaphoreSlim _conversationGate = new(1, 1);
    /// <summary>
    /// Exists only with speech to text and the natural conversation flow option; it collects
    /// recognized text and raises UtteranceComplete, which feeds Heard.
    /// </summary>
    private readonly ConversationStateMachine? _flow;

    /// <summary>Typed lines and recognized utterances, in the order they arrive; null ends the input.</summary>
    private readonly Channel<string?> _input = Channel.CreateUnbounded<string?>();
    /// <summary>
    /// Replaced on each StartSpinner and swapped out atomically in StopSpinner.
    /// </summary>
    private CancellationTokenSource? _spinner;
    private Task _spinnerTask = Task.CompletedTask;
    /// <summary>
    /// Volatile because it is read in the recognition callback as well as on the prompt path.
    /// </summary>
    private volatile bool _isMuted;

    public ConsoleShell(
        IAssistant assistant,
        ConsoleShellOptions options,
        ISpeechToText? speechToText = null,
        ITextToSpeech? textToSpeech = null,
        IAudioPlayer? audioPlayer = null,
        ILogger<StreamingSpeechSynthesizer>? speechLogger = null,
        IHatRack? hatRack = null,
        ISessionManager? sessionManager = null)
    {
        _assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
        // A null options object falls back to the defaults.
        _options = options ?? new ConsoleShellOptions();
        _speechToText = speechToText;
        _textToSpeech = textToSpeech;
        _hatRack = hatRack;
        _sessionManager = sessionManager;
        if (textToSpeech != null)
        {
            // Speech output is only possible when a text-to-speech service was given; without one
            // ChatAsync never opens a speech channel.
            _synthesizer = new StreamingSpeechSynthesizer(textToSpeech, audioPlayer, _options.VoiceChunkingOptions, speechLogger);
        }
        if (speechToText != null && _options.UseNaturalConversationFlow)
        {
            _flow = new ConversationStateMachine(_options.ConversationFlowOptions);
            _flow.UtteranceComplete += Heard;
        }
        // Voice starts on when a voice service is there, so "/mute" and "/voice off" have something to turn off.
        _isMuted = !IsVoiceAvailable;
        // The shell itself is handed to the handler, together with the semaphore that RecordAsync
        // also takes.
        _commands = new AssistantCommandHandler(assistant, this, hatRack, sessionManager, _conversationGate);
        _commands.OnError += message => System.Console.WriteLine($"Error: {message}");
        // Erases the spinner before printing the tool line, so spinner characters never mix into
        // it.
        _assistant.ToolExecuting += (_, e) =>
        {
            StopSpinner();
            System.Console.WriteLine($"[tool: {e.ToolName}]");
        };
    }

    public bool IsMuted => _isMuted;

    public bool IsSpeaking => _synthesizer?.IsSpeaking ?? false;

    public bool IsVoiceAvailable => _textToSpeech != null || _speechToText != null;

    public void Mute()
    {
        _isMuted = true;
        StopSpeaking();
    }

    public void Unmute() => _isMuted = false;

    /// <summary>
    /// Not awaited; the stop runs in the background and a missing synthesizer makes this a no-op.
    /// </summary>
    public void StopSpeaking() => _ = _synthesizer?.StopAsync();

    /// <summary>
    /// Only the first letter of the answer counts: "Always" gives 'a' and approves for the session,
    /// while any other letter, an empty line or the end of input denies.
    /// </summary>
    public async Task<ApprovalOutcome> RequestAsync(ApprovalRequest request, CancellationToken cancellationToken = default) =>
        await AskAsync($"Allow {request.ToolName} ({request.Risk} risk): {request.ParameterSummary}? [y]es / [n]o / [a]lways this session / [s]top", cancellationToken) switch
        {
            'y' => new(ApprovalDecision.Approve),
            'a' => new(ApprovalDecision.Approve, RememberForSession: true),
            's' => new(ApprovalDecision.DenyAndStop),
            _ => new(ApprovalDecision.Deny),
        };

    /// <summary>
    /// Anything but an answer starting with 'y' denies without remembering; an allow is granted for
    /// the session or for the user, depending on the request's TTL hint.
    /// </summary>
    public async Task<ConsentDecision> RequestConsentAsync(ConsentRequest request, CancellationToken cancellationToken = default) =>
        await AskAsync($"{request.Purpose}{Environment.NewLine}  {request.PayloadPreview}{Environment.NewLine}Allow? [y]es / [n]o", cancellationToken) == 'y'
            ? new ConsentDecision { Outcome = ConsentOutcome.Allow, GrantScope = request.TtlHint.IsSession ? ConsentGrantScope.Session : ConsentGrantScope.PersonalUser }
            : ConsentDecision.DenySkip(remember: false);

    /// <summary>Prints a question and returns the first letter of the next input (typed or spoken); the end of the input stays for the prompt loop.</summary>
    private async Task<char?> AskAsync(string question, CancellationToken cancellationToken)
    {
        StopSpinner();
        System.Console.Write(question + " ");
        // The prompt loop is busy awaiting the chat or command that raised this question, so this
        // read gets the next line or utterance.
        var answer = await _input.Reader.ReadAsync(cancellationToken);
        if (answer == null)
        {
            // Puts the end marker back so the prompt loop also sees the end of input and stops.
            _input.Writer.TryWrite(null);
        }
        // An empty answer yields '\0', which every caller treats as a no.
        return answer?.Trim().ToLowerInvariant().FirstOrDefault();
    }

    /// <summary>Runs the prompt loop until quit/exit/goodbye, the end of the input or cancellation.</summary>
    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        System.Console.WriteLine(_options.Title);
        System.Console.WriteLine(string.IsNullOrEmpty(_options.HelpText) ? _commands.GetCommandHelp() : _options.HelpText);
        // Not awaited; the task ends at the end of standard input after writing the null end
        // marker.
        _ = Task.Run(() =>
        {
            for (string? line; (line = System.Console.In.ReadLine()) != null;)
            {
                _input.Writer.TryWrite(line);
            }
            _input.Writer.TryWrite(null);
        });
        Timer? turnTimer = null;
        try
        {
            // A failure here or in starting recognition is printed and the prompt loop still runs.
            await _commands.RestoreHatStateAsync(cancellationToken);
            if (_speechToText != null)
            {
                await _speechToText.StartContinuousRecognitionAsync(OnRecognized, cancellationToken);
                // Polls the state machine every 250 ms so it can decide when the user's turn is
                // over; there is no timer without it.
                turnTimer = _flow == null ? null : new Timer(_ => _flow.CheckForTurnCompletion(), null, 250, 250);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            System.Console.WriteLine($"Error: {ex.Message}");
        }

        try
        {
            while (true)
            {
                System.Console.Write(_options.Prompt);
                // Null is the end-of-input marker; the text is trimmed, so a line of spaces is
                // skipped as empty.
                var input = (await _input.Reader.ReadAsync(cancellationToken))?.Trim();
                if (input == null)
                {
                    break;
                }
                if (input.Length == 0)
                {
                    continue;
                }

                // /context is left to the shell (see CommandResult.SessionCommand).
                var result = input.Equals("/context", StringComparison.OrdinalIgnoreCase)
                    ? CommandResult.AsyncSession(DescribeContextAsync)
                    : _commands.TryHandleCommand(input);
                if (result.ShouldExit)
                {
                    break;
                }
                if (result.IsCommand)
                {
                    await RunCommandAsync(result, cancellationToken);
                }
                else if (input.StartsWith('/'))
                {
                    // Any other slash line is never sent to the assistant.
                    System.Console.WriteLine($"Unknown command: {input}. Commands: {_commands.GetCommandHelp()}, /context");
                }
                else
                {
                    await ChatAsync(input, null, cancellationToken);
                }
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            System.Console.WriteLine();
        }
        finally
        {
            // Runs on every exit path: stops the turn timer, any speech and recognition, printing
            // a stop failure instead of throwing it.
            turnTimer?.Dispose();
            StopSpeaking();
            if (_speechToText != null)
            {
                try { await _speechToText.StopContinuousRecognitionAsync(); }
                catch (Exception ex) { System.Console.WriteLine($"Error: {ex.Message}"); }
            }
        }
        System.Console.WriteLine(_options.GoodbyeMessage);
    }

    private async Task RunCommandAsync(CommandResult result, CancellationToken cancellationToken)
    {
        // Checked in order: a session command, then an image, then paste, then a plain message; a
        // result with none of these prints nothing.
        if (result.SessionCommand != null)
        {
            try
            {
                System.Console.WriteLine(await result.SessionCommand(cancellationToken));
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                System.Console.WriteLine($"Error: {ex.Message}");
            }
        }
        else if (result.ImagePath != null)
        {
            if (!File.Exists(result.ImagePath))
            {
                System.Console.WriteLine($"Image not found: {result.ImagePath}");
                return;
            }
            var prompt = result.ImagePrompt ?? "Describe this image.";
            // The image is sent as two parts, the prompt text then the image read from the file,
            // and the text alone is what gets recorded.
            await ChatAsync(prompt, [new TextContent(prompt), await ImageContent.FromFileAsync(result.ImagePath, cancellationToken)], cancellationToken);
        }
        else if (result.IsPasteCommand)
        {
            // This console has no clipboard access, so there is never an image to paste.
            System.Console.WriteLine("No image found on the clipboard.");
        }
        else if (result.Message != null)
        {
            System.Console.WriteLine(result.Message);
        }
    }

    /// <summary>
    /// Streams one answer to the console (and to the speech synthesizer when voice is on), then records
    /// the exchange. A spinner (and the thinking sound) runs until the first chunk.
    /// </summary>
    private async Task ChatAsync(string prompt, IReadOnlyList<ContentPart>? parts, CancellationToken cancellationToken)
    {
        // A speech channel is opened only if a synthesizer exists and voice is not muted when the
        // answer starts.
        var speech = _synthesizer != null && !_isMuted ? Channel.CreateUnbounded<string>() : null;
        // Speaking starts before any chunk arrives and reads the channel as chunks are written, so
        // speech follows the text.
        var speaking = speech == null ? Task.CompletedTask : SpeakAsync(speech.Reader.ReadAllAsync(cancellationToken), cancellationToken);
        if (speech != null && !string.IsNullOrEmpty(_options.ThinkingSound))
        {
            // The thinking sound is not awaited; it is stopped when the first chunk arrives.
            _ = _textToSpeech!.SpeakAsync(_options.ThinkingSound, cancellationToken);
        }
        StartSpinner();
        var answer = new StringBuilder();
        try
        {
            var stream = parts == null
                ? _assistant.ProcessStreamingAsync(prompt, cancellationToken)
                : _assistant.ProcessStreamingAsync(parts, cancellationToken);
            await foreach (var chunk in stream)
            {
                // An empty builder marks the first chunk, the point where the spinner and the
                // thinking sound stop.
                if (answer.Length == 0)
                {
                    StopSpinner();
                    if (speech != null && !string.IsNullOrEmpty(_options.ThinkingSound))
                    {
                        await _textToSpeech!.StopSpeakingAsync();
                    }
                }
                answer.Append(chunk);
                System.Console.Write(chunk);
                speech?.Writer.TryWrite(chunk);
            }
            System.Console.WriteLine();
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            StopSpinner();
            System.Console.WriteLine($"Error: {ex.Message}");
            return;
        }
        finally
        {
            StopSpinner();
            // Completing the channel ends SpeakAsync once the queued text is spoken; then the flow
            // is told processing is done, the speech is awaited, and only after that is the flow
            // told speaking finished.
            speech?.Writer.TryComplete();
            _flow?.OnProcessingComplete();
            await speaking;
            _flow?.OnAssistantSpeakingFinished();
        }
        // Reached only when the stream finished without an exception.
        await RecordAsync(prompt, answer.ToString());
    }

    private async Task SpeakAsync(IAsyncEnumerable<string> text, CancellationToken cancellationToken)
    {
        try
        {
            await _synthesizer!.SpeakStreamingAsync(text, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Voice failures are printed and cancellation is ignored, so speech problems never end
            // the chat.
            System.Console.WriteLine($"Voice error: {ex.Message}");
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>Appends the exchange to the session of the train's conversation, starting one when it changed.</summary>
    private async Task RecordAsync(string prompt, string answer)
    {
        if (_sessionManager == null)
        {
            return;
        }
        // Waited without a cancellation token, so a started save always runs to its end.
        await _conversationGate.WaitAsync();
        try
        {
            // Rebinds to the assistant's current conversation first, so the exchange lands in a
            // session that belongs to it.
            await SessionRebind.ToCurrentConversationAsync(_assistant, _sessionManager);
            var target = await _sessionManager.BeginTurnAsync();
            await _sessionManager.AppendExchangeAsync(
                target,
                new SessionMessage { Role = "user", Content = prompt },
                new SessionMessage { Role = "assistant", Content = answer });
        }
        catch (Exception ex)
        {
            // A failed save is printed and the loop goes on.
            System.Console.WriteLine($"Error: the exchange was not saved: {ex.Message}");
        }
        finally
        {
            _conversationGate.Release();
        }
    }

    private Task<string> DescribeContextAsync(CancellationToken cancellationToken)
    {
        var history = _assistant.History;
        // An estimate: the sum of TokenEstimator's value per history message.
        var tokens = history.Sum(m => TokenEstimator.EstimateTokens(m));
        // Shows "current-hat" with the hat's id when a hat rack has a current hat, otherwise
        // "none".
        var scopes = _hatRack?.CurrentHat is { } hat ? $"current-hat ({hat.Id})" : "none";
        return Task.FromResult($"History: {history.Count} messages, about {tokens} tokens. Active context scopes: {scopes}.");
    }

    /// <summary>Recognized speech: the user talking stops the assistant's speech (barge-in), then becomes input.</summary>
    private void OnRecognized(SpeechRecognitionResult result)
    {
        // Muted or failed recognitions are dropped even though recognition keeps running.
        if (_isMuted || !result.IsSuccess || string.IsNullOrWhiteSpace(result.Text))
        {
            return;
        }
        // The user talking stops the assistant's speech before the new text is handled.
        if (IsSpeaking)
        {
            StopSpeaking();
        }
        if (_flow != null)
        {
            _flow.OnSpeechRecognized(result.Text);
        }
        else
        {
            Heard(result.Text);
        }
    }

    private void Heard(string text)
    {
        // Echoes the utterance so it shows like a typed line, then queues it as input.
        System.Console.WriteLine(text);
        _input.Writer.TryWrite(text);
    }

    private void StartSpinner()
    {
        // No spinner when it is turned off or when output is redirected, where backspaces would
        // end up in the output.
        if (!_options.ShowProgressIndicator || System.Console.IsOutputRedirected)
        {
            return;
        }
        var cts = _spinner = new CancellationTokenSource();
        _spinnerTask = Task.Run(async () =>
        {
            try
            {
                for (var i = 0; ; i++)
                {
                    // Cycles through four characters, each erased with a backspace after 100 ms;
                    // for example, i = 5 shows '/'.
                    System.Console.Write("|/-\\"[i % 4]);
                    await Task.Delay(100, cts.Token);
                    System.Console.Write('\b');
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation erases the last character with backspace, space and backspace.
                System.Console.Write("\b \b");
            }
        });
    }

    /// <summary>Stops the spinner and waits until it has erased itself, so the next write starts clean.</summary>
    private void StopSpinner()
    {
        // The exchange clears the field, so a second call finds null and cancels nothing.
        Interlocked.Exchange(ref _spinner, null)?.Cancel();
        // Blocks until the spinner has erased itself; when no spinner ran, the task is already
        // complete and this returns at once.
        _spinnerTask.Wait();
    }
}
