using System;
using System.Collections.Generic;
using System.Linq;
using Garviza.Communication;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Issue 10: the protocol's error paths every job rests on, through a test line that returns canned frames.
    /// </summary>
    public class ProtocolTests
    {
        /// <summary>
        /// F30 at address 5: the good answer gives its float; a wrong CRC, the error frame 0x01 and
        /// an answer from another address each give their exception.
        /// </summary>
        [Fact]
        public void BadAnswersGiveTheirExceptions()
        {
            byte[] one = { 0x3F, 0x80, 0, 0 };
            Assert.Equal(1.0, Protocol(Frame(5, 0x1E, one)).F30(5, 80));

            byte[] wrongCrc = Frame(5, 0x1E, one);
            wrongCrc[wrongCrc.Length - 1] ^= 0xFF;
            Assert.Throws<crcException>(() => Protocol(wrongCrc).F30(5, 80));
            Assert.Throws<NotImplementedFunctionException>(() => Protocol(Frame(5, 0x9E, 0x01)).F30(5, 80));
            Assert.Throws<AnswerException>(() => Protocol(Frame(6, 0x1E, one)).F30(5, 80));
        }

        /// <summary>
        /// A device that answers "not initialized" (0x20) is woken with F48 and asked again.
        /// </summary>
        [Fact]
        public void NotInitializedDeviceIsWokenAndAskedAgain()
        {
            var line = new TestLine(Frame(5, 0x9E, 0x20), Frame(5, 0x30, 5, 20, 5, 51, 0, 0), Frame(5, 0x1E, 0x3F, 0x80, 0, 0));
            Assert.Equal(1.0, new GarvizaProtocoll(line).F30(5, 80));
            Assert.Equal(new byte[] { 0x1E, 0x30, 0x1E }, line.Sent.Select(f => f[1]));
        }

        /// <summary>
        /// A Modbus read that times out leaves the device functions their CRC byte order.
        /// </summary>
        [Fact]
        public void ModbusTimeoutLeavesDeviceCrcOrder()
        {
            GarvizaProtocoll p = new GarvizaProtocoll(new TestLine(new byte[0], Frame(5, 0x1E, 0x3F, 0x80, 0, 0)));
            Assert.Throws<TimeoutException>(() => p.F3_MODBUS(5, 0, 1));
            Assert.Equal(1.0, p.F30(5, 80));
        }

        private static GarvizaProtocoll Protocol(byte[] answer)
        {
            return new GarvizaProtocoll(new TestLine(answer));
        }

        /// <summary>
        /// Address, function and data followed by the CRC16 (Modbus), high byte first as the device functions send it.
        /// </summary>
        private static byte[] Frame(byte address, byte function, params byte[] data)
        {
            List<byte> f = new List<byte> { address, function };
            f.AddRange(data);
            ushort crc = 0xFFFF;
            foreach (byte b in f)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            f.Add((byte)(crc >> 8));
            f.Add((byte)crc);
            return f.ToArray();
        }

        /// <summary>
        /// A line that answers each request with the next canned frame; a frame shorter than
        /// expected ends in a timeout after its bytes, as the TCP line does.
        /// </summary>
        private class TestLine : ICommunication
        {
            private readonly Queue<byte[]> answers;

            public List<byte[]> Sent = new List<byte[]>();

            public TestLine(params byte[][] answers)
            {
                this.answers = new Queue<byte[]>(answers);
            }

            public string Name => "test";

            public bool EchoOn { get; set; }

            public bool AutoEcho { get; set; }

            public bool IsOpen => true;

            public int Speed => 100;

            public object Interface { get; set; }

            public event CommunicationDelegate SettingsChanged
            {
                add { }
                remove { }
            }

            public void send(byte[] command, out byte[] rcfBuffer, int readByteCount)
            {
                this.Sent.Add(command);
                byte[] answer = this.answers.Dequeue();
                rcfBuffer = new byte[readByteCount];
                Array.Copy(answer, rcfBuffer, Math.Min(answer.Length, readByteCount));
                if (answer.Length < readByteCount)
                {
                    throw new TimeoutException("test line");
                }
            }

            public void send(byte[] command, out byte[] rcfBuffer, byte endSign)
            {
                throw new NotSupportedException();
            }

            public void open(object sender)
            {
            }

            public void close(object sender)
            {
            }

            public void setConfig(Dictionary<string, object> newConfig)
            {
            }

            public bool setConfig(string key, object value)
            {
                return false;
            }

            public object getConfig(string key)
            {
                return null;
            }

            public Dictionary<string, object> getConfigCopy()
            {
                return new Dictionary<string, object>();
            }
        }
    }
}
