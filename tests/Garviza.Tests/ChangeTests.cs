using Garviza.Device;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Jobs 4 and 5 (issue 10): a new bus address, and one setting written to several transmitters at once.
    /// </summary>
    public class ChangeTests
    {
        [Fact]
        public void NewAddressAnswers()
        {
            using (var sim = new Sim("ts30.txt"))
            {
                Transmitter t = sim.Find(1);
                object owner = new object();
                t.GarvizaCom.Com.open(owner);
                try
                {
                    t.GarvizaCom.wakeUp();
                    t.configCom();
                    t.setNewAddress(12);
                    Assert.Equal((byte)12, t.Address);
                    Assert.True(TransmitterFactory.Instance.isOnline(t, true));
                }
                finally
                {
                    t.GarvizaCom.Com.close(owner);
                }
                Transmitter again = sim.Find(12);
                Assert.NotNull(again);
                Assert.Equal(100001, again.SN);
            }
        }

        /// <summary>
        /// A TCollection of two transmitters writes a variable, through its Vars as the window
        /// does, to both.
        /// </summary>
        [Fact]
        public void CollectionWritesToBoth()
        {
            using (var sim = new Sim("ts30.txt", "ts30-second.txt"))
            {
                TCollection coll = new TCollection();
                coll.addTransmitter(sim.Find(1));
                coll.addTransmitter(sim.Find(2));
                coll.Vars["userValue 1"].write(3.5.ToString());
                Assert.Equal(3.5f, sim.Bus.Find(1).F30[100]);
                Assert.Equal(3.5f, sim.Bus.Find(2).F30[100]);
                Assert.Null(((IAChannel)coll.Channels["P1"]).Source);
            }
        }
    }
}
