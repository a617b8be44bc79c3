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

namespace MultihopConfigurationTool.ViewModels
{
    public partial class BaseVM: System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyDataErrorInfo
    {
        #region Config
        #region Props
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
        }
        private ElementsToEnable _CurrentlyEnabled = ~ElementsToEnable.None;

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

        public void ConfigurationInit()
        {
            //initialize the remap register values
            RemapRegisterValues = new List<DX80MultiHopRadio.RemapRegister>();
            for (int i = 0; i < 16; i++)
            {
                //DX80 remap registers are MODBUS IDs 101 thru 116 (inclusive)
                RemapRegisterValues.Add(new DX80MultiHopRadio.RemapRegister(index:i+101));
            }
            //initialize reset parameters
            RestoreReinitialize = false;
            RestoreSystemParameters = false;
            RestoreIO = false;
            //initialize default radio ID
            ConfigurationRadioID = 11;
            ConfigurationRadioIDIsMHID = false;
            ManualRadioSelection = true;

            //setup read and write delegates for MultihopIO command
            AsyncReadWriteMHIOPointCommand.MHReadDelegate = ReadMHIOPoint;
            AsyncReadWriteMHIOPointCommand.MHWriteDelegate = WriteMHIOPoint;
            //setupmhread delegats for counter preset command
            AsyncWriteCounterPresetCommand.PresetWriteDelegate = WritePresetValue;

            //setup commands
            ConfigurationRadio = new DX80MultiHopRadio();
            ClearConfigCommand = new CommsBlockedCommand(x =>
            {
                ConfigurationRadio.Clear();
                ConfigurationRadio.FireAllProps();
            });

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
            FireAllConfigEnableProps();

            //initialize command with communications bool
            CommsBlockedCommand.CommsInUse = false;
            CommandManager.InvalidateRequerySuggested();

        }

        #region commands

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

                IntProgressBarUpdater(1);
                reply = await SetupMHRead(ete);
                IntProgressBarUpdater(1);

                message = "Unable to locate device";
                DisplayStatus status = DisplayStatus.Error;


                if (rp != DX80MultiHopRadio.ResetParameters.None && reply.Item1)
                {
                    IntProgressBarUpdater(1);
                    success = await Task.Run(() => _mainDevice.DX80Multihop_InitializeDevice(reply.Item2, rp, reply.Item3));
                    IntProgressBarUpdater(1);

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

                UnlockComms(message, status);
                CleanupMHRead();
            }
        }
        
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
                
                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    Dictionary<ushort, ushort> configData = ConfigurationRadio.GetRemapRegistersConfiguration();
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

                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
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
                UnlockComms(message, status);
                CleanupMHRead();
            }
        }
        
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

                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get registers to query
                    List<ushort> readList = ConfigurationRadio.RemapRegistersParameters();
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
                    List<ushort> readList = Enumerable.Range(101, 16).Select(x => (ushort)x).ToList();
                    IntProgressBarUpdater(1);
                    var data = await ReadMHConfigData(readList, reply.Item2, reply.Item3);
                    IntProgressBarUpdater(1);

                    //write data received to the remappd registers
                    foreach(DX80MultiHopRadio.RemapRegister reg in RemapRegisterValues)
                    {
                        if (data.ContainsKey((ushort)reg.Index))
                        {
                            reg.Register = data[(ushort)reg.Index] ?? 1;
                        }
                    }
                    bool success = !(_AppWideTokenSource.IsCancellationRequested || (data.Keys.Count == 0));
                    status = success ? DisplayStatus.Success : DisplayStatus.Error;
                    message = string.Format("{0} read config data", success ? "Success" : "Failed");
                }
                UnlockComms(message, status);
                CleanupMHRead();
            }
            
        }

        private async Task GetAllConfigData()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            if (LockComms("Get all configuration data"))
            {
                IntProgressBarUpdater(1);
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

        private async Task GetAllParameterData()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            if (LockComms("Get all parameters"))
            {
                IntProgressBarUpdater(1);
                reply = await SetupMHRead(~(ElementsToEnable.DeviceAddressPanel | ElementsToEnable.DeviceTypePanel | ElementsToEnable.SystemParametersPanel | ElementsToEnable.RemapRegisterGrid));
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get registers to query
                    List<ushort> readList = ConfigurationRadio.RemapRegistersParameters();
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

        private async Task GetAllIOPointsData()
        {
            string message;
            Tuple<bool, int, int?, bool> reply;
            if (LockComms("Read all IO points"))
            {
                IntProgressBarUpdater(1);
                reply = await SetupMHRead(~(ElementsToEnable.DeviceAddressPanel | ElementsToEnable.DeviceTypePanel | ElementsToEnable.IOPanel));
                IntProgressBarUpdater(1);

                message = "Unable to ID device";
                DisplayStatus status = DisplayStatus.Error;

                if (reply.Item1 && !_AppWideTokenSource.IsCancellationRequested)
                {
                    //get registers to query
                    List<ushort> readList = ConfigurationRadio.AllIOPoints();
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

        private async Task SendAllIOPointsData()
        {
            string message;
            bool success;
            if (LockComms("Write all IO points"))
            {
                IntProgressBarUpdater(1);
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
        private CancellationTokenSource _CancelNetworkConnect;

        private bool _statusIndicatorBool = false;

        private string _connectButtonText = "Connect";

        private bool _isSerial = true;
        private bool _isTCP = false;

        private bool _isDXMConnection = false;
        private bool _dxmRadioOnPort5 = true;


        private int _tcpPort = 10001;

        private int _lineSilence = 300;
        private double _timeoutSec = 4;
        private int _retries = 0;

        private IPAddress _deviceIPAddress;

        private int _masterPingAddress = 1;

        private List<string> _portNames = System.IO.Ports.SerialPort.GetPortNames().ToList();
        private string _commPort;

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
        private int _mainProgBarMax = 1;
        private int _mainProgBarValue = 0;

        private int _ModbusMasterID;
        private string _lastAppResultString;
        private DisplayStatus _lastAppResultStatus;
        private string AppUpdatePath;
        private string AppUpdateVer;
        private bool _ModbusMasterISMHID;
        private string _ATResponse;
        #endregion Data properties and Field

        #endregion

        #region Device Methods

        #region Data properties and Field
        public const string ActionWithoutCancel = "Please wait";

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
