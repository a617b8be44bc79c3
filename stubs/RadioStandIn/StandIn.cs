// Stands in for the radio network and, with --dxm, a DXM in front of it: Modbus TCP on 127.0.0.1
// and, on a serial port, Modbus RTU and (without a DXM) the boot program's frames, following the
// addressing rules of README (slave ID 250 routes by device address; with a DXM in front each frame
// starts with the DXM port, and the DXM itself answers at slave ID 199).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RadioStandIn
{
    public class StandIn : IDisposable
    {
        public const byte RouteSlaveID = 250;
        public const byte DXMSlaveID = 199;
        public const ushort ISMRadioID = 7100;

        private readonly object _lock = new object();
        private readonly bool _dxm;
        private readonly List<IDisposable> _lines = new List<IDisposable>();
        private volatile bool _stopped;

        public StandIn(bool dxm)
        {
            _dxm = dxm;
            Radios = new List<Radio>
            {
                new Radio(slaveID: 1, deviceAddress: 0, parentAddress: 0, role: 1, model: 2),
                new Radio(slaveID: 11, deviceAddress: 5, parentAddress: 0, role: 3, model: 2),
                new Radio(slaveID: 12, deviceAddress: 6, parentAddress: 5, role: 2, model: 1),
            };
        }

        public List<Radio> Radios { get; private set; }
        /// <summary>
        /// How many Modbus frames have come in.
        /// </summary>
        public int Requests { get; private set; }
        /// <summary>
        /// The boot program of the device on the serial line.
        /// </summary>
        public BootProgram Boot { get; } = new BootProgram();

        #region Modbus
        /// <summary>
        /// Answers one frame (without CRC or MBAP header), or null for a frame that reaches no one.
        /// </summary>
        public byte[] Answer(byte[] body)
        {
            lock (_lock)
            {
                Requests++;
                int header = _dxm ? 1 : 0;
                if (body.Length < header + 2)
                {
                    return null;
                }
                byte unit = body[header++];
                Radio radio = null;
                bool isDXM = false;
                if (unit == RouteSlaveID)
                {
                    byte address = body[header++];
                    radio = Radios.FirstOrDefault(x => x.DeviceAddress == address);
                }
                else if (_dxm && unit == DXMSlaveID)
                {
                    isDXM = true;
                }
                else
                {
                    radio = Radios.FirstOrDefault(x => x.SlaveID == unit);
                }
                if ((radio == null && !isDXM) || body.Length <= header)
                {
                    return null;
                }
                byte[] pdu = body.Skip(header).ToArray();
                byte[] reply = isDXM ? AnswerDXM(pdu) : AnswerRadio(radio, pdu);
                return body.Take(header).Concat(reply).ToArray();
            }
        }

        private static byte[] AnswerRadio(Radio radio, byte[] pdu)
        {
            return Serve(pdu, radio.Holds, radio.Read, radio.Write);
        }

        /// <summary>
        /// The DXM holds one register: the slave ID of its ISM radio, the network's master.
        /// </summary>
        private byte[] AnswerDXM(byte[] pdu)
        {
            Radio master = Radios[0];
            return Serve(pdu, x => x == ISMRadioID, x => master.SlaveID, (x, value) => master.SlaveID = value);
        }

        /// <summary>
        /// Reads (function 3) or writes (function 16) holding registers; anything else, a register
        /// not held or a bad count gets an exception reply.
        /// </summary>
        private static byte[] Serve(byte[] pdu, Func<ushort, bool> holds, Func<ushort, ushort> read, Action<ushort, ushort> write)
        {
            byte function = pdu[0];
            if ((function != 3 && function != 16) || pdu.Length < 5)
            {
                return new byte[] { (byte)(function | 0x80), 1 };
            }
            ushort start = (ushort)((pdu[1] << 8) | pdu[2]);
            int count = (pdu[3] << 8) | pdu[4];
            if (count < 1 || count > 125 || (function == 16 && (pdu.Length < 6 + 2 * count || pdu[5] != 2 * count)))
            {
                return new byte[] { (byte)(function | 0x80), 3 };
            }
            if (Enumerable.Range(start, count).Any(x => x > ushort.MaxValue || !holds((ushort)x)))
            {
                return new byte[] { (byte)(function | 0x80), 2 };
            }
            if (function == 3)
            {
                List<byte> reply = new List<byte> { 3, (byte)(2 * count) };
                for (int i = 0; i < count; i++)
                {
                    ushort value = read((ushort)(start + i));
                    reply.Add((byte)(value >> 8));
                    reply.Add((byte)value);
                }
                return reply.ToArray();
            }
            for (int i = 0; i < count; i++)
            {
                write((ushort)(start + i), (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]));
            }
            return pdu.Take(5).ToArray();
        }

        public static byte[] Crc(IEnumerable<byte> bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return new[] { (byte)crc, (byte)(crc >> 8) };
        }
        #endregion

        #region Lines
        /// <summary>
        /// Serves Modbus TCP on 127.0.0.1 at the port (0 picks a free one); gives the port.
        /// </summary>
        public int ListenTcp(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _lines.Add(listener);
            new Thread(() =>
            {
                while (!_stopped)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (SocketException)
                    {
                        return;
                    }
                    lock (_lines)
                    {
                        _lines.Add(client);
                    }
                    new Thread(() => ServeTcp(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void ServeTcp(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                while (!_stopped)
                {
                    byte[] mbap = ReadExactly(stream, 6);
                    byte[] body = ReadExactly(stream, (mbap[4] << 8) | mbap[5]);
                    byte[] reply = Answer(body);
                    if (reply != null)
                    {
                        byte[] frame = mbap.Take(4).Concat(new[] { (byte)(reply.Length >> 8), (byte)reply.Length }).Concat(reply).ToArray();
                        stream.Write(frame, 0, frame.Length);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is EndOfStreamException)
            {
                client.Dispose();
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        /// <summary>
        /// Serves the serial port: a frame ends when the line has been quiet for a few
        /// milliseconds; a Modbus frame with a bad CRC is not answered.
        /// </summary>
        public void ListenSerial(string device)
        {
            SerialPort port = new SerialPort(device, 19200, Parity.None, 8, StopBits.One);
            port.Open();
            _lines.Add(port);
            new Thread(() =>
            {
                List<byte> frame = new List<byte>();
                DateTime lastByte = DateTime.MinValue;
                try
                {
                    while (!_stopped)
                    {
                        if (port.BytesToRead > 0)
                        {
                            byte[] buffer = new byte[port.BytesToRead];
                            frame.AddRange(buffer.Take(port.Read(buffer, 0, buffer.Length)));
                            lastByte = DateTime.UtcNow;
                        }
                        else if (frame.Count > 0 && (frame.Count == FrameLength(frame) || (DateTime.UtcNow - lastByte).TotalMilliseconds > 5))
                        {
                            byte[] reply = AnswerSerial(frame.ToArray());
                            frame.Clear();
                            if (reply != null)
                            {
                                port.Write(reply, 0, reply.Length);
                            }
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is ObjectDisposedException)
                {
                    // the port was closed
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The length of the boot-loader frame or Modbus request the bytes begin, or 0 while it
        /// cannot be told; a frame whose end cannot be told ends when the line falls quiet.
        /// </summary>
        private int FrameLength(List<byte> frame)
        {
            if (frame[0] == 0xF4 && !_dxm)
            {
                return frame.Count >= 5 ? 7 + (frame[3] | (frame[4] << 8)) : 0;
            }
            int header = _dxm ? 2 : 1;
            if (frame.Count > header && frame[header - 1] == RouteSlaveID)
            {
                header++;
            }
            if (frame.Count > header && frame[header] == 3)
            {
                return header + 7;
            }
            if (frame.Count > header + 5 && frame[header] == 16)
            {
                return header + 8 + frame[header + 5];
            }
            return 0;
        }

        private byte[] AnswerSerial(byte[] frame)
        {
            lock (_lock)
            {
                if (!_dxm && BootProgram.IsFrame(frame))
                {
                    return Boot.Answer(frame);
                }
                if (Boot.Running)
                {
                    return null;
                }
            }
            if (frame.Length < 4 || !Crc(frame.Take(frame.Length - 2)).SequenceEqual(frame.Skip(frame.Length - 2)))
            {
                return null;
            }
            byte[] reply = Answer(frame.Take(frame.Length - 2).ToArray());
            return reply?.Concat(Crc(reply)).ToArray();
        }

        public void Dispose()
        {
            _stopped = true;
            lock (_lines)
            {
                _lines.ForEach(x => x.Dispose());
            }
        }
        #endregion
    }
}
