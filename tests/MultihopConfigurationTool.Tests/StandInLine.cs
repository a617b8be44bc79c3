using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using RadioStandIn;

namespace MultihopConfigurationTool.Tests
{
    /// <summary>
    /// A fresh stand-in network and a device set up to reach it, as BaseVM's connect sets the
    /// device up: over TCP on loopback, or over a serial line that socat makes from a
    /// pseudo-terminal pair.
    /// </summary>
    public sealed class StandInLine : IDisposable
    {
        /// <summary>
        /// Stays null for TCP, which returns before socat starts; Dispose checks it to know whether
        /// a process and folder need cleanup.
        /// </summary>
        private readonly Process _socat;
        private readonly string _folder;

        public StandInLine(Comms.ConnectionType connection, params string[] standInOptions)
        {
            bool dxm = connection == Comms.ConnectionType.DXMSerial || connection == Comms.ConnectionType.DXMTCP;
            StandIn = new StandIn(dxm);
            Device = new BannerWirelessDevice()
            {
                Connection = connection,
                TimeOut = 400,
                Retries = 1,
                LineSilence = 10,
                DXMRemotePortFlag = 256 * 5,
                Connected = true,
            };
            if (connection == Comms.ConnectionType.TCP || connection == Comms.ConnectionType.DXMTCP)
            {
                Device.DeviceIP = IPAddress.Loopback;
                // Port 0 lets any free port be chosen; the port ListenTcp returns becomes the
                // device's port.
                Device.TCPPort = StandIn.ListenTcp(0);
                return;
            }
            _folder = Directory.CreateTempSubdirectory("standin").FullName;
            string standInEnd = Path.Combine(_folder, "standin"), deviceEnd = Path.Combine(_folder, "device");
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={standInEnd} pty,raw,echo=0,link={deviceEnd}")
            {
                RedirectStandardError = true,
            });
            Stopwatch waited = Stopwatch.StartNew();
            // Polls every 10 ms until socat has made both links, going on regardless after 5000
            // ms.
            while (!(File.Exists(standInEnd) && File.Exists(deviceEnd)) && waited.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            StandIn.ListenSerial(standInEnd);
            Device.CommPort = deviceEnd;
        }

        public StandIn StandIn { get; private set; }
        public BannerWirelessDevice Device { get; private set; }

        public void Dispose()
        {
            StandIn.Dispose();
            if (_socat != null)
            {
                // The process is stopped and awaited before its folder is deleted.
                _socat.Kill();
                _socat.WaitForExit();
                Directory.Delete(_folder, true);
            }
        }
    }
}
