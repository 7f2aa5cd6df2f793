/*
 * Lists the nodes of a Z-Wave network with their current and available firmware versions, and lets
 * the user pick nodes to flash from a loaded firmware file. A background refresh is started
 * through QueueRefreshDevices and serialized by a lock. It rebuilds a DeviceInfo list ordered by
 * node ID, queries each node's manufacturer and version reports, and marshals list view updates to
 * the UI thread. It then persists the manufacturer IDs to an XML file named after the home ID.
 * ItemCheck and ItemChecked vet each row's check against its version columns before the Update
 * button passes the chosen entries to an UpdateChecklistForm. Network menu commands drive the
 * controller's asynchronous add, remove and receive-configuration operations behind one shared
 * modeless dialog, and each one queues a refresh when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Xml;

using ControlThink.ZWave;
using ControlThink.ZWave.Devices;
using ControlThink.ZWave.CommandClasses;
using Telnonia;

namespace IFirmwareUpdate
{
    public class MainForm : Form
    {
        #region Constants
        private const int TELNONIA_MANUFACTURER_ID = 0x005;
        private const int INTOUCH_MANUFACTURER_PRODUCTTYPE_ID = 0x4341;
        /// <summary>
        /// Column positions of a row's subitems. Subitem 0 is the row's own text under the checkbox
        /// column and is left empty; RefreshDeviceListView adds the other four in this order.
        /// </summary>
        private const int SUBITEM_INDEX_NODE_ID = 1;
        private const int SUBITEM_INDEX_PRODUCT_TYPE = 2;
        private const int SUBITEM_INDEX_CURRENT_VERSION = 3;
        private const int SUBITEM_INDEX_AVAILABLE_VERSION = 4;
        #endregion
        #region Local Class Variables

        /// <summary>
        /// Shared by the background refresh and the UI handlers. RefreshDevices keeps it ordered by
        /// ascending node ID. It is filled from every device the controller reports, so it can hold
        /// the controller's own node, which the list view skips.
        /// </summary>
        private List<DeviceInfo> m_DeviceInfoList = new List<DeviceInfo>();

        /// <summary>
        /// Held for the whole of RefreshDevices. QueueRefreshDevices and btnUpdate_Click only probe
        /// it with TryEnter, so the UI thread never blocks on it while the refresh thread is
        /// waiting on Invoke to the UI thread.
        /// </summary>
        private object m_RefreshDevicesExecutingLockObject = new object();
        /// <summary>
        /// Used with Invoke to rerun a method on the UI thread when it is called from the refresh
        /// thread or from an asynchronous callback.
        /// </summary>
        private delegate void UpdatePercentDelegate(int percent);
        private delegate void NoReturnNoParameterDelegate();

        /// <summary>
        /// Serializes writes of the network XML file in SaveZWaveNetworkManufacturerIDs.
        /// </summary>
        private object m_SaveZWaveNetworkSettingsExecutingLockObject = new object();

        /// <summary>
        /// Set around programmatic changes to chkAllDevices, so its CheckedChanged handler does not
        /// copy the change to every row.
        /// </summary>
        private bool m_CodeIsChangingAllDevicesCheckBox = false;
        /// <summary>
        /// Fore color of rows whose firmware is older than the file's. It is the same RGB value as
        /// the header label's color.
        /// </summary>
        private Color m_UpdatableDeviceColor = Color.FromArgb(0xFF, 0x00, 0x55, 0xA5);

        /// <summary>
        /// Supplied by the constructor and used by every network operation and query on this form.
        /// </summary>
        private ZWaveController m_ZWaveController = null;
        /// <summary>
        /// Null until a firmware file loads. While it is null, GetDeviceKey returns null, so no row
        /// gets a product type or an available version.
        /// </summary>
        private IW_FirmwareFile m_FirmwareFile = null;
        /// <summary>
        /// One slot shared by reset, join, receive update, leave, add and remove. Each completion
        /// path sets it back to null, and the null checks guard the message updates made after
        /// that.
        /// </summary>
        private ModelessDialogForm m_ModelessDialogForm = null;
        /// <summary>
        /// Non-null while an update checklist is open. btnUpdate_Click refuses a second update
        /// until the FormClosed handler clears it.
        /// </summary>
        private UpdateChecklistForm m_UpdateCheckListForm = null;

        /// <summary>
        /// Ends with a backslash once the constructor has set it, so file names are appended
        /// directly.
        /// </summary>
        private string m_ApplicationDataDirectoryPath = String.Empty;
        /// <summary>
        /// Device behind the last right-clicked row, handed to RefreshDevices by the context menu's
        /// click handler.
        /// </summary>
        private ZWaveDevice m_ZWaveDeviceForContextMenu = null;
        /// <summary>
        /// The last ItemCheck arguments, read by ItemChecked to undo a check that ItemCheck had
        /// vetoed.
        /// </summary>
        private ItemCheckEventArgs m_LastItemCheckEventArgs = null;

        #endregion

        #region Windows Forms Designer Variables
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.MenuStrip mainMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem loadFirmwareFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem mnuFileExit;
        private System.Windows.Forms.ToolStripMenuItem networkToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuNetworkAddDevice;
        private System.Windows.Forms.ToolStripMenuItem mnuNetworkRemoveDevice;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem mnuNetworkJoinNetwork;
        private System.Windows.Forms.ToolStripMenuItem mnuNetworkReceiveUpdate;
        private System.Windows.Forms.ToolStripMenuItem mnuNetworkLeaveNetwork;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem mnuNetworkResetZWaveAdapter;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuHelpAbout;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.ListView lstDevices;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.ColumnHeader colChecked;
        private System.Windows.Forms.ColumnHeader colNodeID;
        private System.Windows.Forms.ColumnHeader colType;
        private System.Windows.Forms.ColumnHeader colCurrentVersion;
        private System.Windows.Forms.ColumnHeader colAvailableVersion;
        private System.Windows.Forms.CheckBox chkAllDevices;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ProgressBar progressBarDevices;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem mnuNetworkRefresh;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        #endregion
        #region Constructor
        /// <summary>
        /// Builds the data folder, then picks the firmware file: args[0], when it names an existing
        /// file, takes precedence over the saved default. A file that fails to load only produces a
        /// warning and leaves m_FirmwareFile null. The first refresh is queued before the form is
        /// shown.
        /// </summary>
        public MainForm(ZWaveController zwaveController, string[] args)
        {
            InitializeComponent();

            this.m_ZWaveController = zwaveController;

            // initialize the application data directory
            String commonApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Drops a trailing backslash so the folder paths built below, which start with a
            // backslash, don't end up with a doubled separator.
            if (commonApplicationDataPath.Substring(commonApplicationDataPath.Length - 1) == "\\")
            {
                commonApplicationDataPath = commonApplicationDataPath.Substring(0, commonApplicationDataPath.Length - 1);
            }
            String[] directoryList = new String[0];
            int arrayIndex = 0;
            directoryList = Directory.GetDirectories(commonApplicationDataPath);
            // BinarySearch returns a negative number when no entry compares equal ignoring case.
            // That is taken to mean the folder is absent, so it is created.
            arrayIndex = Array.BinarySearch(directoryList, commonApplicationDataPath + "\\Telnonia", new System.Collections.CaseInsensitiveComparer());
            if (arrayIndex < 0)
            {
                Directory.CreateDirectory(commonApplicationDataPath + "\\Telnonia");
            }
            directoryList = Directory.GetDirectories(commonApplicationDataPath + "\\Telnonia");
            arrayIndex = Array.BinarySearch(directoryList, commonApplicationDataPath + "\\Telnonia\\InTouch Update", new System.Collections.CaseInsensitiveComparer());
            if (arrayIndex < 0)
            {
                Directory.CreateDirectory(commonApplicationDataPath + "\\Telnonia\\InTouch Update");
            }
            this.m_ApplicationDataDirectoryPath = commonApplicationDataPath + "\\Telnonia\\InTouch Update\\";

            // initialize the firmware file
            if (args.Length >= 1 && File.Exists(args[0]))
            {
                // a file was supplied on the command line; attempt to load it as the firmware file for this program
                try
                {
                    this.m_FirmwareFile = new IW_FirmwareFile(args[0]);
                }
                catch
                {
                    MessageBox.Show(this, "Warning: the firmware file is invalid and could not be opened.", "Error - Telnonia Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // check for default file in ApplicationDataPath
                String defaultFilePath = this.m_ApplicationDataDirectoryPath + "default.iboot";
                // Without a command line file, the copy that the Load Firmware File menu saves as
                // default.iboot is used.
                if (File.Exists(defaultFilePath))
                {
                    try
                    {
                        this.m_FirmwareFile = new IW_FirmwareFile(defaultFilePath);
                    }
                    catch
                    {
                        MessageBox.Show(this, "Warning: the default firmware file is invalid and could not be opened.", "Error - Telnonia Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    // A missing default file shows the same warning as an invalid one.
                    MessageBox.Show(this, "Warning: the default firmware file is invalid and could not be opened.", "Error - Telnonia Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                
                }
            }

            // attempt to refresh the network in the list view
            this.CreateHandle();
            // CreateHandle above gives the form a window handle before it is shown. This lets the
            // refresh thread's InvokeRequired and Invoke calls marshal to this thread; the refresh
            // itself runs on the thread pool.
            this.QueueRefreshDevices();
        }
        #endregion
        #region Refresh Network

        /// <summary>
        /// Thread-pool worker. A null state rebuilds every entry; a ZWaveDevice rebuilds only the
        /// entry with its node ID. While holding the refresh lock it first rebuilds the list and
        /// shows it, then queries each selected node with up to three attempts per report. It
        /// redraws after each node and finally saves the manufacturer IDs.
        /// </summary>
        private void RefreshDevices(Object state)
        {
            ZWaveDevice deviceToRefresh = null;
            // Anything other than a ZWaveDevice, including null, means a full refresh.
            if (state != null && typeof(ZWaveDevice).IsAssignableFrom(state.GetType()))
            {
                deviceToRefresh = (ZWaveDevice)state;
            }

            // we are to refresh the network information in the view in a background thread
            // lock the mutex before proceeding
            lock (this.m_RefreshDevicesExecutingLockObject)
            {
                // make sure we are connected
                if (this.m_ZWaveController.IsConnected == false)
                {
                    // With a disconnected controller nothing changes; the list and the view keep
                    // their previous contents.
                    return;
                }

                // load the list of devices on the network into the device information list for internal processing
                if (deviceToRefresh == null)
                {
                    this.m_DeviceInfoList.Clear();
                }
                else
                {
                    // remove the device, if it's present
                    foreach (DeviceInfo deviceInfo in this.m_DeviceInfoList)
                    {
                        // The break right after Remove is required, because continuing a foreach
                        // over a list that was just modified throws.
                        if (deviceInfo.Device.NodeID == deviceToRefresh.NodeID)
                        {
                            this.m_DeviceInfoList.Remove(deviceInfo);
                            break;
                        }
                    }
                }
                // Walks the controller's devices in their own order. The sorted insert below keeps
                // the list ordered by node ID whatever that order is.
                foreach (ZWaveDevice device in this.m_ZWaveController.Devices)
                {
                    if (deviceToRefresh == null || deviceToRefresh.NodeID == device.NodeID)
                    {
                        // add the device to the end of the list
                        DeviceInfo deviceInfo = new DeviceInfo();
                        deviceInfo.Device = device;
                        // Ordered insert: index starts at Count (append) and moves to the first
                        // entry with a larger node ID. Example: with entries 1, 4, 9 and new node
                        // 5, index becomes 2 and the list becomes 1, 4, 5, 9. An empty list gives
                        // index 0.
                        int index = this.m_DeviceInfoList.Count;
                        for (int deviceInfoListIndex = 0; deviceInfoListIndex < this.m_DeviceInfoList.Count; deviceInfoListIndex++)
                        {
                            if (this.m_DeviceInfoList[deviceInfoListIndex].Device.NodeID > device.NodeID)
                            {
                                index = deviceInfoListIndex;
                                break;
                            }
                        }
                        this.m_DeviceInfoList.Insert(index, deviceInfo);
                    }
                }

                // refresh the list view now that we have the device info connected to the devices on the network
                this.RefreshDeviceListView();
                // The list view now shows every node with Unknown fields. Passing 0 makes the
                // progress bar visible before the slow per-node queries.
                this.UpdateRefreshDevicesProgressBar(0);

                // refresh the manufacturer IDs of each device in the Device Info list
                for (int deviceIndex = 0; deviceIndex < this.m_ZWaveController.Devices.Count; deviceIndex++)
                {
                    // This pass indexes the controller's devices, not m_DeviceInfoList; each
                    // device is matched to its entry by node ID.
                    ZWaveDevice device = this.m_ZWaveController.Devices[deviceIndex];
                    if (deviceToRefresh == null || deviceToRefresh.NodeID == device.NodeID)
                    {
                        // Found by node ID. The entry was inserted above, including for a
                        // single-device refresh.
                        DeviceInfo deviceInfo = this.GetDeviceInfoFromDeviceInfoList(device);

                        ManufacturerSpecificReport manufacturerReport = new ManufacturerSpecificReport();
                        bool responseReceived = false;
                        // Up to three tries. Any exception, including a failed cast when the
                        // device object does not implement the interface, counts as no response.
                        // If all tries fail, the DeviceInfo IDs stay unset and the report
                        // constructed above is used below.
                        for (int retryCounter = 0; retryCounter < 3 && !responseReceived; retryCounter++)
                        {
                            try
                            {
                                manufacturerReport = ((IManufacturerSpecific)device).Get();
                                deviceInfo.ManufacturerID = manufacturerReport.ManufacturerID;
                                deviceInfo.ManufacturerProductTypeID = manufacturerReport.ProductTypeID;
                                deviceInfo.ManufacturerProductID = manufacturerReport.ProductID;
                                responseReceived = true;
                            }
                            catch { }
                        }

                        // The key comes from the report rather than from deviceInfo, so it is
                        // built even after three failed tries. It is null whenever no firmware
                        // file is loaded.
                        String deviceKey = this.GetDeviceKey(manufacturerReport.ManufacturerID, manufacturerReport.ProductTypeID, manufacturerReport.ProductID);
                        if (deviceKey != null)
                        {
                            // get the device type and version information
                            deviceInfo.ProductKey = deviceKey;
                            // Only nodes whose key names a device in the firmware file get a
                            // product type and are asked for their version.
                            String deviceName = this.GetDeviceName(deviceKey);
                            if (deviceName != null)
                            {
                                deviceInfo.ProductType = deviceName;
                                VersionReport versionReport = new VersionReport();
                                responseReceived = false;
                                for (int retryCounter = 0; retryCounter < 3 && !responseReceived; retryCounter++)
                                {
                                    try
                                    {
                                        versionReport = ((IVersion)deviceInfo.Device).Get();
                                        // Version is the application version plus the sub version
                                        // as hundredths. Version 3 with sub version 5 gives 3.05,
                                        // and sub version 12 gives 3.12. This matches the major
                                        // plus minor/100 form of GetAvailableVersion, so the two
                                        // can be compared.
                                        deviceInfo.Version = (float)versionReport.applicationVersion + (float.Parse(versionReport.applicationSubVersion.ToString().PadLeft(2, '0')) / 100.0f);
                                        responseReceived = true;
                                    }
                                    catch { }
                                }
                            }
                        }

                        // Redraws after each node so results appear as they arrive.
                        this.RefreshDeviceListView();
                    }
                    // Percent of nodes processed. With 5 entries, the second node gives (2/5)*100
                    // = 40; reaching 100 hides the bar.
                    this.UpdateRefreshDevicesProgressBar((int)(((float)(deviceIndex + 1) / (float)this.m_DeviceInfoList.Count) * 100.0f));
                }

                // now save the manufacturer ID information
                this.SaveZWaveNetworkManufacturerIDs();
            }
        }

        private DeviceInfo GetDeviceInfoFromDeviceInfoList(ZWaveDevice device)
        {
            return this.GetDeviceInfoFromDeviceInfoList(device.NodeID);
        }

        /// <summary>
        /// Linear search by node ID that returns null when no entry matches.
        /// </summary>
        private DeviceInfo GetDeviceInfoFromDeviceInfoList(byte nodeID)
        {
            foreach (DeviceInfo deviceInfo in this.m_DeviceInfoList)
            {
                if (deviceInfo.Device.NodeID == nodeID)
                {
                    return deviceInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Callable from any thread. Off the UI thread it re-invokes itself synchronously through
        /// Invoke, so the refresh thread waits until the bar is updated. ProgressBar rejects values
        /// outside its Minimum to Maximum range, and the bar is hidden once percent reaches 100.
        /// </summary>
        private void UpdateRefreshDevicesProgressBar(int percent)
        {
            if (this.InvokeRequired)
            {
                MainForm.UpdatePercentDelegate updatePercentDelegate = new UpdatePercentDelegate(this.UpdateRefreshDevicesProgressBar);
                object[] parameters = new object[] { percent };
                this.Invoke(updatePercentDelegate, parameters);
                return;
            }
            
            this.progressBarDevices.Value = percent;
            this.progressBarDevices.Visible = (percent < 100);
        }

        /// <summary>
        /// Reconciles the list view with m_DeviceInfoList on the UI thread. Rows are matched by
        /// their zero-padded node ID text and created with Unknown fields when absent. Each row is
        /// refilled from its entry and colored by comparing current and available versions, and
        /// rows whose node has left the list are removed. Called from another thread, it marshals
        /// itself with Invoke, and an exception from that Invoke is swallowed.
        /// </summary>
        private void RefreshDeviceListView()
        {
            // refresh the list view using the device information currently available
            if (this.InvokeRequired)
            {
                try
                {
                    this.Invoke(new MainForm.NoReturnNoParameterDelegate(this.RefreshDeviceListView));
                }
                catch { }
                return;
            }

            // add to or update the list view with newly added devices
            foreach (DeviceInfo deviceInfo in this.m_DeviceInfoList)
            {
                // The controller's own node never gets a row.
                if (deviceInfo.Device.NodeID != this.m_ZWaveController.NodeID)
                {
                    // locate the device in the list view
                    ListViewItem listViewItem = null;
                    // Node IDs are padded to three digits, so 7 becomes "007". This text is the
                    // key for matching rows here, in the removal pass below and in
                    // btnUpdate_Click.
                    String nodeIDString = deviceInfo.Device.NodeID.ToString().PadLeft(3, '0');
                    foreach (ListViewItem item in this.lstDevices.Items)
                    {
                        if (item.SubItems[MainForm.SUBITEM_INDEX_NODE_ID].Text == nodeIDString)
                        {
                            listViewItem = item;
                            break;
                        }
                    }

                    // if it's not there, add it
                    if (listViewItem == null)
                    {
                        // Subitems are added in column order so they land at SUBITEM_INDEX
                        // positions 1 through 4.
                        listViewItem = new ListViewItem();
                        listViewItem.SubItems.Add(deviceInfo.Device.NodeID.ToString().PadLeft(3, '0'));
                        // "Unknown" is more than a placeholder. lstDevices_ItemCheck refuses to
                        // check a row whose type or available version reads Unknown, and it asks
                        // before checking one whose current version does.
                        listViewItem.SubItems.Add("Unknown");
                        listViewItem.SubItems.Add("Unknown");
                        listViewItem.SubItems.Add("Unknown");
                        this.lstDevices.Items.Add(listViewItem);
                    }
                    else
                    {
                        // it's there, so reset the checked state if it needs to be (we changed it after updates)
                        listViewItem.Checked = false;
                    }

                    // set device type text
                    if (deviceInfo.ProductType != null)
                    {
                        listViewItem.SubItems[MainForm.SUBITEM_INDEX_PRODUCT_TYPE].Text = deviceInfo.ProductType;
                    }
                    else
                    {
                        listViewItem.SubItems[MainForm.SUBITEM_INDEX_PRODUCT_TYPE].Text = "Unknown";
                    }

                    // set current version text
                    if (deviceInfo.Version.HasValue == true)
                    {
                        // Two decimals match the version scale, for example 3.05.
                        // lstDevices_ItemCheck parses this text back to compare versions.
                        listViewItem.SubItems[MainForm.SUBITEM_INDEX_CURRENT_VERSION].Text = String.Format("{0:F2}", deviceInfo.Version.Value);
                    }
                    else
                    {
                        listViewItem.SubItems[MainForm.SUBITEM_INDEX_CURRENT_VERSION].Text = "Unknown";
                    }

                    // find available version
                    float? availableVersion = null;
                    // The available version needs all three manufacturer IDs; if any is missing it
                    // stays null and the column reads Unknown.
                    if (deviceInfo.ManufacturerID.HasValue && deviceInfo.ManufacturerProductTypeID.HasValue && deviceInfo.ManufacturerProductID.HasValue)
                    {
                        availableVersion = this.GetAvailableVersion(deviceInfo.ManufacturerID.Value, deviceInfo.ManufacturerProductTypeID.Value, deviceInfo.ManufacturerProductID.Value);
                    }

                    // set available version text
                    if (availableVersion != null)
                    {
                        listViewItem.SubItems[MainForm.SUBITEM_INDEX_AVAILABLE_VERSION].Text = String.Format("{0:F2}", availableVersion);
                    }
                    else
                    {
                        listViewItem.SubItems[MainForm.SUBITEM_INDEX_AVAILABLE_VERSION].Text = "Unknown";
                    }

                    // set colors and state depending on available updates
                    if (deviceInfo.Version != null && availableVersion != null && deviceInfo.Version < availableVersion)
                    {
                        // configure for update available
                        listViewItem.ForeColor = this.m_UpdatableDeviceColor;
                        if (this.chkAllDevices.Checked == true)
                        {
                            listViewItem.Checked = true;
                        }
                    }
                    else if (deviceInfo.Version != null && availableVersion != null && deviceInfo.Version > availableVersion)
                    {
                        // configure for downgrade available
                        listViewItem.ForeColor = Color.Red;
                    }
                    else if (deviceInfo.Version != null && availableVersion != null && deviceInfo.Version.Value == availableVersion.Value)
                    {
                        // configure same version present
                        listViewItem.ForeColor = Color.Black;
                    }
                    else
                    {
                        // configure for unknown update available
                        listViewItem.ForeColor = Color.FromArgb(0xFF, 0x3F, 0x3F, 0x3F);
                    }

                    // if we have a file loaded, remove devices that are not connected to an in-image device
                    if (this.m_FirmwareFile != null && deviceInfo.ManufacturerID.HasValue && deviceInfo.ProductType == null)
                    {
                        // A known manufacturer with no product type means no device in the file
                        // matched this node, so its row is dropped while a file is loaded. Nodes
                        // that never answered have no manufacturer ID and stay visible as Unknown.
                        this.lstDevices.Items.Remove(listViewItem);
                    }
                }
            }

            // remove devices that are no longer on the network from the list view
            for (int x = 0; x < this.lstDevices.Items.Count; x++)
            {
                // Removal pass over every row. x is decremented after a removal because the
                // following rows shift down by one index.
                ListViewItem item = this.lstDevices.Items[x];
                bool isPresent = false;
                foreach (DeviceInfo deviceInfo in this.m_DeviceInfoList)
                {
                    if (deviceInfo.Device.NodeID != this.m_ZWaveController.NodeID)
                    {
                        String nodeIDString = deviceInfo.Device.NodeID.ToString().PadLeft(3, '0');
                        if (item.SubItems[MainForm.SUBITEM_INDEX_NODE_ID].Text == nodeIDString)
                        {
                            isPresent = true;
                            break;
                        }
                    }
                }

                if (isPresent == false)
                {
                    this.lstDevices.Items.Remove(item);
                    x--;
                }
            }
        }

        /// <summary>
        /// Builds the key for the firmware file's device table from the three manufacturer IDs. It
        /// is null when no file is loaded, or when IW_Device.CreateProductID yields null or an
        /// empty string.
        /// </summary>
        private String GetDeviceKey(int manufacturerID, int productTypeID, int productID)
        {
            if (this.m_FirmwareFile != null)
            {
                String deviceName = IW_Device.CreateProductID(manufacturerID, productTypeID, productID);
                if (deviceName != null && deviceName != String.Empty)
                {
                    return deviceName;
                }
            }
            return null;
        }

        /// <summary>
        /// Key first, then name; null if either step fails.
        /// </summary>
        private String GetDeviceName(int manufacturerID, int productTypeID, int productID)
        {
            String deviceKey = this.GetDeviceKey(manufacturerID, productTypeID, productID);
            if (deviceKey != null)
            {
                return this.GetDeviceName(deviceKey);
            }
            return null;
        }

        /// <summary>
        /// Looks the key up in the loaded file's devices. Any exception from the lookup, including
        /// one caused by m_FirmwareFile being null, returns null, and so does a key that is not
        /// found.
        /// </summary>
        private String GetDeviceName(String deviceKey)
        {
            IW_Device device = null;
            try
            {
                this.m_FirmwareFile.Devices.TryGetValue(deviceKey, out device);
            }
            catch
            {
                return null;
            }
            if (device != null)
            {
                return device.Name;
            }
            return null;
        }

        /// <summary>
        /// Key first, then version; null if either step fails.
        /// </summary>
        private float? GetAvailableVersion(int manufacturerID, int productTypeID, int productID)
        {
            String deviceKey = this.GetDeviceKey(manufacturerID, productTypeID, productID);
            if (deviceKey != null)
            {
                return this.GetAvailableVersion(deviceKey);
            }
            return null;
        }

        /// <summary>
        /// Returns the file's version for the device as major plus minor hundredths; major 2 with
        /// minor 7 gives 2.07, the same scale as the node versions in RefreshDevices. Returns null
        /// when the key is not in the file or the lookup throws.
        /// </summary>
        private float? GetAvailableVersion(String deviceKey)
        {
            IW_Device device = null;
            try
            {
                this.m_FirmwareFile.Devices.TryGetValue(deviceKey, out device);
            }
            catch
            {
                return null;
            }
            if (device != null)
            {
                return (float)device.VersionMajor + ((float)device.VersionMinor / 100.0f);
            }
            return null;
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Applies the header box to every row. Each assignment raises ItemCheck, so rows with
        /// Unknown fields stay unchecked, and downgrade or reflash rows may prompt one by one.
        /// Skipped while code is setting the box.
        /// </summary>
        private void chkAllDevices_CheckedChanged(object sender, EventArgs e)
        {
            if (this.m_CodeIsChangingAllDevicesCheckBox == true)
            {
                return;
            }

            // toggle all device checkboxes
            bool checkedState = this.chkAllDevices.Checked;
            foreach (ListViewItem item in this.lstDevices.Items)
            {
                item.Checked = checkedState;
            }
        }

        /// <summary>
        /// Vets each check change before it takes effect by rewriting e.NewValue. It reads only the
        /// row's text, so the rules follow what RefreshDeviceListView displayed. Unchecking always
        /// passes, and rows with an Unknown type or available version are forced unchecked.
        /// </summary>
        private void lstDevices_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            ListViewItem listViewItem = ((ListView)sender).Items[e.Index];
            // Stores the arguments object itself, so a later change to e.NewValue in this method
            // is visible to lstDevices_ItemChecked.
            this.m_LastItemCheckEventArgs = e;

            // filter out unavailable to update devices
            if (listViewItem.SubItems[MainForm.SUBITEM_INDEX_PRODUCT_TYPE].Text == "Unknown" || listViewItem.SubItems[MainForm.SUBITEM_INDEX_AVAILABLE_VERSION].Text == "Unknown")
            {
                e.NewValue = CheckState.Unchecked;
                return;
            }

            // if we are selecting a device that has a suspect unknown current version, ask the user if he really wants to update it
            if (listViewItem.SubItems[MainForm.SUBITEM_INDEX_CURRENT_VERSION].Text == "Unknown")
            {
                if (e.NewValue == CheckState.Checked)
                {
                    DialogResult dialogResult = MessageBox.Show("This device (Node ID " + listViewItem.SubItems[MainForm.SUBITEM_INDEX_NODE_ID].Text + ") is corrupted or not responding properly.  Updating this device may damage network information or device settings.\r\n\r\nAre you sure you want to update this device?", "Telnonia Firmware Update", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (dialogResult == DialogResult.Cancel)
                    {
                        e.NewValue = CheckState.Unchecked;
                        return;
                    }
                }
            }
            else
            {
                // if we are selecting a device in which the device already has the same or newer version than the file provides, ask the user if he really wants to update it
                float currentVersion = float.Parse(listViewItem.SubItems[MainForm.SUBITEM_INDEX_CURRENT_VERSION].Text);
                // Both columns were written with two decimals. Example: current 3.05 against
                // available 3.10 compares as lower, so no prompt appears; only a current version
                // that is newer or equal prompts.
                float availableVersion = float.Parse(listViewItem.SubItems[MainForm.SUBITEM_INDEX_AVAILABLE_VERSION].Text);
                if (currentVersion > availableVersion && e.NewValue == CheckState.Checked)
                {
                    DialogResult dialogResult = MessageBox.Show("This device (Node ID " + listViewItem.SubItems[MainForm.SUBITEM_INDEX_NODE_ID].Text + ") is using newer firmware than contained in the current firmware update file.  Downgrading this device may damage network information or device settings.\r\n\r\nAre you sure you want to downgrade this device?", "Telnonia Firmware Update", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (dialogResult == DialogResult.Cancel)
                    {
                        e.NewValue = CheckState.Unchecked;
                        return;
                    }
                }
                else if (currentVersion == availableVersion && e.NewValue == CheckState.Checked)
                {
                    DialogResult dialogResult = MessageBox.Show("This device (Node ID " + listViewItem.SubItems[MainForm.SUBITEM_INDEX_NODE_ID].Text + ") is already using the same version of firmware as contained in the current firmware update file.\r\n\r\nAre you sure you want to reflash this device?", "Telnonia Firmware Update", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (dialogResult == DialogResult.Cancel)
                    {
                        e.NewValue = CheckState.Unchecked;
                        return;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Runs after a check changes. It re-unchecks a row that ItemCheck vetoed, keeps the header
        /// box in step without letting it cascade, and enables Update only while at least one row
        /// is checked.
        /// </summary>
        private void lstDevices_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // mono's list view checks the item even where lstDevices_ItemCheck turned the new value back; undo it
            if (e.Item.Checked == true && this.m_LastItemCheckEventArgs != null && this.m_LastItemCheckEventArgs.Index == e.Item.Index && this.m_LastItemCheckEventArgs.NewValue == CheckState.Unchecked)
            {
                e.Item.Checked = false;
                return;
            }

            // if one is unchecked, uncheck the header checkbox too
            if (e.Item.Checked == false)
            {
                // The flag is set around the change so chkAllDevices_CheckedChanged does not
                // uncheck every other row.
                this.m_CodeIsChangingAllDevicesCheckBox = true;
                this.chkAllDevices.Checked = false;
                this.m_CodeIsChangingAllDevicesCheckBox = false;
            }

            // determine if the update button should be enabled
            bool deviceIsChecked = false;
            foreach (ListViewItem listViewItem in this.lstDevices.Items)
            {
                if (listViewItem.Checked == true)
                {
                    deviceIsChecked = true;
                    break;
                }
            }
            this.btnUpdate.Enabled = deviceIsChecked;
        }


        private void mnuFileExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void mnuNetworkRefresh_Click(object sender, EventArgs e)
        {
            this.QueueRefreshDevices();
        }

        /// <summary>
        /// Starts a full refresh on the thread pool only if none is running. TryEnter succeeds only
        /// when no thread holds the refresh lock, and the lock is released at once because
        /// RefreshDevices takes it itself. A request made while a refresh runs is dropped, not
        /// queued.
        /// </summary>
        private void QueueRefreshDevices()
        {
            if (Monitor.TryEnter(this.m_RefreshDevicesExecutingLockObject))
            {
                // noop; we just wanted to check the state of the mutex lock
                Monitor.Exit(this.m_RefreshDevicesExecutingLockObject);
                ThreadPool.QueueUserWorkItem(new WaitCallback(RefreshDevices));
            }
            else
            {
                // the refresh network operation is already executing
            }
        }

        /// <summary>
        /// Collects the DeviceInfo entries of the checked rows and opens the update checklist for
        /// them, disabling this form until the checklist closes.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // disable if the form is already visible; multiple calls to update can happen otherwise and cause trouble
            if (this.m_UpdateCheckListForm != null)
            {
                MessageBox.Show("Sorry, but only one update operation is allowed at once.");
                return;
            }

            // a refresh is rebuilding the device list in its background thread, and unchecks the rows
            if (Monitor.TryEnter(this.m_RefreshDevicesExecutingLockObject) == false)
            {
                // The click is ignored while a refresh runs. TryEnter is used because the refresh
                // thread holds the lock while waiting on Invoke to this UI thread, so a blocking
                // lock here would stall both threads.
                return;
            }

            // get a list of checked devices from the list view
            List<DeviceInfo> checkedDeviceInfoList = new List<DeviceInfo>();
            foreach (ListViewItem listViewItem in this.lstDevices.Items)
            {
                if (listViewItem.Checked == true)
                {
                    // try to find a device info instance from the device info list
                    foreach (DeviceInfo deviceInfo in this.m_DeviceInfoList)
                    {
                        // Node ID text such as "007" parses back to 7. There is no break, so every
                        // entry with that node ID is added.
                        if (deviceInfo.Device.NodeID == byte.Parse(listViewItem.SubItems[MainForm.SUBITEM_INDEX_NODE_ID].Text))
                        {
                            checkedDeviceInfoList.Add(deviceInfo);
                        }
                    }
                }
            }
            // Released before the checklist opens so that later refreshes are not turned away by
            // QueueRefreshDevices.
            Monitor.Exit(this.m_RefreshDevicesExecutingLockObject);

            // if we have devices to update, show the progress form
            if (checkedDeviceInfoList.Count > 0)
            {
                // Disabling the form keeps the user out of the list and the menus while the
                // checklist runs; m_UpdateCheckListForm_FormClosed re-enables it.
                this.Enabled = false;
                this.m_UpdateCheckListForm = new UpdateChecklistForm(this.m_ZWaveController, this.m_FirmwareFile, checkedDeviceInfoList);
                // Centers the child over this form: for a form 500 wide and a child 300 wide, the
                // child's left edge sits 100 to the right of this form's.
                this.m_UpdateCheckListForm.Location = new System.Drawing.Point(this.Left + ((this.Width - this.m_UpdateCheckListForm.Width) / 2), this.Top + ((this.Height - this.m_UpdateCheckListForm.Height) / 2));
                this.m_UpdateCheckListForm.FormClosed += new FormClosedEventHandler(m_UpdateCheckListForm_FormClosed);
                this.m_UpdateCheckListForm.Show(this);
            }
        }

        /// <summary>
        /// Restores the form after the checklist closes. It clears the slot so another update may
        /// start, unchecks the header and every row, and refreshes so the new versions show.
        /// </summary>
        private void m_UpdateCheckListForm_FormClosed(object sender, EventArgs e)
        {
            this.Enabled = true;
            this.m_UpdateCheckListForm = null;
            this.chkAllDevices.Checked = false;
            foreach (ListViewItem listViewItem in this.lstDevices.Items)
            {
                listViewItem.Checked = false;
            }
            this.QueueRefreshDevices();
        }

        /// <summary>
        /// Loads a chosen file as the firmware file. On success the file is copied over
        /// default.iboot, which the constructor loads when no file is given on the command line.
        /// </summary>
        private void loadFirmwareFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.openFileDialog.CheckFileExists = true;
            this.openFileDialog.DefaultExt = "iboot";
            this.openFileDialog.FileName = String.Empty;
            this.openFileDialog.Filter = "Telnonia firmware files (*.iboot)|*.iboot|All files (*.*)|*.*";
            this.openFileDialog.Multiselect = false;
            DialogResult dialogResult = this.openFileDialog.ShowDialog(this);
            if (dialogResult == DialogResult.OK)
            {
                // clear the selections
                foreach (ListViewItem listViewItem in this.lstDevices.Items)
                {
                    // Checks are cleared first so that no row stays selected against the old
                    // file's versions.
                    listViewItem.Checked = false;
                }

                // load the file and use the temp file for the application because we own it
                IW_FirmwareFile firmwareFile = null;
                try
                {
                    firmwareFile = new IW_FirmwareFile(this.openFileDialog.FileName);
                }
                catch
                {
                    MessageBox.Show(this, "Sorry, but the file is invalid and could not be opened.", "Error - Telnonia Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // A failed load keeps the previous firmware file in place.
                    return;
                }
                this.m_FirmwareFile = firmwareFile;
                try
                {
                    if (File.Exists(this.m_ApplicationDataDirectoryPath + "default.iboot"))
                    {
                        // The existing copy is deleted first because File.Copy without the
                        // overwrite flag throws when the target exists. Copy errors are ignored
                        // and only cost the default at the next start.
                        File.Delete(this.m_ApplicationDataDirectoryPath + "default.iboot");
                    }
                    File.Copy(this.openFileDialog.FileName, this.m_ApplicationDataDirectoryPath + "default.iboot");
                }
                catch { }
                // Refreshes so that names and available versions come from the new file.
                this.QueueRefreshDevices();
            }
        }


        /// <summary>
        /// Shows the about box with the application version and the firmware file's version as
        /// major plus minor hundredths, or null when no file is loaded.
        /// </summary>
        private void mnuHelpAbout_Click(object sender, EventArgs e)
        {
            // show the help about screen
            Version assemblyVersion = new Version(Application.ProductVersion);
            float? imagefileVersion;
            if (this.m_FirmwareFile == null)
            {
                imagefileVersion = null;
            }
            else
            {
                imagefileVersion = (float)this.m_FirmwareFile.FileVersionMajor + ((float)this.m_FirmwareFile.FileVersionMinor / 100.0f);
            }
            AboutForm aboutForm = new AboutForm(assemblyVersion, imagefileVersion);
            aboutForm.Location = new System.Drawing.Point(this.Left + ((this.Width - aboutForm.Width) / 2), this.Top + ((this.Height - aboutForm.Height) / 2));
            aboutForm.ShowDialog(this);
            aboutForm.Close();
            aboutForm = null;
        }


        /// <summary>
        /// After confirmation, resets the adapter on the UI thread and shows progress in the
        /// modeless dialog with Cancel disabled.
        /// </summary>
        private void mnuNetworkResetZWaveAdapter_Click(object sender, EventArgs e)
        {
            DialogResult dialogResult = MessageBox.Show(this, "Are you sure you want to reset the Z-Wave adapter?\r\n\r\nNOTE: Resetting the Z-Wave adapter is irreversible.", "Reset - Telnonia Firmware Update", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (dialogResult != DialogResult.OK)
            {
                return;
            }

            this.m_ModelessDialogForm = new ModelessDialogForm();
            this.m_ModelessDialogForm.Location = new System.Drawing.Point(this.Left + ((this.Width - this.m_ModelessDialogForm.Width) / 2), this.Top + ((this.Height - this.m_ModelessDialogForm.Height) / 2));
            this.m_ModelessDialogForm.Message = "Resetting Z-Wave adapter...";
            this.m_ModelessDialogForm.CancelEnabled = false;
            this.m_ModelessDialogForm.Show(this);
            // Lets the dialog paint before the blocking HardReset call.
            Application.DoEvents();
            try
            {
                this.m_ZWaveController.HardReset();
                if (this.m_ModelessDialogForm != null)
                {
                    this.m_ModelessDialogForm.Message = "Reset succeeded.";
                }
            }
            catch
            {
                if (this.m_ModelessDialogForm != null)
                {
                    this.m_ModelessDialogForm.Message = "Reset failed.";
                }
            }
            Application.DoEvents();
            // Keeps the result message on screen for a second before closing; the UI thread is
            // blocked meanwhile.
            Thread.Sleep(1000);
            if (this.m_ModelessDialogForm != null)
            {
                this.m_ModelessDialogForm.Close();
            }
            this.m_ModelessDialogForm = null;
            this.QueueRefreshDevices();
        }

        private void mnuNetworkJoinNetwork_Click(object sender, EventArgs e)
        {
            this.JoinNetwork();
        }

        /// <summary>
        /// Joins another network by receiving a configuration from a primary controller. It
        /// optionally confirms and hard-resets a non-primary controller. It then starts the
        /// asynchronous receive, whose callback JoinNetwork_CompleteOperation reports the result
        /// and closes the dialog.
        /// </summary>
        private void JoinNetwork()
        {
            // warn if the controller is still in a network
            if (this.m_ZWaveController.IsPrimaryController)
            {
                // The network counts as populated when the controller knows more than one device,
                // or exactly one device that is not itself.
                if ((this.m_ZWaveController.Devices.Count > 1) || ((this.m_ZWaveController.Devices.Count == 1) && (this.m_ZWaveController.Devices[0].NodeID != this.m_ZWaveController.NodeID)))
                {
                    DialogResult dialogResult = MessageBox.Show(this, "Are you sure you want to join another network?\r\n\r\nWARNING: This operation will reset the current network.", "Join Another Network - Telnonia Firmware Update", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (dialogResult != DialogResult.OK)
                    {
                        return;
                    }
                }
            }

            this.m_ModelessDialogForm = new ModelessDialogForm();
            this.m_ModelessDialogForm.Location = new System.Drawing.Point(this.Left + ((this.Width - this.m_ModelessDialogForm.Width) / 2), this.Top + ((this.Height - this.m_ModelessDialogForm.Height) / 2));
            this.m_ModelessDialogForm.Message = "Preparing to join network; please wait...";
            this.m_ModelessDialogForm.CancelEnabled = false;
            this.m_ModelessDialogForm.Show(this);
            Application.DoEvents();

            // reset first
            if (this.m_ZWaveController.IsPrimaryController == false)
            {
                // the reset operation will throw an exception, banish it
                try
                {
                    this.m_ZWaveController.HardReset();
                }
                catch { }
            }

            // begin waiting for a new network configuration snapshot
            if (this.m_ModelessDialogForm != null)
            {
                this.m_ModelessDialogForm.Message = "Waiting for configuration from primary controller...";
                this.m_ModelessDialogForm.CancelEnabled = true;
                // Closing the dialog, by its Cancel button or otherwise, aborts the receive. The
                // completion handler detaches this handler before closing the dialog itself.
                this.m_ModelessDialogForm.FormClosing += new FormClosingEventHandler(this.ReceiveConfiguration_CancelButtonClicked);

                // attempt to receive the configuration from the other controller
                try
                {
                    this.m_ZWaveController.BeginReceiveConfiguration(new AsyncCallback(this.JoinNetwork_CompleteOperation), null);
                }
                catch
                {
                    // the operation could not begin; end it as failed
                    this.JoinNetwork_CompleteOperation(null);
                }
            }
        }

        /// <summary>
        /// Runs as the AsyncCallback, and also directly when Begin throws. The dialog is therefore
        /// closed through Invoke, which marshals to the UI thread from any thread. An exception
        /// from End and a false result both report failure. Afterwards it pauses a second, closes
        /// the dialog, clears the slot and refreshes.
        /// </summary>
        private void JoinNetwork_CompleteOperation(IAsyncResult asyncResult)
        {
            // attempt to complete the operation
            bool success = false;
            try
            {
                success = this.m_ZWaveController.EndReceiveConfiguration(asyncResult);
                if (success == true)
                {
                    if (this.m_ModelessDialogForm != null)
                    {
                        this.m_ModelessDialogForm.Message = "Network joined successfully.";
                    }
                }
                else
                {
                    if (this.m_ModelessDialogForm != null)
                    {
                        this.m_ModelessDialogForm.Message = "Operation failed.";
                    }
                }
            }
            catch
            {
                if (this.m_ModelessDialogForm != null)
                {
                    this.m_ModelessDialogForm.Message = "Operation failed.";
                }
            }

            Application.DoEvents();
            Thread.Sleep(1000);

            if (this.m_ModelessDialogForm != null)
            {
                // close the dialog form
                NoReturnNoParameterDelegate executeDelegate = delegate
                {
                    // Detaches first so that closing does not fire
                    // ReceiveConfiguration_CancelButtonClicked and abort an operation that has
                    // already ended.
                    this.m_ModelessDialogForm.FormClosing -= new FormClosingEventHandler(this.ReceiveConfiguration_CancelButtonClicked);
                    this.m_ModelessDialogForm.Close();
                };
                this.Invoke(executeDelegate);
            }
            this.m_ModelessDialogForm = null;
            this.QueueRefreshDevices();
        }

        /// <summary>
        /// FormClosing handler for the receive operations. It disables Cancel against repeats and
        /// asks the controller to abort, ignoring any error from the abort.
        /// </summary>
        private void ReceiveConfiguration_CancelButtonClicked(object Sender, EventArgs e)
        {
            if (this.m_ModelessDialogForm != null)
            {
                this.m_ModelessDialogForm.CancelEnabled = false;
            }
            try
            {
                this.m_ZWaveController.AbortReceiveConfiguration();
            }
            catch { }
        }


        /// <summary>
        /// Receives an updated configuration from a primary controller without the join path's
        /// confirmation or reset; it completes in ReceiveUpdate_CompleteOperation.
        /// </summary>
        private void mnuNetworkReceiveUpdate_Click(object sender, EventArgs e)
        {
            this.m_ModelessDialogForm = new ModelessDialogForm();
            this.m_ModelessDialogForm.Location = new System.Drawing.Point(this.Left + ((this.Width - this.m_ModelessDialogForm.Width) / 2), this.Top + ((this.Height - this.m_ModelessDialogForm.Height) / 2));
            this.m_ModelessDialogForm.Message = "Preparing to receive update; please wait...";
            this.m_ModelessDialogForm.CancelEnabled = false;
            this.m_ModelessDialogForm.Show(this);

            // begin waiting for a new network configuration snapshot
            if (this.m_ModelessDialogForm != null)
            {
                this.m_ModelessDialogForm.Message = "Waiting for configuration from primary controller...";
                this.m_ModelessDialogForm.CancelEnabled = true;
                this.m_ModelessDialogForm.FormClosing += new FormClosingEventHandler(this.ReceiveConfiguration_CancelButtonClicked);

                // attempt to receive the configuration from the other controller
                try
                {
                    this.m_ZWaveController.BeginReceiveConfiguration(new AsyncCallback(this.ReceiveUpdate_CompleteOperation), null);
                }
                catch
                {
                    // the operation could not begin; end it as failed
                    this.ReceiveUpdate_CompleteOperation(null);
                }
            }
        }

        /// <summary>
        /// Same completion sequence as JoinNetwork_CompleteOperation, differing only in the success
        /// message.
        /// </summary>
        private void ReceiveUpdate_CompleteOperation(IAsyncResult asyncResult)
        {
            // attempt to complete the operation
            bool success = false;
            try
            {
                success = this.m_ZWaveController.EndReceiveConfiguration(asyncResult);
                if (success == true)
                {
                    if (this.m_ModelessDialogForm != null)
                    {
                        this.m_ModelessDialogForm.Message = "Update received successfully.";
                    }
                }
                else
                {
                    if (this.m_ModelessDialogForm != null)
                    {
                        this.m_ModelessDialogForm.Message = "Operation failed.";
                    }
                }
            }
            catch
            {
                if (this.m_ModelessDialogForm != null)
                {
                    this.m_ModelessDialogForm.Message = "Operation failed.";
                }
            }

            Application.DoEvents();
            Thread.Sleep(1000);

            if (this.m_ModelessDialogForm != null)
            {
                // close the dialog form
                NoReturnNoParameterDelegate executeDelegate = delegate
                {
                    // Detached before Close so that closing after completion does not call
                    // AbortReceiveConfiguration.
                    this.m_ModelessDialogForm.FormClosing -= new FormClosingEventHandler(this.ReceiveConfiguration_CancelButtonClicked);
                    this.m_ModelessDialogForm.Close();
                };
                this.Invoke(executeDelegate);
            }
            this.m_ModelessDialogForm = null;
            this.QueueRefreshDevices();
        }


        /// <summary>
        /// Leaving also waits on a receive-configuration operation. LeaveNetwork_CompleteOperation
        /// decides afterwards whether the controller was removed or merely updated.
        /// </summary>
        private void mnuNetworkLeaveNetwork_Click(object sender, EventArgs e)
        {
            this.m_ModelessDialogForm = new ModelessDialogForm();
            this.m_ModelessDialogForm.Location = new System.Drawing.Point(this.Left + ((this.Width - this.m_ModelessDialogForm.Width) / 2), this.Top + ((this.Height - this.m_ModelessDialogForm.Height) / 2));
            this.m_ModelessDialogForm.Message = "Preparing to leave network; please wait...";
            this.m_ModelessDialogForm.CancelEnabled = false;
            this.m_ModelessDialogForm.Show(this);
            
            // begin waiting for a new network configuration snapshot
            if (this.m_ModelessDialogForm != null)
            {
                this.m_ModelessDialogForm.Message = "Waiting for configuration from primary controller...";
                this.m_ModelessDialogForm.CancelEnabled = true;
                this.m_ModelessDialogForm.FormClosing += new FormClosingEventHandler(this.ReceiveConfiguration_CancelButtonClicked);

                // attempt to receive the configuration from the other controller
                try
                {
                    this.m_ZWaveController.BeginReceiveConfiguration(new AsyncCallback(this.LeaveNetwork_CompleteOperation), null);
                }
                catch
                {
                    // the operation could not begin; end it as failed
                    this.LeaveNetwork_CompleteOperation(null);
                }
            }
        }

        private void LeaveNetwork_CompleteOperation(IAsyncResult asyncResult)
        {
            // attempt to complete the operation
            bool success = false;
            try
            {
                success = this.m_ZWaveController.EndReceiveConfiguration(asyncResult);
                if (success == true)
                {
                    // A successful receive counts as removal only if the controller is now primary
                    // with no devices, or with only its own node; anything else was an ordinary
                    // update.
                    if (this.m_ZWaveController.IsPrimaryController == true && (this.m_ZWaveController.Devices.Count == 0 || (this.m_ZWaveController.Devices.Count == 1 && this.m_ZWaveController.Devices[0].NodeID == this.m_ZWaveController.NodeID)))
                    {
                        success = true;
                        if (this.m_ModelessDialogForm != null)
                        {
                            this.m_ModelessDialogForm.Message = "Removed from network successfully.";
                        }
                    }
                    else
                    {
                        if (this.m_ModelessDialogForm != null)
                        {
                            this.m_ModelessDialogForm.Message = "Not removed from network; update received instead.";
                        }
                    }
                }
                else
                {
                    if (this.m_ModelessDialogForm != null)
                    {
                        this.m_ModelessDialogForm.Message = "Operation failed.";
                    }
                }
            }
            catch
            {
                if (this.m_ModelessDialogForm != null)
                {
                    this.m_ModelessDialogForm.Message = "Operation failed.";
                }
            }

            Application.DoEvents();
            Thread.Sleep(1000);

            if (this.m_ModelessDialogForm != null)
            {
                // close the dialog form
                NoReturnNoParameterDelegate executeDelegate = delegate
                {
                    this.m_ModelessDialogForm.FormClosing -= new FormClosingEventHandler(this.ReceiveConfiguration_CancelButtonClicked);
                    this.m_ModelessDialogForm.Close();
                };
                this.Invoke(executeDelegate);
            }
            this.m_ModelessDialogForm = null;
            this.QueueRefreshDevices();
        }

        /// <summary>
        /// Puts the controller into add mode until a node is included or the dialog is closed;
        /// closing aborts through AddDevice_CancelButtonClicked.
        /// </summary>
        private void mnuNetworkAddDevice_Click(object sender, EventArgs e)
        {
            this.m_ModelessDialogForm = new ModelessDialogForm();
            this.m_ModelessDialogForm.Location = new System.Drawing.Point(this.Left + ((this.Width - this.m_ModelessDialogForm.Width) / 2), this.Top + ((this.Height - this.m_ModelessDialogForm.Height) / 2));
            this.m_ModelessDialogForm.Message = "Press to program button on the device to add.";
            this.m_ModelessDialogForm.CancelEnabled = true;
            this.m_ModelessDialogForm.FormClosing += new FormClosingEventHandler(this.AddDevice_CancelButtonClicked);
            this.m_ModelessDialogForm.Show(this);

            // begin waiting for a new network configuration snapshot
            try
            {
                this.m_ZWaveController.BeginAddDevice(new AsyncCallback(this.AddDevice_CompleteOperation), null);
            }
            catch
            {
                // the operation could not begin; end it as failed
                this.AddDevice_CompleteOperation(null);
            }
        }

        /// <summary>
        /// A device returned by EndAddDevice means success; null or an exception both report that
        /// no device was added. The shared pause, close and refresh sequence follows.
        /// </summary>
        private void AddDevice_CompleteOperation(IAsyncResult asyncResult)
        {
            // attempt to complete the operation
            ZWaveDevice device;
            try
            {
                device = this.m_ZWaveController.EndAddDevice(asyncResult);
                if (device != null)
                {
                    if (this.m_ModelessDialogForm != null)
                    {
                        this.m_ModelessDialogForm.Message = "Device successfully added.";
                    }
                }
                else
                {
                    if (this.m_ModelessDialogForm != null)
                    {
                        this.m_ModelessDialogForm.Message = "No device was added.";
                    }
                }
            }
            catch
            {
                if (this.m_ModelessDialogForm != null)
                {
                    this.m_ModelessDialogForm.Message = "No device was added.";
                }
            }

            Application.DoEvents();
            Thread.Sleep(1000);

            if (this.m_ModelessDialogForm != null)
            {
                // close the dialog form
                NoReturnNoParameterDelegate executeDelegate = delegate
                {
                    // Detached before Close so that closing after completion does not call
                    // AbortAddDevice.
                    this.m_ModelessDialogForm.FormClosing -= new FormClosingEventHandler(this.AddDevice_CancelButtonClicked);
                    this.m_ModelessDialogForm.Close();
                };
                this.Invoke(executeDelegate);
            }
            this.m_ModelessDialogForm = null;
            this.QueueRefreshDevices();
        }

        /// <summary>
        /// FormClosing handler for add mode. It disables Cancel and aborts, ignoring errors from
        /// the abort.
        /// </summary>
        private void AddDevice_CancelButtonClicked(object Sender, EventArgs e)
        {
            if (this.m_ModelessDialogForm != null)
            {
                this.m_ModelessDialogForm.CancelEnabled = false;
            }
            try
            {
                this.m_ZWaveController.AbortAddDevice();
            }
            catch { }
        }


        /// <summary>
        /// Puts the controller into remove mode until a node is excluded or the dialog is closed;
        /// closing aborts through RemoveDevice_CancelButtonClicked.
        /// </summary>
        private void mnuNetworkRemoveDevice_Click(object sender, EventArgs e)
        {
            this.m_ModelessDialogForm = new ModelessDialogForm();
            this.m_ModelessDialogForm.Location = new System.Drawing.Point(this.Left + ((this.Width - this.m_ModelessDialogForm.Width) / 2), this.Top + ((this.Height - this.m_ModelessDialogForm.Height) / 2));
            this.m_ModelessDialogForm.Message = "Press to program button on the device to remove.";
            this.m_ModelessDialogForm.CancelEnabled = true;
            this.m_ModelessDialogForm.FormClosing += new FormClosingEventHandler(this.RemoveDevice_CancelButtonClicked);
            this.m_ModelessDialogForm.Show(this);

            // begin waiting for a new network configuration snapshot
            try
            {
                this.m_ZWaveController.BeginRemoveDevice(new AsyncCallback(this.RemoveDevice_CompleteOperation), null);
            }
            catch
            {
                // the operation could not begin; end it as failed
                this.RemoveDevice_CompleteOperation(null);
            }
        }

        /// <summary>
        /// A device returned by EndRemoveDevice means success; null or an exception both report
        /// that no device was removed. The shared pause, close and refresh sequence follows.
        /// </summary>
        private void RemoveDevice_CompleteOperation(IAsyncResult asyncResult)
        {
            // attempt to complete the operation
            ZWaveDevice device;
            try
            {
                device = this.m_ZWaveController.EndRemoveDevice(asyncResult);
                if (device != null)
                {
                    if (this.m_ModelessDialogForm != null)
                    {
                        this.m_ModelessDialogForm.Message = "Device successfully removed.";
                    }
                }
                else
                {
                    if (this.m_ModelessDialogForm != null)
                    {
                        this.m_ModelessDialogForm.Message = "No device was removed.";
                    }
                }
            }
            catch
            {
                if (this.m_ModelessDialogForm != null)
                {
                    this.m_ModelessDialogForm.Message = "No device was removed.";
                }
            }

            Application.DoEvents();
            Thread.Sleep(1000);

            if (this.m_ModelessDialogForm != null)
            {
                // close the dialog form
                NoReturnNoParameterDelegate executeDelegate = delegate
                {
                    // Detached before Close so that closing after completion does not call
                    // AbortRemoveDevice.
                    this.m_ModelessDialogForm.FormClosing -= new FormClosingEventHandler(this.RemoveDevice_CancelButtonClicked);
                    this.m_ModelessDialogForm.Close();
                };
                this.Invoke(executeDelegate);
            }
            this.m_ModelessDialogForm = null;
            this.QueueRefreshDevices();
        }

        /// <summary>
        /// FormClosing handler for remove mode. It disables Cancel and aborts, ignoring errors from
        /// the abort.
        /// </summary>
        private void RemoveDevice_CancelButtonClicked(object Sender, EventArgs e)
        {
            if (this.m_ModelessDialogForm != null)
            {
                this.m_ModelessDialogForm.CancelEnabled = false;
            }
            try
            {
                this.m_ZWaveController.AbortRemoveDevice();
            }
            catch { }
        }
        #endregion
        #region ZWaveNetwork.xml File Handling
        /// <summary>
        /// Writes ZWaveNetwork_&lt;home ID&gt;.xml with one ZWaveDevice element per list entry,
        /// holding its manufacturer, product type and product IDs. Entries missing any ID fall back
        /// to the values saved in the previous file, so a node that failed to answer keeps its last
        /// known IDs. Every error is swallowed, so a failed save is not reported.
        /// </summary>
        private void SaveZWaveNetworkManufacturerIDs()
        {
            // make sure this method is not already executing elsewhere
            lock (this.m_SaveZWaveNetworkSettingsExecutingLockObject)
            {
                if (this.m_ZWaveController.IsConnected == false)
                {
                    return;
                }

                try
                {
                    // create the xml document
                    XmlDocument zwaveNetworkXmlDocument = new XmlDocument();
                    XmlNode zwaveNetworkElement = zwaveNetworkXmlDocument.CreateElement("ZWaveNetwork");
                    // The home ID is stored in decimal here while the file name uses hex;
                    // LoadZWaveNetworkManufacturerID checks the decimal value.
                    this.AppendXmlAttribute(zwaveNetworkXmlDocument, zwaveNetworkElement, "HomeID", this.m_ZWaveController.HomeID.ToString());

                    // iterate through the device list and fill in the manufacturer ID information
                    foreach (DeviceInfo deviceInfo in this.m_DeviceInfoList)
                    {
                        XmlNode zwaveDeviceElement = zwaveNetworkXmlDocument.CreateElement("ZWaveDevice");
                        this.AppendXmlAttribute(zwaveNetworkXmlDocument, zwaveDeviceElement, "NodeID", deviceInfo.Device.NodeID.ToString());

                        // write out new values; copy in from the saved file if the manufacturer ID information is empty
                        if (deviceInfo.ManufacturerID.HasValue && deviceInfo.ManufacturerProductTypeID.HasValue && deviceInfo.ManufacturerProductID.HasValue)
                        {
                            this.AppendXmlAttribute(zwaveNetworkXmlDocument, zwaveDeviceElement, "ManufacturerID", deviceInfo.ManufacturerID.ToString());
                            this.AppendXmlAttribute(zwaveNetworkXmlDocument, zwaveDeviceElement, "ManufacturerProductID", deviceInfo.ManufacturerProductID.ToString());
                            this.AppendXmlAttribute(zwaveNetworkXmlDocument, zwaveDeviceElement, "ManufacturerProductTypeID", deviceInfo.ManufacturerProductTypeID.ToString());
                        }
                        else
                        {
                            // load in the saved values for manufacturer information
                            int? manufacturerID = null;
                            int? manufacturerProductTypeID = null;
                            int? manufacturerProductID = null;
                            // The old file is read here, inside the loop, and deleted only after
                            // the whole document is built, so this fallback still finds it.
                            this.LoadZWaveNetworkManufacturerID(this.m_ZWaveController.HomeID, deviceInfo.Device.NodeID, out manufacturerID, out manufacturerProductTypeID, out manufacturerProductID);

                            // write the saved values
                            this.AppendXmlAttribute(zwaveNetworkXmlDocument, zwaveDeviceElement, "ManufacturerID", manufacturerID.ToString());
                            this.AppendXmlAttribute(zwaveNetworkXmlDocument, zwaveDeviceElement, "ManufacturerProductID", manufacturerProductID.ToString());
                            this.AppendXmlAttribute(zwaveNetworkXmlDocument, zwaveDeviceElement, "ManufacturerProductTypeID", manufacturerProductTypeID.ToString());
                        }

                        zwaveNetworkElement.AppendChild(zwaveDeviceElement);
                    }

                    // finalize the xml document and save it to a file
                    zwaveNetworkXmlDocument.AppendChild(zwaveNetworkElement);
                    // The home ID is written as uppercase hex padded to eight digits, so 0x1A2B
                    // becomes ZWaveNetwork_00001A2B.xml.
                    String filePath = this.m_ApplicationDataDirectoryPath + "ZWaveNetwork_" + this.m_ZWaveController.HomeID.ToString("X").PadLeft(8, '0') + ".xml";
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch { }
                    }
                    zwaveNetworkXmlDocument.Save(filePath);
                    zwaveNetworkXmlDocument = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Sets an attribute on a node; SetNamedItem replaces any attribute of the same name.
        /// </summary>
        private void AppendXmlAttribute(XmlDocument xmlDocument, XmlNode xmlNode, String attributeName, String attributeValue)
        {
            XmlAttribute xmlAttribute = xmlDocument.CreateAttribute(attributeName);
            xmlAttribute.Value = attributeValue;
            xmlNode.Attributes.SetNamedItem(xmlAttribute);
        }

        /// <summary>
        /// Returns the IDs saved for nodeID in the XML file for the controller's current home ID.
        /// Each out value stays null when there is no file, no matching home ID or no matching
        /// node. The match runs over every ZWaveDevice element without stopping, so the last match
        /// wins. Any read or parse error ends the search and keeps whatever was set before it.
        /// </summary>
        private void LoadZWaveNetworkManufacturerID(UInt32 homeID, byte nodeID, out int? manufacturerID, out int? manufacturerProductTypeID, out int? manufacturerProductID)
        {
            manufacturerID = null;
            manufacturerProductTypeID = null;
            manufacturerProductID = null;

            // look for a home ID xml file that corresponds to the current homeID
            String[] filePathList = new String[0];
            XmlDocument zwaveNetworkXmlDocument = new XmlDocument();
            // With no XmlResolver, loading resolves no external DTDs or entities.
            zwaveNetworkXmlDocument.XmlResolver = null;

            // protect against exceptions while reading the file and parsing the XML
            try
            {
                // look for an XML file corresponding to the new home ID
                filePathList = Directory.GetFiles(this.m_ApplicationDataDirectoryPath, "ZWaveNetwork_" + this.m_ZWaveController.HomeID.ToString("X").PadLeft(8, '0') + ".xml");
                // The exact file name is the search pattern, so an empty result means nothing was
                // saved for this home ID.
                if (filePathList.Length > 0)
                {
                    // file found; parse the XML to find the matching home ID
                    zwaveNetworkXmlDocument.Load(filePathList[0]);
                    XmlNodeList rootNodeList = zwaveNetworkXmlDocument.GetElementsByTagName("ZWaveNetwork");
                    foreach (XmlNode rootNode in rootNodeList)
                    {
                        if (rootNode.Attributes["HomeID"] != null)
                        {
                            // The root's decimal HomeID must equal the controller's, so a file
                            // whose name matches but whose content is for another home ID yields
                            // nothing.
                            if (rootNode.Attributes["HomeID"].Value == this.m_ZWaveController.HomeID.ToString())
                            {
                                // compatible file found; now find the manufacturer ID version
                                XmlNodeList deviceNodeList = zwaveNetworkXmlDocument.GetElementsByTagName("ZWaveDevice");
                                foreach (XmlNode deviceNode in deviceNodeList)
                                {
                                    if (deviceNode.Attributes["NodeID"] != null)
                                    {
                                        // NodeID is parsed as a byte, so a value that is
                                        // non-numeric or outside 0 to 255 throws and ends the
                                        // search.
                                        if (byte.Parse(deviceNode.Attributes["NodeID"].Value).Equals(nodeID))
                                        {
                                            // found the corresponding device
                                            manufacturerID = int.Parse(deviceNode.Attributes["ManufacturerID"].Value);
                                            manufacturerProductTypeID = int.Parse(deviceNode.Attributes["ManufacturerProductTypeID"].Value);
                                            manufacturerProductID = int.Parse(deviceNode.Attributes["ManufacturerProductID"].Value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                zwaveNetworkXmlDocument = null;
            }
        }
        #endregion
        #region Diagnostics
        /// <summary>
        /// A right-click on a row shows a one-item context menu. The row's node ID text is parsed
        /// and looked up on the controller, and if that fails no menu is shown.
        /// </summary>
        private void lstDevices_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // right click; check if there is a listview on which the menu should be clicked to determine the device
                ListViewItem listViewItem = this.lstDevices.HitTest(e.X, e.Y).Item;
                if (listViewItem != null)
                {
                    // a list view item WAS at the location selected for display; now determine the device
                    MenuItem[] menuItemList = new MenuItem[1];
                    menuItemList[0] = new MenuItem("Refresh Device", new EventHandler(this.contextMenuRefreshDevice_Click));

                    try
                    {
                        // Stored in a field because the menu's click handler receives neither the
                        // row nor the device.
                        this.m_ZWaveDeviceForContextMenu = this.m_ZWaveController.Devices.GetByNodeID(byte.Parse(listViewItem.SubItems[MainForm.SUBITEM_INDEX_NODE_ID].Text));
                        ContextMenu contextMenu = new ContextMenu(menuItemList);
                        contextMenu.Show(this.lstDevices, e.Location);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Queued straight to the thread pool rather than through QueueRefreshDevices. A
        /// single-device refresh therefore waits for the lock behind a running full refresh instead
        /// of being dropped.
        /// </summary>
        private void contextMenuRefreshDevice_Click(object sender, EventArgs e)
        {
            // the context munu references a device; pass it to the refresh devices method as state, in a background thread
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.RefreshDevices), m_ZWaveDeviceForContextMenu);
        }

#endregion

        /// <summary>
        /// Asks before exit when the list has more than one entry. The list is filled with every
        /// device the controller reports, which can include its own node, so more than one entry
        /// means other nodes are still known. Answering No cancels the close.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.m_DeviceInfoList.Count > 1)
            {
                if (MessageBox.Show(
                    "The controller appears to still be in the network.  If you are planning to unplug or reset the controller, you should exclude it from the network before exiting to prevent the network's routing table from being corrupted.  \n\nAre you sure you want to exit?",
                    "Exit?", 
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Warning) == DialogResult.No)
                {
                    e.Cancel = true;
                }

            }
        }

        #region Windows Forms Designer Generated Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadFirmwareFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.networkToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNetworkAddDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNetworkRemoveDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuNetworkJoinNetwork = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNetworkReceiveUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNetworkLeaveNetwork = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuNetworkResetZWaveAdapter = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuNetworkRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.lblHeader = new System.Windows.Forms.Label();
            this.lstDevices = new System.Windows.Forms.ListView();
            this.colChecked = new System.Windows.Forms.ColumnHeader();
            this.colNodeID = new System.Windows.Forms.ColumnHeader();
            this.colType = new System.Windows.Forms.ColumnHeader();
            this.colCurrentVersion = new System.Windows.Forms.ColumnHeader();
            this.colAvailableVersion = new System.Windows.Forms.ColumnHeader();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.chkAllDevices = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.progressBarDevices = new System.Windows.Forms.ProgressBar();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.mainMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenuStrip
            // 
            this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.networkToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.mainMenuStrip.Name = "mainMenuStrip";
            this.mainMenuStrip.Size = new System.Drawing.Size(434, 24);
            this.mainMenuStrip.TabIndex = 0;
            this.mainMenuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadFirmwareFileToolStripMenuItem,
            this.toolStripMenuItem1,
            this.mnuFileExit});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // loadFirmwareFileToolStripMenuItem
            // 
            this.loadFirmwareFileToolStripMenuItem.Name = "loadFirmwareFileToolStripMenuItem";
            this.loadFirmwareFileToolStripMenuItem.Size = new System.Drawing.Size(186, 22);
            this.loadFirmwareFileToolStripMenuItem.Text = "&Load Firmware File...";
            this.loadFirmwareFileToolStripMenuItem.Click += new System.EventHandler(this.loadFirmwareFileToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(183, 6);
            // 
            // mnuFileExit
            // 
            this.mnuFileExit.Name = "mnuFileExit";
            this.mnuFileExit.Size = new System.Drawing.Size(186, 22);
            this.mnuFileExit.Text = "E&xit";
            this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
            // 
            // networkToolStripMenuItem
            // 
            this.networkToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuNetworkAddDevice,
            this.mnuNetworkRemoveDevice,
            this.toolStripMenuItem2,
            this.mnuNetworkJoinNetwork,
            this.mnuNetworkReceiveUpdate,
            this.mnuNetworkLeaveNetwork,
            this.toolStripMenuItem3,
            this.mnuNetworkResetZWaveAdapter,
            this.toolStripMenuItem4,
            this.mnuNetworkRefresh});
            this.networkToolStripMenuItem.Name = "networkToolStripMenuItem";
            this.networkToolStripMenuItem.Size = new System.Drawing.Size(59, 20);
            this.networkToolStripMenuItem.Text = "&Network";
            // 
            // mnuNetworkAddDevice
            // 
            this.mnuNetworkAddDevice.Name = "mnuNetworkAddDevice";
            this.mnuNetworkAddDevice.Size = new System.Drawing.Size(230, 22);
            this.mnuNetworkAddDevice.Text = "&Add Device...";
            this.mnuNetworkAddDevice.Click += new System.EventHandler(this.mnuNetworkAddDevice_Click);
            // 
            // mnuNetworkRemoveDevice
            // 
            this.mnuNetworkRemoveDevice.Name = "mnuNetworkRemoveDevice";
            this.mnuNetworkRemoveDevice.Size = new System.Drawing.Size(230, 22);
            this.mnuNetworkRemoveDevice.Text = "&Remove Device...";
            this.mnuNetworkRemoveDevice.Click += new System.EventHandler(this.mnuNetworkRemoveDevice_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(227, 6);
            // 
            // mnuNetworkJoinNetwork
            // 
            this.mnuNetworkJoinNetwork.Name = "mnuNetworkJoinNetwork";
            this.mnuNetworkJoinNetwork.Size = new System.Drawing.Size(230, 22);
            this.mnuNetworkJoinNetwork.Text = "&Join a Network...";
            this.mnuNetworkJoinNetwork.Click += new System.EventHandler(this.mnuNetworkJoinNetwork_Click);
            // 
            // mnuNetworkReceiveUpdate
            // 
            this.mnuNetworkReceiveUpdate.Name = "mnuNetworkReceiveUpdate";
            this.mnuNetworkReceiveUpdate.Size = new System.Drawing.Size(230, 22);
            this.mnuNetworkReceiveUpdate.Text = "R&eceive Network Update...";
            this.mnuNetworkReceiveUpdate.Click += new System.EventHandler(this.mnuNetworkReceiveUpdate_Click);
            // 
            // mnuNetworkLeaveNetwork
            // 
            this.mnuNetworkLeaveNetwork.Name = "mnuNetworkLeaveNetwork";
            this.mnuNetworkLeaveNetwork.Size = new System.Drawing.Size(230, 22);
            this.mnuNetworkLeaveNetwork.Text = "&Leave Current Network...";
            this.mnuNetworkLeaveNetwork.Click += new System.EventHandler(this.mnuNetworkLeaveNetwork_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(227, 6);
            // 
            // mnuNetworkResetZWaveAdapter
            // 
            this.mnuNetworkResetZWaveAdapter.Name = "mnuNetworkResetZWaveAdapter";
            this.mnuNetworkResetZWaveAdapter.Size = new System.Drawing.Size(230, 22);
            this.mnuNetworkResetZWaveAdapter.Text = "Re&set Z-Wave USB Adapter...";
            this.mnuNetworkResetZWaveAdapter.Click += new System.EventHandler(this.mnuNetworkResetZWaveAdapter_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(227, 6);
            // 
            // mnuNetworkRefresh
            // 
            this.mnuNetworkRefresh.Name = "mnuNetworkRefresh";
            this.mnuNetworkRefresh.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.mnuNetworkRefresh.Size = new System.Drawing.Size(230, 22);
            this.mnuNetworkRefresh.Text = "Refresh";
            this.mnuNetworkRefresh.Click += new System.EventHandler(this.mnuNetworkRefresh_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuHelpAbout});
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.aboutToolStripMenuItem.Text = "&Help";
            // 
            // mnuHelpAbout
            // 
            this.mnuHelpAbout.Name = "mnuHelpAbout";
            this.mnuHelpAbout.Size = new System.Drawing.Size(251, 22);
            this.mnuHelpAbout.Text = "&About Telnonia Firmware Update";
            this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeader.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(85)))), ((int)(((byte)(165)))));
            this.lblHeader.Location = new System.Drawing.Point(12, 39);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(286, 19);
            this.lblHeader.TabIndex = 1;
            this.lblHeader.Text = "Choose the devices you want to update";
            // 
            // lstDevices
            // 
            this.lstDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstDevices.CheckBoxes = true;
            this.lstDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colChecked,
            this.colNodeID,
            this.colType,
            this.colCurrentVersion,
            this.colAvailableVersion});
            this.lstDevices.FullRowSelect = true;
            this.lstDevices.Location = new System.Drawing.Point(0, 75);
            this.lstDevices.Name = "lstDevices";
            this.lstDevices.Size = new System.Drawing.Size(433, 194);
            this.lstDevices.TabIndex = 2;
            this.lstDevices.UseCompatibleStateImageBehavior = false;
            this.lstDevices.View = System.Windows.Forms.View.Details;
            this.lstDevices.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lstDevices_ItemChecked);
            this.lstDevices.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lstDevices_ItemCheck);
            this.lstDevices.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstDevices_MouseUp);
            // 
            // colChecked
            // 
            this.colChecked.Text = "";
            this.colChecked.Width = 22;
            // 
            // colNodeID
            // 
            this.colNodeID.Text = "Node ID";
            this.colNodeID.Width = 53;
            // 
            // colType
            // 
            this.colType.Text = "Type";
            this.colType.Width = 128;
            // 
            // colCurrentVersion
            // 
            this.colCurrentVersion.Text = "Current Version";
            this.colCurrentVersion.Width = 85;
            // 
            // colAvailableVersion
            // 
            this.colAvailableVersion.Text = "Available Version";
            this.colAvailableVersion.Width = 98;
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpdate.Enabled = false;
            this.btnUpdate.Location = new System.Drawing.Point(347, 279);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 3;
            this.btnUpdate.Text = "&Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // chkAllDevices
            // 
            this.chkAllDevices.AutoSize = true;
            this.chkAllDevices.BackColor = System.Drawing.Color.Transparent;
            this.chkAllDevices.Location = new System.Drawing.Point(6, 82);
            this.chkAllDevices.Name = "chkAllDevices";
            this.chkAllDevices.Size = new System.Drawing.Size(15, 14);
            this.chkAllDevices.TabIndex = 4;
            this.chkAllDevices.UseVisualStyleBackColor = false;
            this.chkAllDevices.CheckedChanged += new System.EventHandler(this.chkAllDevices_CheckedChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.Location = new System.Drawing.Point(304, 27);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(124, 45);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // progressBarDevices
            // 
            this.progressBarDevices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBarDevices.Location = new System.Drawing.Point(0, 266);
            this.progressBarDevices.Name = "progressBarDevices";
            this.progressBarDevices.Size = new System.Drawing.Size(433, 10);
            this.progressBarDevices.TabIndex = 7;
            this.progressBarDevices.Visible = false;
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog1";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(434, 314);
            this.Controls.Add(this.progressBarDevices);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.chkAllDevices);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.lstDevices);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.mainMenuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mainMenuStrip;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Telnonia Firmware Update";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.mainMenuStrip.ResumeLayout(false);
            this.mainMenuStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
#endregion
    }
}
