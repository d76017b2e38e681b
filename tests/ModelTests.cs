/*
 * Checks two model rules: window edge positions survive a parse and write round trip, and equal
 * menu items count as one key.
 */
using System.Collections.Generic;
using ELVAZO.NetworkClient.Model;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        [Theory]
        [InlineData("%")]
        [InlineData("#")]
        public void WindowEdgePositionIsWrittenAsItIsParsed(string text)
        {
            Assert.Equal(text, Position.Parse(text).ToString());
        }

        [Fact]
        public void EqualMenuItemsAreOneKey()
        {
            // Both items must compare equal and hash alike for the set to keep only one of them.
            var items = new HashSet<MenufileItem>
            {
                new MenufileItem { Program = "PGKUNDE001", ProgramMode = "300", Ubidx = "" },
                new MenufileItem { Program = "PGKUNDE001", ProgramMode = "300", Ubidx = "" },
            };
            Assert.Single(items);
        }
    }
}
