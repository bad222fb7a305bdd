/*
 * A Channel subclass that adds no behaviour of its own, built with or without a transmitter.
 */
namespace Garviza.Device
{
    public class PChannel : Channel
    {
        public PChannel(Transmitter trans)
            : base(trans)
        {
        }

        public PChannel()
        {
        }
    }
}
