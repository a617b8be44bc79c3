/*
 * Checks the register model of DX80MultiHopRadio. It covers round trips through
 * SetConfigurationData and GetConfigurationData, rebuilding the points when RadioType changes,
 * saving to XML and loading back, and the H-bridge registers. EveryRegister supplies a value for
 * all 65536 addresses, so a test can see which registers a radio actually takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MultihopConfigurationTool.Tests
{
    public class RadioModelTests
    {
        /// <summary>
        /// Every register from 0 to 65535 with a value that varies by address, enables on (every
        /// enable offset is 1 mod 5) and a valid time slice.
        /// </summary>
        internal static Dictionary<ushort, ushort?> EveryRegister()
        {
            // Register 6 gets 1 because 6 % 5 is 1, and register 7 gets 9. Values from r % 200 + 2
            // run from 2 to 201, so none is 0.
            return Enumerable.Range(0, 65536).ToDictionary(r => (ushort)r,
                r => (ushort?)(r == DX80MultiHopRadio.TimeSliceRegister ? 20 : r % 5 == 1 ? 1 : r % 200 + 2));
        }

        internal static DX80MultiHopRadio Radio(string model)
        {
            return new DX80MultiHopRadio() { RadioType = model };
        }

        [Fact]
        public void WhatGetGivesSetRestores_AndSetReadsOnlyRegistersToRead()
        {
            string model = "DXM150x2";
            DX80MultiHopRadio fromEverything = Radio(model);
            fromEverything.SetConfigurationData(EveryRegister());
            // The first radio is loaded with all 65536 registers.
            Dictionary<ushort, ushort> configuration = fromEverything.GetConfigurationData();

            DX80MultiHopRadio fromItsList = Radio(model);
            HashSet<ushort> toRead = new HashSet<ushort>(fromItsList.RegistersToRead());
            // The second radio gets only the addresses in its RegistersToRead list. Equal output
            // shows that Set ignores every other register.
            fromItsList.SetConfigurationData(EveryRegister().Where(x => toRead.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value));
            Assert.Equal(configuration, fromItsList.GetConfigurationData());

            DX80MultiHopRadio restored = Radio(model);
            // Feeding Get's output back into a fresh radio must give the same output; the stored
            // value 20 decodes as the 20 ms slice.
            restored.SetConfigurationData(configuration.ToDictionary(x => x.Key, x => (ushort?)x.Value));
            Assert.Equal(configuration, restored.GetConfigurationData());
            Assert.Equal(DX80MultiHopRadio.TimeSlice.Twentyms, restored.Inputs[0].TimeSlice);
        }

        [Fact]
        public void ChangingTheRadioTypeRebuildsThePoints()
        {
            DX80MultiHopRadio radio = Radio("DXM150x2");
            radio.SetConfigurationData(EveryRegister());
            List<DX80MultiHopRadio.RemapRegister> shownInTheGrid = radio.RemapTable;
            radio.RadioType = "DXM100x1";
            // The Network tab's grid keeps showing the list it holds unless it is handed a new one.
            Assert.NotSame(shownInTheGrid, radio.RemapTable);
            // After the type change the DXM100x1 has two universal inputs and two discrete ones.
            // Its three outputs are numbered 0 to 2.
            Assert.Equal(new[] { MHInput.InputType.Universal, MHInput.InputType.Universal, MHInput.InputType.Discrete, MHInput.InputType.Discrete },
                radio.Inputs.Select(x => x.InType));
            Assert.Equal(new[] { MHOutput.OutputType.SwitchPower1, MHOutput.OutputType.DiscreteOut1, MHOutput.OutputType.DiscreteOut2 },
                radio.Outputs.Select(x => x.OutType));
            Assert.Equal(new[] { 0, 1, 2 }, radio.Outputs.Select(x => x.IONumber));
            // MHOutput.OutputOwner is static and points at the radio that last rebuilt its
            // outputs.
            Assert.Same(radio, MHOutput.OutputOwner);
            // The registers loaded before the change do not carry over: the new outputs start
            // disabled with the 40 ms slice and the type's own flash pattern count.
            Assert.True(radio.Outputs.All(x => !x.Enabled && x.TimeSlice == DX80MultiHopRadio.TimeSlice.Fortyms));
            Assert.Equal(4, radio.NumberOfFlashPatterns);
        }

        [Fact]
        public void ARadioSavedToXmlLoadsBackWithItsTypeAndRegisters()
        {
            DX80MultiHopRadio radio = Radio("DXM100x1");
            radio.SetConfigurationData(EveryRegister());
            string file = Path.GetTempFileName();
            try
            {
                // Saving returns true on success. Loading returns the radio type and fills the
                // register dictionary passed by ref.
                Assert.True(DX80MHRadioSerializer.RadioToXML(radio, file));
                Dictionary<ushort, ushort?> registers = new Dictionary<ushort, ushort?>();
                Assert.Equal("DXM100x1", DX80MHRadioSerializer.XMLToRadio(file, ref registers));
                Assert.Equal(radio.GetConfigurationData().ToDictionary(x => x.Key, x => (ushort?)x.Value), registers);
            }
            finally
            {
                // The temporary file is deleted in finally, so a failed assertion does not leave
                // it behind.
                File.Delete(file);
            }
        }

        [Fact]
        public void AnHBridgeKeepsItsVoltageAndDefaultStateBeforeItsBlock()
        {
            MHOutput hbridge = Radio("DXM150x2").Outputs.Single(x => x.OutType == MHOutput.OutputType.HBridge1);
            hbridge.Enabled = true;
            // From off, 12 V steps to First_On, which is why the expected register holds
            // First_On's code and not 12's.
            hbridge.HBridgeVoltageSetting = 12;
            hbridge.HBridgeDefaultOutput = true;
            Dictionary<ushort, ushort> configuration = hbridge.GetConfigurationData();
            // The voltage code sits two registers below 3603, and the default output state sits
            // one below.
            Assert.Equal(MHBoostValues.VoltageToUshort(MHBoostValues.First_On), configuration[3603 - 2]);
            Assert.Equal(1, configuration[3603 - 1]);
        }
    }
}
