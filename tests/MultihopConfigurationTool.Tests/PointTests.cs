/*
 * Checks the point settings of multihop inputs and outputs. These are boost voltage codes, warmup
 * rounding to the time slice, boost and switch power steps, flash index bounds, and the register
 * block each output type reads and writes. Inputs and outputs come from a DX80MultiHopRadio of a
 * given RadioType, or are built on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace MultihopConfigurationTool.Tests
{
    public class PointTests
    {
        [Fact]
        public void BoostVoltagesAndCodesConvertBothWays()
        {
            // Codes fall as voltage rises: 9 V is code 82, and 3 V is the larger code 204.
            Assert.Equal(82, MHBoostValues.VoltageToUshort(9));
            Assert.Equal(9, MHBoostValues.UshortVoltage(82));
            // between the table's voltages and past its ends
            Assert.Equal(204, MHBoostValues.VoltageToUshort(3));
            // Below the table the code clamps to 255, and above it to 3.
            Assert.Equal(255, MHBoostValues.VoltageToUshort(-2));
            Assert.Equal(3, MHBoostValues.VoltageToUshort(30));
            // a code between entries rounds up to the next higher voltage
            Assert.Equal(9, MHBoostValues.UshortVoltage(90));
            // Code 1 is above every entry and reads as 24 V; code 300 is past the table's end and
            // reads as 0.
            Assert.Equal(24, MHBoostValues.UshortVoltage(1));
            Assert.Equal(0, MHBoostValues.UshortVoltage(300));
            // the DXM100x1 has two levels
            Assert.Equal(0, MHBoostValues.VoltageToUshort(5, true));
            Assert.Equal(1, MHBoostValues.VoltageToUshort(12, true));
            Assert.Equal(new[] { 5, 16 }, new ushort[] { 0, 7 }.Select(x => MHBoostValues.UshortVoltage(x, true)));
        }

        [Fact]
        public void WarmupRoundsToTheTimeSliceInTheDirectionOfTravelWithinItsBounds()
        {
            MHInput input = new DX80MultiHopRadio() { RadioType = "DXM150x2" }.Inputs[0];
            // Setting 200 ms first gives the later settings a direction: 210 is an increase and
            // 230 a decrease.
            input.Warmup = TimeSpan.FromMilliseconds(200);
            input.Warmup = TimeSpan.FromMilliseconds(210);
            // With the default 40 ms slice, an increase to 210 rounds up to the next multiple,
            // 240.
            Assert.Equal(TimeSpan.FromMilliseconds(240), input.Warmup);
            input.Warmup = TimeSpan.FromMilliseconds(230);
            // A decrease from 240 to 230 rounds down to 200.
            Assert.Equal(TimeSpan.FromMilliseconds(200), input.Warmup);
            input.Warmup = TimeSpan.FromHours(1);
            // An hour is capped at 65535 slices of 40 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(65535 * 40), input.Warmup);
            input.TimeSlice = DX80MultiHopRadio.TimeSlice.Tenms;
            // After the slice changes to 10 ms the warmup stays at 65535 slices, so the time
            // shrinks to 65535 × 10 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(65535 * 10), input.Warmup);
        }

        [Fact]
        public void BoostAndSwitchPowerStepFromOffToFirstOnAndBelowItToOff()
        {
            DX80MultiHopRadio radio = new DX80MultiHopRadio() { RadioType = "DXM150x2" };
            MHInput input = radio.Inputs[0];
            MHOutput switchPower = radio.Outputs.Single(x => x.IsSwitchPower);
            // From off, asking for 12 V lands on First_On, not 12. A second request for 12, made
            // from First_On, is kept as 12.
            input.BoostPowerSetting = 12;
            switchPower.SwitchPowerContinuousVoltageSetting = 12;
            Assert.Equal(MHBoostValues.First_On, input.BoostPowerSetting);
            Assert.Equal(MHBoostValues.First_On, switchPower.SwitchPowerContinuousVoltageSetting);
            input.BoostPowerSetting = 12;
            switchPower.SwitchPowerContinuousVoltageSetting = 12;
            Assert.Equal(12, input.BoostPowerSetting);
            Assert.Equal(12, switchPower.SwitchPowerContinuousVoltageSetting);
            // A request of 4 V, below the first on level, turns the setting off.
            input.BoostPowerSetting = 4;
            switchPower.SwitchPowerContinuousVoltageSetting = 4;
            Assert.Equal(MHBoostValues.Off_Voltage, input.BoostPowerSetting);
            Assert.Equal(MHBoostValues.Off_Voltage, switchPower.SwitchPowerContinuousVoltageSetting);

            radio.RadioType = "DXM100x1";
            // Changing RadioType rebuilds the inputs, so the input is fetched again instead of
            // reusing the old reference.
            MHInput dxm100Input = radio.Inputs[0];
            dxm100Input.BoostPowerSetting = 6;
            // On the DXM100x1, 6 V is stored as DXM100x1_Max_Voltage and 24 V as DXM100x1_FirstOn.
            Assert.Equal(MHBoostValues.DXM100x1_Max_Voltage, dxm100Input.BoostPowerSetting);
            dxm100Input.BoostPowerSetting = 24;
            Assert.Equal(MHBoostValues.DXM100x1_FirstOn, dxm100Input.BoostPowerSetting);
        }

        [Fact]
        public void AnOutputKeepsItsFlashIndexInBoundsAndTurningItOffClearsFlashing()
        {
            MHOutput output = new MHOutput();
            output.FlashIndex = 14;
            output.FlashIndex = 15;
            output.FlashIndex = 0;
            // Neither 15 nor 0 is accepted, so the index stays at the 14 set first.
            Assert.Equal(14, output.FlashIndex);
            output.Enabled = true;
            output.FlashOutputEnabled = true;
            output.Enabled = false;
            // Disabling the output also clears flashing and sets the flash index to 1.
            Assert.False(output.FlashOutputEnabled);
            Assert.Equal(1, output.FlashIndex);
        }

        /// <summary>
        /// Each row pairs an output type with the registers that output 3 of that type uses beyond
        /// the four registers shared by every type.
        /// </summary>
        public static IEnumerable<object[]> OutputTypeBlocks()
        {
            return new[]
            {
                new object[] { MHOutput.OutputType.SwitchPower2, new ushort[] { 3621, 3622, 3623 } },
                new object[] { MHOutput.OutputType.HBridge2, new ushort[] { 3621, 3622, 3623, 3624, 3625, 3626 } },
                new object[] { MHOutput.OutputType.DiscreteOut16, new ushort[] { 3681, 3682, 3684, 3685 } },
                new object[] { MHOutput.OutputType.AnalogOut4, new ushort[] { 4061, 4062, 4063, 4064, 4065 } },
                new object[] { MHOutput.OutputType.DACOut1, new ushort[] { 4001, 4002, 4003, 4004, 4005, 4008 } },
            };
        }

        [Theory]
        [MemberData(nameof(OutputTypeBlocks))]
        public void EachOutputTypeReadsAndWritesItsOwnBlock(MHOutput.OutputType type, ushort[] block)
        {
            MHOutput output = new MHOutput() { IONumber = 3, OutType = type };
            // Registers 2151–2154 are added to every type's block, and each register gets the
            // value 1.
            Dictionary<ushort, ushort?> values = block.Concat(new ushort[] { 2151, 2152, 2153, 2154 }).ToDictionary(x => x, x => (ushort?)1);
            // RegistersToRead must return exactly this set, compared after sorting so order does
            // not matter.
            Assert.Equal(values.Keys.OrderBy(x => x), output.RegistersToRead().OrderBy(x => x));
            output.SetConfigurationData(values);
            // After loading the block, GetConfigurationData writes back the same register
            // addresses, no more and no fewer.
            Assert.Equal(values.Keys.OrderBy(x => x), output.GetConfigurationData().Keys.OrderBy(x => x));
        }
    }
}
