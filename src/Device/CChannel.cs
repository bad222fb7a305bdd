namespace Garviza.Device
{
    /// <summary>
    /// The calculated channel CH0. Its variable "calculation" says what the transmitter
    /// calculates; 0 means nothing, and the channel is then not measured.
    /// </summary>
    public class CChannel : Channel
    {
        public CChannel(Transmitter trans)
            : base(trans)
        {
        }

        public CChannel()
            : base()
        {
        }
    }
}
