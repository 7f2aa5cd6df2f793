using System;
using System.Windows.Forms;
using ControlThink.ZWave;

namespace IFirmwareUpdate
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application: connects the Z-Wave controller and opens the main window.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Runs before any window is created, so the controls pick up visual styles.
            Application.EnableVisualStyles();
            ZWaveController zwaveController = new ZWaveController();
            try
            {
                zwaveController.Connect();
            }
            catch
            {
                // the main window opens all the same; its refresh skips a controller that isn't connected
                MessageBox.Show("The Z-Wave USB adapter could not be opened.", "Error - Telnonia Firmware Update", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The controller goes to the main window whether or not Connect succeeded, and the
            // command-line arguments pass through unchanged.
            Application.Run(new MainForm(zwaveController, args));
        }
    }
}
