/*
 * Checks HookKeysTable lookups in both directions on the usa layout: code to display name, and
 * name to code. When a code or name appears more than once the last entry wins, unknown input
 * gives "" or -1, and the jp layout has no entries.
 */
using DataCenter;
using Xunit;

namespace RalvaNia.Tests
{
    public class HookKeysTableTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own table.
        /// </summary>
        readonly HookKeysTable table = new HookKeysTable(HookKeysTable.KeyLanguage.usa);

        [Fact]
        public void KeyDisplay_TakesTheLastEntryOfACode_AndIsEmptyForAnUnknownOne()
        {
            Assert.Equal("A", table.GetKeyDisplay(65));
            // Code 13 has more than one entry, and the later one, "NUM ENTER", is the one
            // returned.
            Assert.Equal("NUM ENTER", table.GetKeyDisplay(13));
            Assert.Equal("DEL", table.GetKeyDisplay(46));
            // An unknown code gives an empty string, not null.
            Assert.Equal("", table.GetKeyDisplay(255));
        }

        [Fact]
        public void KeyCode_TakesTheLastEntryOfAName_MatchesCase_AndIsMinusOneForAnUnknownOne()
        {
            Assert.Equal(65, table.GetKeyCode("A"));
            // "/" and "-" each have more than one entry; the later codes, 111 and 109, are
            // returned.
            Assert.Equal(111, table.GetKeyCode("/"));
            Assert.Equal(109, table.GetKeyCode("-"));
            // The name lookup is case-sensitive: lowercase "a" does not match "A" and gives -1.
            Assert.Equal(-1, table.GetKeyCode("a"));
        }

        [Fact]
        public void ALanguageWithoutATable_FindsNoKey()
        {
            // jp has no table, so every lookup misses.
            HookKeysTable jp = new HookKeysTable(HookKeysTable.KeyLanguage.jp);
            Assert.Equal("", jp.GetKeyDisplay(65));
            Assert.Equal(-1, jp.GetKeyCode("A"));
        }
    }
}
