// Stands in for the two-wire transmitter bus (no hardware here) behind a TCP port: echoes every
// byte, then answers each complete frame addressed to one of its transmitters or to 250.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceSimulator
{
    /// <summary>
    /// A bus of simulated transmitters served on 127.0.0.1. Frames are address, function, data and
    /// a CRC16 (Modbus RTU); the answer carries the request's address and its CRC in the same byte
    /// order as the request's (high byte first for the device functions, low byte first for Modbus).
    /// A frame to 250 is answered by the first transmitter.
    /// </summary>
    public class Bus
    {
        private TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        /// <summary>
        /// The transmitters on the bus, in the order they were added.
        /// </summary>
        public List<SimTransmitter> Transmitters { get; } = new List<SimTransmitter>();

        /// <summary>
        /// A bus with one transmitter per device file.
        /// </summary>
        public Bus(params string[] files)
        {
            foreach (string file in files)
            {
                this.Add(File.ReadAllText(file));
            }
        }

        /// <summary>
        /// Adds a transmitter described by the text of a device file.
        /// </summary>
        public SimTransmitter Add(string text)
        {
            SimTransmitter t = SimTransmitter.Parse(text);
            lock (this)
            {
                this.Transmitters.Add(t);
            }
            return t;
        }

        /// <summary>
        /// The transmitter at an address (250: the first one), or null.
        /// </summary>
        public SimTransmitter Find(byte address)
        {
            lock (this)
            {
                if (address == 250)
                {
                    return this.Transmitters.Count > 0 ? this.Transmitters[0] : null;
                }
                return this.Transmitters.Find(t => t.Address == address);
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0: a free port) and returns the port in use.
        /// </summary>
        public int Start(int port)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            new Thread(this.accept) { IsBackground = true }.Start();
            return ((IPEndPoint)this.listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Stops listening and drops all connections.
        /// </summary>
        public void Stop()
        {
            this.listener?.Stop();
            lock (this.clients)
            {
                this.clients.ForEach(c => c.Close());
                this.clients.Clear();
            }
        }

        private void accept()
        {
            try
            {
                while (true)
                {
                    TcpClient c = this.listener.AcceptTcpClient();
                    c.NoDelay = true;
                    lock (this.clients)
                    {
                        this.clients.Add(c);
                    }
                    new Thread(() => this.serve(c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private void serve(TcpClient c)
        {
            List<byte> pending = new List<byte>();
            byte[] read = new byte[1024];
            try
            {
                NetworkStream s = c.GetStream();
                int n;
                while ((n = s.Read(read, 0, read.Length)) > 0)
                {
                    List<byte> reply = new List<byte>();
                    for (int i = 0; i < n; i++)
                    {
                        reply.Add(read[i]);
                        pending.Add(read[i]);
                    }
                    reply.AddRange(this.process(pending));
                    s.Write(reply.ToArray(), 0, reply.Count);
                }
            }
            catch (Exception)
            {
                // connection closed
            }
            finally
            {
                c.Close();
                lock (this.clients)
                {
                    this.clients.Remove(c);
                }
            }
        }

        /// <summary>
        /// Takes every complete frame out of the pending bytes (dropping the bytes before it) and
        /// returns the answers; leading bytes that can't start a frame are dropped.
        /// </summary>
        private List<byte> process(List<byte> b)
        {
            List<byte> answers = new List<byte>();
            while (true)
            {
                int start = 0, length = 0;
                for (; start < b.Count && length <= 0; start++)
                {
                    length = frameLength(b, start);
                }
                if (length <= 0)
                {
                    break;
                }
                start--;
                int order = crcOrder(b, start, length);
                byte[] request = b.GetRange(start, length - 2).ToArray();
                b.RemoveRange(0, start + length);
                SimTransmitter t = this.Find(request[0]);
                if (t == null)
                {
                    continue;
                }
                byte[] payload;
                lock (this)
                {
                    payload = t.Answer(request);
                }
                List<byte> answer = new List<byte> { request[0], (byte)(payload == null ? request[1] | 0x80 : request[1]) };
                answer.AddRange(payload ?? new byte[] { 0x01 });
                ushort crc = crc16(answer, 0, answer.Count);
                answer.Add((byte)(order == 1 ? crc >> 8 : crc));
                answer.Add((byte)(order == 1 ? crc : crc >> 8));
                answers.AddRange(answer);
            }
            while (b.Count > 0 && frameLength(b, 0) < 0)
            {
                b.RemoveAt(0);
            }
            if (b.Count > 512)
            {
                b.Clear();
            }
            return answers;
        }

        /// <summary>
        /// Length with CRC of a valid frame starting at i; 0 while it may still become one; -1 if
        /// none starts there. Lengths are the requests GarvizaProtocoll sends; F34, F35 and
        /// unknown functions have no fixed length and are taken at the first CRC that fits.
        /// </summary>
        private static int frameLength(List<byte> b, int i)
        {
            int n = b.Count - i;
            if (n < 2)
            {
                return 0;
            }
            int[] lengths;
            switch (b[i + 1])
            {
                case 0x15: case 0x65: lengths = new[] { 10 }; break;
                case 0x1E: case 0x20: case 0x42: case 0x49: case 0x64: case 0x6A: lengths = new[] { 5 }; break;
                case 0x1F: case 0x6B: lengths = new[] { 9 }; break;
                case 0x21: lengths = new[] { 6 }; break;
                case 0x30: lengths = new[] { 4, 6 }; break;
                case 0x40: case 0x41: lengths = new[] { 7 }; break;
                case 0x45: lengths = new[] { 4 }; break;
                case 0x5F: lengths = new[] { 5, 9 }; break;
                case 0x03: case 0x06: lengths = new[] { 8 }; break;
                case 0x10: lengths = n < 7 ? null : new[] { 9 + b[i + 6] }; break;
                default:
                    for (int length = 4; length <= n; length++)
                    {
                        if (crcOrder(b, i, length) > 0)
                        {
                            return length;
                        }
                    }
                    return n < 64 ? 0 : -1;
            }
            if (lengths == null)
            {
                return 0;
            }
            bool wait = false;
            foreach (int length in lengths)
            {
                if (length > n)
                {
                    wait = true;
                }
                else if (crcOrder(b, i, length) > 0)
                {
                    return length;
                }
            }
            return wait ? 0 : -1;
        }

        /// <summary>
        /// 1 if the frame ends in its CRC high byte first, 2 if low byte first, 0 if neither.
        /// </summary>
        private static int crcOrder(List<byte> b, int i, int length)
        {
            ushort crc = crc16(b, i, length - 2);
            byte first = b[i + length - 2], second = b[i + length - 1];
            if (first == (byte)(crc >> 8) && second == (byte)crc)
            {
                return 1;
            }
            return first == (byte)crc && second == (byte)(crc >> 8) ? 2 : 0;
        }

        /// <summary>
        /// Modbus RTU CRC16: polynomial 0xA001, start 0xFFFF.
        /// </summary>
        private static ushort crc16(List<byte> b, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
