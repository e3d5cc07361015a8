namespace PlagueIncAccess.Speech
{
    using System;
    using System.Collections.Generic;

    // Cleans the final utterance before it reaches the screen-reader backend.
    // Two passes:
    //   1. Drop a message that is identical to the last one spoken within 4 s
    //      (idempotent re-announces caused by re-entrant hovers, focus events, etc.).
    //   2. Replace a repeat of the last message spoken within 15 s with a short
    //      "Again." instead of reading the whole text once more.
    internal static class SpeechOptimizer
    {
        internal sealed class SpokenRecord
        {
            public string Text;
            public DateTime At;
        }

        internal static string Optimize(string text, IList<SpokenRecord> recent)
        {
            // Null here means "don't speak" to the worker, not an error.
            if (string.IsNullOrEmpty(text)) return null;

            // Pass 1: drop exact last-utterance duplicates within 4 s.
            if (recent is not null && recent.Count > 0)
            {
                var last = recent[recent.Count - 1];
                // Compares only against the most recent utterance, not the whole history. Ordinal
                // means case and accents must match exactly.
                if (string.Equals(last.Text, text, StringComparison.Ordinal) &&
                    (DateTime.UtcNow - last.At).TotalSeconds < 4)
                {
                    return null;
                }
            }

            // Pass 2: shorten a repeat of the last utterance within 15 s.
            if (recent is not null && recent.Count > 0)
            {
                var last = recent[recent.Count - 1];
                // Reached only when the same text came 4 to 15 s after the last one. The stored
                // record then becomes "Again.", so a third repeat compares against that and is
                // read out in full.
                if (string.Equals(last.Text, text, StringComparison.Ordinal) &&
                    (DateTime.UtcNow - last.At).TotalSeconds < 15)
                {
                    return "Again.";
                }
            }

            return text;
        }
    }
}
