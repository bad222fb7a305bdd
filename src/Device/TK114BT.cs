/*
 * Models the K114 BT converter, which reads nothing from the bus and hashes to an empty string;
 * only device group 5 sets its type text. init names channels 1 to 3 U-IN, I-OUT and U-OUT and
 * channel 20 U-BAT, and it runs again after XML deserialisation.
 */
using System;
using System.Collections.Generic;
using Garviza.Communication;
using System.Xml.Serialization;
using Garviza.Util;

namespace Garviza.Device {
    /// <summary>
    /// Methodes and Vars for serial converters
    /// K-114, K-114 M, K-114 BT
    /// </summary>
    public class TK114BT : Transmitter {
        private Translator my_tr;
        public TK114BT(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig) {
            if (dGroup == 5)
                type = "Converter K114 BT";
            my_tr = Translator.Instance;
            init();
        }
        
        public TK114BT()
            : this(0, 0, 0, 0, new Dictionary<string, object>()) {
        }
        
        private void init() {
            // A name that is already present as a value is skipped, so the second call after
            // deserialisation does not add it again.
            if (!alternativeChannelNames.ContainsValue("U-IN"))
                alternativeChannelNames.Add(1, "U-IN");
            if (!alternativeChannelNames.ContainsValue("I-OUT"))
                alternativeChannelNames.Add(2, "I-OUT");
            if (!alternativeChannelNames.ContainsValue("U-OUT"))
                alternativeChannelNames.Add(3, "U-OUT");
            if (!alternativeChannelNames.ContainsValue("U-BAT"))
                alternativeChannelNames.Add(20, "U-BAT");
        }

        public override void readSettings(GarvizaProtocoll bus) {
            //nothing to read
        }

        public override void readConfiguration(GarvizaProtocoll bus) {
            
        }

        protected override string generateHash() {
            return "";
        }

        public override void finishXmlDeserialisation() {
            base.finishXmlDeserialisation();
            init();
        }
    }
}
