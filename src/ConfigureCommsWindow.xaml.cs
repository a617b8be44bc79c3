/*
 * A WPF dialog that gathers serial or TCP connection settings for a radio and then reaches it
 * through delegates its owner supplies. Each connect or force click reads the controls and
 * dependency properties into locals, passes them to TryToConnect, ModbusPing or ForceToConnect,
 * and closes the window on success. Connect_Click runs its delegate on a background task and swaps
 * its own button over to Cancel_Click for that time. Connect_Click, Cancel_Click and Window_Closed
 * share one CancellationTokenSource. UsingTheComms and StatusText raise PropertyChanged, so the
 * bound status text and indicator colour refresh. The delegates are called without a null check,
 * so the owner must set them before the buttons are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Comms;

namespace MultihopConfigurationTool
{

     /// <summary>
     /// A communications configuration dialog
     /// </summary>
     public partial class ConfigureCommsWindow : Window, INotifyPropertyChanged
     {
          public enum CloseStatus : int
          {
               None = 0,
               Cancel = 1,
               Close = 2,
               Connect = 3,
               Force = 4,
          }

          /// <summary>
          /// Sets the window as its own DataContext so XAML bindings resolve against these
          /// properties. Fills the port list with the ports present when the window is built.
          /// Setting UsingTheComms raises change notices, so the indicator starts out red.
          /// </summary>
          public ConfigureCommsWindow()
          {
               InitializeComponent();
               this.DataContext = this;
               cboxCommPort.ItemsSource = SerialPort.GetPortNames();
               tbIP.DataContext = this;
               tblockStatus.DataContext = this;
               Connected = false;
               UsingTheComms = false;
               _statusIndicatorBool = false;
          }

          #region Properties, in GUI order for readability
          /// <summary>
          /// Arguments in call order: device-address flag, Modbus ID, connection type, baud,
          /// parity, port name, IP, TCP port, line silence, timeout in milliseconds, retries and
          /// cancel token. A returned role of None is read as a failed attempt.
          /// </summary>
          public Func<bool, int, ConnectionType, int, Parity, string, IPAddress, int, int, int, int, CancellationToken, DX80MultiHopRadio.RadioRole> TryToConnect { get; set; }
          /// <summary>
          /// Takes the same leading arguments as TryToConnect, but ends with the echo cancellation
          /// flag instead of a token. It is called synchronously on the UI thread.
          /// </summary>
          public Action<bool, int, ConnectionType, int, Parity, string, IPAddress, int, int, int, int, bool> ForceToConnect { get; set; }
          /// <summary>
          /// The first argument is the master ping address. The result counts only when it holds
          /// exactly two entries and one is nonzero: a nonzero first entry becomes the Modbus ID,
          /// otherwise the second entry does, with the device-address box checked.
          /// </summary>
          public Func<int, ConnectionType, int, Parity, string, IPAddress, int, int, int, int, CancellationToken, List<ushort>> ModbusPing { get; set; }

          /// <summary>
          /// Has no setter of its own. Its change notice is raised from the UsingTheComms setter,
          /// so _statusIndicatorBool must be updated before UsingTheComms is assigned for the
          /// colour to refresh.
          /// </summary>
          public System.Windows.Media.Brush StatusIndicatorColor
          {
               get
               {
                    if (_statusIndicatorBool)
                    {
                         return System.Windows.Media.Brushes.Green;
                    }
                    else
                    {
                         return System.Windows.Media.Brushes.Red;
                    }
               }
          }
          /// <summary>
          /// True only while a connect or force delegate is running. Window_Closed checks it before
          /// cancelling.
          /// </summary>
          private bool _Connecting;
          /// <summary>
          /// Created anew for each Connect_Click attempt and disposed when that attempt ends.
          /// Cancel_Click and Window_Closed read it to cancel the attempt in progress.
          /// </summary>
          private CancellationTokenSource _CancelNetworkConnect;

          public bool IsSerial { get { return (bool)GetValue(IsSerialProperty); } set { SetValue(IsSerialProperty, value); } }
          public static readonly DependencyProperty IsSerialProperty = DependencyProperty.Register("IsSerial", typeof(bool), typeof(ConfigureCommsWindow), new PropertyMetadata(false));

          public bool IsTCP { get { return (bool)GetValue(IsTCPProperty); } set { SetValue(IsTCPProperty, value); } }
          public static readonly DependencyProperty IsTCPProperty = DependencyProperty.Register("IsTCP", typeof(bool), typeof(ConfigureCommsWindow), new PropertyMetadata(false));

          public int TCPPort { get { return (int)GetValue(TCPPortProperty); } set { SetValue(TCPPortProperty, value); } }
          public static readonly DependencyProperty TCPPortProperty = DependencyProperty.Register("TCPPort", typeof(int), typeof(ConfigureCommsWindow), new PropertyMetadata(502));

          public int LineSilence { get { return (int)GetValue(LineSilenceProperty); } set { SetValue(LineSilenceProperty, value); } }
          public static readonly DependencyProperty LineSilenceProperty = DependencyProperty.Register("LineSilence", typeof(int), typeof(ConfigureCommsWindow), new PropertyMetadata(55));

          public double TimeoutSec { get { return (double)GetValue(TimeoutSecProperty); } set { SetValue(TimeoutSecProperty, value); } }
          /// <summary>
          /// Entered in seconds and converted to milliseconds when passed to the delegates.
          /// ToggleTimeouts overwrites it whenever the connection type changes.
          /// </summary>
          public static readonly DependencyProperty TimeoutSecProperty = DependencyProperty.Register("TimeoutSec", typeof(double), typeof(ConfigureCommsWindow), new PropertyMetadata(5.0));

          public int Retries { get { return (int)GetValue(RetriesProperty); } set { SetValue(RetriesProperty, value); } }
          public static readonly DependencyProperty RetriesProperty = DependencyProperty.Register("Retries", typeof(int), typeof(ConfigureCommsWindow), new PropertyMetadata(3));

          public IPAddress DeviceIPAddress { get { return (IPAddress)GetValue(DeviceIPAddressProperty); } set { SetValue(DeviceIPAddressProperty, value); } }
          public static readonly DependencyProperty DeviceIPAddressProperty = DependencyProperty.Register("DeviceIPAddress", typeof(IPAddress), typeof(ConfigureCommsWindow), new PropertyMetadata(new IPAddress(0)));

          public int MasterPingAddress { get { return (int)GetValue(MasterPingAddressProperty); } set { SetValue(MasterPingAddressProperty, value); } }
          public static readonly DependencyProperty MasterPingAddressProperty = DependencyProperty.Register("MasterPingAddress", typeof(int), typeof(ConfigureCommsWindow), new PropertyMetadata(0));

          #region Comm port labels && new properties
          /// <summary>
          /// A selected port wins. With no selection it falls back to the first port the OS
          /// reports, and with no ports at all it gives an empty string. The setter ignores names
          /// that are not in the list.
          /// </summary>
          public string CommPort
          {
               get
               {
                    string str = string.Empty;
                    if (SerialPort.GetPortNames().Count() != 0)
                         str = SerialPort.GetPortNames().First();


                    if (!string.IsNullOrEmpty((string)cboxCommPort.SelectedValue))
                         str = cboxCommPort.SelectedValue.ToString();

                    return str;
               }
               set
               {
                    if (cboxCommPort.Items.Contains(value))
                         cboxCommPort.SelectedValue = value;
               }
          }

          /// <summary>
          /// Items are compared as strings, so setting 115200 checks for the item "115200" and does
          /// nothing if the list lacks it. The getter returns 19200 when nothing is selected or the
          /// selection does not parse as a number.
          /// </summary>
          public int BaudRate
          {
               get
               {
                    int intval;

                    if (int.TryParse((string)cboxBaudRate.SelectedValue, out intval))
                         return intval;
                    else
                         return 19200;
               }
               set
               {
                    if (cboxBaudRate.Items.Contains(value.ToString()))
                         cboxBaudRate.SelectedValue = value.ToString();
               }
          }

          /// <summary>
          /// The getter casts SelectedIndex to the enum, so the combo items must follow Parity's
          /// order (None, Odd, Even, Mark, Space). For example, the third item gives Parity.Even.
          /// The setter instead matches by enum name, so the items must also be those names.
          /// </summary>
          public Parity Parity
          {
               get
               {
                    Parity val = Parity.None;
                    if (cboxParity.SelectedValue != null)
                         val = (Parity)cboxParity.SelectedIndex;
                    return val;
               }
               set
               {
                    if (cboxParity.Items.Contains(value.ToString()))
                         cboxParity.SelectedValue = value.ToString();
               }
          }
          #endregion

          public int ModbusID { get { return (int)GetValue(ModbusIDProperty); } set { SetValue(ModbusIDProperty, value); } }
          public static readonly DependencyProperty ModbusIDProperty = DependencyProperty.Register("ModbusID", typeof(int), typeof(ConfigureCommsWindow), new PropertyMetadata(11));

          public bool EchoCancellation { get { return (bool)GetValue(EchoCancellationProperty); } set { SetValue(EchoCancellationProperty, value); } }
          public static readonly DependencyProperty EchoCancellationProperty = DependencyProperty.Register("EchoCancellation", typeof(bool), typeof(ConfigureCommsWindow), new PropertyMetadata(false));

          public bool IsMHDeviceAddress { get { return (bool)GetValue(IsMHDeviceAddressProperty); } set { SetValue(IsMHDeviceAddressProperty, value); } }
          public static readonly DependencyProperty IsMHDeviceAddressProperty = DependencyProperty.Register("IsMHDeviceAddress", typeof(bool), typeof(ConfigureCommsWindow), new PropertyMetadata(false));


          /// <summary>
          /// Use this to track progress in quietly doing something outside this form
          /// </summary>
          /// <remarks>
          /// Also the setter notifies that the status light colour may have changed.
          /// </remarks>
          public bool UsingTheComms
          {
               get { return _usingTheComms; }

               set
               {
                    _usingTheComms = value;
                    OnPropertyChanged(nameof(UsingTheComms));
                    OnPropertyChanged(nameof(StatusIndicatorColor));
               }
          }
          private bool _usingTheComms;

          public bool Connected { get; set; }

          /// <summary>
          /// Result of the last attempt at using the comms
          /// </summary>
          public string StatusText
          {
               get
               {
                    return _StatusText;
               }
               // Only this window assigns it. Each assignment raises PropertyChanged so the bound
               // status text block updates.
               private set
               {
                    _StatusText = value;
                    OnPropertyChanged(nameof(StatusText));
               }
          }
          private string _StatusText;

          /// <summary>
          /// How we connect to the radio, TCP or serial, etc
          /// </summary>
          public ConnectionType ConnectType
          {
               // The radio buttons are tested in the order serial, TCP, DXM TCP, DXM serial, and
               // the first checked one decides. The VPN box is read only when DXM TCP is chosen.
               // If nothing is checked, the result is None.
               get
               {
                    ConnectionType type = ConnectionType.None;
                    if (rbSerial.IsChecked ?? false)
                         type = ConnectionType.Serial;
                    else if (rbTCP.IsChecked ?? false)
                         type = ConnectionType.TCP;
                    else if (rbDXMTCP.IsChecked ?? false)
                    {
                         if (cbDXMVPN.IsChecked ?? false)
                              type = ConnectionType.DXMTCP_VPN;
                         else
                              type = ConnectionType.DXMTCP;
                    }
                    else if (rbDXMSerial.IsChecked ?? false)
                         type = ConnectionType.DXMSerial;

                    return type;
               }
               // Only the TCP and Serial cases clear another button explicitly. DXM serial leaves
               // the VPN box as it was. None maps to Serial, so reading the property back after
               // setting None gives Serial.
               set
               {
                    switch (value)
                    {
                         case ConnectionType.TCP:
                              rbTCP.IsChecked = true;
                              rbSerial.IsChecked = false;
                              break;

                         case ConnectionType.DXMSerial:
                              rbDXMSerial.IsChecked = true;
                              break;

                         case ConnectionType.DXMTCP:
                              rbDXMTCP.IsChecked = true;
                              cbDXMVPN.IsChecked = false;
                              break;

                         case ConnectionType.DXMTCP_VPN:
                              rbDXMTCP.IsChecked = true;
                              cbDXMVPN.IsChecked = true;
                              break;

                         case ConnectionType.None:
                         case ConnectionType.Serial:
                         default:
                              rbSerial.IsChecked = true;
                              rbTCP.IsChecked = false;
                              break;
                    }
               }
          }

          #endregion

          #region Event handlers



          #region Serial/TCP/DXM device connection type buttons
          /// <summary>
          /// Shared Checked handler for the four connection radio buttons, dispatched by control
          /// name. Choosing TCP or DXM TCP overwrites any port the user typed with that type's
          /// default (502 or 8844). Timeout and baud rate are worked out after the check has
          /// landed, so ConnectType already reflects the new choice.
          /// </summary>
          private void Connect_Checked(object sender, RoutedEventArgs e)
          {
               //clicked on
               var rb = sender as RadioButton;
               switch (rb.Name)
               {
                    case nameof(rbTCP):
                         TCPPort = 502;
                         IsSerial = false;
                         IsTCP = true;
                         break;
                    case nameof(rbDXMTCP):
                         TCPPort = 8844;
                         IsSerial = false;
                         IsTCP = true;
                         break;
                    case nameof(rbDXMSerial):
                         IsSerial = true;
                         IsTCP = false;
                         break;
                    case nameof(rbSerial):
                    default:
                         IsSerial = true;
                         IsTCP = false;
                         break;

               }
               ToggleTimeouts();
               ToggleBaudRates();
          }

          /// <summary>
          /// Ticking the VPN box turns DXMTCP into DXMTCP_VPN as far as ConnectType is concerned,
          /// so the timeout is recalculated, for example to 45 seconds.
          /// </summary>
          private void cbDXMVPN_Checked(object sender, RoutedEventArgs e)
          {
               ToggleTimeouts();
               ToggleBaudRates();
          }

          /// <summary>
          /// Only the VPN type gets the longer 45 second timeout. With None there is no matching
          /// case, so TimeoutSec is left unchanged. Any timeout the user entered is replaced.
          /// </summary>
          private void ToggleTimeouts()
          {
               switch (ConnectType)
               {
                    case ConnectionType.Serial:
                         TimeoutSec = 5.0;
                         break;
                    case ConnectionType.TCP:
                         TimeoutSec = 5.0;
                         break;
                    case ConnectionType.DXMSerial:
                         TimeoutSec = 5.0;
                         break;
                    case ConnectionType.DXMTCP:
                         TimeoutSec = 5.0;
                         break;
                    case ConnectionType.DXMTCP_VPN:
                         TimeoutSec = 45.0;
                         break;
               }
          }

          /// <summary>
          /// All DXM types ask for 115200 and the rest for 19200. The BaudRate setter applies
          /// either value only if the combo lists it.
          /// </summary>
          private void ToggleBaudRates()
          {
               switch (ConnectType)
               {
                    case ConnectionType.DXMSerial:
                         BaudRate = 115200;
                         break;
                    case ConnectionType.DXMTCP:
                         BaudRate = 115200;
                         break;
                    case ConnectionType.DXMTCP_VPN:
                         BaudRate = 115200;
                         break;
                    case ConnectionType.None:
                    case ConnectionType.Serial:
                    case ConnectionType.TCP:
                    default:
                         BaudRate = 19200;
                         break;
               }
          }
          #endregion

          /// <summary>
          /// The UsingTheComms guard stops a second attempt from starting while one is running. The
          /// clicked button becomes the cancel button until the attempt ends. Its original content
          /// and handler are restored afterwards, whether the attempt succeeds, fails or is
          /// cancelled.
          /// </summary>
          private async void Connect_Click(object sender, RoutedEventArgs e)
          {
               if (!UsingTheComms)
               {
                    if (sender is Button) //a little paranoid
                    {
                         UsingTheComms = true; //does real work to keep main window busy w/ this
                         StatusText = "";

                         Button tcast = sender as Button;
                         // Saved so the button's label can be restored once the attempt ends.
                         string prevcontent = tcast.Content.ToString();
                         tcast.Content = "Click to cancel";
                         // The handler is removed before the new one is added, so the button fires
                         // exactly one of Connect_Click or Cancel_Click.
                         tcast.Click -= Connect_Click;
                         tcast.Click += Cancel_Click;


                         // Every setting is copied into locals here on the UI thread, because
                         // dependency properties and controls cannot be read from inside Task.Run.
                         bool isDeviceID = IsMHDeviceAddress;
                         ConnectionType commType = ConnectType;
                         int baud = BaudRate;
                         Parity parity = Parity;
                         string commPort = CommPort;
                         IPAddress iP = DeviceIPAddress;
                         int port = TCPPort;
                         int lineSilence = LineSilence;
                         // TimeoutSec is scaled before the cast, so 2.5 gives 2500 ms.
                         int timeout = (int)(TimeoutSec * 1000);
                         int retries = Retries;
                         int DeviceID = ModbusID;
                         int masterPingAddress = MasterPingAddress;


                         _CancelNetworkConnect = new CancellationTokenSource();
                         CancellationToken token = _CancelNetworkConnect.Token;
                         _Connecting = true;

                         bool gotanID = false;
                         DX80MultiHopRadio.RadioRole role;
                         List<ushort> res = new List<ushort>();
                         // A null IsChecked counts as checked, which selects ping mode. The other
                         // mode tries the Modbus ID already entered.
                         if (rbMasterPing.IsChecked ?? true)
                         {
                              res = await Task.Run(() => ModbusPing(masterPingAddress, commType, baud, parity, commPort, iP, port, lineSilence, timeout, retries, token));
                              // Worked example: a result of [0, 7] sets ModbusID to 7 and checks
                              // the device-address box. A result of [5, 7] sets ModbusID to 5 and
                              // unchecks it. A result of [0, 0], or a list of any other length,
                              // leaves gotanID false.
                              if (!token.IsCancellationRequested && res != null && res.Count == 2 && (res[0] != 0 || res[1] != 0))
                              {
                                   if (res[0] != 0)
                                   {
                                        ModbusID = res[0];
                                        cbmhdevAddr.IsChecked = false;
                                   }
                                   else
                                   {
                                        ModbusID = res[1];
                                        cbmhdevAddr.IsChecked = true;
                                   }
                                   gotanID = true;
                              }

                         }
                         else
                         {
                              // If the token is already cancelled, the call is skipped, so gotanID
                              // stays false and the status reports a cancellation.
                              if (!token.IsCancellationRequested)
                              {
                                   role = await Task.Run(() => TryToConnect(isDeviceID, DeviceID, commType, baud, parity, commPort, iP, port, lineSilence, timeout, retries, token));

                                   // Any role other than None counts as success here; None is the
                                   // answer of a failed attempt.
                                   gotanID = (role != DX80MultiHopRadio.RadioRole.None);
                              }
                         }
                         // _Connecting is cleared right after the source is disposed, so a later
                         // Window_Closed does not reach Cancel on this source.
                         _CancelNetworkConnect.Dispose();
                         _Connecting = false;
                         // Close() does not end this method. The lines after the if/else still run
                         // and restore UsingTheComms and the button.
                         if (gotanID)
                         {
                              // In TryToConnect mode ModbusID is not changed, so the address
                              // reported is the one the user entered.
                              StatusText = "Success!  Address is " + ModbusID.ToString();
                              _statusIndicatorBool = true;
                              Close();
                         }
                         else
                         {
                              // The token tells a user cancel apart from a failure. Both modes use
                              // the same failure text.
                              if (token.IsCancellationRequested)
                              {
                                   StatusText = "Operation cancelled";
                                   _statusIndicatorBool = false;
                              }
                              else
                              {
                                   StatusText = "Failure trying to ping master!";
                                   _statusIndicatorBool = false;
                              }
                         }



                         // Assigned after _statusIndicatorBool so that its StatusIndicatorColor
                         // notice shows the colour for this result.
                         UsingTheComms = false;
                         tcast.Content = prevcontent; //put content back to Find ME, for example.
                         // If Cancel_Click already removed itself, this removal does nothing, and
                         // the button still ends up with exactly one Connect_Click handler.
                         tcast.Click -= Cancel_Click;
                         tcast.Click += Connect_Click;
                    }
               }
          }

          /// <summary>
          /// Unlike Connect_Click, this handler runs the delegate synchronously on the UI thread,
          /// with no token and no UsingTheComms guard. The window closes unconditionally once
          /// ForceToConnect returns.
          /// </summary>
          private void btnForce_Click(object sender, RoutedEventArgs e)
          {
               StatusText = "";
               bool isDeviceID = IsMHDeviceAddress;
               int DeviceID = ModbusID;
               ConnectionType commType = ConnectType;
               int baud = BaudRate;
               Parity parity = Parity;
               string commPort = CommPort;
               IPAddress iP = DeviceIPAddress;
               int port = TCPPort;
               int lineSilence = LineSilence;
               // Scaled as in Connect_Click: 5.0 gives 5000 ms.
               int timeout = (int)(TimeoutSec * 1000);
               int retries = Retries;
               _Connecting = true;
               // EchoCancellation is read only on this path. Connect_Click does not pass it.
               bool echoc = EchoCancellation;

               ForceToConnect(isDeviceID, DeviceID, commType, baud, parity, commPort, iP, port, lineSilence, timeout, retries, echoc);
               _Connecting = false;
               Close();
          }

          /// <summary>
          /// In case you plugged something in.
          /// </summary>
          private void refreshCommPorts_Click(object sender, RoutedEventArgs e)
          {
               // If no port is selected after the list is replaced and some ports exist, the first
               // one is chosen, so CommPort reflects a visible selection.
               cboxCommPort.ItemsSource = SerialPort.GetPortNames();
               if (cboxCommPort.SelectedIndex == -1 && cboxCommPort.Items.Count > 0)
                    cboxCommPort.SelectedIndex = 0;
          }

          /// <summary>
          /// Not using the Cancel button from dialog stuff, this is for pings using the comms, which we want to be able to bail on.
          /// </summary>
          private void Cancel_Click(object sender, RoutedEventArgs e)
          {
               // The null and already-cancelled checks make a second click, or a click with no
               // attempt running, do nothing. Cancelling only signals the token. Connect_Click
               // still waits for the delegate to return, so the attempt stops early only if the
               // delegate watches the token.
               if (_CancelNetworkConnect != null && !_CancelNetworkConnect.IsCancellationRequested)
               {
                    if (sender is Button)
                    {
                         (sender as Button).Content = "Cancelling current operation";
                         (sender as Button).Click -= Cancel_Click;
                    }
                    // This is seen by Connect_Click through token.IsCancellationRequested, which
                    // leads to the "Operation cancelled" status.
                    _CancelNetworkConnect.Cancel(); //indicate we do not want to
               }

          }

          /// <summary>
          /// To interrupt: it's possible to move on while a connect is taking a while
          /// </summary>
          private void Window_Closed(object sender, EventArgs e)
          {
               // Closing the window while a connect is running signals the token, so a delegate
               // that watches it can stop. The success path calls Close() only after _Connecting
               // is false, so that close does not cancel.
               if (_Connecting && _CancelNetworkConnect != null && !_CancelNetworkConnect.IsCancellationRequested)
               {
                    //indicate to our awaited portion that we've closed the window and this task is not needed anymore
                    _CancelNetworkConnect.Cancel(); 
               }
          }

          #endregion

          #region Helpers

          /// <summary>
          /// Holds the outcome of the last Connect_Click: true on success, false on failure or
          /// cancel. It drives StatusIndicatorColor.
          /// </summary>
          private bool _statusIndicatorBool;
          /// <summary>
          /// Selects the item equal to Content, or else the first item. It does nothing when the
          /// combo is empty.
          /// </summary>
          private void SetCBIndex(ComboBox cbox, string Content)
          {
               var x = cbox.Items.IndexOf(Content);
               if (cbox.Items.Count != 0)
               {
                    if (x >= 0)
                         cbox.SelectedIndex = x;
                    else
                         cbox.SelectedIndex = 0;
               }
          }

          /// <summary>
          /// Reloads the port list each time the combo is pressed, so newly attached ports appear
          /// without using the refresh button.
          /// </summary>
          private void cboxCommPort_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
          {
               cboxCommPort.ItemsSource = SerialPort.GetPortNames();
          }
          #endregion

          #region INotifyPropertyChanged Members

          public event PropertyChangedEventHandler PropertyChanged;

          /// <summary>
          /// CallerMemberName fills in the name when this is called from a property with no
          /// argument. The setters here pass nameof explicitly. The null check covers the case
          /// where nothing has subscribed yet.
          /// </summary>
          protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
          {
               if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
          }
          #endregion
     }
}
