using System.Linq;
using PRIRORA.AudioServer.CueAutomation;
using Xunit;

namespace PRIRORA.Tests.AudioServerCueAutomation
{
    /// <summary>
    /// Cue automation (068): a cue inserted into a cue list gets a number that sorts between its
    /// neighbours.
    /// </summary>
    public class CueNumberTests
    {
        [Fact]
        public void ANewCueIsNumberedBetweenItsNeighbours()
        {
            var three = new CueNumber(3);
            var four = new CueNumber(4);
            var between = new CueNumber(three, four);
            Assert.Equal("3.5", between.ToString());
            Assert.True(three < between && between < four);

            // The next whole number when it fits, halving within one whole number, and after the
            // last cue the next whole number.
            Assert.Equal(new CueNumber(4), new CueNumber(three, new CueNumber(5)));
            Assert.Equal("3.75", new CueNumber(between, four).ToString());
            Assert.Equal(new CueNumber(4), new CueNumber(new CueNumber(between, four), null));
            Assert.Equal(new CueNumber(1), new CueNumber(null, null));

            var sorted = new[] { four, between, three }.OrderBy(c => c).ToArray();
            Assert.Equal(new[] { three, between, four }, sorted);
        }
    }
}
