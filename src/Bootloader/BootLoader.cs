using System.Collections.Generic;
using System.Linq;
using Bootloader;
using IntelHex;
using MultihopConfigurationTool;

namespace Banner.BootLoaderLibrary
{
    /// <summary>
    /// Reprograms a device over the serial line with ExtendedBannerBus frames to its boot program:
    /// the chip ID, then the application memory or the EEPROM block by block. A block request
    /// carries the block's address, low byte first; its reply repeats that address before the
    /// data, and a written block is acknowledged with 0x06. An image keeps its part number and
    /// version in its last 8 bytes: the part number (4 bytes, low first), then the major and minor
    /// version.
    /// </summary>
    public class BootLoader
    {
        /// <summary>
        /// The bus address of the running application, which AutoBoot asks to jump to its boot
        /// program.
        /// </summary>
        public const byte ApplicationAddress = 0x41;
        public const int Blocksize = 32;
        private const int VersionBlockLength = 8;

        private readonly BannerWirelessDevice _device;

        public BootLoader(BannerWirelessDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// With autoBoot, first tells the running application to jump to its boot program; then
        /// reads the chip ID. Null when the boot program does not answer.
        /// </summary>
        public BootLoaderInformation EnterBootProgram(bool autoBoot)
        {
            if (autoBoot)
            {
                _device.SynchronousExchange(Frame(ExtendedBannerBus.Command.AppJumpToBootProg, ApplicationAddress, new List<byte>(), false));
            }
            ExtendedBannerBus chipID = Frame(ExtendedBannerBus.Command.ReadChipID, ExtendedBannerBus.BootAddress, new List<byte>(), true);
            if (!_device.SynchronousExchange(chipID))
            {
                return null;
            }
            List<byte> id = chipID.RXData;
            int appSize = id[3] * 1024;
            int eepSize = id[4] * 64;
            return new BootLoaderInformation()
            {
                PartNumber = id[0] | (id[1] << 8) | (id[2] << 16),
                AppSize = appSize,
                MinAppAddress = 0,
                MaxAppAddress = appSize - 1,
                EEPSize = eepSize,
                MinEEPAddress = 0,
                MaxEEPAddress = eepSize - 1,
                Blocksize = Blocksize,
            };
        }

        /// <summary>
        /// Ends the boot session; the device goes back to its application.
        /// </summary>
        public void ExitBootProgram()
        {
            _device.SynchronousExchange(Frame(ExtendedBannerBus.Command.ExitBootProgram, ExtendedBannerBus.BootAddress, new List<byte>(), false));
        }

        /// <summary>
        /// The application memory or EEPROM from the block at start to its end, or null when a
        /// block could not be read.
        /// </summary>
        public List<byte> ReadMemory(BootLoaderInformation info, bool eeprom, int start = 0)
        {
            List<byte> image = new List<byte>();
            int size = eeprom ? info.EEPSize : info.AppSize;
            for (int address = start; address < size; address += info.Blocksize)
            {
                ExtendedBannerBus read = Frame(eeprom ? ExtendedBannerBus.Command.ReadAuxNVM : ExtendedBannerBus.Command.ReadAppMem,
                    ExtendedBannerBus.BootAddress, new List<byte> { (byte)address, (byte)(address >> 8) }, true);
                if (!_device.SynchronousExchange(read))
                {
                    return null;
                }
                image.AddRange(read.RXData.Skip(2));
            }
            return image;
        }

        /// <summary>
        /// Writes the image block by block. With verifyPartNumber, an image whose part number is not
        /// the device's is refused before anything is written.
        /// </summary>
        public bool WriteMemory(BootLoaderInformation info, bool eeprom, List<byte> image, bool verifyPartNumber)
        {
            if (verifyPartNumber && ImagePartNumber(image) != info.PartNumber)
            {
                return false;
            }
            for (int address = 0; address < image.Count; address += info.Blocksize)
            {
                List<byte> data = new List<byte> { (byte)address, (byte)(address >> 8) };
                data.AddRange(image.Skip(address).Take(info.Blocksize));
                if (!_device.SynchronousExchange(Frame(eeprom ? ExtendedBannerBus.Command.WriteAuxNVM : ExtendedBannerBus.Command.WriteAppMem,
                    ExtendedBannerBus.BootAddress, data, true)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads an Intel HEX file over the application memory's or the EEPROM's window, or null
        /// when it cannot be read.
        /// </summary>
        public static List<byte> ReadImageFile(string fileName, BootLoaderInformation info, bool eeprom)
        {
            IntelHex16 hex = new IntelHex16();
            hex.ParseIntelHexStream(ref fileName, info.Blocksize,
                (uint)(eeprom ? info.MinEEPAddress : info.MinAppAddress), (uint)(eeprom ? info.MaxEEPAddress : info.MaxAppAddress));
            return hex.ClassException == null ? new List<byte>(hex.ByteArray) : null;
        }

        public static int ImagePartNumber(List<byte> image)
        {
            if (image == null || image.Count < VersionBlockLength)
            {
                return 0;
            }
            int start = image.Count - VersionBlockLength;
            return image[start] | (image[start + 1] << 8) | (image[start + 2] << 16) | (image[start + 3] << 24);
        }

        /// <summary>
        /// The part number and version an image carries, as shown to the user.
        /// </summary>
        public static string PartNumberAndVersion(List<byte> image)
        {
            if (image == null || image.Count < VersionBlockLength)
            {
                return "";
            }
            int start = image.Count - VersionBlockLength;
            return string.Format("PN {0} v{1}.{2}", ImagePartNumber(image), image[start + 4], image[start + 5]);
        }

        private static ExtendedBannerBus Frame(ExtendedBannerBus.Command command, byte address, List<byte> data, bool expectsResponse)
        {
            return new ExtendedBannerBus()
            {
                TXAddress = address,
                TXCommandEnum = command,
                TXData = data,
                ExpectsResponse = expectsResponse,
            };
        }
    }
}
