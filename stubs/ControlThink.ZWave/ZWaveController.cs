// stand-in for ControlThink's Z-Wave SDK and the Z-Wave USB adapter: it simulates the adapter's network from the text
// file that the environment variable ZWAVE_NETWORK names (see README), and drives no radio
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ControlThink.ZWave.Devices;

namespace ControlThink.ZWave
{
    public class ZWaveController
    {
        #region instance variables
        private static readonly string[] CONTROLLER_FIELDS = new string[] { "-", "-", "-", "-" };

        private bool m_IsConnected = false;
        private byte m_NodeID = 1;
        private UInt32 m_HomeID = 0;
        private bool m_IsPrimaryController = true;
        private ZWaveDeviceCollection m_Devices = new ZWaveDeviceCollection();

        // what the network file holds for the waiting calls: devices whose program button will be pressed, and what
        // another primary controller sends
        private List<string[]> m_NearbyDevices = new List<string[]>();
        private string m_RemoteHomeID = null;
        private List<ZWaveDevice> m_RemoteDevices = new List<ZWaveDevice>();
        private bool m_RemoteExcluded = false;

        private ManualResetEvent m_AbortEvent = new ManualResetEvent(false);
        private Random m_Random = new Random();
        #endregion

        private class WaitAsyncResult : IAsyncResult
        {
            internal ManualResetEvent m_CompletedEvent = new ManualResetEvent(false);
            internal object m_Answer = null;
            internal object m_State = null;

            public object AsyncState { get { return m_State; } }
            public WaitHandle AsyncWaitHandle { get { return m_CompletedEvent; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return m_CompletedEvent.WaitOne(0); } }
        }

        #region public methods/properties
        public ZWaveController()
        {
        }

        public bool IsConnected { get { return m_IsConnected; } }
        public byte NodeID { get { return m_NodeID; } }
        public UInt32 HomeID { get { return m_HomeID; } }
        public bool IsPrimaryController { get { return m_IsPrimaryController; } }
        public ZWaveDeviceCollection Devices { get { return m_Devices; } }

        /// <summary>
        /// Reads the network from the file that ZWAVE_NETWORK names; one item a line, IDs in hex, # starts a comment.
        /// Throws, as with no adapter plugged in, when there is no such file.
        /// </summary>
        public void Connect()
        {
            string path = Environment.GetEnvironmentVariable("ZWAVE_NETWORK");
            if (path == null || File.Exists(path) == false)
            {
                throw new IOException("No Z-Wave USB adapter was found (ZWAVE_NETWORK names no network file).");
            }
            foreach (string line in File.ReadAllLines(path))
            {
                List<string> words = new List<string>(line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                bool remote = (words.Count > 0 && words[0] == "remote");
                if (remote)
                {
                    words.RemoveAt(0);
                }
                switch (words.Count > 0 ? words[0] : string.Empty)
                {
                    case "home":
                        if (remote)
                            m_RemoteHomeID = words[1];
                        else
                            m_HomeID = Convert.ToUInt32(words[1], 16);
                        break;
                    case "controller":
                        m_NodeID = Convert.ToByte(words[1], 16);
                        m_IsPrimaryController = (words[2] == "primary");
                        m_Devices.Add(new ZWaveDevice(m_NodeID, CONTROLLER_FIELDS));
                        break;
                    case "node":
                        ZWaveDevice device = new ZWaveDevice(Convert.ToByte(words[1], 16), words.GetRange(2, 4).ToArray());
                        if (remote)
                            m_RemoteDevices.Add(device);
                        else
                            m_Devices.Add(device);
                        break;
                    case "nearby":
                        m_NearbyDevices.Add(words.GetRange(1, 4).ToArray());
                        break;
                    case "excluded":
                        m_RemoteExcluded = true;
                        break;
                }
            }
            m_IsConnected = true;
        }

        /// <summary>
        /// Leaves the controller primary and alone, as node 1, in a new network.
        /// </summary>
        public void HardReset()
        {
            m_HomeID = (UInt32)m_Random.Next();
            m_NodeID = 1;
            m_IsPrimaryController = true;
            m_Devices = new ZWaveDeviceCollection() { new ZWaveDevice(m_NodeID, CONTROLLER_FIELDS) };
        }

        public IAsyncResult BeginAddDevice(AsyncCallback callback, object state)
        {
            return BeginWait(this.AddNearbyDevice, callback, state);
        }

        public ZWaveDevice EndAddDevice(IAsyncResult asyncResult)
        {
            return (ZWaveDevice)EndWait(asyncResult);
        }

        public void AbortAddDevice()
        {
            m_AbortEvent.Set();
        }

        public IAsyncResult BeginRemoveDevice(AsyncCallback callback, object state)
        {
            return BeginWait(this.RemoveHighestDevice, callback, state);
        }

        public ZWaveDevice EndRemoveDevice(IAsyncResult asyncResult)
        {
            return (ZWaveDevice)EndWait(asyncResult);
        }

        public void AbortRemoveDevice()
        {
            m_AbortEvent.Set();
        }

        public IAsyncResult BeginReceiveConfiguration(AsyncCallback callback, object state)
        {
            return BeginWait(this.ReceiveRemoteConfiguration, callback, state);
        }

        public bool EndReceiveConfiguration(IAsyncResult asyncResult)
        {
            return EndWait(asyncResult) != null;
        }

        public void AbortReceiveConfiguration()
        {
            m_AbortEvent.Set();
        }
        #endregion

        #region private methods
        // answers on another thread after about a second; with nothing to answer with, it waits for the abort call
        private IAsyncResult BeginWait(Func<object> answer, AsyncCallback callback, object state)
        {
            WaitAsyncResult asyncResult = new WaitAsyncResult();
            asyncResult.m_State = state;
            m_AbortEvent.Reset();
            ThreadPool.QueueUserWorkItem(delegate
            {
                if (m_AbortEvent.WaitOne(1000) == false && (asyncResult.m_Answer = answer()) == null)
                {
                    m_AbortEvent.WaitOne();
                }
                asyncResult.m_CompletedEvent.Set();
                if (callback != null)
                {
                    callback(asyncResult);
                }
            });
            return asyncResult;
        }

        private object EndWait(IAsyncResult asyncResult)
        {
            asyncResult.AsyncWaitHandle.WaitOne();
            return ((WaitAsyncResult)asyncResult).m_Answer;
        }

        private static byte LowestFreeNodeID(ZWaveDeviceCollection devices)
        {
            byte nodeID = 1;
            while (devices.GetByNodeID(nodeID) != null)
            {
                nodeID++;
            }
            return nodeID;
        }

        // the next nearby device joins under the lowest free node ID
        private object AddNearbyDevice()
        {
            if (m_NearbyDevices.Count == 0)
            {
                return null;
            }
            ZWaveDevice device = new ZWaveDevice(LowestFreeNodeID(m_Devices), m_NearbyDevices[0]);
            m_NearbyDevices.RemoveAt(0);
            m_Devices = new ZWaveDeviceCollection(m_Devices) { device };
            return device;
        }

        private object RemoveHighestDevice()
        {
            ZWaveDevice removedDevice = null;
            foreach (ZWaveDevice device in m_Devices)
            {
                if (device.NodeID != m_NodeID && (removedDevice == null || device.NodeID > removedDevice.NodeID))
                {
                    removedDevice = device;
                }
            }
            if (removedDevice != null)
            {
                ZWaveDeviceCollection devices = new ZWaveDeviceCollection(m_Devices);
                devices.Remove(removedDevice);
                m_Devices = devices;
            }
            return removedDevice;
        }

        // the other controller excludes this one, or makes it a secondary controller in its network
        private object ReceiveRemoteConfiguration()
        {
            if (m_RemoteExcluded)
            {
                HardReset();
                return true;
            }
            if (m_RemoteHomeID == null)
            {
                return null;
            }
            ZWaveDeviceCollection devices = new ZWaveDeviceCollection(m_RemoteDevices);
            m_NodeID = LowestFreeNodeID(devices);
            devices.Add(new ZWaveDevice(m_NodeID, CONTROLLER_FIELDS));
            m_HomeID = Convert.ToUInt32(m_RemoteHomeID, 16);
            m_IsPrimaryController = false;
            m_Devices = devices;
            return true;
        }
        #endregion
    }
}
