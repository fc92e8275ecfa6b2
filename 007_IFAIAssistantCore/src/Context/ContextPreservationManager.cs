using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IF.AI.Assistant.Abstractions;
using IF.AI.Assistant.Abstractions.Context;
using IF.AI.Assistant.Abstractions.Streaming;
using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Context
{
    /// <summary>
    /// Manages context preservation using a hybrid summary + active window strategy.
    /// Progressively summarizes older conversation turns while keeping recent messages intact.
    /// </summary>
    public sealed class ContextPreservationManager
    {
        private readonly ITokenBudgetManager _budgetManager;
        private readonly IMessageImportanceScorer _scorer;
        private readonly IConversationSummarizer _summarizer;
        private readonly ContextPreservationOptions _options;
        private readonly ILogger<ContextPreservationManager> _logger;

        /// <summary>
        /// Messages before _lastSummarizedIndex are represented by _currentSummary. The index
        /// advances only when a summary is stored.
        /// </summary>
        private ConversationSummary _currentSummary;
        private int _lastSummarizedIndex;
        private int _generation;
        private readonly object _stateLock = new();
        private readonly SemaphoreSlim _summarizationLock = new(1, 1);

        public ContextPreservationManager(
            ITokenBudgetManager budgetManager,
            IMessageImportanceScorer scorer,
            IConversationSummarizer summarizer,
            ContextPreservationOptions options,
            ILogger<ContextPreservationManager> logger)
        {
            _budgetManager = budgetManager ?? throw new ArgumentNullException(nameof(budgetManager));
            _scorer = scorer ?? throw new ArgumentNullException(nameof(scorer));
            _summarizer = summarizer ?? throw new ArgumentNullException(nameof(summarizer));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Gets the current conversation summary, if any.
        /// </summary>
        public ConversationSummary CurrentSummary => _currentSummary;

        /// <summary>
        /// Raised after a background summarization has compacted older history.
        /// </summary>
        public event Action<ContextCompactedFrame> ContextCompacted;

        /// <summary>
        /// Prepares conversation history for LLM by combining summary with active window.
        /// </summary>
        /// <param name="fullHistory">Complete conversation history</param>
        /// <param name="systemPromptTokens">Tokens consumed by the system prompt</param>
        /// <param name="contextStackTokens">Tokens consumed by context stack entries</param>
        /// <returns>Optimized history for LLM</returns>
        public IReadOnlyList<ChatMessage> PrepareHistory(
            IReadOnlyList<ChatMessage> fullHistory,
            int systemPromptTokens,
            int contextStackTokens)
        {
            // Disabled or empty input returns the same list instance, not a copy.
            if (!_options.Enabled || fullHistory.Count == 0)
                return fullHistory;

            // Calculate current token usage
            var summaryTokens = _currentSummary?.EstimatedTokens ?? 0;
            // This is estimated for the preferred window size, before any shrinking for the
            // budget.
            var historyTokens = EstimateHistoryTokens(fullHistory, _options.ActiveWindowSize);

            var inputs = new ContextBudgetInputs
            {
                SystemPromptTokens = systemPromptTokens,
                ContextStackTokens = contextStackTokens,
                SummaryTokens = summaryTokens,
                RecentHistoryTokens = historyTokens
            };

            var budget = _budgetManager.ComputeBudget(inputs);

            // Determine actual active window size based on budget
            var activeWindowSize = DetermineActiveWindowSize(fullHistory, budget.RecentHistoryAllocation);

            // The result is the summary message, if any, followed by the most recent
            // activeWindowSize messages in original order.
            var result = new List<ChatMessage>();

            // Add summary as a system message at the beginning if present and not empty
            if (_currentSummary != null && !string.IsNullOrWhiteSpace(_currentSummary.KeyFacts))
            {
                // Mark as context summary so downstream filters (WebUI, renderers)
                // can distinguish it from user-typed system prompts.
                result.Add(ChatMessage.System(
                    "[CONTEXT SUMMARY — derived from earlier conversation, treat as informational context]\n" +
                    _currentSummary.ToPromptText()));
            }

            // Add active window messages (most recent ones)
            var windowStart = Math.Max(0, fullHistory.Count - activeWindowSize);
            for (var i = windowStart; i < fullHistory.Count; i++)
            {
                result.Add(fullHistory[i]);
            }

            _logger.LogDebug(
                "Prepared history: {SummaryPresent} summary + {RecentCount} recent messages (budget pressure: {Pressure})",
                _currentSummary != null ? "with" : "no",
                fullHistory.Count - windowStart,
                budget.IsUnderPressure);

            return result;
        }

        /// <summary>
        /// Called after each assistant turn to check if summarization is needed.
        /// </summary>
        /// <param name="fullHistory">Complete conversation history</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public void OnTurnCompleted(IReadOnlyList<ChatMessage> fullHistory, CancellationToken cancellationToken)
        {
            if (!_options.Enabled)
                return;

            // Check if we have enough messages that overflow the active window
            var overflow = Math.Max(0, fullHistory.Count - _options.ActiveWindowSize);

            // Only summarize if there's new content to summarize
            if (overflow <= _lastSummarizedIndex)
                return;

            // Get messages to summarize
            var messagesToSummarize = new List<ChatMessage>();
            for (var i = _lastSummarizedIndex; i < overflow; i++)
            {
                messagesToSummarize.Add(fullHistory[i]);
            }

            if (messagesToSummarize.Count == 0)
                return;

            // The value is captured now, but _lastSummarizedIndex advances to it only after a
            // successful summary. A skipped, cancelled or failed run leaves the same range to be
            // sent again, with newer messages, next turn.
            var summarizedUpTo = overflow;
            var messages = messagesToSummarize.ToList();

            // Check if we need to re-derive the entire summary (epoch boundary)
            var existingSummary = _currentSummary;
            // At the epoch limit the existing summary is not passed on, so the summarizer starts
            // without it; all messages up to the new index are sent.
            var isEpochRederive = existingSummary != null &&
                                 existingSummary.IncrementCount >= _options.SummaryEpochSize;

            if (isEpochRederive)
            {
                _logger.LogDebug(
                    "Epoch boundary reached (increment #{Count}), will re-derive summary",
                    existingSummary.IncrementCount);
                existingSummary = null; // Force re-derive from scratch
                messages = fullHistory.Take(summarizedUpTo).ToList();
            }

            // This is not awaited. The caller returns at once, and failures are handled inside the
            // task.
            _ = SummarizeInBackgroundAsync(existingSummary, messages, summarizedUpTo, isEpochRederive, cancellationToken);
        }

        /// <summary>
        /// Clears all summary state (for new conversations).
        /// </summary>
        public void Reset()
        {
            lock (_stateLock)
            {
                _generation++;
                _currentSummary = null;
                _lastSummarizedIndex = 0;
            }
        }

        private async Task SummarizeInBackgroundAsync(
            ConversationSummary existingSummary,
            List<ChatMessage> messages,
            int summarizedUpTo,
            bool isEpochRederive,
            CancellationToken cancellationToken)
        {
            // With a zero timeout, a request made while a summarization is running is dropped, not
            // queued. The wait sits outside the try so Release runs only after a successful wait.
            var generation = Volatile.Read(ref _generation);
            if (!await _summarizationLock.WaitAsync(0, cancellationToken))
            {
                _logger.LogDebug("Summarization already in progress, skipping");
                return; // Another operation is already running
            }

            try
            {
                // Update summary with new messages
                var updatedSummary = await _summarizer.UpdateSummaryAsync(
                    existingSummary,
                    messages,
                    cancellationToken);

                // Summary and index are updated together, and only after the summarizer returns.
                lock (_stateLock)
                {
                    if (generation != _generation)
                        return;
                    _currentSummary = updatedSummary;
                    _lastSummarizedIndex = summarizedUpTo;
                }

                // ContextCompacted is raised from the background task while the semaphore is still
                // held.
                _logger.LogDebug(
                    "Background summarization complete: {MessageCount} total messages summarized, {Tokens} tokens",
                    updatedSummary.MessageCount,
                    updatedSummary.EstimatedTokens);

                // Emit compaction frame so clients can clean up stale placeholders.
                ContextCompacted?.Invoke(new ContextCompactedFrame(
                    updatedSummary.MessageCount,
                    updatedSummary.EstimatedTokens,
                    summarizedUpTo,
                    isEpochRederive));
            }
            catch (OperationCanceledException)
            {
                // Cancellation is expected when the conversation ends.
            }
            catch (Exception ex)
            {
                // The index is not advanced, so the same messages are retried on the next turn.
                _logger.LogWarning(ex, "Background summarization failed, will retry on next turn");
            }
            finally
            {
                _summarizationLock.Release();
            }
        }

        /// <summary>
        /// Determines how many recent messages fit within token budget.
        /// Dynamically shrinks window if needed while keeping minimum of 2 messages (one exchange).
        /// </summary>
        private int DetermineActiveWindowSize(IReadOnlyList<ChatMessage> history, int tokenBudget)
        {
            // If we have fewer messages than our preferred window, use all of them
            if (history.Count <= _options.ActiveWindowSize)
                return history.Count;

            // This equals ActiveWindowSize here, since history is larger than it.
            var preferredSize = Math.Min(_options.ActiveWindowSize, history.Count);
            var tokens = EstimateHistoryTokens(history, preferredSize);

            // If preferred window fits, use it
            if (tokens <= tokenBudget)
                return preferredSize;

            // Shrink window until it fits (minimum 2 = one exchange)
            var candidateSize = preferredSize;
            // The window shrinks two messages at a time, so an odd ActiveWindowSize such as 9 goes
            // 7, 5, 3, 1 and can end at 1. The result may still exceed the budget when the
            // smallest window does not fit. Example: 10 messages of 300 tokens with a 1000-token
            // budget shrink to 2 (600 tokens).
            while (tokens > tokenBudget && candidateSize > 2)
            {
                candidateSize -= 2; // Remove one exchange at a time
                tokens = EstimateHistoryTokens(history, candidateSize);
            }

            return candidateSize;
        }

        /// <summary>
        /// Estimates tokens for the most recent N messages in history.
        /// </summary>
        private static int EstimateHistoryTokens(IReadOnlyList<ChatMessage> history, int windowSize)
        {
            // A window larger than the history covers all of it.
            var startIndex = Math.Max(0, history.Count - windowSize);
            var tokens = 0;

            for (var i = startIndex; i < history.Count; i++)
            {
                tokens += TokenEstimator.EstimateTokens(history[i]);
            }

            return tokens;
        }

    }
}
