/*
 * Models the K114 serial converters, which read no settings or configuration from the bus and hash
 * to an empty string; device group 1 sets the type text K114 and group 2 sets K114-M. init gives
 * channel numbers 1 to 4 the alternative names U-IN, I-OUT, U-OUT and U-USB, and it runs again
 * after XML deserialisation.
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
    public class TK114 : Transmitter {
        private Translator my_tr;
        public TK114(int dYear, int dWeek, int dClass, int dGroup, Dictionary<string, object> comConfig)
            : base(dYear, dWeek, dClass, dGroup, comConfig) {
            if (dGroup == 1)
                type = "Converter K114";
            if (dGroup == 2)
                type = "Converter K114-M";
            my_tr = Translator.Instance;
            init();
        }

        public TK114()
            : this(0, 0, 0, 0, new Dictionary<string, object>()) {
        }

        private void init() {
            // A name that is already present as a value is skipped, so the second call after
            // deserialisation adds nothing twice.
            if (!alternativeChannelNames.ContainsValue("U-IN"))
                alternativeChannelNames.Add(1, "U-IN");
            if (!alternativeChannelNames.ContainsValue("I-OUT"))
                alternativeChannelNames.Add(2, "I-OUT");
            if (!alternativeChannelNames.ContainsValue("U-OUT"))
                alternativeChannelNames.Add(3, "U-OUT");
            if (!alternativeChannelNames.ContainsValue("U-USB"))
                alternativeChannelNames.Add(4, "U-USB");
        }

        public override void readSettings(GarvizaProtocoll bus) {
            //nothing to read
        }

        public override void readConfiguration(GarvizaProtocoll bus) {
            //nothing to read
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
