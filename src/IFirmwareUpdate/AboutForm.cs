using System;
using System.Windows.Forms;
using System.Drawing;

namespace IFirmwareUpdate
{
    /// <summary>
    /// The caller sets Location and centres the form over MainForm, hence the manual start
    /// position. OK is both the accept and the cancel button, so Enter and Esc both close it.
    /// </summary>
    public class AboutForm : System.Windows.Forms.Form
    {
        #region instance variables
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblProductName;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblFirmwareFileVersion;
        private System.Windows.Forms.Button btnOK;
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
            this.lblProductName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblFirmwareFileVersion = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblProductName
            // 
            this.lblProductName.AutoSize = true;
            this.lblProductName.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProductName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(85)))), ((int)(((byte)(165)))));
            this.lblProductName.Location = new System.Drawing.Point(12, 9);
            this.lblProductName.Name = "lblProductName";
            this.lblProductName.Size = new System.Drawing.Size(191, 19);
            this.lblProductName.TabIndex = 0;
            this.lblProductName.Text = "Telnonia Firmware Update";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(13, 40);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(45, 13);
            this.lblVersion.TabIndex = 1;
            this.lblVersion.Text = "Version";
            // 
            // lblFirmwareFileVersion
            // 
            this.lblFirmwareFileVersion.AutoSize = true;
            this.lblFirmwareFileVersion.Location = new System.Drawing.Point(13, 60);
            this.lblFirmwareFileVersion.Name = "lblFirmwareFileVersion";
            this.lblFirmwareFileVersion.Size = new System.Drawing.Size(110, 13);
            this.lblFirmwareFileVersion.TabIndex = 2;
            this.lblFirmwareFileVersion.Text = "Firmware file version";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(207, 88);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // AboutForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(294, 123);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblFirmwareFileVersion);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblProductName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Telnonia Firmware Update";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region public methods/properties
        public AboutForm(Version assemblyVersion, float? imagefileVersion)
        {
            InitializeComponent();

            // assemblyVersion must not be null.
            this.lblVersion.Text = "Version " + assemblyVersion.ToString();
            if (imagefileVersion.HasValue)
            {
                // F2 keeps two decimals, so a file version of 1.02 shows as "1.02".
                this.lblFirmwareFileVersion.Text = "Firmware file version " + String.Format("{0:F2}", imagefileVersion.Value);
            }
            else
            {
                this.lblFirmwareFileVersion.Text = "No firmware file is loaded.";
            }
        }
        #endregion
    }
}
