/*
 * Drives the boot loader over a serial StandInLine, whose Device carries the traffic and whose
 * StandIn.Boot holds the memory and reply behaviour. The tests enter and leave the boot program,
 * read and write application and EEPROM memory, save and parse Intel HEX files, and retry a
 * corrupted reply. Each test must enter the boot program first, because ReadMemory and WriteMemory
 * take the BootLoaderInformation that EnterBootProgram returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Banner.BootLoaderLibrary;
using Bootloader;
using IntelHex;
using Xunit;

namespace MultihopConfigurationTool.Tests
{
    public class ReprogramTests
    {
        [Fact]
        public void ReadsTheSignatureOnlyFromTheBootProgram()
        {
            using (StandInLine line = new StandInLine(Comms.ConnectionType.Serial))
            {
                BootLoader bootLoader = new BootLoader(line.Device);
                // Without the flag EnterBootProgram returns null; with it, it returns the part
                // number and memory sizes.
                Assert.Null(bootLoader.EnterBootProgram(false));
                BootLoaderInformation info = bootLoader.EnterBootProgram(true);
                // Each maximum address is its size minus one: 2048 gives 2047 and 512 gives 511.
                Assert.Equal(new[] { 150002, 2048, 2047, 512, 511 }, new[] { info.PartNumber, info.AppSize, info.MaxAppAddress, info.EEPSize, info.MaxEEPAddress });
                bootLoader.ExitBootProgram();
                // After ExitBootProgram the device answers a normal role query again, here as a
                // master.
                Assert.Equal(DX80MultiHopRadio.RadioRole.MultiHopMaster, line.Device.DX80Multihop_GetRole(1, null, null));
            }
        }

        [Fact]
        public void SavesFirmwareAndEEPROMToIntelHexFilesThatCarryTheirVersion()
        {
            using (StandInLine line = new StandInLine(Comms.ConnectionType.Serial))
            {
                BootLoader bootLoader = new BootLoader(line.Device);
                BootLoaderInformation info = bootLoader.EnterBootProgram(true);
                foreach (bool eeprom in new[] { false, true })
                {
                    List<byte> memory = bootLoader.ReadMemory(info, eeprom);
                    // The bytes read match the memory held by line.StandIn.Boot for the chosen
                    // area.
                    Assert.Equal(eeprom ? line.StandIn.Boot.EEPROM : line.StandIn.Boot.Application, memory);
                    string file = Path.GetTempFileName();
                    IntelHex16 hex = new IntelHex16() { ByteArray = memory.ToArray(), EepromSize = info.EEPSize };
                    // The file covers addresses 0 to the area's maximum address, and EepromSize is
                    // given with it.
                    hex.BuildIntelHexStream(ref file, 0, (uint)(eeprom ? info.MaxEEPAddress : info.MaxAppAddress));
                    Assert.Equal(memory, BootLoader.ReadImageFile(file, info, eeprom));
                    // Both images carry part number 150002, with version 1.4 in the application
                    // and 1.0 in the EEPROM.
                    Assert.Equal(eeprom ? "PN 150002 v1.0" : "PN 150002 v1.4", BootLoader.PartNumberAndVersion(BootLoader.ReadImageFile(file, info, eeprom)));
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void WritesAnImageThatReadsBackTheSame_AndRefusesOneForAnotherPart()
        {
            using (StandInLine line = new StandInLine(Comms.ConnectionType.Serial))
            {
                BootLoader bootLoader = new BootLoader(line.Device);
                BootLoaderInformation info = bootLoader.EnterBootProgram(true);
                // Complementing every byte makes the new image differ from the current EEPROM at
                // each address.
                List<byte> image = line.StandIn.Boot.EEPROM.Select(x => (byte)~x).ToList();
                // Read low byte first, these four bytes make 0x000249F2, which is 150002, the part
                // number the boot program reported.
                image[image.Count - 8] = 0xF2;
                image[image.Count - 7] = 0x49;
                image[image.Count - 6] = 0x02;
                image[image.Count - 5] = 0x00;
                Assert.True(bootLoader.WriteMemory(info, true, image, true));
                Assert.Equal(image, bootLoader.ReadMemory(info, true));

                List<byte> otherPart = image.ToList();
                otherPart[otherPart.Count - 8] = 0x01;
                otherPart[0] = 0x55;
                // With the last argument true, an image whose part number field differs is
                // refused, and memory keeps the earlier image.
                Assert.False(bootLoader.WriteMemory(info, true, otherPart, true));
                Assert.Equal(image, bootLoader.ReadMemory(info, true));
                // With the last argument false, the same image is written without the part number
                // check.
                Assert.True(bootLoader.WriteMemory(info, true, otherPart, false));
            }
        }

        [Fact]
        public void RepeatsAReplyWithABadChecksum()
        {
            using (StandInLine line = new StandInLine(Comms.ConnectionType.Serial))
            {
                // CorruptReply = 1 spoils the first reply, which the default retries recover.
                line.StandIn.Boot.CorruptReply = 1;
                Assert.Equal(150002, new BootLoader(line.Device).EnterBootProgram(true).PartNumber);
                // the first reply was bad and the second good; without retries the third, bad, fails
                line.Device.Retries = 0;
                line.StandIn.Boot.CorruptReply = 3;
                Assert.Null(new BootLoader(line.Device).EnterBootProgram(true));
            }
        }

        [Fact]
        public void AnIntelHexRoundTripKeepsEveryByteAndAddress()
        {
            // 0x10020 bytes is more than a 16-bit address can reach, so the file must carry
            // addresses above 64 KiB.
            byte[] image = Enumerable.Range(0, 0x10020).Select(x => (byte)(x * 31 + 7)).ToArray();
            string file = Path.GetTempFileName();
            try
            {
                // The image is written starting at 0x100, and the window end is the last byte's
                // address.
                new IntelHex16() { ByteArray = image }.BuildIntelHexStream(ref file, 0x100, 0x100 + (uint)image.Length - 1);
                IntelHex16 parsed = new IntelHex16();
                parsed.ParseIntelHexStream(ref file, 32, 0x100, 0x100 + (uint)image.Length - 1);
                // ClassException stays null on a clean parse.
                Assert.Null(parsed.ClassException);
                Assert.Equal(image, parsed.ByteArray);

                // one window lower, the first byte falls outside it
                parsed.ParseIntelHexStream(ref file, 32, 0x101, 0x100 + (uint)image.Length);
                Assert.NotNull(parsed.ClassException);

                string[] lines = File.ReadAllLines(file);
                // Replacing the last two hex digits of the second line with 00 changes that
                // record's checksum.
                lines[1] = lines[1].Substring(0, lines[1].Length - 2) + "00";
                File.WriteAllLines(file, lines);
                parsed.ParseIntelHexStream(ref file, 32, 0x100, 0x100 + (uint)image.Length - 1);
                // The parse then fails with a message about the checksum.
                Assert.Contains("checksum", parsed.ClassException.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
