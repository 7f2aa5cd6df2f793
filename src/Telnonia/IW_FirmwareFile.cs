/*
 * Decrypts a firmware package and parses it into IW_Device entries keyed by product ID, each
 * holding a name, a version, warning text and an Intel HEX image. The decrypted text starts with a
 * major.minor file version line, followed by device records. Each record is a header line with
 * '='-separated fields, then the HEX lines that begin with ':'. IW_FirmwareTransferState and
 * IW_FirmwareTransferAsyncResult carry a transfer's progress; a caller polls IsCompleted, which
 * depends only on the state's _state.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Telnonia
{
    internal class IW_FirmwareTransferAsyncResult : IAsyncResult
    {
        internal IW_FirmwareTransferState state;
        internal System.Threading.ManualResetEvent asyncWaitHandle;

        internal IW_FirmwareTransferAsyncResult(IW_FirmwareTransferState state)
        {
            // The handle starts unsignaled, and AsyncState returns the same state object passed in
            // here.
            asyncWaitHandle = new System.Threading.ManualResetEvent(false);
            this.state = state;
        }

        /// <summary>
        /// Only Successful, ErrorCRCFailed and ErrorTransferAborted count as finished. The other
        /// error states report false, so a poller keeps waiting.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                switch (state._state)
                {
                    case IW_FirmwareTransferState.TransferState.Successful:
                    case IW_FirmwareTransferState.TransferState.ErrorCRCFailed:
                    case IW_FirmwareTransferState.TransferState.ErrorTransferAborted:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public object AsyncState
        {
            get { return state; }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get { return asyncWaitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }
    }

    public class IW_FirmwareTransferState : EventArgs
    {
        public enum TransferState
        {
            NotStarted,
            InProgress,
            Successful,
            Retrying,
            ControllerNotResponding,
            CommandTimedOut,
            UnknownExceptionWhileSending,
            ErrorCRCFailed,
            ErrorTransferAborted
        }

        /// <summary>
        /// These fields are internal so code in this assembly can update them; callers read them
        /// through State and Value.
        /// </summary>
        internal TransferState _state;
        internal object _value;

        public TransferState State
        {
            get
            {
                return _state;
            }
        }

        public object Value
        {
            get
            {
                return _value;
            }
        }

        public IW_FirmwareTransferState()
        {
            _state = TransferState.NotStarted;
            _value = 0;
        }
    }

    public class IW_Device
    {
        private IHex.HEXFile _binary;

        private string _ProductID;
        private string _WarningString;
        private string _Name;
        private int _VersionMajor;
        private int _VersionMinor;

        public string ProductID{ get { return _ProductID; } }
        public string WarningString { get { return _WarningString; } }

        public string Name { get { return _Name; } }

        public int VersionMajor { get { return _VersionMajor; } }

        public int VersionMinor { get { return _VersionMinor; } }

        /// <summary>
        /// The size comes from the HEX image's DataLength, so Binary must be assigned before this
        /// is read, as ParseStream does right after construction.
        /// </summary>
        public long FirmwareSize { get { return _binary.DataLength; } }

        /// <summary>
        /// The Intel Hex of the device.
        /// </summary>
        internal IHex.HEXFile Binary { get { return _binary; } set { _binary = value; } }

        /// <summary>
        /// This does not validate input and cannot fail.
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="VersionMajor"></param>
        /// <param name="VersionMinor"></param>
        internal IW_Device(string productID, string name, int VersionMajor, int VersionMinor, string WarningString)
        {
            _ProductID = productID;
            _Name = name;
            _VersionMajor = VersionMajor;
            _VersionMinor = VersionMinor;
            _WarningString = WarningString;
        }

        /// <summary>
        /// Builds the lookup key from two ASCII characters, the high and low bytes of the type ID,
        /// followed by the product ID as at least four uppercase hex digits. For example, type
        /// 0x4142 and product 0x1F give AB001F.
        /// </summary>
        public static string CreateProductID(
            int ManufSpecManufID,
            int ManufSpecTypeID,
            int ManufSpecProdID)
        {
            ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            StringBuilder sb = new StringBuilder("");
            sb.Append(encoding.GetChars(new byte[] { (byte)((ManufSpecTypeID >> 8) & 0xFF), (byte)(ManufSpecTypeID & 0xFF) }));
            // The format pads with spaces on the left, and Replace turns them into zeros.
            sb.Append(String.Format("{0,4:X}", ManufSpecProdID).Replace(' ', '0'));
            return sb.ToString();
        }
    }

    public class IW_FirmwareFile
    {
        private int _FileVersionMajor;
        private int _FileVersionMinor;
        private Dictionary<string, IW_Device> devices;

        public int FileVersionMajor { get { return _FileVersionMajor; } }

        public int FileVersionMinor { get { return _FileVersionMinor; } }

        public IW_FirmwareFile(string filePath)
        {
            // DecryptStream closes this FileStream once it has been read.
            ParseStream(new FileStream(filePath, FileMode.Open));
        }

        public IW_FirmwareFile(Stream myStream)
        {
            ParseStream(myStream);
        }

        public Dictionary<string, IW_Device> Devices { get { return devices; } }

        /// <summary>
        /// Any failure is replaced by one generic exception, so the original cause is not passed
        /// on. This covers a failed decryption, a malformed line or a duplicate product ID.
        /// </summary>
        private void ParseStream(Stream InputStream)
        {
            try
            {
                byte[] Key = new ASCIIEncoding().GetBytes("YOUR_16_BYTE_KEY");

                byte[] IV = Key;
                EncryptionManager manager = new EncryptionManager(Key, IV);
                MemoryStream ms = manager.DecryptStream(InputStream);
                using (StreamReader sr = new StreamReader(ms))
                {
                    devices = new Dictionary<string, IW_Device>(4);
                    // The first line must be major.minor; a missing dot makes version[1] throw,
                    // which ends in the generic error.
                    string line = sr.ReadLine();  // version
                    string[] version = line.Split('.');
                    _FileVersionMajor = Int32.Parse(version[0]);
                    _FileVersionMinor = Int32.Parse(version[1]);
                    line = sr.ReadLine();
                    // Parsing stops at the end of the text or at the first empty line. Each pass
                    // consumes one device record and leaves line on the next header.
                    while (line != null && line != "")
                    {
                        // The header fields are product ID, name, major.minor version and warning
                        // text; any text after a fourth '=' is dropped.
                        string[] deviceData = line.Split('=');
                        string[] firmwareVersion = deviceData[2].Split('.');
                        IW_Device dev = new IW_Device(deviceData[0], deviceData[1], Int32.Parse(firmwareVersion[0]), Int32.Parse(firmwareVersion[1]), deviceData[3]);
                        MemoryStream firmwareBuffer = new MemoryStream();
                        line = sr.ReadLine();
                        // Collects consecutive lines starting with ':' as HEX records, each ending
                        // again with a newline. The first other line ends the image and becomes
                        // the next header.
                        while (line != null && line.Length > 0 && line[0] == ':')
                        {
                            for (int i = 0; i < line.Length; i++)
                                firmwareBuffer.WriteByte((byte)line[i]);
                            firmwareBuffer.WriteByte((byte)'\n');
                            line = sr.ReadLine();
                        }
                        // Rewinds the buffer so HEXFile reads the image from its first byte.
                        firmwareBuffer.Seek(0, SeekOrigin.Begin);
                        dev.Binary = new IHex.HEXFile(firmwareBuffer);
                        // Dictionary.Add throws on a repeated product ID, which aborts the whole
                        // parse.
                        devices.Add(dev.ProductID, dev);
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("The specified file or stream is not valid.");
            }
        }
    }
}
