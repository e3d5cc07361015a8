namespace PlagueIncAccess.Speech
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using PlagueIncAccess.ScreenReader;

    /// <summary>
    /// Speaks queued announcements on one background worker thread. Callers on any thread enqueue
    /// under _lock; only the worker dequeues and calls the reader's Speak, while Cancel may be
    /// called from the enqueuing thread.
    /// </summary>
    public sealed class SpeechMgr : IDisposable
    {
        private readonly PlagueIncAccess.ScreenReader.ScreenReader _reader;
        private readonly LinkedList<QueuedSpeech>[] _queues;
        private readonly Thread _worker;
        private volatile bool _running;
        // LinkedListNode<QueuedSpeech> gives us O(1) removal from the middle
        // (when a coalesced update replaces an older entry).
        private readonly Dictionary<string, LinkedListNode<QueuedSpeech>> _coalesceIndex =
            new(StringComparer.Ordinal);
        private readonly object _lock = new();
        private readonly ManualResetEventSlim _signal = new(false);
        public TimeSpan CoalesceDelay { get; set; } = TimeSpan.FromMilliseconds(80);

        // Stale-ambient threshold. Ambient messages only have value in the
        // moment they arrive; an ambient announcement still queued after this
        // long is dropped instead of spoken.
        public TimeSpan AmbientStaleAfter { get; set; } = TimeSpan.FromMilliseconds(1500);

        public SpeechMgr(PlagueIncAccess.ScreenReader.ScreenReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));

            // Indexed by (int)SpeechPriority, so every priority value must fall in 0..3. Dequeue
            // scans from the highest index down, so a larger value is spoken first.
            var size = 4; // matches enum count
            _queues = new LinkedList<QueuedSpeech>[size];
            for (var i = 0; i < size; i++) _queues[i] = new LinkedList<QueuedSpeech>();

            _running = true;
            _worker = new Thread(WorkerLoop)
            {
                Name = "PlagueIncAccess.SpeechMgr",
                IsBackground = true,
            };
            _worker.Start();
        }

        public void Speak(string text,
                          SpeechPriority priority = SpeechPriority.UI,
                          string coalesceKey = null,
                          bool interrupt = false)
        {
            // Null or empty text is dropped before it can take up a queue slot or a coalesce key.
            if (string.IsNullOrEmpty(text)) return;

            var entry = new QueuedSpeech(text, priority, coalesceKey, interrupt);
            lock (_lock)
            {
                // A key that is already queued has its old entry unlinked and the new text
                // appended. At most one entry per key stays queued, and the newest wins even if
                // its priority differs.
                if (coalesceKey != null && _coalesceIndex.TryGetValue(coalesceKey, out var existing))
                {
                    // Replace in place — move to tail of its priority queue, O(1).
                    existing.List.Remove(existing);
                    var newNode = _queues[(int)priority].AddLast(entry);
                    _coalesceIndex[coalesceKey] = newNode;
                }
                else
                {
                    var newNode = _queues[(int)priority].AddLast(entry);
                    if (coalesceKey != null) _coalesceIndex[coalesceKey] = newNode;
                }

                // Cancel only silences the reader. Lower-priority entries stay queued, and the new
                // entry is spoken only once the worker reaches it.
                if (interrupt || priority == SpeechPriority.Critical)
                {
                    _reader.Cancel();
                }
            }
            // Set outside the lock. The worker's 50 ms timed wait also covers a Set that comes
            // between its Wait and Reset.
            _signal.Set();
        }

        public void FlushBelow(SpeechPriority priority)
        {
            lock (_lock)
            {
                // Clears every priority strictly below the argument. FlushBelow(Gameplay) empties
                // Ambient and UI if those are the lower indices.
                for (var i = 0; i < (int)priority; i++) _queues[i].Clear();
                var stale = new List<string>();
                foreach (var kv in _coalesceIndex)
                {
                    // A cleared node is detached and reports a null List, so its key entry is now
                    // dangling. Removing it keeps Speak from calling Remove on a node no longer in
                    // a list.
                    if (kv.Value.List == null) stale.Add(kv.Key);
                }
                foreach (var k in stale) _coalesceIndex.Remove(k);
                _reader.Cancel();
            }
        }

        public void FlushAll()
        {
            lock (_lock)
            {
                for (var i = 0; i < _queues.Length; i++) _queues[i].Clear();
                _coalesceIndex.Clear();
                _reader.Cancel();
            }
        }

        private void WorkerLoop()
        {
            while (_running)
            {
                QueuedSpeech? next;
                lock (_lock)
                {
                    next = TryDequeueLocked();
                }

                if (next == null)
                {
                    // The 50 ms timeout bounds how long a missed signal or a Dispose can go
                    // unseen.
                    _signal.Wait(50);
                    _signal.Reset();
                    continue;
                }

                var item = next.Value;

                // Coalesce window — let a fresh update with the same key
                // replace this one before we actually speak it. Skip for
                // interrupts (panic feedback must be immediate).
                if (item.CoalesceKey != null && !item.Interrupt && CoalesceDelay > TimeSpan.Zero)
                {
                    // Sleeps without the lock, so Speak can replace this key meanwhile. Dequeue
                    // has usually already removed the index entry, so the check below only sees a
                    // key queued again during the sleep.
                    Thread.Sleep(CoalesceDelay);
                    lock (_lock)
                    {
                        // A different string instance under the same key means a newer update is
                        // queued. This one is skipped and the newer one is spoken when dequeued.
                        // Equal text passed as the same instance counts as unchanged.
                        if (_coalesceIndex.TryGetValue(item.CoalesceKey, out var node) &&
                            !ReferenceEquals(node.Value.Text, item.Text))
                        {
                            continue;
                        }
                        _coalesceIndex.Remove(item.CoalesceKey);
                    }
                }

                // Stale-ambient guard. Only ambient speech gets the
                // staleness check; UI / Gameplay / Critical messages
                // are deliberate enough to always speak.
                if (item.Priority == SpeechPriority.Ambient &&
                    DateTime.UtcNow - item.EnqueuedAt > AmbientStaleAfter)
                {
                    // Age is measured from enqueue time, so the coalesce sleep and any earlier
                    // ambient holds count toward the 1500 ms limit.
                    continue;
                }

                var textToSpeak = item.Text;

                // Run the optimizer on ambient/gameplay priorities — never on
                // system panic or UI feedback where verbatim wording matters.
                if (!item.Interrupt &&
                    (item.Priority == SpeechPriority.Ambient || item.Priority == SpeechPriority.Gameplay))
                {
                    // Gets the bounded history list, which is touched only on this worker thread,
                    // so it needs no lock.
                    textToSpeak = SpeechOptimizer.Optimize(textToSpeak, _recentSpoken);
                    if (textToSpeak is null) continue;  // suppressed by duplicate filter
                }

                try
                {
                    _reader.Speak(textToSpeak, item.Interrupt);
                }
                catch
                {
                    // swallow — keep the worker alive
                }
                // Recorded even when Speak threw or returned false. A failed line still suppresses
                // an identical retry for 4 s.
                _recentSpoken.Add(new SpeechOptimizer.SpokenRecord { Text = textToSpeak, At = DateTime.UtcNow });
                if (_recentSpoken.Count > 5) _recentSpoken.RemoveAt(0);

                // Inter-message pause: hold the worker thread for a short
                // window so the screen reader has time to finish speaking
                // the previous line before the next one arrives, instead of
                // several ambient lines interrupting each other.
                //
                // Length is sized to the rough utterance length of
                // `textToSpeak`, capped at 3 s.
                //
                // Only applies to ambient + non-interrupt entries.
                // Critical/Gameplay/UI speech bypasses by design so
                // warnings and confirmations still fire instantly.
                if (item.Priority == SpeechPriority.Ambient && !item.Interrupt)
                {
                    // Example: 20 characters give 250 + 20*55 = 1350 ms. From 50 characters on,
                    // the 3000 ms cap applies.
                    var holdMs = Math.Min(3000, 250 + textToSpeak.Length * 55);
                    var deadline = DateTime.UtcNow.AddMilliseconds(holdMs);
                    while (_running && DateTime.UtcNow < deadline)
                    {
                        // Early-break: if anything of higher priority
                        // arrived, drop the rest of the wait and let the
                        // higher-priority item through.
                        bool interruptPending;
                        lock (_lock)
                        {
                            // Ambient is excluded, so only a newer queued ambient line is kept
                            // waiting. Polls every 40 ms.
                            interruptPending = _queues[(int)SpeechPriority.Critical].Count > 0
                                            || _queues[(int)SpeechPriority.Gameplay].Count > 0
                                            || _queues[(int)SpeechPriority.UI].Count > 0;
                        }
                        if (interruptPending) break;
                        Thread.Sleep(40);
                    }
                }
            }
        }

        // Bounded buffer of recently-spoken utterances so the optimizer can
        // recognise repeats.
        private readonly List<SpeechOptimizer.SpokenRecord> _recentSpoken = new();

        /// <summary>
        /// Caller must hold _lock. Returns the oldest entry of the highest non-empty priority and
        /// drops its coalesce key only if the index still points at this exact node.
        /// </summary>
        private QueuedSpeech? TryDequeueLocked()
        {
            for (var i = _queues.Length - 1; i >= 0; i--)
            {
                var q = _queues[i];
                if (q.Count == 0) continue;
                var node = q.First;
                q.RemoveFirst();
                if (node.Value.CoalesceKey != null &&
                    _coalesceIndex.TryGetValue(node.Value.CoalesceKey, out var indexed) &&
                    ReferenceEquals(indexed, node))
                {
                    _coalesceIndex.Remove(node.Value.CoalesceKey);
                }
                return node.Value;
            }
            return null;
        }

        public void Dispose()
        {
            _running = false;
            _signal.Set();
            // Join waits at most 500 ms. Shutdown can still run while a slow backend call is in
            // progress on the worker.
            try { _worker.Join(500); } catch { /* ignore */ }
            FlushAll();
            _reader.Shutdown();
            _signal.Dispose();
        }
    }
}
