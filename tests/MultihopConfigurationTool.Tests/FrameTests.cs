/*
 * Checks how frames are built and how replies are judged for the ExtendedBannerBus, GregBus and
 * ATCommand message types. Each test sets the TX fields and reads the outgoing bytes or text. It
 * then assigns RXMessageBin or RXMessage and checks which ConnectionAction ProcessRX returns. The
 * Reply and GregReply helpers build reply frames with each protocol's checksum, so a test only
 * names the bytes that matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
            // A data byte of 0x06 in the reply to the write proceeds; the same reply carrying 0x15
            // asks for a repeat.
            write.RXMessageBin = Reply(0x40, 0x21, 0x06);
            Assert.Equal(Comms.ConnectionAction.Proceed, write.ProcessRX());
            write.RXMessageBin = Reply(0x40, 0x21, 0x15);
            Assert.Equal(Comms.ConnectionAction.Repeat, write.ProcessRX());
        }

        [Fact]
        public void ExtendedBannerBusFramesCarryALittleEndianLengthAndTheirChecksum()
        {
            ExtendedBannerBus chipID = new ExtendedBannerBus() { TXAddress = 0x41, TXCommandEnum = ExtendedBannerBus.Command.ReadChipID };
            // The frame is 0xF4, address, command, a zero length as two bytes, then the checksum.
            // The bytes sum to 0x015B, whose 16-bit complement 0xFEA4 goes out low byte first as
            // A4 FE.
            Assert.Equal(new byte[] { 0xF4, 0x41, 0x26, 0x00, 0x00, 0xA4, 0xFE }, chipID.TXMessageBin);

            // 0x0210 data bytes is long enough that the length needs both bytes, which shows their
            // order.
            chipID.TXData = Enumerable.Repeat((byte)1, 0x0210).ToList();
            Assert.Equal(new byte[] { 0x10, 0x02 }, chipID.TXMessageBin.Skip(3).Take(2));
            // Seven bytes of framing surround the data: header, address, command, two length bytes
            // and two checksum bytes.
            Assert.Equal(0x0210 + 7, chipID.TXMessageBin.Count);
        }

        [Fact]
        public void ExtendedBannerBusRepliesProceedOnlyWhenTheyAnswerTheRequest()
        {
            ExtendedBannerBus read = new ExtendedBannerBus()
            {
                TXAddress = ExtendedBannerBus.BootAddress,
                TXCommandEnum = ExtendedBannerBus.Command.ReadAuxNVM,
                TXData = new List<byte> { 0x20, 0x01 },
            };
            // The reply echoes the two request bytes 0x20 0x01 before its data, so it proceeds.
            read.RXMessageBin = Reply(0x40, 0x22, 0x20, 0x01, 0xAA);
            Assert.Equal(Comms.ConnectionAction.Proceed, read.ProcessRX());
            // The first echoed byte, 0x40, differs from the request's 0x20, so the reply is
            // repeated even though its checksum is right.
            read.RXMessageBin = Reply(0x40, 0x22, 0x40, 0x01, 0xAA);
            Assert.Equal(Comms.ConnectionAction.Repeat, read.ProcessRX());
            List<byte> badChecksum = Reply(0x40, 0x22, 0x20, 0x01, 0xAA);
            // Flipping one bit of the last byte, the checksum's high byte, is enough to force a
            // repeat.
            badChecksum[badChecksum.Count - 1] ^= 0x01;
            read.RXMessageBin = badChecksum;
            Assert.Equal(Comms.ConnectionAction.Repeat, read.ProcessRX());
            // Four bytes is shorter than header, address, command and length, so the frame is
            // repeated.
            read.RXMessageBin = new List<byte> { 0xF4, 0x40, 0x22, 0x00 };
            Assert.Equal(Comms.ConnectionAction.Repeat, read.ProcessRX());

            ExtendedBannerBus chipID = Sent(new ExtendedBannerBus() { TXAddress = ExtendedBannerBus.BootAddress, TXCommandEnum = ExtendedBannerBus.Command.ReadChipID });
            // The chip ID reply proceeds with five data bytes and is repeated with four.
            chipID.RXMessageBin = Reply(0x40, 0x26, 1, 2, 3, 4, 5);
            Assert.Equal(Comms.ConnectionAction.Proceed, chipID.ProcessRX());
            chipID.RXMessageBin = Reply(0x40, 0x26, 1, 2, 3, 4);
            Assert.Equal(Comms.ConnectionAction.Repeat, chipID.ProcessRX());

            ExtendedBannerBus exit = Sent(new ExtendedBannerBus() { TXAddress = ExtendedBannerBus.BootAddress, TXCommandEnum = ExtendedBannerBus.Command.ExitBootProgram });
            // An exit reply carrying 0x06 proceeds, as a write reply does.
            exit.RXMessageBin = Reply(0x40, 0x2F, 0x06);
            Assert.Equal(Comms.ConnectionAction.Proceed, exit.ProcessRX());
        }

        [Fact]
        public void GregBusFramesAreFiveBytesEndingInTheirChecksum()
        {
            GregBus parity = new GregBus() { TXCommandEnum = GregBus.Command.WriteConfig, TXDataCode = GregBus.GregBusParityDataCode, TXData = (byte)GregBus.GregBusParity.Odd };
            // GregReply's rule gives the last byte: 0x5A ^ 0x03 ^ 0xA1 ^ 0x00 ^ 0x01 = 0xF9.
            // TXMessage is the same five bytes as lowercase hex.
            Assert.Equal(new byte[] { 0x03, 0xA1, 0x00, 0x01, 0xF9 }, parity.TXMessageBin);
            Assert.Equal("03a10001f9", parity.TXMessage);
            parity.TXData = (byte)GregBus.GregBusParity.Even;
            // Changing only the data byte from 0x01 to 0x02 changes the checksum from 0xF9 to
            // 0xFA.
            Assert.Equal(new byte[] { 0x03, 0xA1, 0x00, 0x02, 0xFA }, parity.TXMessageBin);
        }

        [Fact]
        public void GregBusRepliesProceedRepeatOrStop()
        {
            GregBus write = new GregBus() { TXCommandEnum = GregBus.Command.WriteConfig, TXDataCode = 0xA5, TXData = 0x0102 };
            // A write reply that echoes the sent frame byte for byte proceeds.
            write.RXMessageBin = new List<byte>(write.TXMessageBin);
            Assert.Equal(Comms.ConnectionAction.Proceed, write.ProcessRX());
            // This reply has a valid checksum but carries 0x0103 where 0x0102 was written, so it
            // is repeated.
            write.RXMessageBin = GregReply(0x03, 0xA5, 0x01, 0x03);
            Assert.Equal(Comms.ConnectionAction.Repeat, write.ProcessRX());
            // The bytes match the write, but the last byte is not its checksum.
            write.RXMessageBin = new List<byte> { 0x03, 0xA5, 0x01, 0x02, 0x00 };
            Assert.Equal(Comms.ConnectionAction.Repeat, write.ProcessRX());
            // Without a fifth byte the reply has no checksum, and it is repeated.
            write.RXMessageBin = new List<byte> { 0x03, 0xA5, 0x01, 0x02 };
            Assert.Equal(Comms.ConnectionAction.Repeat, write.ProcessRX());

            GregBus reset = Sent(new GregBus() { TXCommandEnum = GregBus.Command.WriteConfig, TXDataCode = GregBus.GregBusResetDataCode, TXData = 0x0000 });
            // A reset write proceeds on a reply of 03 00 01 01, although that reply does not echo
            // the frame that was sent.
            reset.RXMessageBin = GregReply(0x03, 0x00, 0x01, 0x01);
            Assert.Equal(Comms.ConnectionAction.Proceed, reset.ProcessRX());

            GregBus read = Sent(new GregBus() { TXCommandEnum = GregBus.Command.ReadConfig });
            // A read reply starts with 0x04, and its last two data bytes form RXData high byte
            // first: 0x22, 0x33 gives 0x2233.
            read.RXMessageBin = GregReply(0x04, 0x11, 0x22, 0x33);
            Assert.Equal(Comms.ConnectionAction.Proceed, read.ProcessRX());
            Assert.Equal(0x2233, read.RXData);

            GregBus other = Sent(new GregBus() { TXCommandEnum = GregBus.Command.ReadIO });
            // For a ReadIO request, a reply starting with 0x02 stops the exchange instead of
            // repeating it.
            other.RXMessageBin = GregReply(0x02, 0, 0, 0);
            Assert.Equal(Comms.ConnectionAction.Stop, other.ProcessRX());
        }

        [Fact]
        public void ATCommandsEnterCommandModeAndAcceptReplies()
        {
            // The constructor flag makes the command the bare "###" sequence, with no AT prefix or
            // line ending.
            ATCommand enter = new ATCommand(true);
            Assert.Equal("###", enter.TXMessage);
            enter.RXMessage = "OK";
            // A plain "OK" does not answer "###"; only the mode message proceeds.
            Assert.Equal(Comms.ConnectionAction.Repeat, enter.ProcessRX());
            enter.RXMessage = "Enter CMD Mode";
            Assert.Equal(Comms.ConnectionAction.Proceed, enter.ProcessRX());

            ATCommand exit = new ATCommand() { TXCommand = "CN" };
            // A command is sent as "AT" plus TXCommand plus the platform's newline.
            Assert.Equal("ATCN" + Environment.NewLine, exit.TXMessage);
            exit.RXMessage = "Exit CMD mode";
            Assert.Equal(Comms.ConnectionAction.Proceed, exit.ProcessRX());
            // A reply of a single space is not the expected text, so the command is repeated.
            exit.RXMessage = " ";
            Assert.Equal(Comms.ConnectionAction.Repeat, exit.ProcessRX());
        }

        /// <summary>
        /// Reads the frame as the sender does before the reply comes, which completes it.
        /// </summary>
        private static T Sent<T>(T message) where T : ISynchronousComms
        {
            // Reading TXMessageBin here, before any reply is assigned, returns the same instance
            // so a test can build and send in one expression.
            Assert.NotEmpty(message.TXMessageBin);
            return message;
        }

        private static List<byte> GregReply(params byte[] data)
        {
            // The checksum starts from 0x5A and XORs every byte in order. For 03 00 01 01 that
            // gives 0x5B, which is then appended.
            byte checksum = 0x5A;
            foreach (byte b in data)
            {
                checksum ^= b;
            }
            return data.Append(checksum).ToList();
        }

        /// <summary>
        /// A reply frame built the way the device sends it: header, address, command, length and
        /// data, then the one's complement of the byte sum, low byte first.
        /// </summary>
        internal static List<byte> Reply(byte address, byte command, params byte[] data)
        {
            List<byte> frame = new List<byte> { 0xF4, address, command, (byte)data.Length, (byte)(data.Length >> 8) };
            frame.AddRange(data);
            // The sum is a ushort, so it wraps modulo 65536 as bytes are added, like a 16-bit
            // device sum.
            ushort sum = 0;
            foreach (byte b in frame)
            {
                sum += b;
            }
            // ~sum is computed as an int, but only its low 16 bits reach the two bytes, so the
            // sign bits of the promotion never show.
            frame.Add((byte)~sum);
            frame.Add((byte)(~sum >> 8));
            return frame;
        }
    }
}
