namespace Garviza.Measurement{
    using System;
    using System.Collections.Generic;
	using Garviza.Communication;


    /// <summary>
    /// One measuring channel of a device. Measure returns a single MeasureData.
    /// </summary>
    public interface IConnection{
        MeasureData Measure();
        string Unit{get;set;}
        string Name { get; set; }
        int Number { get; set; }
        /// <summary>
        /// Points back to the device that owns this connection.
        /// </summary>
        IDevice MeasureDevice{get;}
        ICommunication Connection{get;}
    }

    public interface IDevice{
        List<IConnection> Connections { get; }
        IProtocoll Protocoll { get; set; }
        string ID { get; set; }
        string Name { get; }
        /// <summary>
        /// Online can be set by callers, not only by the device itself.
        /// </summary>
        bool Online{get;set;}

        /// <summary>
        /// Einstellung vom Protokolldienst Communication holen.
        /// 
        /// Wird benötigt damit man die Comunikationsschnittstelle eines Gerätes 
        /// überschreiben bzw. im Messprogramm mit den weiteren Konfigurationen persistent 
        /// machen kann.
        /// </summary>
        /// <param name="key">key zur com-config</param>
        /// <param name="value">value zur key</param>
        void setComConfig(string key,object value);

        /// <summary>
        /// Siehe setComConfig()
        /// </summary>
        /// <param name="key">key zur com-config</param>
        /// <returns>value zur key</returns>
        object getComConfig(string key);

        /// <summary>
        /// Muss aufgerufen werden bevor Daten serialisiert werden.
        /// Die Implementierenden Classen müssen ihre aktuellen Daten in die 
        /// _Xml bzw. _XmlConnectionProtocoll attribute kopieren.
        /// (Die XmlAttribute nicht serialisieren)
        /// </summary>
        void prepareXmlSerialisation();

        /// <summary>
        /// Muss aufgerufen werden wenn die Daten deserialisiert wurden.
        /// Die implementierende Class muss ihre Daten z.B. mit der ConfigFactory aus
        /// den XmlAttributen holen.
        /// </summary>
        void finishXmlDeserialisation();

    }

    /// <summary>
    /// Starts and ends automatic saving of measured data.
    /// </summary>
    public interface IMeasurePersistent{
        void StartAutoSave();
        void EndAutoSave();
    }

    public interface IGraphicUpdater{
        long AutoupdateUnitl{get;}
        /// <summary>
        /// The Autorefresh flag, LastRefresh and RefreshTime are all writable by callers.
        /// </summary>
        bool Autorefresh{get;set;}
        DateTime LastRefresh{get;set;}
        TimeSpan RefreshTime{get;set;}
        /// <summary>
        /// Refreshes the current view. This will not initiate a getValuesSince-Command.
        /// </summary>
        void update();

        /// <summary>
        /// Refreshes the current view. This will initiate a getValuesSince-Command and 
        /// therefore consume some time during the process. 
        /// In case you need to refresh more than one view, please call update() after refresh().
        /// </summary>
        void refresh();

        /// <summary>
        /// Will delete any saved data in this time period
        /// </summary>
        void clear();
    }
}
