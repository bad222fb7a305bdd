using System;
using System.IO;
using System.Linq;
using DeviceSimulator;
using Garviza.Communication;
using Garviza.Device;
using Xunit;

// The program's parts are singletons (lines, units, language, measuring threads): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garviza.Tests
{
    /// <summary>
    /// The device stand-in on a free port, reached as the program reaches a TCP gateway: through
    /// CommunicationManager with "127.0.0.1:port".
    /// </summary>
    public sealed class Sim : IDisposable
    {
        public Bus Bus { get; }
        public int Port { get; }
        public GarvizaProtocoll Protocol { get; }

        /// <param name="files">Device files of stubs/DeviceSimulator/devices, e.g. "ts30.txt".</param>
        public Sim(params string[] files)
        {
            this.Bus = new Bus(files.Select(f => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices", f)).ToArray());
            this.Port = this.Bus.Start(0);
            this.Protocol = CommunicationManager.Instance.getKPProtocol("127.0.0.1:" + this.Port);
        }

        /// <summary>
        /// Finds the transmitter at the address as the program's search does.
        /// </summary>
        public Transmitter Find(byte address)
        {
            return TransmitterFactory.Instance.createTransmitter(this.Protocol, this.Protocol.Com.getConfigCopy(), address);
        }

        public void Dispose()
        {
            this.Bus.Stop();
        }
    }
}
