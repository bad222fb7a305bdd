// Stands in for one transmitter (no hardware here): its memory, loaded from a small text file,
// and its answers to the device functions.
//
// File format: one "key value..." per line, '#' starts a comment, numbers are decimal or 0x hex,
// floats use a dot. Anything not given reads 0.
//   class C / group G / year Y / week W    identification answered by F48
//   status S0 S1                           the two status bytes after them in F48
//   serial N                               F69
//   address A                              bus address (F66)
//   f30 INDEX FLOAT                        coefficient (F30/F31)
//   f32 INDEX BYTE                         byte (F32/F33)
//   f100 INDEX B0 B1 B2 B3 B4              block (F100/F101/F21); block 2 bytes 0|1 = channel mask
//   f106 INDEX B0 B1 B2 B3                 block (F106/F107)
//   ram ADDRESS BYTES... / rom ADDRESS BYTES...   memory (F64/F34, F65/F35)
//   modbus REGISTER VALUES...              16-bit registers from REGISTER on (Modbus 3/6/16)
//   value CHANNEL FLOAT                    measured value of a channel (F73)
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DeviceSimulator
{
    /// <summary>
    /// The memory of one simulated transmitter. Tests read and change the public members to set
    /// up a case and to check what a write changed.
    /// </summary>
    public class SimTransmitter
    {
        /// <summary>
        /// F95 command -> F73 channel it zeroes (-1: none). The models pass the pairs (0,1) for P1,
        /// (2,3) for P2, (6,7) for CH0, (8,9) for T, (10,11) for TOB1, (12,13) for TOB2.
        /// </summary>
        private static readonly int[] zeroChannel = { 1, 1, 2, 2, -1, -1, 0, 0, 3, 3, 4, 4, 5, 5 };

        /// <summary>
        /// Bus address, identification (F48), the two F48 status bytes and the serial number (F69).
        /// </summary>
        public byte Address, Class, Group, Year, Week;
        public byte[] Status = new byte[2];
        public int Serial;
        /// <summary>
        /// Coefficients, bytes, blocks, memory and registers by index; a missing entry reads 0.
        /// </summary>
        public Dictionary<byte, float> F30 = new Dictionary<byte, float>();
        public Dictionary<byte, byte> F32 = new Dictionary<byte, byte>();
        public Dictionary<byte, byte[]> F100 = new Dictionary<byte, byte[]>();
        public Dictionary<byte, byte[]> F106 = new Dictionary<byte, byte[]>();
        public Dictionary<int, byte> Ram = new Dictionary<int, byte>();
        public Dictionary<int, byte> Rom = new Dictionary<int, byte>();
        public Dictionary<int, ushort> Modbus = new Dictionary<int, ushort>();
        /// <summary>
        /// Raw channel values; F73 answers the value minus the channel's offset.
        /// </summary>
        public Dictionary<byte, float> Values = new Dictionary<byte, float>();
        /// <summary>
        /// Offsets set by zeroing (F95).
        /// </summary>
        public Dictionary<byte, float> Offsets = new Dictionary<byte, float>();

        /// <summary>
        /// Builds a transmitter from the text of a device file.
        /// </summary>
        public static SimTransmitter Parse(string text)
        {
            SimTransmitter t = new SimTransmitter();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                switch (w[0].ToLowerInvariant())
                {
                    case "class": t.Class = (byte)num(w[1]); break;
                    case "group": t.Group = (byte)num(w[1]); break;
                    case "year": t.Year = (byte)num(w[1]); break;
                    case "week": t.Week = (byte)num(w[1]); break;
                    case "status": t.Status = bytes(w, 1, 2); break;
                    case "serial": t.Serial = num(w[1]); break;
                    case "address": t.Address = (byte)num(w[1]); break;
                    case "f30": t.F30[(byte)num(w[1])] = float.Parse(w[2], CultureInfo.InvariantCulture); break;
                    case "f32": t.F32[(byte)num(w[1])] = (byte)num(w[2]); break;
                    case "f100": t.F100[(byte)num(w[1])] = bytes(w, 2, 5); break;
                    case "f106": t.F106[(byte)num(w[1])] = bytes(w, 2, 4); break;
                    case "ram":
                    case "rom":
                        Dictionary<int, byte> mem = w[0].ToLowerInvariant() == "ram" ? t.Ram : t.Rom;
                        for (int i = 2; i < w.Length; i++)
                        {
                            mem[num(w[1]) + i - 2] = (byte)num(w[i]);
                        }
                        break;
                    case "modbus":
                        for (int i = 2; i < w.Length; i++)
                        {
                            t.Modbus[num(w[1]) + i - 2] = (ushort)num(w[i]);
                        }
                        break;
                    case "value": t.Values[(byte)num(w[1])] = float.Parse(w[2], CultureInfo.InvariantCulture); break;
                    default: throw new FormatException("unknown key: " + line);
                }
            }
            return t;
        }

        /// <summary>
        /// The value F73 answers for a channel: raw value minus offset.
        /// </summary>
        public float Measure(byte channel)
        {
            return get(this.Values, channel) - get(this.Offsets, channel);
        }

        /// <summary>
        /// Answers one request (address, function, data; no CRC) with the payload that follows
        /// address and function in the answer, or null for a function it doesn't know.
        /// </summary>
        public byte[] Answer(byte[] r)
        {
            byte[] ack = { 0 };
            switch (r[1])
            {
                case 0x15: // F21: store a 5-byte value (kept with the F100 blocks)
                case 0x65: // F101
                    this.F100[r[2]] = sub(r, 3, 5);
                    return ack;
                case 0x1E: // F30
                    return be(BitConverter.GetBytes(get(this.F30, r[2])));
                case 0x1F: // F31
                    this.F30[r[2]] = BitConverter.ToSingle(be(sub(r, 3, 4)), 0);
                    return ack;
                case 0x20: // F32
                    return new[] { get(this.F32, r[2]) };
                case 0x21: // F33
                    this.F32[r[2]] = r[3];
                    return ack;
                case 0x22: // F34: RAM
                case 0x23: // F35: ROM
                    Dictionary<int, byte> mem = r[1] == 0x22 ? this.Ram : this.Rom;
                    for (int i = 4; i < r.Length; i++)
                    {
                        mem[(r[2] << 8 | r[3]) + i - 4] = r[i];
                    }
                    return ack;
                case 0x30: // F48 (also F48I with two extra bytes)
                    return new[] { this.Class, this.Group, this.Year, this.Week, this.Status[0], this.Status[1] };
                case 0x40: // F64: RAM
                case 0x41: // F65: ROM
                    byte[] read = new byte[r[4]];
                    for (int i = 0; i < read.Length; i++)
                    {
                        read[i] = get(r[1] == 0x40 ? this.Ram : this.Rom, (r[2] << 8 | r[3]) + i);
                    }
                    return read;
                case 0x42: // F66: 0 reads the address, another value sets it
                    if (r[2] != 0)
                    {
                        this.Address = r[2];
                    }
                    return new[] { this.Address };
                case 0x45: // F69
                    return be(BitConverter.GetBytes(this.Serial));
                case 0x49: // F73: value, then status 0
                    byte[] v = be(BitConverter.GetBytes(this.Measure(r[2])));
                    return new[] { v[0], v[1], v[2], v[3], (byte)0 };
                case 0x5F: // F95: zero the channel, to 0 or to the value passed
                    int ch = r[2] < zeroChannel.Length ? zeroChannel[r[2]] : -1;
                    if (ch >= 0)
                    {
                        float target = r.Length >= 7 ? BitConverter.ToSingle(be(sub(r, 3, 4)), 0) : 0f;
                        this.Offsets[(byte)ch] = get(this.Values, (byte)ch) - target;
                    }
                    return ack;
                case 0x64: // F100
                    return this.F100.ContainsKey(r[2]) ? (byte[])this.F100[r[2]].Clone() : new byte[5];
                case 0x6A: // F106
                    return this.F106.ContainsKey(r[2]) ? (byte[])this.F106[r[2]].Clone() : new byte[4];
                case 0x6B: // F107
                    this.F106[r[2]] = sub(r, 3, 4);
                    return ack;
                case 0x03: // Modbus read holding registers: byte count, then the registers
                    int start = r[2] << 8 | r[3], count = r[4] << 8 | r[5];
                    byte[] regs = new byte[1 + 2 * count];
                    regs[0] = (byte)(2 * count);
                    for (int i = 0; i < count; i++)
                    {
                        ushort reg = get(this.Modbus, start + i);
                        regs[1 + 2 * i] = (byte)(reg >> 8);
                        regs[2 + 2 * i] = (byte)reg;
                    }
                    return regs;
                case 0x06: // Modbus write one register: answers register and value
                    this.Modbus[r[2] << 8 | r[3]] = (ushort)(r[4] << 8 | r[5]);
                    return sub(r, 2, 4);
                case 0x10: // Modbus write registers: answers start and count
                    for (int i = 0; i < (r[4] << 8 | r[5]); i++)
                    {
                        this.Modbus[(r[2] << 8 | r[3]) + i] = (ushort)(r[7 + 2 * i] << 8 | r[8 + 2 * i]);
                    }
                    return sub(r, 2, 4);
            }
            return null;
        }

        private static V get<K, V>(Dictionary<K, V> d, K key)
        {
            V v;
            return d.TryGetValue(key, out v) ? v : default(V);
        }

        /// <summary>
        /// Reverses little-endian host bytes to the big-endian order on the bus (and back).
        /// </summary>
        private static byte[] be(byte[] b)
        {
            Array.Reverse(b);
            return b;
        }

        private static byte[] sub(byte[] b, int offset, int count)
        {
            byte[] s = new byte[count];
            Array.Copy(b, offset, s, 0, count);
            return s;
        }

        private static int num(string s)
        {
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt32(s.Substring(2), 16) : int.Parse(s, CultureInfo.InvariantCulture);
        }

        private static byte[] bytes(string[] w, int from, int count)
        {
            byte[] b = new byte[count];
            for (int i = 0; i < count && from + i < w.Length; i++)
            {
                b[i] = (byte)num(w[from + i]);
            }
            return b;
        }
    }
}
