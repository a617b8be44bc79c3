/*
 * Runs a WPF view model for configuring and reprogramming multihop radios, with bindable settings,
 * panel enable flags and commands whose device work runs on worker tasks. The configuration,
 * register view, ISM radio and boot program operations all take the comms through LockComms and
 * give them back through UnlockComms. Those two share _usingComms under _commsLock, so one
 * operation at a time talks to _mainDevice, and they reset the progress bar, status text and
 * cancellation token for each operation. Each configuration command locks, calls SetupMHRead with
 * a set of panel flags, reads or writes registers if the returned tuple says the device was found,
 * reports, then calls CleanupMHRead. The dispatcher of the constructing thread is captured and
 * used to run the status and progress timers and to requery commands.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Banner.BootLoaderLibrary;
using Bootloader;

namespace MultihopConfigurationTool.ViewModels
{
    public partial class BaseVM: System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyDataErrorInfo
    {
        #region Config
        #region Props
        /// <summary>
        /// Bit flags for the panels and grids of the configuration view, so that several can be
        /// combined in one value and tested with HasFlag. Bit 0x0001 is not used by any member, and
        /// All combines the seven named panels.
        /// </summary>
        [Flags]
        private enum ElementsToEnable
        {
            None = 0x0000,
            DeviceAddressPanel = 0x0002,
            DeviceTypePanel = 0x0004,
            SystemParametersPanel = 0x0008,
            RemapRegisterGrid = 0x0010,
            IOPanel = 0x0020,
            DeviceRestorePanel = 0x0040,
            RemapRegisterValuesGrid = 0x0080,
            All = DeviceAddressPanel | DeviceTypePanel | SystemParametersPanel | RemapRegisterGrid | IOPanel | DeviceRestorePanel | RemapRegisterValuesGrid,
        }
        /// <summary>
        /// Starts as the complement of None, which sets every bit (0xFFFFFFFF as an int). Every
        /// panel property below therefore reads true until this field is changed.
        /// </summary>
        private ElementsToEnable _CurrentlyEnabled = ~ElementsToEnable.None;

        /// <summary>
        /// Each panel property below is read only and reports one bit of _CurrentlyEnabled. None of
        /// them raises a change notification, so the view sees a new value only when
        /// FireAllConfigEnableProps or another notifier announces it.
        /// </summary>
        public bool RemapRegisterValuesGrid
        {
            get { return _CurrentlyEnabled.HasFlag(ElementsToEnable.RemapRegisterValuesGrid); }
        }
        public bool DeviceRestorePanel
        {
            get { return _CurrentlyEnabled.HasFlag(ElementsToEnable.DeviceRestorePanel); }
        }
        public bool IOPanel
        {
            get { return _CurrentlyEnabled.HasFlag(ElementsToEnable.IOPanel); }
        }
        public bool RemapRegisterGrid
        {
            get { return _CurrentlyEnabled.HasFlag(ElementsToEnable.RemapRegisterGrid); }
        }
        public bool SystemParametersPanel
        {
            get { return _CurrentlyEnabled.HasFlag(ElementsToEnable.SystemParametersPanel); }
        }
        public bool DeviceTypePanel
        {
            get { return _CurrentlyEnabled.HasFlag(ElementsToEnable.DeviceTypePanel); }
        }
        public bool DeviceAddressPanel
        {
            get { return _CurrentlyEnabled.HasFlag(ElementsToEnable.DeviceAddressPanel); }
        }

        /// <summary>
        /// Every command property here is assigned in ConfigurationInit, and the private setters
        /// keep the view from replacing them. A binding made before ConfigurationInit runs sees
        /// null.
        /// </summary>
        public ICommand ConfigDeviceRestoreCommand {get; private set;}
        public ICommand ConfigSendAliasRegistersCommand {get; private set;}
        public ICommand ConfigSendAliasRegisterContentsCommand { get; private set; }
        public ICommand ConfigGetAliasRegisterContentsCommand { get; private set; }
        public ICommand ConfigGetAliasRegistersCommand {get; private set;}
        public ICommand ConfigSendAllIOPointsCommand { get; private set; }
        public ICommand ConfigGetAllIOPointsCommand {get; private set;}
        public ICommand ConfigGetParametersCommand {get; private set;}
        public ICommand ConfigSendParametersCommand { get; private set; }
        public ICommand ConfigSendAllCommand {get; private set;}
        public ICommand ConfigGetAllCommand {get; private set;}
        public ICommand ClearConfigCommand { get; private set; }

        //list to hold remap register information for the grid and config access
        public List<DX80MultiHopRadio.RemapRegister> RemapRegisterValues { get; private set; }
        //Configuration radio information
        public DX80MultiHopRadio ConfigurationRadio { get; private set; }
        
        /// <summary>
        /// The three restore flags pick which reset options DeviceRestore sends. After a restore
        /// attempt each flag that was sent is left set only if that attempt failed or was
        /// cancelled.
        /// </summary>
        private bool _restoreReinitialize = false;
        public bool RestoreReinitialize
        {
            get { return _restoreReinitialize; }
            set
            {
                _restoreReinitialize = value;
                NotifyPropertyChanged("RestoreReinitialize");
            }
        }
        private bool _restoreSystemParameters = false;
        public bool RestoreSystemParameters
        {
            get { return _restoreSystemParameters; }
            set
            {
                _restoreSystemParameters = value;
                NotifyPropertyChanged("RestoreSystemParameters");
            }
        }
        private bool _restoreIO = false;
        public bool RestoreIO
        {
            get { return _restoreIO; }
            set
            {
                _restoreIO = value;
                NotifyPropertyChanged("RestoreIO");
            }
        }

        /// <summary>
        /// Target radio ID for configuration, 11 by default and put back to 11 by
        /// ConfigurationInit. The flag below tells whether it is to be read as a multihop device
        /// address.
        /// </summary>
        private int _configurationRadioID = 11;
        public int ConfigurationRadioID
        {
            get { return _configurationRadioID; }
            set
            {
                _configurationRadioID = value;
                NotifyPropertyChanged("ConfigurationRadioID");
            }
        }
        private bool _configurationRadioIDIsMHID = false;
        public bool ConfigurationRadioIDIsMHID
        {
            get { return _configurationRadioIDIsMHID; }
            set
            {
                _configurationRadioIDIsMHID = value;
                NotifyPropertyChanged("ConfigurationRadioIDIsMHID");
            }
        }
        
        private bool _manualRadioSelection = true;
        public bool ManualRadioSelection
        {
            get { return _manualRadioSelection; }
            set
            {
                _manualRadioSelection = value;
                NotifyPropertyChanged("ManualRadioSelection");
            }
        }
        #endregion Props
        #region Methods

        /// <summary>
        /// Puts the configuration side into its starting state: a fresh remap list, cleared restore
        /// options, the default radio ID, the IO and counter preset delegates, a new radio object
        /// and new command objects. The constructor calls it after ConnectionInit. Running it again
        /// throws away the current remap values and radio data and builds new commands.
        /// </summary>
        public void ConfigurationInit()
        {
            //initialize the remap register values
            RemapRegisterValues = new List<DX80MultiHopRadio.RemapRegister>();
            // One entry per remap slot, with indexes running up from FirstRemapSlot. The indexes
            // are distinct, which the remap contents write relies on when it adds them as
            // dictionary keys.
            for (int i = 0; i < DX80MultiHopRadio.NumberOfRemapSlots; i++)
            {
                //DX80 remap registers are MODBUS IDs 101 thru 116 (inclusive)
                RemapRegisterValues.Add(new DX80MultiHopRadio.RemapRegister(index:i+DX80MultiHopRadio.FirstRemapSlot));
            }
            //initialize reset parameters
            RestoreReinitialize = false;
            // Each of these setters raises its own change notification, so the view is refreshed
            // as the defaults are put back.
            RestoreSystemParameters = false;
            RestoreIO = false;
            //initialize default radio ID
            ConfigurationRadioID = 11;
            ConfigurationRadioIDIsMHID = false;
            ManualRadioSelection = true;

            //setup read and write delegates for MultihopIO command
            AsyncReadWriteMHIOPointCommand.MHReadDelegate = ReadMHIOPoint;
            // The multihop IO read and write work is handed to ReadMHIOPoint and WriteMHIOPoint of
            // this view model, and the counter preset write to WritePresetValue.
            AsyncReadWriteMHIOPointCommand.MHWriteDelegate = WriteMHIOPoint;
            //setupmhread delegats for counter preset command
            AsyncWriteCounterPresetCommand.PresetWriteDelegate = WritePresetValue;

            //setup commands
            ConfigurationRadio = new DX80MultiHopRadio();
            // Clearing works only on the local radio object and does not talk to the device, so it
            // uses CommsBlockedCommand rather than AsyncCommand and never takes the comms lock.
            // FireAllProps then refreshes every binding on the radio.
            ClearConfigCommand = new CommsBlockedCommand(x =>
            {
                ConfigurationRadio.Clear();
                ConfigurationRadio.FireAllProps();
            });

            // Each AsyncCommand wraps one private async method below; cancelling any of them goes
            // through CancelRunningOperation, set in the constructor.
            ConfigGetAliasRegisterContentsCommand = new AsyncCommand(GetRemapRegisterContents);
            ConfigSendAliasRegisterContentsCommand = new AsyncCommand(SendRemapRegisterContents);
            ConfigGetAliasRegistersCommand = new AsyncCommand(GetRemapRegisters);
            ConfigGetAllCommand = new AsyncCommand(GetAllConfigData);
            ConfigSendAllCommand = new AsyncCommand(SendAllConfigData);
            ConfigGetParametersCommand = new AsyncCommand(GetAllParameterData);
            ConfigSendParametersCommand = new AsyncCommand(SendAllParametersData);
            ConfigGetAllIOPointsCommand = new AsyncCommand(GetAllIOPointsData);
            ConfigSendAllIOPointsCommand = new AsyncCommand(SendAllIOPointsData);
            ConfigSendAliasRegistersCommand = new AsyncCommand(SendRemapRegister);
            ConfigDeviceRestoreCommand = new AsyncCommand(DeviceRestore);
            //initialize enables
            _CurrentlyEnabled = ~ElementsToEnable.None;
            // _CurrentlyEnabled was just set back to all bits, so every panel property reads true;
            // this call lets the view know.
            FireAllConfigEnableProps();

            //initialize command with communications bool
            CommsBlockedCommand.CommsInUse = false;
            // The comms flag was just reset, so WPF is asked to recheck CanExecute on every
            // command at once instead of waiting for the next input event.
            CommandManager.InvalidateRequerySuggested();

        }

        #region commands

        /// <summary>
        /// Restores chosen defaults on the device. The options not being restored are turned into
        /// panel flags for SetupMHRead: leaving IO alone adds IOPanel, and leaving system
        /// parameters alone adds the system parameter panel and both remap grids. Example: only
        /// RestoreIO checked gives rp = DefaultIOConfig and ete = SystemParametersPanel |
        /// RemapRegisterGrid | RemapRegisterValuesGrid. Reinitialize adds a reset option but no
        /// panel flag.
        /// </summary>
        private async Task DeviceRestore()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            bool success;
            if (LockComms("Device restore"))
            {
                //determine restore parameters
                DX80MultiHopRadio.ResetParameters rp = DX80MultiHopRadio.ResetParameters.None;
                ElementsToEnable ete = ElementsToEnable.None;
                if (RestoreIO) { rp |= DX80MultiHopRadio.ResetParameters.DefaultIOConfig; }
                else { ete |= ElementsToEnable.IOPanel; }
                if (RestoreSystemParameters) { rp |= DX80MultiHopRadio.ResetParameters.DefaultSystemParams; }
                else { ete |= ElementsToEnable.SystemParametersPanel | ElementsToEnable.RemapRegisterGrid | ElementsToEnable.RemapRegisterValuesGrid; }
                if (RestoreReinitialize) { rp |= DX80MultiHopRadio.ResetParameters.InitFromSerial;}

                // Four progress steps match the default of four set by LockComms; when no restore
                // is sent only two are taken, and UnlockComms fills the bar anyway.
                IntProgressBarUpdater(1);
                reply = await SetupMHRead(ete);
                IntProgressBarUpdater(1);

                // The message for when nothing is sent: a found device with no option checked gets
                // "No restore option selected", and a device that was not found gets "Unable to
                // locate device".
                message = reply.Item1 ? "No restore option selected" : "Unable to locate device";
                DisplayStatus status = DisplayStatus.Error;


                // The restore is sent only when an option is checked and the device was found.
                // Item2 and Item3 of the reply go on as the slave ID and the nullable device
                // address.
                if (rp != DX80MultiHopRadio.ResetParameters.None && reply.Item1)
                {
                    IntProgressBarUpdater(1);
                    // The device call blocks, so it runs on a worker task to keep the UI thread
                    // responsive while the restore runs.
                    success = await Task.Run(() => _mainDevice.DX80Multihop_InitializeDevice(reply.Item2, rp, reply.Item3));
                    IntProgressBarUpdater(1);

                    // Each option that was sent is cleared only on success without cancellation;
                    // after a failure or a cancel it stays checked so the user can try again.
                    // Options that were not sent are left as they were.
                    if (rp.HasFlag(DX80MultiHopRadio.ResetParameters.DefaultIOConfig))
                    {
                        RestoreIO = !success && !_AppWideTokenSource.IsCancellationRequested;
                    }
                    if (rp.HasFlag(DX80MultiHopRadio.ResetParameters.DefaultSystemParams))
                    {
                        RestoreSystemParameters = !success && !_AppWideTokenSource.IsCancellationRequested;
                    }
                    if (rp.HasFlag(DX80MultiHopRadio.ResetParameters.InitFromSerial))
                    {
                        RestoreReinitialize = !success && !_AppWideTokenSource.IsCancellationRequested;
                    }
                    // A cancel counts as failure even when the device call returned true, since
                    // the token may have stopped part of the work.
                    if (success && !_AppWideTokenSource.IsCancellationRequested)
                    {
                        message = "Device restored";
                        status = DisplayStatus.Success;
                    }
                    else
                    {
                        message = "Error restoring device";
                    }
                }

                // UnlockComms comes before CleanupMHRead, so the comms lock is already released
                // when CleanupMHRead runs.
                UnlockComms(message, status);
                CleanupMHRead();
            }
        }
        
        /// <summary>
        /// Writes the remap register configuration held by the radio object. The write is skipped
        /// when the device was not found, when Item4 of the reply is set, or when the operation was
        /// cancelled during SetupMHRead.
        /// </summary>
        private async Task SendRemapRegister()
        {
            string message;
            bool success;
            if (LockComms("Send remap register"))
            {
                IntProgressBarUpdater(1);
                Tuple<bool, int, int?, bool> reply = await SetupMHRead(ElementsToEnable.DeviceTypePanel | ElementsToEnable.SystemParametersPanel | ElementsToEnable.IOPanel | ElementsToEnable.DeviceRestorePanel);
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;
                
                // Item4 of the reply blocks every write here; the read commands do not test it.
                if (reply.Item1 && !reply.Item4 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    // The write goes out as one dictionary of register number to value, built by
                    // the radio object from its current settings.
                    Dictionary<ushort, ushort> configData = ConfigurationRadio.GetRemapRegistersConfiguration();
                    IntProgressBarUpdater(1);
                    success = await SendMHConfigData(configData, reply.Item2, reply.Item3);

                    IntProgressBarUpdater(1);
                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} write config data", success ? "Success" : "Failed");
                }
                // This check runs whether or not the device was found, so with Item4 set the
                // message becomes "Device type changed" in every case, still reported as an error.
                if (reply.Item4)
                {
                    message = "Device type changed";
                }

                UnlockComms(message, status);
                CleanupMHRead();
            }
        }

        /// <summary>
        /// Writes the slot contents held in RemapRegisterValues, one register per slot keyed by the
        /// slot index. The checks and message handling follow the same pattern as
        /// SendRemapRegister.
        /// </summary>
        private async Task SendRemapRegisterContents()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            bool success;
            if (LockComms("Write remap register contents"))
            {
                IntProgressBarUpdater(1);
                reply = await SetupMHRead(ElementsToEnable.DeviceTypePanel | ElementsToEnable.SystemParametersPanel | ElementsToEnable.IOPanel | ElementsToEnable.DeviceRestorePanel);
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                if (reply.Item1 && !reply.Item4 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    // Dictionary.Add throws on a repeated key; the slot indexes built in
                    // ConfigurationInit are distinct, so this needs the list left as built there.
                    // The casts to ushort keep only the low 16 bits of each int.
                    Dictionary<ushort, ushort> configdata = new Dictionary<ushort, ushort>();
                    foreach(DX80MultiHopRadio.RemapRegister reg in RemapRegisterValues)
                    {
                        configdata.Add((ushort)reg.Index, (ushort)reg.Register);
                    }

                    IntProgressBarUpdater(1);
                    success = await SendMHConfigData(configdata, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} write remap register contents", success ? "Success" : "Failed");

                    
                }
                if (reply.Item4)
                {
                    message = "Device type changed";
                }
                UnlockComms(message, status);
                CleanupMHRead();
            }
        }
        
        /// <summary>
        /// Reads the registers that hold the remap parameters and stores the answers in the radio
        /// object. Item4 of the reply is not checked, so a changed device type does not stop the
        /// read.
        /// </summary>
        private async Task GetRemapRegisters()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            if (LockComms("Get remap register"))
            {
                IntProgressBarUpdater(1);
                reply = await SetupMHRead(ElementsToEnable.DeviceTypePanel | ElementsToEnable.SystemParametersPanel | ElementsToEnable.IOPanel | ElementsToEnable.DeviceRestorePanel);
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                // A cancel raised during SetupMHRead skips the read; the message then stays
                // "Unable to ID device".
                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get registers to query
                    List<ushort> readList = ConfigurationRadio.RemapRegistersParameters();
                    IntProgressBarUpdater(1);
                    var data = await ReadMHConfigData(readList, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    //write data received to the radio
                    ConfigurationRadio.SetConfigurationData(data);

                    // Any reply with at least one key counts as success, even if some values in it
                    // are null. An empty reply or a cancel is reported as a failure, though the
                    // data are still handed to the radio object first.
                    bool success = !(_AppWideTokenSource.IsCancellationRequested || (data.Keys.Count == 0));
                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} read config data", success ? "Success" : "Failed");                    
                }

                UnlockComms(message, status);
                CleanupMHRead();
            }
        }

        /// <summary>
        /// Reads the value of every remap slot and writes it into RemapRegisterValues. The read
        /// list is built from the same first slot and slot count as the list, so each entry has a
        /// matching register to read.
        /// </summary>
        private async Task GetRemapRegisterContents()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            if (LockComms("Get remap register contents"))
            {
                IntProgressBarUpdater(1);
                reply = await SetupMHRead(ElementsToEnable.DeviceTypePanel | ElementsToEnable.SystemParametersPanel | ElementsToEnable.IOPanel | ElementsToEnable.DeviceRestorePanel);
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get registers to query
                    List<ushort> readList = Enumerable.Range(DX80MultiHopRadio.FirstRemapSlot, DX80MultiHopRadio.NumberOfRemapSlots).Select(x => (ushort)x).ToList();
                    // The read list holds NumberOfRemapSlots consecutive register numbers starting
                    // at FirstRemapSlot; for example a first slot of 5 with 3 slots would give 5,
                    // 6, 7.
                    IntProgressBarUpdater(1);
                    var data = await ReadMHConfigData(readList, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    //write data received to the remappd registers
                    foreach(DX80MultiHopRadio.RemapRegister reg in RemapRegisterValues)
                    {
                        // Slots missing from the reply keep their old value.
                        if (data.ContainsKey((ushort)reg.Index))
                        {
                            // A slot present in the reply with a null value is set to 1 instead of
                            // being left as it was.
                            reg.Register = data[(ushort)reg.Index] ?? 1;
                        }
                    }
                    // The rule is the same as in GetRemapRegisters: a non-empty reply without
                    // cancellation is a success.
                    bool success = !(_AppWideTokenSource.IsCancellationRequested || (data.Keys.Count == 0));
                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} read config data", success ? "Success" : "Failed");
                }
                UnlockComms(message, status);
                CleanupMHRead();
            }
            
        }

        /// <summary>
        /// Reads every register the radio object lists and loads the answers back into it. Only
        /// DeviceRestorePanel is passed to SetupMHRead here, while the remap commands pass four
        /// panel flags.
        /// </summary>
        private async Task GetAllConfigData()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            if (LockComms("Get all configuration data"))
            {
                IntProgressBarUpdater(1);
                // The panel flags passed here differ from command to command; the shown code only
                // hands them to SetupMHRead and never reads them back.
                reply = await SetupMHRead(ElementsToEnable.DeviceRestorePanel);
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get registers to query
                    List<ushort> readList = ConfigurationRadio.RegistersToRead();
                    IntProgressBarUpdater(1);
                    var data = await ReadMHConfigData(readList, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    //write data received to the radio
                    ConfigurationRadio.SetConfigurationData(data);

                    bool success = !(_AppWideTokenSource.IsCancellationRequested || (data.Keys.Count == 0));
                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} read config data", success ? "Success" : "Failed");
                    
                }
                UnlockComms(message, status);
                CleanupMHRead();
            }
        }

        /// <summary>
        /// Writes the whole configuration of the radio object in one call. The checks on the reply
        /// match the other write commands, including the "Device type changed" message when Item4
        /// is set.
        /// </summary>
        private async Task SendAllConfigData()
        {
            string message;
            bool success;
            if (LockComms("Write all configuration data"))
            {

                //get configuration data to write and radio ID
                IntProgressBarUpdater(1);
                Tuple<bool, int, int?, bool> reply = await SetupMHRead(ElementsToEnable.DeviceRestorePanel);
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                // The write needs the device found, Item4 clear and no cancel; if any of these
                // fails the message stays "Unable to ID device" unless Item4 replaces it below.
                if (reply.Item1 && !reply.Item4 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get data to write
                    Dictionary<ushort, ushort> configData = ConfigurationRadio.GetConfigurationData();
                    IntProgressBarUpdater(1);
                    success = await SendMHConfigData(configData, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} write config data", success ? "Success" : "Failed");
                }

                if (reply.Item4)
                {
                    message = "Device type changed";
                }

                UnlockComms(message, status);
                CleanupMHRead();
            }
        }

        /// <summary>
        /// Reads the remap parameters and all other parameters in one request and loads them into
        /// the radio object.
        /// </summary>
        private async Task GetAllParameterData()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            if (LockComms("Get all parameters"))
            {
                IntProgressBarUpdater(1);
                // The complement of the four named flags leaves every other bit set: IOPanel,
                // DeviceRestorePanel, RemapRegisterValuesGrid and the unnamed bits.
                reply = await SetupMHRead(~(ElementsToEnable.DeviceAddressPanel | ElementsToEnable.DeviceTypePanel | ElementsToEnable.SystemParametersPanel | ElementsToEnable.RemapRegisterGrid));
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get registers to query
                    List<ushort> readList = ConfigurationRadio.RemapRegistersParameters();
                    // The parameter list is appended to the remap list, so a register that appears
                    // in both is requested twice.
                    readList.AddRange(ConfigurationRadio.AllParameters());
                    IntProgressBarUpdater(1);
                    var data = await ReadMHConfigData(readList, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    //write data received to the radio
                    ConfigurationRadio.SetConfigurationData(data);
                    
                    bool success = !(_AppWideTokenSource.IsCancellationRequested || (data.Keys.Count == 0));
                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} read parameters", success ? "Success" : "Failed");
                    
                }
                UnlockComms(message, status);
                CleanupMHRead();
            }
        }

        /// <summary>
        /// Writes the parameters together with the remap register settings as one dictionary in one
        /// device call.
        /// </summary>
        private async Task SendAllParametersData()
        {
            string message;
            bool success;
            if (LockComms("Write parameter data"))
            {
                //get configuration data to write and radio ID
                IntProgressBarUpdater(1);
                Tuple<bool, int, int?, bool> reply = await SetupMHRead(~(ElementsToEnable.DeviceAddressPanel | ElementsToEnable.DeviceTypePanel | ElementsToEnable.SystemParametersPanel | ElementsToEnable.RemapRegisterGrid));
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                if (reply.Item1 && !reply.Item4 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get data to write
                    Dictionary<ushort, ushort> configData = ConfigurationRadio.GetAllParametersConfiguration();
                    // The remap settings are merged into the parameter dictionary with Add, which
                    // throws if a remap register number is already a key there. So the two sets
                    // must not share a register number.
                    Dictionary<ushort, ushort> remaps = ConfigurationRadio.GetRemapRegistersConfiguration();
                    //combine the remap registers with the configuration data
                    foreach(ushort key in remaps.Keys)
                    {
                        configData.Add(key, remaps[key]);
                    }
                    IntProgressBarUpdater(1);
                    success = await SendMHConfigData(configData, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} write parameter data", success ? "Success" : "Failed");
                }
                if (reply.Item4)
                {
                    message = "Device type changed";
                }

                UnlockComms(message, status);
                CleanupMHRead();
            }
            
        }

        /// <summary>
        /// Reads every IO point register and loads the values into the radio object.
        /// </summary>
        private async Task GetAllIOPointsData()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            if (LockComms("Read all IO points"))
            {
                IntProgressBarUpdater(1);
                // Here the complement leaves out DeviceAddressPanel, DeviceTypePanel and IOPanel,
                // and keeps all other bits set.
                reply = await SetupMHRead(~(ElementsToEnable.DeviceAddressPanel | ElementsToEnable.DeviceTypePanel | ElementsToEnable.IOPanel));
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get registers to query
                    List<ushort> readList = ConfigurationRadio.AllIOPoints();
                    // Unlike the other commands this one takes no progress step before the read;
                    // it takes its two steps afterwards, still four in all.
                    var data = await ReadMHConfigData(readList, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    //write data received to the radio
                    ConfigurationRadio.SetConfigurationData(data);

                    bool success = !(_AppWideTokenSource.IsCancellationRequested || (data.Keys.Count == 0));
                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} read IO points", success ? "Success" : "Failed");
                    IntProgressBarUpdater(1);
                }
                UnlockComms(message, status);
                CleanupMHRead();
            }
        }

        /// <summary>
        /// Writes all IO point settings of the radio object, with the same reply checks and
        /// messages as the other write commands.
        /// </summary>
        private async Task SendAllIOPointsData()
        {
            string message;
            bool success;
            if (LockComms("Write all IO points"))
            {
                IntProgressBarUpdater(1);
                // The same panel flags as GetAllIOPointsData, so reading and writing IO points
                // present the view the same way.
                Tuple<bool, int, int?, bool> reply = await SetupMHRead(~(ElementsToEnable.DeviceAddressPanel | ElementsToEnable.DeviceTypePanel | ElementsToEnable.IOPanel));
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                if (reply.Item1 && !reply.Item4 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get data to write
                    Dictionary<ushort, ushort> configData = ConfigurationRadio.GetAllIOPointsConfiguration();
                    IntProgressBarUpdater(1);
                    success = await SendMHConfigData(configData, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} write IO points", success ? "Success" : "Failed"); 
                }

                if (reply.Item4)
                {
                    message = "Device type changed";
                }

                UnlockComms(message, status);
                CleanupMHRead();
            }
        }
        #endregion commands

        #endregion Methods

        #endregion Config

        #region General

        #region comms props
        //Network variables and properties
        /// <summary>
        /// bool to track if there is a network connection being
        /// tested or established
        /// </summary>
        private bool _Connecting = false;
        /// <summary>
        /// Cancels a connection attempt; it is separate from _AppWideTokenSource, which cancels
        /// device operations.
        /// </summary>
        private CancellationTokenSource _CancelNetworkConnect;

        private bool _statusIndicatorBool = false;

        private string _connectButtonText = "Connect";

        private bool _isSerial = true;
        private bool _isTCP = false;

        private bool _isDXMConnection = false;
        private bool _dxmRadioOnPort5 = true;


        /// <summary>
        /// Defaults for a new connection; they are shown in the connect dialog and replaced by the
        /// device's values after a connection.
        /// </summary>
        private int _tcpPort = 10001;

        private int _lineSilence = 300;
        private double _timeoutSec = 4;
        private int _retries = 0;

        private IPAddress _deviceIPAddress;

        private int _masterPingAddress = 1;

        /// <summary>
        /// The port list is taken once when the view model is created; RefreshCommPorts reads it
        /// again.
        /// </summary>
        private List<string> _portNames = System.IO.Ports.SerialPort.GetPortNames().ToList();
        private string _commPort;

        /// <summary>
        /// The baud rates offered for serial links; the default of 57600 is one of them.
        /// </summary>
        private List<int> _baudRateOptions = new List<int>(new int[] { 9600, 19200, 38400, 57600, 115200 });
        private int _baudRate = 57600;

        private List<Parity> _parityOptions = new List<Parity>(new Parity[] { Parity.None, Parity.Odd, Parity.Even });
        private Parity _parity = Parity.None;

        private int _modbusID = 123;

        private bool _echoCancellation = false;

        private bool _isMHDeviceAddress = false;

        private bool _useMasterPing;

        private bool _serialChecked;

        private bool _tcpChecked;

        private bool _dxmSerialChecked;

        private bool _dxmTCPChecked;

        private bool _vpnChecked;

        /// <summary>
        /// Backs the bindable UsingTheComms flag. The guard that actually decides who may use the
        /// comms is _usingComms below.
        /// </summary>
        private bool _usingTheComms = false;

        //Status text public string declaration
        private string _StatusText;
        #endregion comms props

        #region Data properties and Field

        //Error dictionary to track and expose user input errors
        protected Dictionary<string, List<string>> ErrorCollection = new Dictionary<string, List<string>>();

        //Device object
        private BannerWirelessDevice _mainDevice;

        //File Search
        private string _networkFile;
        private string _customDeviceFile;

        //file state logic
        //Save states
        private SaveFileState _workingFileState = SaveFileState.Working;
        private string _workingFile;


        //Single thread blocker
        //This allows single threaded blocks on commands
        //to prevent things like double-clicking not allowing
        //multiple threads from executing a block of code
        private bool _usingComms = false;
        /// <summary>
        /// Only LockComms and UnlockComms change _usingComms, and always inside a lock on this
        /// object, so two commands started at once cannot both take the comms.
        /// </summary>
        private object _commsLock = new object();

        private bool _usingAppGeneric = false;
        private object _appGenericLock = new object();

        //ui prog properties
        private bool? _mainProgBarIndeterminate = true;

        private bool _statusTextFadeOutIndicator = false;
        //timer to hide status text
        DispatcherTimer _statusTextUpdateTimer;
        //timer to step the progress bar
        DispatcherTimer _progBarUpdateTimer;
        /// <summary>
        /// The progress bar runs from 0 to _mainProgBarMax; LockComms sets the maximum to the
        /// number of steps the operation will take.
        /// </summary>
        private int _mainProgBarMax = 1;
        private int _mainProgBarValue = 0;

        private int _ModbusMasterID;
        private string _lastAppResultString;
        private string AppUpdatePath;
        private string AppUpdateVer;
        private bool _ModbusMasterISMHID;
        private string _ATResponse;
        #endregion Data properties and Field

        #endregion

        #region Device Methods

        #region Data properties and Field
        public const string ActionWithoutCancel = "Please wait";

        /// <summary>
        /// Replaced with a new source at the start of each locked operation, so a cancel reaches
        /// only the operation that is running. The device gets the same token as its StopToken.
        /// </summary>
        private CancellationTokenSource _AppWideTokenSource = new CancellationTokenSource();

        private AsyncObservableCollection<string> _ApplicationLog;
        
        private bool _updateAvailable;
        public enum SaveFileState
        {
            Working,
            Master,
        }


        #endregion Data properties and Field

        #endregion Device Methods

        #region Constructor
        /// <summary>
        /// Taken from the thread that constructs the view model. Timer and command requery work is
        /// posted to it with BeginInvoke so it runs on that thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private int? _currentISMRadioID;
        private int _newISMRadioID = 1;

        public const string CancelVerbiage = "Cancel";

        public enum DisplayStatus
        {
            Info,
            Success,
            Error,
        }

        /// <summary>
        /// Builds the device object, log, timers, cancel actions, register viewer, ISM radio
        /// commands and boot loader hooks, then runs ConnectionInit and ConfigurationInit in that
        /// order.
        /// </summary>
        public BaseVM()
        {
            // Dispatcher.CurrentDispatcher returns the dispatcher of the calling thread, so the
            // view model must be created on the UI thread for its BeginInvoke calls to reach the
            // UI.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _mainDevice = new BannerWirelessDevice();
            _ApplicationLog = new AsyncObservableCollection<string>();
            TrafficWatcherCommand = new WatcherCommand(false, null) { WatcherTitle = "Traffic watcher", TheSource = _ApplicationLog };

            // The status text clears itself a while after an operation ends, and the progress bar
            // empties a moment after it filled.
            _statusTextUpdateTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(5) };
            // Each timer stops itself on its first tick, so it fires once per start. UnlockComms
            // starts both, so the status text clears 5 seconds and the bar empties 1 second after
            // an operation ends.
            _statusTextUpdateTimer.Tick += (s, e) => { _statusTextUpdateTimer.Stop(); StatusText = ""; };
            _progBarUpdateTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            _progBarUpdateTimer.Tick += (s, e) => { _progBarUpdateTimer.Stop(); MainProgBarValue = 0; };

            // Both the command cancel and the register viewer cancel go to the token of the
            // operation that currently holds the comms.
            AsyncCommand.CancellationAction = CancelRunningOperation;
            RegisterViewControl.CancellationAction = CancelRunningOperation;
            _currentRegisterViewerVM = new RegisterViewControl()
            {
                RemoteReadFunction = RegisterViewRead,
                RemoteWriteFunction = RegisterViewWrite,
            };
            GetISMRadioIDCommand = new DXMISMCommand(() => ISMRadioID(false));
            SetISMRadioIDCommand = new DXMISMCommand(() => ISMRadioID(true));

            // The boot loader drives the same device object, so reprogramming shares the
            // connection and the comms lock with everything else. The version strings start empty
            // until a signature is read.
            _bootLoader = new BootLoader(_mainDevice);
            _currentBootLoader = new BootLoaderInformation();
            _currentDeviceVersions = new HexAndEEPVersions() { DeviceHexPNAndVersion = "", DeviceEEPROMPNAndVersion = "" };
            ReprogramControl.ReadSignature = ReadSignature;
            ReprogramControl.ReadEntireHexFromDevice = autoBoot => ReadDeviceMemory(autoBoot, false);
            ReprogramControl.ReadEntireEEPROMFromDevice = autoBoot => ReadDeviceMemory(autoBoot, true);
            ReprogramControl.GetHexNumberAndVersionFromFile = file => Task.Run(() => BootLoader.PartNumberAndVersion(BootLoader.ReadImageFile(file, CurrentBootLoader, false)));
            ReprogramControl.GetEEPROMNumberAndVersionFromFile = file => Task.Run(() => BootLoader.PartNumberAndVersion(BootLoader.ReadImageFile(file, CurrentBootLoader, true)));
            ReprogramControl.WriteHexToDevice = (image, autoBoot, verify) => WriteDeviceMemory(image, autoBoot, verify, false);
            ReprogramControl.WriteEEPROMToDevice = (image, autoBoot, verify) => WriteDeviceMemory(image, autoBoot, verify, true);

            // ConfigurationInit comes last; among other things it resets
            // CommsBlockedCommand.CommsInUse and asks for a command requery.
            ConnectionInit();
            ConfigurationInit();
        }
        #endregion Constructor

        #region Comms lock and status
        /// <summary>
        /// Takes the comms for one operation of the given number of progress steps, with a stop
        /// token of its own for the cancel action. Only a connection attempt may take them while
        /// not connected.
        /// </summary>
        private bool LockComms(string action, bool connecting = false, int progressSteps = 4)
        {
            // Test and set happen inside one lock, so only one caller can move _usingComms from
            // false to true. A caller that finds the comms busy, or no connection when not
            // connecting, gets false and must skip its work.
            lock (_commsLock)
            {
                if (_usingComms || !(connecting || Connected))
                {
                    return false;
                }
                _usingComms = true;
            }
            // The timers belong to the dispatcher thread, so stopping them is posted there. This
            // keeps a timer from clearing the new status text or emptying the bar while the
            // operation runs.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _statusTextUpdateTimer.Stop();
                _progBarUpdateTimer.Stop();
            }));
            // A fresh source means a cancel left over from the last operation does not stop this
            // one.
            _AppWideTokenSource = new CancellationTokenSource();
            _mainDevice.StopToken = _AppWideTokenSource.Token;
            UsingTheComms = true;
            AsyncCommand.CommsAvailable = false;
            // The bar is rescaled to this operation's steps and emptied; for example three steps
            // make each IntProgressBarUpdater(1) one third of the bar.
            MainProgBarMax = progressSteps;
            MainProgBarValue = 0;
            StatusText = action;
            // The register viewer passes an empty action so its short reads and writes leave no
            // start entry in the log; UnlockComms still logs their result.
            if (!string.IsNullOrEmpty(action))
            {
                AddToAppWatcher(action, DisplayStatus.Info);
            }
            return true;
        }

        /// <summary>
        /// Publishes the result, fills the bar, then releases the comms. Nothing here tests whether
        /// the comms were held, so it must only follow a LockComms call that returned true.
        /// </summary>
        private void UnlockComms(string result, DisplayStatus status)
        {
            LastAppResultString = result;
            StatusText = result;
            AddToAppWatcher(result, status);
            MainProgBarValue = MainProgBarMax;
            UsingTheComms = false;
            AsyncCommand.CommsAvailable = true;
            // The flag is cleared only after the status has been published, so a new operation
            // cannot start before this one's result is shown.
            lock (_commsLock)
            {
                _usingComms = false;
            }
            // The timers are started on the dispatcher thread; the requery lets commands re-enable
            // themselves now that the comms are free.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _statusTextUpdateTimer.Start();
                _progBarUpdateTimer.Start();
                CommandManager.InvalidateRequerySuggested();
            }));
        }

        private void IntProgressBarUpdater(int steps)
        {
            // The value is clamped to the maximum; for example with a maximum of 4 and a value of
            // 4, a further step keeps it at 4.
            MainProgBarValue = Math.Min(MainProgBarValue + steps, MainProgBarMax);
        }

        private void AddToAppWatcher(string entry, DisplayStatus status)
        {
            // Each entry gets the local time to the millisecond and the status name, for example
            // "09:15:02.481 Success: Device restored".
            _ApplicationLog.Add(string.Format("{0:HH:mm:ss.fff} {1}: {2}", DateTime.Now, status, entry));
        }

        private void CancelRunningOperation()
        {
            try
            {
                // Cancel on a disposed CancellationTokenSource throws ObjectDisposedException,
                // which is ignored so a late cancel does nothing.
                _AppWideTokenSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // the operation has already ended
            }
        }

        public int MainProgBarMax
        {
            get { return _mainProgBarMax; }
            set { _mainProgBarMax = value; NotifyPropertyChanged(nameof(MainProgBarMax)); }
        }

        public int MainProgBarValue
        {
            get { return _mainProgBarValue; }
            set { _mainProgBarValue = value; NotifyPropertyChanged(nameof(MainProgBarValue)); }
        }

        public string LastAppResultString
        {
            get { return _lastAppResultString; }
            set { _lastAppResultString = value; NotifyPropertyChanged(nameof(LastAppResultString)); }
        }

        public string StatusText
        {
            get { return _StatusText; }
            set { _StatusText = value; NotifyPropertyChanged(nameof(StatusText)); }
        }

        public bool UsingTheComms
        {
            get { return _usingTheComms; }
            set { _usingTheComms = value; NotifyPropertyChanged(nameof(UsingTheComms)); }
        }

        public string AppVersion
        {
            // The version comes from the assembly that holds BaseVM, written in its four-part form
            // after "Version ".
            get { return "Version " + typeof(BaseVM).Assembly.GetName().Version.ToString(); }
        }

        public ICommand TrafficWatcherCommand { get; private set; }
        #endregion Comms lock and status

        #region Connection
        public ICommand RefreshCommPortsCommand { get; private set; }
        public ICommand ConnectCommand { get; private set; }
        public ICommand ForceConnectCommand { get; private set; }

        /// <summary>
        /// Setting it also tells every command whether it may run: the connection, a local
        /// serial line for reprogramming and a DXM for its ISM radio.
        /// </summary>
        public bool Connected
        {
            // The flag lives on the device object; setting it here goes through
            // NotifyPropertyChanged, which also pushes the connection state to the commands.
            get { return _mainDevice.Connected; }
            set { _mainDevice.Connected = value; NotifyPropertyChanged(nameof(Connected)); }
        }

        public bool IsConnectedOnLocalSerial
        {
            get { return Connected && _mainDevice.Connection == Comms.ConnectionType.Serial; }
        }

        public string ConnectionStatus
        {
            get { return Connected ? "Connected (" + _mainDevice.Connection + ")" : "Not connected"; }
        }

        /// <summary>
        /// The getter checks the boxes in a fixed order: TCP, then DXM serial, then DXM TCP with or
        /// without VPN, and falls back to serial when none is checked.
        /// </summary>
        public Comms.ConnectionType ConnectType
        {
            get
            {
                if (TCPChecked) return Comms.ConnectionType.TCP;
                if (DXMSerialChecked) return Comms.ConnectionType.DXMSerial;
                if (DXMTCPChecked) return VPNChecked ? Comms.ConnectionType.DXMTCP_VPN : Comms.ConnectionType.DXMTCP;
                return Comms.ConnectionType.Serial;
            }
            // Each box is set in turn, and each setter fires ConnectionKindChanged, so one
            // assignment raises several notifications and passes through mixed states. Example:
            // DXMTCP_VPN leaves DXMTCPChecked and VPNChecked true and SerialChecked false.
            set
            {
                TCPChecked = value == Comms.ConnectionType.TCP;
                DXMSerialChecked = value == Comms.ConnectionType.DXMSerial;
                DXMTCPChecked = value == Comms.ConnectionType.DXMTCP || value == Comms.ConnectionType.DXMTCP_VPN;
                VPNChecked = value == Comms.ConnectionType.DXMTCP_VPN;
                // Serial is set last, as the fallback when no other kind is chosen.
                SerialChecked = !(TCPChecked || DXMSerialChecked || DXMTCPChecked);
            }
        }

        public bool SerialChecked
        {
            get { return _serialChecked; }
            set { _serialChecked = value; ConnectionKindChanged(nameof(SerialChecked)); }
        }

        public bool TCPChecked
        {
            get { return _tcpChecked; }
            set { _tcpChecked = value; ConnectionKindChanged(nameof(TCPChecked)); }
        }

        public bool DXMSerialChecked
        {
            get { return _dxmSerialChecked; }
            set { _dxmSerialChecked = value; ConnectionKindChanged(nameof(DXMSerialChecked)); }
        }

        public bool DXMTCPChecked
        {
            get { return _dxmTCPChecked; }
            set { _dxmTCPChecked = value; ConnectionKindChanged(nameof(DXMTCPChecked)); }
        }

        public bool VPNChecked
        {
            get { return _vpnChecked; }
            set { _vpnChecked = value; ConnectionKindChanged(nameof(VPNChecked)); }
        }

        /// <summary>
        /// Every connection box setter comes here, so ConnectType and the derived flags always
        /// follow the boxes.
        /// </summary>
        private void ConnectionKindChanged(string name)
        {
            NotifyPropertyChanged(name);
            NotifyPropertyChanged(nameof(ConnectType));
            // Example: DXMSerialChecked alone gives IsSerial true, IsTCP false and IsDXMConnection
            // true.
            IsSerial = SerialChecked || DXMSerialChecked;
            IsTCP = TCPChecked || DXMTCPChecked;
            IsDXMConnection = DXMSerialChecked || DXMTCPChecked;
        }

        /// <summary>
        /// Milliseconds to wait for a reply.
        /// </summary>
        public int Timeout
        {
            // The value is stored on the device in milliseconds; TimeoutSec follows it, for
            // example 4000 ms gives 4.0 seconds.
            get { return _mainDevice.TimeOut; }
            set { _mainDevice.TimeOut = value; TimeoutSec = value / 1000.0; NotifyPropertyChanged(nameof(Timeout)); }
        }

        public bool EchoCancellation
        {
            get { return _echoCancellation; }
            set { _echoCancellation = value; NotifyPropertyChanged(nameof(EchoCancellation)); }
        }

        public bool IsMHDeviceAddress
        {
            get { return _isMHDeviceAddress; }
            set { _isMHDeviceAddress = value; NotifyPropertyChanged(nameof(IsMHDeviceAddress)); }
        }

        public bool UseMasterPing
        {
            get { return _useMasterPing; }
            set { _useMasterPing = value; NotifyPropertyChanged(nameof(UseMasterPing)); }
        }

        /// <summary>
        /// The address of the radio the tool talks to: a slave ID, or a device address when
        /// ModbusMasterISMHID is set.
        /// </summary>
        public int ModbusMasterID
        {
            get { return _ModbusMasterID; }
            set { _ModbusMasterID = value; NotifyPropertyChanged(nameof(ModbusMasterID)); }
        }

        public bool ModbusMasterISMHID
        {
            get { return _ModbusMasterISMHID; }
            set { _ModbusMasterISMHID = value; NotifyPropertyChanged(nameof(ModbusMasterISMHID)); }
        }

        /// <summary>
        /// Reads the port names again; if the chosen port has gone, the first port found is chosen,
        /// or "" when there are none.
        /// </summary>
        private void RefreshCommPorts()
        {
            CommPortOptions = SerialPort.GetPortNames().ToList();
            if (!CommPortOptions.Contains(CommPort))
            {
                CommPort = CommPortOptions.FirstOrDefault() ?? "";
            }
        }

        /// <summary>
        /// Opens the connect dialog with the Connect tab's settings; after a connection the tab
        /// shows the settings it uses.
        /// </summary>
        private void Connect()
        {
            // The dialog gets the wrapper methods it uses to connect, force a connection and ping
            // over Modbus.
            ConfigureCommsWindow window = new ConfigureCommsWindow()
            {
                Owner = Application.Current.MainWindow,
                TryToConnect = ConnectWrapper,
                ForceToConnect = ForceConnectWrapper,
                ModbusPing = ModbusPingWrapper,
            };
            // The connection type goes first, since choosing it resets the port, timeout and baud
            // rate that follow.
            window.ConnectType = ConnectType;
            window.CommPort = CommPort;
            window.BaudRate = BaudRate;
            window.Parity = Parity;
            window.DeviceIPAddress = DeviceIPAddress;
            window.TCPPort = TCPPort;
            window.LineSilence = LineSilence;
            window.TimeoutSec = Timeout / 1000.0;
            window.Retries = Retries;
            window.ModbusID = ModbusMasterID;
            window.IsMHDeviceAddress = ModbusMasterISMHID;
            window.EchoCancellation = EchoCancellation;
            window.MasterPingAddress = MasterPingAddress;
            window.rbManual.IsChecked = !UseMasterPing;
            window.ShowDialog();
            // After the modal dialog closes, the tab takes the settings from the device only if a
            // connection was made. The timeout needs no copy, since Timeout reads the device
            // directly.
            if (Connected)
            {
                ConnectType = _mainDevice.Connection;
                CommPort = _mainDevice.CommPort;
                BaudRate = _mainDevice.BaudRate;
                Parity = _mainDevice.Parity;
                DeviceIPAddress = _mainDevice.DeviceIP;
                TCPPort = _mainDevice.TCPPort;
                LineSilence = _mainDevice.LineSilence;
                Retries = _mainDevice.Retries;
            }
        }

        /// <summary>
        /// Connects straight away with the tab's current settings and no dialog.
        /// </summary>
        private void ForceConnect()
        {
            ForceConnectWrapper(ModbusMasterISMHID, ModbusMasterID, ConnectType, BaudRate, Parity, CommPort, DeviceIPAddress, TCPPort, LineSilence, Timeout, Retries, EchoCancellation);
        }
        #endregion Connection

        #region Device access
        /// <summary>
        /// Both helpers run the blocking device call on a worker task. The slave ID and nullable
        /// device address come from the SetupMHRead reply in the callers.
        /// </summary>
        private Task<Dictionary<ushort, ushort?>> ReadMHConfigData(List<ushort> registers, int slaveID, int? deviceAddress)
        {
            return Task.Run(() => _mainDevice.DX80Multihop_ReadConfigData(slaveID, deviceAddress, registers));
        }

        /// <summary>
        /// The result is the device's success flag for the whole dictionary; the callers turn it
        /// into the success or failure message.
        /// </summary>
        private Task<bool> SendMHConfigData(Dictionary<ushort, ushort> configData, int slaveID, int? deviceAddress)
        {
            return Task.Run(() => _mainDevice.DX80Multihop_WriteConfigData(slaveID, deviceAddress, configData));
        }

        /// <summary>
        /// Reads the radio's model; a known model becomes the configuration radio's type.
        /// </summary>
        private async Task<bool> ReadMHDeviceType(int slaveID, int? deviceAddress)
        {
            // Reads one register, the model register, from the addressed radio.
            List<ushort> values = await Task.Run(() => _mainDevice.ReadHoldingRegisters(slaveID, deviceAddress, DX80MultiHopRadio.ModelRegister, 1));
            // No reply, a model of None or a value outside the MHRadioType enum all count as an
            // unknown device, and the radio type is left unchanged.
            if (values == null || values[0] == (ushort)DX80MultiHopRadio.MHRadioType.None || !Enum.IsDefined(typeof(DX80MultiHopRadio.MHRadioType), values[0]))
            {
                return false;
            }
            ConfigurationRadio.RadioType = ((DX80MultiHopRadio.MHRadioType)values[0]).ToString();
            return true;
        }

        /// <summary>
        /// The register view's read: a device address goes through slave ID 250. The timeout is
        /// in seconds.
        /// </summary>
        private List<ushort?> RegisterViewRead(int slaveID, ushort start, ushort count, int timeOut, bool isMHAddress)
        {
            List<ushort> values = null;
            if (LockComms("", false, 1))
            {
                // With a multihop address the slave ID field holds the device address, sent
                // through the route slave ID; otherwise the slave ID is used directly and no
                // device address is sent. The seconds are turned into milliseconds, for example 3
                // gives 3000.
                values = _mainDevice.ReadHoldingRegisters(isMHAddress ? BannerWirelessDevice.MultihopRouteSlaveID : slaveID, isMHAddress ? slaveID : null, start, count, timeOut * 1000);
                UnlockComms(string.Format("{0} reading {1} registers from {2}", values != null ? "Success" : "Failed", count, start),
                    values != null ? DisplayStatus.Success : DisplayStatus.Error);
            }
            // Null comes back both when the comms were busy and when the read failed; otherwise
            // every value is wrapped as a nullable ushort.
            return values?.Select(x => (ushort?)x).ToList();
        }

        /// <summary>
        /// The register view's write: the values up to the first empty cell are written.
        /// </summary>
        private bool RegisterViewWrite(int slaveID, ushort start, List<ushort?> values, int timeOut, bool isMHAddress)
        {
            bool success = false;
            // Only the leading filled cells are written; for example 5, 7, empty, 9 writes 5 and 7
            // and reports two registers.
            List<ushort> toWrite = values.TakeWhile(x => x.HasValue).Select(x => x.Value).ToList();
            // An empty first cell means nothing to write, so the comms are not taken and false is
            // returned.
            if (toWrite.Count > 0 && LockComms("", false, 1))
            {
                success = _mainDevice.WriteHoldingRegisters(isMHAddress ? BannerWirelessDevice.MultihopRouteSlaveID : slaveID, isMHAddress ? slaveID : null, start, toWrite, timeOut * 1000);
                UnlockComms(string.Format("{0} writing {1} registers from {2}", success ? "Success" : "Failed", toWrite.Count, start),
                    success ? DisplayStatus.Success : DisplayStatus.Error);
            }
            return success;
        }

        public RegisterViewControl CurrentRegisterViewer
        {
            get { return _currentRegisterViewerVM; }
        }
        #endregion Device access

        #region DXM ISM radio
        public ICommand GetISMRadioIDCommand { get; private set; }
        public ICommand SetISMRadioIDCommand { get; private set; }

        public int? CurrentISMRadioID
        {
            get { return _currentISMRadioID; }
            set { _currentISMRadioID = value; NotifyPropertyChanged(nameof(CurrentISMRadioID)); }
        }

        public int NewISMRadioID
        {
            get { return _newISMRadioID; }
            set { _newISMRadioID = value; NotifyPropertyChanged(nameof(NewISMRadioID)); }
        }

        /// <summary>
        /// Reads, or first writes, the slave ID of the DXM's ISM radio, a register of the DXM
        /// itself.
        /// </summary>
        private async Task ISMRadioID(bool write)
        {
            if (LockComms(write ? "Set ISM radio ID" : "Get ISM radio ID", false, 2))
            {
                // The ID is cast to ushort, so only its low 16 bits reach the register.
                ushort newID = (ushort)NewISMRadioID;
                // A read needs no write, so success starts true; a write goes to the DXM's own
                // slave ID with no device address.
                bool success = !write || await Task.Run(() => _mainDevice.WriteHoldingRegisters(BannerWirelessDevice.DXMSlaveID, null, DX80MultiHopRadio.ISMRadioIDRegister, new List<ushort> { newID }));
                IntProgressBarUpdater(1);
                // The register is read back after a write too, so the ID shown is what the DXM
                // holds. If the write failed nothing is read.
                List<ushort> values = success ? await Task.Run(() => _mainDevice.ReadHoldingRegisters(BannerWirelessDevice.DXMSlaveID, null, DX80MultiHopRadio.ISMRadioIDRegister, 1)) : null;
                // A failed write or read sets the shown ID to null.
                CurrentISMRadioID = values?[0];
                UnlockComms(values != null ? "ISM radio ID " + values[0] : "Unable to reach the DXM", values != null ? DisplayStatus.Success : DisplayStatus.Error);
            }
        }
        #endregion DXM ISM radio

        #region Reprogramming
        private BootLoader _bootLoader;
        private BootLoaderInformation _currentBootLoader;
        private HexAndEEPVersions _currentDeviceVersions;

        /// <summary>
        /// What the boot program told of the device; a part number of 0 until it answered.
        /// </summary>
        public BootLoaderInformation CurrentBootLoader
        {
            get { return _currentBootLoader; }
            set { _currentBootLoader = value; NotifyPropertyChanged(nameof(CurrentBootLoader)); }
        }

        public HexAndEEPVersions CurrentDeviceVersions
        {
            get { return _currentDeviceVersions; }
            set { _currentDeviceVersions = value; NotifyPropertyChanged(nameof(CurrentDeviceVersions)); }
        }

        /// <summary>
        /// Enters the boot program, runs the job on the device and leaves the boot program again,
        /// holding the comms; the device's information and versions follow what it answered.
        /// </summary>
        private async Task<T> InBootProgram<T>(string action, bool autoBoot, Func<BootLoaderInformation, T> job, Func<T, bool> succeeded)
        {
            // The result stays default(T) when the comms are busy or no boot program answers, so
            // callers get null for reference types.
            T result = default(T);
            if (LockComms(action, false, 3))
            {
                // The blocking boot loader calls run on worker tasks. A null info means no boot
                // program answered.
                BootLoaderInformation info = await Task.Run(() => _bootLoader.EnterBootProgram(autoBoot));
                IntProgressBarUpdater(1);
                // The job and the exit run only after a successful entry; without an answer the
                // boot program is not left again.
                if (info != null)
                {
                    result = await Task.Run(() => job(info));
                    IntProgressBarUpdater(1);
                    await Task.Run(() => _bootLoader.ExitBootProgram());
                }
                // Without an answer the shown information is replaced by an empty instance, whose
                // part number is 0.
                CurrentBootLoader = info ?? new BootLoaderInformation();
                // The success test is called only when a boot program answered, since && stops on
                // a null info.
                bool success = info != null && succeeded(result);
                UnlockComms(string.Format("{0}: {1}", action, info == null ? "no boot program answered" : success ? "done" : "failed"),
                    success ? DisplayStatus.Success : DisplayStatus.Error);
            }
            return result;
        }

        /// <summary>
        /// Reads the device's part number and the versions its firmware and EEPROM carry.
        /// </summary>
        private async Task ReadSignature(bool autoBoot)
        {
            // Reads the last block of the application area and of the EEPROM, at their sizes minus
            // one block, and takes the part number and version from each. Any finished read counts
            // as success.
            HexAndEEPVersions versions = await InBootProgram("Read part number", autoBoot, info => new HexAndEEPVersions()
            {
                DeviceHexPNAndVersion = BootLoader.PartNumberAndVersion(_bootLoader.ReadMemory(info, false, info.AppSize - info.Blocksize)),
                DeviceEEPROMPNAndVersion = BootLoader.PartNumberAndVersion(_bootLoader.ReadMemory(info, true, info.EEPSize - info.Blocksize)),
            }, read => true);
            // A busy comms or no answer leaves versions null, and the shown versions fall back to
            // empty strings.
            CurrentDeviceVersions = versions ?? new HexAndEEPVersions() { DeviceHexPNAndVersion = "", DeviceEEPROMPNAndVersion = "" };
        }

        private async Task<List<byte>> ReadDeviceMemory(bool autoBoot, bool eeprom)
        {
            // A read counts as a success when it returned data, not null.
            return await InBootProgram(eeprom ? "Read EEPROM" : "Read firmware", autoBoot, info => _bootLoader.ReadMemory(info, eeprom), read => read != null);
        }

        /// <summary>
        /// Writes an image; with verifyPartNumber an image made for another part is refused.
        /// </summary>
        private async Task WriteDeviceMemory(List<byte> image, bool autoBoot, bool verifyPartNumber, bool eeprom)
        {
            // The write's own true or false result decides success; with verifyPartNumber the boot
            // loader is asked to check the image's part number against the device.
            await InBootProgram(eeprom ? "Write EEPROM" : "Write firmware", autoBoot, info => _bootLoader.WriteMemory(info, eeprom, image, verifyPartNumber), written => written);
        }
        #endregion Reprogramming

        #region Notification and errors
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// A property counts as having errors as soon as it has an entry in the collection, even if
        /// its list is empty.
        /// </summary>
        public bool HasErrors
        {
            get { return ErrorCollection.Count > 0; }
        }

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            List<string> errors;
            // A null name or a property without errors gives null rather than an empty list.
            return propertyName != null && ErrorCollection.TryGetValue(propertyName, out errors) ? errors : null;
        }

        /// <summary>
        /// A change of the connection also goes to the commands' shared flags and the status bar.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // A change of Connected is pushed to the commands' shared flags before any
            // notification is raised, so bindings that react see the new state. The dependent
            // properties are announced first and Connected itself last.
            if (propertyName == nameof(Connected))
            {
                _statusIndicatorBool = Connected;
                AsyncCommand.Connected = Connected;
                AsyncCommand.CommsAvailable = !_usingComms;
                AsyncCommandOverSerial.SerialConnection = IsConnectedOnLocalSerial;
                DXMISMCommand.IsConnectedOnDXM = Connected && _mainDevice.IsDXM;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(StatusIndicatorColor)));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ConnectionStatus)));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsConnectedOnLocalSerial)));
                // This may run on a worker thread after a connect or disconnect, so the requery is
                // posted to the dispatcher.
                _dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
            }
            // Every property change, including Connected, ends with a notification under its own
            // name.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion Notification and errors

        #region Misc
        private bool _newISMRadioIDEnabled;
        private bool _editATCommand;

        private bool _NetworkReadInProgress = false;
        private ConcurrentBag<MainWindow.NetworkandDeviceInformation> _SiteSurveyAddresses = new ConcurrentBag<MainWindow.NetworkandDeviceInformation>();
        private bool _includeSiteSurvey;

        private MainWindow.NetworkandDeviceInformation _selectedDevice;

        //store the active view memory so we can move back and forth
        //between the network panel and the register panel.
        private RegisterViewControl _currentRegisterViewerVM;

        #region consts
        const string DefaultNewRadioName = "New radio type";

        //String that indicates the device ID must be a unique name
        const string UniqueName = "Please enter a unique name";
        #endregion consts

        #region fields
        //Working String data fields
        private string _NewDeviceName;


        #endregion fields
        #endregion Misc
    }
}
