/*
 * Tests firmware sending below the main window. IW_FirmwareTransfer sends one device record from
 * the encrypted firmware file to one node through a Begin/End pair and reports progress into a
 * state object. UpdateChecklistForm runs such sends for a list of DeviceInfo entries and marks
 * each row. Node 02 answers, while node 03 reports IDs but no version and never completes a send.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using ControlThink.ZWave;
using Telnonia;
using Xunit;
using static IFirmwareUpdate.Tests.TestHelpers;

namespace IFirmwareUpdate.Tests
{
    public class UpdateTests
    {
        private static readonly string[] NETWORK = new string[]
        {
            "home 00D0D0D0",
            "controller 01 primary",
            "node 02 0005 4341 0001 1.5",
            "node 03 0005 4341 0001 -",
        };

        [Fact]
        public void TransferFlashesAnsweringDeviceAndRetriesSilentOneUntilAborted()
        {
            ZWaveController controller = Connect(new ZWaveController(), NETWORK);
            IW_Device dimmer = new IW_FirmwareFile(WriteFirmwareFile(FIRMWARE_TEXT)).Devices["CA0001"];

            IW_FirmwareTransfer transfer = new IW_FirmwareTransfer(controller);
            IW_FirmwareTransferState state = new IW_FirmwareTransferState();
            // EndSend blocks until the send ends, and the state object then holds the outcome.
            transfer.EndSend(transfer.BeginSend(controller.Devices.GetByNodeID(2), dimmer, null, state));
            Assert.Equal(IW_FirmwareTransferState.TransferState.Successful, state.State);

            state = new IW_FirmwareTransferState();
            IAsyncResult result = transfer.BeginSend(controller.Devices.GetByNodeID(3), dimmer, null, state);
            // The silent node leaves the send Retrying and unfinished. It ends only after
            // AbortSend, when EndSend returns and the state reports the abort.
            Pump(() => state.State == IW_FirmwareTransferState.TransferState.Retrying && (int)state.Value >= 2);
            Assert.False(result.IsCompleted);
            transfer.AbortSend();
            transfer.EndSend(result);
            Assert.Equal(IW_FirmwareTransferState.TransferState.ErrorTransferAborted, state.State);
        }

        [Fact]
        public void ChecklistFlashesEachChosenDeviceAndMarksIt()
        {
            ZWaveController controller = Connect(new ZWaveController(), NETWORK);
            IW_FirmwareFile firmwareFile = new IW_FirmwareFile(WriteFirmwareFile(FIRMWARE_TEXT));
            List<DeviceInfo> devices = new List<DeviceInfo>();
            foreach (byte nodeID in new byte[] { 2, 3 })
            {
                DeviceInfo deviceInfo = new DeviceInfo();
                deviceInfo.Device = controller.Devices.GetByNodeID(nodeID);
                deviceInfo.ManufacturerID = 0x0005;
                deviceInfo.ManufacturerProductTypeID = 0x4341;
                deviceInfo.ManufacturerProductID = 0x0001;
                deviceInfo.ProductKey = "CA0001";
                deviceInfo.ProductType = "InTouch Dimmer";
                devices.Add(deviceInfo);
            }
            // a device that the file doesn't hold, and one whose IDs and key are unknown, fail without a flash
            DeviceInfo notInFile = new DeviceInfo();
            notInFile.Device = controller.Devices.GetByNodeID(2);
            notInFile.ProductKey = "CA0009";
            devices.Add(notInFile);
            DeviceInfo withoutIDs = new DeviceInfo();
            withoutIDs.Device = controller.Devices.GetByNodeID(2);
            devices.Add(withoutIDs);

            // The four entries become four rows in this order: node 02, node 03, then the two
            // entries that fail without a flash.
            UpdateChecklistForm checklistForm = new UpdateChecklistForm(controller, firmwareFile, devices);
            checklistForm.Show();
            // the window stays open while its devices are updated
            checklistForm.Close();
            Assert.False(checklistForm.IsDisposed);
            Button btnCancelClose = (Button)Field(checklistForm, "btnCancelClose");
            // The button's text becomes "&Close" when the run ends, which is the signal this wait
            // uses.
            Pump(() => btnCancelClose.Text == "&Close");

            Assert.Equal("Update complete", ((Label)Field(checklistForm, "lblTimeRemaining")).Text);
            ListView lstDevices = (ListView)Field(checklistForm, "lstDevices");
            // Only node 02, which took the update, gets image 1. Node 03, which never answers, and
            // both entries that fail without a flash get image 2.
            Assert.Equal(new int[] { 1, 2, 2, 2 }, new int[] { lstDevices.Items[0].ImageIndex, lstDevices.Items[1].ImageIndex, lstDevices.Items[2].ImageIndex, lstDevices.Items[3].ImageIndex });
            // The finished row shows the file's version 1.10 as the device's version.
            Assert.Equal("1.10", lstDevices.Items[0].SubItems[3].Text);
            checklistForm.Close();
            // Once the run is done, Close really closes and disposes the window.
            Assert.True(checklistForm.IsDisposed);
        }
    }
}
