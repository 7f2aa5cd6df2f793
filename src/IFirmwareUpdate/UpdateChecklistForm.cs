/*
 * Shows the devices to update, runs the firmware transfers one device after another on a
 * thread-pool thread, and reports per-device status, overall progress and an estimated time
 * remaining. Load adds one list row per entry of the device list, in the same order, so the
 * worker's index i always addresses row i; it then queues UpdateDevicesAsync. The worker touches
 * controls only through methods that marshal onto the UI thread with Invoke. The UI thread sets
 * the two cancel flags and the worker polls them. m_IsUpdating, cleared by UpdateDeviceCompleted,
 * keeps the window open and turns the button into a request to the worker.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using ControlThink.ZWave;

namespace IFirmwareUpdate
{
    public class UpdateChecklistForm : System.Windows.Forms.Form
    {
        #region instance variables

        /// <summary>
        /// These delegate types match the methods that run themselves again through Invoke when
        /// called off the UI thread.
        /// </summary>
        private delegate void NoReturnNoParameterDelegate();
        private delegate void UpdateDeviceStatusDelegate(int deviceIndex, int imageIndex);
        private delegate void UpdatePercentAndTimeRemainingDelegate(float percent);

        /// <summary>
        /// These are indexes into imageList, whose images 0, 1 and 2 are keyed in
        /// InitializeComponent as the in-progress, check-mark and failed pictures.
        /// </summary>
        private const int STATUS_IMAGE_INDEX_INPROCESS = 0;
        private const int STATUS_IMAGE_INDEX_SUCCESS = 1;
        private const int STATUS_IMAGE_INDEX_FAILED = 2;
        
        private ZWaveController m_ZWaveController = null;
        private Telnonia.IW_FirmwareFile m_FirmwareFile = null;
        private List<DeviceInfo> m_DevicesToUpdate = null;
        
        /// <summary>
        /// True from the end of Load until UpdateDeviceCompleted runs on the UI thread. While it is
        /// set, closing the form is refused and the button cancels instead of closing.
        /// </summary>
        private bool m_IsUpdating = false;
        /// <summary>
        /// Set when the cancel dialog returns Abort. The worker then aborts the transfer in
        /// progress and stops.
        /// </summary>
        private bool m_CancelUpdateImmediately = false;
        /// <summary>
        /// Set by the first Cancel click. The worker finishes the current device and stops before
        /// starting the next one.
        /// </summary>
        private bool m_CancelUpdateBeforeNextDevice = false;
        /// <summary>
        /// Shared with the worker, which closes this dialog and sets the field to null when the run
        /// ends.
        /// </summary>
        private UpdateCancelForm updateCancelForm = null;

        /// <summary>
        /// Environment.TickCount taken in Load. Every elapsed time used by the estimate is measured
        /// from here.
        /// </summary>
        private int m_StartTickCount = 0;
        #endregion
        
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnCancelClose;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.ListView lstDevices;
        private System.Windows.Forms.ColumnHeader colStatusImage;
        private System.Windows.Forms.ColumnHeader colNodeID;
        private System.Windows.Forms.ColumnHeader colType;
        private System.Windows.Forms.ColumnHeader colUpdateVersion;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Label lblTimeRemaining;

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        
        #region Windows Form Designer generated code
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateChecklistForm));
            this.btnCancelClose = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lstDevices = new System.Windows.Forms.ListView();
            this.colStatusImage = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colNodeID = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colType = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colUpdateVersion = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.lblHeader = new System.Windows.Forms.Label();
            this.lblTimeRemaining = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancelClose
            // 
            this.btnCancelClose.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnCancelClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancelClose.Location = new System.Drawing.Point(297, 249);
            this.btnCancelClose.Name = "btnCancelClose";
            this.btnCancelClose.Size = new System.Drawing.Size(75, 23);
            this.btnCancelClose.TabIndex = 4;
            this.btnCancelClose.Text = "&Cancel";
            this.btnCancelClose.UseVisualStyleBackColor = true;
            this.btnCancelClose.Click += new System.EventHandler(this.btnCancelClose_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(12, 209);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 23);
            this.progressBar.TabIndex = 5;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox2.BackColor = System.Drawing.Color.Silver;
            this.pictureBox2.Location = new System.Drawing.Point(0, 238);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(383, 1);
            this.pictureBox2.TabIndex = 14;
            this.pictureBox2.TabStop = false;
            // 
            // lstDevices
            // 
            this.lstDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colStatusImage,
            this.colNodeID,
            this.colType,
            this.colUpdateVersion});
            this.lstDevices.FullRowSelect = true;
            this.lstDevices.Location = new System.Drawing.Point(0, 39);
            this.lstDevices.Name = "lstDevices";
            this.lstDevices.Size = new System.Drawing.Size(383, 144);
            this.lstDevices.SmallImageList = this.imageList;
            this.lstDevices.TabIndex = 15;
            this.lstDevices.UseCompatibleStateImageBehavior = false;
            this.lstDevices.View = System.Windows.Forms.View.Details;
            // 
            // colStatusImage
            // 
            this.colStatusImage.Text = "";
            this.colStatusImage.Width = 22;
            // 
            // colNodeID
            // 
            this.colNodeID.Text = "Node ID";
            this.colNodeID.Width = 53;
            // 
            // colType
            // 
            this.colType.Text = "Type";
            this.colType.Width = 192;
            // 
            // colUpdateVersion
            // 
            this.colUpdateVersion.Text = "Update Version";
            this.colUpdateVersion.Width = 85;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "currentlyupdatingitem.gif");
            this.imageList.Images.SetKeyName(1, "CHECKMRK.ICO");
            this.imageList.Images.SetKeyName(2, "deviceupdatefailed.gif");
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeader.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(85)))), ((int)(((byte)(165)))));
            this.lblHeader.Location = new System.Drawing.Point(12, 9);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(129, 19);
            this.lblHeader.TabIndex = 17;
            this.lblHeader.Text = "Updating devices";
            // 
            // lblTimeRemaining
            // 
            this.lblTimeRemaining.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblTimeRemaining.AutoSize = true;
            this.lblTimeRemaining.Location = new System.Drawing.Point(10, 190);
            this.lblTimeRemaining.Name = "lblTimeRemaining";
            this.lblTimeRemaining.Size = new System.Drawing.Size(138, 13);
            this.lblTimeRemaining.TabIndex = 18;
            this.lblTimeRemaining.Text = "Calculating time remaining...";
            // 
            // UpdateChecklistForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(384, 284);
            this.Controls.Add(this.lblTimeRemaining);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.lstDevices);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.btnCancelClose);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UpdateChecklistForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Telnonia Firmware Update";
            this.Resize += new System.EventHandler(this.UpdateChecklistForm_Resize);
            this.Load += new System.EventHandler(this.UpdateChecklistForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateChecklistForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Only this constructor supplies the controller, firmware file and device list that Load
        /// and the worker read. The parameterless one leaves them null.
        /// </summary>
        public UpdateChecklistForm(ZWaveController zwaveController, Telnonia.IW_FirmwareFile firmwareFile, List<DeviceInfo> devicesToUpdate)
        {
            InitializeComponent();
            m_ZWaveController = zwaveController;
            m_FirmwareFile = firmwareFile;
            m_DevicesToUpdate = devicesToUpdate;
        }

        public UpdateChecklistForm()
        {
            InitializeComponent();
        }
        
        #region event handlers


        /// <summary>
        /// While updating, a click asks the worker to stop at the next device boundary and opens
        /// the cancel dialog centred over this form. ShowDialog blocks here until that dialog
        /// closes, either by the user or by the worker when the run ends. An Abort result escalates
        /// to an immediate abort of the current transfer. Once the run is over, the button just
        /// closes the form.
        /// </summary>
        private void btnCancelClose_Click(object sender, System.EventArgs e)
        {
            if (m_IsUpdating)
            {
                btnCancelClose.Enabled = false;
                m_CancelUpdateBeforeNextDevice = true;
                updateCancelForm = new UpdateCancelForm();
                updateCancelForm.Location = new Point(
                    this.Left + ((this.Width - updateCancelForm.Width) / 2),
                    this.Top + ((this.Height - updateCancelForm.Height) / 2));
                updateCancelForm.ShowDialog(this);

                // updateCancelForm is read again on each pass because the worker may set it to
                // null from its own thread.
                while (updateCancelForm != null && updateCancelForm.Visible && m_IsUpdating)
                {
                    Application.DoEvents();
                }
                if (updateCancelForm != null && updateCancelForm.DialogResult == DialogResult.Abort)
                {
                    m_CancelUpdateImmediately = true;
                }

                btnCancelClose.Enabled = true;
            }
            else
                Close();
        }

        /// <summary>
        /// Returns null when no firmware file is loaded or the built key is empty, so callers treat
        /// null as "no lookup possible".
        /// </summary>
        private string GetDeviceKey(int manufacturerID, int productTypeID, int productID)
        {
            if (m_FirmwareFile != null)
            {
                string deviceKey = Telnonia.IW_Device.CreateProductID(manufacturerID, productTypeID, productID);
                if (deviceKey != null && deviceKey != string.Empty)
                    return deviceKey;
                else
                    return null;
            }
            else
                return null;
        }

        private float? GetAvailableVersion(int manufacturerID, int productTypeID, int productID)
        {
            string deviceKey = GetDeviceKey(manufacturerID, productTypeID, productID);
            if (deviceKey != null)
                return GetAvailableVersion(deviceKey);
            else
                return null;
        }

        /// <summary>
        /// Looks the key up in the firmware file and combines major and minor as major + minor /
        /// 100; for example, 2 and 5 give 2.05. A null key or a missing file makes the lookup
        /// throw, and the catch turns that into null, the same result as an unknown key.
        /// </summary>
        private float? GetAvailableVersion(string deviceKey)
        {
            Telnonia.IW_Device d = null;
            try
            {
                m_FirmwareFile.Devices.TryGetValue(deviceKey, out d);
            }
            catch
            {
                return null;
            }

            if (d != null)
            {
                return (float)d.VersionMajor + ((float)d.VersionMinor / 100.0f);
            }
            else
                return null;
        }

        private void UpdateChecklistForm_Load(object sender, System.EventArgs e)
        {
            // Timing for the remaining-time estimate starts here, so filling the list below counts
            // toward elapsed time.
            m_StartTickCount = Environment.TickCount;

            // fill the list of devices to update
            foreach (DeviceInfo di in m_DevicesToUpdate)
            {
                ListViewItem lvi = new ListViewItem();
                // Node IDs are zero-padded to three digits, so node 7 shows as 007.
                lvi.SubItems.Add(di.Device.NodeID.ToString().PadLeft(3, '0'));
                lvi.SubItems.Add(di.ProductType);
                float? availableVersion = null;
                // A non-empty ProductKey is used as the firmware-file key as it stands. Otherwise
                // a key is built from the three manufacturer IDs, and if any of them is missing
                // the version stays null.
                if (di.ProductKey != string.Empty)
                {
                    availableVersion = GetAvailableVersion(di.ProductKey);
                }
                else
                    if (
                           di.ManufacturerID.HasValue
                        && di.ManufacturerProductTypeID.HasValue
                        && di.ManufacturerProductID.HasValue )
                {
                    availableVersion = GetAvailableVersion(
                        di.ManufacturerID.Value,
                        di.ManufacturerProductTypeID.Value,
                        di.ManufacturerProductID.Value);
                }

                // A null version formats as an empty cell; any other version shows two decimals,
                // such as 2.05.
                lvi.SubItems.Add(string.Format("{0:F2}", availableVersion));
                lvi.ForeColor = Color.Black;
                lstDevices.Items.Add(lvi);
            }

            // We want to write "Calculating time remaining..." and clear the progress bar initially 
            // before we begin the worker thread that will update the progress of the update.
            UpdatePercentAndTimeRemaining(0.0f);

            // updating from here on, so that Cancel and closing the window wait for the worker thread
            m_IsUpdating = true;
            // The transfers run on a pool thread so the UI stays responsive. m_IsUpdating is set
            // before queuing, so a Cancel or close that arrives at once already sees the update as
            // running.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.UpdateDevicesAsync));
        }

        /// <summary>
        /// Runs the whole update off the UI thread. It first sums the firmware sizes of every
        /// device that has an image, so progress is weighted by bytes. It then transfers each
        /// device in list order, polling the transfer state every 10 ms.
        /// </summary>
        void UpdateDevicesAsync(object threadState)
        {
            // calculate the total amount of bytes to update, so that we can accurately
            // update the progress bar.
            int totalNumberOfDevicesToUpdate = m_DevicesToUpdate.Count;

            long totalBytesToUpdate = 0;
            long totalBytesUpdated = 0;

            for (int i = 0; i < totalNumberOfDevicesToUpdate; i++)
            {
                DeviceInfo di = m_DevicesToUpdate[i];
                string deviceKey = di.ProductKey;
                // Uses the same key rule as Load: ProductKey if set, else the key built from the
                // three manufacturer IDs.
                if (deviceKey == string.Empty && di.ManufacturerID.HasValue && di.ManufacturerProductTypeID.HasValue && di.ManufacturerProductID.HasValue)
                {
                    deviceKey = Telnonia.IW_Device.CreateProductID(
                            di.ManufacturerID.Value,
                            di.ManufacturerProductTypeID.Value,
                            di.ManufacturerProductID.Value);
                }
                Telnonia.IW_Device d = null;
                m_FirmwareFile.Devices.TryGetValue(deviceKey, out d);
                // Devices without an image add nothing here, so they do not stretch the progress
                // total.
                if (d != null)
                    totalBytesToUpdate += d.FirmwareSize;
            }

            for (int i = 0; i < totalNumberOfDevicesToUpdate; i++)
            {
                  // Both flags are checked here, before a device starts. The immediate flag is
                  // also checked inside the polling loop below.
                  if (m_CancelUpdateImmediately || m_CancelUpdateBeforeNextDevice)
                    break;

                DeviceInfo di = m_DevicesToUpdate[i];

                UpdatePercentAndTimeRemaining(totalBytesUpdated, totalBytesToUpdate);
                // Marks row i as in progress; i matches the row because Load added the rows in
                // list order.
                UpdateDeviceStatus(i, STATUS_IMAGE_INDEX_INPROCESS);

                Telnonia.IW_FirmwareTransfer fwtransfer = new Telnonia.IW_FirmwareTransfer(m_ZWaveController);
                
                string deviceKey = di.ProductKey;
                if (deviceKey == string.Empty && di.ManufacturerID.HasValue && di.ManufacturerProductTypeID.HasValue && di.ManufacturerProductID.HasValue)
                {
                    deviceKey = Telnonia.IW_Device.CreateProductID(
                            di.ManufacturerID.Value,
                            di.ManufacturerProductTypeID.Value,
                            di.ManufacturerProductID.Value);
                }
                Telnonia.IW_Device d = null;
                m_FirmwareFile.Devices.TryGetValue(deviceKey, out d);
                // A device without an image is marked failed and adds no bytes, which matches the
                // total computed above.
                if (d == null)
                {
                    // the firmware file holds no image for this device
                    UpdateDeviceStatus(i, STATUS_IMAGE_INDEX_FAILED);
                    continue;
                }
                Telnonia.IW_FirmwareTransferState state = new Telnonia.IW_FirmwareTransferState();
                // The warning text is shown in a message box from this worker thread. The loop
                // waits until the user dismisses it before the transfer begins.
                if (d.WarningString != null && d.WarningString != string.Empty)
                    MessageBox.Show(
                        "Please read the following instructions regarding Node ID " +
                        di.Device.NodeID.ToString().PadLeft(3, '0') +
                        ":\r\n\r\n" +
                        d.WarningString);
                
                // state is passed to the transfer and read back in the poll loop. The loop ends
                // when result.IsCompleted turns true or on an immediate abort.
                IAsyncResult result = fwtransfer.BeginSend(di.Device, d, null, state);
                int previousValue = 0;
                while (result.IsCompleted == false)
                {
                    if (m_CancelUpdateImmediately)
                    {
                        try
                        {
                            fwtransfer.AbortSend();
                        }
                        catch { }
                        break;
                    }

                    // Value has a different meaning per state: a retry count while Retrying and a
                    // percentage of the current device while InProgress. previousValue holds the
                    // last percentage reported, so the UI is updated only when it changes.
                    switch (state.State)
                    {
                        case Telnonia.IW_FirmwareTransferState.TransferState.NotStarted:
                            // A return to NotStarted after some progress resets the bar to the
                            // bytes finished before this device.
                            if (previousValue != 0)
                            {
                                UpdatePercentAndTimeRemaining(totalBytesUpdated, totalBytesToUpdate);
                            }
                            previousValue = 0;
                            break;
                        case Telnonia.IW_FirmwareTransferState.TransferState.Retrying:
                            // Allow 5 failed attempts before we cancel update completely
                            if (((int)state.Value) > 5)
                            {
                                // After more than 5 retries the transfer is aborted. Failures from
                                // AbortSend are ignored, and the loop keeps polling until the
                                // result reports completion.
                                try
                                {
                                    fwtransfer.AbortSend();
                                }
                                catch { }
                            }
                            break;
                        case Telnonia.IW_FirmwareTransferState.TransferState.InProgress:
                            // Scales the percentage to this device's share of the bytes. For
                            // example, with 10000 bytes already done and a 20000-byte device at
                            // 50%, the total is 20000 of 40000, which gives 50% overall.
                            int state_value = int.Parse( state.Value.ToString() );
                            if (previousValue != state_value)
                            {
                                UpdatePercentAndTimeRemaining(totalBytesUpdated + (long)(d.FirmwareSize * ((float)state_value / 100.0f)), totalBytesToUpdate);
                            }
                            previousValue = state_value;
                            break;
                        case Telnonia.IW_FirmwareTransferState.TransferState.ControllerNotResponding:
                        case Telnonia.IW_FirmwareTransferState.TransferState.CommandTimedOut:
                        case Telnonia.IW_FirmwareTransferState.TransferState.UnknownExceptionWhileSending:
                        case Telnonia.IW_FirmwareTransferState.TransferState.ErrorCRCFailed:
                        case Telnonia.IW_FirmwareTransferState.TransferState.ErrorTransferAborted:
                        // Error states are not acted on here. The loop keeps waiting for
                        // IsCompleted, and the outcome is judged after the loop from state.State.
                        default:
                            break;

                    }
                    Thread.Sleep(10);
                }

                try
                {
                    // Exceptions from EndSend are swallowed; success is decided only by
                    // state.State below.
                    fwtransfer.EndSend(result);
                }
                catch { }

                fwtransfer = null;

                bool success = (state.State == Telnonia.IW_FirmwareTransferState.TransferState.Successful);

                UpdateDeviceStatus(i, (success ? STATUS_IMAGE_INDEX_SUCCESS : STATUS_IMAGE_INDEX_FAILED));
                // The device's size is added whether it succeeded or failed, so the bar keeps
                // moving toward 100%.
                totalBytesUpdated = totalBytesUpdated + d.FirmwareSize;
                UpdatePercentAndTimeRemaining(totalBytesUpdated, totalBytesToUpdate);
            }

            // Closes a cancel dialog that is still open, on the UI thread. This also returns
            // control from ShowDialog in btnCancelClose_Click, and setting the field to null ends
            // that handler's wait loop.
            if (updateCancelForm != null)
            {
                try
                {
                    this.Invoke((NoReturnNoParameterDelegate)delegate
                    {
                        updateCancelForm.Close();
                        updateCancelForm.Dispose();
                    });
                }
                catch { }
                updateCancelForm = null;
            }

            // Forces the 100% text, which reads canceled if either cancel flag was set and
            // complete otherwise.
            UpdatePercentAndTimeRemaining(100.0f);
            // m_IsUpdating is cleared only now, on the UI thread, after every transfer has ended.
            this.Invoke((NoReturnNoParameterDelegate)this.UpdateDeviceCompleted);
        }

        private void UpdateDeviceCompleted()
        {
            this.btnCancelClose.Text = "&Close";
            m_IsUpdating = false;
        }

        /// <summary>
        /// Marshals to the UI thread when needed. An out-of-range index is swallowed instead of
        /// being thrown into the worker.
        /// </summary>
        private void UpdateDeviceStatus(int deviceIndex, int imageIndex)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateDeviceStatusDelegate(this.UpdateDeviceStatus), new object[] { deviceIndex, imageIndex });
                return;
            }

            try
            {
                lstDevices.Items[deviceIndex].ImageIndex = imageIndex;
            }
            catch { }
        }

        /// <summary>
        /// Converts bytes to a percent; for example, 15000 of 60000 gives 25. A zero total, or
        /// bytes at or past the total, both map to 100.
        /// </summary>
        private void UpdatePercentAndTimeRemaining(long bytesFlashed, long totalBytes)
        {
            if (totalBytes > 0 && bytesFlashed < totalBytes)
                UpdatePercentAndTimeRemaining((float)bytesFlashed / (float)totalBytes * 100.0f);
            else
                UpdatePercentAndTimeRemaining(100.0f);
        }

        // call this for percent >= 0.0f and <= 100.0f
        private void UpdatePercentAndTimeRemaining(float percent)
        {
            // Off the UI thread, the method runs itself again through Invoke and waits for it to
            // finish.
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdatePercentAndTimeRemainingDelegate(this.UpdatePercentAndTimeRemaining), new object[] { percent });
                return;
            }

            // Relies on the bar's default range of 0 to 100. The cast truncates, so 99.9 shows as
            // 99.
            progressBar.Value = (int)percent;

            int elapsedMilliseconds = Environment.TickCount - m_StartTickCount;
            if (percent == 100.0f)
            {
                if (m_CancelUpdateImmediately || m_CancelUpdateBeforeNextDevice)
                    lblTimeRemaining.Text = "Update canceled";
                else
                    lblTimeRemaining.Text = "Update complete";
            }
            else if (percent == 0.0f)
                lblTimeRemaining.Text = "Calculating time remaining...";
            else
            {
                // Projects the total time as elapsed divided by the fraction done, then takes the
                // remaining fraction of it. For example, 30000 ms at 25% gives 120000 ms in total,
                // 90000 ms left, so 90 seconds.
                int secondsRemaining = (int)(((elapsedMilliseconds / (percent / 100.0f)) * ((100.0f - percent) / 100.0f)) / 1000.0f);

                // Two minutes or more is shown in whole minutes rounded down, so 300 s reads
                // "About 5 minutes". From 60 to 119 s it reads "About 1 minute"; below 60 s it
                // shows seconds.
                if (secondsRemaining >= 120)
                {
                    lblTimeRemaining.Text = "About " +
                        Math.Floor((double)(secondsRemaining / 60.0f)).ToString() +
                        " minutes remaining";
                }
                else if (secondsRemaining >= 60)
                    lblTimeRemaining.Text = "About 1 minute remaining";
                else
                {
                    lblTimeRemaining.Text = "About " +
                        secondsRemaining.ToString() +
                        " seconds remaining";
                }
            }
        }

        private void UpdateChecklistForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // the window stays while the devices are updated; Cancel stops the update
            if (m_IsUpdating)
                e.Cancel = true;
        }

        /// <summary>
        /// Minimizing also hides the owner window, and restoring shows it again. With no owner, the
        /// null access throws and the catch ignores it.
        /// </summary>
        private void UpdateChecklistForm_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                try
                {
                    this.Owner.Visible = false;
                }
                catch (Exception) { }
            }
            else
            {
                try
                {
                    this.Owner.Visible = true;
                }
                catch (Exception) { }
            }
        }

        #endregion
    }
}
