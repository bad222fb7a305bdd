using System;
using System.Collections.Generic;
using System.Linq;
using Garviza.Device;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Job 2 (issue 10): find the transmitter at an address; every class/group the factory names gives its model.
    /// </summary>
    public class FindTests
    {
        /// <summary>
        /// A transmitter of each class/group with the channel mask P1 P2 T TOB1 TOB2 comes back as
        /// its model with the mask's channels (THB takes no pressure channels, the converters have
        /// their own), its serial number, and the variables readSettings adds.
        /// </summary>
        [Theory]
        [InlineData(5, 5, typeof(TDCX))]
        [InlineData(5, 6, typeof(TDCX))]
        [InlineData(5, 7, typeof(TDCX))]
        [InlineData(5, 8, typeof(TDCX))]
        [InlineData(5, 20, typeof(TS30))]
        [InlineData(5, 21, typeof(TS30_X2))]
        [InlineData(5, 40, typeof(THB), "T", "TOB1", "TOB2")]
        [InlineData(5, 10, typeof(TDCX_CTD))]
        [InlineData(5, 23, typeof(TS30_X2P_523))]
        [InlineData(5, 24, typeof(TS30_X2P_524))]
        [InlineData(7, 0, typeof(TLeo12))]
        [InlineData(7, 1, typeof(TLeo3))]
        [InlineData(7, 2, typeof(TLeo3))]
        [InlineData(7, 3, typeof(TLeo12))]
        [InlineData(7, 4, typeof(TLeo12))]
        [InlineData(7, 5, typeof(TLeo12))]
        [InlineData(7, 6, typeof(TLeo12))]
        [InlineData(10, 0, typeof(TLeo1x))]
        [InlineData(10, 1, typeof(TLeo1x))]
        [InlineData(10, 2, typeof(TLeoRecord))]
        [InlineData(10, 5, typeof(TLex1))]
        [InlineData(10, 6, typeof(TLex1))]
        [InlineData(11, 0, typeof(TdV2))]
        [InlineData(11, 3, typeof(TdV2))]
        [InlineData(11, 5, typeof(TdV2))]
        [InlineData(11, 6, typeof(TdV2_Brinetia))]
        [InlineData(11, 10, typeof(TdV2PS))]
        [InlineData(12, 1, typeof(Tdv22PP))]
        [InlineData(15, 1, typeof(TCastello))]
        [InlineData(20, 1, typeof(TK114), "U-IN", "I-OUT", "U-OUT", "U-USB")]
        [InlineData(20, 2, typeof(TK114), "U-IN", "I-OUT", "U-OUT", "U-USB")]
        [InlineData(20, 5, typeof(TK114BT), "U-IN", "I-OUT", "U-OUT", "U-BAT")]
        [InlineData(30, 1, typeof(TLeo5))]
        [InlineData(30, 2, typeof(TLeo5))]
        [InlineData(30, 3, typeof(TLeo5))]
        [InlineData(30, 4, typeof(TLeo5))]
        public void FindsModelWithChannelsSerialAndSettings(int dClass, int dGroup, Type model, params string[] channels)
        {
            if (channels.Length == 0)
            {
                channels = new[] { "P1", "P2", "T", "TOB1", "TOB2" };
            }
            using (var sim = new Sim())
            {
                // DCX-CTD adds its T channel itself, so its mask leaves T out.
                string mask = (dClass == 5 && dGroup == 10) ? "0x36" : "0x3E";
                sim.Bus.Add($"class {dClass}\ngroup {dGroup}\nyear 20\nweek 45\nserial 7654321\naddress 9\nf100 2 {mask} 0 0 1 0");
                Transmitter t = sim.Find(9);
                Assert.NotNull(t);
                Assert.IsType(model, t);
                Assert.Equal(7654321, t.SN);
                Assert.Equal((byte)9, t.Address);
                Assert.Empty(channels.Except(t.Channels.Keys));

                Transmitter bare = TransmitterFactory.Instance.createTransmitter(sim.Protocol, sim.Protocol.Com.getConfigCopy(), 9, false);
                if (!(t is TK114 || t is TK114BT))
                {
                    Assert.True(CountVars(t) > CountVars(bare), "readSettings added no variable");
                }
            }
        }

        /// <summary>
        /// An address nobody answers gives null (after the retries).
        /// </summary>
        [Fact]
        public void NoAnswerGivesNull()
        {
            using (var sim = new Sim("ts30.txt"))
            {
                Dictionary<string, object> config = sim.Protocol.Com.getConfigCopy();
                config["readtimeout"] = 100;
                Assert.Null(TransmitterFactory.Instance.createTransmitter(sim.Protocol, config, 42));
            }
        }

        private static int CountVars(Transmitter t)
        {
            return t.Vars.Count + t.Channels.Values.Sum(c => c.Vars.Count);
        }
    }
}
