using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace Garviza.Communication
{
    /// <summary>
    /// Keeps one serial port. It is shared by every caller that opened it and is closed only when
    /// the last of them closes.
    /// </summary>
    public class SerialCommunication : ICommunication
    {
        private SerialPort port = null;
        private Dictionary<string, object> config = new Dictionary<string, object>();

        public string Name
        {
            get
            {
                return port.PortName;
            }
        }

        /// <summary>
        /// EchoOn gibt an ob das Gerät am Port sendet sobald er etwas empfangen hat.
        /// Bei eingeschaltetem Echo müssen alle gesendeten Bytes wieder empfangen werden.
        /// </summary>
        public bool EchoOn
        {
            get
            {
                return echoOn;
            }
            set
            {
                echoOn = value;
            }
        }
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
                return port.IsOpen;
            }
        }

        /// <summary>
        /// The baud rate of the port.
        /// </summary>
        public int Speed
        {
            get
            {
                return port.BaudRate;
            }
        }

        public object Interface
        {
            get
            {
                return port;
            }
            set
            {
                if (value is SerialPort)
                {
                    port = (SerialPort)value;
                }
            }
        }

        public event CommunicationDelegate SettingsChanged = null;

        /// <summary>
        /// verwaltet die Verbindung über eine serielle Schnittstelle
        /// </summary>
        /// <param name="port">die Schnittstelle mit ihren Leitungseinstellungen</param>
        public SerialCommunication(SerialPort port)
        {
            this.port = port;
            this.echoOn = false;
            this.autoEcho = true;
            // The line settings are kept as int, so a transmitter's comConfig built from this
            // copy stays XML-serialisable.
            config.Add("readtimeout", port.ReadTimeout);
            config.Add("writetimeout", port.WriteTimeout);
            config.Add("baud", port.BaudRate);
            config.Add("databits", port.DataBits);
            config.Add("parity", (int)port.Parity);
            config.Add("stopbits", (int)port.StopBits);
        }

        /// <summary>
        /// Sends the single byte 101 and treats an answer whose first byte is also 101 as an echo.
        /// No answer within ReadTimeout leaves echo off.
        /// </summary>
        private void checkEcho()
        {
            lock (this)
            {
                // Cleared first, so a failed probe leaves echo off.
                echoOn = false;
                try
                {
                    byte[] answer;
                    this.send(new byte[1] { 101 }, out answer, 1);
                    if (answer[0] == 101)
                    {
                        echoOn = true;
                    }
                }
                catch (TimeoutException)
                {
                }
            }
        }

        /// <summary>
        /// Returns a buffer of exactly readByteCount bytes. If no byte arrives for ReadTimeout
        /// milliseconds a TimeoutException is thrown, and the buffer, allocated before the send,
        /// holds the bytes read so far. An IOException is swallowed and leaves the rest zero.
        /// </summary>
        public void send(byte[] command, out byte[] rcfBuffer, int readByteCount)
        {
            rcfBuffer = new byte[readByteCount];
            lock (this)
            {
                try
                {
                    // Drops stale bytes from an earlier exchange so they are not read as this
                    // answer.
                    port.DiscardInBuffer();
                    port.Write(command, 0, command.Length);
                    int read = 0;
                    while (read < readByteCount)
                    {
                        read += port.Read(rcfBuffer, read, readByteCount - read);
                    }
                }
                catch (IOException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Reads byte by byte until endSign arrives or no byte comes for ReadTimeout. A timeout
        /// returns whatever was read and throws nothing.
        /// </summary>
        public void send(byte[] command, out byte[] rcfBuffer, byte endSign)
        {
            // Index 0 is a placeholder 0 and received bytes follow it, so the data starts at index
            // 1.
            rcfBuffer = new byte[1];
            lock (this)
            {
                try
                {
                    port.DiscardInBuffer();
                    port.Write(command, 0, command.Length);
                    int b;
                    do
                    {
                        b = port.ReadByte();
                        Array.Resize(ref rcfBuffer, rcfBuffer.Length + 1);
                        rcfBuffer[rcfBuffer.Length - 1] = (byte)b;
                    } while (b != endSign);
                }
                catch (TimeoutException)
                {
                    return;
                }
                catch (IOException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Reference list of open callers. Adding the same sender twice needs two closes.
        /// </summary>
        private List<object> usePort = new List<object>();

        public void open(object sender)
        {
            usePort.Add(sender);
            // Only the first open opens the port, and later opens just register the sender. An
            // IOException or UnauthorizedAccessException (port missing or in use) is swallowed,
            // so IsOpen must be checked afterwards.
            if (!port.IsOpen)
            {
                lock (this)
                {
                    try
                    {
                        port.Open();
                        if (autoEcho)
                        {
                            checkEcho();
                        }
                        if (this.SettingsChanged != null)
                        {
                            SettingsChanged(this);
                        }
                    }
                    catch (IOException)
                    {
                        return;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// The port is closed only when no registered sender remains. Closing an unknown sender
        /// still counts towards that.
        /// </summary>
        public void close(object sender)
        {
            usePort.Remove(sender);
            if (usePort.Count == 0 && port.IsOpen)
            {
                lock (this)
                {
                    port.Close();
                    if (this.SettingsChanged != null)
                    {
                        SettingsChanged(this);
                    }
                }
            }
        }

        /// <summary>
        /// Applies every entry and raises SettingsChanged at most once for the whole batch, and
        /// only if something changed.
        /// </summary>
        public void setConfig(Dictionary<string, object> newConfig)
        {
            bool changed = false;
            foreach (KeyValuePair<string, object> kvp in newConfig)
            {
                changed |= applyConfig(kvp.Key, kvp.Value);
            }
            if (changed && this.SettingsChanged != null)
            {
                this.SettingsChanged(this);
            }
        }
        /// <summary>
        /// Raises SettingsChanged if the value changed. Returns true only in that case.
        /// </summary>
        public bool setConfig(string key, object value)
        {
            bool changed = applyConfig(key, value);
            if (changed && this.SettingsChanged != null)
            {
                this.SettingsChanged(this);
            }
            return changed;
        }

        /// <summary>
        /// Recognises "readtimeout", "writetimeout", "baud", "databits", "parity" (the int of
        /// Parity) and "stopbits" (the int of StopBits), and ignores other keys. The value must be
        /// a boxed int, or the cast throws. Returns true only if the port value actually changed.
        /// </summary>
        private bool applyConfig(string key, object value)
        {
            if (!config.ContainsKey(key) || (int)config[key] == (int)value)
            {
                return false;
            }
            int v = (int)value;
            switch (key)
            {
                case "readtimeout":
                    port.ReadTimeout = v;
                    break;
                case "writetimeout":
                    port.WriteTimeout = v;
                    break;
                case "baud":
                    port.BaudRate = v;
                    break;
                case "databits":
                    port.DataBits = v;
                    break;
                case "parity":
                    port.Parity = (Parity)v;
                    break;
                case "stopbits":
                    port.StopBits = (StopBits)v;
                    break;
            }
            config[key] = v;
            return true;
        }

        /// <summary>
        /// Returns null for unknown keys.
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
        /// Shallow copy, so changing it does not touch this connection's settings.
        /// </summary>
        public Dictionary<string, object> getConfigCopy()
        {
            return new Dictionary<string, object>(config);
        }


        private bool autoEcho = false;
        private bool echoOn = false;

    }
}
