using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace IntelHex
{
    /// <summary>
    /// A memory image and its Intel HEX file: data records of up to 16 bytes, extended address
    /// records for addresses past 64 KiB and an end-of-file record, each line checked by the two's
    /// complement of the sum of its bytes.
    /// </summary>
    public class IntelHex16
    {
        private const int BytesPerRecord = 16;
        private const byte DataRecord = 0x00;
        private const byte EndOfFileRecord = 0x01;
        private const byte ExtendedSegmentAddressRecord = 0x02;
        private const byte ExtendedLinearAddressRecord = 0x04;

        /// <summary>
        /// The image: ByteArray[0] sits at the lowest address of its window.
        /// </summary>
        public byte[] ByteArray { get; set; }
        /// <summary>
        /// When larger than the image, the file is filled out to this many bytes with 0xFF.
        /// </summary>
        public int EepromSize { get; set; }
        /// <summary>
        /// What went wrong in the last parse, or null.
        /// </summary>
        public Exception ClassException { get; private set; }

        /// <summary>
        /// Writes the image to the file, ByteArray[0] at minAddress; bytes past maxAddress are left
        /// out.
        /// </summary>
        public void BuildIntelHexStream(ref string fileName, uint minAddress, uint maxAddress)
        {
            List<byte> image = new List<byte>(ByteArray ?? new byte[0]);
            while (image.Count < EepromSize)
            {
                image.Add(0xFF);
            }
            int length = (int)Math.Min(image.Count, (long)maxAddress - minAddress + 1);
            StringBuilder file = new StringBuilder();
            uint upperAddress = 0;
            int offset = 0;
            while (offset < length)
            {
                uint address = minAddress + (uint)offset;
                if ((address >> 16) != upperAddress)
                {
                    upperAddress = address >> 16;
                    file.AppendLine(Record(ExtendedLinearAddressRecord, 0, new[] { (byte)(upperAddress >> 8), (byte)upperAddress }));
                }
                int count = Math.Min(BytesPerRecord, length - offset);
                // A record must not run over a 64 KiB boundary.
                count = (int)Math.Min(count, 0x10000 - (address & 0xFFFF));
                file.AppendLine(Record(DataRecord, (ushort)address, image.GetRange(offset, count).ToArray()));
                offset += count;
            }
            file.AppendLine(Record(EndOfFileRecord, 0, new byte[0]));
            File.WriteAllText(fileName, file.ToString());
        }

        /// <summary>
        /// Reads the file into ByteArray, which covers minAddress to maxAddress in whole blocks of
        /// blockSize bytes, 0xFF where the file has no data. A bad line, a bad checksum or data
        /// outside the window leaves the error in ClassException.
        /// </summary>
        public void ParseIntelHexStream(ref string fileName, int blockSize, uint minAddress, uint maxAddress)
        {
            ClassException = null;
            try
            {
                long size = (long)maxAddress - minAddress + 1;
                if (blockSize > 0 && size % blockSize != 0)
                {
                    size += blockSize - size % blockSize;
                }
                byte[] image = Enumerable.Repeat((byte)0xFF, (int)size).ToArray();
                uint baseAddress = 0;
                bool ended = false;
                foreach (string rawLine in File.ReadAllLines(fileName))
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    byte[] record = ParseRecord(line);
                    ushort address = (ushort)((record[1] << 8) | record[2]);
                    byte[] data = record.Skip(4).Take(record[0]).ToArray();
                    switch (record[3])
                    {
                        case DataRecord:
                            for (int i = 0; i < data.Length; i++)
                            {
                                long target = (long)baseAddress + address + i;
                                if (target < minAddress || target > maxAddress)
                                {
                                    throw new FormatException(string.Format("Data at 0x{0:X} is outside 0x{1:X} to 0x{2:X}", target, minAddress, maxAddress));
                                }
                                image[target - minAddress] = data[i];
                            }
                            break;
                        case EndOfFileRecord:
                            ended = true;
                            break;
                        case ExtendedSegmentAddressRecord:
                            baseAddress = (uint)((data[0] << 8) | data[1]) << 4;
                            break;
                        case ExtendedLinearAddressRecord:
                            baseAddress = (uint)((data[0] << 8) | data[1]) << 16;
                            break;
                    }
                    if (ended)
                    {
                        break;
                    }
                }
                if (!ended)
                {
                    throw new FormatException("The file has no end-of-file record");
                }
                ByteArray = image;
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                ClassException = ex;
            }
        }

        private static string Record(byte type, ushort address, byte[] data)
        {
            List<byte> record = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, type };
            record.AddRange(data);
            record.Add(Checksum(record));
            return ":" + string.Concat(record.Select(x => x.ToString("X2")));
        }

        /// <summary>
        /// The bytes of one line: count, address, type, data and checksum.
        /// </summary>
        private static byte[] ParseRecord(string line)
        {
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
            {
                throw new FormatException("Not an Intel HEX record: " + line);
            }
            byte[] record = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < record.Length; i++)
            {
                record[i] = byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            if (record.Length != record[0] + 5)
            {
                throw new FormatException("Wrong byte count: " + line);
            }
            if (Checksum(record.Take(record.Length - 1)) != record[record.Length - 1])
            {
                throw new FormatException("Bad checksum: " + line);
            }
            return record;
        }

        private static byte Checksum(IEnumerable<byte> bytes)
        {
            return (byte)(-bytes.Sum(x => x));
        }
    }
}
