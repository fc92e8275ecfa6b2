using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Context;
using IF.AI.Assistant.Abstractions.Roles;
using IF.AI.Assistant.Abstractions.Session;
using IF.AI.Assistant.Abstractions.Speech;

namespace IF.AI.Assistant.Core.Commands
{
    /// <summary>
    /// Handles assistant commands like /clear, quit/exit.
    /// </summary>
    public sealed class AssistantCommandHandler
    {
        // How long a caller waits to take the main conversation gate
        // before the attempt is abandoned and surfaced as an error.
        private static readonly TimeSpan DefaultConversationGateTimeout = TimeSpan.FromMinutes(2);

        // Test-only override for DefaultConversationGateTimeout. Always null in
        // production, where DefaultConversationGateTimeout is used unchanged.
        internal TimeSpan? ConversationGateTimeoutOverrideForTests;

        private TimeSpan ConversationGateTimeout => ConversationGateTimeoutOverrideForTests ?? DefaultConversationGateTimeout;

        /// <summary>
        /// Waits for the main conversation gate (<see cref="_conversationGate"/>), but
        /// no longer than <see cref="ConversationGateTimeout"/>. Throws
        /// <see cref="TimeoutException"/> when the timeout is reached first, after
        /// reporting it via <see cref="OnError"/>. Cancellation requested by the
        /// caller's token is rethrown unchanged.
        /// </summary>
        private async Task WaitForConversationGateAsync(CancellationToken cancellationToken, string operationName)
        {
            // The linked source cancels on either the caller's token or the timeout, so the catch
            // filter below can tell the two apart by checking only the caller's token.
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCts.CancelAfter(ConversationGateTimeout);
            try
            {
                await _conversationGate.WaitAsync(timeoutCts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                // Reached only when the caller's token is not cancelled, so the cancellation came
                // from the timeout; caller cancellation falls through and propagates as
                // OperationCanceledException.
                var timeout = $"Timed out after {ConversationGateTimeout} waiting for the conversation gate ({operationName}); another conversation-changing operation may be stalled or is not releasing it.";
                OnError?.Invoke(timeout);
                throw new TimeoutException(timeout);
            }
        }

        private readonly IAssistant _assistant;
        private readonly ISpeechControl? _speechControl;
        private readonly IHatRack? _hatRack;
        private readonly ISessionManager? _sessionManager;

        // Serializes conversation-changing operations (/clear's background rebind,
        // /session restore, /session new). May be shared with other callers through
        // the constructor.
        private readonly SemaphoreSlim _conversationGate;

        // The rebind half of the most recent /clear, if it's still running after
        // /clear already returned. Tracked so tests can wait for it to finish.
        internal Task? _pendingClearRebindTask;
        // Event raised when an error occurs (passed to console).
        public event Action<string>? OnError;

        /// <summary>
        /// Creates a new command handler.
        /// </summary>
        /// <param name="assistant">The assistant to control.</param>
        /// <param name="speechControl">Optional voice mute control (speech-to-text mute via /mute, /unmute, /voice).</param>
        /// <param name="hatRack">Optional hat rack for /hat commands.</param>
        /// <param name="sessionManager">Optional session manager for /session commands.</param>
        /// <param name="conversationGate">
        /// Optional shared conversation gate — if omitted, this handler
        /// creates its own private one.
        /// </param>
        public AssistantCommandHandler(IAssistant assistant, ISpeechControl? speechControl = null, IHatRack? hatRack = null, ISessionManager? sessionManager = null, SemaphoreSlim? conversationGate = null)
        {
            _assistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
            _speechControl = speechControl;
            _hatRack = hatRack;
            _sessionManager = sessionManager;
            // A private gate with one slot allows a single conversation-changing operation at a
            // time; a shared gate extends that serialization to every other holder of the same
            // instance.
            _conversationGate = conversationGate ?? new SemaphoreSlim(1, 1);

            if (_hatRack != null)
            {
                // Subscribed for the handler's whole lifetime; nothing here unsubscribes, so the
                // hat rack keeps this handler reachable.
                _hatRack.HatChanged += OnHatChanged;
            }
        }

        /// <summary>
        /// Handles when a hat is worn or removed by setting the hat context.
        /// </summary>
        private void OnHatChanged(IHat? oldHat, IHat? newHat)
        {
            // Remove old hat context
            if (_hatContextScope != null)
            {
                // The old scope's disposal is started but not awaited, so the new scope below can
                // be added before the old one finishes disposing.
                _ = _hatContextScope.DisposeAsync();
                _hatContextScope = null;
            }

            // Add new hat context if wearing a hat
            if (newHat != null)
            {
                // Replaces the stored scope; wearing no hat leaves the field null, so the next
                // change has nothing to dispose.
                _hatContextScope = _assistant.WithContext(HatContextKey, newHat.BehavioralPrompt);
            }
        }

        /// <summary>
        /// Tries to handle input as a command.
        /// </summary>
        /// <param name="input">User input text.</param>
        /// <returns>Command result with status.</returns>
        public CommandResult TryHandleCommand(string input)
        {
            // Null, empty and whitespace-only input never reaches the parsers, which call
            // Substring and StartsWith without null checks.
            if (string.IsNullOrWhiteSpace(input))
            {
                return CommandResult.NotACommand;
            }

            // Check for exit commands
            if (IsExitCommand(input))
            {
                return CommandResult.Exit;
            }

            // Check for clear command
            if (IsClearCommand(input))
            {
                // History is cleared right away; only the session rebind waits for the gate, so
                // the clear can take effect while another conversation-changing operation still
                // holds it.
                _assistant.ClearHistory();

                // Re-point the session manager at the new conversation in the background,
                // so the clear command returns without waiting for the rebind.
                if (_sessionManager != null)
                {
                    // The background task owns the CTS and disposes it when it finishes.
                    var rebindCts = new CancellationTokenSource(ConversationGateTimeout);
                    // The CTS limits the rebind itself to ConversationGateTimeout, counted from
                    // now, so time spent waiting for the gate also uses up the rebind's budget.
                    _pendingClearRebindTask = RebindAfterClearInBackgroundAsync(rebindCts);
                }
                return CommandResult.ClearedHistory("History cleared");
            }

            // Check for image command: /image <path>
            if (TryParseImageCommand(input, out var imagePath, out var imagePrompt))
            {
                return CommandResult.ImageCommand(imagePath!, imagePrompt);
            }

            // Check for paste command: /paste [prompt]
            if (TryParsePasteCommand(input, out var pastePrompt))
            {
                return CommandResult.PasteCommand(pastePrompt);
            }

            // Check for voice commands
            var voiceResult = TryHandleVoiceCommand(input);
            if (voiceResult.IsCommand)
            {
                return voiceResult;
            }

            // Check for hat commands
            var hatResult = TryHandleHatCommand(input);
            if (hatResult.IsCommand)
            {
                return hatResult;
            }

            // Check for session commands
            var sessionResult = TryHandleSessionCommand(input);
            if (sessionResult.IsCommand)
            {
                return sessionResult;
            }

            return CommandResult.NotACommand;
        }

        /// <summary>
        /// Gets available command help text.
        /// </summary>
        public string GetCommandHelp()
        {
            var commands = new List<string>
            {
                "quit/exit",
                "clear",
                "/image <path>",
                "/paste"
            };

            if (_speechControl != null)
            {
                commands.Add("/voice");
                commands.Add("/mute");
                commands.Add("/unmute");
            }

            if (_hatRack != null)
            {
                commands.Add("/hat");
            }

            if (_sessionManager != null)
            {
                commands.Add("/sessions");
            }

            return string.Join(", ", commands);
        }

        /// <summary>
        /// Restores the previously worn hat from persistent storage.
        /// Should be called at startup after the hat rack is available.
        /// </summary>
        public async Task RestoreHatStateAsync(CancellationToken ct = default)
        {
            if (_hatRack != null)
            {
                await _hatRack.RestoreStateAsync(ct);
            }
        }

        private static bool IsExitCommand(string input)
        {
            return input.Equals("quit", StringComparison.OrdinalIgnoreCase) ||
                   input.Equals("exit", StringComparison.OrdinalIgnoreCase) ||
                   input.Equals("goodbye", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsClearCommand(string input)
        {
            return input.Equals("clear", StringComparison.OrdinalIgnoreCase) ||
                   input.Equals("/clear", StringComparison.OrdinalIgnoreCase);
        }

        private static bool TryParseImageCommand(string input, out string? path, out string? prompt)
        {
            path = null;
            prompt = null;

            if (!input.StartsWith("/image", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Six is the length of "/image"; the remainder may still be empty after Trim, in which
            // case the input is not a command and falls through to the other parsers.
            var rest = input.Substring(6).Trim();
            if (string.IsNullOrEmpty(rest))
            {
                return false;
            }

            // Handle quoted paths: /image "path with spaces.png" prompt
            if (rest.StartsWith('"'))
            {
                var endQuote = rest.IndexOf('"', 1);
                // An unterminated quote falls through to the space split below, so the leading
                // quote character stays in the path.
                if (endQuote > 0)
                {
                    path = rest.Substring(1, endQuote - 1);
                    prompt = rest.Substring(endQuote + 1).Trim();
                    if (string.IsNullOrEmpty(prompt)) prompt = null;
                    return true;
                }
            }

            // Handle simple paths: /image path.png optional prompt
            var spaceIndex = rest.IndexOf(' ');
            // With rest already trimmed the first space is never at index zero; "a.png  hi" gives
            // path "a.png" and prompt "hi".
            if (spaceIndex > 0)
            {
                path = rest.Substring(0, spaceIndex);
                prompt = rest.Substring(spaceIndex + 1).Trim();
                if (string.IsNullOrEmpty(prompt)) prompt = null;
            }
            else
            {
                path = rest;
            }

            return true;
        }

        private static bool TryParsePasteCommand(string input, out string? prompt)
        {
            prompt = null;

            if (!input.StartsWith("/paste", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Six is the length of "/paste"; "/paste" alone yields a null prompt, not an empty
            // one.
            var rest = input.Substring(6).Trim();
            prompt = string.IsNullOrEmpty(rest) ? null : rest;

            return true;
        }

        private CommandResult TryHandleVoiceCommand(string input)
        {
            if (_speechControl == null)
            {
                return CommandResult.NotACommand;
            }

            // Handle /mute
            if (input.Equals("/mute", StringComparison.OrdinalIgnoreCase))
            {
                if (_speechControl.IsMuted)
                {
                    return CommandResult.Handled("Voice is already muted");
                }
                _speechControl.Mute();
                return CommandResult.Handled("Voice muted");
            }

            // Handle /unmute
            if (input.Equals("/unmute", StringComparison.OrdinalIgnoreCase))
            {
                // Unmute refuses when voice services are unavailable, but Mute is allowed either
                // way, so muting always works.
                if (!_speechControl.IsVoiceAvailable)
                {
                    return CommandResult.Handled("Voice services not available");
                }
                if (!_speechControl.IsMuted)
                {
                    return CommandResult.Handled("Voice is already unmuted");
                }
                _speechControl.Unmute();
                return CommandResult.Handled("Voice unmuted");
            }

            // Handle /voice [on|off]
            if (input.StartsWith("/voice", StringComparison.OrdinalIgnoreCase))
            {
                // Only the first space splits, so "/voice on extra" yields "on extra" and falls to
                // the toggle branch, as does an unknown word.
                var parts = input.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                var subCommand = parts.Length > 1 ? parts[1].ToLowerInvariant() : null;

                switch (subCommand)
                {
                    case "on":
                        if (!_speechControl.IsVoiceAvailable)
                        {
                            return CommandResult.Handled("Voice services not available");
                        }
                        if (!_speechControl.IsMuted)
                        {
                            return CommandResult.Handled("Voice is already enabled");
                        }
                        _speechControl.Unmute();
                        return CommandResult.Handled("Voice enabled");

                    case "off":
                        if (_speechControl.IsMuted)
                        {
                            return CommandResult.Handled("Voice is already disabled");
                        }
                        _speechControl.Mute();
                        return CommandResult.Handled("Voice disabled");

                    default:
                        if (!_speechControl.IsVoiceAvailable)
                        {
                            return CommandResult.Handled("Voice services not available");
                        }
                        // Toggle
                        if (_speechControl.IsMuted)
                        {
                            _speechControl.Unmute();
                            return CommandResult.Handled("Voice enabled");
                        }
                        _speechControl.Mute();
                        return CommandResult.Handled("Voice disabled");
                }
            }

            return CommandResult.NotACommand;
        }

        // Key stored in agent context for hat behavioral prompt.
        private const string HatContextKey = "current-hat";

        // Context scope holding the current hat's behavioral prompt.
        private IContextScope? _hatContextScope;

        // Hat command handler
        private CommandResult TryHandleHatCommand(string input)
        {
            if (_hatRack == null)
            {
                return CommandResult.NotACommand;
            }

            if (!input.StartsWith("/hat", StringComparison.OrdinalIgnoreCase))
            {
                return CommandResult.NotACommand;
            }

            // The "/hat" prefix also matches "/hats"; with no space the sub-command is null and
            // the status view is shown.
            var parts = input.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var subCommand = parts.Length > 1 ? parts[1].Trim() : null;

            // Just "/hat" - show current status
            if (string.IsNullOrEmpty(subCommand))
            {
                return ShowHatStatus();
            }

            // "/hat off" - remove hat
            if (subCommand.Equals("off", StringComparison.OrdinalIgnoreCase) ||
                subCommand.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                if (_hatRack.CurrentHat == null)
                {
                    return CommandResult.Handled("No hat is currently worn");
                }

                var oldHatName = _hatRack.CurrentHat.DisplayName;
                _hatRack.Wear(null);
                // The save is not awaited, so a failure is not reported here and the command
                // returns before the state is written.
                _ = _hatRack.SaveStateAsync(); // Fire-and-forget
                return CommandResult.Handled($"Removed {oldHatName} hat - back to general assistant mode");
            }

            // "/hat list" - list available hats
            if (subCommand.Equals("list", StringComparison.OrdinalIgnoreCase))
            {
                return ShowHatList();
            }

            // "/hat <id>" or "/hat <name>" - wear a specific hat
            var hatId = subCommand.ToLowerInvariant();
            var hat = _hatRack.AvailableHats.FirstOrDefault(h =>
                h.Id.Equals(hatId, StringComparison.OrdinalIgnoreCase) ||
                h.DisplayName.Equals(subCommand, StringComparison.OrdinalIgnoreCase));

            if (hat == null)
            {
                var available = string.Join(", ", _hatRack.AvailableHats.Select(h => h.Id));
                return CommandResult.Handled($"Hat '{subCommand}' not found. Available: {available}");
            }

            _hatRack.Wear(hat.Id);
            _ = _hatRack.SaveStateAsync(); // Fire-and-forget
            return CommandResult.Handled($"Now wearing: {hat.DisplayName}\n{hat.Description}");
        }

        private CommandResult ShowHatStatus()
        {
            var currentHat = _hatRack!.CurrentHat;
            var availableHats = _hatRack.AvailableHats;

            var sb = new StringBuilder();

            if (currentHat != null)
            {
                sb.AppendLine($"Current hat: {currentHat.DisplayName}");
                sb.AppendLine($"  {currentHat.Description}");
            }
            else
            {
                sb.AppendLine("No hat worn (general assistant mode)");
            }

            sb.AppendLine();
            sb.AppendLine("Available hats:");

            foreach (var hat in availableHats)
            {
                var marker = hat.Id == currentHat?.Id ? " *" : "";
                sb.AppendLine($"  {hat.Id}{marker} - {hat.DisplayName}: {hat.Description}");
            }

            sb.AppendLine();
            sb.AppendLine("Usage: /hat <id>, /hat off, /hat list");

            return CommandResult.Handled(sb.ToString().TrimEnd());
        }

        private CommandResult ShowHatList()
        {
            var availableHats = _hatRack!.AvailableHats;
            var currentHat = _hatRack.CurrentHat;

            var sb = new StringBuilder();
            sb.AppendLine("Available hats:");

            foreach (var hat in availableHats)
            {
                var current = hat.Id == currentHat?.Id ? " (current)" : "";
                sb.AppendLine($"  {hat.Id}{current} - {hat.DisplayName}");
                sb.AppendLine($"    {hat.Description}");
            }

            return CommandResult.Handled(sb.ToString().TrimEnd());
        }

        private CommandResult TryHandleSessionCommand(string input)
        {
            if (_sessionManager == null)
            {
                return CommandResult.NotACommand;
            }

            // /sessions or /session list - List available sessions (can be async)
            if (input.Equals("/sessions", StringComparison.OrdinalIgnoreCase) ||
                input.Equals("/session list", StringComparison.OrdinalIgnoreCase) ||
                input.Equals("/session", StringComparison.OrdinalIgnoreCase))
            {
                // Listing does not take the conversation gate, since it only reads sessions and
                // does not change the conversation.
                return CommandResult.AsyncSession(ListSessionsAsync);
            }

            // /session new - Start fresh session (can be async)
            if (input.Equals("/session new", StringComparison.OrdinalIgnoreCase))
            {
                return CommandResult.AsyncSession(NewSessionAsync);
            }

            // /session restore <index> - Restore session by index (1-based, can be async)
            if (input.StartsWith("/session restore", StringComparison.OrdinalIgnoreCase))
            {
                var parts = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // The index is parsed as given and handed on unchecked; the list shows numbers
                // starting at 1, and range checks are left to the session manager.
                if (parts.Length >= 3 && int.TryParse(parts[2], out var sessionIndex))
                {
                    return CommandResult.AsyncSession(ct => RestoreSessionAsync(sessionIndex, ct));
                }
                return CommandResult.Handled("Usage: /session restore <number>");
            }

            return CommandResult.NotACommand;
        }

        private async Task<string> ListSessionsAsync(CancellationToken ct)
        {
            // The token is not passed on, so a list request cannot be cancelled once started.
            var sessions = await _sessionManager!.ListSessionsAsync();

            if (sessions.Count == 0)
            {
                return "No previous sessions found.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"Sessions ({sessions.Count}):");
            sb.AppendLine();

            for (int i = 0; i < sessions.Count; i++)
            {
                var session = sessions[i];
                // Marks the entry whose file path matches the manager's current session; when no
                // session path is current, nothing is marked.
                var current = _sessionManager.CurrentSessionPath == session.FilePath ? " (current)" : "";
                var preview = session.FirstUserMessage ?? "(empty)";

                sb.AppendLine($"  {i + 1}{current}: {session.CreatedAt:yyyy-MM-dd HH:mm} ({session.MessageCount} msgs)");
                sb.AppendLine($"       \"{preview}\"");
            }

            sb.AppendLine();
            sb.AppendLine("Usage: /session restore <number>, /session new");

            return sb.ToString().TrimEnd();
        }

        // Waits (up to ConversationGateTimeout) for the conversation gate, then rebinds the
        // session manager to the current conversation. If the wait times out, the rebind is
        // abandoned and reported via OnError.
        private async Task RebindAfterClearInBackgroundAsync(CancellationTokenSource ownedCts)
        {
            // The task owns the CTS and disposes it on every path, including the early return
            // after a gate timeout.
            using (ownedCts)
            {
                try
                {
                    // CancellationToken.None is passed, so only the gate timeout can end the wait;
                    // with no caller token, any cancellation during the wait is reported as a
                    // timeout.
                    await WaitForConversationGateAsync(CancellationToken.None, nameof(RebindAfterClearInBackgroundAsync)).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    // The gate was never taken on this path, so it must not be released; the
                    // finally below covers only the path where the wait succeeded.
                    OnError?.Invoke($"{nameof(RebindAfterClearInBackgroundAsync)} did not run: the conversation gate wait timed out, so the session manager was not rebound after clear.");
                    return;
                }

                // Nobody awaits this task, so errors are reported via OnError
                // instead of being propagated.
                try
                {
                    await SessionRebind.ToCurrentConversationAsync(_assistant, _sessionManager!, ownedCts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation here can only come from the owned CTS firing after its
                    // ConversationGateTimeout.
                    OnError?.Invoke($"Timed out after {ConversationGateTimeout} rebinding the session after clear; the conversation id was rotated but the session manager may not be bound to it yet.");
                }
                catch (Exception ex)
                {
                    OnError?.Invoke(ex.Message);
                }
                finally
                {
                    // Released after the rebind has either finished or failed, so a following
                    // restore or new-session command sees a settled binding.
                    _conversationGate.Release();
                }
            }
        }

        private async Task<string> NewSessionAsync(CancellationToken ct)
        {
            // Same serialization as RestoreSessionAsync.
            await WaitForConversationGateAsync(ct, nameof(NewSessionAsync)).ConfigureAwait(false);
            try
            {
                // Clearing and rebinding both happen under the gate, so a background /clear rebind
                // cannot interleave between them.
                _assistant.ClearHistory();
                await SessionRebind.ToCurrentConversationAsync(_assistant, _sessionManager!, ct).ConfigureAwait(false);
            }
            finally
            {
                _conversationGate.Release();
            }

            return "Started new session. History cleared.";
        }

        private async Task<string> RestoreSessionAsync(int index, CancellationToken ct)
        {
            // Serializes the restore against any other conversation-changing command in flight.
            await WaitForConversationGateAsync(ct, nameof(RestoreSessionAsync)).ConfigureAwait(false);
            try
            {
                var messages = await _sessionManager!.RestoreSessionAsync(index, ct);

                // Convert to ChatMessage
                var chatMessages = messages.Count > 0
                    ? messages.Select(sm => sm.Role switch
                    {
                        "user" => ChatMessage.User(sm.Content),
                        "assistant" => ChatMessage.Assistant(sm.Content),
                        "system" => ChatMessage.System(sm.Content),
                        _ => ChatMessage.User(sm.Content)
                    }).ToList()
                    : new List<ChatMessage>();

                // Called even when the session had no messages, which leaves an empty history
                // bound to the manager's current conversation id.
                _assistant.RestoreHistory(chatMessages, _sessionManager.CurrentConversationId);

                if (messages.Count == 0)
                {
                    return $"Session {index} was empty. Started new session.";
                }

                var sb = new StringBuilder();
                sb.AppendLine($"Restored session {index} ({messages.Count} messages).");

                // Show last few messages as preview
                var preview = Math.Min(3, messages.Count);
                sb.AppendLine();
                sb.AppendLine("Recent messages:");
                foreach (var msg in messages.TakeLast(preview))
                {
                    // Every non-user role, system included, is labelled Assistant in the preview.
                    var roleLabel = msg.Role == "user" ? "You" : "Assistant";
                    var content = msg.Content.Length > 60
                        ? msg.Content.Substring(0, 60) + "..."
                        : msg.Content;
                    sb.AppendLine($"  [{roleLabel}]: {content}");
                }

                return sb.ToString().TrimEnd();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the caller sees it; every other failure becomes an
                // "Error:" result string, and the gate is released on both paths.
                throw;
            }
            catch (Exception ex)
            {
                return $"Error: {ex.Message}";
            }
            finally
            {
                _conversationGate.Release();
            }
        }
    }
}
