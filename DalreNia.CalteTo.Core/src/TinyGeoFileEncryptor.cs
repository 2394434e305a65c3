/*
 * Provides RC2 block encryption keyed from a password. The constructor builds one encryptor and
 * one decryptor when a password is given, and both byte methods reuse them on every call. With a
 * null or empty password no transforms are built, and both methods return the input array they
 * were given.
 */
using System;

using System.Security.Cryptography;
using System.Text;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// This class is used to encrypt the specific TinyGeo file uses the same password.
    /// </summary>
    internal class TinyGeoFileEncryptor
    {
        string password;
        ICryptoTransform encryptor;
        ICryptoTransform decryptor;

        public String Password
        {
            get
            {
                return password;
            }
        }
        /// <summary>
        /// This constructor initializes the TinyGeoFileEncryptor without a password.
        /// </summary>
        public TinyGeoFileEncryptor() : this("")
        {
          
        }

        public TinyGeoFileEncryptor(string password)
        {
            this.password = password;
            // A null password is stored as an empty string, so the later checks see a single
            // no-password state.
            if (string.IsNullOrEmpty(password))
            {
                this.password = "";
                return;
            }
            else
                InitEncryption(this.password);
        }

        /// <summary>
        /// This method contains the main algorithm of encryption. Use the RC2 algorithm.
        /// The secret key size is 16 bytes and the IV size is 8 bytes.
        /// </summary>
        /// <param name="password"></param>
        private void InitEncryption(string password)
        {
            RC2CryptoServiceProvider service = new RC2CryptoServiceProvider();
            MD5CryptoServiceProvider md5Service = new MD5CryptoServiceProvider();

            // The MD5 hash of the UTF-8 password gives 16 bytes, which are used directly as a
            // 128-bit RC2 key.
            byte[] passwordBytes = md5Service.ComputeHash(Encoding.UTF8.GetBytes(password));
            service.Mode= CipherMode.ECB;
            service.Key = passwordBytes;
            service.IV = new byte[] { 0x7B, 0x2B, 0x05, 0x06, 0x20, 0x04, 0x15, 0x2D };
            // With no padding, each transform call must receive whole 8-byte RC2 blocks. The
            // length checks below test this on the input array.
            service.Padding = PaddingMode.None;

            encryptor = service.CreateEncryptor();
            decryptor = service.CreateDecryptor();
        }

        public byte[] GetEncryptedBytes(byte[] inputBytes)
        {
            if (string.IsNullOrEmpty(password))
            {
                return inputBytes;
            }
            else
            {
                if (inputBytes.Length % 8 != 0)
                {
                    throw new Exception("The input bytes are not validate!");
                }

                byte[] outputBytes = new byte[inputBytes.Length];

                // ECB handles each 8-byte block on its own, so a 24-byte input gives 24 output
                // bytes and the same encryptor serves later calls.
                encryptor.TransformBlock(inputBytes, 0, inputBytes.Length, outputBytes, 0);
                return outputBytes;
            }
        }

        public byte[] GetDecryptedBytes(byte[] inputBytes, int offSet, int count)
        {
            if (string.IsNullOrEmpty(password))
            {
                return inputBytes;
            }
            else
            {
                if (inputBytes.Length % 8 != 0)
                {
                    throw new Exception("The input bytes are not validate!");
                }

                // Only the count bytes that start at offSet are decrypted, into a new array of
                // exactly that size.
                byte[] outputBytes = new byte[count];

                decryptor.TransformBlock(inputBytes,offSet, count, outputBytes, 0);

                return outputBytes;
            }
        }
    }
}
