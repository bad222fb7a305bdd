/*
 * Checks that Channel maps channel numbers to names and back, and that a transmitter found on the
 * simulated bus names its channels after its model. It then checks that those channels measure
 * values taken from the simulated transmitter's memory.
 */
using Garviza.Device;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Issue 4: channel names and numbers, and measuring a channel of a found transmitter.
    /// </summary>
    public class ChannelTests
    {
        /// <summary>
        /// Each row is checked in both directions, so the two lookups must stay inverse to each
        /// other; null is passed where no transmitter is given.
        /// </summary>
        [Theory]
        [InlineData(0, "CH0")]
        [InlineData(1, "P1")]
        [InlineData(2, "P2")]
        [InlineData(3, "T")]
        [InlineData(4, "TOB1")]
        [InlineData(5, "TOB2")]
        [InlineData(6, "CH6")]
        [InlineData(8, "P1Min")]
        [InlineData(9, "P1Max")]
        [InlineData(10, "ConTc")]
        [InlineData(11, "ConRaw")]
        [InlineData(15, "Switch 1")]
        [InlineData(16, "Switch 2")]
        public void NumberToNameAndBack(int nr, string name)
        {
            Assert.Equal(name, Channel.channelNrToStr(nr, null));
            Assert.Equal(nr, Channel.ChannelNameToNr(name));
        }

        [Fact]
        public void AnalogNamesHaveNumbersOfTheirOwnAndCaseIsIgnored()
        {
            // The analog names are only checked to round-trip, since the test fixes no number for
            // them.
            Assert.Equal("Analog 1", Channel.channelNrToStr(Channel.ChannelNameToNr("Analog 1"), null));
            Assert.Equal("Analog 2", Channel.channelNrToStr(Channel.ChannelNameToNr("Analog 2"), null));
            // TS30 looks up "Ch0".
            Assert.Equal(0, Channel.ChannelNameToNr("Ch0"));
        }

        [Fact]
        public void FoundChannelsTakeTheModelsNamesAndMeasureTheStandInsValue()
        {
            using (Sim sim = new Sim("leo1x.txt"))
            {
                Transmitter t = sim.Find(3);
                // LEO 1x names its peak channel 6 "P1 Min"; other numbers keep the common name.
                Assert.Equal("P1 Min", Channel.channelNrToStr(6, t));
                Assert.Equal("P1", Channel.channelNrToStr(1, t));
                // The model's own name is a key of Channels and still carries number 6.
                Channel p1 = t.Channels["P1"], min = t.Channels["P1 Min"];
                Assert.Equal(6, min.Number);
                // The line is opened before measuring and closed in finally, so a failed assertion
                // cannot leave it open for later tests.
                t.GarvizaCom.Com.open(this);
                try
                {
                    Assert.Equal(1.013, p1.Measure().Value, 6);
                    Assert.Equal(0.98, min.Measure().Value, 6);
                    // The simulator computes each F73 answer from Values at request time, so
                    // changing the raw value is enough for the next Measure; with no offset set,
                    // 2.5 comes back unchanged.
                    sim.Bus.Find(3).Values[1] = 2.5f;
                    Assert.Equal(2.5, p1.Measure().Value, 6);
                }
                finally
                {
                    t.GarvizaCom.Com.close(this);
                }
            }
        }
    }
}
