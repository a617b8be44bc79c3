/*
 * Sets up the main window and defines the data classes behind its device views: a tree of
 * discovered radios, the address and information record each radio carries, and a record for
 * devices that could not be reached. The constructor fixes the display language, builds the XAML,
 * hands the window to WatcherCommand and binds a BaseVM view model. DeviceTreeNode extends the
 * address record with a child collection, a depth-first lookup by device address, and a walk that
 * groups the nodes by device address and Modbus address so that duplicates show up. Most
 * properties are plain auto-properties, so views only refresh when FireAllProps is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls;
using DX80MultiHopRadio = MultihopConfigurationTool.DX80MultiHopRadio;
using System.IO.Ports;

namespace MultihopConfigurationTool
{
    /// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Sets the language before InitializeComponent so the elements created there inherit
            // en-US formatting rules for their bindings, whatever the machine culture.
            this.Language = XmlLanguage.GetLanguage(new System.Globalization.CultureInfo("en-us").IetfLanguageTag);
            InitializeComponent();
            // ClassOwner is a static member, so the most recently constructed window is the one
            // WatcherCommand refers to.
            WatcherCommand.ClassOwner = this;
            // Assigned after InitializeComponent, so the XAML bindings resolve against this BaseVM
            // once it is set.
            DataContext = new ViewModels.BaseVM();
        }

        /// <summary>
        /// The Discovered Device Tree Node class
        /// </summary>
        public class DeviceTreeNode : NetworkandDeviceInformation
        {

            /// <summary>
            /// The base constructor runs first and supplies its defaults (address 0, parent 0,
            /// Modbus 1, Slave role). Only the empty child collection is added here.
            /// </summary>
            public DeviceTreeNode()
            {
                this.SubNodes = new AsyncObservableCollection<DeviceTreeNode>(); 
            }

            /// <summary>
            /// The base defaults are overwritten by dn's values. The node starts with no children,
            /// because the source record has none.
            /// </summary>
            public DeviceTreeNode(NetworkandDeviceInformation dn) : base()                 
            {
                Name = dn.Name;
                ManufacturingInfo = dn.ManufacturingInfo;
                SiteSurveyInfo = dn.SiteSurveyInfo;
                Firmware = dn.Firmware;
                Role = dn.Role;
                DeviceAddress = dn.DeviceAddress;
                ParentAddress = dn.ParentAddress;
                ModbusAddress = dn.ModbusAddress;
                this.SubNodes = new AsyncObservableCollection<DeviceTreeNode>();            
                MHIDIsRepeated = false;
                SLIDIsRepeated = false;
            }

            /// <summary>
            /// Static, so one command instance is shared by every node in every tree.
            /// </summary>
            public static ICommand UpdateSelectedDeviceCommand { get; set; }

            /// <summary>
            /// The private setter means only the constructors assign the collection. Callers fill
            /// it by adding to it.
            /// </summary>
            public AsyncObservableCollection<DeviceTreeNode> SubNodes { get; private set; }


            private bool _MHIDIsRepeated;
            /// <summary>
            /// Raises PropertyChanged on every set, even when the value is unchanged. The
            /// constructor's assignment raises it before any handler can be attached.
            /// </summary>
            public bool MHIDIsRepeated {
                get
                {
                    return _MHIDIsRepeated;
                }
                set
                {
                    _MHIDIsRepeated = value;
                    OnPropertyChanged("MHIDIsRepeated");
                }
            }   

            private bool _SLIDIsRepeated;
            public bool SLIDIsRepeated {
                get
                {
                    return _SLIDIsRepeated;
                }
                set
                {
                    _SLIDIsRepeated = value;
                    OnPropertyChanged("SLIDIsRepeated");
                }
            }              


            /// <summary>
            /// This function searches the input tree (node) for the node with matching deviceID.
            /// </summary>
            public static DeviceTreeNode FindNode(DeviceTreeNode node, int deviceID)
            {
                #region findNode

                // DeviceAddress is nullable, so a node with a null address never matches. The
                // search is pre-order depth-first and returns the first match. For example, for
                // root 0 with child 5, whose child is 12, a search for 12 checks 0, then 5, then
                // 12. When addresses repeat, the earliest node in that order wins.
                if (node.DeviceAddress == deviceID)
                {
                    return node;
                }
                else
                {
                    //recursively search the subnodes.
                    if (node.SubNodes != null)//check null
                    {
                        foreach (DeviceTreeNode dn in node.SubNodes)
                        {
                            DeviceTreeNode found = FindNode(dn, deviceID);
                            if (found != null)//check null
                            {
                                return found;
                            }

                        }
                    }
                }

                #endregion
                //nothing found in the tree
                return null;
            }


            /// <summary>
            /// This function groups the nodes of the tree by device address and by Modbus ID,
            /// so that address collisions can be found from the lists holding more than one node.
            /// </summary>
            public static void BuildTablesBySlidAndMHID(DeviceTreeNode root, ref Dictionary<int?, List<DeviceTreeNode>> mhidTable, ref Dictionary<int, List<DeviceTreeNode>> slidtable)
            {
                // A node with a null DeviceAddress is skipped together with its whole subtree.
                // This also keeps a null key out of mhidTable, which a Dictionary would reject.
                if (root.DeviceAddress != null)
                {
                    // Both dictionaries must already exist, and they are never cleared, so entries
                    // accumulate across calls. For example, two nodes with address 3 leave
                    // mhidTable[3] holding both nodes.
                    if (!mhidTable.ContainsKey(root.DeviceAddress))
                    {
                        mhidTable.Add(root.DeviceAddress, new List<DeviceTreeNode> { root });
                    }
                    else
                    {
                        mhidTable[root.DeviceAddress].Add(root);
                    }

                    // Modbus addresses are grouped the same way. Nodes sharing a Modbus ID end up
                    // in one list even when their device addresses differ.
                    if (!slidtable.ContainsKey(root.ModbusAddress))
                    {
                        slidtable.Add(root.ModbusAddress, new List<DeviceTreeNode> { root });
                    }
                    else
                    {
                        slidtable[root.ModbusAddress].Add(root);
                    }    
                    //recursively build subnode tree(s).
                    if (root.SubNodes != null // check null
                        && root.SubNodes.Count() > 0)
                    {
                        foreach (DeviceTreeNode dn in root.SubNodes)
                        {

                            BuildTablesBySlidAndMHID(dn, ref mhidTable, ref slidtable);
                        }
                    }
                }

            }


        }

        /// <summary>
        /// This class represents address'n information about any DX80MultiHopRadio the 
        /// tool is connected to. 
        /// </summary>
        public class NetworkandDeviceInformation : INotifyPropertyChanged
        {
            /// <summary>
            /// A fresh record starts as a Slave with device and parent address 0 and Modbus address
            /// 1, with empty information objects.
            /// </summary>
            public NetworkandDeviceInformation()
            {
                ManufacturingInfo = new DX80MultiHopRadio.ManufacturingInformation();
                SiteSurveyInfo = new DX80MultiHopRadio.SiteSurveyData();
                Firmware = new DX80MultiHopRadio.FirmwareInformation();
                Role = DX80MultiHopRadio.RadioRole.Slave;
                DeviceAddress = 0;
                ParentAddress = 0;
                ModbusAddress = 1;
            }   
            /// <summary>
            /// the parent's MHAddress/NetworkAddress
            /// </summary>
            public int? ParentAddress { get; set; }
            /// <summary>
            /// This address is unique to a node in a multi-hop network.
            /// </summary>
            public int? DeviceAddress { get; set; }
            /// <summary>
            /// These auto-properties raise no change notification on their own. FireAllProps has to
            /// be called after changing them.
            /// </summary>
            public string Name { get; set; }
            public int ModbusAddress { get; set; }
            public DX80MultiHopRadio.RadioRole Role { get; set; }
            public DX80MultiHopRadio.ManufacturingInformation ManufacturingInfo { get; set; }
            public DX80MultiHopRadio.SiteSurveyData SiteSurveyInfo { get; set; }
            public DX80MultiHopRadio.FirmwareInformation Firmware { get; set; }
            /// <summary>
            /// Forces all properties to be updated
            /// </summary>
            public void FireAllProps()
            {
                // Only these five names are raised. Changes to ManufacturingInfo, SiteSurveyInfo
                // or Firmware are not announced.
                OnPropertyChanged("ParentAddress");
                OnPropertyChanged("DeviceAddress");
                OnPropertyChanged("Name");
                OnPropertyChanged("ModbusAddress");
                OnPropertyChanged("Role");
            }

            #region property changed events

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// When no argument is passed, CallerMemberName fills in the calling member's name. The
            /// call sites here pass explicit names instead.
            /// </summary>
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            #endregion
        }

        /// <summary>
        /// Holds the 16-bit device ID of a device that did not answer, plus a text guess at its
        /// Modbus ID, which starts empty.
        /// </summary>
        public class UnreachableDevice : INotifyPropertyChanged
        {
            public UnreachableDevice()
            {
                DeviceID = 0;
                PossibleModbusID = "";
            }

            public UInt16 DeviceID { get; set; }
            public string PossibleModbusID { get; set; }
            /// <summary>
            /// Forces all properties to be updated
            /// </summary>
            public void FireAllProps()
            {
                // Like the address record, these properties only notify through this method.
                OnPropertyChanged("DeviceID");
                OnPropertyChanged("PossibleModbusID");
            }
            #region property changed events

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            #endregion
        }
    }
}
