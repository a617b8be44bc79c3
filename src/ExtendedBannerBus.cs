/*
 * Builds and checks binary request and reply frames for a serial protocol, implementing
 * ISynchronousComms. A request lives in one byte list laid out as header, address, command, length
 * low byte, length high byte, then data. The typed TX properties read and write fixed offsets of
 * that list, padding it with zeros as needed. TXMessageBin and TXMessage emit the list with a
 * two-byte checksum appended. The caller stores the reply in RXMessageBin, the RX properties
 * decode it the same way, and ProcessRX decides from its header, its checksum and the command sent
 * whether to proceed or repeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// One instance holds one outgoing frame and one incoming frame at a time; both start empty,
    /// and the constructor writes only the header byte.
    /// </summary>
    class ExtendedBannerBus : ISynchronousComms
    {


        /// <summary>
        /// Command byte values. Members without an explicit value follow the one before, so
        /// WriteAppMem is 0x21 and ReadChipID 0x26, ReadModelID is 0x30 after ExitBootProgram 0x2F,
        /// and the run from 0x3A ends with ReadFirmwareID at 0x40.
        /// </summary>
        public enum Command : byte
        {
            ReadAppMem = 0x20,
            WriteAppMem,

            ReadAuxNVM,
            WriteAuxNVM, /*, required to make it 32 byte blocks */

            ReadAppCS,
            WriteAppCS, /* when writing must write 4 bytes, 2 bytes for address 2 for CS */

            ReadChipID, /* This reads the die id */
            ExitBootProgram = 0x2F, /* end the boot loader session */

            ReadModelID, /* * The Board Manager Specific Information */
            WriteModelID,

            CopyFactoryPSFToUserPSF = 0x3A,
            CopyUserPSFToFactoryPSF,
            ReadUserPSF,
            WriteUserPSF,
            Ping,

            WritePassword,
            ReadFirmwareID, /* 0x40 */

            ReadFactoryTestFlags = 0x8C,
            ReadFactoryPSF = 0x8D,
            ReadDatecode = 0x8e,
            WriteFactoryTestFlags = 0xCC, /* Factory only */
            WriteFactoryPSF = 0xCD, /* Factory only */
            WriteDatecode = 0xCE, /* Factory only */
            DiagnosticMode = 0xDF,
            AppJumpToBootProg = 0xF4, /* Causes the system to jump to the Boot rom and start the Boot program, will return data 0x06 for success, anything else should be considered a failure */

        }
        /// <summary>
        /// For preventing magic numbers
        /// </summary>
        private enum CommandIndex
        {
            /// <summary>
            /// Positions in the frame list: header 0, address 1, command 2, then the length as low
            /// byte at 3 and high byte at 4, so data starts at 5.
            /// </summary>
            Header,
            Address,
            Command,
            LengthLower,
            LengthUpper,
            DataStart,
        }

        /// <summary>
        /// Written into byte 0 of the request by the constructor, and compared against byte 0 of
        /// the reply in ProcessRX.
        /// </summary>
        private static readonly byte StartOfHeader = 0xF4;
        /// <summary>
        /// Together with BootAddress, these bound what TXAddress accepts: 0x40, or 0x41 through
        /// 0x7A inclusive.
        /// </summary>
        private static readonly byte StartAddressRange = 0x41, /* 0x40 is the boot loader address */
            EndAddressRange = 0x7A;
        public static readonly byte BootAddress = 0x40;
        public static readonly byte BroadcastAddress = 0x2A;
        /// <summary>
        /// Request frame without its checksum; the checksum is only added to the copies that
        /// TXMessageBin returns.
        /// </summary>
        private List<byte> _TXbinaryCommand;
        /// <summary>
        /// Reply frame as received, with its checksum in the last two bytes; it is set from outside
        /// through RXMessageBin.
        /// </summary>
        private List<byte> _RXbinaryCommand;

        public ExtendedBannerBus()
        {
            _TXbinaryCommand = new List<byte>();
            _RXbinaryCommand = new List<byte>();
            MessageFormat = Comms.PacketFormat.Binary;
            ExpectsResponse = true;
            // The setter ignores its argument and stores StartOfHeader at index 0, so this line
            // only seeds the header byte.
            TXStartOfHeader = 0;
        }

        public byte TXStartOfHeader
        {
            // Returns the constant rather than byte 0 of the list, so ProcessRX compares the reply
            // header with the constant even if TXMessageBin's setter put a different first byte in
            // the list.
            get { return StartOfHeader; }
            private set { CommandSetter(CommandIndex.Header, StartOfHeader); }
        }

        /// <summary>
        /// This setter will reject an address that is out of range
        /// </summary>
        public byte TXAddress
        {
            get { return CommandGetter(CommandIndex.Address); }
            set
            {
                // Accepted values are BootAddress or 0x41..0x7A; anything else, such as 0x20,
                // leaves the stored address as it was (0 if it was never set).
                if ( value == BootAddress || /* only assign if its in an allowed range, otherwise just ignore it */
                    (value >= StartAddressRange) && (value <= EndAddressRange))
                {
                    CommandSetter(CommandIndex.Address, value);
                }
            }
        }
        public Command TXCommandEnum
        {
            // The cast does not check enum membership, so any byte passes through unchanged;
            // TXCommand's setter relies on that.
            get { return (Command)(CommandGetter(CommandIndex.Command)); }
            set { CommandSetter(CommandIndex.Command, (byte)value); }
        }
        public byte TXCommand
        {
            get { return CommandGetter(CommandIndex.Command); }
            set { TXCommandEnum = (Command)value; }
        }
        public UInt16 TXDataLength
        {
            // Reassembles the length from two bytes: upper 0x01 and lower 0x2C give 0x012C, which
            // is 300.
            get { return (UInt16)((CommandGetter(CommandIndex.LengthUpper) << 8) | CommandGetter(CommandIndex.LengthLower)); }
            private set
            {
                byte upper = Convert.ToByte((value & 0xFF00) >> 8),
                    lower = Convert.ToByte(value & 0xFF);
                // Writing the upper byte first pads the list to five bytes in one step, so the
                // lower byte at index 3 already has a slot.
                CommandSetter(CommandIndex.LengthUpper, upper);
                CommandSetter(CommandIndex.LengthLower, lower);
            }
        }

        public List<byte> TXData
        {
            get
            {
                List<byte> rv = new List<byte>();
                if (TXDataLength > 0)
                {
                    // Copies exactly TXDataLength bytes starting at offset 5; the list must hold
                    // that many or GetRange throws.
                    rv.AddRange(_TXbinaryCommand.GetRange(Convert.ToInt32(CommandIndex.DataStart), Convert.ToInt32(TXDataLength)));
                }
                return rv;
            }
            set
            {
                // Zeroing the length also pads the list to the full five-byte header, so bytes 0-4
                // exist before any data is appended at index 5.
                TXDataLength = 0;
                if (value != null)
                { 
                    if (_TXbinaryCommand.Count > Convert.ToInt32(CommandIndex.DataStart))
                    { /* delete previous contents */
                        // Cuts off old data so that the new bytes start exactly at DataStart.
                        _TXbinaryCommand = _TXbinaryCommand.Take(Convert.ToInt32(CommandIndex.DataStart)).ToList();
                    }

                    // Data longer than 65535 bytes is cut to 65535 so that the count fits the two
                    // length bytes; for example, a 3-byte list yields an 8-byte frame with length
                    // 3.
                    int Length = (value.Count >= ushort.MaxValue) ? ushort.MaxValue : value.Count; /* cannot exceed unint16 length */
                    _TXbinaryCommand.AddRange(value.Take(Length));
                    TXDataLength = Convert.ToUInt16(Length);
                }
            }
        }

        public byte RXStartOfHeader
        {
            // Reads byte 0 of the reply; as with every RX getter, a reply too short to hold the
            // field yields 0.
            get { return CommandGetter(CommandIndex.Header, false); }
        }

        public byte RXAddress
        {
            get { return CommandGetter(CommandIndex.Address, false); }
        }

        public byte RXCommand
        {
            get { return CommandGetter(CommandIndex.Command, false); }
        }

        public UInt16 RXDataLength
        {
            // Same low/high byte order as TXDataLength, taken from bytes 3 and 4 of the reply.
            get { return (UInt16)((CommandGetter(CommandIndex.LengthUpper, false) << 8) | CommandGetter(CommandIndex.LengthLower, false)); }
        }

        public List<byte> RXData
        {
            get
            {
                List<byte> rv = new List<byte>();
                if (RXDataLength > 0)
                {
                    // Relies on the reply's own length field; a reply with fewer than 5 + length
                    // bytes makes GetRange throw.
                    rv.AddRange(_RXbinaryCommand.GetRange(Convert.ToInt32(CommandIndex.DataStart), Convert.ToInt32(RXDataLength)));
                }
                return rv;
            }
        }

        public List<byte> RXChecksum
        {
            get
            {
                List<byte> rv = new List<byte>();
                // A reply of 3 bytes or fewer gives an empty list.
                if (_RXbinaryCommand.Count > 3) /* if too short, just return the default checksum value */
                {
                    // Computes the checksum the reply should carry from every byte except its last
                    // two; it does not return the two bytes actually received.
                    rv = CalculateChecksum(_RXbinaryCommand.GetRange(0, _RXbinaryCommand.Count - 2));
                }
                return rv;
            }
        }

        public string TXMessage
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte bin in TXMessageBin)
                {
                    // Emits two lowercase hex digits per byte, and the checksum is included
                    // because the bytes come from TXMessageBin.
                    sb.Append(bin.ToString("x2"));
                }
                return sb.ToString();
            }
        }
        public List<byte> TXMessageBin
        {
            get 
            {
                List<byte> rv = new List<byte>();
                // A list that ends below index 4 is padded to five bytes with length 0, so every
                // emitted frame has a complete header.
                if (_TXbinaryCommand.Count <= Convert.ToInt32(CommandIndex.LengthUpper))
                {
                    TXDataLength = 0;
                }
                // Builds a fresh list on each call, so appending the checksum never changes the
                // stored request.
                rv.AddRange(_TXbinaryCommand);
                rv.AddRange(CalculateChecksum(_TXbinaryCommand));

                return rv;
            }
            // Replaces the request outright with no header or length check; the TX getters then
            // read whatever layout this list has.
            set { _TXbinaryCommand = value; }
        }
        public bool ExpectsResponse { get; set; }

        public string RXMessage
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte bin in _RXbinaryCommand)
                {
                    sb.Append(bin.ToString("x2"));
                }
                return sb.ToString();
            }
            // The reply can only be supplied as bytes, through RXMessageBin.
            set { throw new NotSupportedException(); }
        }
        public List<byte> RXMessageBin
        {
            // Hands out the stored list itself, so changes made by the caller alter the reply that
            // ProcessRX checks.
            get { return _RXbinaryCommand; }
            set { _RXbinaryCommand = value; }
        }


        public Comms.Errors TXStatus { get; set; }
        public Comms.Errors RXStatus { get; set; }

        public Comms.PacketFormat MessageFormat { get; set; }

        public Comms.ConnectionAction ProcessRX()
        {
            Comms.ConnectionAction rv = Comms.ConnectionAction.None;
            // Both frames need at least five bytes, the reply's byte 0 must equal StartOfHeader,
            // and its last two bytes must match the checksum of the rest; failing any of these
            // gives Repeat.
            if (_TXbinaryCommand != null && _RXbinaryCommand != null &&
                _TXbinaryCommand.Count >= 5 && _RXbinaryCommand.Count >= 5 && TXStartOfHeader == RXStartOfHeader &&  /* we need at least 5 bytes and start of headers should be the same */
                ValidateChecksum(_RXbinaryCommand)) /* then check the checksum */
            {
                // The per-command checks use the command stored in the request, not the one echoed
                // in the reply.
                switch (TXCommandEnum)
                {
                    /* Respond validation of request */
                    case Command.ReadAppMem:
                    case Command.ReadAuxNVM:
                        // RXDataLength is tested first, so RXData is only indexed once it has at
                        // least two entries; a mismatch in either byte gives Repeat.
                        if (RXDataLength >= 2 && TXData[0] == RXData[0] && TXData[1] == RXData[1])
                        /* verify the beginning of the block is the same as the request, other blocks will not be checked */
                        {
                            rv = Comms.ConnectionAction.Proceed;
                        }
                        else
                        {
                            rv = Comms.ConnectionAction.Repeat;
                        }
                        break;
                    /* Custom */
                    case Command.WriteAppMem:
                    case Command.WriteAuxNVM:
                        // A write counts as done only when the reply echoes the request's address
                        // and command and carries a single data byte of 0x06.
                        if (TXAddress == RXAddress && TXCommand == RXCommand && RXDataLength == 1 &&
                            RXData[0] == 0x06)
                        {
                            rv = Comms.ConnectionAction.Proceed;
                        }
                        else
                        {
                            rv = Comms.ConnectionAction.Repeat;
                        }
                        break;
                    /* Custom */
                    case Command.ReadChipID:
                        // The chip ID reply is accepted only with exactly five data bytes; their
                        // values are not inspected.
                        if (RXDataLength == 5)
                        {
                            rv = Comms.ConnectionAction.Proceed;
                        }
                        else
                        {
                            rv = Comms.ConnectionAction.Repeat;
                        }
                        break;
                    /* All the rest */
                    default:
                        // Any other command, including bytes outside the enum, proceeds once the
                        // header and checksum pass.
                        rv = Comms.ConnectionAction.Proceed;
                        break; 
                }
                
        
            }
            else
            {
                rv = Comms.ConnectionAction.Repeat;
            }

            return rv;
        }

        private void CommandSetter(CommandIndex cid, byte val)
        {
            // Pads with zeros up to the target index; setting the command on a list holding only
            // the header therefore also creates a zero address byte at index 1.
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
            // Returns 0 when the chosen list is null or does not yet reach the index, so unset
            // fields read as 0.
            if(src != null && src.Count >= (Convert.ToInt32(cid) + 1))
            {
                rv = src[Convert.ToInt32(cid)];
            }
            return rv;
        }

        private static List<byte> CalculateChecksum(List<byte> message)
        {
            ushort total = 0; /* sum of the bytes we are going to transfer */
            foreach (byte bin in message)/* add the data */
            {
                // The ushort sum wraps modulo 65536, so only its low 16 bits count.
                total += bin;
            }
            // The complement is taken on the sum promoted to int, and each byte cast keeps the low
            // 8 bits. Example: F4 + 41 + 3E + 00 + 00 = 0x0173, whose complement 0xFE8C gives 8C
            // first and then FE.
            return new List<byte>() { (byte)((~total) & 0xFF), (byte)((~total) >> 8) }; /* lowest byte is returned first */


        }

        private static bool ValidateChecksum(List<byte> message)
        {
            bool rv = false;
            // Five bytes is the shortest frame this accepts; shorter input is reported invalid
            // without computing anything.
            if (message.Count >= 5)
            {
                // The last two bytes are the received checksum, with the low byte at Count-2 and
                // the high byte last, the same order CalculateChecksum returns.
                var checksum = CalculateChecksum(message.GetRange(0, message.Count - 2));
                if(checksum != null && checksum.Count == 2
                    && checksum[1] == message.Last() && checksum[0] == message[message.Count - 2])
                {
                    rv = true;
                }
            }
            return rv;
        }

    }
}
