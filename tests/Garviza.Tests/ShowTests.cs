using Garviza.Device;
using Garviza.Util;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Job 3 (issue 10): show a found transmitter: its settings, pressure range in the selected unit, details and reachability.
    /// </summary>
    public class ShowTests
    {
        /// <summary>
        /// A coefficient, a bit and a unit name read by readSettings are what the stand-in holds;
        /// the pressure range (P1 and the peak channels, -1 to 20 bar) is shown in mbar.
        /// </summary>
        [Fact]
        public void ShowsSettingsAndRangeInSelectedUnit()
        {
            UnitCalculator uc = UnitCalculator.Instance;
            Unit bar = Units.Get("bar", 1), mbar = Units.Get("mbar", 1000);
            using (var sim = new Sim("leo1x.txt"))
            {
                sim.Bus.Find(3).F100[15] = new byte[] { 0x04, 0, 0, 0, 0 };
                Transmitter t = sim.Find(3);
                Assert.Equal(0.001, t.Vars["resolution"].ToDouble());
                Assert.True(t.Vars["lockFunctionOff"].ToBoolean());
                Assert.False(t.Vars["lockFunctionReset"].ToBoolean());
                Assert.Equal("bAr", t.Vars["unitName1"].ToString());

                uc.selectUnit(mbar);
                try
                {
                    string range = (-1000.0).ToString("F3") + " - " + 20000.0.ToString("F3") + " mbar";
                    Assert.Equal(range, t.getPressureRange());
                    Assert.Equal("LEO 1x", t.getTypeDetail());
                    Assert.Equal("3\r200001\r" + range, t.getDetail());
                    Assert.StartsWith("com:127.0.0.1:" + sim.Port, t.getPortInfo());
                }
                finally
                {
                    uc.selectUnit(bar);
                }
            }
        }

        /// <summary>
        /// Settings read from the block they sit in: the Castello's lock flags (block 15), the LEO
        /// 1/2 battery-low byte (after the 16-bit pressure scale in block 4).
        /// </summary>
        [Fact]
        public void ShowsSettingsOfTheirOwnBytes()
        {
            using (var sim = new Sim("castello.txt"))
            {
                sim.Bus.Find(6).F100[15] = new byte[] { 0x08, 0, 0, 0, 0 };
                sim.Bus.Add("class 7\ngroup 0\nyear 20\nweek 45\nserial 7\naddress 9\nf100 4 0x34 0x12 7 0 0");
                Transmitter castello = sim.Find(6);
                Assert.True(castello.Vars["lockFunctionOff"].ToBoolean());
                Assert.False(castello.Vars["lockFunctionMin"].ToBoolean());
                Assert.Equal(7, sim.Find(9).Vars["batLow"].ToByte());
            }
        }

        /// <summary>
        /// A CH0 calculation giving a pressure (13: base-pressure-compensated difference; 2 on the
        /// X2P 5.24: P2 - P1) is shown in bar and counts as a pressure channel.
        /// </summary>
        [Theory]
        [InlineData(20, 13)]
        [InlineData(23, 13)]
        [InlineData(24, 2)]
        public void PressureCalculationIsShownInBar(int group, int calculation)
        {
            using (var sim = new Sim())
            {
                sim.Bus.Add($"class 5\ngroup {group}\nyear 20\nweek 45\nserial 7\naddress 9\nf100 2 0x06 0 {calculation} 1 0");
                Transmitter t = sim.Find(9);
                Assert.Equal("bar", t.Channels["CH0"].Unit);
                Assert.True(t.isPUnit(t.Channels["CH0"]));
            }
        }

        /// <summary>
        /// isOnline (checked as the window does: line opened, woken, set up) is true while the
        /// stand-in answers and false once it has stopped.
        /// </summary>
        [Fact]
        public void IsOnlineUntilTheStandInStops()
        {
            using (var sim = new Sim("ts30.txt"))
            {
                Transmitter t = sim.Find(1);
                Assert.True(Online(t));
                sim.Bus.Stop();
                Assert.False(Online(t));
            }
        }

        private static bool Online(Transmitter t)
        {
            object owner = new object();
            try
            {
                t.GarvizaCom.Com.open(owner);
                t.GarvizaCom.wakeUp();
                t.configCom();
                return TransmitterFactory.Instance.isOnline(t, true);
            }
            finally
            {
                t.GarvizaCom.Com.close(owner);
            }
        }
    }
}
