/*
 * Builds Transmitter objects for devices reached over a GarvizaProtocoll connection. The
 * connection-based createTransmitter locks and opens the shared port and reads four bytes that
 * give device class, group, year and week. It passes them to the numeric createTransmitter, which
 * maps class and group to a Transmitter subclass or to the base Transmitter. It then settles the
 * device address, builds the channel set, reads the serial number, attaches min/max variables and
 * reads configuration and optionally settings, closing the port on every exit. isOnline probes an
 * existing Transmitter and turns timeout and CRC errors into false.
 */
using Garviza.Communication;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Garviza.Util;
namespace Garviza.Device
{
    /// <summary>
    /// Holds no per-device state, only the two singleton references taken in the constructor, so
    /// access.Level is read again on every call.
    /// </summary>
    public class TransmitterFactory
    {
        /// <summary>
        /// Its Level picks between F48I and F48 in both isOnline and the connection-based
        /// createTransmitter.
        /// </summary>
        private Security access;
        LogEntries log;

        /// <summary>
        /// Created on the first read of Instance and reused for every later call.
        /// </summary>
        private static TransmitterFactory instance;

        public static TransmitterFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TransmitterFactory();
                }
                return instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get a factory.
        /// </summary>
        private TransmitterFactory()
        {
            this.access = Security.Instance;
            this.log = LogEntries.Instance;
        }

        
        /// <summary>
        /// Picks the subclass from dClass and dGroup alone and passes year and week through
        /// unchanged. Any pair not listed falls through to the base Transmitter at the end. For
        /// example, class 5 group 21 gives TS30_X2, while class 5 group 9 or class 12 group 2 gives
        /// a plain Transmitter.
        /// </summary>
        public Transmitter createTransmitter(int dClass, int dGroup, int year, int week, Dictionary<string, object> comConfig)
        {
            // Groups 5 to 8 all map to TDCX; the remaining groups each have their own subclass.
            if (dClass == 5)
            {
                if (dGroup == 5)
                {
                    return new TDCX(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 6)
                {
                    return new TDCX(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 7)
                {
                    return new TDCX(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 8)
                {
                    return new TDCX(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 20)
                {
                    return new TS30(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 21)
                {
                    return new TS30_X2(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 40)
                {
                    return new THB(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 10)
                {
                    return new TDCX_CTD(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 23)
                {
                    return new TS30_X2P_523(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 24)
                {
                    return new TS30_X2P_524(year, week, dClass, dGroup, comConfig);
                }
            }
            // Groups 1 and 2 give TLeo3; groups 0 and 3 to 6 give TLeo12.
            if (dClass == 7)
            {
                if (dGroup == 0)
                {
                    return new TLeo12(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 1)
                {
                    return new TLeo3(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 2)
                {
                    return new TLeo3(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 3)
                {
                    return new TLeo12(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 4)
                {
                    return new TLeo12(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 5)
                {
                    return new TLeo12(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 6)
                {
                    return new TLeo12(year, week, dClass, dGroup, comConfig);
                }
            }
            // Groups 0 and 1 share TLeo1x and groups 5 and 6 share TLex1; groups 3 and 4 are not
            // listed and get the base type.
            if (dClass == 10)
            {
                if (dGroup == 0)
                {
                    return new TLeo1x(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 1)
                {
                    return new TLeo1x(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 2)
                {
                    return new TLeoRecord(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 5)
                {
                    return new TLex1(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 6)
                {
                    return new TLex1(year, week, dClass, dGroup, comConfig);
                }
            }
            // Groups 0, 3 and 5 share TdV2; group 6 and group 10 each have their own subclass.
            if (dClass == 11)
            {
                if (dGroup == 0)
                {
                    return new TdV2(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 3)
                {
                    return new TdV2(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 5)
                {
                    return new TdV2(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 6)
                {
                    return new TdV2_Brinetia(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 10)
                {
                    return new TdV2PS(year, week, dClass, dGroup, comConfig);
                }
            }
            // Classes 12 and 15 each have a single recognised group, 1.
            if (dClass == 12 && dGroup == 1)
            {
                return new Tdv22PP(year, week, dClass, dGroup, comConfig);
            }
            if (dClass == 15 && dGroup == 1)
            {
                return new TCastello(year, week, dClass, dGroup, comConfig);
            }
            if (dClass == 20)
            {
                // Matches group 1 or group 2. The non-short-circuit | gives the same result here
                // because both operands are plain comparisons.
                if (dGroup == 1 | dGroup == 2)
                {
                    return new TK114(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 5)
                {
                    return new TK114BT(year, week, dClass, dGroup, comConfig);
                }
            }
            // Groups 1 to 4 all give TLeo5.
            if (dClass == 30)
            {
                if (dGroup == 1)
                {
                    return new TLeo5(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 2)
                {
                    return new TLeo5(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 3)
                {
                    return new TLeo5(year, week, dClass, dGroup, comConfig);
                }
                else if (dGroup == 4)
                {
                    return new TLeo5(year, week, dClass, dGroup, comConfig);
                }
            }
            // Fallback for every unmatched class or group, so this method never returns null.
            return new Transmitter(year, week, dClass, dGroup, comConfig);
        }

        /// <summary>
        /// Reports whether the device answers. The F48I or F48 reply is discarded; only whether the
        /// call throws matters. Timeout and CRC errors give false, and any other exception
        /// propagates to the caller.
        /// </summary>
        public bool isOnline(Transmitter t, bool checkSN)
        {
            try
            {
                // With checkSN the probe goes to the transmitter's own Address. Without it the
                // probe goes to address 250.
                if (checkSN)
                {
                    // F48I is used only when the level is at least Dealer and the file
                    // garviza_secure.bmp exists in the working directory. Otherwise F48 is used.
                    if (access.Level >= SecurityLevel.Dealer && File.Exists("garviza_secure.bmp"))
                    {
                        t.GarvizaCom.F48I(t.Address);
                    }
                    else
                    {
                        t.GarvizaCom.F48(t.Address);
                    }
                }
                else
                {
                    if (access.Level >= SecurityLevel.Dealer && File.Exists("garviza_secure.bmp"))
                    {
                        t.GarvizaCom.F48I(250);
                    }
                    else
                    {
                        t.GarvizaCom.F48(250);
                    }
                }
                // Without checkSN, a probe that did not throw is enough to count as online.
                if (!checkSN)
                {
                    return true;
                }
                // The serial number read from t.Address must equal the stored SN. A mismatch falls
                // through to false, so a different device at the same address is not reported as
                // online.
                if (t.GarvizaCom.F69(t.Address) == t.SN)
                {
                    return true;
                }
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (crcException)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same as the four-argument overload with readSettings true.
        /// </summary>
        public Transmitter createTransmitter(GarvizaProtocoll con, Dictionary<String, Object> comConfig, byte address)
        {
            return createTransmitter(con, comConfig, address, true);
        }

        /// <summary>
        /// Returns null when the device never answers or when any step after that throws. The port
        /// is opened and closed inside this call, so callers must not expect it to stay open
        /// afterwards.
        /// </summary>
        public Transmitter createTransmitter(GarvizaProtocoll con, Dictionary<String, Object> comConfig, byte address, bool readSettings)
        {
            Transmitter result;
            // Reused for two replies: first the four identity bytes, then the two mask bytes from
            // F100.
            byte[] a = null;
            try
            {
                // Holds the lock on the shared port object for the whole identification sequence,
                // so other code that locks the same object cannot interleave its traffic.
                lock (con.Com)
                {
                    // The configuration is applied before opening. Its resulting copy is what the
                    // new Transmitter receives.
                    con.Com.setConfig(comConfig);
                    con.Com.open(this);

                    int trynum = 0;
                    bool success = false;
                    // Allows at most four attempts. Only crcException and TimeoutException are
                    // retried; any other exception leaves the loop and reaches the outer catch.
                    while (!success && trynum < 4)
                    {
                        try
                        {
                            // Unlike isOnline, this checks only the security level and not the
                            // presence of garviza_secure.bmp.
                            if (access.Level >= SecurityLevel.Dealer)
                            {
                                a = con.F48I(address);
                            }
                            else
                            {
                                a = con.F48(address);
                            }
                            success = true;
                        }
                        catch (crcException e)
                        {
                            log.log(LogLevel.error, "Communication.createTransmitter(): " + e.GetType().ToString() + " -> " + e.Message);
                        }
                        catch (TimeoutException e)
                        {
                            log.log(LogLevel.error, "Communication.createTransmitter(): " + e.GetType().ToString() + " -> " + e.Message);
                        }
                        // Counts every pass, including the successful one, which ends the loop
                        // through success.
                        trynum++;
                    }
                    if (!success)
                    {
                        // The return still runs the finally block, so the port is closed.
                        return null;
                    }
                    // Reply bytes 0 to 3 are used as class, group, year and week, in that order.
                    result = this.createTransmitter((int)a[0], (int)a[1], (int)a[2], (int)a[3], con.Com.getConfigCopy());
                    log.log(LogLevel.debug, "transmitter:" + result.GetType()?.ToString());
                    // Sets GarvizaCom and Online before any further reads, since the later channel
                    // and variable objects are built with result.
                    result.GarvizaCom = con;
                    result.Online = true;
                    // For a "Leo Record" whose softwareSmaler(6, 47) returns true, the address is
                    // forced to 250. The local address is forced too, so every later call in this
                    // method goes to 250.
                    if (result.Type.ToString() == "Leo Record" && result.softwareSmaler(6, 47))
                    {
                        result.Address = 250;
                        address = 250;
                    }
                    else
                    {
                        result.Address = address;
                        // When the caller asked at 250, the device is asked for its address
                        // through F66. The result is kept in result.Address, while the local
                        // address stays 250 for the remaining calls.
                        if (address == 250)
                        {
                            try
                            {
                                result.Address = con.F66(address, 0);
                            }
                            catch (Exception)
                            {
                                result.Address = 250;
                                address = 250;
                            }
                            // Replies above 250 or equal to 0 are replaced by 250. For example, a
                            // reply of 255 gives 250 and a reply of 12 is kept as 12.
                            if (result.Address > 250)
                            {
                                result.Address = 250;
                            }
                            if (result.Address == 0)
                            {
                                result.Address = 250;
                            }
                        }
                    }
                    // Exact type comparison, so a subclass of TK114 would not match here and would
                    // go to the mask-based branch. TK114 devices get a fixed set of four channels
                    // and never read the F100 mask bytes.
                    if (result.GetType().Equals(typeof(TK114)))
                    {
                        VoltageChannel channel = new VoltageChannel(result);
                        channel.Number = 1;
                        channel.Unit = "V";
                        result.Channels.Add(channel.Name, channel);
                        CurrentChannel channel2 = new CurrentChannel(result);
                        channel2.Number = 2;
                        channel2.Unit = "mA";
                        result.Channels.Add(channel2.Name, channel2);
                        VoltageChannel channel3 = new VoltageChannel(result);
                        channel3.Number = 3;
                        channel3.Unit = "V";
                        result.Channels.Add(channel3.Name, channel3);
                        VoltageChannel channel4 = new VoltageChannel(result);
                        channel4.Number = 4;
                        channel4.Unit = "V";
                        result.Channels.Add(channel4.Name, channel4);
                    }

                    else if (result.GetType().Equals(typeof(TK114BT)))
                    {
                        VoltageChannel channel = new VoltageChannel(result);
                        channel.Number = 1;
                        channel.Unit = "V";
                        result.Channels.Add(channel.Name, channel);
                        CurrentChannel channel2 = new CurrentChannel(result);
                        channel2.Number = 2;
                        channel2.Unit = "mA";
                        result.Channels.Add(channel2.Name, channel2);
                        VoltageChannel channel3 = new VoltageChannel(result);
                        channel3.Number = 3;
                        channel3.Unit = "V";
                        result.Channels.Add(channel3.Name, channel3);
                        VoltageChannel channel4 = new VoltageChannel(result);
                        // Same layout as TK114, except that the last voltage channel has number 20
                        // instead of 4.
                        channel4.Number = 20;
                        channel4.Unit = "V";
                        result.Channels.Add(channel4.Name, channel4);
                    }
                    else
                    {
                        uint pressureMask;
                        uint temperatureMask;
                        BitArray bitArray;
                        // Every other type reads two mask bytes with F100. The reply replaces the
                        // identity bytes in a, which are no longer needed.
                        a = con.F100(address, 2);
                        pressureMask = (uint)a[0];
                        temperatureMask = (uint)a[1];
                        // Both mask bytes are ORed, so a channel flag set in either byte counts.
                        // Bits 0–2 flag pressure channels and bits 3–5 flag temperature channels;
                        // for example, a[0]=0x05 and a[1]=0x18 give channelMask=0x1D, pressure bits 0 and
                        // 2, and temperature bits 3 and 4.
                        uint channelMask = pressureMask | temperatureMask;
                        pressureMask = channelMask & 7u;
                        temperatureMask = channelMask & 56u;
                        // THB never gets pressure channels, even when pressure bits are set.
                        if (!result.GetType().Equals(typeof(THB)))
                        {
                            bitArray = new BitArray(new byte[]
                            {
                        (byte)pressureMask
                            });
                            // Each set bit from 0 to 2 becomes a PChannel whose Number is the bit
                            // index.
                            for (int i = 0; i <= 2; i++)
                            {
                                if (bitArray[i])
                                {
                                    PChannel channel = new PChannel(result);
                                    channel.Number = (byte)i;
                                    channel.Unit = "bar";
                                    result.Channels.Add(channel.Name, channel);

                                }
                            }
                        }
                        bitArray = new BitArray(new byte[]
                        {
                            (byte)temperatureMask
                        });
                        // Each set bit from 3 to 5 becomes a TChannel whose Number is the bit
                        // index. The BitArray is built from the masked value, so bits 6 and 7 are
                        // never seen here.
                        for (int j = 3; j <= 5; j++)
                        {
                            if (bitArray[j])
                            {
                                TChannel channel = new TChannel(result);
                                channel.Number = (byte)j;
                                channel.Unit = "°C";
                                result.Channels.Add(channel.Name, channel);
                            }
                        }
                        // Type is compared as a string. S30X2 and S30X2P use the same bit-7 test
                        // and add the same two conductivity channels, numbers 0x0A and 0x0B.
                        if (result.Type == "S30X2")
                        {
                            // temperatureMask was masked with 56 above, which drops bit 7, so the raw
                            // second byte is used here. The conductivity flag is read only from bit 7
                            // of a[1], never from a[0].
                            bitArray = new BitArray(new byte[] { a[1] });
                            if (bitArray[7])
                            {
                                ConductivityChannel channel = new ConductivityChannel(result);
                                channel.Number = 0x0A;
                                channel.Unit = "ms/cm";
                                result.Channels.Add(channel.Name, channel);
                                ConductivityChannel ch = new ConductivityChannel(result);
                                ch.Number = 0x0B;
                                ch.Unit = "ms/cm";
                                result.Channels.Add(ch.Name, ch);
                            }
                        }
                        if (result.Type == "S30X2P")
                        {
                            bitArray = new BitArray(new byte[] { a[1] });
                            if (bitArray[7])
                            {
                                ConductivityChannel channel = new ConductivityChannel(result);
                                channel.Number = 0x0A;
                                channel.Unit = "ms/cm";
                                result.Channels.Add(channel.Name, channel);
                                ConductivityChannel ch = new ConductivityChannel(result);
                                ch.Number = 0x0B;
                                ch.Unit = "ms/cm";
                                result.Channels.Add(ch.Name, ch);
                            }
                        }
                        // DCX-CTD gets two conductivity channels and temperature channel 3
                        // regardless of the mask bytes.
                        if (result.Type == "DCX-CTD")
                        {
                            ConductivityChannel channel = new ConductivityChannel(result);
                            channel.Number = 0x0A;
                            channel.Unit = "ms/cm";
                            result.Channels.Add(channel.Name, channel);
                            ConductivityChannel ch = new ConductivityChannel(result);
                            ch.Number = 0x0B;
                            ch.Unit = "ms/cm";
                            result.Channels.Add(ch.Name, ch);
                            TChannel channelT = new TChannel(result);
                            channelT.Number = 0x03;
                            channelT.Unit = "°C";
                            result.Channels.Add(channelT.Name, channelT);
                        }
                    }
                    // The serial number is read from the local address, which is 250 whenever the
                    // caller passed 250 or the Leo Record case applied.
                    result.SN = con.F69(address);
                    // Attaches min and max variables only to channels that exist under these
                    // names. Each channel gets a consecutive pair of numbers, from 80 and 81 for
                    // P1 up to 88 and 89 for TOB2.
                    if (result.Channels.ContainsKey("P1"))
                    {
                        result.Channels["P1"].Vars.Add("minValue", new F30Double(result, 80, SecurityLevel.Admin, SecurityLevel.Normal));
                        result.Channels["P1"].Vars.Add("maxValue", new F30Double(result, 81, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    if (result.Channels.ContainsKey("P2"))
                    {
                        result.Channels["P2"].Vars.Add("minValue", new F30Double(result, 82, SecurityLevel.Admin, SecurityLevel.Normal));
                        result.Channels["P2"].Vars.Add("maxValue", new F30Double(result, 83, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    if (result.Channels.ContainsKey("T"))
                    {
                        result.Channels["T"].Vars.Add("minValue", new F30Double(result, 84, SecurityLevel.Admin, SecurityLevel.Normal));
                        result.Channels["T"].Vars.Add("maxValue", new F30Double(result, 85, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    if (result.Channels.ContainsKey("TOB1"))
                    {
                        result.Channels["TOB1"].Vars.Add("minValue", new F30Double(result, 86, SecurityLevel.Admin, SecurityLevel.Normal));
                        result.Channels["TOB1"].Vars.Add("maxValue", new F30Double(result, 87, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    if (result.Channels.ContainsKey("TOB2"))
                    {
                        result.Channels["TOB2"].Vars.Add("minValue", new F30Double(result, 88, SecurityLevel.Admin, SecurityLevel.Normal));
                        result.Channels["TOB2"].Vars.Add("maxValue", new F30Double(result, 89, SecurityLevel.Admin, SecurityLevel.Normal));
                    }
                    // Always runs. A failure here reaches the outer catch and gives null.
                    result.readConfiguration(con);
                    // Errors from readSettings are logged under their own message and give null;
                    // the finally block still closes the port.
                    if (readSettings)
                    {
                        try
                        {

                            result.readSettings(con);
                        }
                        catch (Exception e)
                        {
                            log.log(LogLevel.error, "TransmitterFactory.createTransmitter(): " + e.GetType().ToString() + " -> " + e.Message);
                            return null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches everything from opening, identifying, channel setup and configuration
                // reading. The caller therefore sees null rather than an exception.
                log.log(LogLevel.error, "TransmitterFactory.createTransmitter(): " + e.GetType().ToString() + " -> " + e.Message);
                return null;
            }
            finally
            {
                // Runs on every exit path, including the early null returns inside the lock. It
                // passes this, as open did.
                con.Com.close(this);
            }
            // Reached only after every step succeeded, so result is always fully built here.
            return result;
        }
	}
}
