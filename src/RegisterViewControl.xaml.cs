/*
 * A WPF user control that shows two grids of registers. One grid is filled by reads and the other
 * holds values to write. Reads run once or on a repeating timer. Reads and writes go through the
 * delegate properties RemoteReadFunction and RemoteWriteFunction, which run on a worker thread via
 * Task.Run; the slave ID, timeout and address mode are copied first on the UI thread, and results
 * come back on the UI thread after await. Each grid is backed by a nested RegisterManager, which
 * spreads up to 40 ModbusRegister rows over two columns and renumbers them when the start register
 * or count changes. One _DisabledElements flag set drives seven bool properties that the XAML can
 * bind for enabling controls, and the read button swaps between one-shot, start-polling and
 * stop-polling commands as the mode changes.
 */
using MultihopConfigurationTool.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MultihopConfigurationTool
{
    /// <summary>
    /// Interaction logic for RegisterViewControl.xaml
    /// </summary>
    public partial class RegisterViewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backs the write grids: its start and count come from the write-side inputs, and
        /// WriteAction sends its values.
        /// </summary>
        private RegisterManager _mbWriteRegs;
        /// <summary>
        /// Backs the read grids: its start and count decide what is requested, and each successful
        /// read overwrites its values.
        /// </summary>
        private RegisterManager _mbReadRegs;
        private bool _isPolling;
        /// <summary>
        /// Stays false until InitializeComponent has returned, so change handlers triggered while
        /// the XAML loads return early.
        /// </summary>
        private bool isInit = false; 

        #region xaml/viewmodel interfaces
        /// <summary>
        /// Ticks on the UI thread; its Tick handler is attached in BeginPolling and detached in
        /// StopPolling.
        /// </summary>
        private DispatcherTimer _pollingTimer;
        /// <summary>
        /// Polling period in whole seconds.
        /// </summary>
        private int _PollingInterval;
        /// <summary>
        /// Set of controls currently disabled; any bit not set here reads as enabled through the
        /// bool properties below.
        /// </summary>
        private ElementsToDisable _DisabledElements;
        /// <summary>
        /// True from the moment a polled read is dispatched until its result has been applied;
        /// ticks arriving meanwhile are skipped, and StopPolling checks it to decide whether to
        /// cancel.
        /// </summary>
        private bool _WaitingOnPolledRead;
        private readonly string _DefaultReadText;
        /// <summary>
        /// Text shown while polling mode is selected but the timer is not yet running.
        /// </summary>
        private readonly string _ReadPollingText;
        /// <summary>
        /// These three commands are swapped into RegisterReadCommand according to the polling
        /// state.
        /// </summary>
        private System.Windows.Input.ICommand _OneShotReadCommand;
        private System.Windows.Input.ICommand _StartPollingCommand;
        private StopPollingCommand _StopPollingCommand;

        /// <summary>
        /// Bound by the read button; the command object itself is replaced, which is how one button
        /// serves three actions.
        /// </summary>
        public static readonly DependencyProperty RegisterReadCommandProperty =
            DependencyProperty.Register("RegisterReadCommand", typeof(ICommand), typeof(RegisterViewControl));

        public ICommand RegisterReadCommand
        {
            get { return (ICommand)(GetValue(RegisterReadCommandProperty)); }
            set { SetValue(RegisterReadCommandProperty, value); }
        }

        public static readonly DependencyProperty ReadButtonTextProperty =
            DependencyProperty.Register("ReadButtonText", typeof(string), typeof(RegisterViewControl), new PropertyMetadata(String.Empty));

        public string ReadButtonText
        {
            get { return (string)(GetValue(ReadButtonTextProperty)); }
            set { SetValue(ReadButtonTextProperty, value); }
        }

        /// <summary>
        /// Set once in the constructor to run WriteAction.
        /// </summary>
        public static readonly DependencyProperty RegisterWriteCommandProperty =
            DependencyProperty.Register("RegisterWriteCommand", typeof(ICommand), typeof(RegisterViewControl));

        public ICommand RegisterWriteCommand
        {
            get { return (ICommand)(GetValue(RegisterWriteCommandProperty)); }
            set { SetValue(RegisterWriteCommandProperty, value); }
        }

        public int PollingInterval
        {
            get { return _PollingInterval; }
            set
            {
                // Values outside 1 to 10800 seconds are ignored, but the change is still raised so
                // a bound input returns to the stored value; for example, setting 20000 leaves the
                // interval unchanged.
                if (value >= 1 && value <= 180 * 60)  // between 1 second, and 180 minutes
                {
                    _PollingInterval = value;
                }
                OnPropertyChanged(nameof(PollingInterval));
            }
        }

        /// <summary>
        /// Selects polling mode rather than starting the timer: true only gives the read button the
        /// start text and the start-polling command, and pressing the button then leads to
        /// BeginPolling.
        /// </summary>
        public bool IsPolling
        {
            get
            {
                return _isPolling;
            }
            set
            {
                if (value)
                {
                    ReadButtonText = _ReadPollingText;
                    RegisterReadCommand = _StartPollingCommand;
                }
                else
                {
                    ReadButtonText = _DefaultReadText;
                    RegisterReadCommand = _OneShotReadCommand;
                }
                _isPolling = value;
                OnPropertyChanged(nameof(IsPolling));
            }
        }

        /// <summary>
        /// Static, so one handler is shared by every instance; StopPolling invokes it directly
        /// while a polled read is in flight, so it must be assigned before polling can be stopped
        /// mid-read.
        /// </summary>
        public static Action CancellationAction { get; set; }
        /// <summary>
        /// Called off the UI thread with slave ID, start register, register count, timeout and the
        /// IsMHAddress flag, in that order; a null or empty result leaves the grid's old values in
        /// place.
        /// </summary>
        public Func<int, ushort, ushort, int, bool, List<ushort?>> RemoteReadFunction { get; set; }
        /// <summary>
        /// Called off the UI thread with slave ID, start register, all write-grid values, timeout
        /// and the IsMHAddress flag.
        /// </summary>
        public Func<int, ushort, List<ushort?>, int, bool, bool> RemoteWriteFunction { get; set; }
        #endregion

        #region Control Enables
        /// <summary>
        /// Each member is a separate bit so several can be OR-ed together; every name other than
        /// None must match a bool property below, because FireAllControlEnableProps raises change
        /// events by enum name.
        /// </summary>
        [Flags]
        private enum ElementsToDisable
        {
            None = 0,
            AddressAndTimeout = 1,
            ReadQuantitiesAndStart = 2,
            ReadButton = 4,
            WriteQuantitiesAndStart = 8,
            WriteButton = 16,
            WriteGrid = 32,
            ReadPolling = 64,

        }

        /// <summary>
        /// Preset with address, timeout, both action buttons and polling turned off, while the
        /// quantity inputs and the write grid stay usable.
        /// </summary>
        private static ElementsToDisable Disconnected
        {
            get
            {
                return ElementsToDisable.AddressAndTimeout
                    | ElementsToDisable.ReadButton
                    | ElementsToDisable.WriteButton
                    | ElementsToDisable.ReadPolling;
            }
        }

        /// <summary>
        /// Each of these getters inverts its flag, so true means the bound control is enabled.
        /// </summary>
        public bool AddressAndTimeout
        {
            get { return !(_DisabledElements.HasFlag(ElementsToDisable.AddressAndTimeout)); }
        }

        public bool ReadQuantitiesAndStart
        {
            get { return !(_DisabledElements.HasFlag(ElementsToDisable.ReadQuantitiesAndStart)); }
        }

        public bool ReadButton
        {
            get { return !(_DisabledElements.HasFlag(ElementsToDisable.ReadButton)); }
        }

        public bool WriteQuantitiesAndStart
        {
            get { return !(_DisabledElements.HasFlag(ElementsToDisable.WriteQuantitiesAndStart)); }
        }

        public bool WriteGrid
        {
            get { return !(_DisabledElements.HasFlag(ElementsToDisable.WriteGrid)); }
        }

        public bool WriteButton
        {
            get { return !(_DisabledElements.HasFlag(ElementsToDisable.WriteButton)); }
        }

        public bool ReadPolling
        {
            get { return !(_DisabledElements.HasFlag(ElementsToDisable.ReadPolling)); }
        }

        #endregion

        #region Parameters that can be bound at parent controls
        /// <summary>
        /// Passed unchanged to the remote read and write delegates.
        /// </summary>
        public static readonly DependencyProperty IsMHAddressProperty =
            DependencyProperty.Register("IsMHAddress", typeof(bool), typeof(RegisterViewControl), new PropertyMetadata(false));

        public bool IsMHAddress
        {
            get { return (Boolean)GetValue(IsMHAddressProperty); }
            set { SetValue(IsMHAddressProperty, value); }
        }

        /// <summary>
        /// Defaults to 1; it is copied on the UI thread before each remote call because dependency
        /// properties can't be read from the worker thread.
        /// </summary>
        public static readonly DependencyProperty RegViewSlaveIDProperty =
            DependencyProperty.Register("RegViewSlaveID", typeof(int), typeof(RegisterViewControl), new PropertyMetadata(1));

        public int RegViewSlaveID
        {
            get { return (int)GetValue(RegViewSlaveIDProperty); }
            set { SetValue(RegViewSlaveIDProperty, value); }
        }

        /// <summary>
        /// Defaults to 1; it is only passed along to the delegates, so its unit is whatever they
        /// expect.
        /// </summary>
        public static readonly DependencyProperty TimeOutProperty =
            DependencyProperty.Register("TimeOut", typeof(int), typeof(RegisterViewControl), new PropertyMetadata(1));

        public int TimeOut
        {
            get { return (int)GetValue(TimeOutProperty); }
            set { SetValue(TimeOutProperty, value); }
        }
        #endregion

        public RegisterViewControl()
        {
            InitializeComponent();
            isInit = true;

            // Each grid allows at most 40 registers, split into two columns of 20, and starts at
            // register 1.
            _mbReadRegs = new RegisterManager(40, 1);
            _mbWriteRegs = new RegisterManager(40, 1);

            #region XAML Data Binding
            this.tbRegisterViewControlReadStart.DataContext = _mbReadRegs;
            this.iuRegisterViewControlReadNumRegs.DataContext = _mbReadRegs;

            this.tbRegisterViewControlWriteStart.DataContext = _mbWriteRegs;
            this.iuRegisterViewControlWriteNumRegs.DataContext = _mbWriteRegs;

            // The grids get the managers' List instances directly; a List raises no
            // collection-change events, so added or removed rows only show after the Items.Refresh
            // calls in ReadGridRefresh and WriteGridRefresh.
            this.dgrdRegisterViewControlReadRegsC1.ItemsSource = _mbReadRegs.Column1;
            this.dgrdRegisterViewControlReadRegsC2.ItemsSource = _mbReadRegs.Column2;

            this.dgrdRegisterViewControlWriteRegsC1.ItemsSource = _mbWriteRegs.Column1;
            this.dgrdRegisterViewControlWriteRegsC2.ItemsSource = _mbWriteRegs.Column2;
            #endregion

            _pollingTimer = new DispatcherTimer();
            // Applying Disconnected and then calling EnableElements at the end leaves nothing
            // disabled once the constructor returns.
            DisableElements(Disconnected);
            _pollingTimer.IsEnabled = false;
            _ReadPollingText = "Begin polling";
            _DefaultReadText = "Read registers";
            PollingInterval = 1;
            _WaitingOnPolledRead = false; // not in a polling cycle at this point, if we were, wouldn't be on this thread
            // The stop command is built first because the start command takes it as an argument.
            _StopPollingCommand = new StopPollingCommand(StopPolling);
            _StartPollingCommand = new StartPollingCommand(BeginPolling, _StopPollingCommand);
            _OneShotReadCommand = new AsyncCommand(OneShotRead);
            RegisterWriteCommand = new AsyncCommand(WriteAction);
            // Must come after the texts and commands above, since the setter copies
            // _DefaultReadText and _OneShotReadCommand into the bound properties.
            IsPolling = false;
            EnableElements();
        }

        /// <summary>
        /// Leaving the start box refreshes the grid so renumbered, added or removed rows appear;
        /// the three handlers below do the same for the other inputs.
        /// </summary>
        private void tbRegisterViewControlReadStart_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!isInit) return; 
            ReadGridRefresh();
        }

        private void tbRegisterViewControlWriteStart_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!isInit) return; 
            WriteGridRefresh();
        }

        private void iuRegisterViewControlReadNumRegs_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isInit) return; 
            ReadGridRefresh();
        }

        private void iuRegisterViewControlWriteNumRegs_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!isInit) return; 
            WriteGridRefresh();
        }

        /// <summary>
        /// Acts only in polling mode. It detaches the tick handler so a later BeginPolling doesn't
        /// attach a second one, cancels any read still in flight, and returns the button to the
        /// start-polling command with every control enabled.
        /// </summary>
        private void StopPolling()
        {
            if (IsPolling)
            {
                if(_pollingTimer != null && _pollingTimer.IsEnabled)
                {
                    _pollingTimer.Stop();
                    _pollingTimer.IsEnabled = false;
                    _pollingTimer.Tick -= _pollingTimer_Tick;
                }
                _StopPollingCommand.ClearPolling();
                ReadButtonText = "End polling";
                if(_WaitingOnPolledRead)
                {
                    // if we were waiting on a polled read, let it be known that we're cancelling now
                    CancellationAction();
                }
                ReadButtonText = _ReadPollingText;
                EnableElements();
                RegisterReadCommand = _StartPollingCommand;
            }
        }

        /// <summary>
        /// Marked async void because it is an event handler; awaiting Task.Run keeps the UI thread
        /// free, and the code after await resumes on the UI thread, where the grid may be updated.
        /// </summary>
        private async void _pollingTimer_Tick(object sender, EventArgs e)
        {
            // If a read outlasts the interval, later ticks do nothing until it finishes; with a 1
            // s interval and a 3 s read, for example, two ticks pass without starting a read.
            if (false == _WaitingOnPolledRead)
            {
                // Copied on the UI thread so the worker lambda never touches dependency
                // properties.
                var slidcopy = RegViewSlaveID;
                var timeoutcopy = TimeOut;
                var ismhidcopy = IsMHAddress;
                var start = Convert.ToUInt16(_mbReadRegs.StartReg);
                var qty = Convert.ToUInt16(_mbReadRegs.NumberOfRegisters);
                _WaitingOnPolledRead = true;
                var vals = await System.Threading.Tasks.Task.Run(() => RemoteReadFunction(slidcopy, start, qty, timeoutcopy, ismhidcopy));
                if (vals != null && vals.Count > 0)
                {
                    _mbReadRegs.ValuesUInt16 = vals;
                }
                else
                {
                    // do nothing, keep old values
                }
                // Runs on both branches, so the grid redraws whether or not new values arrived.
                ReadGridRefresh();
                _WaitingOnPolledRead = false;
            }   
        }

        /// <summary>
        /// DisableElements replaces the whole disabled set, so only the write grid is off during
        /// the write and every other control stays enabled.
        /// </summary>
        private async Task WriteAction()
        {
            this.DisableElements(ElementsToDisable.WriteGrid);
            // Copied on the UI thread; the write values are gathered inside the lambda through
            // ValuesUInt16, in Column1 then Column2 order, with empty cells as null.
            var slidcopy = RegViewSlaveID;
            var timeoutcopy = TimeOut;
            var ismhidcopy = IsMHAddress;
            try
            {
                var success = await System.Threading.Tasks.Task.Run(() =>
                {
                    return RemoteWriteFunction(
                        slidcopy,
                        Convert.ToUInt16(_mbWriteRegs.StartReg),
                        _mbWriteRegs.ValuesUInt16,
                        timeoutcopy,
                        ismhidcopy);

                });
            }
            finally
            {
                // A value outside 0 to 65535 throws before anything is written; the command
                // shows the error, and the write grid is enabled again either way.
                this.EnableElements();
            }
        }

        // button command: One Shot Read
        private async Task OneShotRead()
        {
            // The read button is left enabled and is relabelled with BaseVM.CancelVerbiage while
            // the read runs.
            ElementsToDisable toDisable =
                ElementsToDisable.AddressAndTimeout |
                ElementsToDisable.ReadQuantitiesAndStart |
                ElementsToDisable.WriteButton |
                ElementsToDisable.ReadPolling;

            this.DisableElements(toDisable);
            ReadButtonText = BaseVM.CancelVerbiage;
            var slidcopy = RegViewSlaveID;
            var timeoutcopy = TimeOut;
            var start = Convert.ToUInt16(_mbReadRegs.StartReg);
            var qty = Convert.ToUInt16(_mbReadRegs.NumberOfRegisters);
            bool ismhidcopy = IsMHAddress;
            var vals = await System.Threading.Tasks.Task.Run(() => RemoteReadFunction(slidcopy, start, qty, timeoutcopy, ismhidcopy));
            // A null or empty result keeps the previous values; a shorter list overwrites only the
            // first cells, because ValuesUInt16 copies the shorter of the two lengths.
            if (vals != null && vals.Count > 0)
            {
                _mbReadRegs.ValuesUInt16 = vals;
            }
            else
            {
                // do nothing
            }
            ReadButtonText = _DefaultReadText;
            this.EnableElements();
        }


        /// <summary>
        /// TimeSpan(0, 0, n) takes seconds, so ticks come every PollingInterval seconds, and the
        /// first read starts one interval after the button press.
        /// </summary>
        private void BeginPolling()
        {
            _pollingTimer.Interval = new TimeSpan(0, 0, PollingInterval);
            _pollingTimer.Tick += _pollingTimer_Tick;
            ReadButtonText = "Stop polling";
            ElementsToDisable toDisable =
                ElementsToDisable.AddressAndTimeout |
                ElementsToDisable.ReadQuantitiesAndStart |
                ElementsToDisable.WriteButton |
                ElementsToDisable.ReadPolling;
            this.DisableElements(toDisable);
            // From now on the read button stops polling, through StopPolling.
            RegisterReadCommand = _StopPollingCommand;
            _pollingTimer.IsEnabled = true;
        }

        /// <summary>
        /// Any register-type change resets both grids to start at register 1, which also clears
        /// their values through RenumberRegisters.
        /// </summary>
        private void cbRegisterViewControlRegType_Logic()
        {
            DefaultForm();
        }

        private void DefaultForm()
        {
            _mbReadRegs.StartReg = 1;
            _mbWriteRegs.StartReg = 1;
            tbRegisterViewControlReadStart.Value = 1;
            tbRegisterViewControlWriteStart.Value = 1;
        }

        private void WriteGridRefresh()
        {
            this.dgrdRegisterViewControlWriteRegsC1.Items.Refresh();
            this.dgrdRegisterViewControlWriteRegsC2.Items.Refresh();
        }

        private void ReadGridRefresh()
        {
            this.dgrdRegisterViewControlReadRegsC1.Items.Refresh();
            this.dgrdRegisterViewControlReadRegsC2.Items.Refresh();
        }

        #region View Control Logic
        // functions to go good stuff in the control itself
        

        private void DisableElements(ElementsToDisable toTurnOff)
        {
            this._DisabledElements = toTurnOff;
            FireAllControlEnableProps();
        }

        /// <summary>
        /// The default argument has every bit set, so its complement is None and everything is
        /// enabled; passing a set instead disables all the others, so EnableElements(ReadButton)
        /// would leave only the read button enabled.
        /// </summary>
        private void EnableElements(ElementsToDisable toTurnOn = ~ElementsToDisable.None)
        {
            this._DisabledElements = ~toTurnOn;
            FireAllControlEnableProps();
        }

        /// <summary>
        /// Raises one change per enum name, which reaches all seven bool properties at once; the
        /// None name matches no property.
        /// </summary>
        private void FireAllControlEnableProps()
        {
            foreach (string s in Enum.GetNames(typeof(ElementsToDisable)))
            {
                OnPropertyChanged(s);   // fire Enables
            }
        }

        /// <summary>
        /// Public entry so a parent can stop polling; it does nothing unless IsPolling is true.
        /// </summary>
        public void MinimizedControlStopPolling()
        {
            StopPolling();
        }
        #endregion
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name when a property calls this without one; the handler
        /// is copied to a local so an unsubscribe between the null check and the call can't leave
        /// it null.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// One grid row holding a register number, an optional value and an optional label, each
        /// announced on change so the cell updates.
        /// </summary>
        internal class ModbusRegister : INotifyPropertyChanged
        {
            #region member vars
            private int _regID;
            /// <summary>
            /// Null means no value has been read or entered; ValuesUInt16 passes it on as null.
            /// </summary>
            private int? _regValue;
            private string _decorator;
            private bool _useDecorators;
            #endregion
            public event PropertyChangedEventHandler PropertyChanged;
            public ModbusRegister()
            {
                _regID = 0;
                Value = null;
                _decorator = "";
            }
            #region Properties
            public int RegID
            {
                get { return this._regID; }
                set
                {
                    _regID = value;
                    OnPropertyChanged(nameof(RegID));
                }
            }

            /// <summary>
            /// Raises DecoratedRegID rather than UseDecorators, because the shown label is what
            /// depends on it.
            /// </summary>
            public bool UseDecorators
            {
                get
                {
                    return _useDecorators;
                }
                set
                {
                    _useDecorators = value;
                    OnPropertyChanged(nameof(DecoratedRegID));
                }
            }

            /// <summary>
            /// With decorators on, RegID 5 and label "Input 1" display as "Input 1", two tabs, then
            /// "(5)"; with them off, just "5".
            /// </summary>
            public string DecoratedRegID
            {
                get
                {
                    if(this.UseDecorators)
                    {
                        // \t is often inappropriate for WPF - but here it's the desired behvaior
                        return $"{_decorator}\t\t({RegID.ToString()})";
                    }
                    else
                    {
                        return RegID.ToString();
                    }
                }
                // Stores only the label text and raises nothing; the label shows the next time
                // UseDecorators is set.
                set
                {
                    _decorator = value;
                }
            }

            public int? Value
            {
                get { return this._regValue; }
                set
                {
                    _regValue = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
            #endregion

            protected void OnPropertyChanged(string name)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        /// <summary>
        /// Holds one grid's rows in two lists of at most half of maxRegs each, numbers them
        /// consecutively from StartReg, and converts values to and from the ushort lists the remote
        /// delegates use.
        /// </summary>
        internal class RegisterManager : INotifyPropertyChanged
        {
            #region Member Vars

            /// <summary>
            /// Both lists are only changed in place, never reassigned after construction, because
            /// the grids hold references to these same instances.
            /// </summary>
            private List<ModbusRegister> _column1;
            private List<ModbusRegister> _column2;
            private readonly int _maxRegCapacity;
            private const int NUM_COLUMNS = 2;
            private readonly int _regsPerColumn;
            private bool _decoratedRegIDs;

            #endregion

            #region constructor
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Starts with one register numbered startreg in Column1 and an empty Column2; maxRegs
            /// 40 gives 20 rows per column.
            /// </summary>
            public RegisterManager(int maxRegs, int startreg)
            {
                _maxRegCapacity = maxRegs;
                ModbusRegister reg = new ModbusRegister { RegID = startreg };
                _column1 = new List<ModbusRegister>();
                _column2 = new List<ModbusRegister>();
                _column1.Add(reg);
                _regsPerColumn = maxRegs / 2;
                // Must come last: this setter runs UpdateRegisterDisplay, which needs both columns
                // and _regsPerColumn already set.
                DecoratedRegIDs = false;
            }
            #endregion

            #region properties
            public List<ModbusRegister> Column1
            {
                get
                {
                    return _column1;
                }

                // A list longer than one column's capacity is ignored and no change is raised; the
                // Column2 setter below works the same way.
                private set
                {
                    if (value.Count <= _regsPerColumn)
                    {
                        _column1.Clear();
                        _column1.AddRange(value);
                        OnPropertyChanged(nameof(Column1));
                    }
                }
            }

            public List<ModbusRegister> Column2
            {
                get
                {
                    return _column2;
                }

                private set
                {
                    if (value.Count <= _regsPerColumn)
                    {
                        _column2.Clear();
                        _column2.AddRange(value);
                        OnPropertyChanged(nameof(Column2));
                    }
                }
            }

            /// <summary>
            /// Reads as the first row's RegID, or 1 if Column1 is empty; setting it rebuilds the
            /// rows with the current count, which also clears every value.
            /// </summary>
            public int StartReg
            {
                get
                {
                    if (_column1 != null && _column1.Count >= 1)
                    {
                        return _column1.First().RegID;
                    }
                    else
                    {
                        return 1;
                    }
                }
                set
                {
                    UpdateRegisterDisplay(value, NumberOfRegisters);
                    OnPropertyChanged(nameof(StartReg));
                }
            }

            public List<ushort?> ValuesUInt16
            {
                get
                {
                    List<ushort?> copy = new List<ushort?>();
                    foreach (ModbusRegister reg in this.Column1)
                    {
                        if(reg.Value != null)
                        {
                            copy.Add(Convert.ToUInt16(reg.Value));
                        }
                        else
                        {
                            copy.Add(null);
                        }
                    }

                    foreach (ModbusRegister reg in this.Column2)
                    {
                        if (reg.Value != null)
                        {
                            copy.Add(Convert.ToUInt16(reg.Value));
                        }
                        else
                        {
                            copy.Add(null);
                        }
                    }
                    return copy;
                }
                set
                {
                    // Copies as many values as the shorter of the list and the rows, filling
                    // Column1 rows first; 5 values into 25 rows, for example, fill the first five
                    // rows and leave the rest unchanged. Convert.ToInt32 turns a null entry into
                    // 0.
                    int count = value.Count > this.NumberOfRegisters ?
                      this.NumberOfRegisters :
                          value.Count;
                    int index = 0;
                    foreach (ModbusRegister reg in this.Column1)
                    {
                        if (index == count)
                        {
                            break;
                        }
                        reg.Value = Convert.ToInt32(value[index]);
                        index++;
                    }
                    foreach (ModbusRegister reg in this.Column2)
                    {
                        if (index == count)
                        {
                            break;
                        }
                        reg.Value = Convert.ToInt32(value[index]);
                        index++;
                    }
                    OnPropertyChanged(nameof(Column1));
                    OnPropertyChanged(nameof(Column2));
                }
            }

            /// <summary>
            /// Sum of both columns' row counts; setting it rebuilds the rows from the current start
            /// register.
            /// </summary>
            public int NumberOfRegisters
            {
                get
                {
                    int numRegsC1 = 0;
                    int numRegsC2 = 0;
                    if (Column1 != null)
                    {
                        numRegsC1 = Column1.Count;
                    }
                    if (Column2 != null)
                    {
                        numRegsC2 = Column2.Count;
                    }
                    return numRegsC1 + numRegsC2;
                }
                set
                {
                    UpdateRegisterDisplay(this.StartReg, value);
                    OnPropertyChanged(nameof(NumberOfRegisters));
                }

            }

            public bool DecoratedRegIDs
            {
                get
                {
                    return _decoratedRegIDs;
                }
                set
                {
                    _decoratedRegIDs = value;

                    // Turning this off writes StartReg and NumberOfRegisters back to themselves,
                    // which runs RenumberRegisters and sets every row's UseDecorators to false;
                    // turning it on only sets the labels through AddDecorators, and the rows'
                    // UseDecorators flags follow at the next renumber.
                    if(value)
                    {
                        AddDecorators();
                    }
                    else
                    {
                        // doesn't actually apply the logic that's normally associated with the StartReg/NumRegs
                        // set, but that's OK because it won't change the values
                        this.StartReg = this.StartReg;
                        this.NumberOfRegisters = this.NumberOfRegisters;
                    }
                    OnPropertyChanged(nameof(DecoratedRegIDs));
                }
            }

            #endregion

            #region Register Logic
            /// <summary>
            /// Returns the last register number, capped at 65535; start 65530 with 10 registers,
            /// for example, gives 65535 instead of 65539, so only 6 rows are shown.
            /// </summary>
            private int LastRegister(int myStartReg, int myNumRegs)
            {
                int lastreg = myNumRegs - 1;
                if(myStartReg + lastreg > UInt16.MaxValue)
                {
                    return UInt16.MaxValue;
                }
                else
                {
                    return myStartReg + lastreg;
                }
            }


            /// <summary>
            /// Builds the IDs from start to the capped last register, grows or shrinks the rows to
            /// that many, then renumbers every row and clears its value; start 100 with 25
            /// registers, for example, gives IDs 100 to 124, with Column1 filled to 20 rows and
            /// Column2 taking 5.
            /// </summary>
            private void UpdateRegisterDisplay(int start, int qty)
            {
                int lastreg = LastRegister(start, qty);
                bool fireChanged = false;
                List<int> regIDCollection = new List<int>();

                for (int i = start; i <= lastreg; i++)
                {
                    regIDCollection.Add(i);
                }

                if (regIDCollection.Count() > this.NumberOfRegisters)
                {
                    // Growth stops when both columns are full, so asking for more than 40 still
                    // yields 40 rows, and RenumberRegisters takes only the first 40 IDs.
                    GrowRegisterCollection(regIDCollection.Count());
                    fireChanged = true;
                }
                else if (regIDCollection.Count() < this.NumberOfRegisters)
                {
                    // Shrinking stops at one row left in Column1.
                    ShrinkRegisterCollection(regIDCollection.Count());
                    fireChanged = true;
                }

                // singleton collection of all registers to be displayed
                RenumberRegisters(regIDCollection);

                if (fireChanged)
                {
                    OnPropertyChanged(nameof(NumberOfRegisters));
                }
            }

            /// <summary>
            /// Fills Column1 to capacity before adding any rows to Column2; new rows stay blank
            /// until RenumberRegisters numbers them.
            /// </summary>
            private void GrowRegisterCollection(int amtRegisters)
            {
                int totalRegisters = this.NumberOfRegisters;
                if (Column1.Count() < _regsPerColumn && totalRegisters != amtRegisters)
                {
                    while (Column1.Count() != _regsPerColumn && totalRegisters != amtRegisters)
                    {
                        this.Column1.Add(new ModbusRegister());
                        totalRegisters++;
                    }
                }
                if (Column2.Count() < _regsPerColumn && totalRegisters != amtRegisters)
                {
                    while (Column2.Count() != _regsPerColumn && totalRegisters != amtRegisters)
                    {
                        this.Column2.Add(new ModbusRegister());
                        totalRegisters++;
                    }
                }
            }

            /// <summary>
            /// Removes rows from the end of Column2 first, then from Column1, and always keeps one
            /// row in Column1; going from 25 rows to 10, for example, empties Column2's 5 and then
            /// drops 10 from Column1.
            /// </summary>
            private void ShrinkRegisterCollection(int amtRegisters)
            {
                int totalRegisters = this.NumberOfRegisters;
                if (Column2.Count() > 0 && totalRegisters != amtRegisters)
                {
                    while (Column2.Count() != 0 && totalRegisters != amtRegisters)
                    {
                        this.Column2.Remove(Column2.Last());
                        totalRegisters--;
                    }
                }

                if (Column1.Count() >= 1 && totalRegisters != amtRegisters)
                {
                    while (Column1.Count() > 1 && totalRegisters != amtRegisters)
                    {
                        this.Column1.Remove(Column1.Last());
                        totalRegisters--;
                    }
                }
            }

            /// <summary>
            /// Walks Column1 then Column2 with one counter, so row n takes the n-th ID and every
            /// value resets to null; the ID list must have at least as many entries as there are
            /// rows.
            /// </summary>
            private void RenumberRegisters(List<int> regIDCollection)
            {
                int counter = 0;
                foreach (ModbusRegister reg in this.Column1)
                {
                    reg.RegID = regIDCollection[counter];
                    reg.Value = null;
                    reg.UseDecorators = DecoratedRegIDs;
                    counter++;
                }
                foreach (ModbusRegister reg in this.Column2)
                {
                    reg.RegID = regIDCollection[counter];
                    reg.Value = null;
                    reg.UseDecorators = DecoratedRegIDs;
                    counter++;
                }
            }

            /// <summary>
            /// Needs at least 16 rows in Column1: the first 8 are labelled Input 1 to Input 8, and
            /// the Column1 entries at positions 8 to 15 are labelled Output 1 to Output 8.
            /// </summary>
            private void AddDecorators()
            {
                int column1index = 0;
                int column2index = 8;
                for (int inputindex = 1; inputindex < 9; inputindex++)
                {
                    // Probably not great, but have the Modbus Register deal with properly 
                    // appending "\t\t(Reg ID)" instead of making a whole o' Modbus Register subtypes.
                    // if the input values for the reg data grid change, we should do away with this
                    Column1[column1index].DecoratedRegID = $"Input {inputindex}";
                    Column1[column2index].DecoratedRegID = $"Output {inputindex}";
                    column1index++;
                    column2index++;
                }
            }
            #endregion


            /// <summary>
            /// Uses the same pattern as the control's own OnPropertyChanged, copying the handler to
            /// a local before invoking it.
            /// </summary>
            protected void OnPropertyChanged(string name)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
        }
    }
}
