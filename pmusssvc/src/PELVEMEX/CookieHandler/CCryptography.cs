/*
 * Encrypts and decrypts byte arrays with AES, using one key and IV held in fields and reached
 * through a single shared instance. Encrypt and Decrypt both call one helper, and the only
 * difference between them is whether it attaches an encryptor or a decryptor.
 */
using System.Security.Cryptography;

namespace PELVEMEX.CookieHandler
{
    public class CCryptography
    {
        /// <summary>
        /// Aes.Key accepts only 16, 24 or 32 bytes and Aes.IV only 16, so these ASCII strings must
        /// encode to those lengths or the setters in ApplyCryptology throw.
        /// </summary>
        private byte[] barrKey = System.Text.Encoding.ASCII.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!");
        private byte[] IV = System.Text.Encoding.ASCII.GetBytes("REPLACE_WITH_IV!");

        //
        //private member to make the class singleton
        //
        private static CCryptography _instance = new CCryptography();

        //
        //the constructor is private so that it can manage its origination
        //
        private CCryptography()
        { }

        public static CCryptography GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Both directions write the input into a CryptoStream layered over a MemoryStream. Closing
        /// the CryptoStream flushes the final padded block, so ToArray has to come after Close or
        /// the last block would be missing. With the default PKCS7 padding, an empty input still
        /// encrypts to one full block. When decrypting, ciphertext that is corrupt or made with
        /// another key makes Close throw CryptographicException.
        /// </summary>
        private byte[] ApplyCryptology(byte[] barrData, bool IsEncrypt)
        {
            byte[] barrOutData = null;
            CryptoStream cryptoStream = null;

            System.IO.MemoryStream memStream = new System.IO.MemoryStream();

            System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create();
            aes.Key = barrKey;
            aes.IV = IV;

            if (IsEncrypt)
            {
                cryptoStream = new CryptoStream(memStream,
                    aes.CreateEncryptor(),
                    CryptoStreamMode.Write);
            }
            else
            {
                cryptoStream = new CryptoStream(memStream,
                    aes.CreateDecryptor(),
                    CryptoStreamMode.Write);
            }

            // Transform the data in memory
            cryptoStream.Write(barrData, 0, barrData.Length);

            //Close/flush the CryptoStream
            cryptoStream.Close();

            //Get the transformed array of bytes
            barrOutData = memStream.ToArray();

            memStream.Close();

            return barrOutData;
        }
        public byte[] Encrypt(byte[] barrClearData)
        {
            return ApplyCryptology(barrClearData, true);
        }

        public byte[] Decrypt(byte[] barrEncryptedData)
        {
            return ApplyCryptology(barrEncryptedData, false);
        }

    }
}
