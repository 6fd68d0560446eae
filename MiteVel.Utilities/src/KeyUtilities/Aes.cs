using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// This class implements AES Encrypt and Decrypt shared with PELVOVAN Care
    /// </summary>
    public class Aes
    {
        AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
        /// <summary>
        /// Encrypt and Decrypt overwrite encryptKey with its padded or truncated form, so the
        /// adjusted key carries over to later calls on the same instance.
        /// </summary>
        string encryptKey = "";
        string encryptVector = "";

        /// <summary>
        /// Destructor
        /// </summary>
        ~Aes()
        {
            if (aes != null)
                aes.Dispose();
        }

        //=========================================================================
        // Sub ImportKey(Key)
        //This procedure imports the key contained in Key which must be
        // a non-empty string containing the key data to import.
        //=========================================================================
        public void ImportKey(string keyImport)
        {
            // An empty key is ignored and the previous key stays in place; a null key throws
            // NullReferenceException on Length.
            if (keyImport.Length > 0)
                encryptKey = keyImport;
        }

        //=========================================================================
        // Encrypt(Text)
        //This function encrypts the string Text using the current key to create
        // a Base64 encoded encrypted string.
        //=========================================================================
        public string Encrypt(string str)
        {
            // The vector is rebuilt from empty on every call, so it always becomes 16 '0'
            // characters. Decrypt builds it the same way, and the two must stay identical or
            // existing ciphertext will not decrypt.
            encryptVector = "";

            //butilize a bit stuffing scheme for checking the length of the AES key. The size of the AES
            //key should be matched for valid key size values
            int iValueToCheck = encryptKey.Length * 8;

            //check the value is not the valid value for the AES key, fill with 0's to pad the length
            if (aes.ValidKeySize(iValueToCheck) != true)
            {
                // Any illegal length is forced to the largest legal size, 256 bits or 32
                // characters. For example, a 20-character key (160 bits) is padded with '0' to 32
                // characters, and a 40-character key is cut to its first 32. Keys of 16, 24 or 32
                // characters pass unchanged.
                iValueToCheck = Convert.ToInt32(aes.LegalKeySizes[0].MaxSize);
                if (iValueToCheck / 8 > encryptKey.Length)
                {
                    encryptKey = encryptKey.PadRight(iValueToCheck / 8, '0');
                }
                else
                {
                    encryptKey = encryptKey.Substring(0, (iValueToCheck / 8));
                }
            }

            // BlockSize is 128 bits, so the vector is 16 characters, which is 16 bytes once
            // ASCII-encoded.
            if (aes.BlockSize / 8 > encryptVector.Length)
            {
                encryptVector = encryptVector.PadRight((aes.BlockSize / 8), '0');
            }
            else
            {
                encryptVector = encryptVector.Substring(0, (aes.BlockSize / 8));
            }


            // ASCII gives one byte per character, which the length checks above rely on;
            // characters outside ASCII become '?' and so change the key.
            byte[] byteKey = Encoding.ASCII.GetBytes(encryptKey);
            // Plain text is encoded as UTF-16 little-endian, and Decrypt decodes with the same
            // encoding, so both must change together.
            byte[] byteText = Encoding.Unicode.GetBytes(str);
            byte[] byteVector = Encoding.ASCII.GetBytes(encryptVector);

            MemoryStream memStr = new MemoryStream();
            CryptoStream cs = new CryptoStream(memStr, aes.CreateEncryptor(byteKey, byteVector), CryptoStreamMode.Write);
            cs.Write(byteText, 0, byteText.Length);
            // FlushFinalBlock writes the last padded block; ToArray before it would miss that
            // block.
            cs.FlushFinalBlock();

            return Convert.ToBase64String(memStr.ToArray());
        }

        //=========================================================================
        // Decrypt(Text)
        //This function decrypts the string Text using the current key to create
        // a decrypted string from an AES encrypted string.
        //=========================================================================
        public string Decrypt(string str)
        {
            // This must produce the same key and vector as Encrypt, so the steps below mirror it
            // exactly.
            encryptVector = "";

            //butilize a bit stuffing scheme for checking the length of the AES key. The size of the AES
            //key should be matched for valid key size values
            int iValueToCheck = encryptKey.Length * 8;


            //check the value is not the valid value for the AES key, fill with 0's to pad the length
            if (aes.ValidKeySize(iValueToCheck) != true)
            {
                iValueToCheck = Convert.ToInt32(aes.LegalKeySizes[0].MaxSize);
                if (iValueToCheck / 8 > encryptKey.Length)
                {
                    encryptKey = encryptKey.PadRight(iValueToCheck / 8, '0');
                }
                else
                {
                    encryptKey = encryptKey.Substring(0, (iValueToCheck / 8));
                }
            }

            if (aes.BlockSize / 8 > encryptVector.Length)
            {
                encryptVector = encryptVector.PadRight((aes.BlockSize / 8), '0');
            }
            else
            {
                encryptVector = encryptVector.Substring(0, (aes.BlockSize / 8));
            }

            byte[] byteKey = Encoding.ASCII.GetBytes(encryptKey);
            // Input that is not valid Base64 throws FormatException here.
            byte[] byteText = Convert.FromBase64String(str);
            byte[] byteVector = Encoding.ASCII.GetBytes(encryptVector);

            // The extra 256 bytes only set the starting capacity; the stream grows as needed.
            MemoryStream memStr = new MemoryStream((byteText.Length + 256));
            CryptoStream cs = new CryptoStream(memStr, aes.CreateDecryptor(byteKey, byteVector), CryptoStreamMode.Write);
            cs.Write(byteText, 0, byteText.Length);
            // A wrong key or damaged ciphertext normally fails here with CryptographicException
            // when the padding is checked.
            cs.FlushFinalBlock();


            // This decodes as UTF-16 to match Encrypt; data encrypted from another text encoding
            // would come back garbled.
            return Encoding.Unicode.GetString(memStr.ToArray());
        }

        /// <summary>
        /// create predefined AES encryption object
        /// </summary>
        /// <returns>Aes object</returns>
        public static Aes CreateAESEncryptionObject()
        {
            // Builds the fixed shared key used by every file and string helper below. Changing the
            // seeds, loop count, insert position or casing makes previously encrypted data
            // unreadable.
            Aes aesObj = new Aes();
            string strKey = "";
            byte byOne = 8;
            byte i;

            //AES key produce rule
            for (i = 0; i < 8; i++)
            {
                // The byte cast wraps the sum modulo 256. Each pass appends two bytes as two
                // lowercase hex digits each, so eight passes give 16 characters.
                byOne = (byte)((byOne + (2 * i)));
                strKey += string.Format("{0:x2}", byOne);
                byOne = (byte)((byOne - (2 * i + 1)));
                strKey += string.Format("{0:x2}", byOne);
            }

            string strPelvovanKey = "";
            //24 is the specified number in confirm with PELVOVAN Care
            byOne = 24;
            for (i = 0; i < 8; i++)
            {
                byOne = (byte)((byOne + (2 * i)));
                strPelvovanKey += string.Format("{0:x2}", byOne);
                byOne = (byte)((byOne - (2 * i + 1)));
                strPelvovanKey += string.Format("{0:x2}", byOne);
            }

            // The first sequence goes into the middle of the second, giving 8 + 16 + 8 = 32
            // characters. That is 256 bits, so Encrypt needs no padding.
            strPelvovanKey = strPelvovanKey.Insert(strPelvovanKey.Length / 2, strKey);
            // The x2 format gives lowercase hex, so upper-casing changes the ASCII key bytes; the
            // uppercase form is the key actually used.
            aesObj.ImportKey(strPelvovanKey.ToUpperInvariant());

            return aesObj;
        }

        /// <summary>
        /// AES encrypting from inFilename file and save encrypted file to outFilename
        /// </summary>
        /// <param name="inFilename">the file will be encryped</param>
        /// <param name="outFilename">the encrypted file will be saved</param>
        /// <returns>true:success false:fail</returns>
        public static bool EncryptFile(string inFilename, string outFilename)
        {
            bool bResult = false;

            if (string.IsNullOrEmpty(inFilename) || string.IsNullOrEmpty(outFilename))
            {
                return bResult;
            }

            string strReadtoEnd = string.Empty;
            try
            {
                // File.OpenText reads as UTF-8 and honours a byte order mark if present.
                using (StreamReader srInput = File.OpenText(inFilename))
                {
                    strReadtoEnd = srInput.ReadToEnd();
                }
                Aes aesObj = CreateAESEncryptionObject();
                string strEcrypted = aesObj.Encrypt(strReadtoEnd);

                // This overwrites outFilename, writing the Base64 text with the StreamWriter
                // default UTF-8 encoding.
                using (StreamWriter sw = new StreamWriter(outFilename))
                {
                    sw.Write(strEcrypted);
                };

                bResult = true;
            }
            catch
            {
                // Any read, encryption or write error is reported only as false.
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// AES decrypting data file from inFilename and save decrypted file to outFilename
        /// </summary>
        /// <param name="inFilename">the file with encrypted data</param>
        /// <param name="outFilename">the file with decrypted data</param>
        /// <returns>true:decrypt ok</returns>
        public static bool DecryptFile(string inFilename, string outFilename)
        {
            bool bResult = false;

            if (string.IsNullOrEmpty(inFilename) || string.IsNullOrEmpty(outFilename))
            {
                return bResult;
            }

            string strReadtoEnd = string.Empty;
            // Nothing here is caught, so read, Base64 and decryption errors reach the caller;
            // false is returned only for an empty path.
            using (StreamReader srInput = File.OpenText(inFilename))
            {
                strReadtoEnd = srInput.ReadToEnd();
            }
            Aes aesObj = CreateAESEncryptionObject();
            string strOutFile = aesObj.Decrypt(strReadtoEnd);

            using (StreamWriter sw = new StreamWriter(outFilename))
            {
                sw.Write(strOutFile);
            };

            return true;
        }

        /// <summary>
        /// AES decrypting data file from inFilename and save decrypted file to MemoryStream DecryptStream
        /// </summary>
        /// <param name="inFilename">the file with encrypted data</param>
        /// <param name="DecryptStream">the stream receiving the decrypted data</param>
        /// <returns>true:decrypt ok</returns>
        public static bool DecryptFile(string inFilename, ref MemoryStream DecryptStream)
        {
            bool bResult = false;

            if (string.IsNullOrEmpty(inFilename))
            {
                return bResult;
            }

            string strReadtoEnd = string.Empty;
            using (StreamReader srInput = File.OpenText(inFilename))
            {
                strReadtoEnd = srInput.ReadToEnd();
            }
            Aes aesObj = CreateAESEncryptionObject();
            string strOutFile = aesObj.Decrypt(strReadtoEnd);

            try
            {
                // Encoding.Default depends on the platform: the ANSI code page on .NET Framework,
                // UTF-8 on .NET Core. Characters it cannot represent are replaced, so these bytes
                // may differ from the original file.
                byte[] arry = System.Text.Encoding.Default.GetBytes(strOutFile);
                // The bytes are written at the stream's current position, after any data already
                // before it.
                DecryptStream.Write(arry, 0, arry.Length);
                // Rewinds so the caller can read the decrypted bytes from the start.
                DecryptStream.Position = 0;
            }
            catch
            {
                ;//eat
            }

            return true;
        }

        /// <summary>
        /// AES decrypting the string read from inFilename and return it as string
        /// </summary>
        /// <param name="inFilename">the encrypted file</param>
        /// <returns>return the file string read from inFilename and decrypted.</returns>
        public static string GetDecryptedContent(string inFilename)
        {
            if (string.IsNullOrEmpty(inFilename))
            {
                return string.Empty;
            }

            string strReadtoEnd = string.Empty;

            // Read, Base64 and decryption errors propagate to the caller.
            using (StreamReader srInput = File.OpenText(inFilename))
            {
                strReadtoEnd = srInput.ReadToEnd();
            }

            Aes aesObj = CreateAESEncryptionObject();
            return aesObj.Decrypt(strReadtoEnd);
        }

        /// <summary>
        /// Used for UMS module.
        /// AES decrypting the string read from inFilename and return it as string. Import key for decrypt.
        /// </summary>
        /// <param name="inFilename">the encrypted file</param>
        /// <param name="inKey">the key for decrypt</param>
        /// <returns>return the file string read from inFilename and decrypted.</returns>
        public static string GetDecryptedContent(string inFilename, string inKey)
        {
            if (string.IsNullOrEmpty(inFilename))
            {
                return string.Empty;
            }

            string strReadtoEnd = string.Empty;

            using (StreamReader srInput = File.OpenText(inFilename))
            {
                strReadtoEnd = srInput.ReadToEnd();
            }

            Aes aesObj = CreateAESEncryptionObject();
            // ImportKey ignores an empty inKey, so decryption then uses the built-in key.
            // Otherwise inKey is used, padded or cut to 32 characters unless its length is already
            // legal. A null inKey throws.
            aesObj.ImportKey(inKey);
            return aesObj.Decrypt(strReadtoEnd);
        }

        /// <summary>
        /// Aes decrypt string cipherText and output in string outValue
        /// </summary>
        /// <param name="cipherText">the string to be decrypted</param>
        /// <param name="outValue">the string to be outputed</param>
        /// <returns>true:success, false:error, more info please look at return outValue's content</returns>
        public static bool DecryptString(string cipherText, ref string outValue)
        {
            bool bResult = false;

            try
            {
                Aes aesObj = CreateAESEncryptionObject();
                // If decryption throws, outValue keeps the value it had on entry.
                outValue = aesObj.Decrypt(cipherText);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Aes encrypt string cipherText and output in string outValue
        /// </summary>
        /// <param name="cipherText">the string to be encrypted</param>
        /// <param name="outValue">the string to be outputed</param>
        /// <returns>true:success, false:error, more info please look at return outValue's content</returns>
        public static bool EncryptString(string cipherText, ref string outValue)
        {
            bool bResult = false;

            try
            {
                Aes aesObj = CreateAESEncryptionObject();
                outValue = aesObj.Encrypt(cipherText);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// AES encrypting from inFilename file and save encrypted file to outFilename
        /// </summary>
        /// <param name="inFilename">the file will be encryped</param>
        /// <param name="outFilename">the encrypted file will be saved</param>
        /// <param name="encoding">the encoding type for opening the file</param>
        /// <returns>true:success false:fail</returns>
        public static bool EncryptFile(string inFilename, string outFilename, Encoding encoding)
        {
            bool bResult = false;

            if (string.IsNullOrEmpty(inFilename) || string.IsNullOrEmpty(outFilename))
            {
                return bResult;
            }

            string strReadtoEnd = string.Empty;
            try
            {
                using (StreamReader srInput = new StreamReader(inFilename, encoding))
                {
                    strReadtoEnd = srInput.ReadToEnd();
                }
                Aes aesObj = CreateAESEncryptionObject();
                string strEcrypted = aesObj.Encrypt(strReadtoEnd);

                // FileMode.Create truncates an existing file, and FileShare.ReadWrite lets other
                // handles open it while it is written. The Base64 text is written in the given
                // encoding, which may add a byte order mark.
                using (FileStream fsOut = new FileStream(outFilename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter sw = new StreamWriter(fsOut, encoding))
                {
                    sw.Write(strEcrypted);
                }

                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// AES decrypting data file from inFilename and save decrypted file to outFilename
        /// </summary>
        /// <param name="inFilename">the file with encrypted data</param>
        /// <param name="outFilename">the file with decrypted data</param>
        /// <param name="encoding">the encoding type for opening the file</param>
        /// <returns>true:decrypt ok</returns>
        public static bool DecryptFile(string inFilename, string outFilename, Encoding encoding)
        {
            bool bResult = false;

            if (string.IsNullOrEmpty(inFilename) || string.IsNullOrEmpty(outFilename))
            {
                return bResult;
            }

            string strReadtoEnd = string.Empty;
            try
            {
                using (StreamReader srInput = new StreamReader(inFilename, encoding))
                {
                    strReadtoEnd = srInput.ReadToEnd();
                }
                Aes aesObj = CreateAESEncryptionObject();
                string strOutFile = aesObj.Decrypt(strReadtoEnd);

                // The decrypted text is written in the given encoding, which decides how its
                // non-ASCII characters are stored.
                using (FileStream fsOut = new FileStream(outFilename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter sw = new StreamWriter(fsOut, encoding))
                {
                    sw.Write(strOutFile);
                };


                bResult = true;
            }
            catch
            {
                bResult = false;
            }


            return bResult;
        }

        /// <summary>
        /// AES decrypting file and store the file content in a string
        /// </summary>
        /// <param name="inFilename">the file with encrypted data</param>
        /// <param name="outFileContent">the file with decrypted data's content</param>
        /// <param name="encoding">the encoding type for opening the file</param>
        /// <returns>true:decrypt ok</returns>
        public static bool DecryptFileToString(string inFilename, ref string outFileContent, Encoding encoding)
        {
            bool bResult = false;

            if (string.IsNullOrEmpty(inFilename))
            {
                return bResult;
            }

            string strReadtoEnd = string.Empty;

            try
            {
                using (StreamReader srInput = new StreamReader(inFilename, encoding))
                {
                    strReadtoEnd = srInput.ReadToEnd();
                }
                Aes aesObj = CreateAESEncryptionObject();
                // If anything throws, outFileContent keeps the value it had on entry.
                outFileContent = aesObj.Decrypt(strReadtoEnd);
                bResult = true;

            }
            catch
            {
                bResult = false;
            }


            return bResult;
        }

        /// <summary>
        /// encrypt OCA data file from inFileName and save encrypted file to outFileName
        /// </summary>
        /// <param name="inFileName">the file with OCA data</param>
        /// <param name="outFileName">path of file to save encrypted OCA data</param>
        /// <returns>true:success false:fail</returns>
        public static bool EncryptOCAFile(string inFileName, string outFileName)
        {
            bool bResult = false;

            if (string.IsNullOrEmpty(inFileName) || string.IsNullOrEmpty(outFileName))
            {
                return bResult;
            }

            string strReadtoEnd = string.Empty;
            try
            {
                // The reading encoding comes from the file's byte order mark. An empty file makes
                // detection throw, which is caught below and returned as false.
                Encoding encoding = GetFileEncodeType(inFileName);
                using (StreamReader srInput = new StreamReader(inFileName, encoding))
                {
                    strReadtoEnd = srInput.ReadToEnd();
                }
                Aes aesObj = CreateAESEncryptionObject();
                string strEcrypted = aesObj.Encrypt(strReadtoEnd);

                using (FileStream fsOut = new FileStream(outFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter sw = new StreamWriter(fsOut, Encoding.UTF8))
                {
                    sw.Write(strEcrypted);
                }

                bResult = true;
            }
            catch (Exception)
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// for OCA file
        /// </summary>
        /// <param name="filename">the file whose byte order mark is checked</param>
        /// <returns>the encoding detected from the file's first bytes</returns>
        private static Encoding GetFileEncodeType(string filename)
        {
            using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
            {
                // An empty file yields an empty array and buffer[0] throws. A one-byte file whose
                // byte is 0xEF or above throws on buffer[1].
                byte[] buffer = br.ReadBytes(2);
                // All three recognised marks start with 0xEF or above, so lower first bytes go
                // straight to Default. Only two bytes are compared, so a UTF-32 little-endian mark
                // (FF FE 00 00) is also reported as Unicode.
                if (buffer[0] >= 0xEF)
                {
                    if (buffer[0] == 0xEF && buffer[1] == 0xBB)
                        return System.Text.Encoding.UTF8;
                    else if (buffer[0] == 0xFE && buffer[1] == 0xFF)
                        return System.Text.Encoding.BigEndianUnicode;
                    else if (buffer[0] == 0xFF && buffer[1] == 0xFE)
                        return System.Text.Encoding.Unicode;
                    else
                        return System.Text.Encoding.Default;
                }
                else
                    return System.Text.Encoding.Default;
            }
        }
    }
}
