/*
 * Reads a two-state value for channel 15 or 16 of the owning transmitter and returns it as 1.0 or
 * 0.0, stamped with the current time. Measure(bool) holds the lock on the transmitter's
 * communication object for the whole exchange and may reconfigure communication first. It then
 * picks a bus request and a reply byte by the transmitter's concrete type. A case that matches no
 * branch returns -1.
 */
using System;
using Garviza.Communication;
using Garviza.Measurement;

namespace Garviza.Device
{
    public class SChannel : Channel
    {
        /// <summary>
        /// Neuen SChannel erzeugen
        /// </summary>
        /// <param name="trans">der übergeordnete Transmitter</param>
        public SChannel(Transmitter trans)
            : base(trans)
        {
        }
        public SChannel():base()
        {
        }
        /// <summary>
        /// der Kanal soll eine Messung durchführen.
        /// Der Kanal erzeugt dabei die notwendige Anfrage an den Transmitter, welcher die Messung organisiert.
        /// </summary>
        /// <returns>Messergebnis (mit Zeitstempel)</returns>
        public override MeasureData Measure()
        {
            return base.Measure();
        }

        /// <summary>
        /// der Kanal soll eine Messung durchführen.
        /// Der Kanal erzeugt dabei die notwendige Anfrage an den Transmitter, welcher die Messung organisiert.
        /// </summary>
        /// <returns>Messergebnis (mit Zeitstempel)</returns>
        public override MeasureData Measure(bool config)
        {
            // While this lock is held, other code that locks the same communication object cannot
            // slip its requests in between configCom and the query below.
            lock(measureDevice.GarvizaCom.Com)
            {
                if (config)
                    measureDevice.configCom();
                // This branch always returns. The value is 0 only when the first reply byte is
                // 0x0D, and 1 otherwise.
                if (measureDevice is TS30)
                {
                    byte[] buff = new byte[1] { 0x00 };
                    if (number == (byte)15)
                        buff = measureDevice.GarvizaCom.F64(measureDevice.Address, 40, 0x01);
                    else if (number == (byte)16)
                        buff = measureDevice.GarvizaCom.F64(measureDevice.Address, 40, 0x01);
                    // If the channel number is neither 15 nor 16, buff keeps its initial single
                    // 0x00 byte, so value stays 1.
                    double value = 1;
                    if (buff[0] == 0x0D)
                        value = 0;
                    return new MeasureData(DateTime.Now, value);
                }
                else if (measureDevice is TdV2PS)
                {
                    byte[] buff = measureDevice.GarvizaCom.F100(measureDevice.Address, 0x12);
                    // BitArray index 0 is the least significant bit of buff[4]. Example: buff[4] =
                    // 0x02 gives bits[0] false and bits[1] true, so channel 15 reads 0.0 and
                    // channel 16 reads 1.0.
                    System.Collections.BitArray bits = new System.Collections.BitArray(new byte[] { buff[4] });
                    if (number == (byte)15)
                    {
                        if (bits[0])
                            return new MeasureData(DateTime.Now, 1.0);
                        else
                            return new MeasureData(DateTime.Now, 0.0);
                    }
                    else if (number == (byte)16)
                    {
                        if (bits[1])
                            return new MeasureData(DateTime.Now, 1.0);
                        else
                            return new MeasureData(DateTime.Now, 0.0);
                    }
                }
                else if (measureDevice is TCastello)
                {
                    byte[] buff = measureDevice.GarvizaCom.F106(measureDevice.Address, 0);
                    // Here the state byte is buff[2] of the F106 reply. As in the branch above,
                    // bit 0 serves channel 15 and bit 1 serves channel 16.
                    System.Collections.BitArray bits = new System.Collections.BitArray(new byte[] { buff[2] });
                    if (number == (byte)15)
                    {
                        if (bits[0])
                            return new MeasureData(DateTime.Now, 1.0);
                        else
                            return new MeasureData(DateTime.Now, 0.0);
                    }
                    else if (number == (byte)16)
                    {
                        if (bits[1])
                            return new MeasureData(DateTime.Now, 1.0);
                        else
                            return new MeasureData(DateTime.Now, 0.0);
                    }
                }
                else if (measureDevice is Tdv22PP)
                {

                    // This is the same F106 request and the same byte as the TCastello branch, so
                    // both types give identical results for the same reply.
                    byte[] buff = measureDevice.GarvizaCom.F106(measureDevice.Address, 0);
                    System.Collections.BitArray bits = new System.Collections.BitArray(new byte[] { buff[2] });
                    if (number == (byte)15)
                    {
                        if (bits[0])
                            return new MeasureData(DateTime.Now, 1.0);
                        else
                            return new MeasureData(DateTime.Now, 0.0);
                    }
                    else if (number == (byte)16)
                    {
                        if (bits[1])
                            return new MeasureData(DateTime.Now, 1.0);
                        else
                            return new MeasureData(DateTime.Now, 0.0);
                    }
                }
            }
            // This is reached for a transmitter type no branch matches. It is also reached for the
            // three bit-reading types when the channel number is neither 15 nor 16. The lock is
            // already released here.
            return new MeasureData(DateTime.Now, -1);
        }
    }
}
