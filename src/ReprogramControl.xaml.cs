/*
 * A WPF user control that reads the boot loader signature, reads firmware and EEPROM images from a
 * device into Intel hex files, and writes Intel hex files from disk back to the device. The device
 * and file work itself goes through static delegates assigned from outside this class; the control
 * picks files, converts between byte lists and Intel hex, and keeps names and versions in
 * dependency properties bound to its own elements. While a command awaits, DisableAllBut narrows
 * the _Active flags to that command's flag, ReactivateAll then sets every flag, and FireAll
 * refreshes the bound enable properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;
using IntelHex;
using Bootloader;

namespace MultihopConfigurationTool
{
	/// <summary>
	/// Interaction logic for ReprogramControl.xaml
	/// </summary>
	public sealed partial class ReprogramControl : UserControlWithNotifyErrorBase
	{
		//Dependency properties -------------------------------------
		public static readonly DependencyProperty EEPROMNumberAndVersionOnDeviceProperty =
			DependencyProperty.Register("EEPROMNumberAndVersionOnDevice", typeof(string), typeof(ReprogramControl),
				new PropertyMetadata(""));

		public static readonly DependencyProperty EEPROMNumberAndVersionOnDiskProperty =
			DependencyProperty.Register("EEPROMNumberAndVersionOnDisk", typeof(string), typeof(ReprogramControl),
				new PropertyMetadata(""));

		public static readonly DependencyProperty EEPROMFileFromDeviceNameProperty =
			DependencyProperty.Register("EEPROMFileFromDeviceName", typeof(string), typeof(ReprogramControl),
				new PropertyMetadata(""));

		public static readonly DependencyProperty EEPROMFileFromDiskNameProperty =
			DependencyProperty.Register("EEPROMFileFromDiskName", typeof(string), typeof(ReprogramControl),
				new PropertyMetadata(""));

		public static readonly DependencyProperty HexNumberAndVersionOnDeviceProperty =
			DependencyProperty.Register("HexNumberAndVersionOnDevice", typeof(string), typeof(ReprogramControl),
				new PropertyMetadata(""));

		public static readonly DependencyProperty HexFileFromDeviceNameProperty =
			DependencyProperty.Register("HexFileFromDeviceName", typeof(string), typeof(ReprogramControl),
				new PropertyMetadata(""));

		public static readonly DependencyProperty HexNumberAndVersionOnDiskProperty =
			DependencyProperty.Register("HexNumberAndVersionOnDisk", typeof(string), typeof(ReprogramControl),
				new PropertyMetadata(""));

		public static readonly DependencyProperty HexFileFromDiskNameProperty =
			DependencyProperty.Register("HexFileFromDiskName", typeof(string), typeof(ReprogramControl),
				new PropertyMetadata(""));

		public static readonly DependencyProperty AutoBootProperty =
			DependencyProperty.Register("AutoBoot", typeof(bool), typeof(ReprogramControl),
				new PropertyMetadata(true));

		/// <summary>
		/// The default BootLoaderInformation is one object shared by every control through the
		/// metadata; CurrentBootLoaderChanged runs on each change.
		/// </summary>
		public static readonly DependencyProperty CurrentBootLoaderProperty =
			DependencyProperty.Register("CurrentBootLoader", typeof(BootLoaderInformation), typeof(ReprogramControl), 
				new PropertyMetadata(new BootLoaderInformation(), CurrentBootLoaderChanged));

		/// <summary>
		/// Both device version strings start empty; like any metadata default, this object is
		/// shared across instances.
		/// </summary>
		public static readonly DependencyProperty CurrentDeviceHexAndEEPPNAndVersionProperty =
			DependencyProperty.Register(nameof(CurrentDeviceHexAndEEPPNAndVersion), typeof(HexAndEEPVersions), typeof(ReprogramControl),
				new PropertyMetadata(new HexAndEEPVersions()
				{
					DeviceHexPNAndVersion = "",
					DeviceEEPROMPNAndVersion = ""
				}));



		//Commands for interface buttons
		public ICommand GetDeviceInformationCommand { get; private set; }
		public ICommand ReadHexFromDeviceCommand { get; private set; }
		public ICommand WriteHexToDeviceCommand { get; private set; }
		public ICommand ReadEEPROMFromDeviceCommand { get; private set; }
		public ICommand WriteEEPROMToDeviceCommand { get; private set; }
		public ICommand ReadHexInformationFromDiskCommand { get; private set; }
		public ICommand ReadEEPROMInformationFromDiskCommand { get; private set; }

		/// <summary>
		/// Starts true from the constructor and is passed to both write delegates.
		/// </summary>
		private bool _VerifyPartNumber;

		#region Enabled/Disabled hack
		/// <summary>
		/// Each flag gates one group of controls; _Active holds the set currently allowed and the
		/// bool properties further down expose one flag each.
		/// </summary>
		[Flags]
		private enum Enabled
		{
			None = 0,
			GetBootLoader = 1 << 0,
			HexOnDevice = 1 << 1,
			EEPOnDevice = 1 << 2,
			HexOnfile = 1 << 3,
			EEPOnfile = 1 << 4,
			ReadHex = 1 << 5,
			ReadEEP = 1 << 6,
			WriteEEP = 1 << 7,
			BootMode = 1 << 8,
			Verify = 1 << 9,
			Delimeter = 1 << 10,
			WriteHex = 1 << 11
		}
		private Enabled _Active;
		/// <summary>
		/// Every flag except HexOnDevice, EEPOnDevice, HexOnfile and EEPOnfile. It is the starting
		/// state and is applied again when the part number becomes 0, so the disk-file controls
		/// stay off until a part is known.
		/// </summary>
		private static readonly Enabled _ActiveProgrammingConnection =
			Enabled.GetBootLoader |
			Enabled.ReadHex |
			Enabled.ReadEEP |
			Enabled.WriteEEP |
			Enabled.BootMode |
			Enabled.Verify |
			Enabled.Delimeter |
			Enabled.WriteHex;

		public bool VerifyPartNumber
		{
			get
			{
				return _VerifyPartNumber;
			}

			set
			{
				_VerifyPartNumber = value;
				OnPropertyChanged("VerifyPartNumber");
			}
		}

		public string EEPROMNumberAndVersionOnDevice
		{
			get { return (string)GetValue(EEPROMNumberAndVersionOnDeviceProperty); }
			set { SetValue(EEPROMNumberAndVersionOnDeviceProperty, value); }
		}

		public string EEPROMNumberAndVersionOnDisk
		{
			get { return (string)GetValue(EEPROMNumberAndVersionOnDiskProperty); }
			set { SetValue(EEPROMNumberAndVersionOnDiskProperty, value); }
		}

		public string EEPROMFileFromDeviceName
		{
			get { return (string)GetValue(EEPROMFileFromDeviceNameProperty); }
			set { SetValue(EEPROMFileFromDeviceNameProperty, value); }
		}

		public string EEPROMFileFromDiskName
		{
			get { return (string)GetValue(EEPROMFileFromDiskNameProperty); }
			set { SetValue(EEPROMFileFromDiskNameProperty, value); }
		}

		public string HexNumberAndVersionOnDevice
		{
			get { return (string)GetValue(HexNumberAndVersionOnDeviceProperty); }
			set { SetValue(HexNumberAndVersionOnDeviceProperty, value); }
		}

		public string HexFileFromDeviceName
		{
			get { return (string)GetValue(HexFileFromDeviceNameProperty); }
			set { SetValue(HexFileFromDeviceNameProperty, value); }
		}

		public string HexNumberAndVersionOnDisk
		{
			get { return (string)GetValue(HexNumberAndVersionOnDiskProperty); }
			set { SetValue(HexNumberAndVersionOnDiskProperty, value); }
		}

		public string HexFileFromDiskName
		{
			get { return (string)GetValue(HexFileFromDiskNameProperty); }
			set { SetValue(HexFileFromDiskNameProperty, value); }
		}

		public bool AutoBoot
		{
			get { return (bool)GetValue(AutoBootProperty); }
			set { SetValue(AutoBootProperty, value); }
		}

		public BootLoaderInformation CurrentBootLoader
		{
			get { return (BootLoaderInformation)GetValue(CurrentBootLoaderProperty); }
			set { SetValue(CurrentBootLoaderProperty, value); }
		}

		/// <summary>
		/// Acts only on a ReprogramControl with a non-null new value, and only when the old value
		/// is a BootLoaderInformation too.
		/// </summary>
		private static void CurrentBootLoaderChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{
			if (d is ReprogramControl && e.NewValue != null)
			{
				ReprogramControl rc = d as ReprogramControl;

				//if we change a boot loader we need to reset some fields.
				if (e.OldValue != null && e.NewValue != null && e.OldValue is BootLoaderInformation)
				{
					// Part numbers are compared, not instances: a new object with the same part
					// number keeps the disk version strings.
					if ((e.OldValue as BootLoaderInformation).PartNumber !=
						(e.NewValue as BootLoaderInformation).PartNumber)
					{
						rc.EEPROMNumberAndVersionOnDisk = "";
						rc.HexNumberAndVersionOnDisk = "";
					}

					// Sits inside the old-value test, so a part number of 0 narrows the flags only
					// when an earlier boot loader object existed.
					if ((e.NewValue as BootLoaderInformation).PartNumber == 0)
					{
						rc.DisableAllBut(_ActiveProgrammingConnection);
					}
				}
			}
		}

		public HexAndEEPVersions CurrentDeviceHexAndEEPPNAndVersion
		{
			get { return (HexAndEEPVersions)GetValue(CurrentDeviceHexAndEEPPNAndVersionProperty); }
			set { SetValue(CurrentDeviceHexAndEEPPNAndVersionProperty, value); }
		}
		#endregion

		/// <summary>
		/// Every bound element gets the control itself as DataContext, since the bindings read this
		/// control's properties rather than a separate model.
		/// </summary>
		public ReprogramControl()
		{
			this.InitializeComponent();

			tbReprogramPartNumber.DataContext = this;
			tbReprogramEEPROMVersion.DataContext = this;
			tbReprogramEEPROMFromDevice.DataContext = this;
			tbRegprogramEEPROMFromDisk.DataContext = this;
			tbReprogramEEPROMFromFile.DataContext = this;

			tbReprogramHexVersion.DataContext = this;
			tbReprogramFirmwareFromDevice.DataContext = this;
			tbReprogramHexVersionDisk.DataContext = this;
			tbReprogramFirmwareFromFile.DataContext = this;

			cbReprogramCheckVersion.DataContext = this;
			VerifyPartNumber = true;

			_Active = _ActiveProgrammingConnection;

			this.GetDeviceInformationCommand = new AsyncCommandOverSerial(GetPartNumber, false, null);
			this.ReadHexFromDeviceCommand = new AsyncCommandOverSerial(ReadHexFromDevice, false, null);
			this.WriteHexToDeviceCommand = new AsyncCommandOverSerial(WriteHexToDeviceFunc, false, null);
			this.ReadEEPROMFromDeviceCommand = new AsyncCommandOverSerial(ReadEEPROMFromDevice, false, null);
			this.WriteEEPROMToDeviceCommand = new AsyncCommandOverSerial(WriteEEPROMToDeviceFunc, false, null);
			// Only the two disk-reading commands get a condition, a non-zero part number; their
			// methods check it again before opening a dialog.
			this.ReadHexInformationFromDiskCommand =
				new AsyncCommandOverSerial(GetHexInformationFromDisk, false,
				() =>
				{
					return CurrentBootLoader.PartNumber != 0;
				});
				
			this.ReadEEPROMInformationFromDiskCommand =
				new AsyncCommandOverSerial(GetEEPROMInformationFromDisk, false,
				() =>
				{
					return CurrentBootLoader.PartNumber != 0;
				});

				
			this.btnReprogramHexFileFromDisk.DataContext = this;
			this.btnReprogramEEPROMFromDisk.DataContext = this;
			this.btnReprogGetPartNum.DataContext = this;
			this.btnReprogramReadHexFromDevice.DataContext = this;
			this.btnReprogramWriteFirmware.DataContext = this;
			this.btnReprogramReadEEPROMFromDevice.DataContext = this;
			this.btnReprogramEEPROMFromDisk.DataContext = this;
			this.btnReprogramWriteEEPROM.DataContext = this;
			// Raised last, after every DataContext is set, so bindings read the starting flags.
			this.FireAll();
		}

		#region Boot loader hex and EEP func delegates
		//**************************************
		//Boot loader hex and EEP func delegates
		//**************************************
		public static System.Func<bool, Task> ReadSignature { get; set; }
		/// <summary>
		/// Static, so every ReprogramControl shares one set. The device calls get AutoBoot as their
		/// bool; the two write delegates take the byte list, AutoBoot and VerifyPartNumber in that
		/// order.
		/// </summary>
		public static System.Func<bool, Task<string>> GetEEPROMNumberAndVersionFromDevice { get; set; }
		public static System.Func<bool, Task<string>> GetHexFileNumberAndVersionFromDevice { get; set; }
		public static System.Func<bool, Task<List<byte>>> ReadEntireEEPROMFromDevice { get; set; }
		public static System.Func<bool, Task<List<byte>>> ReadEntireHexFromDevice { get; set; }
		public static System.Func<string, Task<string>> GetEEPROMNumberAndVersionFromFile { get; set; }
		public static System.Func<string, Task<string>> GetHexNumberAndVersionFromFile { get; set; }
		public static System.Func<List<byte>, bool, bool, Task> WriteHexToDevice { get; set; }
		public static System.Func<List<byte>, bool, bool, Task> WriteEEPROMToDevice { get; set; }
		#endregion

		/// <summary>
		/// Chooses which file-name property PickFileDialog reads and fills, its filter and title,
		/// and whether it shows a save or an open dialog.
		/// </summary>
		private enum FileLoadOptions
		{
			ReadHexOnDisk,
			ReadEEPOnDisk,
			WriteHexToDevice,
			WriteEEPToDevice,
			ReadHexFromDevice,
			ReadEEPFromDevice
		}

		#region Command delegates and helpers
		//
		//Command delegates and helpers
		//
		private async Task GetPartNumber()
		{
			// ReadSignature returns no value, so nothing here stores a result.
			this.DisableAllBut(Enabled.GetBootLoader);
			{
				await ReadSignature(AutoBoot);
			}
			// If the awaited call throws, this line is not reached and _Active stays narrowed to
			// one flag.
			this.ReactivateAll();
		}

		/// <summary>
		/// The &amp;&amp; order opens the dialog only after the part-number check passes, and skips
		/// the read when the dialog is cancelled or the name is blank; the string the delegate
		/// returns is stored as the disk EEPROM version.
		/// </summary>
		private async Task GetEEPROMInformationFromDisk()
		{
			//show file select box
			if (CurrentBootLoader.PartNumber != 0 && PickFileDialog(FileLoadOptions.ReadEEPOnDisk) &&
				!String.IsNullOrWhiteSpace(EEPROMFileFromDiskName))
			{
				this.DisableAllBut(Enabled.EEPOnfile);
				{
					EEPROMNumberAndVersionOnDisk = await GetEEPROMNumberAndVersionFromFile(EEPROMFileFromDiskName);
				}
				this.ReactivateAll();
			}
		}

		/// <summary>
		/// Same flow as the EEPROM version, with HexFileFromDiskName, the HexOnfile flag and
		/// HexNumberAndVersionOnDisk.
		/// </summary>
		private async Task GetHexInformationFromDisk()
		{
			//show file select box
			if (CurrentBootLoader.PartNumber != 0 && PickFileDialog(FileLoadOptions.ReadHexOnDisk) &&
				!String.IsNullOrWhiteSpace(HexFileFromDiskName))
			{
				this.DisableAllBut(Enabled.HexOnfile);
				{
					HexNumberAndVersionOnDisk = await GetHexNumberAndVersionFromFile(HexFileFromDiskName);
				}
				this.ReactivateAll();
			}
		}

		/// <summary>
		/// The save path is picked before the device is read. Nothing is saved when the read
		/// returns null or no bytes, or the part number is 0, but the flags are still restored.
		/// </summary>
		private async Task ReadEEPROMFromDevice()
		{
			if (PickFileDialog(FileLoadOptions.ReadEEPFromDevice) && !String.IsNullOrWhiteSpace(EEPROMFileFromDeviceName))
			{
				this.DisableAllBut(Enabled.ReadEEP);

				//may never get written
				List<byte> temp = await ReadEntireEEPROMFromDevice(AutoBoot);

				if (temp != null && temp.Count >= 1 && CurrentBootLoader.PartNumber != 0)
				{
					IntelHex16 IH16 = new IntelHex16();
					IH16.ByteArray = temp.ToArray();
					// The image is written over the boot loader's EEPROM address window from
					// MinEEPAddress to MaxEEPAddress.
					IH16.EepromSize = CurrentBootLoader.EEPSize;
					string fileName = EEPROMFileFromDeviceName;
					try
					{
						// A property cannot be passed by ref, so the name goes through a local;
						// any change the builder makes to it is not copied back to
						// EEPROMFileFromDeviceName.
						IH16.BuildIntelHexStream(ref fileName,
							Convert.ToUInt32(CurrentBootLoader.MinEEPAddress),
							Convert.ToUInt32(CurrentBootLoader.MaxEEPAddress));
					}
					catch (Exception ex)
					{
						// The first argument is the message text and the second the caption, so
						// the exception text shows as the title.
						System.Windows.MessageBox.Show("Error saving EEPROM", ex.ToString());
					}
				}
				

				this.ReactivateAll();
			}
		}

		/// <summary>
		/// Mirrors ReadEEPROMFromDevice for the firmware image, using HexFileFromDeviceName and the
		/// ReadHex flag.
		/// </summary>
		private async Task ReadHexFromDevice()
		{
			if (PickFileDialog(FileLoadOptions.ReadHexFromDevice) && !String.IsNullOrWhiteSpace(HexFileFromDeviceName))
			{
				this.DisableAllBut(Enabled.ReadHex);

				//may never get written
				List<byte> temp = await ReadEntireHexFromDevice(AutoBoot);

				if (temp != null && temp.Count >= 1 && CurrentBootLoader.PartNumber != 0)
				{
					IntelHex16 IH16 = new IntelHex16();
					IH16.ByteArray = temp.ToArray();
					// The same size field carries the application size here.
					IH16.EepromSize = CurrentBootLoader.AppSize;
					string fileName = HexFileFromDeviceName;
					try
					{
						// The firmware file is built over the application memory's address
						// window.
						IH16.BuildIntelHexStream(ref fileName,
							Convert.ToUInt32(CurrentBootLoader.MinAppAddress),
							Convert.ToUInt32(CurrentBootLoader.MaxAppAddress));
					}
					catch (Exception ex)
					{
						System.Windows.MessageBox.Show("Error saving hex file", ex.ToString());
					}
				}
				
				this.ReactivateAll();
			}
		}

		/// <summary>
		/// Parses the chosen file using the boot loader's block size and EEPROM address window, and
		/// writes only when parsing gave at least one byte. A thrown exception is shown in a
		/// message box; either failure leaves the list null, so nothing is written but
		/// ReactivateAll still runs.
		/// </summary>
		private async Task WriteEEPROMToDeviceFunc()
		{
			//Parse Intel hex file
			if (PickFileDialog(FileLoadOptions.WriteEEPToDevice) && !String.IsNullOrWhiteSpace(EEPROMFileFromDiskName))
			{
				List<byte> tempList = new List<byte>();

				try
				{
					IntelHex16 IH16 = new IntelHex16();
					string theFile = EEPROMFileFromDiskName;
					IH16.ParseIntelHexStream(ref theFile,
					CurrentBootLoader.Blocksize,
						Convert.ToUInt32(CurrentBootLoader.MinEEPAddress),
						Convert.ToUInt32(CurrentBootLoader.MaxEEPAddress));

					// A non-null ClassException counts as a failed parse even when nothing was
					// thrown.
					if (IH16.ClassException == null)
					{
						tempList = new List<byte>(IH16.ByteArray);
					}
					else
					{
						//either nothing was attempted or we failed.
						tempList = null;
					}
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show(ex.Message);
					tempList = null;
				}
				
				if (tempList != null && tempList.Count > 0)
				{
					// Read into locals before the await, so the write uses the values from when
					// the command started.
					bool autoBoot = AutoBoot;
					bool verifyPartNumber = VerifyPartNumber;
					this.DisableAllBut(Enabled.WriteEEP);

					await WriteEEPROMToDevice(tempList,
						autoBoot,
						verifyPartNumber);
				}

				this.ReactivateAll();
			}
		}

		/// <summary>
		/// Same flow as WriteEEPROMToDeviceFunc, over the application address window from
		/// MinAppAddress to MaxAppAddress and with the WriteHex flag.
		/// </summary>
		private async Task WriteHexToDeviceFunc()
		{
			//Parse Intel hex file
			if (PickFileDialog(FileLoadOptions.WriteHexToDevice) && !String.IsNullOrWhiteSpace(HexFileFromDiskName))
			{
				List<byte> tempList = new List<byte>();

				try
				{
					IntelHex16 IH16 = new IntelHex16();
					string theFile = HexFileFromDiskName;
					IH16.ParseIntelHexStream(ref theFile,
					CurrentBootLoader.Blocksize,
						Convert.ToUInt32(CurrentBootLoader.MinAppAddress),
						Convert.ToUInt32(CurrentBootLoader.MaxAppAddress));

					if (IH16.ClassException == null)
					{
						tempList = new List<byte>(IH16.ByteArray);
					}
					else
					{
						//either nothing was attempted or we failed.
						tempList = null;
					}
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show(ex.Message);
					tempList = null;
				}
				
				if (tempList != null && tempList.Count > 0)
				{
					bool autoBoot = AutoBoot;
					bool verifyPartNumber = VerifyPartNumber;
					this.DisableAllBut(Enabled.WriteHex);

					await WriteHexToDevice(tempList,
						autoBoot,
						verifyPartNumber);
				}

				this.ReactivateAll();
			}
		}


		/// <summary>
		/// The dialog opens on the current name, and only an OK click stores the chosen path into
		/// the matching property; a cancel returns false and leaves it unchanged.
		/// </summary>
		private bool PickFileDialog(FileLoadOptions option)
		{

			string temp = "";
			string title = "";
			string filter = "";
			string DefaultExt = "";
			if (option == FileLoadOptions.ReadHexFromDevice ||
				option == FileLoadOptions.WriteHexToDevice ||
				option == FileLoadOptions.ReadHexOnDisk)
			{
				// ReadHexOnDisk and WriteHexToDevice share HexFileFromDiskName, so a file picked
				// to check its version becomes the default name when writing.
				if (option == FileLoadOptions.ReadHexFromDevice)
				{
					temp = this.HexFileFromDeviceName;
				}
				else
				{
					temp = this.HexFileFromDiskName;
				}

				title = "Select a Hex file";
				DefaultExt = "hex";
				filter = "IntelHex files (*.hex)|*.hex|All files (*.*)|*.*";
			}
			else
			{
				// Every option other than the three hex ones lands here; ReadEEPOnDisk and
				// WriteEEPToDevice likewise share EEPROMFileFromDiskName.
				if (option == FileLoadOptions.ReadEEPFromDevice)
				{
					temp = this.EEPROMFileFromDeviceName;
				}
				else
				{
					temp = this.EEPROMFileFromDiskName;
				}

				title = "Select an EEPROM file";
				DefaultExt = "eep";
				filter = "IntelHex files (*.eep)|*.eep|All files (*.*)|*.*";
			}

			FileDialog thisDialog;

			if (option == FileLoadOptions.ReadHexFromDevice ||
				option == FileLoadOptions.ReadEEPFromDevice)
			{
				// The two read-from-device options write a new file, hence a save dialog;
				// AddExtension appends .hex or .eep when the typed name has none.
				thisDialog = new Microsoft.Win32.SaveFileDialog()
				{
					FileName = temp,
					ValidateNames = true,
					AddExtension = true,
					Title = title,
					DefaultExt = DefaultExt,
					Filter = filter
				};
			}
			else
			{
				thisDialog = new OpenFileDialog()
				{
					FileName = temp,
					Multiselect = false,
					ValidateNames = true,
					AddExtension = true,
					Title = title,
					DefaultExt = DefaultExt,
					Filter = filter
				};
			}


			bool? result = thisDialog.ShowDialog();

			if (result.HasValue && result == true)
			{
				if (option == FileLoadOptions.ReadHexFromDevice ||
					option == FileLoadOptions.ReadHexOnDisk ||
					option == FileLoadOptions.WriteHexToDevice)
				{
					if (option == FileLoadOptions.ReadHexFromDevice)
					{
						HexFileFromDeviceName = thisDialog.FileName;
					}
					else
					{
						HexFileFromDiskName = thisDialog.FileName;
					}
				}
				else
				{
					if (option == FileLoadOptions.ReadEEPFromDevice)
					{
						EEPROMFileFromDeviceName = thisDialog.FileName;
					}
					else
					{
						EEPROMFileFromDiskName = thisDialog.FileName;
					}
				}
			}

			return result.Value;
		}
		#endregion

		//
		//Enabled/Disabled Hack functions and support
		//
		#region Enabled/Disabled hack functions and support
		public bool HexOnDevice
		{
			// Each getter reports whether its flag is in _Active. HexOnDevice and EEPOnDevice are
			// never passed to DisableAllBut here, so they are true only after ReactivateAll.
			get
			{
				return _Active.HasFlag(Enabled.HexOnDevice);
			}
		}

		public bool EEPOnDevice
		{
			get
			{
				return _Active.HasFlag(Enabled.EEPOnDevice);
			}
		}

		/// <summary>
		/// Also needs a non-zero part number, and since PartNumber lives on CurrentBootLoader,
		/// bindings re-read this only when FireAll raises the change.
		/// </summary>
		public bool HexOnfile
		{
			get
			{
				return _Active.HasFlag(Enabled.HexOnfile) && CurrentBootLoader.PartNumber != 0;
			}
		}

		public bool GetBootLoader
		{
			get
			{
				return _Active.HasFlag(Enabled.GetBootLoader);
			}
		}

		public bool EEPOnfile
		{
			get
			{
				return _Active.HasFlag(Enabled.EEPOnfile) && CurrentBootLoader.PartNumber != 0;
			}
		}

		public bool ReadHex
		{
			get
			{
				return _Active.HasFlag(Enabled.ReadHex);
			}
		}

		public bool WriteHex
		{
			get
			{
				return _Active.HasFlag(Enabled.WriteHex);
			}
		}

		public bool ReadEEP
		{
			get
			{
				return _Active.HasFlag(Enabled.ReadEEP);
			}
		}

		public bool WriteEEP
		{
			get
			{
				return _Active.HasFlag(Enabled.WriteEEP);
			}
		}

		public bool BootMode
		{
			get
			{
				return _Active.HasFlag(Enabled.BootMode);
			}
		}

		public bool Verify
		{
			get
			{
				return _Active.HasFlag(Enabled.Verify);
			}
		}

		public bool Delimeter
		{
			get
			{
				return _Active.HasFlag(Enabled.Delimeter);
			}
		}


		/// <summary>
		/// Replaces the whole set instead of clearing bits, so DisableAllBut(Enabled.ReadHex)
		/// leaves only ReadHex true.
		/// </summary>
		private void DisableAllBut(Enabled theCaller)
		{
			_Active = theCaller;
			FireAll();
		}

		private void ReactivateAll()
		{
			// -1 casts to all bits set, so every flag reads as present; HexOnfile and EEPOnfile
			// still need a non-zero part number.
			_Active = (Enabled)(-1);
			FireAll();
		}

		/// <summary>
		/// Raises a change for each of the twelve enable properties; a property for a new flag must
		/// be added here or its binding will not update.
		/// </summary>
		private void FireAll()
		{
			OnPropertyChanged("HexOnDevice");
			OnPropertyChanged("EEPOnDevice");
			OnPropertyChanged("HexOnfile");
			OnPropertyChanged("GetBootLoader");
			OnPropertyChanged("EEPOnfile");
			OnPropertyChanged("ReadHex");
			OnPropertyChanged("WriteHex");
			OnPropertyChanged("WriteEEP");
			OnPropertyChanged("BootMode");
			OnPropertyChanged("Verify");
			OnPropertyChanged("ReadEEP");
			OnPropertyChanged("Delimeter");
		}
		#endregion
	}
}
