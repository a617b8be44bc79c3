/*
 * Holds one input point's settings and maps them to holding-register addresses. The values sit in
 * two inherited tables indexed by offset, _BaseIOSettings and _SwitchPowerParameters.
 * GetRegisterMap turns each offset into an absolute address paired with a setter into its table,
 * and that single map drives both RegistersToRead and SetConfigurationData. GetConfigurationData
 * walks the same offsets to build the values to write. After values arrive, the switch power
 * voltage is carried over as the previous value and every display property is raised for the view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// One input point of a radio. Its settings sit in a 50-register block from
    /// IONumber * 50 + 1000, its switch power settings in a 20-register block from
    /// IONumber * 20 + 3000, and its counter presets at the end of its own block.
    /// </summary>
    public class MHInput : MHInputBase, IMultihopParameters
    {
        #region Enums
        /// <summary>
        /// InType decides which of HasUniversal, HasAnalog and HasDigital is true; None makes all
        /// three false.
        /// </summary>
        public enum InputType : ushort
        {
            None = 0,
            Discrete,
            Analog,
            Universal,
        }

        public enum AnalogTemp : ushort
        {
            None = 0,
            Celsius,
            Fahrenheit,
        }
        #endregion

        #region Register map
        /// <summary>
        /// For example, IONumber 2 gives the block 1100 to 1149 and the switch power block 3040 to
        /// 3059.
        /// </summary>
        public const ushort RegisterStart = 1000;
        public const ushort RegistersPerInput = 50;
        public const ushort SwitchPowerStart = 3000;
        public const ushort SwitchPowerRegistersPerInput = 20;
        /// <summary>
        /// Offsets in the input's block: each counter takes its preset (two words) when the register
        /// after them is set to 1.
        /// </summary>
        public const ushort DiscretePresetOffset = 40;
        /// <summary>
        /// With the block at 1100, the discrete preset sits at 1140 and the universal preset at
        /// 1143.
        /// </summary>
        public const ushort UniversalPresetOffset = 43;
        #endregion

        #region Member data / constructor
        private InputType _inType;
        private bool _isEnabled;
        private bool _presetControlEnabled;
        private bool _sendUniversalPresetControlEnabled;
        private bool _sendDiscretePresetControlEnabled;
        private uint _counterPresetValue;
        private uint _universalPresetCounterValue;
        private uint _discretePresetCounterValue;

        public MHInput()
        {
            // Both commands receive this point. The bool is true for the command stored as
            // GetIOPointCommand and false for SendIOPointCommand.
            GetIOPointCommand = new AsyncReadWriteMHIOPointCommand(this, true);
            SendIOPointCommand = new AsyncReadWriteMHIOPointCommand(this, false);
            WriteCounterPresetCommand = new AsyncWriteCounterPresetCommand(this);
            IsEnabled = true;
            PresetControlEnabled = true;
            SendUniversalPresetControlEnabled = true;
            SendDiscretePresetControlEnabled = true;
            // The radio's Clear overwrites this through RadioTimeSlice once the point is in its
            // list.
            TimeSlice = DX80MultiHopRadio.TimeSlice.Fortyms;
        }
        #endregion

        #region Properties
        public ICommand GetIOPointCommand { get; private set; }
        public ICommand SendIOPointCommand { get; private set; }
        public ICommand WriteCounterPresetCommand { get; private set; }

        public InputType InType
        {
            get { return _inType; }
            set
            {
                // The three Has properties derive from InType, so their events are raised along
                // with it.
                _inType = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasUniversal));
                OnPropertyChanged(nameof(HasAnalog));
                OnPropertyChanged(nameof(HasDigital));
            }
        }

        /// <summary>
        /// ExtendedInRead as the 16-bit field the ExtendedInRead control shows.
        /// </summary>
        public ushort ExtendedInReadField
        {
            // Every ushort value fits, since the enum defines all 16 bits.
            get { return (ushort)ExtendedInRead; }
            set { ExtendedInRead = (ExtendedInputRead)value; OnPropertyChanged(); }
        }

        public bool HasUniversal
        {
            get { return InType == InputType.Universal; }
        }

        public bool HasAnalog
        {
            get { return InType == InputType.Analog; }
        }

        public bool HasDigital
        {
            get { return InType == InputType.Discrete; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged(); }
        }

        public bool PresetControlEnabled
        {
            get { return _presetControlEnabled; }
            set { _presetControlEnabled = value; OnPropertyChanged(); }
        }

        public bool SendUniversalPresetControlEnabled
        {
            get { return _sendUniversalPresetControlEnabled; }
            set { _sendUniversalPresetControlEnabled = value; OnPropertyChanged(); }
        }

        public bool SendDiscretePresetControlEnabled
        {
            get { return _sendDiscretePresetControlEnabled; }
            set { _sendDiscretePresetControlEnabled = value; OnPropertyChanged(); }
        }

        private ushort BlockStart
        {
            // For example, IONumber 0 starts at 1000 and IONumber 7 at 1350.
            get { return (ushort)(IONumber * RegistersPerInput + RegisterStart); }
        }

        /// <summary>
        /// An input that is neither universal, analog nor discrete presets through the discrete
        /// counter table.
        /// </summary>
        public ushort CounterPresetRegister
        {
            get { return DiscreteCounterPresetRegister; }
        }

        public ushort DiscreteCounterPresetRegister
        {
            get { return (ushort)(BlockStart + DiscretePresetOffset); }
        }

        public ushort UniversalCounterPresetRegister
        {
            get { return (ushort)(BlockStart + UniversalPresetOffset); }
        }

        public uint CounterPresetValue
        {
            get { return _counterPresetValue; }
            set { _counterPresetValue = value; OnPropertyChanged(); }
        }

        public uint DiscretePresetCounterValue
        {
            get { return _discretePresetCounterValue; }
            set { _discretePresetCounterValue = value; OnPropertyChanged(); }
        }

        public uint UniversalPresetCounterValue
        {
            get { return _universalPresetCounterValue; }
            set { _universalPresetCounterValue = value; OnPropertyChanged(); }
        }
        #endregion

        #region IMultihopParameters
        private ushort SwitchPowerBlockStart
        {
            // For example, IONumber 7 starts at 3140.
            get { return (ushort)(IONumber * SwitchPowerRegistersPerInput + SwitchPowerStart); }
        }

        public List<ushort> RegistersToRead()
        {
            // Uses the same map as SetConfigurationData, so every address read has a setter to
            // take its value.
            return new List<ushort>(GetRegisterMap().Keys);
        }

        /// <summary>
        /// A register missing from configData leaves the setting as it was; a null entry clears
        /// it. The boost voltage read also becomes the start of the next voltage step.
        /// </summary>
        public void SetConfigurationData(Dictionary<ushort, ushort?> configData)
        {
            foreach (var entry in GetRegisterMap())
            {
                if (configData.ContainsKey(entry.Key))
                {
                    // The indexer passes the entry to the setter unchanged, null included.
                    entry.Value(configData[entry.Key]);
                }
            }
            // Read from the table after the update, so a voltage absent from configData keeps the
            // value already held.
            ushort? voltage = _SwitchPowerParameters[InputSwitchPowerOffset.Voltage];
            // A null voltage counts as off. Otherwise the raw word is converted, with IsDXM100x1
            // choosing the conversion.
            _prevSwitchPowerValueInvolts = voltage == null ? MHBoostValues.Off_Voltage : MHBoostValues.UshortVoltage(voltage.Value, IsDXM100x1);
            // Raised only after all settings are in, so the view reads a complete point.
            FireAllBaseProps();
            FireAllSwitchPowerProps();
            // Raised as well so the bit field control reloads from the updated settings.
            OnPropertyChanged(nameof(ExtendedInReadField));
        }

        /// <summary>
        /// Every register that holds a value; unset ones are left out.
        /// </summary>
        public Dictionary<ushort, ushort> GetConfigurationData()
        {
            Dictionary<ushort, ushort> configData = new Dictionary<ushort, ushort>();
            foreach (InputOffset off in Enum.GetValues(typeof(InputOffset)))
            {
                // Null entries are skipped, so a point read with gaps writes only the values it
                // holds.
                if (_BaseIOSettings[off] != null)
                {
                    // For example, IONumber 1 at offset 40 gives register 1090.
                    configData.Add((ushort)(BlockStart + (ushort)off), _BaseIOSettings[off].Value);
                }
            }
            foreach (InputSwitchPowerOffset off in Enum.GetValues(typeof(InputSwitchPowerOffset)))
            {
                if (_SwitchPowerParameters[off] != null)
                {
                    configData.Add((ushort)(SwitchPowerBlockStart + (ushort)off), _SwitchPowerParameters[off].Value);
                }
            }
            return configData;
        }

        /// <summary>
        /// Each register of the point with the setter that takes its value.
        /// </summary>
        private Dictionary<ushort, Action<ushort?>> GetRegisterMap()
        {
            Dictionary<ushort, Action<ushort?>> map = new Dictionary<ushort, Action<ushort?>>();
            foreach (InputOffset off in Enum.GetValues(typeof(InputOffset)))
            {
                // The foreach variable is new on each iteration, so each lambda writes to its own
                // offset. Add throws if two offsets give the same address.
                map.Add((ushort)(BlockStart + (ushort)off), x => _BaseIOSettings[off] = x);
            }
            foreach (InputSwitchPowerOffset off in Enum.GetValues(typeof(InputSwitchPowerOffset)))
            {
                map.Add((ushort)(SwitchPowerBlockStart + (ushort)off), x => _SwitchPowerParameters[off] = x);
            }
            // Built anew on every call; nothing is cached.
            return map;
        }
        #endregion
    }
}
