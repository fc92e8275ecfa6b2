using System;
using System.Collections.Generic;
using System.Linq;
using IF.AI.Assistant.Abstractions.Speech;

namespace IF.AI.Assistant.Core.Conversation
{
    /// <summary>
    /// Accumulates speech recognition results into a complete utterance.
    /// Handles partial/final results from the STT engine and builds a coherent transcript.
    /// </summary>
    public sealed class UtteranceAccumulator
    {
        /// <summary>
        /// Every member that reads or writes the segments or timestamps takes this lock.
        /// </summary>
        private readonly object _lock = new();
        private readonly List<UtteranceSegment> _segments = new();
        private readonly ConversationFlowOptions _options;

        private DateTime _firstSegmentTime;
        private DateTime _lastSegmentTime;

        public UtteranceAccumulator(ConversationFlowOptions options = null)
        {
            _options = options ?? new ConversationFlowOptions();
        }

        public int SegmentCount
        {
            get
            {
                lock (_lock)
                {
                    return _segments.Count;
                }
            }
        }

        public bool HasContent
        {
            get
            {
                lock (_lock)
                {
                    return _segments.Count > 0;
                }
            }
        }

        /// <summary>
        /// Both durations are zero while empty. The timestamps are reset by Clear and set again by
        /// the next AddSegment.
        /// </summary>
        public TimeSpan TimeSinceLastSegment
        {
            get
            {
                lock (_lock)
                {
                    if (_segments.Count == 0)
                    {
                        return TimeSpan.Zero;
                    }

                    return DateTime.UtcNow - _lastSegmentTime;
                }
            }
        }

        public TimeSpan TotalDuration
        {
            get
            {
                lock (_lock)
                {
                    if (_segments.Count == 0)
                    {
                        return TimeSpan.Zero;
                    }

                    return DateTime.UtcNow - _firstSegmentTime;
                }
            }
        }

        /// <summary>
        /// Adds a new speech segment to the accumulator.
        /// </summary>
        /// <param name="text">The recognized text</param>
        /// <param name="isFinal">Whether this is a final result (vs partial/interim)</param>
        public void AddSegment(string text, bool isFinal = true)
        {
            // Blank text is dropped before locking, and stored text is trimmed.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            lock (_lock)
            {
                var now = DateTime.UtcNow;
                if (_segments.Count == 0)
                {
                    // The first timestamp is set only on an empty list, so TotalDuration measures
                    // from the start of the utterance.
                    _firstSegmentTime = now;
                }
                _lastSegmentTime = now;

                // An interim segment is replaced by the next result for the same phrase, so every
                // stored segment is part of the utterance.
                if (_segments.Count > 0 && !_segments[_segments.Count - 1].IsFinal)
                {
                    _segments.RemoveAt(_segments.Count - 1);
                }
                _segments.Add(new UtteranceSegment(text.Trim(), now, isFinal));
            }
        }

        /// <summary>
        /// Gets the full utterance by joining all segments.
        /// </summary>
        public string GetFullUtterance()
        {
            lock (_lock)
            {
                if (_segments.Count == 0)
                {
                    return string.Empty;
                }

                // Simple join with space - segments are usually already properly spaced
                var segments = new List<string>();
                foreach (var segment in _segments)
                {
                    segments.Add(segment.Text);
                }
                // Segments are trimmed, so joining with one space gives single spaces between them
                // while inner spacing is kept.
                return string.Join(" ", segments);
            }
        }

        /// <summary>
        /// Gets the word count of the full utterance.
        /// </summary>
        public int WordCount
        {
            get
            {
                // The text read and the split are not under one lock, so the count reflects the
                // text at this read only.
                var text = GetFullUtterance();
                if (string.IsNullOrWhiteSpace(text))
                {
                    return 0;
                }

                return text.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length;
            }
        }

        /// <summary>
        /// Gets all segments in chronological order.
        /// </summary>
        public IReadOnlyList<UtteranceSegment> GetSegments()
        {
            lock (_lock)
            {
                // This returns a copy so callers can enumerate without holding the lock.
                return new List<UtteranceSegment>(_segments);
            }
        }

        /// <summary>
        /// Clears all accumulated segments.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _segments.Clear();
                _firstSegmentTime = default;
                _lastSegmentTime = default;
            }
        }

        /// <summary>
        /// Checks if the accumulator has exceeded maximum allowed duration.
        /// </summary>
        public bool IsMaxDurationExceeded
        {
            get
            {
                lock (_lock)
                {
                    if (_segments.Count == 0)
                    {
                        return false;
                    }

                    // TotalDuration takes the same lock again on this thread, which Monitor
                    // allows. Time runs from the first segment to now, so silence after speech
                    // also counts.
                    return TotalDuration > _options.MaxUtteranceDuration;
                }
            }
        }
    }

    /// <summary>
    /// Represents a single speech segment from the recognition engine.
    /// </summary>
    public readonly struct UtteranceSegment
    {
        public string Text { get; }
        public DateTime Timestamp { get; }
        public bool IsFinal { get; }

        public UtteranceSegment(string text, DateTime timestamp, bool isFinal)
        {
            Text = text;
            Timestamp = timestamp;
            IsFinal = isFinal;
        }
    }
}
