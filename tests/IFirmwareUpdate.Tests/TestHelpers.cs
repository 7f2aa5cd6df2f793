using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ControlThink.ZWave;
using Xunit;

// the tests share the process environment (ZWAVE_NETWORK), the data folder and the forms' thread
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IFirmwareUpdate.Tests
{
    static class TestHelpers
    {
        // a firmware file: the dimmer (20 bytes) as the networks below hold it, the switch (40 bytes) with a warning
        public static readonly string FIRMWARE_TEXT =
            "1.3\n" +
            "CA0001=InTouch Dimmer=1.10=\n" +
            Record(0x0000, 0, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10) +
            Record(0x0010, 0, 0x11, 0x12, 0x13, 0x14) +
            ":00000001FF\n" +
            "CA0002=InTouch Switch=2.00=Unplug the load first.\n" +
            Record(0x0020, 0, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF, 0x00, 0x11) +
            ":00000001FF\n";

        /// <summary>
        /// An Intel HEX record, with its checksum, and a new line.
        /// </summary>
        public static string Record(int address, int recordType, params byte[] data)
        {
            // Count, four-digit address and type, then the data and checksum, all as hex digits.
            StringBuilder record = new StringBuilder(String.Format(":{0:X2}{1:X4}{2:X2}", data.Length, address, recordType));
            // The address counts as two bytes. For ":00000001FF" the sum is 1 and the checksum is
            // 256 - 1 = 0xFF.
            int sum = data.Length + (address >> 8) + (address & 0xFF) + recordType;
            foreach (byte b in data)
            {
                record.AppendFormat("{0:X2}", b);
                sum += b;
            }
            // The outer % 256 turns a sum that is a multiple of 256 into 00 instead of 0x100.
            return record.AppendFormat("{0:X2}\n", (256 - (sum % 256)) % 256).ToString();
        }

        /// <summary>
        /// Encrypts the plain text of a firmware file as the program's own EncryptionManager does, into a new file.
        /// </summary>
        public static string WriteFirmwareFile(string plainText)
        {
            byte[] key = Encoding.ASCII.GetBytes("YOUR_16_BYTE_KEY");
            MemoryStream encrypted = new Telnonia.EncryptionManager(key, key).EncryptStream(new MemoryStream(Encoding.ASCII.GetBytes(plainText)));
            // A new temporary file on each call, so each window reads its own copy.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, encrypted.ToArray());
            return path;
        }

        /// <summary>
        /// Connects a stand-in controller to a network file of the given lines.
        /// </summary>
        public static ZWaveController Connect(ZWaveController controller, params string[] networkLines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, networkLines);
            // The controller reads the network path from this variable, which is shared by the
            // whole process.
            Environment.SetEnvironmentVariable("ZWAVE_NETWORK", path);
            controller.Connect();
            return controller;
        }

        /// <summary>
        /// Starts the main window, connects its controller to the network once the window is shown (so that no refresh
        /// runs while the window is made), refreshes as Network > Refresh does and waits for the list.
        /// </summary>
        public static MainForm StartMainForm(ZWaveController controller, params string[] networkLines)
        {
            MainForm mainForm = new MainForm(controller, new string[] { WriteFirmwareFile(FIRMWARE_TEXT) });
            mainForm.Show();
            Connect(controller, networkLines);
            // Taken before the refresh starts, so a file left by an earlier test with the same
            // home counts only once it is rewritten.
            DateTime startTime = DateTime.UtcNow;
            Call(mainForm, "mnuNetworkRefresh_Click", null, EventArgs.Empty);
            WaitForRefresh(mainForm, controller, startTime);
            return mainForm;
        }

        /// <summary>
        /// Pumps the form thread's messages until done() holds, for 20 seconds at most.
        /// </summary>
        public static void Pump(Func<bool> done)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!done() && stopwatch.Elapsed.TotalSeconds < 20)
            {
                // DoEvents runs queued handlers on this thread, which is also the forms' thread.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checked again after the loop, so a timeout fails the test.
            Assert.True(done());
        }

        /// <summary>
        /// Waits until a refresh begun after startTime has written ZWaveNetwork_<HomeID>.xml and ended.
        /// </summary>
        public static void WaitForRefresh(MainForm mainForm, ZWaveController controller, DateTime startTime)
        {
            object refreshLock = Field(mainForm, "m_RefreshDevicesExecutingLockObject");
            // GetLastWriteTimeUtc gives an early fixed time for a missing file, so a file not yet
            // written never counts.
            Pump(() => File.GetLastWriteTimeUtc(NetworkFilePath(mainForm, controller)) >= startTime && TryLock(refreshLock));
        }

        /// <summary>
        /// Whether no other thread holds the lock now.
        /// </summary>
        public static bool TryLock(object lockObject)
        {
            // Monitor is reentrant, so a lock already held by this thread reads as free.
            if (Monitor.TryEnter(lockObject) == false)
            {
                return false;
            }
            Monitor.Exit(lockObject);
            return true;
        }

        public static string NetworkFilePath(MainForm mainForm, ZWaveController controller)
        {
            // The path is joined without a separator, so the data path must end with one. Home
            // 0x00A1B2C3 gives ZWaveNetwork_00A1B2C3.xml.
            return (string)Field(mainForm, "m_ApplicationDataDirectoryPath") + "ZWaveNetwork_" + controller.HomeID.ToString("X8") + ".xml";
        }

        /// <summary>
        /// The texts of the main window's row for a node, or null.
        /// </summary>
        public static ListViewItem Row(MainForm mainForm, string nodeID)
        {
            foreach (ListViewItem item in ((ListView)Field(mainForm, "lstDevices")).Items)
            {
                // Column 1 holds the node ID as three digits, for example "002".
                if (item.SubItems[1].Text == nodeID)
                {
                    return item;
                }
            }
            return null;
        }

        public static object Field(object target, string name)
        {
            // Private instance fields only; a wrong name gives null and then a
            // NullReferenceException.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string name, params object[] parameters)
        {
            return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, parameters);
        }
    }
}
