/*
 * Shows a small fixed-size dialog with a message and a Cancel button that closes it. Callers may
 * set Message and CancelEnabled from any thread. Each setter stores the value in a field, then an
 * Update method runs itself again on the form's UI thread through Invoke and copies the field into
 * the control.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace IFirmwareUpdate
{
    public class ModelessDialogForm : System.Windows.Forms.Form
    {
        #region instance variables
        private delegate void NoReturnNoParameterDelegate();

        private string m_Message = string.Empty;
        private bool m_CancelEnabled = true;
        
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblDescription;

        #endregion

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        
        /// <summary>
        /// Builds the label and the button. The Cancel button is both AcceptButton and
        /// CancelButton, so Enter and Escape both press it. StartPosition Manual leaves placement
        /// to whatever Location the caller sets.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblDescription = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(332, 55);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(12, 9);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(420, 43);
            this.lblDescription.TabIndex = 1;
            this.lblDescription.Text = "...";
            this.lblDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ModelessDialogForm
            // 
            this.AcceptButton = this.btnCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(444, 90);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ModelessDialogForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Telnonia Firmware Update";
            this.ResumeLayout(false);
        }

        #region public methods/properties
        public ModelessDialogForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets/sets the message to be shown on the form.
        /// </summary>
        public string Message
        {
            get { return m_Message; }
            set
            {
                m_Message = value;
                UpdateMessageLabel();
            }
        }

        /// <summary>
        /// Gets/sets whether the cancel button is enabled.
        /// </summary>
        public bool CancelEnabled
        {
            get { return m_CancelEnabled; }
            set
            {
                m_CancelEnabled = value;
                UpdateCancelButtonEnabled();
            }
        }

        /// <summary>
        /// Call this to update the message as set by the Message property.
        /// </summary>
        public void UpdateMessageLabel()
        {
            // Off the UI thread the method calls itself through Invoke and returns. An exception
            // from Invoke, such as when the form has no window handle yet or is already disposed,
            // is swallowed, and the label then keeps its old text.
            if (this.InvokeRequired)
            {
                try
                {
                    this.Invoke(new NoReturnNoParameterDelegate(UpdateMessageLabel));
                }
                catch (Exception) { }
                return;
            }

            this.lblDescription.Text = m_Message;            
        }

        /// <summary>
        /// Call this to update whether the cancel button should be enabled as set by the
        /// CancelEnabled property.
        /// </summary>
        public void UpdateCancelButtonEnabled()
        {
            // Uses the same marshalling as UpdateMessageLabel, so a failed Invoke leaves the
            // button's Enabled state unchanged.
            if (this.InvokeRequired)
            {
                try
                {
                    this.Invoke(new NoReturnNoParameterDelegate(UpdateCancelButtonEnabled));
                }
                catch (Exception) { }
                return;
            }

            this.btnCancel.Enabled = m_CancelEnabled;
        }

        #endregion

        #region private methods
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        #endregion
    }
}
