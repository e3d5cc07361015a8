namespace PlagueIncAccess.Speech
{
    using System;

    /// <summary>
    /// One announcement waiting in SpeechMgr's queues. Immutable once queued; a coalesced update
    /// replaces the whole entry.
    /// </summary>
    public sealed class QueuedSpeech
    {
        public string Text { get; }
        public SpeechPriority Priority { get; }
        public string CoalesceKey { get; }
        public bool Interrupt { get; }
        public DateTime EnqueuedAt { get; }

        public QueuedSpeech(string text, SpeechPriority priority, string coalesceKey, bool interrupt)
        {
            Text = text;
            Priority = priority;
            CoalesceKey = coalesceKey;
            Interrupt = interrupt;
            EnqueuedAt = DateTime.UtcNow;
        }

        // SpeechMgr holds the dequeued entry as a nullable and reads it through Value.
        public QueuedSpeech Value => this;
    }
}
