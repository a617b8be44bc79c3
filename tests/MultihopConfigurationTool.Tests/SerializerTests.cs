/*
 * Checks CustomRadioSerializer, which writes user-defined radio types to XML and reads them back.
 * It also checks the rules that decide which radios load and which part numbers a radio accepts.
 * xUnit builds a new class instance for each test, so each test gets its own temporary file, which
 * Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MultihopConfigurationTool.Tests
{
    public class SerializerTests : IDisposable
    {
        private readonly string _file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_file);
        }

        private static UserDefinedRadio Radio(string name, params int[] partNumbers)
        {
            // Part numbers are added one at a time, and the constructor's lists of inputs and
            // outputs are kept.
            UserDefinedRadio radio = new UserDefinedRadio(name);
            foreach (int pn in partNumbers)
            {
                radio.PartNumbers.Add(pn);
            }
            return radio;
        }

        private static string Describe(UserDefinedRadio radio)
        {
            // Radios are compared through this string. Two match when type, part numbers, switch
            // power, flash pattern count, and each input's number, type and temperature and each
            // output's number and type all agree.
            return string.Join(";", radio.RadioType, string.Join(",", radio.PartNumbers), radio.EnumSwitchPower, radio.NumberOfFlashPatterns,
                string.Join(",", radio.Inputs.Select(x => x.IONumber + x.InType.ToString() + x.Temperature)),
                string.Join(",", radio.Outputs.Select(x => x.IONumber + x.OutputType.ToString())));
        }

        [Fact]
        public void ACollectionOfRadiosIsWrittenAndReadBackTheSame()
        {
            UserDefinedRadio first = Radio("First", 12, 345678);
            first.EnumSwitchPower = SwitchPowerEnable.SP1 | SwitchPowerEnable.SP3;
            first.NumberOfFlashPatterns = 7;
            first.Inputs[2].InType = MHInput.InputType.Analog;
            first.Inputs[2].Temperature = MHInput.AnalogTemp.Fahrenheit;
            first.Outputs[15].OutputType = MHOutput.OutputType.Relay16;
            UserDefinedRadio second = Radio("Second", 99);
            // A radio with no part number is written too, but it is not expected back after
            // loading.
            Assert.True(CustomRadioSerializer.CollectionToXML(new[] { first, second, Radio("No part number") }, _file));

            List<UserDefinedRadio> loaded = CustomRadioSerializer.XMLToCollection(_file);
            Assert.Equal(new[] { first, second }.Select(Describe), loaded.Select(Describe));
        }

        [Fact]
        public void ARadioMissingAnElementOrAValidPartNumberIsDroppedWhileTheRestLoad()
        {
            // Input number 1 lands at Inputs[0] and output number 16 at Outputs[15]; the other
            // points keep their defaults.
            string inputs = "<inputs><in number=\"1\" type=\"Discrete\" temp=\"Celsius\"/></inputs>";
            string outputs = "<outputs><out number=\"16\" type=\"Relay2\"/><out number=\"17\" type=\"Relay3\"/></outputs>";
            File.WriteAllText(_file, "<mct_user_types>"
                + "<mct_user_type name=\"Good\" switchpower=\"SP2\" numberflashpatterns=\"3\"><pn><number>0</number><number>42</number></pn>" + inputs + outputs + "</mct_user_type>"
                + "<mct_user_type name=\"NoInputs\" switchpower=\"SP2\"><pn><number>43</number></pn>" + outputs + "</mct_user_type>"
                + "<mct_user_type name=\"NoValidPN\" switchpower=\"SP2\"><pn><number>1000000</number><number>abc</number></pn>" + inputs + outputs + "</mct_user_type>"
                + "<mct_user_type name=\"Old\" switchpower=\"nonsense\"><pn><number>44</number></pn><inputs><in number=\"2\" type=\"Analog\"/></inputs>" + outputs + "</mct_user_type>"
                + "</mct_user_types>");

            // NoInputs lacks its inputs element, and NoValidPN has only 1000000 and "abc" as part
            // numbers, so both are dropped. Good and Old load.
            List<UserDefinedRadio> loaded = CustomRadioSerializer.XMLToCollection(_file);
            Assert.Equal(new[] { "Good", "Old" }, loaded.Select(x => x.RadioType));
            UserDefinedRadio good = loaded[0], old = loaded[1];
            // Part number 0 is dropped from Good, and 42 is kept.
            Assert.Equal(new[] { 42 }, good.PartNumbers);
            Assert.Equal(SwitchPowerEnable.SP2, good.EnumSwitchPower);
            Assert.Equal(3, good.NumberOfFlashPatterns);
            Assert.Equal(MHInput.AnalogTemp.Celsius, good.Inputs[0].Temperature);
            Assert.Equal(MHOutput.OutputType.Relay2, good.Outputs[15].OutputType);
            // a file from before flash patterns and temperatures loads with the defaults
            Assert.Equal(0, old.NumberOfFlashPatterns);
            Assert.Equal(MHInput.InputType.Analog, old.Inputs[1].InType);
            Assert.Equal(MHInput.AnalogTemp.None, old.Inputs[1].Temperature);
            // An unrecognised switchpower value loads as None instead of rejecting the radio.
            Assert.Equal(SwitchPowerEnable.None, old.EnumSwitchPower);
        }

        [Fact]
        public void ANewPartNumberIsRefusedWhenKnownOrNotUnique()
        {
            UserDefinedRadio radio = Radio("Radio");
            // UniquePartNumber is static, so this delegate, which rejects 500, stays set after the
            // test.
            UserDefinedRadio.UniquePartNumber = pn => pn != 500;
            // The first part number is already known, and 500 fails the delegate; only 501 is
            // added.
            foreach (int pn in new[] { DX80MultiHopRadio.KnownRadioPartNumbers[0], 500, 501 })
            {
                radio.NewValue = pn;
                radio.AddNewPartNumber.Execute(null);
            }
            Assert.Equal(new[] { 501 }, radio.PartNumbers);
            // RemoveItem is tried with the part number as a string and as an int; after both calls
            // the list is empty.
            radio.RemoveItem.Execute("501");
            radio.RemoveItem.Execute(501);
            Assert.Empty(radio.PartNumbers);
        }
    }
}
