/*
 * Implements ICommunication over one TCP socket. open connects and may probe whether the remote
 * side echoes. send writes a command and polls Available until enough bytes arrive or
 * ReceiveTimeout passes. close disconnects only after every registered user has called close.
 * send, open, close and checkEcho lock on the instance. The read and write timeouts are mirrored
 * in a config dictionary so that the replacement socket built by close gets the same values.
 * SettingsChanged fires after a connect, a disconnect or a real timeout change.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace Garviza.Communication
{
    public class TcpCommunication : ICommunication
    {
        /// <summary>
        /// Interface returns and replaces this reference, and close swaps it for a fresh socket
        /// after disconnecting.
        /// </summary>
        private Socket sock = null;
        /// <summary>
        /// Holds "readtimeout" and "writetimeout" as boxed ints. They are seeded from the new
        /// socket in the constructor, updated by setConfig and copied onto the replacement socket
        /// in close.
        /// </summary>
        private Dictionary<string, object> config = new Dictionary<string, object>();

        public string Name
        {
            get
            {
                // Formatted as ip:port; the protocol class uses it in its log lines and exception
                // messages.
                return ip + ":" + port.ToString();
            }
        }

        /// <summary>
        /// EchoOn gibt an ob das Gerät am Port sendet sobald er etwas empfangen hat.
        /// Bei eingeschaltetem Echo müssen alle gesendeten Bytes wieder empfangen werden.
        /// </summary>
        public bool EchoOn
        {
            // checkEcho sets this during open when autoEcho is true. GarvizaProtocoll reads it to
            // decide how many bytes to await and where the answer starts.
            get
            {
                    return echoOn;
            }
            set
            {
                    echoOn = value;
            }
        }
        /// <summary>
        /// Only open reads this: when true, a successful connect is followed by checkEcho. Changing
        /// it while connected has no effect until the next connect.
        /// </summary>
        public bool AutoEcho
        {
            get
            {
                return autoEcho;
            }
            set
            {
                autoEcho = value;
            }
        }

        public bool IsOpen
        {
            get
            {
                // Socket.Connected reflects the state as of the last socket operation, so it can
                // stay true after the peer has gone.
                return sock.Connected;
            }
        }

        public int Speed
        {
            get
            {
                // Fixed at 100. GarvizaProtocoll.F48I sends its extended frame only when Speed is
                // 9600, so over this class it sends plain F48.
                return 100;
            }
        }

        public object Interface
        {
            get
            {
                return sock;
            }
            set
            {
                // A value that is not a Socket, including null, is ignored. A Socket replaces the
                // current one without changing config.
                if (value is Socket)
                {
                    sock = (Socket)value;
                }
            }
        }

        public event CommunicationDelegate SettingsChanged = null;

        /// <summary>
        /// verwaltet die Verbindung über eine TCP-Schnittstelle
        /// </summary>
        /// <param name="ip">ip des zu verbindenden Gerätes</param>
        /// <param name="port">port des zu verbindenden Programms</param>
        public TcpCommunication(string ip, int port)
            : this(ip, port, true)
        {
        }
        /// <summary>
        /// verwaltet die Verbindung über eine TCP-Schnittstelle
        /// </summary>
        /// <param name="ip">ip des zu verbindenden Gerätes</param>
        /// <param name="port">port des zu verbindenden Programms</param>
        public TcpCommunication(string ip, int port, bool autoEcho)
        {
            this.ip = ip;
            this.port = port;
            this.echoOn = false;
            this.autoEcho = autoEcho;
            // A new .NET socket starts with both timeouts at 0. The config entries therefore start
            // at 0, which makes send wait without limit until setConfig sets a read timeout.
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            config.Add("readtimeout", sock.ReceiveTimeout);
            config.Add("writetimeout", sock.SendTimeout);
        }

        /// <summary>
        /// Sends the single byte 101 and treats an answer whose first byte is also 101 as an echo.
        /// If the first attempt throws, it tries exactly once more. No answer within ReceiveTimeout
        /// there leaves echo off.
        /// </summary>
        private void checkEcho()
        {
            if (sock.Connected)
            {
                lock (this)
                {
                    // Cleared before probing, so every path that does not see the echoed byte
                    // leaves echo off.
                    echoOn = false;
                    try
                    {
                        byte[] command = new byte[1] { 101 };
                        byte[] answer;
                        // Waits for one byte. If ReceiveTimeout passes first, send throws
                        // TimeoutException and the catch block probes again.
                        this.send(command, out answer, 1);
                        if (answer[0] == 101)
                        {
                            echoOn = true;
                        }
                        return;
                    }
                    catch (Exception)
                    {
                        // In this attempt any exception other than TimeoutException leaves
                        // checkEcho and also open, which catches only SocketException.
                        byte[] command = new byte[1] { 101 };
                        byte[] answer;
                        try
                        {
                            this.send(command, out answer, 1);
                            if (answer[0] == 101)
                            {
                                echoOn = true;
                            }
                        }
                        catch (TimeoutException)
                        {
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a buffer of exactly readByteCount bytes. Bytes that never arrive stay 0. A
        /// SocketException is swallowed and leaves the buffer zero-filled. A ReceiveTimeout of 0
        /// waits without limit, as it does for the socket.
        /// </summary>
        public void send(byte[] command, out byte[] rcfBuffer, int readByteCount)
        {
            rcfBuffer = new byte[readByteCount];
            lock (this)
            {
                try
                {
                    // Bytes left over from an earlier exchange are read and discarded first, so
                    // the bytes read below come after this command.
                    if (sock.Available > 0)
                    {
                        //leeren Puffer
                        byte[] b = new byte[sock.Available];
                        sock.Receive(b, b.Length, SocketFlags.None);
                    }
                    sock.Send(command);
                    DateTime start = DateTime.Now;
                    // Polls every 10 ms. Example: with ReceiveTimeout 500 and readByteCount 8, the
                    // loop ends once 8 bytes are available or once 500 ms have passed since the
                    // command was sent.
                    while (sock.Available < readByteCount && (sock.ReceiveTimeout == 0 || (DateTime.Now - TimeSpan.FromMilliseconds((double)sock.ReceiveTimeout)) < start))
                    {
                        Thread.Sleep(10);
                    }
                    // The exception is thrown before any byte is received, so rcfBuffer, already
                    // allocated above, stays zero-filled for the caller.
                    if (sock.ReceiveTimeout != 0 && (DateTime.Now - TimeSpan.FromMilliseconds((double)sock.ReceiveTimeout)) > start)
                    {
                        throw new TimeoutException("IP-Timeout" + sock.RemoteEndPoint.ToString());
                    }
                    // Reads exactly readByteCount bytes; extra bytes stay in the socket until the
                    // next call discards them. When fewer are available, only those are read into
                    // the start of the buffer.
                    if (sock.Available >= readByteCount)
                    {
                        sock.Receive(rcfBuffer, readByteCount, SocketFlags.None);
                    }
                    else
                    {
                        if (sock.Available > 0)
                        {
                            sock.Receive(rcfBuffer, sock.Available, SocketFlags.None);
                        }
                    }
                    return;
                }
                catch (SocketException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Reads byte by byte until endSign arrives or ReceiveTimeout passes (0 waits without
        /// limit). A timeout returns whatever was read and throws nothing.
        /// </summary>
        public void send(byte[] command, out byte[] rcfBuffer, byte endSign)
        {
            // Index 0 is never written, because the buffer grows by one for each byte received.
            // Example: receiving 0x41 0x0D with endSign 0x0D yields {0, 0x41, 0x0D}.
            rcfBuffer = new byte[1];
            lock (this)
            {
                try
                {
                    sock.Send(command);
                    byte[] buf = new byte[1];
                    DateTime start = DateTime.Now;
                    do
                    {
                        if (sock.Available > 0)
                        {
                            // Reading one byte at a time lets the loop stop right after endSign,
                            // leaving later bytes in the socket. Unlike the other send, pending
                            // bytes are not discarded before the command.
                            sock.Receive(buf, 1, SocketFlags.None);
                            Array.Resize(ref rcfBuffer, rcfBuffer.Length + 1);
                            rcfBuffer[rcfBuffer.Length - 1] = buf[0];
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    } while ((buf[0] != endSign) && (sock.ReceiveTimeout == 0 || DateTime.Now - TimeSpan.FromMilliseconds((double)sock.ReceiveTimeout) < start));
                    return;
                }
                catch (SocketException)
                {
                    return;
                }
            }

        }

        /// <summary>
        /// Every open adds its sender and every close removes one entry. The socket is disconnected
        /// only when the list is empty. The same sender can be added more than once, and
        /// List.Remove takes out one occurrence per call.
        /// </summary>
        private List<object> useSocket = new List<object>();

        public void open(object sender)
        {
            useSocket.Add(sender);
            // When already connected, the sender is registered but nothing else happens and
            // SettingsChanged is not raised.
            if (!sock.Connected)
            {
                lock (this)
                {
                    try
                    {
                        sock.Connect(ip, port);
                        if (autoEcho)
                        {
                            // The echo probe runs before SettingsChanged, so listeners already see
                            // the final EchoOn value.
                            checkEcho();
                        }
                        if (this.SettingsChanged != null)
                        {
                            SettingsChanged(this);
                        }
                        return;
                    }
                    catch (SocketException)
                    {
                        // A failed connect is swallowed. The sender stays registered and IsOpen
                        // reports false.
                        return;
                    }
                }
            }
        }
        public void close(object sender)
        {
            // Removing a sender that was never added changes nothing, but the count check below
            // still runs.
            useSocket.Remove(sender);
            if (useSocket.Count == 0)
            {
                if (sock.Connected)
                {
                    lock (this)
                    {
                        try
                        {
                            sock.Disconnect(true);
                            // A fresh socket replaces the disconnected one so that a later open
                            // can connect again. It gets the configured timeouts, which send relies
                            // on (the old socket may report 0 once disconnected).
                            Socket newSock = new Socket(sock.AddressFamily, sock.SocketType, sock.ProtocolType);
                            newSock.ReceiveTimeout = (int)config["readtimeout"];
                            newSock.SendTimeout = (int)config["writetimeout"];
                            this.sock.Close();
                            this.sock = newSock;
                            if (this.SettingsChanged != null)
                            {
                                SettingsChanged(this);
                            }
                            return;
                        }
                        catch (SocketException)
                        {
                            // A SocketException here leaves the old socket in place and raises no
                            // event.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies each entry in turn. The |= makes changed true if any single key changed, and
        /// SettingsChanged fires at most once, after all entries.
        /// </summary>
        public void setConfig(Dictionary<string, object> newConfig)
        {
            bool changed = false;
            foreach (KeyValuePair<string, object> kvp in newConfig)
            {
                changed |= setConfig(kvp.Key, kvp.Value);
            }
            if (changed)
            {
                if (this.SettingsChanged != null)
                {
                    this.SettingsChanged(this);
                }
            }
        }
        /// <summary>
        /// Only "readtimeout" and "writetimeout" are recognized; other keys return false and are
        /// not stored. The value must be a boxed int, or the cast throws InvalidCastException. A
        /// value equal to the socket's current timeout is not written and returns false.
        /// </summary>
        public bool setConfig(string key, object value)
        {
            bool changed = false;
            if (sock != null)
            {
                switch (key)
                {
                    case "readtimeout":
                        int rt = (int)value;
                        if (rt != sock.ReceiveTimeout)
                        {
                            sock.ReceiveTimeout = rt;
                            config["readtimeout"] = rt;
                            changed = true;
                        }
                        break;
                    case "writetimeout":
                        int st = (int)value;
                        if (st != sock.SendTimeout)
                        {
                            sock.SendTimeout = st;
                            config["writetimeout"] = st;
                            changed = true;
                        }
                        break;
                }
            }
            return changed;
        }

        /// <summary>
        /// Returns null for a key that is not present instead of throwing.
        /// </summary>
        public object getConfig(string key)
        {
            if (config.ContainsKey(key))
            {
                return config[key];
            }
            return null;
        }
        /// <summary>
        /// Builds a new dictionary with the same keys and values. Because the stored values are
        /// boxed ints, changes to the copy do not reach this object's config.
        /// </summary>
        public Dictionary<string, object> getConfigCopy()
        {
            Dictionary<string, object> copy = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> kvp in config)
            {
                copy.Add(kvp.Key, kvp.Value);
            }
            return copy;
        }


        private bool autoEcho = false;
        private bool echoOn = false;
        private string ip;
        private int port;

    }
}
