/*
 * Holds a device's protocol object, which XmlIgnore keeps out of XML serialisation, and its
 * one-byte address, both exposed as read-write properties.
 */
using Garviza.Communication;
using System.Xml.Serialization;

namespace Garviza.Device
{
    public class GarvizaDevice
    {
        protected GarvizaProtocoll garvizaCom;
        [XmlIgnore]
        public GarvizaProtocoll GarvizaCom
        {
            get { return garvizaCom; }
            set { garvizaCom = value; }
        }
        protected byte address;
        public byte Address
        {
            get { return address; }
            set { if (address==0) {address = 0xFA;}  address = value; }
        }

        public GarvizaDevice()
        {

        }
    }
}
