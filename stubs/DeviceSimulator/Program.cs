// Stands in for the transmitter hardware: starts a simulated transmitter bus on a TCP port.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DeviceSimulator
{
    /// <summary>
    /// Command line: DeviceSimulator.exe --port N FILE... (N = 0 takes a free port). Prints the
    /// port in use as the first line and serves until killed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Entry point.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 0;
            List<string> files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else
                {
                    files.Add(args[i]);
                }
            }
            if (files.Count == 0)
            {
                Console.Error.WriteLine("usage: DeviceSimulator.exe --port N FILE...");
                return 2;
            }
            Bus bus = new Bus(files.ToArray());
            int used = bus.Start(port);
            Console.WriteLine("listening on 127.0.0.1:" + used);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
