using System;
using System.Security.Cryptography;
using System.Text;
using MiteVel.Utilities.KeyUtilities;
using Aes = MiteVel.Utilities.KeyUtilities.Aes;

namespace Solution.ServiceCore.Helpers
{
    public class KHelper
    {
        /// <summary>
        /// Derives a key string with PBKDF2 (Rfc2898, 10000 iterations) from a decrypted passphrase
        /// and a fixed ASCII salt.
        /// </summary>
        public static string KGen()
        {
            byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
            int value = 0;
            string direction = string.Empty;

            for (byte i = 0; i < 8; i++)
            {
                value += (byte)(2 * i);
                direction += string.Format("{0:x2}", value);
                value -= (byte)(2 * i + 1);
                direction += string.Format("{0:x2}", i + value);
            }
            string op = "ENCRYPTED_KEY_PLACEHOLDER";
            var aes = Aes.CreateAESEncryptionObject();
            var Key = aes.Decrypt(op);

            byte[] b = Encoding.ASCII.GetBytes(Key);

            Rfc2898DeriveBytes keys = new Rfc2898DeriveBytes(b, salt, 10000);

            string otherdir = "";
            value = 24;
            for (byte i = 0; i < 8; i++)
            {
                value += (byte)(2 * i);
                otherdir += string.Format("{0:x2}", 10 + value);
                value -= (byte)(2 * i + 1);
                otherdir += string.Format("{0:x2}", i % value);

            }
            // Only the length of this combined string matters below: it sets how many bytes are
            // taken from the derivation.
            otherdir = otherdir.Insert(otherdir.Length / 2, direction);
            return Encoding.UTF8.GetString(keys.GetBytes(otherdir.Length));
        }

        //Key material for Symmetric Cryptography
        private AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
        private string encryptKey = "";
        private string encryptVector = "";

        /// <summary>
        /// Decrypts a Base64 AES string with the key from KGen and returns it as UTF-16 text.
        /// </summary>
        public string SD(string str)
        {
            var resulttext = new Aes();
            //Initialization vector for Symmetric Key 
            encryptVector = "";
            //If the passphrase is less then BlockSize then initialization vector shoud be kept as 16 length

            //Decryption process Starts from here
            encryptKey = KGen();
            // The key is turned into bytes one byte per character, so its length in characters
            // times 8 is its size in bits.
            int keysize = encryptKey.Length * 8;
            // A key of the wrong length is padded with '0' characters or cut down to the largest
            // legal AES key size.
            if (!aes.ValidKeySize(keysize))
            {
                //Simply get Maximum valid KeySize from LegalKeySizes Property 
                keysize = Convert.ToInt32(aes.LegalKeySizes[0].MaxSize);

                //Pass/Salt is having lengh less then maximum valid key size
                if (keysize / 8 > encryptKey.Length)
                {
                    //Get Keysize in bits and hence Keysize in bytes and 
                    //pad that amount of zeros with existing secret key
                    encryptKey = encryptKey.PadRight(keysize / 8, '0');
                }
                else//Pass/Salt is having lengh greater then maximum valid key size
                {
                    //Trim our key so that it can match our maximum valid symmetric key size
                    encryptKey = encryptKey.Substring(0, keysize / 8);
                }
            }

            //Similarly if i haven't my Initialization Vector size matching with BlockSize then
            if (aes.BlockSize / 8 > encryptVector.Length)
            {
                // An empty vector becomes BlockSize/8 '0' characters, for example 16 for a 128-bit
                // block.
                encryptVector = encryptVector.PadRight(aes.BlockSize / 8, '0');
            }
            else
            {
                encryptVector = encryptVector.Substring(0, aes.BlockSize / 8);
            }
            byte[] keyArray = ASCIIEncoding.ASCII.GetBytes(encryptKey);
            //Convert Cipher Text from Base64 format
            byte[] toEncryptArray = Convert.FromBase64String(str);
            byte[] InitialVectorArray = ASCIIEncoding.ASCII.GetBytes(encryptVector);
            
            // The +256 only sets the stream's starting capacity; the stream grows if needed.
            System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(toEncryptArray.Length + 256);
            CryptoStream csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(keyArray, InitialVectorArray), CryptoStreamMode.Write);
            csDecrypt.Write(toEncryptArray, 0, toEncryptArray.Length);
            // Padding is checked and removed here; a wrong key or bad data throws
            // CryptographicException.
            csDecrypt.FlushFinalBlock();         
            // The plaintext is read as UTF-16, so it must have been encrypted from UTF-16 bytes.
            return UnicodeEncoding.Unicode.GetString(msDecrypt.ToArray());
        }
    }
}
