namespace Garviza.Communication{
    public delegate void CommunicationDelegate(ICommunication sc);
    /// <summary>
    /// Transport-neutral channel used by protocols for both serial and TCP connections.
    /// </summary>
    public interface ICommunication{
        #region Properties
            string Name{get;}
            bool EchoOn { get; set; }
            bool AutoEcho { get; set; }
            bool IsOpen { get; }
            int Speed { get; }
            object Interface { get; set; }
        #endregion

        #region Communication

        /// <summary>
        /// The two overloads differ in where the reply ends: after a given byte count, or at an end
        /// byte.
        /// </summary>
        void send(byte[] command,out byte[] rcfBuffer,int readByteCount);
        void send(byte[] command,out byte[] rcfBuffer,byte endSign);

        void open(object sender);
        void close(object sender);
        #endregion

        #region Config

            /// <summary>
            /// Entfernt alle Werte aus der alten Config und überträgt die Werte aus dem übergebenen Dictionary.
            /// 
            /// Wird ein SettingChanged Event generiert !!!
            /// </summary>
            /// <param name="newConfig">Neue Werte</param>
            void setConfig(System.Collections.Generic.Dictionary<string,object> newConfig);
            /// <summary>
            /// Setzt einen Value
            /// Wird ein SettingChanged Event generiert !!!
            /// </summary>
            /// <param name="key">Config name</param>
            /// <param name="value">config value</param>
            /// <returns>true falls sich der Wert dadurch geändert hat</returns>
            bool setConfig(string key,object value);
            /// <summary>
            /// Liefert einen Value zu einem Key zurück. Falls kein Wert vorhanden sein sollte null
            /// </summary>
            /// <param name="key">config name for value</param>
            /// <returns>Wert aus config </returns>
            object getConfig(string key);
            /// <summary>
            /// Returns the whole config at once, unlike getConfig, which reads a single key.
            /// </summary>
            System.Collections.Generic.Dictionary<string, object> getConfigCopy();
        #endregion

        /// <summary>
        /// Raised by both setConfig overloads, as their docs state.
        /// </summary>
        event CommunicationDelegate SettingsChanged;
    }

    /// <summary>
    /// A protocol works over exactly one ICommunication.
    /// </summary>
    public interface IProtocoll{
        ICommunication Com{get;}
    }

}
