/*
 * Tests NotificationBuffer, which keeps messages by kind and lets the user browse one view at a
 * time, either all messages or a single kind. Each view is browsed with Previous and Next, and
 * returns null at its ends instead of wrapping. A full ring drops its oldest message.
 */
using PlagueIncAccess;
using Xunit;

namespace Tests
{
    public class NotificationBufferTests
    {
        [Fact]
        public void Browsing_steps_through_a_kind_and_stays_silent_past_its_ends()
        {
            var buffer = new NotificationBuffer();
            buffer.Add(BufferKind.News, "n1");
            buffer.Add(BufferKind.Warnings, "w1");
            buffer.Add(BufferKind.News, "n2");

            // The All view holds every message; Previous starts at the newest.
            Assert.Equal("n2", buffer.Previous());
            // Previous walks from newest to oldest across kinds in the All view.
            Assert.Equal("w1", buffer.Previous());
            Assert.Equal("n1", buffer.Previous());
            // Past the oldest message Previous gives null and stays on the oldest, so Next returns
            // the second-oldest, w1.
            Assert.Null(buffer.Previous());
            Assert.Equal("w1", buffer.Next());

            // CycleType returns the view's name and its count, with "empty" for zero and the
            // singular for one.
            Assert.Equal("Popups, empty", buffer.CycleType(forward: true));
            // An empty view has nothing to read.
            Assert.Null(buffer.Previous());
            Assert.Equal("Warnings, 1 message", buffer.CycleType(forward: true));
            Assert.Equal("News, 2 messages", buffer.CycleType(forward: true));
            // A new view starts unread: Next has nothing newer.
            Assert.Null(buffer.Next());
            // JumpToOldest moves to the oldest message of the current view only.
            Assert.Equal("n1", buffer.JumpToOldest());
            Assert.Equal("n2", buffer.Next());
            Assert.Null(buffer.Next());

            // Cycling wraps in both directions.
            buffer.CycleType(forward: false);
            // Going back from News, three steps reach All and the fourth wraps to Achievements.
            buffer.CycleType(forward: false);
            buffer.CycleType(forward: false);
            Assert.Equal("Achievements, empty", buffer.CycleType(forward: false));
        }

        [Fact]
        public void A_full_ring_drops_its_oldest_message()
        {
            var buffer = new NotificationBuffer();
            // Adding Capacity + 1 messages overfills the ring by one, so b0 is dropped.
            for (int i = 0; i <= NotificationBuffer.Capacity; i++) buffer.Add(BufferKind.Bubbles, "b" + i);

            Assert.Equal("b1", buffer.JumpToOldest());
            // The newest message is the last one added.
            Assert.Equal("b" + NotificationBuffer.Capacity, buffer.JumpToNewest());
        }
    }
}
