/*
 * Checks that each family of settings variables (F30, F32, F100, F106, Modbus) and zeroing works
 * against simulated transmitters loaded from description files. Each test builds a Sim, takes the
 * client-side Transmitter and the simulated SimTransmitter with the same address, and writes or
 * measures inside onLine. It then asserts on the simulated device's stored blocks or registers,
 * which show what actually went over the line. Refused and invalid writes are expected to throw
 * and to leave those stores untouched.
 */
using System;
using System.Linq;
using DeviceSimulator;
using Garviza.Communication;
using Garviza.Device;
using Garviza.Util;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Issue 5: each family of settings variables written as the main window does (job 4); zeroing.
    /// </summary>
    public class VariableTests
    {
        [Fact]
        public void F30WritesAtNormalRefusesAboveAndChecksRange()
        {
            using (Sim sim = new Sim("leo1x.txt"))
            {
                Transmitter t = sim.Find(3);
                SimTransmitter dev = sim.Bus.Find(3);
                TVar resolution = t.Vars["resolution"];
                this.onLine(t, () =>
                {
                    // "2" is within range at Normal level, so it must reach the device; the float
                    // register at 0x5C holds 2 afterwards.
                    resolution.write("2");
                    Assert.Throws<ValueNotWritableException>(() => t.Channels["P1 Min"].Vars["minValue"].write("5"));
                    // 1e40 is above the largest float, so the F30 float register cannot hold it
                    // and the write is refused as invalid.
                    Assert.Throws<InvalidValueException>(() => resolution.write("1e40"));
                    Assert.Throws<InvalidValueException>(() => resolution.write("x"));
                });
                Assert.Equal(2f, dev.F30[0x5C]);
                Assert.Equal(2.0, resolution.ToDouble());
                // The register at 0x50 still holds -1, so the refused minValue write never reached
                // the device.
                Assert.Equal(-1f, dev.F30[0x50]);
            }
        }

        [Fact]
        public void ZeroMakesTheNextMeasuredValueZero()
        {
            using (Sim sim = new Sim("leo1x.txt"))
            {
                Transmitter t = sim.Find(3);
                Channel p1 = t.Channels["P1"];
                this.onLine(t, () =>
                {
                    // The simulated P1 channel starts at 1.013, so zeroing has a nonzero reading
                    // to remove.
                    Assert.Equal(1.013, p1.Measure().Value, 6);
                    ((IFZero)p1.Vars["offset"]).zero();
                    // Zeroing takes effect on the next measurement read from the device, not only
                    // in local state.
                    Assert.Equal(0.0, p1.Measure().Value, 6);
                });
            }
        }

        /// <summary>
        /// No shipped model lets Normal write an F32 variable: refusal only.
        /// </summary>
        [Fact]
        public void F32RefusesAboveNormal()
        {
            using (Sim sim = new Sim("ts30x2p-modbus.txt"))
            {
                Transmitter t = sim.Find(5);
                this.onLine(t, () =>
                {
                    foreach (string name in new[] { "ConversionSpeedADC", "lowPasFilter", "SDI_12" })
                    {
                        // Every listed F32 variable needs a level above Normal, so each write
                        // throws before anything is sent.
                        Assert.Throws<ValueNotWritableException>(() => t.Vars[name].write("1"));
                    }
                });
                // An empty F32 store proves none of the refused writes reached the device.
                Assert.Empty(sim.Bus.Find(5).F32);
            }
        }

        [Fact]
        public void F100WritesAtNormalRefusesAboveAndChecksRange()
        {
            using (Sim sim = new Sim("leo1x.txt"))
            {
                Transmitter t = sim.Find(3);
                SimTransmitter dev = sim.Bus.Find(3);
                TVar powerDown = t.Vars["powerDown"], unit = t.Vars["unitName1"];
                this.onLine(t, () =>
                {
                    // 20 fits in one byte and lands in the last byte of the five-byte block 17.
                    powerDown.write("20");
                    unit.write("GAL");
                    Assert.Throws<ValueNotWritableException>(() => t.Vars["temperaturMeasureIntervall"].write("1"));
                    // 256 is one past the largest byte value, so it is rejected.
                    Assert.Throws<InvalidValueException>(() => powerDown.write("256"));
                    Assert.Throws<InvalidValueException>(() => unit.write("PSI"));
                    // "GALL", one letter longer than the accepted "GAL", is rejected as well. In
                    // the stored block, "GAL" fills the first three bytes and the rest are padded
                    // with 255.
                    Assert.Throws<InvalidValueException>(() => unit.write("GALL"));
                });
                Assert.Equal(new byte[] { 0, 0, 0, 0, 20 }, dev.F100[17]);
                Assert.Equal(new byte[] { (byte)'G', (byte)'A', (byte)'L', 255, 255 }, dev.F100[9]);
                Assert.Equal("20", powerDown.ToString());
                Assert.Equal("GAL", unit.ToString());
                Assert.Equal(2, dev.F100[2][4]);
            }
        }

        /// <summary>
        /// The Castello's button mode is written to its own block 13, not over the sensor type.
        /// </summary>
        [Fact]
        public void CastelloButtonModeWritesBlock13()
        {
            using (Sim sim = new Sim("castello.txt"))
            {
                Transmitter t = sim.Find(6);
                SimTransmitter dev = sim.Bus.Find(6);
                // Block 12 is preset to a known pattern so that writing to the wrong block would
                // show up as a change.
                dev.F100[12] = new byte[] { 4, 0, 0, 0, 0 };
                this.onLine(t, () => t.Vars["buttonMode"].write("1"));
                Assert.Equal(new byte[] { 4, 0, 0, 0, 0 }, dev.F100[12]);
                Assert.Equal(1, dev.F100[13][0]);
            }
        }

        /// <summary>
        /// An inverted bit gives as a number the truth it gives as a boolean; a masked field read
        /// again shows what the device holds now.
        /// </summary>
        [Fact]
        public void InvertedBitAsNumberAndMaskedFieldReadAgain()
        {
            using (Sim sim = new Sim())
            {
                // The transmitter is described inline rather than from a file, with block 18
                // starting at 0x21.
                sim.Bus.Add("class 11\ngroup 10\nyear 16\nweek 40\nserial 7\naddress 9\nf100 18 0x21 0 0 0 0");
                Transmitter t = sim.Find(9);
                TVar enabled = t.Channels["Switch 1"].Vars["switchOutputEnabled"], source = t.Channels["Switch 1"].Vars["switchSourceChannel"];
                Assert.False(enabled.ToBoolean());
                Assert.Equal(0.0, enabled.ToDouble());
                // A newly built inverted F32Boolean, never read here, gives 1.0 as a number, the
                // counterpart of the inverted false above giving 0.0.
                Assert.Equal(1.0, new F32Boolean(t, 0x00, 28, 0, true, SecurityLevel.Normal, SecurityLevel.Normal).ToDouble());
                // Changing the device's block after setup shows that source.read fetches fresh
                // data rather than reusing the first value.
                sim.Bus.Find(9).F100[18] = new byte[] { 0x22, 0, 0, 0, 0 };
                this.onLine(t, () => source.read());
                Assert.Equal(2, source.ToByte());
            }
        }

        /// <summary>
        /// No shipped model guards an F106 variable above Normal: write and range only.
        /// </summary>
        [Fact]
        public void F106WritesAtNormalAndChecksRange()
        {
            using (Sim sim = new Sim("dv22pp.txt"))
            {
                Transmitter t = sim.Find(7);
                SimTransmitter dev = sim.Bus.Find(7);
                TVar sn = t.Vars["pSwitchSN"], delay = t.Channels["Switch 1"].Vars["closeDelay"];
                this.onLine(t, () =>
                {
                    // 305419896 is 0x12345678, which is stored little-endian as 78 56 34 12.
                    sn.write("305419896");
                    delay.write("9");
                    t.Vars["pSwitchEnableWrite"].write("2");
                    // 4294967296 is 2^32, one past what four bytes can hold.
                    Assert.Throws<InvalidValueException>(() => sn.write("4294967296"));
                    Assert.Throws<InvalidValueException>(() => delay.write("256"));
                });
                Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, dev.F106[2]);
                Assert.Equal(new byte[] { 1, 9, 3, 0 }, dev.F106[9]);
                Assert.Equal(new byte[] { 0, 0, 0, 2 }, dev.F106[0]);
                Assert.Equal(new byte[] { 1, 12, 16, 40 }, dev.F106[1]);
                Assert.Equal("305419896", sn.ToString());
                Assert.Equal("9", delay.ToString());
            }
        }

        /// <summary>
        /// At Normal only the calibration registers are writable (F_MODBUS_U16, whose text write
        /// drops a number out of range silently): no range case.
        /// </summary>
        [Fact]
        public void ModbusWritesAtNormalAndRefusesAbove()
        {
            using (Sim sim = new Sim("ts30x2p-modbus.txt"))
            {
                Transmitter t = sim.Find(5);
                SimTransmitter dev = sim.Bus.Find(5);
                this.onLine(t, () =>
                {
                    // Calibration Year is one of the registers writable at Normal, so 2025 must
                    // land in register 0x4000.
                    t.Vars["Calibration Year"].write("2025");
                    foreach (string name in new[] { "USER VALUE[1]", "USER_ASCII_16_Chars", "Product-Name" })
                    {
                        Assert.Throws<ValueNotWritableException>(() => t.Vars[name].write("1"));
                    }
                });
                Assert.Equal(2025, dev.Modbus[0x4000]);
                Assert.Equal("2025", t.Vars["Calibration Year"].ToString());
                // Only these four register keys exist afterwards, so the refused writes created no
                // registers.
                Assert.Equal(new[] { 533, 534, 0x4000, 0x4001 }, dev.Modbus.Keys.OrderBy(k => k));
            }
        }

        /// <summary>
        /// Runs the action with the line opened and set up for the transmitter, as the main window
        /// does around a write.
        /// </summary>
        private void onLine(Transmitter t, Action action)
        {
            // The line is opened with this test as owner and closed with the same owner. The close
            // sits in finally so that a failing assertion still releases the line.
            t.GarvizaCom.Com.open(this);
            try
            {
                // The line is set up for this transmitter before any action runs.
                t.configCom();
                action();
            }
            finally
            {
                t.GarvizaCom.Com.close(this);
            }
        }
    }
}
