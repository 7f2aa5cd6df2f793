/*
 * Runs each Network menu job on the main window and checks the dialog's last message, the device
 * rows and the controller's state. The shared network holds a nearby device and a second
 * controller's home, marked remote, and each test passes the lines its job needs. RunNetworkJob
 * calls the handler and optionally cancels the dialog. It then waits until the window drops the
 * dialog and the following refresh ends, and only then reads the message.
 */
using System;
using System.Windows.Forms;
using ControlThink.ZWave;
using Xunit;
using static IFirmwareUpdate.Tests.TestHelpers;

namespace IFirmwareUpdate.Tests
{
    public class NetworkJobTests
    {
        /// <summary>
        /// The nearby line is the device Add includes. The remote lines are another controller's
        /// home, where node 02 runs 1.10 and node 05 is a switch.
        /// </summary>
        private static readonly string[] NETWORK = new string[]
        {
            "home 00E0E0E0",
            "controller 01 primary",
            "node 02 0005 4341 0001 1.5",
            "nearby 0005 4341 0002 2.0",
            "remote home 0DEC0DE5",
            "remote node 02 0005 4341 0001 1.10",
            "remote node 05 0005 4341 0002 2.0",
        };

        /// <summary>
        /// Runs a Network menu item's handler, as the menu does, until its dialog has closed and the list is refreshed;
        /// cancel presses the dialog's Cancel button at once. Returns the dialog's last message.
        /// </summary>
        private static string RunNetworkJob(MainForm mainForm, ZWaveController controller, string handlerName, bool cancel)
        {
            DateTime startTime = DateTime.UtcNow;
            Call(mainForm, handlerName, null, EventArgs.Empty);
            // The dialog is read right after the handler returns, so the handler must open it
            // synchronously. The local keeps it because the window clears this field once the
            // dialog closes.
            ModelessDialogForm dialog = (ModelessDialogForm)Field(mainForm, "m_ModelessDialogForm");
            if (cancel)
            {
                ((Button)Field(dialog, "btnCancel")).PerformClick();
            }
            Pump(() => Field(mainForm, "m_ModelessDialogForm") == null);
            // startTime is taken before the handler, so the XML written by the refresh after the
            // job counts however soon it lands.
            WaitForRefresh(mainForm, controller, startTime);
            return dialog.Message;
        }

        [Fact]
        public void AddDeviceIncludesTheNearbyDevice()
        {
            ZWaveController controller = new ZWaveController();
            MainForm mainForm = StartMainForm(controller, NETWORK);

            // The nearby device becomes node 03, typed as the firmware file's switch.
            Assert.Equal("Device successfully added.", RunNetworkJob(mainForm, controller, "mnuNetworkAddDevice_Click", false));
            Assert.Equal("InTouch Switch", Row(mainForm, "003").SubItems[2].Text);
            mainForm.Hide();
        }

        [Fact]
        public void AddDeviceThatNothingAnswersEndsOnCancel()
        {
            ZWaveController controller = new ZWaveController();
            // This network has its own home ID and no nearby line, so nothing answers. Its own XML
            // file keeps its saved IDs apart from the other tests' files.
            MainForm mainForm = StartMainForm(controller, "home 00E0E0E1", "controller 01 primary", "node 02 0005 4341 0001 1.5");

            Assert.Equal("No device was added.", RunNetworkJob(mainForm, controller, "mnuNetworkAddDevice_Click", true));
            // Only the controller and node 02 remain.
            Assert.Equal(2, controller.Devices.Count);
            mainForm.Hide();
        }

        [Fact]
        public void RemoveDeviceExcludesADevice()
        {
            ZWaveController controller = new ZWaveController();
            MainForm mainForm = StartMainForm(controller, NETWORK);

            Assert.Equal("Device successfully removed.", RunNetworkJob(mainForm, controller, "mnuNetworkRemoveDevice_Click", false));
            Assert.Null(Row(mainForm, "002"));
            mainForm.Hide();
        }

        [Fact]
        public void ReceiveUpdateListsTheRemoteNetwork()
        {
            ZWaveController controller = new ZWaveController();
            MainForm mainForm = StartMainForm(controller, NETWORK);

            Assert.Equal("Update received successfully.", RunNetworkJob(mainForm, controller, "mnuNetworkReceiveUpdate_Click", false));
            Assert.Equal("1.10", Row(mainForm, "002").SubItems[3].Text);
            Assert.Equal("InTouch Switch", Row(mainForm, "005").SubItems[2].Text);
            // Receiving the other controller's network leaves this controller secondary.
            Assert.False(controller.IsPrimaryController);
            mainForm.Hide();
        }

        [Fact]
        public void SecondaryControllerJoinsTheRemoteNetwork()
        {
            ZWaveController controller = new ZWaveController();
            // A secondary controller with no local nodes joins the remote home.
            MainForm mainForm = StartMainForm(controller, NETWORK[0], "controller 02 secondary", NETWORK[4], NETWORK[5], NETWORK[6]);

            Assert.Equal("Network joined successfully.", RunNetworkJob(mainForm, controller, "mnuNetworkJoinNetwork_Click", false));
            Assert.Equal(0x0DEC0DE5u, controller.HomeID);
            Assert.NotNull(Row(mainForm, "005"));
            mainForm.Hide();
        }

        [Fact]
        public void LeaveEndsAloneWhenTheOtherControllerExcludesThisOne()
        {
            ZWaveController controller = new ZWaveController();
            // The other controller excludes this one. After leaving, the controller is primary
            // again and the list has no rows.
            MainForm mainForm = StartMainForm(controller, NETWORK[0], NETWORK[1], NETWORK[2], "remote excluded");

            Assert.Equal("Removed from network successfully.", RunNetworkJob(mainForm, controller, "mnuNetworkLeaveNetwork_Click", false));
            Assert.True(controller.IsPrimaryController);
            Assert.Equal(0, ((ListView)Field(mainForm, "lstDevices")).Items.Count);
            mainForm.Hide();
        }
    }
}
