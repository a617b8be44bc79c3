using System.Collections.Generic;
using MultihopConfigurationTool;
using Xunit;

namespace MultihopConfigurationTool.Tests
{
    public class FrameTests
    {
        [Fact]
        public void ExtendedBannerBusAcceptsAWriteOnlyWhenAcknowledged()
        {
            ExtendedBannerBus write = new ExtendedBannerBus()
            {
                TXAddress = ExtendedBannerBus.BootAddress,
                TXCommandEnum = ExtendedBannerBus.Command.WriteAppMem,
                TXData = new List<byte> { 0x00, 0x00, 0x12 },
            };
            write.RXMessageBin = Reply(0x40, 0x21, 0x06);
            Assert.Equal(Comms.ConnectionAction.Proceed, write.ProcessRX());
            write.RXMessageBin = Reply(0x40, 0x21, 0x15);
            Assert.Equal(Comms.ConnectionAction.Repeat, write.ProcessRX());
        }

        /// <summary>
        /// A reply frame built the way the device sends it: header, address, command, length and
        /// data, then the one's complement of the byte sum, low byte first.
        /// </summary>
        internal static List<byte> Reply(byte address, byte command, params byte[] data)
        {
            List<byte> frame = new List<byte> { 0xF4, address, command, (byte)data.Length, (byte)(data.Length >> 8) };
            frame.AddRange(data);
            ushort sum = 0;
            foreach (byte b in frame)
            {
                sum += b;
            }
            frame.Add((byte)~sum);
            frame.Add((byte)(~sum >> 8));
            return frame;
        }
    }
}
