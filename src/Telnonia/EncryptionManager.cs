/*
 * Wraps one RijndaelManaged instance built from a caller-supplied key and IV. It copies whole
 * streams through the cipher one byte at a time into memory and returns a new MemoryStream
 * positioned at the start. Both methods close the input stream passed to them.
 */
using System.Linq;
using System.IO;
using System.Security.Cryptography;

namespace Telnonia
{
    class EncryptionManager
    {
        private RijndaelManaged RMCrypto = null;
        private ICryptoTransform encryptor = null;
        private ICryptoTransform decryptor = null;

        public EncryptionManager(byte[] key, byte[] IV)
        {
            RMCrypto = new RijndaelManaged();
            encryptor = RMCrypto.CreateEncryptor(key, IV);
            decryptor = RMCrypto.CreateDecryptor(key, IV);
        }

        public MemoryStream EncryptStream(Stream InputStream)
        {
            MemoryStream OutputMS = new MemoryStream();
            CryptoStream cs = new CryptoStream(OutputMS, encryptor, CryptoStreamMode.Write);
            int iByte;
            try
            {
                while ((iByte = InputStream.ReadByte()) != -1)
                {
                    cs.WriteByte((byte)iByte);
                }
            }
            finally
            {
                // Closing the CryptoStream flushes the final padded block into OutputMS; without
                // it, ToArray below would miss that block.
                cs.Close();
                InputStream.Close();
            }
            MemoryStream ms = new MemoryStream(OutputMS.ToArray());
            OutputMS.Close();
            return ms;
        }

        public MemoryStream DecryptStream(Stream InputStream)
        {
            MemoryStream OutputMS = new MemoryStream();
            // Reads through the cipher until the end of the stream. If it throws, finally still
            // closes both streams before the exception propagates.
            CryptoStream cs = new CryptoStream(InputStream, decryptor, CryptoStreamMode.Read);
            int iByte;
            try
            {
                while ((iByte = cs.ReadByte()) != -1)
                {
                    OutputMS.WriteByte((byte)iByte);
                }
            }
            finally
            {
                cs.Close();
                InputStream.Close();
            }
            MemoryStream ms = new MemoryStream(OutputMS.ToArray());
            OutputMS.Close();
            return ms;
        }
    }
}
