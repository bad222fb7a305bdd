using System;
using Garviza.Util;

namespace Garviza.Device
{
    /// <summary>
    /// The zero offset of a channel: an F30 coefficient that is also set by the device itself
    /// through the zeroing commands of F95.
    /// </summary>
    /// <remarks>
    /// The callers give each channel a pair of F95 command numbers, an even one and the odd one
    /// after it (P1: 0/1, P2: 2/3, ...). The first is sent alone by zero() (the current value
    /// becomes 0), the second is sent with the value by zero(double) (the current value becomes
    /// that value). The bool, true at every caller, is read as "the offset may also be written
    /// directly as a number" (F31, as any F30Double); false leaves zeroing as the only way to
    /// change it.
    /// </remarks>
    public class FZero : F30Double, IFZero
    {
        /// <summary>
        /// Builds the variable and reads the offset with F30.
        /// </summary>
        /// <param name="dev">The device.</param>
        /// <param name="coeffNo">The number of the offset coefficient (F30/F31 index).</param>
        /// <param name="zeroCommand">The F95 command that zeroes the channel (zero()).</param>
        /// <param name="zeroValueCommand">The F95 command that sets the channel to a value (zero(double)).</param>
        /// <param name="directWrite">true if the offset may also be written as a number with F31.</param>
        /// <param name="minWriteLevel">The minimum write level, also for zeroing.</param>
        /// <param name="minReadLevel">The minimum read level.</param>
        public FZero(GarvizaDevice dev, byte coeffNo, byte zeroCommand, byte zeroValueCommand, bool directWrite, SecurityLevel minWriteLevel, SecurityLevel minReadLevel)
            : base(dev, coeffNo, minWriteLevel, minReadLevel)
        {
            settings.Set("zeroCommand", zeroCommand);
            settings.Set("zeroValueCommand", zeroValueCommand);
            settings.Set("directWrite", directWrite);
        }

        /// <summary>
        /// Für das Unit-Testing
        /// </summary>
        public FZero()
        {
        }

        /// <summary>
        /// Writes the offset directly with F31, if the variable allows it.
        /// </summary>
        public override void write(double d)
        {
            if (!settings.GetBool("directWrite", true))
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            base.write(d);
        }

        /// <summary>
        /// Zeroes the channel (F95 with the first command), then reads the offset again.
        /// </summary>
        public void zero()
        {
            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }

            dev.GarvizaCom.F95(dev.Address, settings.GetByte("zeroCommand", 0x00));
            read();
        }

        /// <summary>
        /// Makes the current value of the channel the given value (F95 with the second command
        /// and the value), then reads the offset again.
        /// </summary>
        public void zero(double value)
        {
            if (ac.Level < this.minWriteLevel)
            {
                throw new ValueNotWritableException(tr.translate("readOnlyValue", "Dieser Wert kann nur gelesen werden."));
            }
            checkFloat(value);

            dev.GarvizaCom.F95(dev.Address, settings.GetByte("zeroValueCommand", 0x00), value);
            read();
        }
    }
}
