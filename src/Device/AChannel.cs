namespace Garviza.Device
{
    /// <summary>
    /// The analog output of a transmitter. It is never polled; its variables say which channel it
    /// puts out (analogueSourceChannel: 0 = CH0; 1 = P1) and how: the pressure range
    /// pressureMinSignal..pressureMaxSignal is mapped linearly onto analogueMinSignal..
    /// analogueMaxSignal, then gain and offset are applied, so output = A * value + B.
    /// </summary>
    public class AChannel : Channel, IAChannel
    {
        public AChannel(Transmitter trans)
            : base(trans)
        {
        }

        public AChannel()
            : base()
        {
        }

        /// <summary>
        /// The slope of the output over the source value.
        /// </summary>
        public double A
        {
            get { return slope() * var("gain", 1); }
        }

        /// <summary>
        /// The output at a source value of 0.
        /// </summary>
        public double B
        {
            get { return (var("analogueMinSignal", 0) - slope() * var("pressureMinSignal", 0)) * var("gain", 1) + var("offset", 0); }
        }

        /// <summary>
        /// The channel whose value is put out, null if the transmitter has no such channel.
        /// </summary>
        public Channel Source
        {
            get
            {
                int nr = vars.ContainsKey("analogueSourceChannel") ? vars["analogueSourceChannel"].ToByte() : 1;
                return measureDevice.getChannelByNr(nr);
            }
        }

        /// <summary>
        /// The output span over the pressure span; 1 without a range.
        /// </summary>
        private double slope()
        {
            double pressureSpan = var("pressureMaxSignal", 1) - var("pressureMinSignal", 0);
            if (pressureSpan == 0)
            {
                return 1;
            }
            return (var("analogueMaxSignal", 1) - var("analogueMinSignal", 0)) / pressureSpan;
        }

        /// <summary>
        /// The value of a variable of this channel, or the default if it has none.
        /// </summary>
        private double var(string name, double defaultValue)
        {
            return vars.ContainsKey(name) ? vars[name].ToDouble() : defaultValue;
        }
    }
}
