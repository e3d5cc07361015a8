/*
 * Loc.Init loads the shipped string table, T fills a number into the text, and an unknown key is
 * returned unchanged.
 */
using PlagueIncAccess;
using Xunit;

namespace Tests
{
    public class LocTests
    {
        [Fact]
        public void Strings_come_from_the_shipped_table_with_their_number_and_unknown_keys_read_as_themselves()
        {
            Loc.Init();
            Assert.Equal(", evolved, Enter devolves and refunds 12 DNA", Loc.T("tech.evolved_refunds", 12));
            Assert.Equal("no.such.key", Loc.T("no.such.key"));
        }
    }
}
