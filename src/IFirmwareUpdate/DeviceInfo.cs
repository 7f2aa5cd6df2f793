using System;
using ControlThink.ZWave.Devices;

namespace IFirmwareUpdate
{
    /// <summary>
    /// What the program knows of one device of the network: filled in by MainForm.RefreshDevices.
    /// </summary>
    public class DeviceInfo
    {
        #region instance variables
        /// <summary>
        /// Entries, list view rows and saved network entries are all matched to this device by its
        /// NodeID.
        /// </summary>
        private ZWaveDevice m_Device = null;
        /// <summary>
        /// The three manufacturer IDs are set together when the device answers its manufacturer
        /// query, and all three stay null if it never does.
        /// </summary>
        private int? m_ManufacturerID = null;
        private int? m_ManufacturerProductTypeID = null;
        private int? m_ManufacturerProductID = null;
        private string m_ProductKey = String.Empty;
        private string m_ProductType = null;
        /// <summary>
        /// Major version plus sub-version over 100: version 3 with sub-version 5 is 3.05.
        /// </summary>
        private float? m_Version = null;
        #endregion

        #region public properties
        public ZWaveDevice Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public int? ManufacturerID
        {
            get { return m_ManufacturerID; }
            set { m_ManufacturerID = value; }
        }

        public int? ManufacturerProductTypeID
        {
            get { return m_ManufacturerProductTypeID; }
            set { m_ManufacturerProductTypeID = value; }
        }

        public int? ManufacturerProductID
        {
            get { return m_ManufacturerProductID; }
            set { m_ManufacturerProductID = value; }
        }

        /// <summary>
        /// The key of the device in the firmware file; String.Empty until one is known.
        /// </summary>
        public string ProductKey
        {
            get { return m_ProductKey; }
            set { m_ProductKey = value; }
        }

        /// <summary>
        /// The name of the device in the firmware file; null until one is known.
        /// </summary>
        public string ProductType
        {
            get { return m_ProductType; }
            set { m_ProductType = value; }
        }

        /// <summary>
        /// The firmware version the device reports; null until it answers.
        /// </summary>
        public float? Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }
        #endregion
    }
}
