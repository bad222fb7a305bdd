using System;
using System.Collections.Generic;
using Garviza.Util;
using System.Xml.Serialization;
using Garviza.Measurement;
using System.ComponentModel;
/// <summary>
/// The device namespace contains all classes to communicate with the garviza devices.
/// </summary>
namespace Garviza.Device
{
    /// <summary>
    /// This class represents a variable of a garviza transmitter.
    /// </summary>
    public abstract class TVar
    {
        /// <summary>
        /// the translator
        /// </summary>
        internal Translator tr;
        /// <summary>
        /// the Device in which the variable is
        /// </summary>
        protected GarvizaDevice dev;
        /// <summary>
        /// the minimal security-level to read the value
        /// </summary>
        protected SecurityLevel minReadLevel;
        /// <summary>
        /// the minimal security-level to write the value
        /// </summary>
        protected SecurityLevel minWriteLevel;
        /// <summary>
        /// The security.
        /// </summary>
        protected Security ac;
        /// <summary>
        /// The description.
        /// </summary>
        protected string description;
        /// <summary>
        /// the settings of the variable
        /// </summary>
        protected Settings settings;
        public abstract void read();
        /// <summary>
        /// Gets the minimum read level.
        /// </summary>
        /// <value>The minimum read level.</value>
        public SecurityLevel MinReadLevel
        {
            get { return minReadLevel; }
            set { minReadLevel = value; }
        }
        /// <summary>
        /// Gets the minimum write level.
        /// </summary>
        /// <value>The minimum write level.</value>
        public SecurityLevel MinWriteLevel
        {
            get { return minWriteLevel; }
            set { minWriteLevel = value; }
        }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public virtual string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// Gets a value indicating whether this <see cref="TVar"/> is writeable.
        /// </summary>
        /// <value><c>true</c> if writeable; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool Writeable
        {
            get {
                // Access depends on the current level of the shared Security instance at call
                // time, so the result can change after login or logout.
                if (ac.Level >= minWriteLevel)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this <see cref="TVar"/> is readable.
        /// </summary>
        /// <value><c>true</c> if readable; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool Readable
        {
            get
            {
                // The minimum level counts as allowed, since the comparison is greater-or-equal.
                if (ac.Level >= minReadLevel)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>The device.</value>
        [XmlIgnore]
        public GarvizaDevice Device
        {
            get { return dev; }
            set { dev = value; }
        }
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public Settings Settings
        {
            get { return settings; }
            set { settings = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TVar"/> class.
        /// </summary>
        public TVar()
        {
            // Both the security object and the translator are shared instances, not per variable.
            ac = Security.Instance;
            tr = Translator.Instance;

            settings = new Settings();
            // The assembly-qualified type name is stored so that create can rebuild the right
            // subclass from saved settings.
            settings.Set("type", this.GetType().AssemblyQualifiedName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TVar"/> class.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="minWriteLevel">The minimum write level.</param>
        /// <param name="minReadLevel">The minimum read level.</param>
        public TVar(GarvizaDevice dev, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this()
        {
            // The write level comes before the read level in the parameters, the reverse of the
            // order of the fields.
            this.dev = dev;
            this.minReadLevel = minReadLevel;
            this.minWriteLevel = minWriteLevel;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TVar"/> class.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="description">The description.</param>
        /// <param name="minWriteLevel">The minimum write level.</param>
        /// <param name="minReadLevel">The minimum read level.</param>
        public TVar(GarvizaDevice dev, string description, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : this(dev,minWriteLevel,minReadLevel)
        {
            this.description = description;
        }
        /// <summary>
        /// Copies the variable for the specified device.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <returns></returns>
        public virtual TVar copy(GarvizaDevice dev)
        {
            // A shallow clone: settings and other reference fields are shared with the original;
            // only the device is replaced.
            TVar var = (TVar)MemberwiseClone();
            var.Device = dev;
            return var;
        }
        public virtual void write(double d)
        {
            // The base class is read-only; subclasses override only the write overloads they
            // support.
            throw new ValueNotWritableException(this.tr.translate("valueNotWritable", "Dieser Wert kann nicht geschrieben werden."));
        }
        public virtual void write(byte b)
        {
            throw new ValueNotWritableException(this.tr.translate("valueNotWritable", "Dieser Wert kann nicht geschrieben werden."));
        }
        /// <summary>
        /// Writes the specified BS.
        /// </summary>
        /// <param name="bs">The BS.</param>
        /// <exception cref="Garviza.Device.ValueNotWritableException"></exception>
        public virtual void write(List<byte> bs)
        {
            throw new ValueNotWritableException(this.tr.translate("valueNotWritable", "Dieser Wert kann nicht geschrieben werden."));
        }
        public virtual void write(bool b)
        {
            throw new ValueNotWritableException(this.tr.translate("valueNotWritable", "Dieser Wert kann nicht geschrieben werden."));
        }
        public virtual void write(string s)
        {
            throw new ValueNotWritableException(this.tr.translate("valueNotWritable", "Dieser Wert kann nicht geschrieben werden."));
        }
        public virtual void write(UInt16 w)
        {
            throw new ValueNotWritableException(this.tr.translate("valueNotWritable", "Dieser Wert kann nicht geschrieben werden."));
        }
        public virtual void write(UInt32 i)
        {
            throw new ValueNotWritableException(this.tr.translate("valueNotWritable", "Dieser Wert kann nicht geschrieben werden."));
        }
        /// <summary>
        /// liefert den Wert als Fließkommazahl
        /// </summary>
        /// <returns></returns>
        public virtual double ToDouble()
        {
            // Conversions fail by default; each subclass overrides only the types it can supply.
            throw new System.InvalidCastException(GetType().Name + " " + this.tr.translate("castToDoubleFailed", "zu Double-Cast ist Fehlgeschlagen!"));
        }
        /// <summary>
        /// liefert den Wert als Ganzzahl a 64 Bit
        /// </summary>
        /// <returns></returns>
        public virtual Int64 ToLong()
        {
            throw new System.InvalidCastException(GetType().Name + " " + this.tr.translate("castToLongFailed", "zu Long-Case ist Fehlgeschlagen!"));
        }
        /// <summary>
        /// liefert den Wert als Ganzzahl a 8 Bit
        /// </summary>
        /// <returns></returns>
        public virtual byte ToByte()
        {
            throw new System.InvalidCastException(GetType().Name + " " + this.tr.translate("castToByteFailed", "zu Byte-Cast ist Fehlgeschlagen!"));
        }
        /// <summary>
        /// Liefert den Wert als boolean.
        /// </summary>
        /// <returns></returns>
        public virtual bool ToBoolean()
        {
            throw new System.InvalidCastException(GetType().Name + " " + this.tr.translate("castToBooleanFailed", "zu Boolean-Cast ist Fehlgeschlagen!"));
        }
        /// <summary>
        /// Liefert den Wert als Ganzzahl mit 16 Bit.
        /// </summary>
        /// <returns></returns>
        public virtual UInt16 ToUInt16()
        {
            throw new System.InvalidCastException(GetType().Name + " " + this.tr.translate("castToUInt16Failed", "zu UInt16-Cast ist Fehlgeschlagen!"));
        }
        /// <summary>
        /// Hides object.ToString with new, so a call through an object reference does not reach
        /// this method or its overrides.
        /// </summary>
        public virtual new string ToString()
        {
            throw new System.InvalidCastException(GetType().Name + " " + this.tr.translate("castToStringFailed", "zu String-Cast ist Fehlgeschlagen!"));
        }

        /// <summary>
        /// Creates the specified settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        public static TVar create(Settings settings)
        {
            // Returns null when the type key is missing or the type cannot be resolved; the class
            // needs a parameterless constructor or CreateInstance throws.
            if(settings.Data.ContainsKey("type"))
            {
                Type type = Type.GetType(settings.GetStr("type",""));
                if(type!=null)
                {
                    TVar v = (TVar)Activator.CreateInstance(type);
                    // Replaces the default settings built in the constructor with the saved ones.
                    v.settings = settings;
                    return v;
                }
            }
            return null;
        }
    }
}
