using System;
using IF.AI.Assistant.Abstractions.Speech;

namespace IF.AI.Assistant.Core.Conversation
{
    /// <summary>
    /// State machine for conversation flow management.
    /// Coordinates turn detection, utterance accumulation, and AI response timing.
    /// </summary>
    public sealed class ConversationStateMachine
    {
        /// <summary>
        /// State, timestamps and transitions change only under this lock. StateChanged and
        /// UtteranceComplete are raised while it is held, so handlers run under it, and calls back
        /// into this instance from the same thread re-enter it.
        /// </summary>
        private readonly object _lock = new();
        private readonly ConversationFlowOptions _options;
        private readonly UtteranceAccumulator _accumulator;
        private readonly HybridTurnDetector _turnDetector;

        private ConversationState _state;
        private DateTime _lastStateChange;
        private DateTime _lastSpeechTime;

        /// <summary>
        /// Event fired when state changes.
        /// </summary>
        public event Action<ConversationState, ConversationState> StateChanged;

        /// <summary>
        /// Event fired when an utterance is complete and ready for processing.
        /// </summary>
        public event Action<string> UtteranceComplete;

        public ConversationState State
        {
            get
            {
                lock (_lock)
                {
                    return _state;
                }
            }
        }

        /// <summary>
        /// This reads the accumulator under the accumulator's own lock, not _lock, so the text can
        /// change between this read and a state check.
        /// </summary>
        public string CurrentUtterance => _accumulator.GetFullUtterance();

        public bool HasPendingUtterance => _accumulator.HasContent;

        public ConversationStateMachine(ConversationFlowOptions options = null)
        {
            _options = options ?? new ConversationFlowOptions();
            _accumulator = new UtteranceAccumulator(_options);
            _turnDetector = new HybridTurnDetector(_options);
            _lastStateChange = DateTime.UtcNow;
            _lastSpeechTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Called when speech is recognized (partial or final).
        /// </summary>
        public void OnSpeechRecognized(string text, bool isFinal = true)
        {
            lock (_lock)
            {
                // Partial results also refresh the speech time, so they postpone turn completion
                // even though only final text is accumulated.
                _lastSpeechTime = DateTime.UtcNow;

                if (isFinal && !string.IsNullOrWhiteSpace(text))
                {
                    _accumulator.AddSegment(text, isFinal);
                }

                // State transitions based on speech
                switch (_state)
                {
                    // Listening, Processing and Interrupted are left unchanged. Final text heard
                    // during Processing is still added and becomes part of the next turn.
                    case ConversationState.Idle:
                        TransitionTo(ConversationState.Listening);
                        break;

                    case ConversationState.WaitingForMore:
                        // User continued speaking, go back to listening
                        TransitionTo(ConversationState.Listening);
                        break;

                    case ConversationState.Speaking:
                        // User interrupted
                        TransitionTo(ConversationState.Interrupted);
                        // Passing through Interrupted makes StateChanged fire twice:
                        // Speaking to Interrupted, then Interrupted to Listening.
                        TransitionTo(ConversationState.Listening);
                        break;
                }
            }
        }

        /// <summary>
        /// Check for turn completion.
        /// Called periodically or on VAD silence events.
        /// </summary>
        /// <returns>True if turn is complete and utterance was processed.</returns>
        public bool CheckForTurnCompletion()
        {
            lock (_lock)
            {
                if (_state != ConversationState.Listening && _state != ConversationState.WaitingForMore)
                {
                    return false;
                }

                if (!_accumulator.HasContent)
                {
                    return false;
                }

                // Check for max duration (force completion)
                if (_accumulator.IsMaxDurationExceeded)
                {
                    // This is checked before the patience and silence tests, so an utterance that
                    // outlasts MaxUtteranceDuration completes even while speech continues.
                    CompleteCurrentTurn();
                    return true;
                }

                // Calculate silence duration
                var silenceDuration = DateTime.UtcNow - _lastSpeechTime;

                // Must wait minimum patience time since last speech
                if (silenceDuration < _options.MinPatienceAfterSpeech)
                {
                    // The effective minimum wait is the larger of MinPatienceAfterSpeech and the
                    // detector's MinSilenceThreshold.
                    return false;
                }

                // Get current utterance
                var utterance = _accumulator.GetFullUtterance();

                // Evaluate turn completion
                var decision = _turnDetector.Evaluate(utterance, silenceDuration);

                switch (decision)
                {
                    case TurnDecision.Complete:
                        CompleteCurrentTurn();
                        return true;

                    case TurnDecision.MaybeComplete:
                        // Maybe keeps the text. New speech returns to Listening, and a later
                        // Complete or max-silence decision ends the turn.
                        if (_state != ConversationState.WaitingForMore)
                        {
                            TransitionTo(ConversationState.WaitingForMore);
                        }
                        return false;

                    case TurnDecision.StillSpeaking:
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Force completion of current turn (e.g., user clicked submit).
        /// </summary>
        /// <returns>The completed utterance, or null if none.</returns>
        public string ForceCompleteCurrentTurn()
        {
            lock (_lock)
            {
                if (!_accumulator.HasContent)
                {
                    return null;
                }

                // Unlike automatic completion, this does not raise UtteranceComplete; the text is
                // returned instead. It moves to Processing from any state.
                var utterance = _accumulator.GetFullUtterance();
                _accumulator.Clear();
                TransitionTo(ConversationState.Processing);

                return utterance;
            }
        }

        /// <summary>
        /// Called when assistant starts speaking (TTS playing).
        /// </summary>
        public void OnAssistantSpeakingStarted()
        {
            lock (_lock)
            {
                // This is unconditional, so it also leaves Listening or Processing while text is
                // still accumulated.
                TransitionTo(ConversationState.Speaking);
            }
        }

        /// <summary>
        /// Called when assistant finishes speaking.
        /// </summary>
        public void OnAssistantSpeakingFinished()
        {
            lock (_lock)
            {
                if (_state == ConversationState.Speaking)
                {
                    TransitionTo(ConversationState.Idle);
                }
            }
        }

        /// <summary>
        /// Called when AI processing completes.
        /// </summary>
        public void OnProcessingComplete()
        {
            lock (_lock)
            {
                if (_state == ConversationState.Processing)
                {
                    // Assume assistant will speak next
                    TransitionTo(ConversationState.Speaking);
                }
            }
        }

        /// <summary>
        /// Reset to idle state.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _accumulator.Clear();
                TransitionTo(ConversationState.Idle);
            }
        }

        /// <summary>
        /// Gets the time since last speech.
        /// </summary>
        public TimeSpan TimeSinceLastSpeech
        {
            get
            {
                lock (_lock)
                {
                    return DateTime.UtcNow - _lastSpeechTime;
                }
            }
        }

        public HybridTurnDetector TurnDetector => _turnDetector;

        public UtteranceAccumulator Accumulator => _accumulator;

        private void CompleteCurrentTurn()
        {
            var utterance = _accumulator.GetFullUtterance();
            _accumulator.Clear();
            TransitionTo(ConversationState.Processing);

            // This is raised after clearing and entering Processing, so the handler sees an empty
            // accumulator and state Processing.
            UtteranceComplete?.Invoke(utterance);
        }

        private void TransitionTo(ConversationState newState)
        {
            // Same-state calls raise no event and keep _lastStateChange unchanged.
            if (_state == newState)
            {
                return;
            }

            var oldState = _state;
            _state = newState;
            _lastStateChange = DateTime.UtcNow;

            StateChanged?.Invoke(oldState, newState);
        }
    }
}
