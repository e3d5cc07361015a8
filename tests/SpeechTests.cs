/*
 * Tests for speech output: how AccessibilityCore picks a backend, how SpeechMgr orders, merges,
 * cancels and flushes queued speech, and how SpeechOptimizer treats repeated text. The queue tests
 * hold the recording reader inside its first utterance so that later calls pile up behind it. They
 * then release the reader and compare the order in which the text was spoken.
 */
using System;
using System.Collections.Generic;
using PlagueIncAccess;
using PlagueIncAccess.Config;
using PlagueIncAccess.ScreenReader;
using PlagueIncAccess.Speech;
using Xunit;

namespace Tests
{
    public class SpeechTests
    {
        [Fact]
        public void Speech_falls_back_to_the_next_backend_that_initialises()
        {
            // The failing backend is listed first, so the core has to pass over it to reach the
            // working one.
            var broken = new RecordingReader("Broken", works: false);
            var working = new RecordingReader("Working");
            var core = new AccessibilityCore(new AccessibilityConfig(), new IScreenReaderBackend[] { broken, working, new NullBackend() });

            core.Output("Main menu", SpeechPriority.UI);

            // The second backend in the array is the one kept for output.
            Assert.Equal("Working", core.Reader.Name);
            Assert.Equal(new[] { "Main menu" }, working.WaitFor(1));
            Assert.Empty(broken.Spoken);
        }

        [Fact]
        public void Queue_speaks_higher_priorities_first_and_coalesces_by_key()
        {
            var reader = new RecordingReader("R");
            // A zero CoalesceDelay lets queued items go out as soon as the reader is free.
            using var speech = new SpeechMgr(new PlagueIncAccess.ScreenReader.ScreenReader(reader)) { CoalesceDelay = TimeSpan.Zero };
            // With Hold reset the reader blocks inside its first utterance, and Entered tells the
            // test that it has started.
            reader.Hold.Reset();
            speech.Speak("first");
            Assert.True(reader.Entered.Wait(2000));

            // Queued while the reader is busy with "first".
            speech.Speak("news", SpeechPriority.Ambient);
            speech.Speak("day 1", SpeechPriority.UI, "day");
            speech.Speak("day 2", SpeechPriority.UI, "day");
            speech.Speak("cure", SpeechPriority.Gameplay);
            reader.Hold.Set();

            // "first" was already being spoken, so it comes first. The Gameplay item comes next,
            // then the UI item under key "day" ("day 2" replaced "day 1"), and the Ambient item
            // comes last.
            Assert.Equal(new[] { "first", "cure", "day 2", "news" }, reader.WaitFor(4));
        }

        [Fact]
        public void Interrupt_and_critical_cancel_the_reader_but_plain_speech_does_not()
        {
            var reader = new RecordingReader("R");
            using var speech = new SpeechMgr(new PlagueIncAccess.ScreenReader.ScreenReader(reader));

            speech.Speak("plain");
            Assert.Equal(0, reader.Cancels);
            speech.Speak("now", interrupt: true);
            speech.Speak("alarm", SpeechPriority.Critical);
            // One cancel comes from the interrupt flag and one from the Critical priority.
            Assert.Equal(2, reader.Cancels);
        }

        [Fact]
        public void Flush_below_drops_lower_priorities_only()
        {
            var reader = new RecordingReader("R");
            using var speech = new SpeechMgr(new PlagueIncAccess.ScreenReader.ScreenReader(reader));
            reader.Hold.Reset();
            speech.Speak("busy");
            Assert.True(reader.Entered.Wait(2000));
            speech.Speak("ui", SpeechPriority.UI, "k");
            speech.Speak("game", SpeechPriority.Gameplay);
            // This drops the queued UI item and keeps the Gameplay one.
            speech.FlushBelow(SpeechPriority.Gameplay);
            // The flushed key can be queued again.
            speech.Speak("ui again", SpeechPriority.Critical, "k");
            reader.Hold.Set();

            // The Critical item under the flushed key is spoken before the Gameplay item.
            Assert.Equal(new[] { "busy", "ui again", "game" }, reader.WaitFor(3));
        }

        [Fact]
        public void Optimizer_drops_a_quick_repeat_and_shortens_a_later_one()
        {
            var recent = new List<SpeechOptimizer.SpokenRecord> { new SpeechOptimizer.SpokenRecord { Text = "Day 30", At = DateTime.UtcNow } };
            // Identical text spoken a moment ago is dropped.
            Assert.Null(SpeechOptimizer.Optimize("Day 30", recent));
            Assert.Equal("Day 31", SpeechOptimizer.Optimize("Day 31", recent));

            recent[0].At = DateTime.UtcNow.AddSeconds(-8);
            // Eight seconds after the earlier line, a repeat is shortened to "Again.".
            Assert.Equal("Again.", SpeechOptimizer.Optimize("Day 30", recent));

            recent[0].At = DateTime.UtcNow.AddSeconds(-20);
            // Twenty seconds after the earlier line, the full text is spoken again.
            Assert.Equal("Day 30", SpeechOptimizer.Optimize("Day 30", recent));
            Assert.Null(SpeechOptimizer.Optimize("", recent));
        }
    }
}
