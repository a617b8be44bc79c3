// The stand-in device's boot program on the serial line: ExtendedBannerBus frames (header 0xF4,
// address, command, length low and high, data, then the one's complement of the 16-bit byte sum,
// low byte first). The application jumps to it on command 0xF4 at address 0x41; at address 0x40 it
// gives the chip ID and reads and writes the application memory and the EEPROM in 32-byte blocks
// until the exit command 0x2F sends it back to the application.
using System.Collections.Generic;
using System.Linq;

namespace RadioStandIn
{
    public class BootProgram
    {
        private const byte Header = 0xF4, BootAddress = 0x40, ApplicationAddress = 0x41;
        private const byte ReadAppMem = 0x20, WriteAppMem = 0x21, ReadAuxNVM = 0x22, WriteAuxNVM = 0x23, ReadChipID = 0x26, ExitBootProgram = 0x2F, AppJumpToBootProg = 0xF4;
        private const int Blocksize = 32;
        private static readonly int PartNumber = 150002;

        private int _replies;

        public BootProgram()
        {
            Application = Image(2048, 1, 4);
            EEPROM = Image(512, 1, 0);
        }

        public bool Running { get; private set; }
        public byte[] Application { get; private set; }
        public byte[] EEPROM { get; private set; }
        /// <summary>
        /// The reply with this number (from 1) goes out with a bad checksum; 0 for none.
        /// </summary>
        public int CorruptReply { get; set; }

        /// <summary>
        /// A memory image ending in its part number and version.
        /// </summary>
        private static byte[] Image(int size, byte major, byte minor)
        {
            byte[] image = Enumerable.Range(0, size).Select(x => (byte)(x * 7)).ToArray();
            int start = size - 8;
            image[start] = (byte)PartNumber;
            image[start + 1] = (byte)(PartNumber >> 8);
            image[start + 2] = (byte)(PartNumber >> 16);
            image[start + 3] = 0;
            image[start + 4] = major;
            image[start + 5] = minor;
            return image;
        }

        /// <summary>
        /// True when the bytes are one whole frame with a good checksum.
        /// </summary>
        public static bool IsFrame(byte[] frame)
        {
            return frame.Length >= 7 && frame[0] == Header && frame.Length == 7 + (frame[3] | (frame[4] << 8))
                && Checksum(frame.Take(frame.Length - 2)).SequenceEqual(frame.Skip(frame.Length - 2));
        }

        /// <summary>
        /// Carries out a frame and gives the reply, or null when none is due.
        /// </summary>
        public byte[] Answer(byte[] frame)
        {
            byte address = frame[1], command = frame[2];
            List<byte> data = frame.Skip(5).Take(frame.Length - 7).ToList();
            if (!Running)
            {
                Running = address == ApplicationAddress && command == AppJumpToBootProg;
                return null;
            }
            if (address != BootAddress)
            {
                return null;
            }
            switch (command)
            {
                case ReadChipID:
                    return Reply(command, new List<byte> { (byte)PartNumber, (byte)(PartNumber >> 8), (byte)(PartNumber >> 16), (byte)(Application.Length / 1024), (byte)(EEPROM.Length / 64) });
                case ReadAppMem:
                case ReadAuxNVM:
                    byte[] source = command == ReadAppMem ? Application : EEPROM;
                    int readAt = data[0] | (data[1] << 8);
                    return Reply(command, data.Take(2).Concat(source.Skip(readAt).Take(Blocksize)).ToList());
                case WriteAppMem:
                case WriteAuxNVM:
                    byte[] target = command == WriteAppMem ? Application : EEPROM;
                    int writeAt = data[0] | (data[1] << 8);
                    for (int i = 2; i < data.Count && writeAt + i - 2 < target.Length; i++)
                    {
                        target[writeAt + i - 2] = data[i];
                    }
                    return Reply(command, new List<byte> { 0x06 });
                case ExitBootProgram:
                    Running = false;
                    return null;
                default:
                    return null;
            }
        }

        private byte[] Reply(byte command, List<byte> data)
        {
            List<byte> frame = new List<byte> { Header, BootAddress, command, (byte)data.Count, (byte)(data.Count >> 8) };
            frame.AddRange(data);
            byte[] checksum = Checksum(frame);
            if (++_replies == CorruptReply)
            {
                checksum[0] ^= 0xFF;
            }
            return frame.Concat(checksum).ToArray();
        }

        private static byte[] Checksum(IEnumerable<byte> bytes)
        {
            ushort sum = 0;
            foreach (byte b in bytes)
            {
                sum += b;
            }
            return new[] { (byte)~sum, (byte)(~sum >> 8) };
        }
    }
}
