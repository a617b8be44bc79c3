/*
 * Models one configurable output point of a multihop radio as bindable properties backed by 16-bit
 * register values. Each output family (switch power, H-bridge, discrete/relay, analog, DAC) keeps
 * its own dictionary from offset enum to a nullable ushort, and null means no value has been set
 * or loaded. The typed properties convert between these words and UI values and raise
 * PropertyChanged. OutType selects which families apply and, through _TypeToRegisterStart, where
 * their register block starts; the shared base block sits at IONumber * 50 + 2000. RegistersToRead
 * lists the addresses to fetch, SetConfigurationData loads a register map into the dictionaries,
 * and GetConfigurationData turns the non-null values back into an address-to-value map, so OutType
 * must be set before loading or exporting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// All instances share one static OutputOwner, so radio-type checks such as IsDXM100x1 and
    /// DigitalHasSelectableOutput give the same answer for every output at once.
    /// </summary>
    public class MHOutput : MHOutputBase, INotifyPropertyChanged, IMultihopParameters
    {
        #region DAC PROPS
        /// <summary>
        /// True for the four universal (DAC) outputs. IsAnalog also counts these, so a DAC output
        /// carries both analog and DAC registers.
        /// </summary>
        public bool IsDAC
        {
            get
            {
                return (OutType == OutputType.DACOut1 || OutType == OutputType.DACOut2
                    || OutType == OutputType.DACOut3 || OutType == OutputType.DACOut4);
            }
        }

        /// <summary>
        /// Keyed by DACOffset. The constructor adds every key, so indexer reads never miss; a null
        /// value marks a register that has not been set or loaded.
        /// </summary>
        private Dictionary<DACOffset, ushort?> _DACParameters;

        public DACOutputType DACOut
        {
            // An unset register reads as Current0To20, so a fresh or cleared output shows current
            // mode while GetConfigurationData still writes nothing for it.
            get { return (DACOutputType)(_DACParameters[DACOffset.OutputType] ?? (ushort)DACOutputType.Current0To20); }
            set
            {
                _DACParameters[DACOffset.OutputType] = (ushort)value;
                OnPropertyChanged("DACOut");
            }
        }

        /// <summary>
        /// Added to the output's start register, so DACOut2, which starts at 4020, has OutputType
        /// at register 4028, after the analog offsets 1 to 5 that share the same block.
        /// </summary>
        public enum DACOffset : ushort
        {
            OutputType = 8,
        }

        public enum DACOutputType : ushort
        {
            [DescriptionAttribute("Current 0 - 20mA")]
            Current0To20 = 2,
            [DescriptionAttribute("Voltage 0 - 10V")]
            Voltage0to10 = 3,                        
        }

        /// <summary>
        /// Each key is set to null rather than removed, which keeps the keys present for the
        /// property getters; the change is then raised so bound views refresh.
        /// </summary>
        protected void ClearDAC()
        {
            foreach (DACOffset off in Enum.GetValues(typeof(DACOffset)))
            {
                _DACParameters[off] = null;
            }

            FireAllDACProps();
        }

        protected void FireAllDACProps()
        {
            OnPropertyChanged("DACOut");
        }

        #endregion

        #region RELAY PROPS

        /// <summary>
        /// Matches Relay1 through Relay12 only. IsDigital covers all sixteen relays.
        /// </summary>
        public bool IsRelay
        {
            get
            {
                return (OutType == OutputType.Relay1 || OutType == OutputType.Relay2
                    || OutType == OutputType.Relay3 || OutType == OutputType.Relay4
                    || OutType == OutputType.Relay5 || OutType == OutputType.Relay6
                    || OutType == OutputType.Relay7 || OutType == OutputType.Relay8
                    || OutType == OutputType.Relay9 || OutType == OutputType.Relay10
                    || OutType == OutputType.Relay11 || OutType == OutputType.Relay12);
            }
        }

        /// <summary>
        /// FireRelayProps raises nothing, so this changes no state. Relay settings live in the
        /// discrete dictionary, and ClearDigital resets them.
        /// </summary>
        protected void ClearRelay()
        {
            FireRelayProps();
        }

        protected void FireRelayProps()
        {

        }
        #endregion //RELAY PROPS

        #region ANALOG OUT PROPS

        /// <summary>
        /// Offsets from the analog output's start register. For AnalogOut1 at 4000, MaxValue is at
        /// 4001 and DefaultOutput is at 4005. DACOutN shares these start addresses.
        /// </summary>
        public enum AnalogOffset : ushort
        {
            MaxValue = 1,
            Minvalue = 2,
            EnableFullScale = 3,
            HoldLastState = 4,
            DefaultOutput = 5,
        }

        /// <summary>
        /// Filled with every AnalogOffset key in the constructor; null means unset.
        /// </summary>
        private Dictionary<AnalogOffset, ushort?> _AnalogParameters;

        /// <summary>
        /// Includes the four DAC outputs, so loading and exporting a DAC output also handles the
        /// analog registers at its start address.
        /// </summary>
        public bool IsAnalog
        {
            get
            {
                return (OutType == OutputType.AnalogOut1 || OutType == OutputType.AnalogOut2
                    || OutType == OutputType.AnalogOut3 || OutType == OutputType.AnalogOut4
                    || OutType == OutputType.DACOut1 || OutType == OutputType.DACOut2
                    || OutType == OutputType.DACOut3 || OutType == OutputType.DACOut4);
            }
        }

        public bool AnalogEnableFullScale
        {
            // A null entry compares unequal to 1 and reads as false. Only a stored 1 reads true;
            // any other nonzero word also reads false.
            get { return _AnalogParameters[AnalogOffset.EnableFullScale] == 0x0001; }
            set
            {
                _AnalogParameters[AnalogOffset.EnableFullScale] = (ushort)(value ? 1 : 0);
                OnPropertyChanged("AnalogEnableFullScale");
            }
        }

        public int AnalogDefaultValue
        {
            // Null reads as 0, so an unset register shows zero.
            get { return _AnalogParameters[AnalogOffset.DefaultOutput] ?? 0; }
            set
            {
                // Clamps into the 16-bit register range. For example, 70000 stores 65535 and 1234
                // stores 1234, while a negative value such as -5 matches neither branch and stores
                // 0.
                ushort tempval = 0;
                if (value > ushort.MaxValue)
                {
                    tempval = ushort.MaxValue;
                }
                else if (value >= ushort.MinValue && value <= ushort.MaxValue)
                {
                    tempval = (ushort)value;
                }
                _AnalogParameters[AnalogOffset.DefaultOutput] = tempval;
                OnPropertyChanged("AnalogDefaultValue");
            }
        }

        public int AnalogMinValue
        {
            // Null reads as 0.
            get { return _AnalogParameters[AnalogOffset.Minvalue] ?? 0; }
            set
            {
                // Same clamping as AnalogDefaultValue: values above 65535 store 65535 and
                // negatives store 0.
                ushort tempval = 0;
                if (value > ushort.MaxValue)
                {
                    tempval = ushort.MaxValue;
                }
                else if (value >= ushort.MinValue && value <= ushort.MaxValue)
                {
                    tempval = (ushort)value;
                }
                _AnalogParameters[AnalogOffset.Minvalue] = tempval;
                OnPropertyChanged("AnalogMinValue");
            }
        }

        public int AnalogMaxValue
        {
            // Null reads as 0.
            get { return _AnalogParameters[AnalogOffset.MaxValue] ?? 0; }
            set
            {
                // Same clamping as AnalogDefaultValue: values above 65535 store 65535 and
                // negatives store 0.
                ushort tempval = 0;
                if (value > ushort.MaxValue)
                {
                    tempval = ushort.MaxValue;
                }
                else if (value >= ushort.MinValue && value <= ushort.MaxValue)
                {
                    tempval = (ushort)value;
                }
                _AnalogParameters[AnalogOffset.MaxValue] = tempval;
                OnPropertyChanged("AnalogMaxValue");
            }
        }

        public bool AnalogHoldLastState
        {
            // Unset reads as false.
            get { return _AnalogParameters[AnalogOffset.HoldLastState] == 0x0001; }
            set
            {
                _AnalogParameters[AnalogOffset.HoldLastState] = (ushort)(value ? 1 : 0);
                OnPropertyChanged("AnalogHoldLastState");
            }
        }

        protected void ClearAnalog()
        {
            // Nulls every analog key, then notifies, so afterwards GetConfigurationData emits no
            // analog registers.
            foreach (AnalogOffset off in Enum.GetValues(typeof(AnalogOffset)))
            {
                _AnalogParameters[off] = null;
            }

            FireAllAnalogProps();
        }

        /// <summary>
        /// Raised after bulk changes such as SetConfigurationData, so bindings re-read every analog
        /// property at once.
        /// </summary>
        protected void FireAllAnalogProps()
        {
            OnPropertyChanged("AnalogEnableFullScale");
            OnPropertyChanged("AnalogDefaultValue");
            OnPropertyChanged("AnalogMinValue");
            OnPropertyChanged("AnalogMaxValue");
            OnPropertyChanged("AnalogHoldLastState");
        }
        #endregion //ANALOG OUT PROPS 

        #region DISCRETE PROPS

        /// <summary>
        /// Shared by discrete outputs and relays, because both families map to the same start
        /// addresses and use DiscreteOffset.
        /// </summary>
        private Dictionary<DiscreteOffset, ushort?> _DiscreteParameters;

        /// <summary>
        /// Covers DiscreteOut1-16 and Relay1-16, so relay outputs also load, request and export the
        /// discrete registers.
        /// </summary>
        public bool IsDigital
        {
            get
            {
                return (OutType == OutputType.DiscreteOut1 || OutType == OutputType.DiscreteOut2
                    || OutType == OutputType.DiscreteOut3 || OutType == OutputType.DiscreteOut4
                    || OutType == OutputType.DiscreteOut5 || OutType == OutputType.DiscreteOut6
                    || OutType == OutputType.DiscreteOut7 || OutType == OutputType.DiscreteOut8
                    || OutType == OutputType.DiscreteOut9 || OutType == OutputType.DiscreteOut10
                    || OutType == OutputType.DiscreteOut11 || OutType == OutputType.DiscreteOut12
                    || OutType == OutputType.DiscreteOut13 || OutType == OutputType.DiscreteOut14
                    || OutType == OutputType.DiscreteOut15 || OutType == OutputType.DiscreteOut16
                    || OutType == OutputType.Relay1 || OutType == OutputType.Relay2
                    || OutType == OutputType.Relay3 || OutType == OutputType.Relay4
                    || OutType == OutputType.Relay5 || OutType == OutputType.Relay6
                    || OutType == OutputType.Relay7 || OutType == OutputType.Relay8
                    || OutType == OutputType.Relay9 || OutType == OutputType.Relay10
                    || OutType == OutputType.Relay11 || OutType == OutputType.Relay12
                    || OutType == OutputType.Relay13 || OutType == OutputType.Relay14
                    || OutType == OutputType.Relay15 || OutType == OutputType.Relay16);
            }
        }

        public bool DigitalInvertOutput
        {
            // Unset or any word other than 1 reads as false.
            get { return _DiscreteParameters[DiscreteOffset.InvertOutput] == 0x0001; }
            set
            {
                _DiscreteParameters[DiscreteOffset.InvertOutput] = (ushort)(value ? 1 : 0);
                OnPropertyChanged("DigitalInvertOutput");
            }
        }

        public int DigitalDefaultOutputState
        {
            // Returns the raw word, with null read as 0.
            get { return _DiscreteParameters[DiscreteOffset.DefaultOutput] ?? 0; }
            // Only an input of exactly 1 is stored as 1; inputs of 0, 2 or -1 all store 0.
            set { _DiscreteParameters[DiscreteOffset.DefaultOutput] = (ushort)((value == 1) ? 1 : 0); OnPropertyChanged("DigitalDefaultOutputState"); }
        }

        public bool DigitalHoldLastState
        {
            // Unset reads as false.
            get { return _DiscreteParameters[DiscreteOffset.HoldLastSTate] == 0x0001; }
            set { _DiscreteParameters[DiscreteOffset.HoldLastSTate] = (ushort)((value == true) ? 1 : 0); OnPropertyChanged("DigitalHoldLastState"); }
        }

        public int DigitalOutputIsPNP
        {
            // Returns the stored word (0 or 1 after a set, or whatever was loaded), with null read
            // as 0.
            get { return _DiscreteParameters[DiscreteOffset.PNPorNPN] ?? 0; }
            set
            {
                // Any nonzero input, such as 5 or -1, stores 1.
                if (value == 0)
                {
                    _DiscreteParameters[DiscreteOffset.PNPorNPN] = 0;
                }
                else
                {
                    _DiscreteParameters[DiscreteOffset.PNPorNPN] = 1;
                }
                OnPropertyChanged("DigitalOutputIsPNP");
            }
        }

        public bool DigitalHasSelectableOutput
        {
            get
            {
                // True only when an owner exists and its RadioType string equals the DXM150x2 enum
                // name. With no owner it reads false instead of throwing.
                if (MHOutput.OutputOwner != null)
                {
                    return DX80MultiHopRadio.MHRadioType.DXM150x2.ToString() == OutputOwner.RadioType;
                }
                else
                {
                    return false;
                }
            }
        }

        protected void ClearDigital()
        {
            // Nulls every discrete key, which also resets relay settings because relays use this
            // dictionary.
            foreach (DiscreteOffset off in Enum.GetValues(typeof(DiscreteOffset)))
            {
                _DiscreteParameters[off] = null;
            }

            FireAllDigitalProps();
        }

        /// <summary>
        /// Includes DigitalHasSelectableOutput, whose value depends on the shared owner rather than
        /// on this dictionary.
        /// </summary>
        protected void FireAllDigitalProps()
        {
            OnPropertyChanged("DigitalDefaultOutputState");
            OnPropertyChanged("DigitalHoldLastState");
            OnPropertyChanged("DigitalOutputIsPNP");
            OnPropertyChanged("DigitalHasSelectableOutput");
            OnPropertyChanged("DigitalInvertOutput");
        }
        #endregion //DISCRETE PROPS

        #region H-BRIDGE PROPS


        public bool IsHBridge
        {
            get
            {
                // Only the four H-bridge outputs; no other family flag overlaps with these.
                return (OutType == OutputType.HBridge1 || OutType == OutputType.HBridge2
                    || OutType == OutputType.HBridge3 || OutType == OutputType.HBridge4);
            }
        }


        /// <summary>
        /// GetConfigurationData and SetConfigurationData do not add Voltage and DefaultOutputState
        /// as plain offsets. _HBridgeSpecialOffsets maps them to -2 and -1 from the start, so for
        /// HBridge1 at 3603, Voltage is at 3601, DefaultOutputState at 3602, and HoldLastState
        /// through ActiveCurrentTime at 3603 to 3606.
        /// </summary>
        public enum HBridgeOffset : ushort
        {
            Voltage = 65535, //DEC=-1 HEX=0xffff
            DefaultOutputState = 65534, //DEC=-2 HEX=0xfffe
            HoldLastState = 0,
            Enable = 1,
            WarmupCapTime = 2,
            ActiveCurrentTime = 3,
        }

        /// <summary>
        /// Filled with every HBridgeOffset key in the constructor; null means unset.
        /// </summary>
        private Dictionary<HBridgeOffset, ushort?> _HBridgeParameters;
        /// <summary>
        /// The last snapped voltage, which the HBridgeVoltageSetting setter uses to tell switching
        /// on from switching off. ClearHBridge resets it to Off_Voltage, and SetConfigurationData
        /// takes it from the loaded Voltage register.
        /// </summary>
        private int _prevBridgeOutputVoltage;

        public bool HBridgeHoldLastState
        {
            // Unset reads as false.
            get { return _HBridgeParameters[HBridgeOffset.HoldLastState] == 0x0001; }
            set
            {
                if (value)
                {
                    _HBridgeParameters[HBridgeOffset.HoldLastState] = 0x0001;
                }
                else
                {
                    _HBridgeParameters[HBridgeOffset.HoldLastState] = 0x0000;
                }
                OnPropertyChanged("HBridgeHoldLastState");
            }
        }

        public bool HBridgeDefaultOutput
        {
            // Unset reads as false.
            get { return _HBridgeParameters[HBridgeOffset.DefaultOutputState] == 0x0001; }
            set
            {
                if (value)
                {
                    _HBridgeParameters[HBridgeOffset.DefaultOutputState] = 0x0001;
                }
                else
                {
                    _HBridgeParameters[HBridgeOffset.DefaultOutputState] = 0x0000;
                }
                OnPropertyChanged("HBridgeDefaultOutput");
            }
        }

        public int HBridgeVoltageSetting
        {
            get
            {
                // Unset reads as Off_Voltage. Otherwise the register word is converted with
                // UshortVoltage in non-DXM100x1 mode; the ?? fallback is not reached because null
                // was just excluded.
                int voltVal = MHBoostValues.Off_Voltage;
                if (_HBridgeParameters[HBridgeOffset.Voltage] != null)
                {
                    voltVal = MHBoostValues.UshortVoltage(_HBridgeParameters[HBridgeOffset.Voltage] ?? MHBoostValues.Off_RegisterValue, false);
                }
                return voltVal;
            }
            set
            {
                // Snaps across the gap between off and on. If the last snapped value was
                // Off_Voltage, any higher request becomes First_On. If the output is on, any
                // request below First_On becomes Off_Voltage. Other requests pass through
                // unchanged and leave _prevBridgeOutputVoltage as it was. Trace: off then a higher
                // value gives First_On, a larger value after that passes, and anything below
                // First_On then gives off.
                if (value > _prevBridgeOutputVoltage && _prevBridgeOutputVoltage == MHBoostValues.Off_Voltage)
                {
                    value = MHBoostValues.First_On;
                    _prevBridgeOutputVoltage = value;
                }
                else if (value < MHBoostValues.First_On && _prevBridgeOutputVoltage != MHBoostValues.Off_Voltage)
                {
                    value = MHBoostValues.Off_Voltage;
                    _prevBridgeOutputVoltage = value;
                }

                // Converted to a register word in non-DXM100x1 mode, the same mode the getter
                // uses.
                _HBridgeParameters[HBridgeOffset.Voltage] = MHBoostValues.VoltageToUshort(value, false);
                OnPropertyChanged("HBridgeVoltageSetting");
            }
        }

        public bool HBridgeEnabled
        {
            // Unset reads as false.
            get { return _HBridgeParameters[HBridgeOffset.Enable] == 0x0001; }
            set
            {
                _HBridgeParameters[HBridgeOffset.Enable] = (ushort)(value ? 1 : 0);
                OnPropertyChanged("HBridgeEnabled");
            }
        }

        public TimeSpan HBridgeWarmupCapTime
        {
            // Read as a 32-bit time field whose first word is fixed at zero and whose second word
            // is the single WarmupCapTime register, scaled by TimeSlice. A null register is passed
            // through to the utility as is.
            get { return MultihopUtilities.MH32BitFieldToTimeSpan(0x0000, _HBridgeParameters[HBridgeOffset.WarmupCapTime], TimeSlice); }
            set
            {
                ushort? lo = 0x0000;
                ushort? hi = 0x0000;

                // Converts with the same zero first word and the current register; only the hi
                // output is kept and lo is discarded, because the field has just one register.
                MultihopUtilities.TimeSpanToUshorts(value, TimeSlice, 0x0000, _HBridgeParameters[HBridgeOffset.WarmupCapTime], out lo, out hi);

                _HBridgeParameters[HBridgeOffset.WarmupCapTime] = hi;

                OnPropertyChanged("HBridgeWarmupCapTime");
            }
        }

        public TimeSpan HBridgeActiveCurrentTime
        {
            // Same layout as HBridgeWarmupCapTime: zero first word, and the ActiveCurrentTime
            // register as the second word.
            get { return MultihopUtilities.MH32BitFieldToTimeSpan(0x0000, _HBridgeParameters[HBridgeOffset.ActiveCurrentTime], TimeSlice); }
            set
            {
                ushort? lo = 0x0000;
                ushort? hi = 0x0000;

                // Only the hi output is stored, matching the single register the getter reads.
                MultihopUtilities.TimeSpanToUshorts(value, TimeSlice, 0x0000, _HBridgeParameters[HBridgeOffset.ActiveCurrentTime], out lo, out hi);
                _HBridgeParameters[HBridgeOffset.ActiveCurrentTime] = hi;

                OnPropertyChanged("HBridgeActiveCurrentTime");
            }
        }


        /// <summary>
        /// Nulls every H-bridge key, and after notifying resets _prevBridgeOutputVoltage to
        /// Off_Voltage, so the next increase in voltage snaps to First_On.
        /// </summary>
        protected void ClearHBridge()
        {
            foreach (HBridgeOffset off in Enum.GetValues(typeof(HBridgeOffset)))
            {
                _HBridgeParameters[off] = null;
            }

            FireAllHBridgeProps();

            _prevBridgeOutputVoltage = MHBoostValues.Off_Voltage;
        }

        protected void FireAllHBridgeProps()
        {
            OnPropertyChanged("HBridgeEnabled");
            OnPropertyChanged("HBridgeWarmupCapTime");
            OnPropertyChanged("HBridgeActiveCurrentTime");
            OnPropertyChanged("HBridgeVoltageSetting");
            OnPropertyChanged("HBridgeHoldLastState");
            OnPropertyChanged("HBridgeDefaultOutput");
        }
        #endregion //H-BRIDGE PROPS

        #region STATIC

        /// <summary>
        /// Shared by all outputs. IsDXM100x1 dereferences it without a null check, so it must be
        /// assigned before the switch-power voltage is read or written.
        /// </summary>
        public static DX80MultiHopRadio OutputOwner { get; set; }
        /// <summary>
        /// Start register of each output's type-specific block, with outputs of a family spaced 20
        /// registers apart. Discrete outputs and relays share addresses, as do AnalogOutN and
        /// DACOutN, and output 16 of each sits at 3680, below output 1 at 3700. None maps to 0, but
        /// no family flag is true for None, so that entry is never used as a base.
        /// </summary>
        private static Dictionary<OutputType, ushort> _TypeToRegisterStart = new Dictionary<OutputType, ushort>()
        {
            //switch power
            { OutputType.None, 0 },
            { OutputType.SwitchPower1, 3600 },
            { OutputType.SwitchPower2, 3620 },
            { OutputType.SwitchPower3, 3640 },
            { OutputType.SwitchPower4, 3660 },
            //hbridge
            { OutputType.HBridge1, 3603 },
            { OutputType.HBridge2, 3623 },
            { OutputType.HBridge3, 3643 },
            { OutputType.HBridge4, 3663 },
            //discrete
            { OutputType.DiscreteOut1, 3700 },
            { OutputType.DiscreteOut2, 3720 },
            { OutputType.DiscreteOut3, 3740 },
            { OutputType.DiscreteOut4, 3760 },
            { OutputType.DiscreteOut5, 3780 },
            { OutputType.DiscreteOut6, 3800 },
            { OutputType.DiscreteOut7, 3820 },
            { OutputType.DiscreteOut8, 3840 },
            { OutputType.DiscreteOut9, 3860 },
            { OutputType.DiscreteOut10, 3880 },
            { OutputType.DiscreteOut11, 3900 },
            { OutputType.DiscreteOut12, 3920 },
            { OutputType.DiscreteOut13, 3940 },
            { OutputType.DiscreteOut14, 3960 },
            { OutputType.DiscreteOut15, 3980 },
            { OutputType.DiscreteOut16, 3680 },
            //analog
            { OutputType.AnalogOut1, 4000 },
            { OutputType.AnalogOut2, 4020 },
            { OutputType.AnalogOut3, 4040 },
            { OutputType.AnalogOut4, 4060 },
            //DAC
            { OutputType.DACOut1, 4000 },
            { OutputType.DACOut2, 4020 },
            { OutputType.DACOut3, 4040 },
            { OutputType.DACOut4, 4060 },
            //relay
            { OutputType.Relay1, 3700 },
            { OutputType.Relay2, 3720 },
            { OutputType.Relay3, 3740 },
            { OutputType.Relay4, 3760 },
            { OutputType.Relay5, 3780 },
            { OutputType.Relay6, 3800 },
            { OutputType.Relay7, 3820 },
            { OutputType.Relay8, 3840 },
            { OutputType.Relay9, 3860 },
            { OutputType.Relay10, 3880 },
            { OutputType.Relay11, 3900 },
            { OutputType.Relay12, 3920 },
            { OutputType.Relay13, 3940 },
            { OutputType.Relay14, 3960 },
            { OutputType.Relay15, 3980 },
            { OutputType.Relay16, 3680 },
        };

        /// <summary>
        /// Signed offsets that replace the enum value as the address offset for the two H-bridge
        /// registers below the start.
        /// </summary>
        private static Dictionary<HBridgeOffset, int> _HBridgeSpecialOffsets
        {
            get; set;
        }
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Both commands are built for this output in the constructor; the private setters keep
        /// them fixed afterwards.
        /// </summary>
        public ICommand GetIOPointCommand { get; private set; }
        public ICommand SendIOPointCommand { get; private set; }

        /// <summary>
        /// Fills _HBridgeSpecialOffsets before any instance exists. The signed offsets are added to
        /// the ushort start in int arithmetic and then cast back to ushort.
        /// </summary>
        static MHOutput()
        {
            _HBridgeSpecialOffsets = new Dictionary<HBridgeOffset, int>()
            {
                {HBridgeOffset.DefaultOutputState, -1 },
                {HBridgeOffset.Voltage, -2 },
            };
        }

        /// <summary>
        /// Adds every enum key with a null value to each dictionary before Clear runs, because
        /// Clear and the getters index the dictionaries directly and would throw
        /// KeyNotFoundException on a missing key.
        /// </summary>
        public MHOutput()
        {
            // The two commands differ only in the boolean passed with this output.
            GetIOPointCommand = new AsyncReadWriteMHIOPointCommand(this, true);
            SendIOPointCommand = new AsyncReadWriteMHIOPointCommand(this, false);

            _HBridgeParameters = new Dictionary<HBridgeOffset, ushort?>();
            foreach (HBridgeOffset off in Enum.GetValues(typeof(HBridgeOffset)))
            {
                _HBridgeParameters.Add(off, null);
            }

            _SwitchPowerParameters = new Dictionary<SwitchPowerOffset, ushort?>();
            foreach (SwitchPowerOffset off in Enum.GetValues(typeof(SwitchPowerOffset)))
            {
                _SwitchPowerParameters.Add(off, null);
            }

            _DiscreteParameters = new Dictionary<DiscreteOffset, ushort?>();
            foreach (DiscreteOffset off in Enum.GetValues(typeof(DiscreteOffset)))
            {
                _DiscreteParameters.Add(off, null);
            }

            _AnalogParameters = new Dictionary<AnalogOffset, ushort?>();
            foreach (AnalogOffset off in Enum.GetValues(typeof(AnalogOffset)))
            {
                _AnalogParameters.Add(off, null);
            }

            _DACParameters = new Dictionary<DACOffset, ushort?>();
            foreach (DACOffset off in Enum.GetValues(typeof(DACOffset)))
            {
                _DACParameters.Add(off, null);
            }

            Clear();
        }

        private int _NumberOfFlashPatterns;
        public int NumberOfFlashPatterns
        {
            get { return _NumberOfFlashPatterns; }
            set
            {
                // Accepts 0 to 12. Values outside that range are dropped, but PropertyChanged is
                // still raised, so a binding re-reads and shows the unchanged value.
                if (value >= 0 && value <= 12)
                {
                    _NumberOfFlashPatterns = value;
                }
                OnPropertyChanged("NumberOfFlashPatterns");
            }
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            // Separate from the Enabled member that GetConfigurationData tests; Clear sets this
            // one to true.
            set { _IsEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        private OutputType _OutType;
        public OutputType OutType
        {
            get
            {
                return _OutType;
            }
            // Raises change for Description and every Is* flag, because those are computed from
            // OutType and store nothing. IsDXM100x1 is not raised, since it depends on the owner.
            set
            {
                _OutType = value;
                OnPropertyChanged("OutType");
                OnPropertyChanged("Description");
                OnPropertyChanged("IsSwitchPower");
                OnPropertyChanged("IsHBridge");
                OnPropertyChanged("IsDigital");
                OnPropertyChanged("IsAnalog");
                OnPropertyChanged("IsDAC");
                OnPropertyChanged("IsRelay");
            }
        }

        public string Description
        {
            get
            {
                Type type = typeof(OutputType);
                // Reads the DescriptionAttribute on the enum member named by OutType.ToString().
                // Every named member carries one, but a numeric value with no member would give an
                // empty GetMember array and the index would throw.
                string desc = ((DescriptionAttribute)type.GetMember(OutType.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description;

                // A blank description falls back to Output.
                if (string.IsNullOrWhiteSpace(desc))
                {
                    desc = "Output";
                }

                return desc;
            }
        }

        /// <summary>
        /// Only FireAllDigitalProps also raises DigitalHasSelectableOutput, because its value
        /// depends on the shared owner rather than on this instance.
        /// </summary>
        public void FireDisplayProps()
        {
            OnPropertyChanged("DigitalHasSelectableOutput");
        }

        /// <summary>
        /// Values are implicit and consecutive from None = 0, so inserting a member shifts the
        /// numeric value of every later member.
        /// </summary>
        public enum OutputType : ushort
        {
            [DescriptionAttribute("Unused")]
            None = 0,
            [DescriptionAttribute("Switch Power Output 1")]
            SwitchPower1,
            [DescriptionAttribute("Switch Power Output 2")]
            SwitchPower2,
            [DescriptionAttribute("Switch Power Output 3")]
            SwitchPower3,
            [DescriptionAttribute("Switch Power Output 4")]
            SwitchPower4,

            [DescriptionAttribute("H-Bridge Output 1")]
            HBridge1,
            [DescriptionAttribute("H-Bridge Output 2")]
            HBridge2,
            [DescriptionAttribute("H-Bridge Output 3")]
            HBridge3,
            [DescriptionAttribute("H-Bridge Output 4")]
            HBridge4,

            [DescriptionAttribute("Discrete Out 1")]
            DiscreteOut1,
            [DescriptionAttribute("Discrete Out 2")]
            DiscreteOut2,
            [DescriptionAttribute("Discrete Out 3")]
            DiscreteOut3,
            [DescriptionAttribute("Discrete Out 4")]
            DiscreteOut4,
            [DescriptionAttribute("Discrete Out 5")]
            DiscreteOut5,
            [DescriptionAttribute("Discrete Out 6")]
            DiscreteOut6,
            [DescriptionAttribute("Discrete Out 7")]
            DiscreteOut7,
            [DescriptionAttribute("Discrete Out 8")]
            DiscreteOut8,
            [DescriptionAttribute("Discrete Out 9")]
            DiscreteOut9,
            [DescriptionAttribute("Discrete Out 10")]
            DiscreteOut10,
            [DescriptionAttribute("Discrete Out 11")]
            DiscreteOut11,
            [DescriptionAttribute("Discrete Out 12")]
            DiscreteOut12,
            [DescriptionAttribute("Discrete Out 13")]
            DiscreteOut13,
            [DescriptionAttribute("Discrete Out 14")]
            DiscreteOut14,
            [DescriptionAttribute("Discrete Out 15")]
            DiscreteOut15,
            [DescriptionAttribute("Discrete Out 16")]
            DiscreteOut16,

            [DescriptionAttribute("Analog Out 1")]
            AnalogOut1,
            [DescriptionAttribute("Analog Out 2")]
            AnalogOut2,
            [DescriptionAttribute("Analog Out 3")]
            AnalogOut3,
            [DescriptionAttribute("Analog Out 4")]
            AnalogOut4,

            [DescriptionAttribute("Universal Out 1")]
            DACOut1,
            [DescriptionAttribute("Universal Out 2")]
            DACOut2,
            [DescriptionAttribute("Universal Out 3")]
            DACOut3,
            [DescriptionAttribute("Universal Out 4")]
            DACOut4,

            [DescriptionAttribute("Relay 1")]
            Relay1,
            [DescriptionAttribute("Relay 2")]
            Relay2,
            [DescriptionAttribute("Relay 3")]
            Relay3,
            [DescriptionAttribute("Relay 4")]
            Relay4,
            [DescriptionAttribute("Relay 5")]
            Relay5,
            [DescriptionAttribute("Relay 6")]
            Relay6,
            [DescriptionAttribute("Relay 7")]
            Relay7,
            [DescriptionAttribute("Relay 8")]
            Relay8,
            [DescriptionAttribute("Relay 9")]
            Relay9,
            [DescriptionAttribute("Relay 10")]
            Relay10,
            [DescriptionAttribute("Relay 11")]
            Relay11,
            [DescriptionAttribute("Relay 12")]
            Relay12,
            [DescriptionAttribute("Relay 13")]
            Relay13,
            [DescriptionAttribute("Relay 14")]
            Relay14,
            [DescriptionAttribute("Relay 15")]
            Relay15,
            [DescriptionAttribute("Relay 16")]
            Relay16,
        };

        /// <summary>
        /// DiscreteOut1 at 3700 puts DefaultOutput at 3701, HoldLastSTate at 3702, PNPorNPN at 3704
        /// and InvertOutput at 3705; offset 3 is not part of this set.
        /// </summary>
        public enum DiscreteOffset : ushort
        {
            DefaultOutput = 1,
            HoldLastSTate = 2,
            PNPorNPN = 4,
            InvertOutput = 5,
        }

        #endregion

        #region UNSORTED


        /// <summary>
        /// Nulls every family dictionary, returns OutType to None and sets IsEnabled to true.
        /// Afterwards GetConfigurationData emits no family registers, because every family value is
        /// null and no family flag holds for None.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            ClearSwitchPower();
            ClearHBridge();
            ClearDigital();
            ClearAnalog();
            ClearRelay();
            ClearDAC();

            OutType = OutputType.None;
            IsEnabled = true;

            FireAllBaseProps();
        }

        public Dictionary<ushort, ushort> GetConfigurationData()
        {
            Dictionary<ushort, ushort> configData = new Dictionary<ushort, ushort>();
            // Base block address: for example, IONumber 3 gives 2000 + 150 = 2150, and each
            // OutputOffset value is added to that.
            ushort addressPos = (ushort)((this.IONumber * 50) + 2000);

            ushort? value = null;
            foreach (OutputOffset off in Enum.GetValues(typeof(OutputOffset)))
            {
                value = _BaseOffset[off];
                if (value != null)
                {
                    // Dictionary.Add throws if two computed addresses coincide, so the base and
                    // family blocks must not overlap.
                    configData.Add((ushort)(addressPos + (ushort)off), value ?? 0);
                }
            }

            // When Enabled is false, only the base block is exported.
            if (Enabled == true)
            {
                if (IsSwitchPower == true)
                {
                    // Only values already set or loaded (non-null) are written.
                    addressPos = _TypeToRegisterStart[_OutType];
                    foreach (SwitchPowerOffset off in Enum.GetValues(typeof(SwitchPowerOffset)))
                    {
                        value = _SwitchPowerParameters[off];
                        if (value != null)
                        {
                            configData.Add((ushort)(addressPos + (ushort)off), value ?? 0);
                        }
                    }
                }

                if (IsHBridge == true)
                {
                    addressPos = _TypeToRegisterStart[_OutType];
                    foreach (HBridgeOffset off in Enum.GetValues(typeof(HBridgeOffset)))
                    {
                        value = _HBridgeParameters[off];
                        if (value != null)
                        {
                            // Normal H-bridge offsets are added directly; Voltage and
                            // DefaultOutputState use their signed special offsets instead, which
                            // for HBridge1 give 3601 and 3602.
                            if (_HBridgeSpecialOffsets.ContainsKey(off) == false)
                            {
                                configData.Add((ushort)(addressPos + (ushort)off), value ?? 0);
                            }
                            else
                            {
                                configData.Add((ushort)(addressPos + _HBridgeSpecialOffsets[off]), value ?? 0);
                            }
                        }
                    }
                }

                // Relays also satisfy IsDigital, so the OR still runs this block only once per
                // output.
                if (IsDigital == true || IsRelay == true)
                {
                    addressPos = _TypeToRegisterStart[_OutType];
                    foreach (DiscreteOffset off in Enum.GetValues(typeof(DiscreteOffset)))
                    {
                        value = _DiscreteParameters[off];
                        if (value != null)
                        {
                            configData.Add((ushort)(addressPos + (ushort)off), value ?? 0);
                        }
                    }
                }

                // A DAC output is also IsAnalog, so the next block adds its analog registers at
                // the same start, next to the DAC register at offset 8.
                if (IsDAC == true)
                {
                    addressPos = _TypeToRegisterStart[_OutType];
                    foreach (DACOffset off in Enum.GetValues(typeof(DACOffset)))
                    {
                        value = _DACParameters[off];
                        if (value != null)
                        {
                            configData.Add((ushort)(addressPos + (ushort)off), value ?? 0);
                        }
                    }
                }

                if (IsAnalog == true)
                {
                    addressPos = _TypeToRegisterStart[_OutType];
                    foreach (AnalogOffset off in Enum.GetValues(typeof(AnalogOffset)))
                    {
                        value = _AnalogParameters[off];
                        if (value != null)
                        {
                            configData.Add((ushort)(addressPos + (ushort)off), value ?? 0);
                        }
                    }
                }
            }

            return configData;
        }

        /// <summary>
        /// Lists the addresses to fetch whether or not values are set and whatever Enabled is, in
        /// the order base, switch power, H-bridge, analog, DAC, discrete.
        /// </summary>
        public List<ushort> RegistersToRead()
        {
            List<ushort> registers = new List<ushort>();

            ushort addressPos = (ushort)((this.IONumber * 50) + 2000);

            foreach (OutputOffset off in Enum.GetValues(typeof(OutputOffset)))
            {
                registers.Add((ushort)(addressPos + (ushort)off));
            }

            if (IsSwitchPower == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (SwitchPowerOffset off in Enum.GetValues(typeof(SwitchPowerOffset)))
                {
                    registers.Add((ushort)(addressPos + (ushort)off));
                }
            }

            if (IsHBridge == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (HBridgeOffset off in Enum.GetValues(typeof(HBridgeOffset)))
                {
                    // The ushort cast wraps the large H-bridge offsets. For HBridge1, 3603 + 65535
                    // becomes 3602 and 3603 + 65534 becomes 3601, so both registers below the
                    // start are requested along with 3603 to 3606.
                    registers.Add((ushort)(addressPos + (ushort)off));
                }
            }

            // DAC outputs pass this check as well, so they request both the analog offsets and the
            // DAC offset.
            if (IsAnalog == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (AnalogOffset off in Enum.GetValues(typeof(AnalogOffset)))
                {
                    registers.Add((ushort)(addressPos + (ushort)off));
                }
            }

            if (IsDAC == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (DACOffset off in Enum.GetValues(typeof(DACOffset)))
                {
                    registers.Add((ushort)(addressPos + (ushort)off));
                }
            }

            // Relays pass IsDigital, so their discrete registers are requested.
            if (IsDigital == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (DiscreteOffset off in Enum.GetValues(typeof(DiscreteOffset)))
                {
                    registers.Add((ushort)(addressPos + (ushort)off));
                }
            }

            return registers;
        }

        /// <summary>
        /// Copies values only for addresses present in configData and leaves every other field as
        /// it was, so a partial map updates just those registers. A key that is present with a null
        /// value clears that field. OutType must already be set, because it decides which family
        /// blocks are read.
        /// </summary>
        public void SetConfigurationData(Dictionary<ushort, ushort?> configData)
        {
            ushort addressPos = (ushort)((this.IONumber * 50) + 2000);

            ushort regToRead = 0;
            foreach (OutputOffset off in Enum.GetValues(typeof(OutputOffset)))
            {
                regToRead = (ushort)(addressPos + (ushort)off);
                if (_BaseOffset.ContainsKey(off) && configData.ContainsKey(regToRead))
                {
                    _BaseOffset[off] = configData[regToRead];
                }
            }

            // Notifies after the whole base block is loaded, rather than once per register.
            FireAllBaseProps();

            if (IsSwitchPower == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (SwitchPowerOffset off in Enum.GetValues(typeof(SwitchPowerOffset)))
                {
                    regToRead = (ushort)(addressPos + (ushort)off);
                    if (_SwitchPowerParameters.ContainsKey(off) && configData.ContainsKey(regToRead))
                    {
                        _SwitchPowerParameters[off] = configData[regToRead];
                        if (off == SwitchPowerOffset.ContinuousVoltageSetting)
                        {
                            // Remembering the loaded voltage keeps the setter's on/off snapping
                            // relative to the device value instead of the cleared state; a null
                            // register converts as Off_RegisterValue.
                            _prevSwitchPowerValueInvolts = MHBoostValues.UshortVoltage(configData[regToRead] ?? MHBoostValues.Off_RegisterValue, false);
                        }
                    }
                }
                FireAllSwitchPowerProps();
            }

            if (IsHBridge == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (HBridgeOffset off in Enum.GetValues(typeof(HBridgeOffset)))
                {
                    // Uses the same special-offset mapping as GetConfigurationData, so values read
                    // back land in the same fields they are exported from.
                    if (_HBridgeSpecialOffsets.ContainsKey(off) == false)
                    {
                        regToRead = (ushort)(addressPos + (ushort)off);
                    }
                    else
                    {
                        regToRead = (ushort)(addressPos + _HBridgeSpecialOffsets[off]);
                    }

                    if (_HBridgeParameters.ContainsKey(off) && configData.ContainsKey(regToRead))
                    {
                        _HBridgeParameters[off] = configData[regToRead];
                        if (off == HBridgeOffset.Voltage)
                        {
                            // Seeds _prevBridgeOutputVoltage from the loaded word, so the next
                            // setter call snaps relative to the device state.
                            _prevBridgeOutputVoltage = MHBoostValues.UshortVoltage(configData[regToRead] ?? MHBoostValues.Off_RegisterValue, false);
                        }
                    }
                }

                FireAllHBridgeProps();
            }

            // Relay outputs pass IsDigital and load their discrete settings here.
            if (IsDigital == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (DiscreteOffset off in Enum.GetValues(typeof(DiscreteOffset)))
                {
                    regToRead = (ushort)(addressPos + (ushort)off);
                    if (_DiscreteParameters.ContainsKey(off) && configData.ContainsKey(regToRead))
                    {
                        _DiscreteParameters[off] = configData[regToRead];
                    }
                }
                FireAllDigitalProps();
            }

            // DAC outputs load their analog registers here and their DAC register in the next
            // block.
            if (IsAnalog == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (AnalogOffset off in Enum.GetValues(typeof(AnalogOffset)))
                {
                    regToRead = (ushort)(addressPos + (ushort)off);
                    if (_AnalogParameters.ContainsKey(off) && configData.ContainsKey(regToRead))
                    {
                        _AnalogParameters[off] = configData[regToRead];
                    }
                }
                FireAllAnalogProps();
            }

            if (IsDAC == true)
            {
                addressPos = _TypeToRegisterStart[_OutType];
                foreach (DACOffset off in Enum.GetValues(typeof(DACOffset)))
                {
                    regToRead = (ushort)(addressPos + (ushort)off);
                    if (_DACParameters.ContainsKey(off) && configData.ContainsKey(regToRead))
                    {
                        _DACParameters[off] = configData[regToRead];
                    }
                }
                FireAllDACProps();
            }
        }

        #endregion //UNSORTED

        #region SWITCH POWER PROPS

        /// <summary>
        /// Throws NullReferenceException when OutputOwner is null; otherwise compares the owner's
        /// RadioType string with the DXM100x1 enum name.
        /// </summary>
        public bool IsDXM100x1
        {
            get
            {
                return (OutputOwner.RadioType == DX80MultiHopRadio.MHRadioType.DXM100x1.ToString());
            }
        }

        public bool IsSwitchPower
        {
            get
            {
                // Reads the backing field directly; the result is equivalent to testing OutType.
                return (_OutType == OutputType.SwitchPower1
                    || _OutType == OutputType.SwitchPower2
                    || _OutType == OutputType.SwitchPower3
                    || _OutType == OutputType.SwitchPower4);
            }
        }

        private SwitchPowerEnable _SwitchPower;
        public SwitchPowerEnable SwitchPower
        {
            get { return _SwitchPower; }
            set
            {
                // Zero is ignored. Otherwise the first SwitchPowerEnable value in Enum.GetValues
                // order whose bits are all set in the input is stored, so a combined value keeps
                // just one member. If none match, nothing changes and no event fires.
                if (value != 0x0000)
                {
                    foreach (SwitchPowerEnable val in Enum.GetValues(typeof(SwitchPowerEnable)))
                    {
                        if (value.HasFlag(val))
                        {
                            _SwitchPower = val;
                            OnPropertyChanged("SwitchPower");
                            OnPropertyChanged("Description");
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SwitchPower1 at 3600 puts ContinuousVoltageSetting at 3601, DefaultOutputState at 3602
        /// and HoldLastState at 3603, the same addresses that HBridge1 uses for Voltage,
        /// DefaultOutputState and HoldLastState.
        /// </summary>
        public enum SwitchPowerOffset : ushort
        {
            ContinuousVoltageSetting = 1,
            DefaultOutputState = 2,
            HoldLastState = 3,
        }

        /// <summary>
        /// Filled with every SwitchPowerOffset key in the constructor; null means unset.
        /// </summary>
        private Dictionary<SwitchPowerOffset, ushort?> _SwitchPowerParameters;

        public bool SwitchPowerHoldLastState
        {
            // Unset reads as false.
            get { return _SwitchPowerParameters[SwitchPowerOffset.HoldLastState] == 0x0001; }
            set
            {
                if (value)
                {
                    _SwitchPowerParameters[SwitchPowerOffset.HoldLastState] = 0x0001;
                }
                else
                {
                    _SwitchPowerParameters[SwitchPowerOffset.HoldLastState] = 0x0000;
                }
                OnPropertyChanged("SwitchPowerHoldLastState");
            }
        }

        public bool SwitchPowerDefaultOutput
        {
            // Unset reads as false.
            get { return _SwitchPowerParameters[SwitchPowerOffset.DefaultOutputState] == 0x0001; }
            set
            {
                if (value)
                {
                    _SwitchPowerParameters[SwitchPowerOffset.DefaultOutputState] = 0x0001;
                }
                else
                {
                    _SwitchPowerParameters[SwitchPowerOffset.DefaultOutputState] = 0x0000;
                }
                OnPropertyChanged("SwitchPowerDefaultOutput");
            }
        }

        public int SwitchPowerContinuousVoltageSetting
        {
            get
            {
                int voltVal = MHBoostValues.Off_Voltage;
                // On radios other than DXM100x1, unset reads as Off_Voltage. On DXM100x1, null is
                // treated as register word 0 and converted in DXM100x1 mode.
                if (IsDXM100x1 == false)
                {
                    if (_SwitchPowerParameters[SwitchPowerOffset.ContinuousVoltageSetting] != null)
                    {
                        voltVal = MHBoostValues.UshortVoltage(_SwitchPowerParameters[SwitchPowerOffset.ContinuousVoltageSetting] ?? MHBoostValues.Off_RegisterValue, false);
                    }
                }
                else
                {
                    voltVal = _SwitchPowerParameters[SwitchPowerOffset.ContinuousVoltageSetting] ?? 0;
                    voltVal = MHBoostValues.UshortVoltage((ushort)voltVal, IsDXM100x1);
                }
                return voltVal;
            }
            set
            {
                if (IsDXM100x1 == false)
                {
                    // Same snapping as HBridgeVoltageSetting: from Off_Voltage, any increase
                    // becomes First_On; while on, any value below First_On becomes Off_Voltage;
                    // other values pass through without updating the previous value.
                    if (value > _prevSwitchPowerValueInvolts
                        && _prevSwitchPowerValueInvolts == MHBoostValues.Off_Voltage)
                    {
                        value = MHBoostValues.First_On;
                        _prevSwitchPowerValueInvolts = value;
                    }
                    else if (value < MHBoostValues.First_On
                        && _prevSwitchPowerValueInvolts != MHBoostValues.Off_Voltage)
                    {
                        value = MHBoostValues.Off_Voltage;
                        _prevSwitchPowerValueInvolts = value;
                    }

                }
                else //special madness for DXM100x1
                {
                    // On DXM100x1 the value toggles between two levels. An increase from
                    // Off_Voltage or DXM100x1_FirstOn jumps to DXM100x1_Max_Voltage. An increase
                    // from any other previous value, and every non-increase, gives
                    // DXM100x1_FirstOn. The result always becomes the new previous value.
                    if (value > _prevSwitchPowerValueInvolts)
                    {
                        if (_prevSwitchPowerValueInvolts == MHBoostValues.Off_Voltage
                            || _prevSwitchPowerValueInvolts == MHBoostValues.DXM100x1_FirstOn)
                        {
                            value = MHBoostValues.DXM100x1_Max_Voltage;
                        }
                        else
                        {
                            value = MHBoostValues.DXM100x1_FirstOn;
                        }
                    }
                    else
                    {
                        value = MHBoostValues.DXM100x1_FirstOn;
                    }
                    _prevSwitchPowerValueInvolts = value;
                }

                // Converted to a register word in the mode matching the owner's radio type, the
                // same mode the getter uses for DXM100x1.
                _SwitchPowerParameters[SwitchPowerOffset.ContinuousVoltageSetting] = MHBoostValues.VoltageToUshort(value, IsDXM100x1);
                OnPropertyChanged("SwitchPowerContinuousVoltageSetting");
            }
        }

        /// <summary>
        /// Clears the selected SwitchPower, nulls every voltage and state key, and resets the
        /// previous voltage to Off_Voltage, so the next increase snaps to the first on-level.
        /// </summary>
        protected void ClearSwitchPower()
        {
            _SwitchPower = 0;
            foreach (SwitchPowerOffset off in Enum.GetValues(typeof(SwitchPowerOffset)))
            {
                _SwitchPowerParameters[off] = null;
            }

            _prevSwitchPowerValueInvolts = MHBoostValues.Off_Voltage;

            FireAllSwitchPowerProps();
        }

        protected void FireAllSwitchPowerProps()
        {
            OnPropertyChanged("SwitchPower");
            OnPropertyChanged("SwitchPowerHoldLastState");
            OnPropertyChanged("SwitchPowerContinuousVoltageSetting");
            OnPropertyChanged("SwitchPowerDefaultOutput");
        }

        /// <summary>
        /// The last snapped switch-power voltage. ClearSwitchPower resets it, and
        /// SetConfigurationData loads it from the ContinuousVoltageSetting register.
        /// </summary>
        private int _prevSwitchPowerValueInvolts;
        #endregion //SWITCH POWER PROPS
    }
}
