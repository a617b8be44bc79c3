using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace MultihopConfigurationTool.Tests
{
    public class DeviceTests
    {
        public static IEnumerable<object[]> Lines()
        {
            return new[] { new object[] { Comms.ConnectionType.TCP }, new object[] { Comms.ConnectionType.Serial } };
        }

        [Fact]
        public void FindsRolesAndTheMaster()
        {
            using (StandInLine line = new StandInLine(Comms.ConnectionType.TCP))
            {
                Assert.Equal(DX80MultiHopRadio.RadioRole.Slave, line.Device.DX80Multihop_GetRole(11, null, null));
                Assert.Equal(DX80MultiHopRadio.RadioRole.Repeater, line.Device.DX80Multihop_GetRole(250, 6, null));
                int slaveID, deviceAddress;
                // With 0, the master is found as slave ID 1 at device address 0; the same call
                // with 5 instead reports no master.
                Assert.True(line.Device.DX80Multihop_GetMasterAddress(out slaveID, out deviceAddress, null, 0, null));
                Assert.Equal(1, slaveID);
                Assert.Equal(0, deviceAddress);
                Assert.False(line.Device.DX80Multihop_GetMasterAddress(out slaveID, out deviceAddress, null, 5, null));
            }
        }

        [Theory]
        [MemberData(nameof(Lines))]
        public void WritesAndReadsRegistersBySlaveIDAndByDeviceAddress(Comms.ConnectionType connection)
        {
            using (StandInLine line = new StandInLine(connection))
            {
                Dictionary<ushort, ushort> values = new Dictionary<ushort, ushort> { { 1, 10 }, { 2, 20 }, { 2001, 1 }, { 6201, 2001 } };
                Assert.True(line.Device.DX80Multihop_WriteConfigData(11, null, values));
                Dictionary<ushort, ushort?> read = line.Device.DX80Multihop_ReadConfigData(250, 5, new ushort[] { 2, 1, 2001, 101 });
                Assert.Equal(new Dictionary<ushort, ushort?> { { 1, 10 }, { 2, 20 }, { 2001, 1 }, { 101, 1 } }, read);
                // Radio 12 still holds zeros, so the write reached only radio 11.
                Assert.Equal(new List<ushort> { 0, 0 }, line.Device.ReadHoldingRegisters(12, null, 1, 2));
            }
        }

        [Fact]
        public void InitializesWhatItsFlagNames()
        {
            using (StandInLine line = new StandInLine(Comms.ConnectionType.TCP))
            {
                BannerWirelessDevice device = line.Device;
                Dictionary<ushort, ushort> changed = new Dictionary<ushort, ushort> { { 2001, 1 }, { 6000, 80 }, { 7011, 9 } };
                Assert.True(device.DX80Multihop_WriteConfigData(11, null, changed));
                Assert.True(device.DX80Multihop_InitializeDevice(11, DX80MultiHopRadio.ResetParameters.DefaultIOConfig, null));
                // The I/O reset put 2001 back to 0 but left 6000 and 7011 as written; comparing
                // Values as an array relies on the read returning keys in the order asked.
                Assert.Equal(new ushort?[] { 0, 80, 9 }, device.DX80Multihop_ReadConfigData(11, null, changed.Keys).Values);
            }
        }

        [Fact]
        public void PresetsDiscreteAndUniversalCounters()
        {
            using (StandInLine line = new StandInLine(Comms.ConnectionType.TCP))
            {
                DX80MultiHopRadio radio = new DX80MultiHopRadio() { RadioType = "DXM150x2" };
                MHInput discrete = radio.Inputs[0], universal = radio.Inputs[6];
                // each with the load flag the preset command passes for its input type
                Assert.True(line.Device.DX80Multihop_SendPresetCounterValue(11, discrete.DiscreteCounterPresetRegister, 0x0001, 0x2345, null, discrete.HasDigital));
                Assert.True(line.Device.DX80Multihop_SendPresetCounterValue(250, universal.UniversalCounterPresetRegister, 0x0006, 0x0007, 5, universal.HasUniversal));
                // the load registers are back to 0, the counters hold their presets and the discrete
                // preset left the universal preset's registers alone
                Assert.Equal(new List<ushort> { 0x0001, 0x2345, 0, 0, 0, 0, 0x0001, 0x2345 }, line.Device.ReadHoldingRegisters(11, null, discrete.DiscreteCounterPresetRegister, 8));
                // Read through slave ID 11, the universal preset that was sent through 250 at
                // address 5 shows up on the same radio.
                Assert.Equal(new List<ushort> { 0x0006, 0x0007, 0, 0x0006, 0x0007 }, line.Device.ReadHoldingRegisters(11, null, universal.UniversalCounterPresetRegister, 5));
            }
        }

        [Theory]
        [MemberData(nameof(Lines))]
        public void FailsOnAnExceptionASilentDeviceAndACancel(Comms.ConnectionType connection)
        {
            using (StandInLine line = new StandInLine(connection))
            {
                BannerWirelessDevice device = line.Device;
                Assert.Null(device.ReadHoldingRegisters(11, null, 50, 1));
                Assert.False(device.WriteHoldingRegisters(11, null, 7005, new List<ushort> { 1 }));
                // an exception reply is the device's answer: neither request was sent again
                Assert.Equal(2, line.StandIn.Requests);
                // with no time to wait there is no reply
                Assert.Null(device.ReadHoldingRegisters(11, null, 1, 1, 0));

                Stopwatch waited = Stopwatch.StartNew();
                Assert.Equal(DX80MultiHopRadio.RadioRole.None, device.DX80Multihop_GetRole(99, null, null));
                Assert.InRange(waited.ElapsedMilliseconds, (device.Retries + 1) * device.TimeOut, 10 * device.TimeOut);

                using (CancellationTokenSource stop = new CancellationTokenSource(200))
                {
                    // The token cancels after 200 ms, so a read that would otherwise wait a minute
                    // on the silent ID 99 has to end between 150 and 5000 ms.
                    device.StopToken = stop.Token;
                    waited.Restart();
                    Assert.Null(device.ReadHoldingRegisters(99, null, 1, 1, 60000));
                    Assert.InRange(waited.ElapsedMilliseconds, 150, 5000);
                }
            }
        }

        [Fact]
        public void ThroughADXMReachesTheRadiosAndSetsTheISMRadioID()
        {
            using (StandInLine line = new StandInLine(Comms.ConnectionType.DXMTCP))
            {
                BannerWirelessDevice device = line.Device;
                Assert.Equal(DX80MultiHopRadio.RadioRole.Slave, device.DX80Multihop_GetRole(250, 5, null));
                Assert.Equal(new List<ushort> { 1 }, device.ReadHoldingRegisters(BannerWirelessDevice.DXMSlaveID, null, DX80MultiHopRadio.ISMRadioIDRegister, 1));
                Assert.True(device.WriteHoldingRegisters(BannerWirelessDevice.DXMSlaveID, null, DX80MultiHopRadio.ISMRadioIDRegister, new List<ushort> { 33 }));
                Assert.Equal(DX80MultiHopRadio.RadioRole.MultiHopMaster, device.DX80Multihop_GetRole(33, null, null));
            }
        }

        [Fact]
        public void ReadsAndSendsAWholeRadioConfiguration()
        {
            using (StandInLine line = new StandInLine(Comms.ConnectionType.TCP))
            {
                DX80MultiHopRadio radio = new DX80MultiHopRadio() { RadioType = "DXM150x2" };
                radio.SetConfigurationData(RadioModelTests.EveryRegister());
                // This is written through 250 at address 5 and read back through slave ID 11,
                // which is the same radio.
                Assert.True(line.Device.DX80Multihop_WriteConfigData(250, 5, radio.GetConfigurationData()));

                DX80MultiHopRadio readBack = new DX80MultiHopRadio() { RadioType = "DXM150x2" };
                Dictionary<ushort, ushort?> data = line.Device.DX80Multihop_ReadConfigData(11, null, readBack.RegistersToRead());
                // The reply holds one entry per register, so a register that RegistersToRead names
                // twice is counted once.
                Assert.Equal(readBack.RegistersToRead().Distinct().Count(), data.Count);
                readBack.SetConfigurationData(data);
                Assert.Equal(radio.GetConfigurationData(), readBack.GetConfigurationData());
            }
        }
    }
}
