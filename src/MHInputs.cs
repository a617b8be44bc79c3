/*
 * Holds the configuration of one radio input and one output as nullable 16-bit register values
 * keyed by enum offsets. Typed properties convert these to and from booleans, TimeSpans, voltages
 * and a flash index, and raise PropertyChanged so bound views refresh. A null register reads as
 * zero, false or None. Input timing values are scaled by the TimeSlice, so changing it re-notifies
 * Warmup and SampleRate. The boost voltage and warmup setters keep the last accepted value to
 * choose which way to step, and Clear nulls every register before re-raising notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using static MultihopConfigurationTool.DX80MultiHopRadio;
namespace MultihopConfigurationTool
{
    #region MHInputBase
    /// <summary>
    /// Input configuration: base I/O registers in _BaseIOSettings and switch-power registers in
    /// _SwitchPowerParameters, both filled with every enum key at construction.
    /// </summary>
    public class MHInputBase : INotifyPropertyChanged
    {
        #region Enums
        /// <summary>
        /// Keys of _BaseIOSettings. The constructor adds one null entry per member, so indexing
        /// with any member never throws a missing-key error.
        /// </summary>
        public enum InputOffset : ushort
        {
            Enable = 1,
            SampleHighWord = 2,
            SampleLowWord = 3,
            InputOutOfSyncEnable = 8,
            DisableInputLogicenable = 9,

        }
        /// <summary>
        /// Only Enable is numbered explicitly; the rest follow as 2, 3 and 4.
        /// </summary>
        public enum InputSwitchPowerOffset : ushort
        {
            Enable = 1,
            Warmup,
            Voltage, 
            ExtendedInputRead
        }
        #endregion
        #region Member Data / Constructors
        protected TimeSlice _TimeSlice;
        protected Dictionary<InputOffset, ushort?> _BaseIOSettings;
        protected Dictionary<InputSwitchPowerOffset, ushort?> _SwitchPowerParameters;
        /// <summary>
        /// Last accepted boost voltage, used by the BoostPowerSetting setter to tell switching on
        /// from switching off. It holds the int default until ClearSwitchPower sets it to
        /// MHBoostValues.Off_Voltage.
        /// </summary>
        protected int _prevSwitchPowerValueInvolts;
        /// <summary>
        /// Last accepted warmup in milliseconds, kept as a multiple of the TimeSlice in force when
        /// it was set; it decides whether an off-slice entry rounds up or down.
        /// </summary>
        private int _prevWarmup;

        /// <summary>
        /// Every register starts as null, meaning not yet loaded. _TimeSlice is left at its default
        /// until Clear or the TimeSlice setter runs.
        /// </summary>
        public MHInputBase()
        {
            _BaseIOSettings = new Dictionary<InputOffset, ushort?>();
            foreach (var x in Enum.GetValues(typeof(InputOffset)))
            {
                _BaseIOSettings.Add((InputOffset)x, null);
            }
            _SwitchPowerParameters = new Dictionary<InputSwitchPowerOffset, ushort?>();
            foreach (var x in Enum.GetValues(typeof(InputSwitchPowerOffset)))
            {
                _SwitchPowerParameters.Add((InputSwitchPowerOffset)x, null);
            }

        }
        #endregion
        #region Properties
        /// <summary>
        /// Static, so one owner radio is shared by every input. IsDXM100x1 dereferences it, so it
        /// must be assigned before BoostPowerSetting is read or written.
        /// </summary>
        public static DX80MultiHopRadio InputOwner { get; set; }
        public int IONumber { get; set; }
        public bool Enabled
        {
            get
            {
                // Only a stored 1 reads as enabled; null, 0 and any other value read as false.
                return (_BaseIOSettings[InputOffset.Enable] ?? 0) == 1;
            }
            set
            {
                _BaseIOSettings[InputOffset.Enable] = (ushort)(value ? 1 : 0);
                OnPropertyChanged();
            }
        }
        public TimeSpan SampleRate
        {
            get
            {
                // The sample period is split across two registers and is interpreted in units of
                // the current TimeSlice.
                return MultihopUtilities.MH32BitFieldToTimeSpan( _BaseIOSettings[InputOffset.SampleHighWord], _BaseIOSettings[InputOffset.SampleLowWord], TimeSlice);
            }
            set
            {
                ushort? HighWord = 0;
                ushort? LowWord = 0;
                // The current stored words are passed in with the new value, and both outputs
                // replace the stored high and low words.
                MultihopUtilities.TimeSpanToUshorts(value, TimeSlice, _BaseIOSettings[InputOffset.SampleHighWord], _BaseIOSettings[InputOffset.SampleLowWord], out HighWord, out LowWord);
                _BaseIOSettings[InputOffset.SampleHighWord] = HighWord;
                _BaseIOSettings[InputOffset.SampleLowWord] = LowWord;
                OnPropertyChanged();
            }
        }
        public bool OutOfSyncEnabled
        {
            get
            {
                return (_BaseIOSettings[InputOffset.InputOutOfSyncEnable] ?? 0) == 1;
            }
            set
            {
                _BaseIOSettings[InputOffset.InputOutOfSyncEnable] = (ushort)(value ? 1 : 0);
                OnPropertyChanged();
            }

        }
        /// <summary>
        /// Warmup and SampleRate are derived from the slice, so they are re-notified along with
        /// TimeSlice itself.
        /// </summary>
        public TimeSlice TimeSlice
        {
            get
            {
                return _TimeSlice;
            }
            set
            {
                _TimeSlice = value;
                OnPropertyChanged();
                OnPropertyChanged("Warmup");
                OnPropertyChanged("SampleRate");
            }
        }
        #endregion
        #region Basic Inputs
        /// <summary>
        /// Order matters: the base registers are nulled and notified, then the TimeSlice setter
        /// re-notifies SampleRate and Warmup, and last ClearSwitchPower resets the boost and warmup
        /// history.
        /// </summary>
        public virtual void Clear()
        {
            IONumber = 0;
            foreach (var x in Enum.GetValues(typeof(InputOffset)))
            {
                _BaseIOSettings[(InputOffset)x] = null;
            }
            FireAllBaseProps();
            TimeSlice = TimeSlice.Fortyms;
            ClearSwitchPower();
        }
        protected void FireAllBaseProps()
        {
            OnPropertyChanged("Enabled");
            OnPropertyChanged("OutOfSyncEnabled");
            OnPropertyChanged("SampleRate");
        }
        #endregion
        #region INotify
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name. Copying the handler first keeps
        /// the null check and the call on the same delegate.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
        #region Boost Power - Valves
        public bool IsDXM100x1
        {
            get
            {
                // Matches the owner's string RadioType against the enum member's name.
                return InputOwner.RadioType == MHRadioType.DXM100x1.ToString();
            }
        }


        public virtual int BoostPowerSetting
        {
            get
            {
                // On radios other than DXM100x1, a null voltage register reads as
                // MHBoostValues.Off_Voltage; on DXM100x1, a null register is converted as 0.
                int rtnVal = MHBoostValues.Off_Voltage;
                if (!IsDXM100x1)
                {
                    if (_SwitchPowerParameters[InputSwitchPowerOffset.Voltage] != null)
                    {
                        rtnVal = MHBoostValues.UshortVoltage(_SwitchPowerParameters[InputSwitchPowerOffset.Voltage] ?? MHBoostValues.Off_RegisterValue, false);

                    }
                }
                else
                {
                    rtnVal = _SwitchPowerParameters[InputSwitchPowerOffset.Voltage] ?? 0;
                    rtnVal = MHBoostValues.UshortVoltage((ushort)rtnVal, IsDXM100x1);

                }
                return rtnVal;
            }
            set
            {
                // On other radios, any rise from Off snaps to First_On whatever was entered, and
                // an entry below First_On while on snaps to Off. Any other entry is stored as
                // entered and leaves the previous value unchanged.
                if (!IsDXM100x1)
                {
                    if ((value > _prevSwitchPowerValueInvolts) && (_prevSwitchPowerValueInvolts == MHBoostValues.Off_Voltage))
                        //switching from off to on
                    {
                        value = MHBoostValues.First_On;
                        _prevSwitchPowerValueInvolts = value;
                    }
                    else
                    {

                        if ((value < MHBoostValues.First_On) && (_prevSwitchPowerValueInvolts != MHBoostValues.Off_Voltage))
                        {
                            value = MHBoostValues.Off_Voltage;
                            _prevSwitchPowerValueInvolts = value;
                        }
                    }
                }
                else
                {
                    // DXM100x1 has two states here. A rise from Off or DXM100x1_FirstOn goes to
                    // DXM100x1_Max_Voltage, and any other entry goes to DXM100x1_FirstOn.
                    if ((value > _prevSwitchPowerValueInvolts) && ((_prevSwitchPowerValueInvolts == MHBoostValues.Off_Voltage) || (_prevSwitchPowerValueInvolts == MHBoostValues.DXM100x1_FirstOn)))
                        //switching from off to on
                    {
                        value = MHBoostValues.DXM100x1_Max_Voltage;
                    }
                    else
                    {
                        value = MHBoostValues.DXM100x1_FirstOn;
                    }
                    _prevSwitchPowerValueInvolts = value;
                }
                // The register encoding depends on the radio type, so the same voltage can be
                // stored differently on DXM100x1.
                _SwitchPowerParameters[InputSwitchPowerOffset.Voltage] = MHBoostValues.VoltageToUshort(value, IsDXM100x1);
                OnPropertyChanged();
            }
        }
        #endregion
        #region Switch Power Functionality

        /// <summary>
        /// A null register reads as SwitchPowerEnable.None; the setter stores the enum's underlying
        /// number.
        /// </summary>
        public virtual SwitchPowerEnable SwitchPowerInUse
        {
            get
            {
                if (_SwitchPowerParameters[InputSwitchPowerOffset.Enable] == null)
                    return SwitchPowerEnable.None;
                return (SwitchPowerEnable)_SwitchPowerParameters[InputSwitchPowerOffset.Enable];
            }
            set
            {
                _SwitchPowerParameters[InputSwitchPowerOffset.Enable] = (ushort)value;
                OnPropertyChanged();
            }
        }

        public virtual TimeSpan Warmup
        {
            get
            {
                // The stored value is a count of time slices; (int)TimeSlice is read as
                // milliseconds. With a 40 ms slice, a stored 5 reads back as 200 ms.
                return new TimeSpan((_SwitchPowerParameters[InputSwitchPowerOffset.Warmup] ?? 0) * (int)TimeSlice * TimeSpan.TicksPerMillisecond);
            }
            set
            {

                // the value of 'value' from the propgrid will always be in non-slice increments, ie. 1 sec, 1 msec, 1 hr, but never 5.2, 100.3, 300.5.  
                // We need to round it up to the nearest increment of TimeSlice so that when TimeSpanToUshorts is called it doesn't cut something off. 

                int IntWarmup;

                // Duration makes a negative span positive, and Truncate drops fractional
                // milliseconds before slice rounding.
                IntWarmup = Convert.ToInt32(Math.Truncate(value.Duration().TotalMilliseconds));
                // An off-slice value goes to the next slice in the direction of travel from the
                // last accepted warmup. With a 40 ms slice and a previous 200 ms, entering 210
                // gives 6 slices (240 ms); from there, entering 230 gives 5 slices (200 ms).
                if ((IntWarmup % (int)TimeSlice) != 0)
                {
                    // here we are going to round the value to the closet value of the next timeslice

                    if (IntWarmup > _prevWarmup) // if you are incrementing, you round up the next time slice
                        IntWarmup += (int)TimeSlice;
                    else
                        IntWarmup -= IntWarmup % (int)TimeSlice;

                }
                // Records the slice-aligned result, so the next entry's rounding direction is
                // judged against an on-slice value.
                _prevWarmup = IntWarmup / (int)TimeSlice * (int)TimeSlice;
                // Integer division converts milliseconds to a slice count and also discards any
                // remainder left by rounding up.
                int temp = IntWarmup / (int)TimeSlice;
                ushort ConvertWarmup = 0;
                // Clamps the slice count to what one 16-bit register can hold, so a very long
                // warmup is stored as 65535 slices.
                if (temp > ushort.MaxValue)
                    ConvertWarmup = ushort.MaxValue;
                else if (temp < 0)
                    ConvertWarmup = 0;
                else
                    ConvertWarmup = Convert.ToUInt16(temp);

                _SwitchPowerParameters[InputSwitchPowerOffset.Warmup] = ConvertWarmup;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null register reads as ExtendedInputRead.None.
        /// </summary>
        public virtual ExtendedInputRead ExtendedInRead
        {
            get
            {
                if (_SwitchPowerParameters[InputSwitchPowerOffset.ExtendedInputRead] == null)
                    return ExtendedInputRead.None;
                return (ExtendedInputRead)_SwitchPowerParameters[InputSwitchPowerOffset.ExtendedInputRead];
            }
            set
            {
                _SwitchPowerParameters[InputSwitchPowerOffset.ExtendedInputRead] = (ushort)value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nulls all switch-power registers and resets both history fields. After this, the next
        /// BoostPowerSetting write that rises is treated as switching on from Off.
        /// </summary>
        protected virtual void ClearSwitchPower()
        {
            foreach (var x in Enum.GetValues(typeof(InputSwitchPowerOffset)))
            {
                _SwitchPowerParameters[(InputSwitchPowerOffset)x] = null;
            }
            _prevSwitchPowerValueInvolts = MHBoostValues.Off_Voltage;
            _prevWarmup = 0;
            FireAllSwitchPowerProps();

        }
        // Must be called when the object is initially populated and when clear is called.
        protected void FireAllSwitchPowerProps()
        {
            OnPropertyChanged("BoostPowerSetting");
            OnPropertyChanged("SwitchPowerInUse");
            OnPropertyChanged("Warmup");
            OnPropertyChanged("ExtendedInRead");
        }
        #endregion
    }
    #endregion
    #region MHOutputBase
    /// <summary>
    /// Output configuration built on the same pattern as inputs: enum-keyed nullable registers, a
    /// zero-based flash index, and no dependency on InputOwner.
    /// </summary>
    public class MHOutputBase : INotifyPropertyChanged
    {
        #region Enums
        /// <summary>
        /// Keys of _BaseOffset, numbered 1 to 4; the constructor adds a null entry for each.
        /// </summary>
        public enum OutputOffset : ushort
        {
            Enable = 1,
            FlashOutputEnable ,
            FlashIndex,
            OutputOutOfSync
        }
        #endregion
        protected Dictionary<OutputOffset,ushort?> _BaseOffset;
        /// <summary>
        /// Unlike the input class, changing this slice notifies only TimeSlice.
        /// </summary>
        private TimeSlice _TimeSlice;
        public MHOutputBase()
        {
            _BaseOffset = new Dictionary<OutputOffset, ushort?>();
            foreach (var x in Enum.GetValues(typeof(OutputOffset)))
            {
                _BaseOffset.Add((OutputOffset)x, null);
            }
        }
        #region Properties
        public int IONumber { get; set; }
        public TimeSlice TimeSlice
        {
            get
            {
                return _TimeSlice;
            }
            set
            {
                _TimeSlice = value;
                OnPropertyChanged();
            }
        }

        public bool OutOfSyncEnabled
        {
            get
            {
                return (_BaseOffset[OutputOffset.OutputOutOfSync] ?? 0) == 1;
            }
            set
            {
                _BaseOffset[OutputOffset.OutputOutOfSync] = (ushort)(value ? 1 : 0);
                OnPropertyChanged();
            }

        }
        public bool Enabled
        {
            get
            {
                return (_BaseOffset[OutputOffset.Enable] ?? 0) == 1;
            }
            set
            {
                _BaseOffset[OutputOffset.Enable] = (ushort)(value ? 1 : 0);
                // Disabling the output also turns flashing off, which in turn resets FlashIndex to
                // 1. Each step raises its own notification.
                if(!value)
                {
                    if(FlashOutputEnabled)
                        FlashOutputEnabled = false;
                }

                OnPropertyChanged();
            }
        }
        public bool FlashOutputEnabled
        {
            get
            {
                return (_BaseOffset[OutputOffset.FlashOutputEnable] ?? 0) == 1;
            }

            set
            {
                _BaseOffset[OutputOffset.FlashOutputEnable] = (ushort)(value ? 1 : 0);
                // Turning flashing off resets the index to 1, which is stored as 0.
                if (!value)
                {
                    if (FlashIndex!=1)
                        FlashIndex = 1;
                }

                OnPropertyChanged();
            }
        }
       
        /// <summary>
        /// Computed differently than everything else.  PropGrid:12,  Bin: 13, Literal from the Doc: 14
        /// </summary>
        public int FlashIndex
        {
            get
            {

                // Stored zero-based and read one-based: a stored 0 or null reads as 1, and a
                // stored 13 reads as 14.
                return ((_BaseOffset[OutputOffset.FlashIndex] ?? 0)+ 1);
            }
            set
            {
                // Values outside 1 to 14 leave the register unchanged, but the change notification
                // is still raised.
                if (value >= 1 && value <= 14)
                    _BaseOffset[OutputOffset.FlashIndex] = (ushort)(value - 1);
                OnPropertyChanged();
            }

        }
        #endregion
        #region MHOutputBase
        /// <summary>
        /// The TimeSlice setter already notifies TimeSlice; FireAllBaseProps raises it again along
        /// with every other base property.
        /// </summary>
        public virtual void Clear()
        {
            foreach (var x in Enum.GetValues(typeof(OutputOffset)))
                _BaseOffset[(OutputOffset)x] = null;
            IONumber = 0;
            TimeSlice = TimeSlice.Fortyms;
            FireAllBaseProps();
        }
        protected virtual void FireAllBaseProps()
        {
            OnPropertyChanged("TimeSlice");
            OnPropertyChanged("FlashIndex");
            OnPropertyChanged("FlashOutputEnabled");
            OnPropertyChanged("Enabled");
            OnPropertyChanged("OutOfSyncEnabled");

        }
        #endregion
        #region INotify
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name. The handler is copied to a local
        /// so an unsubscription between the null check and the call cannot null it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));

            }
        }
        #endregion

    }
    #endregion
}
