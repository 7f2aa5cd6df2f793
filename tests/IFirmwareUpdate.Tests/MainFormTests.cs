/*
 * Drives the main window through reflection on a network described by text lines. StartMainForm
 * connects the controller and waits for the first full refresh, so every assertion sees a finished
 * list. Each test then calls private handlers, reads private fields, list rows and the XML file a
 * refresh writes, and hides its window at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ControlThink.ZWave;
using Xunit;
using static IFirmwareUpdate.Tests.TestHelpers;

namespace IFirmwareUpdate.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Each node line gives the manufacturer, product type and product IDs, then a version. A
        /// "-" is a field the node never answers, as for node 03.
        /// </summary>
        private static readonly string[] NETWORK = new string[]
        {
            "home 00A1B2C3",
            "controller 01 primary",
            "node 02 0005 4341 0001 1.5",
            "node 03 - - - -",
            "node 04 0086 0003 0006 3.2",
        };

        [Fact]
        public void RefreshListsEachDeviceButTheControllerAndSavesTheirIDsKeptWhenANodeFallsSilent()
        {
            ZWaveController controller = new ZWaveController();
            MainForm mainForm = StartMainForm(controller, NETWORK);

            ListViewItem dimmer = Row(mainForm, "002");
            Assert.Equal(new string[] { "InTouch Dimmer", "1.05", "1.10" }, new string[] { dimmer.SubItems[2].Text, dimmer.SubItems[3].Text, dimmer.SubItems[4].Text });
            // The colours are compared as ARGB values because Color equality also compares colour
            // names.
            Assert.Equal(Color.FromArgb(0x00, 0x55, 0xA5).ToArgb(), dimmer.ForeColor.ToArgb());
            Assert.Equal("Unknown", Row(mainForm, "003").SubItems[3].Text);
            Assert.Null(Row(mainForm, "001"));
            Assert.Null(Row(mainForm, "004"));
            string xml = File.ReadAllText(NetworkFilePath(mainForm, controller));
            // The attributes are decimal: 0x0005 is 5, 0x0001 is 1 and 0x4341 is 17217, so a node
            // line's order is manufacturer, product type, product.
            Assert.Contains("NodeID=\"2\" ManufacturerID=\"5\" ManufacturerProductID=\"1\" ManufacturerProductTypeID=\"17217\"", xml);
            Assert.Contains("NodeID=\"4\" ManufacturerID=\"134\"", xml);
            mainForm.Hide();

            // the same network with node 02 silent: its IDs come from the saved file (MONO_IOMAP=all, see README)
            controller = new ZWaveController();
            mainForm = StartMainForm(controller, NETWORK[0], NETWORK[1], "node 02 - - - -", NETWORK[3], NETWORK[4]);
            // Without a live answer, the version column shows Unknown even though the saved IDs
            // are restored.
            Assert.Equal("Unknown", Row(mainForm, "002").SubItems[3].Text);
            Assert.Contains("NodeID=\"2\" ManufacturerID=\"5\" ManufacturerProductID=\"1\" ManufacturerProductTypeID=\"17217\"", File.ReadAllText(NetworkFilePath(mainForm, controller)));
            mainForm.Hide();
        }

        [Fact]
        public void RefreshDeviceQueriesThatNodeAlone()
        {
            ZWaveController controller = new ZWaveController();
            MainForm mainForm = StartMainForm(controller, NETWORK);
            List<DeviceInfo> deviceInfoList = (List<DeviceInfo>)Field(mainForm, "m_DeviceInfoList");
            DeviceInfo[] before = deviceInfoList.ToArray();

            // Sets the node the context menu was opened on, as a right click would, so the handler
            // refreshes node 02.
            mainForm.GetType().GetField("m_ZWaveDeviceForContextMenu", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(mainForm, controller.Devices.GetByNodeID(2));
            DateTime startTime = DateTime.UtcNow;
            Call(mainForm, "contextMenuRefreshDevice_Click", null, EventArgs.Empty);
            WaitForRefresh(mainForm, controller, startTime);

            // Only node 02's entry, at index 1 as the version check shows, is replaced by a new
            // object. Its neighbours stay the same instances and the count is unchanged.
            Assert.Equal(before.Length, deviceInfoList.Count);
            Assert.NotSame(before[1], deviceInfoList[1]);
            Assert.Equal(1.05f, deviceInfoList[1].Version);
            Assert.Same(before[0], deviceInfoList[0]);
            Assert.Same(before[2], deviceInfoList[2]);

            // asked for while a full refresh runs (node 03 is silent), it waits for that refresh without holding the
            // window; the watchdog frees a window that waits for the refresh's lock while the refresh waits for it
            object refreshLock = Field(mainForm, "m_RefreshDevicesExecutingLockObject");
            Call(mainForm, "mnuNetworkRefresh_Click", null, EventArgs.Empty);
            // Monitor locks are reentrant, so TryLock failing on the form thread means another
            // thread holds the lock and the full refresh is underway.
            Pump(() => ((ProgressBar)Field(mainForm, "progressBarDevices")).Visible && !TryLock(refreshLock));
            DeviceInfo fromFullRefresh = deviceInfoList[1];
            Thread formThread = Thread.CurrentThread;
            // Fires once after 3000 ms, since Timeout.Infinite disables repeats. Interrupt throws
            // ThreadInterruptedException when the form thread blocks, so a deadlock fails Call
            // instead of hanging the test, and disposal stops any later firing.
            using (System.Threading.Timer watchdog = new System.Threading.Timer(delegate { formThread.Interrupt(); }, null, 3000, Timeout.Infinite))
            {
                Call(mainForm, "contextMenuRefreshDevice_Click", null, EventArgs.Empty);
            }
            Pump(() => deviceInfoList[1] != fromFullRefresh && deviceInfoList[1].Version.HasValue && TryLock(refreshLock));
            Assert.Equal("1.05", Row(mainForm, "002").SubItems[3].Text);
            mainForm.Hide();
        }

        [Fact]
        public void OnlyRowsWithAKnownTypeAndFileVersionCanBeChecked()
        {
            MainForm mainForm = StartMainForm(new ZWaveController(), NETWORK);

            Row(mainForm, "003").Checked = true;
            Assert.False(Row(mainForm, "003").Checked);
            Assert.False(((Button)Field(mainForm, "btnUpdate")).Enabled);

            Row(mainForm, "002").Checked = true;
            Assert.True(Row(mainForm, "002").Checked);
            Assert.True(((Button)Field(mainForm, "btnUpdate")).Enabled);
            mainForm.Hide();
        }
    }
}
