/*
 * Reads and writes a multihop radio's I/O point settings and preset counter values, and sets up,
 * restores and saves the connection settings for the device. Each device operation runs the same
 * way: LockComms gates it, SetupMHRead makes a new cancellation token, narrows the enabled UI,
 * resolves the address and may re-identify the radio, then the device call runs, then UnlockComms
 * reports the result and CleanupMHRead undoes the setup. ConnectionInit sets defaults and then
 * lets LoadLastCommsSettings replace them with saved values that pass range checks. ConnectWrapper
 * and ModbusPingWrapper push the chosen settings into _mainDevice, query the device, and save the
 * settings through SaveApplicationCommsSettings only when the query succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Resources;
using System.Windows;
using Xceed.Wpf.Toolkit;
using Banner.BootLoaderLibrary;
using System.Net.NetworkInformation;
using System.Threading;
using static MultihopConfigurationTool.DX80MultiHopRadio;
using static System.Net.Mime.MediaTypeNames;

namespace MultihopConfigurationTool.ViewModels
{
    public partial class BaseVM : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Disables the point's controls, confirms the radio, and reads the point's registers into
        /// it. The controls are turned on again unless the radio type changed and the point was
        /// not found exactly once in the new radio's list.
        /// </summary>
        private async System.Threading.Tasks.Task ReadMHIOPoint(IMultihopParameters pointtoread)
        {
            // The operation runs only when LockComms returns true; otherwise the point is left
            // alone. The last argument equals the four IntProgressBarUpdater(1) steps made along
            // the full success path.
            if (LockComms("", false, 4))
            {
                // Stays -1 for any type other than MHInput or MHOutput, so the status text then
                // ends in "0".
                int thepoint = -1;

                string finalupdate = "Reading ";

                // Disables the point's controls first, so they cannot be edited while the
                // registers are read.
                switch (pointtoread)
                {
                    case MHInput _:
                        {
                            thepoint = (pointtoread as MHInput).IONumber;
                            (pointtoread as MHInput).IsEnabled = false;
                            (pointtoread as MHInput).PresetControlEnabled = false;
                            (pointtoread as MHInput).SendUniversalPresetControlEnabled = false;
                            (pointtoread as MHInput).SendDiscretePresetControlEnabled = false;
                            finalupdate += " input ";
                            break;
                        }

                    case MHOutput _:
                        {
                            thepoint = (pointtoread as MHOutput).IONumber;
                            (pointtoread as MHOutput).IsEnabled = false;
                            finalupdate += " output ";
                            break;
                        }

                    default:
                        {
                            finalupdate = "Unable to read point";
                            break;
                        }
                }

                // IONumber is shown one-based: an input with IONumber 3 is announced as input 4.
                finalupdate += (thepoint + 1).ToString();
                AddToAppWatcher(finalupdate, DisplayStatus.Info);

                IntProgressBarUpdater(1);
                // The tuple holds, in order, whether the radio was identified, the Modbus slave
                // ID, the multihop address (or null), and whether the radio type changed.
                var ret = await SetupMHRead(ElementsToEnable.SystemParametersPanel |
                                            ElementsToEnable.RemapRegisterGrid |
                                            ElementsToEnable.IOPanel |
                                            ElementsToEnable.RemapRegisterValuesGrid);

                IntProgressBarUpdater(1);
                bool proceed = false;
                // Point lookup happens only when the radio was identified or selected by hand.
                if (ret.Item1)
                {
                    if (pointtoread is MHInput)
                    {
                        // The point must match exactly one entry by IONumber in the current
                        // radio's inputs; zero or duplicate matches stop the read.
                        var thepointarray = from x in ConfigurationRadio.Inputs where x.IONumber == thepoint select x;
                        proceed = thepointarray.ToArray().Count() == 1;

                        // When the radio type changed, the registers are read into the matching
                        // entry from the current radio's list instead of the object passed in.
                        if ((ret.Item4) && proceed)
                        {
                            pointtoread = thepointarray.First();
                        }
                    }
                    else if (pointtoread is MHOutput)
                    {
                        var thepointarray = from x in ConfigurationRadio.Outputs where x.IONumber == thepoint select x;
                        proceed = thepointarray.ToArray().Count() == 1;

                        if ((ret.Item4) && proceed)
                        {
                            pointtoread = thepointarray.First();
                        }
                    }
                    else
                    {
                        proceed = false;
                    }

                    if (!proceed)
                    {
                        finalupdate = "Unable to read IO point";
                    }

                }

                // Stays Error unless the read below completes without cancellation.
                DisplayStatus finalstatus = DisplayStatus.Error;
                if (proceed && ret.Item1)
                {
                    // Disables controls again because pointtoread may now be the list entry rather
                    // than the object disabled in the switch.
                    if (pointtoread is MHInput)
                    {
                        (pointtoread as MHInput).IsEnabled = false;
                        (pointtoread as MHInput).PresetControlEnabled = false;
                        (pointtoread as MHInput).SendUniversalPresetControlEnabled = false;
                        (pointtoread as MHInput).SendDiscretePresetControlEnabled = false;
                    }
                    else if (pointtoread is MHOutput)
                    {
                        (pointtoread as MHOutput).IsEnabled = false;
                    }

                    // The point lists its own registers; ReadMHConfigData reads them at the slave
                    // ID and multihop address from SetupMHRead, and the point takes the result.
                    var registerstoread = pointtoread.RegistersToRead();
                    IntProgressBarUpdater(1);
                    pointtoread.SetConfigurationData(await ReadMHConfigData(registerstoread, ret.Item2, ret.Item3));
                    IntProgressBarUpdater(1);

                    // A cancelled token is reported as a failure, although SetConfigurationData
                    // has already run.
                    if (!_AppWideTokenSource.IsCancellationRequested)
                    {

                        finalupdate = "Good read";
                        finalstatus = DisplayStatus.Success;

                    }
                    else
                    {
                        finalupdate = "Failed to read IO point";
                    }
                }
                else
                {
                    // Reached when identification failed or the point was not found exactly once,
                    // so the "Unable to read IO point" text set above is replaced by this one.
                    finalupdate = "Failed to identify radio";
                }

                // Controls come back on when the point was found or the radio type did not change;
                // after a type change with no single match, the point stays disabled.
                if (proceed || !ret.Item4)
                {
                    if (pointtoread is MHInput)
                    {
                        (pointtoread as MHInput).IsEnabled = true;
                        (pointtoread as MHInput).PresetControlEnabled = true;
                        (pointtoread as MHInput).SendUniversalPresetControlEnabled = true;
                        (pointtoread as MHInput).SendDiscretePresetControlEnabled = true;
                    }
                    else if (pointtoread is MHOutput)
                    {
                        (pointtoread as MHOutput).IsEnabled = true;
                    }
                }

                // UnlockComms reports the final message before CleanupMHRead disposes the token
                // source and lets all UI elements back on.
                UnlockComms(finalupdate, finalstatus);
                CleanupMHRead();
            }
        }

        /// <summary>
        /// Sends a preset counter value, given as high and low words, to the register at start on
        /// the identified radio; isuniversal is passed through to the device call unchanged.
        /// </summary>
        private async System.Threading.Tasks.Task WritePresetValue(ushort start, ushort presetHigh, ushort presetLow, bool isuniversal)
        {

            if (LockComms("Writing preset counter value", false, 4))
            {
                IntProgressBarUpdater(1);
                // Unlike the I/O point operations, this leaves every UI element group enabled
                // during the write.
                var ret = await SetupMHRead(ElementsToEnable.All);
                IntProgressBarUpdater(1);

                var finalupdate = "Failed writing preset counter";
                DisplayStatus finalstatus = DisplayStatus.Error;
                IntProgressBarUpdater(1);
                // Writes only when the radio was identified and its type did not change during
                // identification.
                if (ret.Item1 && !ret.Item4)
                {
                    // The blocking device call runs on a thread-pool task so the UI thread stays
                    // free; its bool says whether the write succeeded.
                    var val = await System.Threading.Tasks.Task.Run(() =>
                    {
                        return _mainDevice.DX80Multihop_SendPresetCounterValue(ret.Item2, start, presetHigh, presetLow, ret.Item3, isuniversal);
                    });
                    IntProgressBarUpdater(1);

                    // Success needs both a true result and no cancellation; otherwise the default
                    // failure text stays.
                    if (!_AppWideTokenSource.IsCancellationRequested && val)
                    {
                        finalupdate = "Wrote preset counter";
                        finalstatus = DisplayStatus.Success;
                    }
                }
                else if (ret.Item4)
                {
                    finalupdate = "Radio type changed. Aborting write";
                }
                else
                {
                    finalupdate = "Failed to identify radio";
                }

                UnlockComms(finalupdate, finalstatus);
                CleanupMHRead();
            }
        }

        /// <summary>
        /// Sends a point's configuration data to the radio. Unlike the read, it never switches to
        /// the list entry, and it refuses to write when the radio type changed.
        /// </summary>
        private async System.Threading.Tasks.Task WriteMHIOPoint (IMultihopParameters pointtowrite)
        {
            if (LockComms("", false, 4))
            {
                int thepoint = -1;

                string finalupdate = "Writing ";

                switch (pointtowrite)
                {
                    case MHInput _:
                        {
                            thepoint = (pointtowrite as MHInput).IONumber;
                            (pointtowrite as MHInput).IsEnabled = false;
                            (pointtowrite as MHInput).PresetControlEnabled = false;
                            (pointtowrite as MHInput).SendUniversalPresetControlEnabled = false;
                            (pointtowrite as MHInput).SendDiscretePresetControlEnabled = false;
                            finalupdate += " input ";
                            break;
                        }

                    case MHOutput _:
                        {
                            thepoint = (pointtowrite as MHOutput).IONumber;
                            (pointtowrite as MHOutput).IsEnabled = false;
                            finalupdate += " output ";
                            break;
                        }

                    default:
                        {
                            finalupdate = "Unable to read point";
                            break;
                        }
                }

                finalupdate += (thepoint + 1).ToString();
                AddToAppWatcher(finalupdate, DisplayStatus.Info);

                // Starts true, so if identification fails the point check is skipped; the write is
                // still blocked by the ret.Item1 test further down.
                bool proceed = true;

                IntProgressBarUpdater(1);
                // Same UI restriction and tuple as the read path.
                var ret = await SetupMHRead(ElementsToEnable.SystemParametersPanel |
                                            ElementsToEnable.RemapRegisterGrid |
                                            ElementsToEnable.IOPanel |
                                            ElementsToEnable.RemapRegisterValuesGrid);
                IntProgressBarUpdater(1);

                // The point must appear exactly once by IONumber in the current radio's inputs or
                // outputs before anything is sent.
                if (ret.Item1 && !ret.Item4)
                {

                    if (pointtowrite is MHInput)
                    {
                        var thepointarray = from x in ConfigurationRadio.Inputs where x.IONumber == thepoint select x;
                        proceed = thepointarray.ToArray().Count() == 1;
                    }
                    else if (pointtowrite is MHOutput)
                    {
                        var thepointarray = from x in ConfigurationRadio.Outputs where x.IONumber == thepoint select x;
                        proceed = thepointarray.ToArray().Count() == 1;
                    }
                    else
                    {
                        proceed = false;
                    }

                    if (!proceed)
                    {
                        finalupdate = "Unable to write IO point";
                    }
                }

                // Replaces any earlier text. If the point was not found on an identified,
                // unchanged radio, none of the branches below apply, so the user sees this
                // message.
                finalupdate = "Failed writing IO point";
                DisplayStatus finalstatus = DisplayStatus.Error;
                if (proceed && ret.Item1 && !ret.Item4)
                {
                    // The point supplies its own data; SendMHConfigData returns true only on a
                    // successful send.
                    var configdata = pointtowrite.GetConfigurationData();
                    IntProgressBarUpdater(1);
                    var result = await SendMHConfigData(configdata, ret.Item2, ret.Item3);
                    IntProgressBarUpdater(1);


                    // A cancelled token is reported as a failure even if the send returned true.
                    if (!_AppWideTokenSource.IsCancellationRequested && result)
                    {
                        finalupdate = "Wrote IO board IO point";
                        finalstatus = DisplayStatus.Success;
                    }
                }
                else if (ret.Item4)
                {
                    finalupdate = "Radio type changed. Aborting write";
                }
                else if (!ret.Item1)
                {
                    finalupdate = "Failed to identify IO board";
                }

                // Controls are turned back on only when the radio type did not change; after a
                // type change the passed point stays disabled.
                if (pointtowrite is MHInput && !ret.Item4)
                {
                    (pointtowrite as MHInput).IsEnabled = true;
                    (pointtowrite as MHInput).PresetControlEnabled = true;
                    (pointtowrite as MHInput).SendUniversalPresetControlEnabled = true;
                    (pointtowrite as MHInput).SendDiscretePresetControlEnabled = true;
                }
                else if (pointtowrite is MHOutput && !ret.Item4)
                {
                    thepoint = (pointtowrite as MHOutput).IONumber;
                    (pointtowrite as MHOutput).IsEnabled = true;
                }

                // The same order as the read: report the result first, then release the token and
                // UI state.
                UnlockComms(finalupdate, finalstatus);
                CleanupMHRead();
            }
        }

        /// <summary>
        /// Prepares one device operation and returns (identified, slave ID, multihop address, radio
        /// type changed). Every call must be paired with CleanupMHRead, which disposes the token
        /// source made here.
        /// </summary>
        private async System.Threading.Tasks.Task<Tuple<bool, int, int?, bool>> SetupMHRead(ElementsToEnable thingsToEnable)
        {
            // A new token source for each operation, shared with _mainDevice, so a cancellation
            // ends only the current operation's device calls.
            _AppWideTokenSource = new System.Threading.CancellationTokenSource();
            _mainDevice.StopToken = _AppWideTokenSource.Token;
            _CurrentlyEnabled = thingsToEnable;
            // Raises change notifications for every ElementsToEnable name, so bindings read the
            // new _CurrentlyEnabled mask.
            FireAllConfigEnableProps();
            CommsBlockedCommand.CommsInUse = true;
            // Makes WPF query CanExecute again so commands see CommsInUse straight away.
            CommandManager.InvalidateRequerySuggested();

            int Slid = 0;
            int? MHaddr = null;
            DeviceConfigSetAddress(out Slid, out MHaddr);

            // With manual radio selection the device is not queried: the result is true and the
            // type cannot change, so Item4 is false.
            bool bret = ManualRadioSelection;
            string formerRadio = ConfigurationRadio.RadioType;

            // If cancellation was already requested, the radio is not queried and bret stays
            // false.
            if (!bret && !_AppWideTokenSource.IsCancellationRequested)
            {
                bret = await ReadMHDeviceType(Slid, MHaddr);
            }

            // Any change ReadMHDeviceType makes to ConfigurationRadio.RadioType shows up here as
            // Item4 = true.
            bool radioIDChanged = formerRadio!=ConfigurationRadio.RadioType;

            return new Tuple<bool, int, int?, bool>(bret, Slid, MHaddr, radioIDChanged);
        }

        /// <summary>
        /// Undoes SetupMHRead: disposes the token source, enables all elements again, clears the
        /// comms-in-use flag and refreshes bindings and commands.
        /// </summary>
        private void CleanupMHRead()
        {
            _AppWideTokenSource.Dispose();
            _CurrentlyEnabled = ElementsToEnable.All;
            CommsBlockedCommand.CommsInUse = false;
            FireAllConfigEnableProps();
            CommandManager.InvalidateRequerySuggested();
        }

        private void FireAllConfigEnableProps()
        {
            // Enum.GetNames returns every member name, so each flag property, including combined
            // ones such as All, is notified.
            string[] enablestrings = Enum.GetNames(typeof(ElementsToEnable));
            foreach (string nextstr in enablestrings)
            {
                NotifyPropertyChanged(nextstr);
            }
        }

        /// <summary>
        /// A multihop ID is sent through MultihopRouteSlaveID with the ID as the multihop address;
        /// any other ID is used directly as the Modbus slave ID, with no multihop address.
        /// </summary>
        private void DeviceConfigSetAddress(out int tslid, out int? mhaddr)
        {
            if (ConfigurationRadioIDIsMHID)
            {
                mhaddr = ConfigurationRadioID;
                tslid = BannerWirelessDevice.MultihopRouteSlaveID;
            }
            else
            {
                tslid = ConfigurationRadioID;
                mhaddr = null;
            }
        }

        /// <summary>
        /// Sets default connection values, then LoadLastCommsSettings replaces those that have
        /// valid saved values. The defaults must come first, or a bad saved value would leave a
        /// field unset.
        /// </summary>
        private void ConnectionInit()
        {
            Connected = false;
            UsingTheComms = false;
            _statusIndicatorBool = false;

            ConnectButtonText = "Connect";
            IsSerial = false;
            IsTCP = false;
            DXMRadioOnPort5 = false;

            TCPPort = 502;
            LineSilence = 55;
            TimeoutSec = 5.0;
            Retries = 3;


            DeviceIPAddress = new System.Net.IPAddress(0);
            MasterPingAddress = 0;
            CommPortOptions = SerialPort.GetPortNames().ToList();
            // Falls back to an empty string when the machine has no serial ports.
            CommPort = CommPortOptions.Count > 0 ? CommPortOptions[0] : "";
            BaudRateOptions = new List<int>(){1200,
                                               2400,
                                               9600,
                                               19200,
                                               38400,
                                               115200};
            // The default 19200 is one of the listed options, so the selector starts on a valid
            // item.
            BaudRate = 19200;
            ParityOptions = new List<Parity>(){Parity.None,
                                                Parity.Odd,
                                                Parity.Even};
            Parity = ParityOptions[0];

            ModbusID = 11;
            EchoCancellation = false;

            IsMHDeviceAddress = false;
            UseMasterPing = true;


            SerialChecked = true;
            TCPChecked = false;
            DXMSerialChecked = false;
            DXMTCPChecked = false;
            VPNChecked = false;


            LoadLastCommsSettings();

            // Commands are created after the settings load, so their first use sees the loaded
            // values.
            RefreshCommPortsCommand = new ActionCommand(RefreshCommPorts);
            ConnectCommand = new ActionCommand(Connect);
            ForceConnectCommand = new ActionCommand(ForceConnect);
        }

        /// <summary>
        /// Pushes the given settings into _mainDevice and asks the device for its role;
        /// RadioRole.None means failure. Returns None without contacting the device when LockComms
        /// refuses.
        /// </summary>
        private DX80MultiHopRadio.RadioRole ConnectWrapper(bool isDeviceID, int deviceID, Comms.ConnectionType commType, int Baud, Parity parity, string commPort, IPAddress iP, int port, int lineSilence, int timeout, int retry, CancellationToken token)
        {
            DX80MultiHopRadio.RadioRole theRole = RadioRole.None;
            if (LockComms("Connection Attempt", true, 2))
            {

                // Serial and DXM serial connections set only serial fields; every other type sets
                // only IP and port, and leaves the other group's values as they were.
                if ((commType == Comms.ConnectionType.Serial) || (commType == Comms.ConnectionType.DXMSerial))
                {
                    _mainDevice.BaudRate = Baud;
                    _mainDevice.Parity = parity;
                    _mainDevice.CommPort = commPort;
                }
                else
                {
                    _mainDevice.DeviceIP = iP;
                    _mainDevice.TCPPort = port;
                }

                _mainDevice.TimeOut = timeout;
                _mainDevice.Retries = retry;
                _mainDevice.LineSilence = lineSilence;
                _mainDevice.Connection = commType;
                // Places 5 in the high byte when the radio is on port 5: 256 × 5 = 1280 (0x0500);
                // otherwise 0.
                _mainDevice.DXMRemotePortFlag = (ushort)(DXMRadioOnPort5 ? 256 * 5 : 0);
                // Marked connected before the role query, then set false again below if the query
                // fails.
                _mainDevice.Connected = true;
                _mainDevice.StopToken = token;

                IntProgressBarUpdater(1);
                // As in DeviceConfigSetAddress, a multihop device ID is routed through
                // MultihopRouteSlaveID; otherwise deviceID is the slave ID.
                if (isDeviceID)
                {
                    theRole = _mainDevice.DX80Multihop_GetRole(BannerWirelessDevice.MultihopRouteSlaveID, deviceID, null);

                }
                else
                {
                    theRole = _mainDevice.DX80Multihop_GetRole(deviceID, null, null);
                }
                IntProgressBarUpdater(1);

                if (theRole != RadioRole.None)
                {
                    // Settings are saved only after a successful role query. The ushort cast wraps
                    // out-of-range IDs, for example 70000 becomes 4464.
                    SaveApplicationCommsSettings(isDeviceID, (ushort)deviceID);
                }

                if (theRole != RadioRole.None)
                {
                    _mainDevice.Connected = true;
                    UnlockComms("Connected to device.", DisplayStatus.Success);
                }
                else
                {
                    _mainDevice.Connected = false;
                    UnlockComms("Unable to connect to device", DisplayStatus.Error);
                }

                // Raises these notifications whether the attempt worked or not, so bindings follow
                // _mainDevice.Connected either way.
                NotifyPropertyChanged(nameof(Connected));
                NotifyPropertyChanged(nameof(IsConnectedOnLocalSerial));

            }

            return theRole;
        }

        /// <summary>
        /// Raises the timeout if it is too low, writes the current _mainDevice settings to the user
        /// settings store, and copies the ID, address kind and timeout into the view model.
        /// </summary>
        private void SaveApplicationCommsSettings(bool isDeviceID, ushort deviceID)
        {
            if (_mainDevice.TimeOut < 2 * _mainDevice.LineSilence) //make sure we don't set the timeout too low.
            {
                // Example: line silence 55 and timeout 100 gives 100 < 110, so the timeout becomes
                // 165.
                _mainDevice.TimeOut = 3 * _mainDevice.LineSilence;
            }

            //save the settings
            Properties.Settings.Default.LastConnection = _mainDevice.Connection.ToString("g");
            Properties.Settings.Default.LastCommPort = _mainDevice.CommPort;
            Properties.Settings.Default.LastIPAddress = _mainDevice.DeviceIP.ToString();
            Properties.Settings.Default.LastPort = _mainDevice.TCPPort;
            Properties.Settings.Default.LastGatewayModbusID = deviceID;
            Properties.Settings.Default.LastBaudRate = _mainDevice.BaudRate;
            Properties.Settings.Default.LastParity = _mainDevice.Parity.ToString();
            Properties.Settings.Default.LastLineSilence = _mainDevice.LineSilence;
            Properties.Settings.Default.LastAddressIsMH = isDeviceID;
            Properties.Settings.Default.LastTimeout = _mainDevice.TimeOut;
            Properties.Settings.Default.LastRetries = _mainDevice.Retries;
            Properties.Settings.Default.LastMasterPingAddress = this.MasterPingAddress;
            Properties.Settings.Default.LastUseEchoCancellation = this.EchoCancellation;
            Properties.Settings.Default.Save();

            // Keeps the view model in step with what was just saved, including any raised timeout.
            ModbusMasterID = deviceID;
            ModbusMasterISMHID = isDeviceID;
            Timeout = _mainDevice.TimeOut;
        }

        /// <summary>
        /// Restores each saved setting only if it passes its range check. Otherwise the current
        /// value stays, or a fixed fallback is used where an else branch exists.
        /// </summary>
        public void LoadLastCommsSettings()
        {
            if ((Properties.Settings.Default.LastPort > 0) && (Properties.Settings.Default.LastPort <= 65535))
            {
                _mainDevice.TCPPort = Properties.Settings.Default.LastPort;
                TCPPort = Properties.Settings.Default.LastPort;
            }

            // Any saved ID from 1 to 65535 is accepted; otherwise ModbusMasterID keeps its current
            // value.
            if ((Properties.Settings.Default.LastGatewayModbusID != 0) && (Properties.Settings.Default.LastGatewayModbusID >= 1) && (Properties.Settings.Default.LastGatewayModbusID <= 65535))
            {
                ModbusMasterID = Properties.Settings.Default.LastGatewayModbusID;
            }

            ModbusMasterISMHID = Properties.Settings.Default.LastAddressIsMH;

            System.Net.IPAddress outip = new System.Net.IPAddress(0);
            // Saved addresses that are blank or do not parse are ignored, and the existing address
            // stays.
            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.LastIPAddress) && IPAddress.TryParse(Properties.Settings.Default.LastIPAddress, out outip))
            {
                _mainDevice.DeviceIP = outip;
                DeviceIPAddress = outip;
            }

            // Uses the saved port only if it still exists; otherwise the first available port, or
            // null when none exist, because FirstOrDefault on an empty array returns null.
            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.LastCommPort) && SerialPort.GetPortNames().Contains(Properties.Settings.Default.LastCommPort))
            {
                _mainDevice.CommPort = Properties.Settings.Default.LastCommPort;
                CommPort = Properties.Settings.Default.LastCommPort;
            }
            else
            {
                _mainDevice.CommPort = SerialPort.GetPortNames().FirstOrDefault();
                CommPort = SerialPort.GetPortNames().FirstOrDefault();
            }

            Parity outpar = Parity.None;
            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.LastParity) && Enum.TryParse(Properties.Settings.Default.LastParity, out outpar))
            {
                _mainDevice.Parity = outpar;
                Parity = outpar;
            }

            // Rounds a saved rate up to the next listed rate: 4800 becomes 9600 and 57600 becomes
            // 115200. A negative value matches no range and becomes 115200, and zero leaves the
            // rate unchanged.
            if (Properties.Settings.Default.LastBaudRate != 0)
            {
                int baudval = 19200;
                if ((Properties.Settings.Default.LastBaudRate > 0) && (Properties.Settings.Default.LastBaudRate <= 1200))
                {
                    baudval = 1200;
                }
                else if ((Properties.Settings.Default.LastBaudRate > 1200) && (Properties.Settings.Default.LastBaudRate <= 2400))
                {
                    baudval = 2400;
                }
                else if ((Properties.Settings.Default.LastBaudRate > 2400) && (Properties.Settings.Default.LastBaudRate <= 9600))
                {
                    baudval = 9600;
                }
                else if ((Properties.Settings.Default.LastBaudRate > 9600) && (Properties.Settings.Default.LastBaudRate <= 19200))
                {
                    baudval = 19200;
                }
                else if ((Properties.Settings.Default.LastBaudRate > 19200) && (Properties.Settings.Default.LastBaudRate <= 38400))
                {
                    baudval = 38400;
                }
                else
                {
                    baudval = 115200;
                }

                _mainDevice.BaudRate = baudval;
                BaudRate = baudval;
            }

            Comms.ConnectionType outconn = Comms.ConnectionType.None;
            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.LastConnection) && Enum.TryParse(Properties.Settings.Default.LastConnection, out outconn))
            {
                // A saved VPN connection type is restored as plain DXM TCP.
                if (outconn == Comms.ConnectionType.DXMTCP_VPN)
                {
                    outconn = Comms.ConnectionType.DXMTCP;
                }

                _mainDevice.Connection = outconn;
                ConnectType = outconn;
            }

            // Accepted values are above 55 and up to 60000; anything else, including 55 itself,
            // gives 55.
            if ((Properties.Settings.Default.LastLineSilence > 55) && (Properties.Settings.Default.LastLineSilence <= 60000))
            {
                _mainDevice.LineSilence = Properties.Settings.Default.LastLineSilence;
                LineSilence = Properties.Settings.Default.LastLineSilence;
            }
            else
            {
                _mainDevice.LineSilence = 55;
                LineSilence = 55;
            }

            // Line silence is checked first because it sets the lower limit here: with 55, a saved
            // timeout must be over 165 and at most 200000, or it becomes 5000.
            if ((Properties.Settings.Default.LastTimeout > 3 * _mainDevice.LineSilence) && (Properties.Settings.Default.LastTimeout <= 200000))
            {
                _mainDevice.TimeOut = Properties.Settings.Default.LastTimeout;
                Timeout = Properties.Settings.Default.LastTimeout;
            }
            else
            {
                _mainDevice.TimeOut = 5000;
                Timeout = 5000;
            }

            // A saved value of 1 or less, or over 100, falls back to 3 retries.
            if ((Properties.Settings.Default.LastRetries > 1) && (Properties.Settings.Default.LastRetries <= 100))
            {
                _mainDevice.Retries = Properties.Settings.Default.LastRetries;
                Retries = Properties.Settings.Default.LastRetries;
            }
            else
            {
                _mainDevice.Retries = 3;
                Retries = 3;
            }

            // Only addresses 0 to 5 are kept; anything else becomes 0.
            if ((Properties.Settings.Default.LastMasterPingAddress >= 0) && (Properties.Settings.Default.LastMasterPingAddress <= 5))
            {
                MasterPingAddress = Properties.Settings.Default.LastMasterPingAddress;
            }
            else
            {
                MasterPingAddress = 0;
            }

            EchoCancellation = Properties.Settings.Default.LastUseEchoCancellation;
        }

        /// <summary>
        /// Applies the settings and marks the device connected without LockComms, without asking
        /// the device anything, and without saving settings. It also sets EchoCancellation, which
        /// ConnectWrapper leaves alone.
        /// </summary>
        private void ForceConnectWrapper(bool isDeviceID, int deviceID, Comms.ConnectionType commType, int Baud, Parity parity, string commPort, IPAddress iP, int port, int lineSilence, int timeout, int retry, bool echoCancellation)
        {
            if ((commType == Comms.ConnectionType.Serial) || (commType == Comms.ConnectionType.DXMSerial))
            {
                _mainDevice.BaudRate = Baud;
                _mainDevice.Parity = parity;
                _mainDevice.CommPort = commPort;
            }
            else
            {
                _mainDevice.DeviceIP = iP;
                _mainDevice.TCPPort = port;
            }

            _mainDevice.TimeOut = timeout;
            _mainDevice.Retries = retry;
            _mainDevice.LineSilence = lineSilence;
            _mainDevice.EchoCancellation = echoCancellation;
            _mainDevice.DXMRemotePortFlag = (ushort)(DXMRadioOnPort5 ? 256 * 5 : 0);
            _mainDevice.Connected = true;
            _mainDevice.Connection = commType;
            ModbusMasterID = deviceID;
            ModbusMasterISMHID = isDeviceID;
            Timeout = _mainDevice.TimeOut;
            NotifyPropertyChanged(nameof(Connected));
            NotifyPropertyChanged(nameof(IsConnectedOnLocalSerial));
        }

        /// <summary>
        /// Asks the device for the master address using the given ping address. Returns [slave ID,
        /// multihop address], left as [0, 0] on failure or when LockComms refuses. The
        /// MasterPingAddress parameter hides the property of the same name inside this method.
        /// </summary>
        private List<ushort> ModbusPingWrapper(int MasterPingAddress, Comms.ConnectionType CommType, int Baud, Parity Parity, string CommPort, IPAddress IP, int Port, int LineSilence, int Timeout, int Retry, CancellationToken token)
        {
            List<ushort> retslid = new List<ushort>{ 0, 0 };
            if (LockComms("Modbus Ping", true, 5))
            {

                if ((CommType == Comms.ConnectionType.Serial) || (CommType == Comms.ConnectionType.DXMSerial))
                {
                    _mainDevice.BaudRate = Baud;
                    _mainDevice.Parity = Parity;
                    _mainDevice.CommPort = CommPort;
                }
                else
                {
                    _mainDevice.DeviceIP = IP;
                    _mainDevice.TCPPort = Port;
                }

                _mainDevice.TimeOut = Timeout;
                _mainDevice.Retries = Retry;
                _mainDevice.LineSilence = LineSilence;
                _mainDevice.Connection = CommType;
                _mainDevice.DXMRemotePortFlag = (ushort)(DXMRadioOnPort5 ? 256 * 5 : 0);
                int tempmhaddr = 0;
                int tempslid = 0;

                _mainDevice.StopToken = token;
                IntProgressBarUpdater(2);
                // The out values are filled on success; the ushort casts below wrap any value
                // outside 0 to 65535.
                var result=_mainDevice.DX80Multihop_GetMasterAddress(out tempslid, out tempmhaddr, null, MasterPingAddress, null);

                IntProgressBarUpdater(2);
                string finalupdate = "Unable to connect to device";
                DisplayStatus finalstatus = DisplayStatus.Error;
                if (!result)
                {
                    _mainDevice.Connected = false;
                }
                else
                {
                    retslid[0] = (ushort)tempslid;
                    retslid[1] = (ushort)tempmhaddr;

                    // A non-zero slave ID is saved as a plain Modbus ID; otherwise the multihop
                    // address is saved as a device ID.
                    if (retslid[0] != 0)
                    {
                        SaveApplicationCommsSettings(false, retslid[0]);
                    }
                    else
                    {
                        SaveApplicationCommsSettings(true, retslid[1]);
                    }

                    _mainDevice.Connected = true;
                    finalupdate = "Connected to device";
                    finalstatus = DisplayStatus.Success;
                }

                // The final step brings the progress total to the five passed to LockComms.
                IntProgressBarUpdater(1);
                NotifyPropertyChanged(nameof(Connected));
                UnlockComms(finalupdate, finalstatus);
            }

            return retslid;
        }

        public string ConnectButtonText
        {
            get { return _connectButtonText; }
            set { _connectButtonText = value; NotifyPropertyChanged(nameof(ConnectButtonText)); }
        }
        /// <summary>
        /// Green when _statusIndicatorBool is true, otherwise red; it has no setter and is computed
        /// from that field each time it is read.
        /// </summary>
        public System.Windows.Media.Brush StatusIndicatorColor
        {
            get
            {
                if (_statusIndicatorBool)
                {
                    return System.Windows.Media.Brushes.Green;
                }

                return System.Windows.Media.Brushes.Red;
            }
        }
        public bool IsSerial
        {
            get { return _isSerial; }
            set
            {
                _isSerial = value;
                NotifyPropertyChanged(nameof(IsSerial));
            }
        }
        public bool IsTCP
        {
            get { return _isTCP; }
            set {
                _isTCP = value;
                NotifyPropertyChanged(nameof(IsTCP));
            }
        }
        public bool IsDXMConnection
        {
            get { return _isDXMConnection; }
            set { _isDXMConnection=value; NotifyPropertyChanged(nameof(IsDXMConnection)); }
        }
        /// <summary>
        /// Read only when a connection or ping is set up, to compute DXMRemotePortFlag; changing it
        /// afterwards does not affect _mainDevice until the next setup.
        /// </summary>
        public bool DXMRadioOnPort5
        {
            get { return _dxmRadioOnPort5; }
            set { _dxmRadioOnPort5=value; NotifyPropertyChanged(nameof(DXMRadioOnPort5)); }
        }
        public int TCPPort
        {
            get {return _tcpPort;}
            set { _tcpPort=value; NotifyPropertyChanged(nameof(TCPPort)); }
        }
        public int LineSilence
        {
            get { return _lineSilence; }
            set { _lineSilence = value; NotifyPropertyChanged(nameof(LineSilence)); }
        }
        /// <summary>
        /// ConnectionInit sets this to 5.0, while the loaded timeout goes to Timeout and
        /// _mainDevice.TimeOut in milliseconds-scale values such as 5000.
        /// </summary>
        public double TimeoutSec
        {
            get { return _timeoutSec; }
            set { _timeoutSec = value; NotifyPropertyChanged(nameof(TimeoutSec)); }
        }
        public int Retries
        {
            get { return _retries; }
            set { _retries = value; NotifyPropertyChanged(nameof(Retries)); }
        }

        public System.Net.IPAddress DeviceIPAddress
        {
            get
            {return _deviceIPAddress;}
            set { _deviceIPAddress=value; NotifyPropertyChanged(nameof(DeviceIPAddress)); }
        }
        /// <summary>
        /// SaveApplicationCommsSettings saves this property, not the value passed to
        /// ModbusPingWrapper.
        /// </summary>
        public int MasterPingAddress
        {
            get {return _masterPingAddress;}
            set { _masterPingAddress=value; NotifyPropertyChanged(nameof(MasterPingAddress)); }
        }
        public List<string> CommPortOptions
        {
            get { return _portNames; }
            set { _portNames = value; NotifyPropertyChanged(nameof(CommPortOptions)); }
        }
        /// <summary>
        /// May be null after LoadLastCommsSettings when no serial ports exist.
        /// </summary>
        public string CommPort
        {
            get { return _commPort; }
            set {
                _commPort = value;
                NotifyPropertyChanged(nameof(CommPort));
            }
        }
        public List<int> BaudRateOptions
        {
            get { return _baudRateOptions; }
            set {
                _baudRateOptions = value;
                NotifyPropertyChanged(nameof(BaudRateOptions));
            }
        }
        /// <summary>
        /// LoadLastCommsSettings sets only listed rates here, rounding saved values up to the next
        /// option.
        /// </summary>
        public int BaudRate
        {
            get { return _baudRate; }
            set {
                _baudRate = value;
                NotifyPropertyChanged(nameof(BaudRate));
            }
        }
        public List<Parity> ParityOptions
        {
            get { return _parityOptions; }
            set {
                _parityOptions = value;
                NotifyPropertyChanged(nameof(ParityOptions));
            }
        }
        public Parity Parity
        {
            get { return _parity; }
            set { _parity=value; NotifyPropertyChanged(nameof(Parity)); }
        }
        public int ModbusID
        {
            get { return _modbusID; }
            set { _modbusID = value; NotifyPropertyChanged(nameof(ModbusID)); }
        }
    }
}
