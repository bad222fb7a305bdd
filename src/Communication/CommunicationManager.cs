namespace Garviza.Communication{
    using System.IO.Ports;
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// Holds one GarvizaProtocoll per key: a serial port name, or "ip:port" for TCP. Serial and
    /// TCP channels are cached separately, so every protocol for a key wraps the same channel.
    /// </summary>
    public class CommunicationManager{
        #region singleton

        private static CommunicationManager instance=null;
        public static CommunicationManager Instance{
            get{
                // Created on first access. The constructor is protected, so other code goes
                // through Instance.
                if(instance==null){
                    instance=new CommunicationManager();
                }
                return CommunicationManager.instance;
            }
        }

        #endregion

        #region Attributes / Properties

        protected Dictionary<string,SerialCommunication> comports;
        public Dictionary<string,SerialCommunication> Comports{
            get{return comports;}
        }

        protected Dictionary<string,TcpCommunication> ips;
        public Dictionary<string,TcpCommunication> TcpPorts{
            get{return ips;}
        }

        protected Dictionary<string,GarvizaProtocoll> garvizaProtocolls;
        public Dictionary<string,GarvizaProtocoll> GarvizaProtocolls{
            get{
				return garvizaProtocolls;
            }
        }
        #endregion

        /// <summary>
        /// Registers a protocol for every serial port listed at startup. TCP endpoints are added
        /// only when requested.
        /// </summary>
        protected CommunicationManager(){
            garvizaProtocolls=new Dictionary<string, GarvizaProtocoll>();
            comports=new Dictionary<string, SerialCommunication>();
            ips=new Dictionary<string, TcpCommunication>();

            string[] names=SerialPort.GetPortNames();
            foreach(string portname in names){
                garvizaProtocolls.Add(portname,createSerialKPProtocoll(portname));
            }
        }

        public GarvizaProtocoll getKPProtocol(string ip,int port){
            // The key is the ip, a colon and the port. A later call with the same pair returns the
            // cached protocol.
            string key=ip+":"+port.ToString();
            if(!garvizaProtocolls.ContainsKey(key)){
				garvizaProtocolls.Add(key,createTcpKPProtocoll(ip,port));
            }
            return garvizaProtocolls[key];
        }

        public GarvizaProtocoll getKPProtocol(string name){
            if(name=="") return null;
            // A name containing a colon is read as "ip:port", and any further parts are ignored.
            // If the port text does not parse, port 5000 is used.
            if(name.Contains(":")){
                string[] parts=name.Split(':');
                int port;
                if(!Int32.TryParse(parts[1],out port)) port=5000;
                return getKPProtocol(parts[0],port);
            }
            if(!garvizaProtocolls.ContainsKey(name)){
                GarvizaProtocoll newkp=createSerialKPProtocoll(name);
                // The name is not a currently listed serial port. The first cached protocol whose
                // channel name contains "COM" is returned instead, in dictionary order, or null.
                // Nothing is cached then, so a later call finds the port once it is listed.
                if(newkp == null){
                    //es gibt keinen anderen com port; vlt. ist die ausgewählte com im netzwerk
                    foreach(GarvizaProtocoll p in garvizaProtocolls.Values){
                        if(p.Com.Name.Contains("COM")){
                            return p;
                        }
                    }
                    return null;
                }
                garvizaProtocolls.Add(name,newkp);
            }
            return garvizaProtocolls[name];
        }

        private GarvizaProtocoll createTcpKPProtocoll(string ip,int port){
            string key=ip+":"+port.ToString();
            if(!ips.ContainsKey(key)){
                TcpCommunication newcom=new TcpCommunication(ip,port);
                // TCP channels get longer timeouts than serial ports (5000 against 200).
                newcom.setConfig("readtimeout",5000);
                newcom.setConfig("writetimeout",5000);
                ips.Add(key,newcom);
            }
            // This returns a new protocol object around the shared channel on each call.
            return new GarvizaProtocoll(ips[key]);
        }

        private GarvizaProtocoll createSerialKPProtocoll(string comport){
            if(!comports.ContainsKey(comport)){
                SerialPort port=createKPComport(comport);
                if(port == null) return null;
                SerialCommunication newcom=new SerialCommunication(port);
                comports.Add(comport,newcom);
            }
            return new GarvizaProtocoll(comports[comport]);
        }

        private SerialPort createKPComport(string comport){
            // Returns null when the name is not in the current port list, so callers must check
            // for null.
            if(Array.IndexOf(SerialPort.GetPortNames(),comport)<0){
                // Die comport ist nicht verfübar
                return null;
            }
            // Fixed line settings: 9600 baud, 8 data bits, no parity, one stop bit, DTR and RTS
            // raised, and 200 ms read and write timeouts.
            return new SerialPort(comport,9600,Parity.None,8,StopBits.One){DtrEnable = true,RtsEnable = true,ReadTimeout = 200,WriteTimeout = 200 };
        }

        /// <summary>
        /// Brings comports in line with the current port list and returns the names under "add" and
        /// "remove". Only comports changes, so protocols already built for removed ports stay in
        /// garvizaProtocolls.
        /// </summary>
        public Dictionary<string,List<string>> updateComports(){
            List<string> toDelete=new List<string>();
            Dictionary<string,List<string>> rtn=new Dictionary<string, List<string>>();
            rtn.Add("add",new List<string>());
            rtn.Add("remove",new List<string>());
            
            // erst alle vorhandenen löschen, die bei Prüfung auch da sind schon gelöscht
            toDelete.AddRange(comports.Keys);

            // check vorhandene Ports
            string[] spNames=SerialPort.GetPortNames();
            // Every known port starts as a candidate for removal. Ports that are still listed are
            // taken off that list.
            foreach(string sp in spNames){
                // Port bereits vorhanden?
                if(comports.ContainsKey(sp)){
                    toDelete.Remove(sp);
                }else{
                    // Port noch nicht vorhanden, dann hinzufügen
                    comports.Add(sp,new SerialCommunication(this.createKPComport(sp)));

                    rtn["add"].Add(sp);
                }               
            }

            // lösche nicht mehr vorhandene Comports
            foreach(string del in toDelete){
                // This only drops the dictionary entry. The port is not closed here.
                comports.Remove(del);
                rtn["remove"].Add(del);
            }
            return rtn;
        }
    }
}
