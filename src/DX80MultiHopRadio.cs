/*
 * Holds one radio's whole configuration and converts it to and from maps of holding-register
 * address to value. Setting RadioType runs Clear, which looks up the model table and rebuilds the
 * input, output and flash pattern lists to that layout. Clear also resets the remap table and the
 * slice, and sets the static owner fields of the input and output classes to this radio.
 * RegistersToRead lists the addresses to fetch, SetConfigurationData takes the fetched values
 * back, and GetConfigurationData gathers every value to write from the system parameters, the
 * remap table and each IO point through IMultihopParameters. Property change events keep a bound
 * view current, and FireAllProps refreshes all of them after a model change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// The configuration of one multihop radio: its model, its system parameters, its remap table
    /// and its IO points, each kept in holding registers (README lists the register map).
    /// </summary>
    public class DX80MultiHopRadio : INotifyPropertyChanged, IMultihopParameters
    {
        #region Enums
        /// <summary>
        /// Values are milliseconds a slice.
        /// </summary>
        public enum TimeSlice : ushort
        {
            Tenms = 10,
            Twentyms = 20,
            Fortyms = 40,
            Eightyms = 80,
        }

        public enum RadioRole : ushort
        {
            None = 0,
            MultiHopMaster = 1,
            Repeater = 2,
            Slave = 3,
        }

        public enum MHRadioType : ushort
        {
            None = 0,
            DXM100x1 = 1,
            DXM150x2 = 2,
        }

        /// <summary>
        /// Flags combine with |; for example, DefaultIOConfig | DefaultSystemParams is 0x0003.
        /// </summary>
        [Flags]
        public enum ResetParameters : ushort
        {
            None = 0x0000,
            DefaultIOConfig = 0x0001,
            DefaultSystemParams = 0x0002,
            InitFromSerial = 0x0004,
        }
        #endregion

        #region Register map
        /// <summary>
        /// Holds the numeric value of RadioTimeSlice, so 40 ms is stored as 40.
        /// </summary>
        public const ushort TimeSliceRegister = 6000;
        /// <summary>
        /// Pattern n, with FlashIndex counted from 1, takes the eight registers from 6100 + (n - 1)
        /// * 8: four words of LowField, then four of HighField. Pattern 8 ends at 6163.
        /// </summary>
        public const ushort FlashPatternStart = 6100;
        public const ushort RegistersPerFlashPattern = 8;
        /// <summary>
        /// The slot with Index s is stored at 6201 + (s - 101), so slots 101 to 116 fill registers
        /// 6201 to 6216.
        /// </summary>
        public const ushort RemapTableStart = 6201;
        public const ushort FirstRemapSlot = 101;
        public const int NumberOfRemapSlots = 16;
        public const ushort ModelRegister = 7000;
        public const ushort RoleRegister = 7010;
        public const ushort DeviceAddressRegister = 7011;
        public const ushort SlaveIDRegister = 7013;
        public const ushort ResetRegister = 7020;
        public const ushort ISMRadioIDRegister = 7100;
        #endregion

        #region Models
        /// <summary>
        /// What a model is made of: its part number, its inputs and outputs in IO number order,
        /// and how many flash patterns it keeps.
        /// </summary>
        private class Model
        {
            public int PartNumber;
            /// <summary>
            /// An entry's position in the array becomes the IONumber that Clear gives the point, so
            /// the DXM100x1's inputs 0 and 1 are universal and inputs 2 and 3 are discrete.
            /// </summary>
            public MHInput.InputType[] Inputs;
            public MHOutput.OutputType[] Outputs;
            /// <summary>
            /// Sets how many FlashPattern objects Clear makes, and each output also receives it as
            /// NumberOfFlashPatterns.
            /// </summary>
            public int FlashPatterns;
        }

        /// <summary>
        /// Keyed by model. RadioType must name one of these keys; a name with no entry, such as
        /// None, leaves the radio with no IO points and no flash patterns.
        /// </summary>
        private static readonly Dictionary<MHRadioType, Model> Models = new Dictionary<MHRadioType, Model>()
        {
            {
                MHRadioType.DXM100x1, new Model()
                {
                    PartNumber = 100001,
                    Inputs = new[] { MHInput.InputType.Universal, MHInput.InputType.Universal, MHInput.InputType.Discrete, MHInput.InputType.Discrete },
                    Outputs = new[] { MHOutput.OutputType.SwitchPower1, MHOutput.OutputType.DiscreteOut1, MHOutput.OutputType.DiscreteOut2 },
                    FlashPatterns = 4,
                }
            },
            {
                MHRadioType.DXM150x2, new Model()
                {
                    PartNumber = 150002,
                    Inputs = new[] { MHInput.InputType.Discrete, MHInput.InputType.Discrete, MHInput.InputType.Discrete, MHInput.InputType.Discrete,
                                     MHInput.InputType.Analog, MHInput.InputType.Analog, MHInput.InputType.Universal, MHInput.InputType.Universal },
                    Outputs = new[] { MHOutput.OutputType.DiscreteOut1, MHOutput.OutputType.DiscreteOut2, MHOutput.OutputType.DiscreteOut3, MHOutput.OutputType.DiscreteOut4,
                                      MHOutput.OutputType.SwitchPower2, MHOutput.OutputType.HBridge1, MHOutput.OutputType.AnalogOut1, MHOutput.OutputType.DACOut2,
                                      MHOutput.OutputType.Relay5 },
                    FlashPatterns = 8,
                }
            },
        };

        /// <summary>
        /// The part numbers of the models this program knows.
        /// </summary>
        public static List<int> KnownRadioPartNumbers
        {
            // Builds a new list on every read.
            get { return Models.Values.Select(x => x.PartNumber).ToList(); }
        }
        #endregion

        #region Nested types
        /// <summary>
        /// One remap slot: which register the slot at Index shows.
        /// </summary>
        public class RemapRegister : INotifyPropertyChanged
        {
            private int _register;

            /// <summary>
            /// Register starts at 1. Clear overrides it through an object initializer, which runs
            /// after this constructor.
            /// </summary>
            public RemapRegister(int index)
            {
                Index = index;
                Register = 1;
            }

            public int Index { get; private set; }

            public int Register
            {
                get { return _register; }
                set
                {
                    // The event fires on every set, even when the value is unchanged.
                    _register = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Register)));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// One flash pattern, the one an output's FlashIndex selects: 128 slices, slice 0 in bit 0
        /// of LowField and slice 127 in bit 63 of HighField.
        /// </summary>
        public class FlashPattern : INotifyPropertyChanged
        {
            private ulong _lowField;
            private ulong _highField;

            /// <summary>
            /// Clear numbers patterns from 1, and the register math subtracts 1, so index 1 maps to
            /// register 6100.
            /// </summary>
            public FlashPattern(int flashIndex)
            {
                FlashIndex = flashIndex;
            }

            public int FlashIndex { get; private set; }

            public ulong LowField
            {
                get { return _lowField; }
                set { _lowField = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LowField))); }
            }

            public ulong HighField
            {
                get { return _highField; }
                set { _highField = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HighField))); }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        public class ManufacturingInformation
        {
        }

        public class SiteSurveyData
        {
        }

        public class FirmwareInformation
        {
        }
        #endregion

        #region Member data / constructor
        /// <summary>
        /// The model name exactly as set. The RadioType setter compares it case-sensitively, and
        /// Clear parses it.
        /// </summary>
        private string _radioType;
        private TimeSlice _timeSlice;

        public DX80MultiHopRadio()
        {
            // Setting the name runs Clear, which creates the lists. Until then Inputs, Outputs and
            // the rest are null, and the RadioTimeSlice setter, which loops over them, needs them
            // built.
            RadioType = MHRadioType.DXM150x2.ToString();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The model's name. Another model rebuilds the IO points and flash patterns to that
        /// model's layout, with every setting cleared.
        /// </summary>
        public string RadioType
        {
            get { return _radioType; }
            set
            {
                // Setting the current name again does nothing, so existing settings survive; only
                // a different string rebuilds the radio.
                if (value != _radioType)
                {
                    _radioType = value;
                    // Clear runs before the events so handlers already see the new lists.
                    Clear();
                    FireAllProps();
                }
            }
        }

        /// <summary>
        /// Clear replaces these lists rather than emptying them, so a view must read the properties
        /// again after a model change; FireAllProps signals this.
        /// </summary>
        public List<MHInput> Inputs { get; private set; }
        public List<MHOutput> Outputs { get; private set; }
        public List<FlashPattern> FlashPatterns { get; private set; }
        public List<RemapRegister> RemapTable { get; private set; }

        /// <summary>
        /// The inputs' numbers as shown, from 1.
        /// </summary>
        public List<int> InputNumbers
        {
            // Returns a new list on each read; for example, three inputs give 1, 2, 3.
            get { return Inputs.Select(x => x.IONumber + 1).ToList(); }
        }

        public int NumberOfFlashPatterns
        {
            get { return FlashPatterns.Count; }
        }

        /// <summary>
        /// The radio's slice, handed on to every IO point.
        /// </summary>
        public TimeSlice RadioTimeSlice
        {
            get { return _timeSlice; }
            set
            {
                // Stores the slice, passes it to every point and raises the event, even when the
                // value is unchanged. Clear relies on this to give new points the 40 ms default.
                _timeSlice = value;
                foreach (MHInput input in Inputs)
                {
                    input.TimeSlice = value;
                }
                foreach (MHOutput output in Outputs)
                {
                    output.TimeSlice = value;
                }
                OnPropertyChanged();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds the IO points of the current model and puts every parameter back to its
        /// default: a 40 ms slice, empty flash patterns and slot 101 + n showing register 1 + n.
        /// </summary>
        public void Clear()
        {
            MHRadioType modelType;
            Model model = null;
            // Enum.TryParse also accepts a numeric string such as "2". A name that doesn't parse,
            // or one that parses to a model with no entry, leaves model null.
            if (Enum.TryParse(RadioType, out modelType))
            {
                Models.TryGetValue(modelType, out model);
            }

            // These owner fields are static and shared by every input or output point, so they
            // name the radio that was cleared last.
            MHInputBase.InputOwner = this;
            MHOutput.OutputOwner = this;

            Inputs = new List<MHInput>();
            Outputs = new List<MHOutput>();
            FlashPatterns = new List<FlashPattern>();
            if (model != null)
            {
                // IONumber is the position in the model's array; for example, the DXM150x2 gets
                // inputs 0 to 7, with 4 and 5 analog.
                for (int i = 0; i < model.Inputs.Length; i++)
                {
                    Inputs.Add(new MHInput() { IONumber = i, InType = model.Inputs[i] });
                }
                for (int i = 0; i < model.Outputs.Length; i++)
                {
                    Outputs.Add(new MHOutput() { IONumber = i, OutType = model.Outputs[i], NumberOfFlashPatterns = model.FlashPatterns });
                }
                for (int i = 0; i < model.FlashPatterns; i++)
                {
                    // FlashIndex runs from 1 to FlashPatterns, matching the n - 1 in the register
                    // formula.
                    FlashPatterns.Add(new FlashPattern(i + 1));
                }
            }

            // The remap table doesn't depend on the model, so even an unknown model gets all 16
            // slots.
            RemapTable = new List<RemapRegister>();
            for (int i = 0; i < NumberOfRemapSlots; i++)
            {
                // For example, i = 2 gives slot 103 showing register 3, stored at register 6203.
                RemapTable.Add(new RemapRegister(index: FirstRemapSlot + i) { Register = i + 1 });
            }

            // Set last, after the lists exist, because the setter walks Inputs and Outputs.
            RadioTimeSlice = TimeSlice.Fortyms;
        }

        public void FireAllProps()
        {
            OnPropertyChanged(nameof(RadioType));
            OnPropertyChanged(nameof(Inputs));
            OnPropertyChanged(nameof(InputNumbers));
            OnPropertyChanged(nameof(Outputs));
            OnPropertyChanged(nameof(FlashPatterns));
            OnPropertyChanged(nameof(NumberOfFlashPatterns));
            OnPropertyChanged(nameof(RemapTable));
            OnPropertyChanged(nameof(RadioTimeSlice));
            // Each output also refreshes its own display properties, which the radio's events
            // don't cover.
            foreach (MHOutput output in Outputs)
            {
                output.FireDisplayProps();
            }
        }

        /// <summary>
        /// The system parameters: the slice, then each flash pattern's low and high fields, four
        /// words each, least significant word first.
        /// </summary>
        public List<ushort> AllParameters()
        {
            // Builds the full map and keeps only its keys, so this list always matches the
            // addresses GetAllParametersConfiguration writes.
            return GetAllParametersConfiguration().Keys.ToList();
        }

        public List<ushort> RemapRegistersParameters()
        {
            return GetRemapRegistersConfiguration().Keys.ToList();
        }

        public List<ushort> AllIOPoints()
        {
            List<ushort> registers = new List<ushort>();
            foreach (MHInput input in Inputs)
            {
                registers.AddRange(input.RegistersToRead());
            }
            foreach (MHOutput output in Outputs)
            {
                registers.AddRange(output.RegistersToRead());
            }
            // Distinct drops any address that more than one point lists, keeping its first
            // occurrence.
            return registers.Distinct().ToList();
        }

        public List<ushort> RegistersToRead()
        {
            // Joins the three groups without removing addresses repeated across groups.
            return AllParameters().Concat(RemapRegistersParameters()).Concat(AllIOPoints()).ToList();
        }

        public Dictionary<ushort, ushort> GetAllParametersConfiguration()
        {
            Dictionary<ushort, ushort> configData = new Dictionary<ushort, ushort>();
            configData.Add(TimeSliceRegister, (ushort)RadioTimeSlice);
            foreach (FlashPattern pattern in FlashPatterns)
            {
                // For example, FlashIndex 2 gives start 6108: LowField goes to 6108 through 6111
                // and HighField to 6112 through 6115.
                ushort start = (ushort)(FlashPatternStart + (pattern.FlashIndex - 1) * RegistersPerFlashPattern);
                for (int word = 0; word < 4; word++)
                {
                    // The cast keeps the low 16 bits of the shifted field, so word 0 is bits 0 to
                    // 15. A LowField of 0x0004000300020001 writes 1, 2, 3 and 4 to start through
                    // start + 3.
                    configData.Add((ushort)(start + word), (ushort)(pattern.LowField >> (16 * word)));
                    configData.Add((ushort)(start + 4 + word), (ushort)(pattern.HighField >> (16 * word)));
                }
            }
            return configData;
        }

        public Dictionary<ushort, ushort> GetRemapRegistersConfiguration()
        {
            // Slot Index s maps to 6201 + s - 101. ToDictionary throws if two slots share an
            // Index.
            return RemapTable.ToDictionary(x => (ushort)(RemapTableStart + x.Index - FirstRemapSlot), x => (ushort)x.Register);
        }

        public Dictionary<ushort, ushort> GetAllIOPointsConfiguration()
        {
            Dictionary<ushort, ushort> configData = new Dictionary<ushort, ushort>();
            foreach (IMultihopParameters point in Inputs.Cast<IMultihopParameters>().Concat(Outputs))
            {
                foreach (var pair in point.GetConfigurationData())
                {
                    // Uses indexer assignment rather than Add, so a register supplied by more than
                    // one point keeps the last value, and outputs come after inputs.
                    configData[pair.Key] = pair.Value;
                }
            }
            return configData;
        }

        public Dictionary<ushort, ushort> GetConfigurationData()
        {
            Dictionary<ushort, ushort> configData = GetAllParametersConfiguration();
            foreach (var pair in GetRemapRegistersConfiguration().Concat(GetAllIOPointsConfiguration()))
            {
                // Add throws ArgumentException if a remap or IO address repeats one already in the
                // map.
                configData.Add(pair.Key, pair.Value);
            }
            return configData;
        }

        /// <summary>
        /// Takes what was read: the slice first, so the points convert their times in the new
        /// unit, then the flash patterns, the remap table and each point. A register missing from
        /// the data leaves its setting as it was.
        /// </summary>
        public void SetConfigurationData(Dictionary<ushort, ushort?> configData)
        {
            ushort? value;
            // Only one of the four slice values (10, 20, 40 or 80) is accepted; a null or any
            // other value keeps the current slice.
            if (configData.TryGetValue(TimeSliceRegister, out value) && value.HasValue && Enum.IsDefined(typeof(TimeSlice), value.Value))
            {
                RadioTimeSlice = (TimeSlice)value.Value;
            }

            foreach (FlashPattern pattern in FlashPatterns)
            {
                ushort start = (ushort)(FlashPatternStart + (pattern.FlashIndex - 1) * RegistersPerFlashPattern);
                // Each field goes through ReadField, so a partial read changes only the words
                // present.
                pattern.LowField = ReadField(configData, start, pattern.LowField);
                pattern.HighField = ReadField(configData, (ushort)(start + 4), pattern.HighField);
            }

            foreach (RemapRegister remap in RemapTable)
            {
                // Null entries are skipped here, whereas MHInput clears a setting when it receives
                // a null.
                if (configData.TryGetValue((ushort)(RemapTableStart + remap.Index - FirstRemapSlot), out value) && value.HasValue)
                {
                    remap.Register = value.Value;
                }
            }

            // Runs after the slice is set, so each point already holds the new slice.
            foreach (IMultihopParameters point in Inputs.Cast<IMultihopParameters>().Concat(Outputs))
            {
                point.SetConfigurationData(configData);
            }
        }

        /// <summary>
        /// Puts the four words from start, least significant first, over the field; a missing word
        /// keeps its part of the field.
        /// </summary>
        private static ulong ReadField(Dictionary<ushort, ushort?> configData, ushort start, ulong field)
        {
            for (int word = 0; word < 4; word++)
            {
                ushort? value;
                if (configData.TryGetValue((ushort)(start + word), out value) && value.HasValue)
                {
                    // Clears the 16 bits of this word, then ORs in the value. For example, word 1
                    // = 0xABCD replaces bits 16 to 31 with 0xABCD and leaves the other bits
                    // unchanged.
                    field &= ~(0xFFFFUL << (16 * word));
                    field |= (ulong)value.Value << (16 * word);
                }
            }
            return field;
        }
        #endregion

        #region INotify
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name, so a bare call from a setter raises
        /// the event for that property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
