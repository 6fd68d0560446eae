/*
 * Encrypts and decrypts text with AES through the platform's AesCryptoServiceProvider and returns
 * the ciphertext as Base64. Each instance holds one provider and a key string. ImportKey replaces
 * the key. Encrypt and Decrypt each fit the key to a legal size and build a block-sized vector,
 * then run a CryptoStream into a memory buffer. CreateAESEncryptionObject derives a default key
 * string in code. The static file helpers read a whole file as text, pass it through a fresh
 * default object, and send the result to a file, a MemoryStream or the return value.
 */
using System.Security.Cryptography;
using System.IO;
using System;
using System.Text;

namespace BatteryCheckBL
{
    /// <summary>
    /// AES encrypt and decrypt file/string
    /// </summary>
    public class Aes
    {
        /// <summary>
        /// Finalizer that disposes the provider when the object is collected; the class does not
        /// implement IDisposable, so the provider is released only by garbage collection.
        /// </summary>
        ~Aes()
        {
            if (aes != null)
            {
                ((IDisposable)aes).Dispose();
            }
        }
        /// <summary>
        /// set encrypt key
        /// </summary>
        /// <param name="keyImport">The Encrypt key</param>
        public void ImportKey(string keyImport)
        {
            // An empty argument leaves the current key unchanged; a null argument throws on the
            // Length access.
            if (keyImport.Length > 0)
            {
                encryptKey = keyImport;
            }
        }
        /// <summary>
        /// encryp string
        /// </summary>
        /// <param name="str">The string need to be encrypted</param>
        /// <returns>The encrypted string</returns>
        public string Encrypt(string str)
        {
            // The vector is reset on every call, so nothing carries over between calls and the
            // padding below yields the same block-sized vector each time.
            encryptVector = "";
            // Key length is counted in bits at one byte per character, which matches the ASCII
            // encoding used for the key bytes. If that is not a legal AES size, the largest legal
            // size is used and the key is padded with '0' or cut to fit. For example, the
            // 64-character default key gives 512 bits, which is not legal, so it is cut to its
            // first 32 characters (256 bits).
            int keyLen = encryptKey.Length * 8;
            if (!aes.ValidKeySize(keyLen))
            {
                keyLen = Convert.ToInt32(aes.LegalKeySizes[0].MaxSize);
                if ((keyLen / 8) > encryptKey.Length)
                {
                    // The fitted key is stored back into encryptKey, so later calls on the same
                    // object start from the fitted string and skip this branch.
                    encryptKey = encryptKey.PadRight(keyLen / 8, '0');
                }
                else
                {
                    encryptKey = encryptKey.Substring(0, (keyLen / 8));
                }
            }
            // BlockSize is in bits (128 for AES), so the vector string becomes 16 characters.
            if ((aes.BlockSize / 8) > encryptVector.Length)
            {
                encryptVector = encryptVector.PadRight(aes.BlockSize / 8, '0');
            }
            else
            {
                encryptVector = encryptVector.Substring(0, (aes.BlockSize / 8));
            }
            byte[] key = Encoding.ASCII.GetBytes(encryptKey);
            // Plain text is encoded as UTF-16, two bytes per character; Decrypt must decode with
            // the same encoding to get the text back.
            byte[] origin = Encoding.Unicode.GetBytes(str);
            byte[] vector = Encoding.ASCII.GetBytes(encryptVector);
            MemoryStream msEncBuf = new MemoryStream();
            CryptoStream encStream = new CryptoStream(msEncBuf, aes.CreateEncryptor(key, vector), CryptoStreamMode.Write);
            encStream.Write(origin, 0, origin.Length);
            // FlushFinalBlock writes the padded last block; without it the tail of the ciphertext
            // would be missing from the buffer.
            encStream.FlushFinalBlock();
            return Convert.ToBase64String(msEncBuf.ToArray());
        }
        /// <summary>
        /// decrypt string
        /// </summary>
        /// <param name="str">the string need to be descreted</param>
        /// <returns>the descreted string</returns>
        public string Decrypt(string str)
        {
            // Key and vector are fitted exactly as in Encrypt, and decryption depends on this; any
            // change to the fitting in one method must be made in the other.
            encryptVector = "";
            int keyLen = encryptKey.Length * 8;
            if (!aes.ValidKeySize(keyLen))
            {
                keyLen = Convert.ToInt32(aes.LegalKeySizes[0].MaxSize);
                if ((keyLen / 8) > encryptKey.Length)
                {
                    encryptKey = encryptKey.PadRight(keyLen / 8, '0');
                }
                else
                {
                    encryptKey = encryptKey.Substring(0, (keyLen / 8));
                }
            }
            if ((aes.BlockSize / 8) > encryptVector.Length)
            {
                encryptVector = encryptVector.PadRight(aes.BlockSize / 8, '0');
            }
            else
            {
                encryptVector = encryptVector.Substring(0, (aes.BlockSize / 8));
            }
            byte[] key = Encoding.ASCII.GetBytes(encryptKey);
            // Input must be Base64 text as produced by Encrypt; other text throws FormatException,
            // and a wrong key or damaged data normally makes FlushFinalBlock throw a
            // CryptographicException.
            byte[] data = Convert.FromBase64String(str);
            byte[] vector = Encoding.ASCII.GetBytes(encryptVector);
            // The extra 256 bytes are only initial capacity; the stream grows as needed.
            MemoryStream encBuf = new MemoryStream(data.Length + 256);
            CryptoStream encStream = new CryptoStream(encBuf, aes.CreateDecryptor(key, vector), CryptoStreamMode.Write);
            encStream.Write(data, 0, data.Length);
            encStream.FlushFinalBlock();
            return Encoding.Unicode.GetString(encBuf.ToArray());
        }
        /// <summary>
        /// One provider per object, shared by both directions; it supplies ValidKeySize,
        /// LegalKeySizes and BlockSize as well as the transforms.
        /// </summary>
        private System.Security.Cryptography.AesCryptoServiceProvider aes = new System.Security.Cryptography.AesCryptoServiceProvider();
        private string encryptKey = "";
        /// <summary>
        /// Rebuilt at the start of every Encrypt and Decrypt call.
        /// </summary>
        private string encryptVector = "";
        /// <summary>
        /// create a Aes object
        /// </summary>
        /// <returns></returns>
        public static Aes CreateAESEncryptionObject()
        {
            Aes aesObj = new Aes();
            String keyString = "";
            // Each of the 8 passes appends two bytes as two-digit lowercase hex, giving 32
            // characters; the byte arithmetic wraps modulo 256.
            byte baseValue = 8;
            byte count;
            for (count = 0; count < 8; ++count)
            {
                baseValue += (byte)(count * 2);
                keyString += String.Format("{0:x2}", baseValue);
                baseValue -= (byte)(count * 2 + 1);
                keyString += String.Format("{0:x2}", baseValue);
            }
            String vectorString = "";
            // The vector text is built the same way from a different start value and is also 32
            // characters long.
            baseValue = 24;
            for (count = 0; count < 8; ++count)
            {
                baseValue += (byte)(count * 2);
                vectorString += String.Format("{0:x2}", baseValue);
                baseValue -= (byte)(count * 2 + 1);
                vectorString += String.Format("{0:x2}", baseValue);
            }
            // The key text is inserted at the middle of the vector text, giving 64 characters.
            // These are upper-cased and imported as the key, which Encrypt and Decrypt later cut
            // to the legal maximum length.
            vectorString = vectorString.Insert(vectorString.Length / 2, keyString);
            aesObj.ImportKey(vectorString.ToUpperInvariant());
            return aesObj;
        }
        /// <summary>
        /// Returns false only when a name is null or empty; otherwise it returns true or throws,
        /// because file and crypto errors are not caught. The output file is replaced by one Base64
        /// string.
        /// </summary>
        public static bool EncryptFile(String inFilename, String outFilename)
        {
            bool bRet = false;
            if (string.IsNullOrEmpty(inFilename) || string.IsNullOrEmpty(outFilename))
            {
                return bRet;
            }
            string fileContent = string.Empty;
            using (StreamReader inFile = System.IO.File.OpenText(inFilename))
            {
                fileContent = inFile.ReadToEnd();
            }

            Aes aesObj = CreateAESEncryptionObject();
            String encryptedMessage = aesObj.Encrypt(fileContent);
            using (StreamWriter outFile = new StreamWriter(outFilename))
            {
                outFile.Write(encryptedMessage);
            }
            return true;
        }
        /// <summary>
        /// Reverses EncryptFile with the same default key, so the input must hold the Base64 text
        /// EncryptFile wrote; read and decrypt errors reach the caller.
        /// </summary>
        public static bool DecryptFile(String inFilename, String outFilename)
        {
            bool bRet = false;
            if (string.IsNullOrEmpty(inFilename) || string.IsNullOrEmpty(outFilename))
            {
                return bRet;
            }
            string fileContent = string.Empty;
            using (StreamReader inFile = System.IO.File.OpenText(inFilename))
            {
                fileContent = inFile.ReadToEnd();
            }

            Aes aesObj = CreateAESEncryptionObject();
            String decryptedMessage = aesObj.Decrypt(fileContent);
            using (StreamWriter outFile = new StreamWriter(outFilename))
            {
                outFile.Write(decryptedMessage);
            }
            return true;
        }
        /// <summary>
        /// Writes the decrypted text into the caller's stream as Encoding.Default bytes, not the
        /// UTF-16 used inside the cipher, and rewinds the stream so the caller reads from the
        /// start. Write errors are ignored and true is still returned; read or decrypt errors reach
        /// the caller.
        /// </summary>
        public static bool DecryptFile(String inFilename, ref MemoryStream DecryptStream)
        {
            bool bRet = false;
            if (string.IsNullOrEmpty(inFilename))
            {
                return bRet;
            }
            string fileContent = string.Empty;
            using (StreamReader inFile = System.IO.File.OpenText(inFilename))
            {
                fileContent = inFile.ReadToEnd();
            }

            Aes aesObj = CreateAESEncryptionObject();
            String decryptedMessage = aesObj.Decrypt(fileContent);
            try
            {
                byte[] info = Encoding.Default.GetBytes(decryptedMessage);
                DecryptStream.Write(info, 0, info.Length);
                DecryptStream.Position = 0;
            }
            catch
            {
            }
            return true;
        }
        /// <summary>
        /// Returns an empty string when no file name is given; otherwise returns the file decrypted
        /// with the default key.
        /// </summary>
        public static String GetDecryptedContent(String inFilename)
        {
            if (string.IsNullOrEmpty(inFilename))
            {
                return string.Empty;
            }
            string fileContent = string.Empty;
            using (StreamReader inFile = System.IO.File.OpenText(inFilename))
            {
                fileContent = inFile.ReadToEnd();
            }

            Aes aesObj = CreateAESEncryptionObject();
            return aesObj.Decrypt(fileContent);
        }
        public static String GetDecryptedContent(String inFilename, string inKey)
        {
            if (string.IsNullOrEmpty(inFilename))
            {
                return string.Empty;
            }
            string fileContent = string.Empty;
            using (StreamReader inFile = System.IO.File.OpenText(inFilename))
            {
                fileContent = inFile.ReadToEnd();
            }

            Aes aesObj = CreateAESEncryptionObject();
            // An empty inKey keeps the default key, because ImportKey ignores empty input; a null
            // inKey throws.
            aesObj.ImportKey(inKey);
            return aesObj.Decrypt(fileContent);
        }
    }
}
