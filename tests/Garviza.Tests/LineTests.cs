using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garviza.Communication;
using Garviza.Device;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Issue 6: the TCP line reopened and the serial line (job 15), each talking to the stand-in.
    /// </summary>
    public class LineTests
    {
        [Fact]
        public void TcpLineStillTalksWhenOpenedAgain()
        {
            using (Sim sim = new Sim("ts30.txt"))
            {
                ICommunication com = sim.Protocol.Com;
                com.open(this);
                com.close(this);
                com.open(this);
                try
                {
                    Assert.Equal(100001, sim.Protocol.F69(1));
                }
                finally
                {
                    com.close(this);
                }
            }
        }

        /// <summary>
        /// A line with the socket's default timeouts (0: no limit) waits for the answer; a device
        /// that does not answer the echo probe leaves echo off and the line open.
        /// </summary>
        [Fact]
        public void TcpLineWithoutTimeoutAndSilentDevice()
        {
            using (Sim sim = new Sim("ts30.txt"))
            {
                TcpCommunication com = new TcpCommunication("127.0.0.1", sim.Port);
                com.open(this);
                try
                {
                    Assert.Equal(100001, new GarvizaProtocoll(com).F69(1));
                }
                finally
                {
                    com.close(this);
                }
            }
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                TcpCommunication com = new TcpCommunication("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port);
                com.setConfig("readtimeout", 100);
                com.open(this);
                Assert.True(com.IsOpen);
                Assert.False(com.EchoOn);
                com.close(this);
            }
            finally
            {
                silent.Stop();
            }
        }

        /// <summary>
        /// A pty linked as /dev/ttyUSB&lt;n&gt; to the stand-in stands in for an RS-485 adapter; the
        /// test host preloads ptyshim.so so that Mono can set DTR/RTS on it.
        /// </summary>
        [Fact]
        public void SerialLineFindsTheTransmitter()
        {
            using (Sim sim = new Sim("ts30.txt"))
            {
                string name = Enumerable.Range(9, 90).Select(n => "/dev/ttyUSB" + n).First(n => !File.Exists(n));
                // Asked for before it is listed, the port is found once it is.
                Assert.Null(CommunicationManager.Instance.getKPProtocol(name));
                Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + name + " tcp:127.0.0.1:" + sim.Port) { UseShellExecute = false });
                try
                {
                    DateTime deadline = DateTime.Now.AddSeconds(30);
                    while (!File.Exists(name) && DateTime.Now < deadline)
                    {
                        Thread.Sleep(10);
                    }
                    CommunicationManager cm = CommunicationManager.Instance;
                    cm.updateComports();
                    Assert.Contains(name, cm.Comports.Keys);
                    GarvizaProtocoll protocol = cm.getKPProtocol(name);
                    Assert.IsType<SerialCommunication>(protocol.Com);
                    // A busy test machine may delay the pty relay beyond the line's 200 ms.
                    protocol.Com.setConfig("readtimeout", 2000);
                    Transmitter t = TransmitterFactory.Instance.createTransmitter(protocol, protocol.Com.getConfigCopy(), 1);
                    Assert.NotNull(t);
                    Assert.Equal(5, t.DeviceClass);
                    Assert.Equal(20, t.DeviceGroup);
                    Assert.Equal(100001, t.SN);
                }
                finally
                {
                    if (!socat.HasExited)
                    {
                        socat.Kill();
                    }
                    socat.WaitForExit();
                    File.Delete(name);
                }
            }
        }
    }
}
