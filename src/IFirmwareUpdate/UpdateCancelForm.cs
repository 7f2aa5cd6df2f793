using System;
using System.Windows.Forms;
using System.Drawing;

namespace IFirmwareUpdate
{
    /// <summary>
    /// Dialog for stopping a running update. Only the Abort button returns Abort. Finish Device,
    /// Enter, Escape and closing the window all return Cancel. The caller positions it, because
    /// StartPosition is Manual.
    /// </summary>
    public class UpdateCancelForm : System.Windows.Forms.Form
    {
        #region instance variables
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Button btnAbort;
        private System.Windows.Forms.Button btnFinishDevice;
        #endregion

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.lblDescription = new System.Windows.Forms.Label();
            this.btnAbort = new System.Windows.Forms.Button();
            this.btnFinishDevice = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(12, 9);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(420, 56);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "The update will stop before the next device.\r\n\r\nAbort stops the device being updated now; its firmware may then be incomplete.";
            this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnAbort
            // 
            this.btnAbort.DialogResult = System.Windows.Forms.DialogResult.Abort;
            this.btnAbort.Location = new System.Drawing.Point(226, 75);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.Size = new System.Drawing.Size(100, 23);
            this.btnAbort.TabIndex = 2;
            this.btnAbort.Text = "&Abort";
            this.btnAbort.UseVisualStyleBackColor = true;
            // 
            // btnFinishDevice
            // 
            this.btnFinishDevice.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnFinishDevice.Location = new System.Drawing.Point(332, 75);
            this.btnFinishDevice.Name = "btnFinishDevice";
            this.btnFinishDevice.Size = new System.Drawing.Size(100, 23);
            this.btnFinishDevice.TabIndex = 1;
            this.btnFinishDevice.Text = "&Finish Device";
            this.btnFinishDevice.UseVisualStyleBackColor = true;
            // 
            // UpdateCancelForm
            // 
            this.AcceptButton = this.btnFinishDevice;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnFinishDevice;
            this.ClientSize = new System.Drawing.Size(444, 110);
            this.Controls.Add(this.btnFinishDevice);
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.lblDescription);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateCancelForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Telnonia Firmware Update";
            this.ResumeLayout(false);
        }

        #region public methods/properties
        public UpdateCancelForm()
        {
            InitializeComponent();
        }
        #endregion
    }
}
