using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// The line to the radios: Modbus RTU over a serial port or Modbus TCP, directly or through a
    /// DXM controller, and the plain exchanges the boot loader uses on the serial line. Failures
    /// are return values. README lists the addressing rules:
    /// - a device (multihop) address goes through slave ID 250: the frame carries the address in
    ///   the byte after the slave ID, and the reply carries both back;
    /// - on the DXM connection types each frame starts with the DXM port, the high byte of
    ///   DXMRemotePortFlag, before the slave ID; the DXM itself answers at slave ID 199.
    /// </summary>
    public class BannerWirelessDevice
    {
        public const int MultihopRouteSlaveID = 250;
        public const int DXMSlaveID = 199;
        private const byte ReadHoldingRegistersFunction = 0x03;
        private const byte WriteMultipleRegistersFunction = 0x10;
        private const int MaxReadCount = 125;
        private const int MaxWriteCount = 123;

        private SerialPort _serialPort;
        private TcpClient _tcpClient;
        private Stream _stream;
        private string _openLine;
        private readonly Stopwatch _sinceTraffic = Stopwatch.StartNew();
        private ushort _transactionID;

        public BannerWirelessDevice()
        {
            TimeOut = 5000;
            LineSilence = 55;
            Retries = 3;
            BaudRate = 19200;
            Parity = Parity.None;
            DeviceIP = new IPAddress(0);
            TCPPort = 502;
            Connection = Comms.ConnectionType.Serial;
        }

        #region Settings
        /// <summary>
        /// Milliseconds to wait for a reply.
        /// </summary>
        public int TimeOut { get; set; }
        /// <summary>
        /// Milliseconds of quiet kept on the line before each request.
        /// </summary>
        public int LineSilence { get; set; }
        /// <summary>
        /// Requests sent again after the first when no good reply came.
        /// </summary>
        public int Retries { get; set; }
        public bool Connected { get; set; }
        public string CommPort { get; set; }
        public Parity Parity { get; set; }
        public int BaudRate { get; set; }
        public IPAddress DeviceIP { get; set; }
        public int TCPPort { get; set; }
        public Comms.ConnectionType Connection { get; set; }
        /// <summary>
        /// Ends any wait for a reply; the request then fails.
        /// </summary>
        public CancellationToken StopToken { get; set; }
        /// <summary>
        /// The DXM port in the high byte: 5 for a radio on the DXM's port 5, 0 for its own radio.
        /// </summary>
        public ushort DXMRemotePortFlag { get; set; }
        /// <summary>
        /// The serial line hears its own request; it is dropped before the reply is read.
        /// </summary>
        public bool EchoCancellation { get; set; }

        /// <summary>
        /// True on the connection types that reach the radio through a DXM.
        /// </summary>
        public bool IsDXM
        {
            get { return Connection == Comms.ConnectionType.DXMSerial || Connection == Comms.ConnectionType.DXMTCP || Connection == Comms.ConnectionType.DXMTCP_VPN; }
        }

        private bool IsSerial
        {
            get { return Connection == Comms.ConnectionType.Serial || Connection == Comms.ConnectionType.DXMSerial; }
        }
        #endregion

        #region Radio operations
        /// <summary>
        /// The radio's role, or None when it does not answer.
        /// </summary>
        public DX80MultiHopRadio.RadioRole DX80Multihop_GetRole(int slaveID, int? deviceAddress, int? timeOut)
        {
            List<ushort> values = ReadHoldingRegisters(slaveID, deviceAddress, DX80MultiHopRadio.RoleRegister, 1, timeOut);
            if (values == null || !Enum.IsDefined(typeof(DX80MultiHopRadio.RadioRole), values[0]))
            {
                return DX80MultiHopRadio.RadioRole.None;
            }
            return (DX80MultiHopRadio.RadioRole)values[0];
        }

        /// <summary>
        /// Pings the radio at device address masterPingAddress; when it is the network's master,
        /// gives its slave ID and device address. TimeOut, when given, stands for this ping in place
        /// of the setting.
        /// </summary>
        public bool DX80Multihop_GetMasterAddress(out int slaveID, out int deviceAddress, int? retries, int masterPingAddress, int? timeOut)
        {
            slaveID = 0;
            deviceAddress = 0;
            List<ushort> values = ReadHoldingRegisters(MultihopRouteSlaveID, masterPingAddress, DX80MultiHopRadio.RoleRegister,
                DX80MultiHopRadio.SlaveIDRegister - DX80MultiHopRadio.RoleRegister + 1, timeOut);
            if (values == null || values[0] != (ushort)DX80MultiHopRadio.RadioRole.MultiHopMaster)
            {
                return false;
            }
            deviceAddress = values[DX80MultiHopRadio.DeviceAddressRegister - DX80MultiHopRadio.RoleRegister];
            slaveID = values[DX80MultiHopRadio.SlaveIDRegister - DX80MultiHopRadio.RoleRegister];
            return true;
        }

        /// <summary>
        /// Asks the radio to restore what the flags name.
        /// </summary>
        public bool DX80Multihop_InitializeDevice(int slaveID, DX80MultiHopRadio.ResetParameters resetParameters, int? deviceAddress)
        {
            return WriteHoldingRegisters(slaveID, deviceAddress, DX80MultiHopRadio.ResetRegister, new List<ushort> { (ushort)resetParameters });
        }

        /// <summary>
        /// Writes a counter preset to its two registers from start; with load, the register after
        /// them is then set to 1, which makes the counter take it.
        /// </summary>
        public bool DX80Multihop_SendPresetCounterValue(int slaveID, ushort start, ushort presetHigh, ushort presetLow, int? deviceAddress, bool load)
        {
            bool success = WriteHoldingRegisters(slaveID, deviceAddress, start, new List<ushort> { presetHigh, presetLow });
            if (success && load)
            {
                success = WriteHoldingRegisters(slaveID, deviceAddress, (ushort)(start + 2), new List<ushort> { 1 });
            }
            return success;
        }

        /// <summary>
        /// Reads the registers, in runs of neighbours. The registers of a run that failed are left
        /// out of the result.
        /// </summary>
        public Dictionary<ushort, ushort?> DX80Multihop_ReadConfigData(int slaveID, int? deviceAddress, IEnumerable<ushort> registers)
        {
            Dictionary<ushort, ushort?> data = new Dictionary<ushort, ushort?>();
            foreach (List<ushort> run in Runs(registers, MaxReadCount))
            {
                if (StopToken.IsCancellationRequested)
                {
                    break;
                }
                List<ushort> values = ReadHoldingRegisters(slaveID, deviceAddress, run[0], (ushort)run.Count);
                if (values != null)
                {
                    for (int i = 0; i < run.Count; i++)
                    {
                        data[run[i]] = values[i];
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Writes the registers in runs of neighbours; true only when every run was written.
        /// </summary>
        public bool DX80Multihop_WriteConfigData(int slaveID, int? deviceAddress, Dictionary<ushort, ushort> configData)
        {
            foreach (List<ushort> run in Runs(configData.Keys, MaxWriteCount))
            {
                if (!WriteHoldingRegisters(slaveID, deviceAddress, run[0], run.Select(x => configData[x]).ToList()))
                {
                    return false;
                }
            }
            return true;
        }

        private static IEnumerable<List<ushort>> Runs(IEnumerable<ushort> registers, int maxCount)
        {
            List<ushort> run = new List<ushort>();
            foreach (ushort register in registers.Distinct().OrderBy(x => x))
            {
                if (run.Count > 0 && (register != run[run.Count - 1] + 1 || run.Count == maxCount))
                {
                    yield return run;
                    run = new List<ushort>();
                }
                run.Add(register);
            }
            if (run.Count > 0)
            {
                yield return run;
            }
        }
        #endregion

        #region Modbus
        /// <summary>
        /// Reads count holding registers from start; null on any failure.
        /// </summary>
        public List<ushort> ReadHoldingRegisters(int slaveID, int? deviceAddress, ushort start, ushort count, int? timeOut = null)
        {
            byte[] pdu = { ReadHoldingRegistersFunction, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count };
            byte[] reply = ModbusRequest(slaveID, deviceAddress, pdu, timeOut);
            if (reply == null || reply.Length != 2 + 2 * count || reply[1] != 2 * count)
            {
                return null;
            }
            List<ushort> values = new List<ushort>();
            for (int i = 0; i < count; i++)
            {
                values.Add((ushort)((reply[2 + 2 * i] << 8) | reply[3 + 2 * i]));
            }
            return values;
        }

        /// <summary>
        /// Writes the values to the holding registers from start; false on any failure.
        /// </summary>
        public bool WriteHoldingRegisters(int slaveID, int? deviceAddress, ushort start, IList<ushort> values, int? timeOut = null)
        {
            List<byte> pdu = new List<byte> { WriteMultipleRegistersFunction, (byte)(start >> 8), (byte)start, (byte)(values.Count >> 8), (byte)values.Count, (byte)(2 * values.Count) };
            foreach (ushort value in values)
            {
                pdu.Add((byte)(value >> 8));
                pdu.Add((byte)value);
            }
            byte[] reply = ModbusRequest(slaveID, deviceAddress, pdu.ToArray(), timeOut);
            return reply != null && reply.Length == 5 && reply.Skip(1).SequenceEqual(pdu.Skip(1).Take(4));
        }

        /// <summary>
        /// Sends one request and gives the reply's function code and data, or null when no good
        /// reply came within the retries or the reply is an exception.
        /// </summary>
        private byte[] ModbusRequest(int slaveID, int? deviceAddress, byte[] pdu, int? timeOut)
        {
            List<byte> header = new List<byte>();
            if (IsDXM)
            {
                header.Add((byte)(DXMRemotePortFlag >> 8));
            }
            header.Add((byte)slaveID);
            if (deviceAddress.HasValue)
            {
                header.Add((byte)deviceAddress.Value);
            }
            List<byte> body = header.Concat(pdu).ToList();

            for (int attempt = 0; attempt <= Retries && !StopToken.IsCancellationRequested; attempt++)
            {
                List<byte> frame;
                if (IsSerial)
                {
                    frame = body.Concat(Crc(body)).ToList();
                }
                else
                {
                    _transactionID++;
                    frame = new List<byte> { (byte)(_transactionID >> 8), (byte)_transactionID, 0, 0, (byte)(body.Count >> 8), (byte)body.Count };
                    frame.AddRange(body);
                }

                List<byte> reply = Transact(frame, timeOut ?? TimeOut, received => ModbusFrameLength(received, header.Count));
                if (reply == null || reply.Count == 0)
                {
                    continue;
                }
                List<byte> replyBody;
                if (IsSerial)
                {
                    replyBody = reply.Take(reply.Count - 2).ToList();
                    if (!Crc(replyBody).SequenceEqual(reply.Skip(reply.Count - 2)))
                    {
                        continue;
                    }
                }
                else
                {
                    if (reply[0] != frame[0] || reply[1] != frame[1])
                    {
                        continue;
                    }
                    replyBody = reply.Skip(6).ToList();
                }
                if (!replyBody.Take(header.Count).SequenceEqual(header) || replyBody.Count <= header.Count)
                {
                    continue;
                }
                byte[] replyPdu = replyBody.Skip(header.Count).ToArray();
                if (replyPdu[0] != pdu[0])
                {
                    // An exception reply (function code with its top bit set) is the device's
                    // answer, so it is not asked again.
                    return null;
                }
                return replyPdu;
            }
            return null;
        }

        /// <summary>
        /// The length of the frame that the received bytes begin, or 0 while too few have come to
        /// tell.
        /// </summary>
        private int ModbusFrameLength(List<byte> received, int headerLength)
        {
            if (!IsSerial)
            {
                return received.Count >= 6 ? 6 + ((received[4] << 8) | received[5]) : 0;
            }
            if (received.Count < headerLength + 2)
            {
                return 0;
            }
            byte function = received[headerLength];
            if ((function & 0x80) != 0)
            {
                return headerLength + 4;
            }
            if (function == ReadHoldingRegistersFunction)
            {
                return headerLength + 2 + received[headerLength + 1] + 2;
            }
            return headerLength + 7;
        }

        /// <summary>
        /// The Modbus CRC-16 of the bytes, low byte first.
        /// </summary>
        private static byte[] Crc(List<byte> bytes)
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

        #region Synchronous messages
        /// <summary>
        /// Sends the message and, when it expects a response, collects the reply until the line
        /// falls silent and lets the message judge it: Repeat sends again up to Retries, Proceed
        /// is a success, anything else a failure.
        /// </summary>
        public bool SynchronousExchange(ISynchronousComms message)
        {
            for (int attempt = 0; attempt <= Retries && !StopToken.IsCancellationRequested; attempt++)
            {
                List<byte> frame = new List<byte>(message.TXMessageBin);
                if (!message.ExpectsResponse)
                {
                    return Transact(frame, 0, null) != null;
                }
                message.RXMessageBin = Transact(frame, TimeOut, null) ?? new List<byte>();
                Comms.ConnectionAction action = message.ProcessRX();
                if (action == Comms.ConnectionAction.Proceed)
                {
                    return true;
                }
                if (action != Comms.ConnectionAction.Repeat)
                {
                    return false;
                }
            }
            return false;
        }
        #endregion

        #region Line
        /// <summary>
        /// Keeps the line silence, sends the frame, drops its echo when asked, then collects the
        /// reply: frameLength tells from the bytes so far how long the reply is; without it the
        /// reply ends when the line falls silent. Null when the line fails, nothing complete came
        /// within timeOut or the stop token fired.
        /// </summary>
        private List<byte> Transact(List<byte> frame, int timeOut, Func<List<byte>, int> frameLength)
        {
            if (!OpenLine())
            {
                return null;
            }
            try
            {
                while (_sinceTraffic.ElapsedMilliseconds < LineSilence || Available() > 0)
                {
                    if (Available() > 0)
                    {
                        ReadAvailable(new List<byte>());
                    }
                    if (StopToken.IsCancellationRequested)
                    {
                        return null;
                    }
                    Thread.Sleep(1);
                }
                _stream.Write(frame.ToArray(), 0, frame.Count);
                _stream.Flush();
                _sinceTraffic.Restart();

                Stopwatch waited = Stopwatch.StartNew();
                List<byte> received = new List<byte>();
                int echo = EchoCancellation && IsSerial ? frame.Count : 0;
                while (!StopToken.IsCancellationRequested && waited.ElapsedMilliseconds < timeOut)
                {
                    if (Available() > 0)
                    {
                        ReadAvailable(received);
                        if (echo > 0)
                        {
                            int dropped = Math.Min(echo, received.Count);
                            received.RemoveRange(0, dropped);
                            echo -= dropped;
                        }
                    }
                    else if (frameLength == null && received.Count > 0 && _sinceTraffic.ElapsedMilliseconds >= LineSilence)
                    {
                        return received;
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                    if (frameLength != null && received.Count > 0)
                    {
                        int length = frameLength(received);
                        if (length > 0 && received.Count >= length)
                        {
                            return received.Take(length).ToList();
                        }
                    }
                }
                return timeOut == 0 ? received : null;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is SocketException || ex is UnauthorizedAccessException)
            {
                CloseLine();
                return null;
            }
        }

        private int Available()
        {
            return _serialPort != null ? _serialPort.BytesToRead : _tcpClient.Available;
        }

        private void ReadAvailable(List<byte> received)
        {
            byte[] buffer = new byte[Available()];
            int count = _stream.Read(buffer, 0, buffer.Length);
            received.AddRange(buffer.Take(count));
            _sinceTraffic.Restart();
        }

        /// <summary>
        /// Opens the line the settings name, closing another one first.
        /// </summary>
        private bool OpenLine()
        {
            string line = IsSerial ? string.Join(",", Connection, CommPort, BaudRate, Parity) : string.Join(",", Connection, DeviceIP, TCPPort);
            if (line == _openLine && _stream != null)
            {
                return true;
            }
            CloseLine();
            try
            {
                if (IsSerial)
                {
                    _serialPort = new SerialPort(CommPort, BaudRate, Parity, 8, StopBits.One);
                    _serialPort.Open();
                    _stream = _serialPort.BaseStream;
                }
                else
                {
                    _tcpClient = new TcpClient();
                    using (CancellationTokenSource connectTimeOut = CancellationTokenSource.CreateLinkedTokenSource(StopToken))
                    {
                        connectTimeOut.CancelAfter(TimeOut);
                        _tcpClient.ConnectAsync(DeviceIP, TCPPort, connectTimeOut.Token).AsTask().Wait();
                    }
                    _stream = _tcpClient.GetStream();
                }
                _openLine = line;
                _sinceTraffic.Restart();
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is SocketException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is AggregateException)
            {
                CloseLine();
                return false;
            }
        }

        private void CloseLine()
        {
            _stream = null;
            _openLine = null;
            if (_serialPort != null)
            {
                _serialPort.Dispose();
                _serialPort = null;
            }
            if (_tcpClient != null)
            {
                _tcpClient.Dispose();
                _tcpClient = null;
            }
        }
        #endregion
    }
}
