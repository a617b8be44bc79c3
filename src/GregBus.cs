/*
 * Builds and checks fixed five-byte command frames for a serial protocol, implementing
 * ISynchronousComms. Bytes 0-3 are command, data code, data high and data low, set through the TX
 * properties. Byte 4 is a checksum that TXMessageBin computes as 0x5A XORed with those four bytes
 * and writes into the stored frame. The caller puts the reply into RXMessageBin, and ProcessRX
 * compares it with the request. ProcessRX needs the TX frame at exactly five bytes, so
 * TXMessageBin must be read, or the frame otherwise filled, before ProcessRX is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Holds one request and one reply at a time; fields read as 0 until they are set.
    /// </summary>
    public class GregBus : ISynchronousComms
    {
        #region Values used internally
        /// <summary>
        /// Data-code values, kept private and exposed read-only through the static properties
        /// below.
        /// </summary>
        private const byte GBParity = 0xA1;			// Adds even parity
        private const byte GBBaudRate = 0xA0;		// Sets modbus hub baud rate
        private const byte GBSlid = 0xA5;			// Writes new SLID to transceiver ruins stream
        private const byte GBReset = 0xFF;			// Resets Channel examiner module ruins stream
        #endregion
        #region headers for outside classes
        public static byte GregBusParityDataCode
        {
            get { return GregBus.GBParity; }
        }
        public static byte GregBusBaudRateDataCode
        {
            get { return GregBus.GBBaudRate; }
        }
        public static byte GregBusSlidDataCode
        {
            get { return GregBus.GBSlid; }
        }
        public static byte GregBusResetDataCode
        {
            get { return GregBus.GBReset; }
        }
        #endregion
        #region user defined types
        public enum GregBusParity : byte
        {
            None = 0x00,
            Odd = 0x01,
            Even = 0x02,
        }
        public enum GregBusBaudRate : byte
        {
            a9600 = 0x00,
            a19200 = 0x01,
            a38400 = 0x02,
            a115200 = 0x03,
        }
        /// <summary>
        /// Command byte values; ValidateRX gives specific rules only to WriteConfig and ReadConfig.
        /// </summary>
        public enum Command : byte
        {
            WriteIO = 0x01,
            ReadIO = 0x02,
            WriteConfig = 0x03,
            ReadConfig = 0x04,
            DX80InputUnits = 0x0B,
            DX80OutputUnits = 0x0C,
            WriteCalByte = 0x0D,
            ReadCalByte = 0x0E,
            WriteManufactureByte = 0x17,
            TestInfo = 0x1E,
            Read32bitIO = 0x2A,
        }
        #endregion
        /// <summary>
        /// For preventing magic numbers
        /// </summary>
        private enum CommandIndex
        {
            /// <summary>
            /// Frame positions 0-4; within this class, the Checksum slot at 4 is written only by
            /// TXMessageBin.
            /// </summary>
            Command,
            DataCode,
            DataHigh,
            DataLow,
            Checksum,
        }
        private List<byte> _TXbinaryCommand;
        private List<byte> _RXbinaryCommand;

        public GregBus()
        {
            /* Create objects so bindings don't fail */
            _TXbinaryCommand = new List<byte>(5);
            // A capacity of 5 is only a size hint; both lists still start with no elements.
            _RXbinaryCommand = new List<byte>(5);
            MessageFormat = Comms.PacketFormat.Binary;
            ExpectsResponse = true; /* All commands receive an ack, expecting a response */
        }

        public byte TXCommand
        {
            get
            {
                return CommandGetter(CommandIndex.Command);
            }
            set
            {
                CommandSetter(CommandIndex.Command, value);
            }
        }
        public Command TXCommandEnum
        {
            get { return (Command)CommandGetter(CommandIndex.Command); }
            set { CommandSetter(CommandIndex.Command, (byte)value); }
        }
        public byte TXDataCode
        {
            get { return CommandGetter(CommandIndex.DataCode); }
            set { CommandSetter(CommandIndex.DataCode, value); }
        }
        public byte TXDataHigh
        {
            get { return CommandGetter(CommandIndex.DataHigh); }
            set { CommandSetter(CommandIndex.DataHigh, value); }
        }
        public byte TXDataLow
        {
            get { return CommandGetter(CommandIndex.DataLow); }
            set { CommandSetter(CommandIndex.DataLow, value); }
        }

        public UInt16 TXData
        {
            // Combines the two data bytes with the high byte first, so high 0x12 and low 0x34 read
            // as 0x1234.
            get { return Convert.ToUInt16((TXDataHigh << 8) | TXDataLow); }
            set
            {
                // BitConverter follows the machine's byte order; on a little-endian machine index
                // 0 is the low byte, so 0x1234 gives high 0x12 and low 0x34.
                byte[] myBytes = BitConverter.GetBytes(value);
                TXDataHigh = myBytes[1];
                TXDataLow = myBytes[0];
            }
        }


        public byte RXChecksum
        {
            get
            {
                // The expected checksum is recomputed from the first four received bytes rather
                // than read from byte 4; with fewer than four bytes it is the seed 0x5A.
                return CalculateChecksum(_RXbinaryCommand);
            }
        }
        public byte RXCommand
        {
            get { return CommandGetter(CommandIndex.Command, false); }
        }
        public byte RXDataCode
        {
            get { return CommandGetter(CommandIndex.DataCode, false); }
        }
        public byte RXDataHigh
        {
            get { return CommandGetter(CommandIndex.DataHigh, false); }
        }
        public byte RXDataLow
        {
            get { return CommandGetter(CommandIndex.DataLow, false); }
        }
        public UInt16 RXData
        {
            // Same byte order as TXData, taken from reply bytes 2 and 3.
            get { return Convert.ToUInt16((RXDataHigh << 8) | RXDataLow); }
        }
        /// <summary>
        /// Hex string
        /// </summary>
        public string TXMessage
        {
            get
            {
                StringBuilder MyMessage = new StringBuilder();
                foreach (byte value in TXMessageBin)
                {
                    MyMessage.Append(value.ToString("x2"));
                }
                return MyMessage.ToString();
            }
        }
        /// <summary>
        /// Returns binaryCommand, appends pad addresses as zeros
        /// </summary>
        public List<byte> TXMessageBin
        {
            get
            {
                // Pads with zeros so that byte 4 exists; unset fields are sent as 0.
                while (_TXbinaryCommand.Count < 5)
                {
                    _TXbinaryCommand.Add(0x00);
                }

                byte checksum = CalculateChecksum(_TXbinaryCommand);
                // The checksum is stored in the frame itself, which is what gives ProcessRX a
                // five-byte TX list. Example: ReadConfig 0x04 with data code 0xA1 and zero data
                // gives 0x5A ^ 0x04 ^ 0xA1 = 0xFF.
                _TXbinaryCommand[4] = checksum;
                // Returns the internal list rather than a copy, so a caller that changes it alters
                // the request.
                return _TXbinaryCommand;
            }
            set
            {
                // Only lists of up to four bytes are taken, because byte 4 is computed; a longer
                // list is ignored and the old frame kept.
                if (value.Count <= 4)
                {
                    _TXbinaryCommand = value;
                }
            }
        }
        public bool ExpectsResponse { get; set; }

        public string RXMessage
        {
            get
            {
                StringBuilder MyMessage = new StringBuilder();
                foreach (byte value in _RXbinaryCommand)
                {
                    MyMessage.Append(value.ToString("x2"));
                }
                return MyMessage.ToString();
            }
            set { throw new NotSupportedException(); }
        }
        public List<byte> RXMessageBin
        {
            // Returns the stored list itself; ValidateRX needs it to hold exactly five bytes.
            get { return _RXbinaryCommand; }
            set { _RXbinaryCommand = value; }
        }


        public Comms.Errors TXStatus { get; set; }
        public Comms.Errors RXStatus { get; set; }

        public Comms.PacketFormat MessageFormat { get; set; }

        public Comms.ConnectionAction ProcessRX()
        {
            return ValidateRX(_TXbinaryCommand, _RXbinaryCommand);
        }

        private void CommandSetter(CommandIndex cid, byte val)
        {
            // Grows the list with zeros up to the target index, so setting DataLow alone leaves
            // the command and data code bytes at 0.
            while (_TXbinaryCommand.Count < (Convert.ToInt32(cid) + 1))
            {
                _TXbinaryCommand.Add(0);
            }
            _TXbinaryCommand[Convert.ToInt32(cid)] = val;
        }
        private byte CommandGetter(CommandIndex cid, bool UseTX = true)
        {
            byte rv = 0;
            List<byte> src = UseTX ? _TXbinaryCommand : _RXbinaryCommand;
            // Returns 0 for a field that the list does not reach yet.
            if(src.Count >= (Convert.ToInt32(cid) + 1))
            {
                rv = src[Convert.ToInt32(cid)];
            }
            return rv;
        }

        private static byte CalculateChecksum(List<byte> message)
        {
            byte rv = 0x5a; /* Initial checksum computation */
            // Lists shorter than four bytes get the bare seed 0x5A; from longer lists only the
            // first four bytes count, so byte 4 never feeds into its own checksum.
            if (message.Count >= 4)
            {
                foreach (byte value in message.Take(4))
                {
                    rv ^= value;
                }
            }

            return rv;
        }
        private static Comms.ConnectionAction ValidateRX(List<byte> tx, List<byte> rx)
        {
            Comms.ConnectionAction rv = Comms.ConnectionAction.None;
            // The reply must be exactly five bytes, echo the command byte, and carry in byte 4 the
            // XOR checksum of its first four bytes; otherwise the request is repeated.
            if (tx != null && rx != null && tx.Count == 5 && rx.Count == 5 &&    /* Command and datacode will remain unchanged */
                    tx[0] == rx[0] && rx[4] == CalculateChecksum(rx))
            {
                switch (tx[0])
                {
                    /* Write commands, response echoes the request */
                    case (byte)GregBus.Command.WriteConfig:
                        // A WriteConfig sent with data code 0xFF is accepted when both reply data
                        // bytes are 0x01, whatever data code the reply has; any other WriteConfig
                        // reply must echo the data code, high and low bytes exactly.
                        if (tx[1] == 0xFF && rx[2] == 0x01 && rx[3] == 0x01)
                        {
                            rv = Comms.ConnectionAction.Proceed;
                        }
                        else if (tx[1] == rx[1] && tx[2] == rx[2] && tx[3] == rx[3])
                        {
                            rv = Comms.ConnectionAction.Proceed;
                        }
                        else
                        {
                            rv = Comms.ConnectionAction.Repeat;
                        }
                        break;
                    /* Commands with meaningful responses */
                    case (byte)GregBus.Command.ReadConfig:  /* TX[0] case 4 */
                        // Any well-formed reply to ReadConfig is accepted, and its data is left
                        // for the caller to read through the RX properties.
                        rv = Comms.ConnectionAction.Proceed;
                        break;
                    default:
                        // Every other command ends with Stop here, even when its reply frame is
                        // well-formed.
                        rv = Comms.ConnectionAction.Stop;
                        break;
                }
            }
            else
            {
                rv = Comms.ConnectionAction.Repeat;
            }
            return rv;
        }

    }
}
