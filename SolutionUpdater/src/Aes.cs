/*
 * Wraps an AES provider so text can be encrypted to Base64 and decrypted back. Before each call,
 * Encrypt and Decrypt fit the stored key to a legal length and rebuild the IV in the same way.
 * CreateAESEncryptionObject builds an instance whose key is derived in code. DecryptString uses
 * such an instance and reports failure as false instead of throwing. A key must be imported before
 * Encrypt or Decrypt is used.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Solution.Updater
{
    public class Aes
    {
        /// <summary>
        /// No mode or padding is changed, so the SymmetricAlgorithm defaults of CBC and PKCS7
        /// apply.
        /// </summary>
        private System.Security.Cryptography.AesCryptoServiceProvider aes = new System.Security.Cryptography.AesCryptoServiceProvider();
        /// <summary>
        /// Encrypt and Decrypt overwrite this with the padded or truncated key, so after the first
        /// call it holds the adjusted key.
        /// </summary>
        private string encryptKey = "";
        private string encryptVector = "";

        ~Aes()
        {
            if (aes != null)
            {
                aes.Dispose();
            }
        }

        /// <summary>
        /// Set the key for encryption and decryption.  
        /// </summary>
        public void ImportKey(string keyImport)
        {
            // Empty input is ignored and the previous key stays; a null argument throws on Length.
            if (keyImport.Length > 0)
            {
                encryptKey = keyImport;
            }
        }

        /// <summary>
        /// Encypts a string and outputs the encrypted string as a base 64 encoded stirng.
        /// </summary>
        /// <param name="str">Original string to encrypt</param>
        /// <returns>Encrypted base64 encoded string</returns>
        public string Encrypt(string str)
        {
            // The IV is rebuilt from empty on every call, so both directions use the same
            // block-size string of '0' characters, which is what lets Decrypt reverse Encrypt.
            encryptVector = "";

            //Make sure a key is set.
            int keyLength = encryptKey.Length * 8;
            // Example: a 10-character key is 80 bits, which is not legal, so it is padded with '0'
            // to LegalKeySizes[0].MaxSize/8 characters (32 for a 256-bit maximum); a 24-character
            // key is 192 bits, which is legal, and is kept.
            if (!aes.ValidKeySize(keyLength))
            {
                //Auto adjust the key size so it is acceptable. 
                keyLength = System.Convert.ToInt32(aes.LegalKeySizes[0].MaxSize);

                if ((keyLength / 8) > encryptKey.Length)
                {
                    encryptKey = encryptKey.PadRight(keyLength / 8, '0');
                }
                else
                {
                    encryptKey = encryptKey.Substring(0, keyLength / 8);
                }
            }

            //Make sure a vector is set
            if (((aes.BlockSize / 8) > encryptVector.Length))
            {
                encryptVector = encryptVector.PadRight(aes.BlockSize / 8, '0');
            }
            else
            {
                encryptVector = encryptVector.Substring(0, aes.BlockSize / 8);
            }

            // Each key character becomes one ASCII byte, so the character count checked above
            // equals the byte count; non-ASCII characters become '?'.
            byte[] keyBytes = ASCIIEncoding.ASCII.GetBytes(encryptKey);
            // Plaintext is encoded as UTF-16, so Decrypt must decode with the same encoding.
            byte[] stringToEncrypt = System.Text.Encoding.Unicode.GetBytes(str);
            byte[] vectorBytes = ASCIIEncoding.ASCII.GetBytes(encryptVector);

            MemoryStream ms = new MemoryStream();
            CryptoStream cryptic = new CryptoStream(ms, aes.CreateEncryptor(keyBytes, vectorBytes), CryptoStreamMode.Write);
            cryptic.Write(stringToEncrypt, 0, stringToEncrypt.Length);
            // Writes the padded last block; without it the output would lack the final bytes.
            cryptic.FlushFinalBlock();

            return Convert.ToBase64String(ms.ToArray());
        }
       
        /// <summary>
        /// Decrypt a base64 encoded encrypted string.
        /// </summary>
        /// <param name="str">Base64 encoded encrypted string.</param>
        /// <returns>Oreiginal unencrypted string.</returns>
        public string Decrypt(string str)
        {
            encryptVector = "";

            //Make sure a key is set.
            int keyLength = encryptKey.Length * 8;
            // Must match Encrypt's key handling exactly, or decryption fails on padding or yields
            // wrong text.
            if (!aes.ValidKeySize(keyLength))
            {
                //Auto adjust the key size so it is acceptable. 
                keyLength = System.Convert.ToInt32(aes.LegalKeySizes[0].MaxSize);

                if ((keyLength / 8) > encryptKey.Length)
                {
                    encryptKey = encryptKey.PadRight(keyLength / 8, '0');
                }
                else
                {
                    encryptKey = encryptKey.Substring(0, keyLength / 8);
                }
            }



            if (((aes.BlockSize / 8) > encryptVector.Length))
            {
                encryptVector = encryptVector.PadRight(aes.BlockSize / 8, '0');
            }
            else
            {
                encryptVector = encryptVector.Substring(0, aes.BlockSize / 8);
            }

            byte[] keyBytes = ASCIIEncoding.ASCII.GetBytes(encryptKey);
            byte[] stringToEncrypt = System.Convert.FromBase64String(str);
            byte[] vectorBytes = ASCIIEncoding.ASCII.GetBytes(encryptVector);

            MemoryStream ms = new MemoryStream(stringToEncrypt.Length + 256);
            CryptoStream cryptic = new CryptoStream(ms, aes.CreateDecryptor(keyBytes, vectorBytes), CryptoStreamMode.Write);
            cryptic.Write(stringToEncrypt, 0, stringToEncrypt.Length);
            // Throws CryptographicException when the final padding does not check out, as with a
            // wrong key or damaged ciphertext.
            cryptic.FlushFinalBlock();

            return System.Text.Encoding.Unicode.GetString(ms.ToArray());
        }

        /// <summary>
        /// Builds two hex strings with wrapping byte arithmetic: 8 iterations of two bytes each
        /// give 32 hex characters apiece. It inserts the first string into the middle of the second
        /// and imports the 64-character uppercase result. That is 512 ASCII bits, so Encrypt and
        /// Decrypt truncate it to the legal maximum.
        /// </summary>
        public static Aes CreateAESEncryptionObject()
        {
            Aes aes = new Aes();
            string s1, s2;
            byte b;
            const byte c = 8;
            s1 = "";
            b = c;
            for (byte i = 0; i < c; i++)
            {
                b += (byte) (2*i);
                s1 += string.Format("{0:x2}", b);
                b -= (byte) (2*i + 1);
                s1 += string.Format("{0:x2}", b);
            }
            const byte c2 = 24;
            s2 = "";
            b = c2;
            for (byte i = 0; i < c; i++)
            {
                b += (byte) (2*i);
                s2 += string.Format("{0:x2}", b);
                b -= (byte) (2*i + 1);
                s2 += string.Format("{0:x2}", b);
            }
            s2 = s2.Insert(s2.Length/2, s1);
            aes.ImportKey(s2.ToUpperInvariant());
            return aes;
        }

        /// <summary>
        /// Returns true only when decryption completes. Any exception is swallowed, and outValue
        /// keeps the caller's value because it is assigned only after Decrypt returns.
        /// </summary>
        public static bool DecryptString(string cipherText, ref string outValue)
        {
            bool res = false;
            try
            {
                Aes objAes = CreateAESEncryptionObject();
                outValue = objAes.Decrypt(cipherText);
                res = true;
            }
            catch
            {
            }

            return res;
        }
    }
}
