/*
 * Builds command frames for devices reached through an ICommunication link and checks their
 * answers. Each public F method fills a buffer with the device address, a function byte and
 * parameters, then calls secureSendRecieve. That calls sendRecieve, which appends a CRC-16, sends
 * through com, verifies the answer's CRC, error flag and address, and cuts out the data bytes. The
 * shared _modbus_communication flag switches CRC byte order and the layout of the returned array;
 * the Modbus methods set it for one exchange and clear it afterwards. enableF48I is read once in
 * the constructor and only used by F48I.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Threading;
using Garviza.Util;
namespace Garviza.Communication
{
    public class GarvizaProtocoll : IProtocoll
    {
				/// <summary>
				/// Raw contents of the file read in the constructor, or null when that file does
				/// not exist. F48I uses it only when it holds exactly two bytes.
				/// </summary>
				private byte[] enableF48I;
        private LogEntries log = LogEntries.Instance;

				private ICommunication com;
				public ICommunication Com {
					get { return com; }
				}

        public GarvizaProtocoll(ICommunication com)
        {
            this.com = com;
						// The file is looked up in the executable's directory. If it is missing,
						// enableF48I stays null and F48I falls back to plain F48.
						if (File.Exists(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\enableGarvizaIntern")) {
							enableF48I = File.ReadAllBytes(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\enableGarvizaIntern");
						}
        }

        public override string ToString()
        {
            return com != null ?  com.ToString() : "";
        }

        /// <summary>
        /// Dieses Kommando wird verwendet, um Geräte aufzuwecken
        /// </summary>
        /// <returns>true wenn erfolgreich</returns>
				public bool wakeUp() {
            // Sends F48 to address 250 and waits 25 ms. A CRC error still returns true and only a
            // timeout returns false; any other exception from the exchange is not caught here and
            // reaches the caller.
            try
            {
                this.F48(250);
                Thread.Sleep(25);
                return true;
            }
            catch (crcException cEx)
            {
                log.log(LogLevel.error, "Comport.wakeUp():" + cEx.GetType().ToString() + " -> " + cEx.Message);
                return true;
            }
            catch (TimeoutException toEx)
            {
                log.log(LogLevel.error, "Comport.wakeUp():" + toEx.GetType().ToString() + " -> " + toEx.Message);
                return false;
            }
        }

        /// <summary>
        /// Speichert einen Wert im RAM
        /// </summary>
        public void F21(byte address, byte index, byte[] para)
        {
            // Frame is address, function 0x15, index, then exactly para[0] to para[4]. para must
            // hold at least five bytes or indexing throws IndexOutOfRangeException, and further
            // bytes are ignored. The one-byte answer is discarded.
            byte[] sendBuffer = new byte[8];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x15;
            sendBuffer[2] = index;
            sendBuffer[3] = para[0];
            sendBuffer[4] = para[1];
            sendBuffer[5] = para[2];
            sendBuffer[6] = para[3];
            sendBuffer[7] = para[4];
            this.secureSendRecieve(sendBuffer, 1);
            Thread.Sleep(5);
        }

        /// <summary>
        /// liest Kalibrierungkoffizient
        /// </summary>
        /// <param name="coeffNo">Würde man Attribut coeffNo eine 0 eingeben, gibt man damit an, dass man Koeffizient 0 lesen möchte.</param>
        /// <returns>Gibt als Rückgabewert einer Kommunikation den Kalibrierungs-koeffizienten (Gleitkommazahl) wieder.</returns>
        public double F30(byte address, byte coeffNo)
        {
            byte[] sendBuffer = new byte[3];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x1E;
            sendBuffer[2] = coeffNo;
            // The answer carries the float most significant byte first. Reversing gives the order
            // BitConverter.ToSingle reads on a little-endian machine. Example: answer 3F 80 00 00
            // becomes 00 00 80 3F, which reads as 1.0.
            byte[] b = this.secureSendRecieve(sendBuffer, 4);
            Array.Reverse(b);
            // Rounding to 7 decimals makes a widened float such as 0.1f, which becomes
            // 0.100000001490116 as a double, come back as 0.1.
            return Math.Round(BitConverter.ToSingle(b, 0), 7);
        }

        /// <summary>
        /// Sends the same request as F30, but formats the four reversed answer bytes as decimal
        /// numbers in the pattern "b0 b1/b2 b3". Example: answer 01 02 03 04 reverses to 04 03 02
        /// 01 and gives "4 3/2 1".
        /// </summary>
        public string F30_LFSensVers(byte address, byte coeffNo)
        {
            byte[] sendBuffer = new byte[3];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x1E;
            sendBuffer[2] = coeffNo;
            byte[] b = this.secureSendRecieve(sendBuffer, 4);
            Array.Reverse(b);
            return b[0].ToString() + " " + b[1].ToString() + "/" + b[2].ToString() + " " + b[3].ToString();
        }

        /// <summary>
        /// schreibt Kalibrierungkoefizient
        /// </summary>
        /// <param name="coeffNo">Würde man Attribut coeffNo eine 0 eingeben, gibt man damit an, dass man Koeffizient 0 schreiben möchte.</param>
        public void F31(byte address, byte coeffNo, float value)
        {
            // BitConverter gives the float in host order. Sending indices 3 down to 0 puts the
            // most significant byte first on a little-endian host, the mirror of F30's reversal.
            // Example: 1.0f is 00 00 80 3F in memory and goes out as 3F 80 00 00.
            byte[] Daten = BitConverter.GetBytes(value);
            byte[] sendBuffer = new byte[7];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x1F;
            sendBuffer[2] = coeffNo;
            sendBuffer[3] = Daten[3];
            sendBuffer[4] = Daten[2];
            sendBuffer[5] = Daten[1];
            sendBuffer[6] = Daten[0];
            this.secureSendRecieve(sendBuffer, 1);
        }

        /// <summary>
        /// liest den Gerätetyp
        /// </summary>
        public byte F32(byte address, byte coeffNo)
        {
            // Returns the single data byte of the answer.
            byte[] sendBuffer = new byte[3];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x20;
            sendBuffer[2] = coeffNo;
            return this.secureSendRecieve(sendBuffer, 1)[0];
        }
        /// <summary>
        /// wie F31 , nur für die Indizes 0...19 , ermöglicht  die Wertezuweisung in einem Bereich außerhalb der im Gerät geschützten  Adressen maximal jedoch der Wertebereich von 0...19
        /// Diese Adresse ist in einem Unprotected Modus und kann nach eigenem Belieben beschrieben werden
        /// </summary>
        /// <param name="address"></param>
        /// <param name="coeffNo"></param>
        /// <param name="value"></param>
        public void F33(byte address, byte coeffNo, byte value)
        {
            byte[] sendBuffer = new byte[4];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x21;
            sendBuffer[2] = coeffNo;
            sendBuffer[3] = value;
            this.secureSendRecieve(sendBuffer, 1);
        }

        /// <param name="address"></param>
        /// <param name="ramAddress"></param>
        /// <param name="values"></param>
        public void F34(byte address, short ramAddress, byte[] values)
        {
            // ramAddress is split into its high byte, then its low byte. A negative short still
            // yields its two's-complement bytes, so -1 sends FF FF. All of values follows from
            // index 4, so the frame is 4 + values.Length bytes before the CRC.
            byte[] sendBuffer = new byte[4 + values.Length];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x22;
            sendBuffer[2] = (byte)(ramAddress >>8);
            sendBuffer[3] = (byte)ramAddress;
            for (int i = 0; i < values.Length; i++)
            {
                sendBuffer[i + 4] = values[i];
            }
            this.secureSendRecieve(sendBuffer, 1);
        }
        /// <param name="address"></param>
        /// <param name="romAddress"></param>
        /// <param name="values"></param>
        public void F35(byte address, short romAddress, byte[] values)
        {
            // Same layout as F34, with function 0x23 and a ROM address.
            byte[] sendBuffer = new byte[4 + values.Length];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x23;
            sendBuffer[2] = (byte)(romAddress >> 8);
            sendBuffer[3] = (byte)romAddress;
            for (int i = 0; i < values.Length; i++)
            {
                sendBuffer[i + 4] = values[i];
            }
            this.secureSendRecieve(sendBuffer, 1);
        }

        /// <summary>
        /// Spannungsüberwachung und Power-up mit Abfrage ein/aus
        /// </summary>
        /// <param name="address"></param>
        public byte[] F48(byte address)
        {
            // Expects six data bytes. secureSendRecieve also calls this method to recover from a
            // DeviceNotInitializedException, and wakeUp uses it with address 250.
            byte[] sendBuffer = new byte[2];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x30;
            return this.secureSendRecieve(sendBuffer, 6);
        }
				public byte[] F48I(byte address) {
					// The four-byte frame is sent only when com.Speed is 9600 and the file content
					// has exactly two bytes. In every other case the plain F48 frame is sent
					// instead.
					if (com.Speed == 9600) {
						if (enableF48I != null && enableF48I.Length == 2) {
							byte[] sendBuffer = new byte[4];
							sendBuffer[0] = address;
							sendBuffer[1] = 0x30;
							sendBuffer[2] = enableF48I[0];
							sendBuffer[3] = enableF48I[1];
							return this.secureSendRecieve(sendBuffer, 6);
						}
					}
					return F48(address);
				}

        /// <summary>
        /// liest einen beliebigen Wert aus dem RAM .Ab einer bestimmten Adresse, so viele Bytes wie in der Kommunikation angegeben werden.
        /// </summary>
        /// <param name="ramAddress">Startadresse im RAM</param>
        /// <param name="byteCount">Anzahl Datenbytes</param>
        /// <returns>gibt die ausgelesenen Bytes in der Reihenfolge LSB...MSB zurück</returns>
        public byte[] F64(byte address, short ramAddress, byte byteCount)
        {

            // byteCount sets both the request and the answer size: sendRecieve waits for 4 +
            // byteCount bytes, plus the sent frame when echo is on. Example: byteCount 6 without
            // echo waits for 10 bytes and returns 6.
            byte[] sendBuffer = new byte[5];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x40;
            sendBuffer[2] = (byte)(ramAddress >> 8);
            sendBuffer[3] = (byte)ramAddress;
            sendBuffer[4] = byteCount;
            return this.secureSendRecieve(sendBuffer, byteCount);
        }
        /// <summary>
        /// liest einen beliebigen Wert aus dem ROM .Ab einer bestimmten Adresse, so viele Bytes wie in der Kommunikation angegeben werden. 
        /// </summary>
        /// <param name="romAddress">Startadresse im ROM</param>
        /// <param name="byteCount">Anzahl Datenbytes</param>
        /// <returns>gibt die ausgelesenen Bytes in der Reihenfolge LSB...MSB zurück</returns>
        public byte[] F65(byte address, short romAddress, byte byteCount)
        {

            // Same layout and answer sizing as F64, with function 0x41 and a ROM address.
            byte[] sendBuffer = new byte[5];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x41;
            sendBuffer[2] = (byte)(romAddress >> 8);
            sendBuffer[3] = (byte)romAddress;
            sendBuffer[4] = byteCount;
            return this.secureSendRecieve(sendBuffer, byteCount);
        }
        public byte F66(byte address, byte newAddress)
        {
            // Returns the single answer byte. sendRecieve checks the answer's first byte against
            // address, the value in sndBuffer[0]. An answer carrying newAddress there would
            // therefore throw AnswerException.
            byte[] sendBuffer = new byte[3];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x42;
            sendBuffer[2] = newAddress;
            return this.secureSendRecieve(sendBuffer, 1)[0];
        }

        public long F69(byte address)
        {
            byte[] sendBuffer = new byte[2];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x45;
            // The four answer bytes arrive most significant first. They are reversed and read as a
            // signed 32-bit value, then widened to long, so FF FF FF FF gives -1 and not
            // 4294967295.
            byte[] ansBytes = this.secureSendRecieve(sendBuffer, 4);
            Array.Reverse(ansBytes);
            return BitConverter.ToInt32(ansBytes, 0);
        }

        /// <summary>
        /// Von diesem Befehl gibt es Varianten mit unterschiedlicher Länge für den RCF-Vektor.
        ///In Abhängigkeit des Befehlsparameters (channel) ist der RCF-Vektor 3...7 Byte lang.
        /// </summary>
        /// <param name="channel">Der Kanal gibt an, welcher Messwert gelesen     werden soll:
        /// (Die Kanäle 0,1,2,3 (bei der PR2500 zusätzlich noch 4 und 5) liefern die mechanischen F=P*A Werte)
        ///
        ///0x00 Sensorwert, unverarbeitet
        ///0x01 Sensorwert, intern verarbeitet
        ///0x02 Temperatur, intern
        ///0x03 Temperatur, Referenz
        ///
        ///0x04 Batterie
        ///0x05 analogOut (0...16.5 mA)
        ///
        ///0x07 Versions-String (bei verschiedenen Drucktypen verschiedene Werte)
        ///
        ///0x08 Registervektor der Validitäten</param>
        ///
        /// <returns>gibt als Antwort der Kommunikation Messwert von Drucksensor und Langzeitdrift-Daten </returns>
        public double F73(byte address, byte channel)
        {
            // The answer has five bytes: four float bytes, most significant first, then a status
            // byte. After reversal the status byte sits at index 0 and the float at indices 1 to
            // 4. Example: 3F 80 00 00 00 reverses to 00 00 00 80 3F, giving status 0 and value
            // 1.0.
            byte[] sendBuffer = new byte[3];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x49;
            sendBuffer[2] = channel;
            byte[] ansBytes = this.secureSendRecieve(sendBuffer, 5);
            Array.Reverse(ansBytes);
            // BitArray indexes bits from the least significant end, so info[7] is the 0x80 bit of
            // the status byte and info[6] is the 0x40 bit.
            BitArray info = new BitArray(new byte[] { ansBytes[0] });
            if (info[7])
            {
                log.log(LogLevel.error, "Gerät ist im Abgleichmodus");
                return double.NaN;
            }
            // With bit 6 set, each of bits 0 to 5 that is also set is logged as a channel error,
            // then NaN is returned. Example: status 0x45 sets bits 6, 2 and 0, so errors for
            // channels 0 and 2 are logged.
            if (info[6])
            {
                log.log(LogLevel.error, "F73 liefert ERR2 Bit[6] ist gesetzt!");
                for (int i = 0; i <= 5; i++)
                {
                    if (info[i])
                    {
                        log.log(LogLevel.error, "Fehler F73 bei Kanal [" + i.ToString() + "]");
                    }
                }
                return double.NaN;
            }
            // Reads the float from index 1 of the reversed answer and rounds it to 7 decimals as
            // F30 does. Math.Round leaves NaN and infinities unchanged.
            double value = Math.Round(BitConverter.ToSingle(ansBytes, 1), 7);
            if (double.IsNaN(value))
            {
                value = double.NaN;
            }
            if (double.IsPositiveInfinity(value))
            {
                value = double.PositiveInfinity;
            }
            if (double.IsNegativeInfinity(value))
            {
                value = double.NegativeInfinity;
            }

            return value;
        }

        /// <summary>
        /// 0x5F
        /// </summary>
        public byte[] F95(byte address, byte command)
        {
            // Answer is one byte, returned as a one-element array.
            byte[] sendBuffer = new byte[3];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x5F;
            sendBuffer[2] = command;
            return this.secureSendRecieve(sendBuffer, 1);
        }
        public byte[] F95(byte address, byte command, double value)
        {
            // The double is narrowed to float, so 0.1 travels as 0.100000001490116. Its bytes go
            // out most significant first, as in F31.
            byte[] buffer = BitConverter.GetBytes((float)value);
            byte[] sendBuffer = new byte[7];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x5F;
            sendBuffer[2] = command;
            sendBuffer[3] = buffer[3];
            sendBuffer[4] = buffer[2];
            sendBuffer[5] = buffer[1];
            sendBuffer[6] = buffer[0];
            return this.secureSendRecieve(sendBuffer, 1);
        }

        /// <summary>
        /// 0x64 (get info)
        /// </summary>
        /// <returns></returns>
        public byte[] F100(byte address, byte bteIndex)
        {
            // Returns the five data bytes in the order received, without reversal.
            byte[] sendBuffer = new byte[3];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x64;
            sendBuffer[2] = bteIndex;
            return this.secureSendRecieve(sendBuffer, 5);
        }

        /// <summary>
        /// 0x65 (put_to_string)
        /// (bis auf den rundgem. Wert gleich wie 0x15)
        /// </summary>
        public void F101(byte address, byte index, byte[] values)
        {
            // Same frame as F21 but with function 0x65. values must hold at least five bytes, and
            // the method also waits 5 ms after the answer.
            byte[] sendBuffer = new byte[8];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x65;
            sendBuffer[2] = index;
            sendBuffer[3] = values[0];
            sendBuffer[4] = values[1];
            sendBuffer[5] = values[2];
            sendBuffer[6] = values[3];
            sendBuffer[7] = values[4];
            this.secureSendRecieve(sendBuffer, 1);
            Thread.Sleep(5);
        }

        /// <summary>
        /// 0x6A (get rawval)
        /// </summary>
        /// <returns></returns>
        public byte[] F106(byte address, byte bteIndex)
        {
            // Returns the four raw data bytes in the order received.
            byte[] sendBuffer = new byte[3];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x6A;
            sendBuffer[2] = bteIndex;
            return this.secureSendRecieve(sendBuffer, 4);
        }

        /// <summary>
        /// 0x6B (set rawval)
        /// </summary>
        public void F107(byte address, byte index, byte[] values)
        {
            // Takes exactly values[0] to values[3]; a shorter array throws
            // IndexOutOfRangeException.
            byte[] sendBuffer = new byte[7];
            sendBuffer[0] = address;
            sendBuffer[1] = 0x6B;
            sendBuffer[2] = index;
            sendBuffer[3] = values[0];
            sendBuffer[4] = values[1];
            sendBuffer[5] = values[2];
            sendBuffer[6] = values[3];
            this.secureSendRecieve(sendBuffer, 1);
        }

        /// <summary>
        /// lese Holding Register
        /// </summary>
        /// <returns></returns>
        public byte[] F3_MODBUS(byte bus_address, UInt16 start_address, UInt16 number_of_registers)
        {
            // Modbus read-holding-registers request (function 3). The start address and the
            // register count are each sent high byte first. Example: start 0x0102 and 2 registers
            // give 01 02 00 02 after the bus address and function byte.
            byte[] sendBuffer = new byte[6];
            byte addr_l = (byte)(start_address & 0x00FF);
            byte addr_h = (byte)(start_address >> 8);
            byte len_l = (byte)(number_of_registers & 0x00FF);
            byte len_h = (byte)(number_of_registers >> 8);
            sendBuffer[0] = bus_address;
            sendBuffer[1] = 0x03;
            sendBuffer[2] = addr_h;
            sendBuffer[3] = addr_l;
            sendBuffer[4] = len_h;
            sendBuffer[5] = len_l;
						// While set, sendRecieve appends the CRC low byte first and returns the
						// bus address and function byte in front of the data.
						this._modbus_communication = true;
            // The answer holds a byte count plus 2 bytes per register. In Modbus mode the returned
            // array also starts with the address and function code. Example: 2 registers give 1 +
            // 2 + 2 + 2 = 7 bytes.
            // The flag is cleared also when the exchange throws, so later device commands keep
            // their CRC byte order.
            try
            {
                return this.secureSendRecieve(sendBuffer, 1 + 2 * number_of_registers);
            }
            finally
            {
                this._modbus_communication = false;
            }
        }
        /// <summary>
        /// schreibt Holding Register
        /// </summary>
        public void F6_MODBUS(byte bus_address, UInt16 start_address, byte data_high, byte data_low)
        {
            // Modbus write-single-register request (function 6). The address is sent high byte
            // first, followed by the two data bytes as given. Four expected data bytes match the
            // register address and value that the answer repeats; the result is discarded.
            byte[] sendBuffer = new byte[6];
            byte addr_l = (byte)(start_address & 0x00FF);
            byte addr_h = (byte)(start_address >> 8);
            sendBuffer[0] = bus_address;
            sendBuffer[1] = 0x06;
            sendBuffer[2] = addr_h;
            sendBuffer[3] = addr_l;
            sendBuffer[4] = data_high;
            sendBuffer[5] = data_low;
						this._modbus_communication = true;
            try
            {
                this.secureSendRecieve(sendBuffer, 4);
            }
            finally
            {
                this._modbus_communication = false;
            }
        }

        /// <summary>
        /// nicht unterstützt von P30
        /// </summary>
        /// <param name="bus_address"></param>
        /// <param name="start_address"></param>
        /// <param name="number_of_registers"></param>
        /// <param name="data"></param>
        public void F16_MODBUS(byte bus_address, UInt16 start_address, UInt16 number_of_registers, byte[] data)
        {
            // Frame is 7 header bytes plus 2 per register: address, function 0x10, start and count
            // high byte first, then the data byte count. Example: 3 registers give a 13-byte frame
            // with byte count 6 that copies data[0] to data[5]. data must hold at least 2 *
            // number_of_registers bytes.
            byte[] sendBuffer = new byte[7+2*(number_of_registers)];
            byte addr_l = (byte)(start_address & 0x00FF);
            byte addr_h = (byte)(start_address >> 8);
            byte len_l = (byte)(number_of_registers & 0x00FF);
            byte len_h = (byte)(number_of_registers >> 8);
            sendBuffer[0] = bus_address;
            sendBuffer[1] = 0x10;
            sendBuffer[2] = addr_h;
            sendBuffer[3] = addr_l;
            sendBuffer[4] = len_h;
            sendBuffer[5] = len_l;
            sendBuffer[6] = (byte)(2 * number_of_registers);
            // Copies exactly 2 * number_of_registers bytes; with 0 registers the loop copies
            // nothing.
            for (int i = 0; i <= number_of_registers*2 - 1; i++)
            {
                sendBuffer[7 + i] = data[i];
            }
						this._modbus_communication = true;
            try
            {
                // Four expected data bytes match the start address and register count that the
                // answer repeats.
                this.secureSendRecieve(sendBuffer, 4);
            }
            finally
            {
                this._modbus_communication = false;
            }
        }

        /// <summary>
        /// Adds one retry to sendRecieve. On error code 0x20 it sends F48 to the frame's own
        /// address, sndBuffer[0], then repeats the same frame once; on NotImplementedException it
        /// repeats the frame once as it is. Exceptions from the repeat, and every other exception
        /// type, reach the caller.
        /// </summary>
        private byte[] secureSendRecieve(byte[] sndBuffer, int expectedRecieveBytes)
        {
            try
            {
                return this.sendRecieve(sndBuffer, expectedRecieveBytes);
            }
            catch (DeviceNotInitializedException)
            {
                this.F48(sndBuffer[0]);
                return this.sendRecieve(sndBuffer, expectedRecieveBytes);
            }
            catch (NotImplementedException)
            {
                return this.sendRecieve(sndBuffer, expectedRecieveBytes);
            }
        }

				/// <summary>
				/// Backing field of _modbus_communication; false selects device framing, true
				/// selects Modbus framing.
				/// </summary>
				private bool is_modbus_communication = false;

				/// <summary>
				/// dies ist für HW3, dort wird der crc modbustyp genommen (Bytereihenfolge anders)
				/// </summary>
				public bool _modbus_communication {
					get { return is_modbus_communication; }
					set { is_modbus_communication = value; }
				}

        /// <summary>
        /// Sends one frame and returns the answer's data. indexOfCommandMirror is where the
        /// device's own answer starts inside rcfBuffer: 0 without echo, the framed command's length
        /// with echo. The method then checks, in order, the CRC, the error flag in the function
        /// byte and the address, before copying out the data.
        /// </summary>
        private byte[] sendRecieve(byte[] sndBuffer, int expectedRecieveBytes)
        {
            byte[] rcfBuffer = null;
            int indexOfCommandMirror = 0;
            // Address, function byte and two CRC bytes add 4 to the data length. Example: F30
            // expects 4 data bytes, so it waits for 8 bytes without echo.
            int rcfBytes = expectedRecieveBytes + 4;
            byte[] ber_crc_buffer = new byte[sndBuffer.Length + 2];
            byte[] crc = this.crc16(sndBuffer, 0, sndBuffer.Length);
            for (int i = 0; i < sndBuffer.Length; i++)
            {
                ber_crc_buffer[i] = sndBuffer[i];
            }
            // Device mode appends the CRC high byte first. Modbus mode appends it low byte first,
            // the order Modbus RTU uses.
            if (!_modbus_communication)
            {
                ber_crc_buffer[ber_crc_buffer.Length - 2] = crc[0];
                ber_crc_buffer[ber_crc_buffer.Length - 1] = crc[1];
            }
            else
            {
                ber_crc_buffer[ber_crc_buffer.Length - 2] = crc[1];
                ber_crc_buffer[ber_crc_buffer.Length - 1] = crc[0];
            }

            //wenn das Echo an ist, muss man die Anzahl der Bytes überprüfen
            if (com.EchoOn)
            {
                // The echoed frame comes before the answer. Example: F30's 3-byte command is
                // framed to 5 bytes, so 5 + 8 = 13 bytes are awaited and the answer starts at
                // index 5.
                indexOfCommandMirror = ber_crc_buffer.Length;
                rcfBytes = expectedRecieveBytes + 4 + ber_crc_buffer.Length;
            }

            try
            {
                log.log(LogLevel.debug, com.Name + " send:" + KUtil.ArrayToString(ber_crc_buffer));
                com.send(ber_crc_buffer, out rcfBuffer, rcfBytes);
            }
            catch (TimeoutException tEx)
            {
                //falls die Fehlermeldung rein kommt, dann resiezen
                if (rcfBuffer[indexOfCommandMirror + 1] < 0x7F)
                {
                    // A function byte below 0x7F in the partial answer is not treated as an error
                    // answer, so the timeout is logged with both frames and thrown again.
                    log.log(LogLevel.error, "error " + com.Name + "-> timeout: F" + sndBuffer[1].ToString() + " send:" + KUtil.ArrayToString(ber_crc_buffer) + "   Recieve:" + KUtil.ArrayToString(rcfBuffer));
                    throw new TimeoutException(tEx.Message);
                }
                // An error answer has only address, function byte, error code and two CRC bytes,
                // five in all. rcfBytes shrinks to that size so the CRC check below uses the right
                // end. Example with a 5-byte echo: rcfBytes becomes 10.
                rcfBytes = indexOfCommandMirror + 5;
            }

            log.log(LogLevel.debug, com.Name + " recieve:" + KUtil.ArrayToString(rcfBuffer));

            //Prüfsumme
            //es wird die Anzahl der Bytes im RCF-Vektor herausgerechnet
            crc = this.crc16(rcfBuffer, indexOfCommandMirror, rcfBytes - 2 - indexOfCommandMirror);
            // The CRC covers the answer from indexOfCommandMirror up to the two bytes at rcfBytes
            // - 2 and rcfBytes - 1, so echo bytes are left out. Device mode compares the high byte
            // first and Modbus mode the low byte first, matching how each mode appends its own
            // CRC.
            if (!_modbus_communication)
            {
                if (crc[0] != rcfBuffer[rcfBytes - 2] || crc[1] != rcfBuffer[rcfBytes - 1])
                {
                    log.log(LogLevel.error, "error " + com.Name + "-> crc-error recieve: F" + sndBuffer[1].ToString() + " send:" + KUtil.ArrayToString(ber_crc_buffer) + "   Recieve:" + KUtil.ArrayToString(rcfBuffer) + "  calc-crc:" + KUtil.ArrayToString(crc));
                    throw new crcException("F" + sndBuffer[1].ToString() + " send:" + KUtil.ArrayToString(ber_crc_buffer) + "   Recieve:" + KUtil.ArrayToString(rcfBuffer) + "  calc-crc:" + KUtil.ArrayToString(crc));
                }
            }
            else
            {
                //bei modbus anders
                if (crc[1] != rcfBuffer[rcfBytes - 2] || crc[0] != rcfBuffer[rcfBytes - 1])
                {
                    log.log(LogLevel.error, "error " + com.Name + "-> crc-error recieve: F" + sndBuffer[1].ToString() + " send:" + KUtil.ArrayToString(ber_crc_buffer) + "   Recieve:" + KUtil.ArrayToString(rcfBuffer) + "  calc-crc:" + KUtil.ArrayToString(crc));
                    throw new crcException("F" + sndBuffer[1].ToString() + " send:" + KUtil.ArrayToString(ber_crc_buffer) + "   Recieve:" + KUtil.ArrayToString(rcfBuffer) + "  calc-crc:" + KUtil.ArrayToString(crc));                    
                }
            }

            //Antwort auf Fehlerhaften Befehl untersuchen
            if (rcfBuffer[indexOfCommandMirror + 1] > 0x7F)
            {
                // A function byte above 0x7F marks an error answer, and the next byte is the error
                // code. Codes 0x01, 0x02, 0x03 and 0x20 throw; any other code falls through to the
                // address check and is returned like a normal answer.
                byte err = rcfBuffer[indexOfCommandMirror + 2];
                switch (err)
                {
                    case 0x01:
                        string recieveMsg_1 = KUtil.ArrayToString(rcfBuffer);
                        log.log(LogLevel.error, "error " + com.Name + "-> not Implemented(1) recieve: " + recieveMsg_1);
                        throw new NotImplementedFunctionException(com.Name + " recieve:" + recieveMsg_1);
                    case 0x02:
                        string recieveMsg_2 = KUtil.ArrayToString(rcfBuffer);
                        log.log(LogLevel.error, "error " + com.Name + "-> InvalidOperation(2) recieve: " + recieveMsg_2);
                        throw new InvalidOperationException(com.Name + " recieve:" + recieveMsg_2);
                    case 0x03:
                        string recieveMsg_3 = KUtil.ArrayToString(rcfBuffer);
                        log.log(LogLevel.error, "error " + com.Name + "-> MessageLength(2) recieve: " + recieveMsg_3);
                        throw new MessageLenghException(com.Name + " recieve:" + recieveMsg_3);
                    case 0x20:
                        string recieveMsg_20 = KUtil.ArrayToString(rcfBuffer);
                        log.log(LogLevel.error, "error " + com.Name + "-> Device not Initialized(32) recieve: " + recieveMsg_20);
                        throw new DeviceNotInitializedException(com.Name + " recieve:" + recieveMsg_20);
                }
            }
           
            //  Rückgabe Überprüfen
            if (rcfBuffer[indexOfCommandMirror] != sndBuffer[0])
            {
                // The answer's first byte must equal the address that was sent; otherwise
                // AnswerException is thrown, without a message.
                throw new AnswerException();
            }

            //  die Antwort als Datenbyte zurückgeben
            if (!_modbus_communication)
            {
                // Device mode returns only the data, skipping address and function byte and
                // dropping the CRC. Example for F30 without echo: in an 8-byte rcfBuffer, indices
                // 2 to 5 go to data[0] to data[3].
                byte[] data = new byte[expectedRecieveBytes];
                for (int i = indexOfCommandMirror + 2; i < rcfBuffer.Length - 2; i++)
                {
                    data[i - indexOfCommandMirror - 2] = rcfBuffer[i];
                }
                log.log(LogLevel.debug, "message ok");
                return data;
            }
            else
            {
                // Modbus mode keeps the bus address and function byte in front of the data, so the
                // array is two bytes longer. Copying runs from indexOfCommandMirror up to the byte
                // before the CRC.
                byte[] data = new byte[expectedRecieveBytes + 2];
                for (int i = indexOfCommandMirror ; i < rcfBuffer.Length - 2; i++)
                {
                    data[i - indexOfCommandMirror] = rcfBuffer[i];
                }
                log.log(LogLevel.debug, "message ok");
                return data;
            }

        }

				/// <summary>
				/// CRC-16 with start value 0xFFFF and reflected polynomial 0xA001, processed least
				/// significant bit first, as Modbus RTU defines it. Each byte is XORed into the low
				/// byte of the register. Then, eight times, the register shifts right by one and is
				/// XORed with 0xA001 whenever the bit shifted out was 1.
				/// </summary>
				private byte[] crc16(byte[] buffer, int offset, int bteCount)
        {
            bool lowBitSet;
            //0xFFFF;
            ushort crc = 65535;

            for (int i = 0; i < bteCount; i++)
            {
                //entspricht Exklusiv-Oder
                crc = (ushort)(crc ^ buffer[offset + i]);
                for(int k = 0; k < 8; k++)
                {
                    // crc % 2 tests the bit that the following division by 2 shifts out.
                    if(crc % 2 == 1)
                    {
                        lowBitSet = true;
                    }
                    else
                    {
                        lowBitSet = false;
                    }
                    crc = (ushort)(crc / 2);
                    if(lowBitSet)
                    {
                        crc = (ushort)(crc ^ 0xA001);
                    }
                }
            }
            // Returned high byte first; each caller picks the order on the wire. Example: a CRC
            // value of 0x0A1B comes back as {0x0A, 0x1B}.
            return new byte[2] { (byte)(crc >> 8), (byte)(crc & 0xFF) };
        }
    }
}
