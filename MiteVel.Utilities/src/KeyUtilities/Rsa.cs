using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// RSA decryption of downloaded data files with the key pair kept in the machine key
    /// container of the suite. The file holds base64 text of RSA blocks (PKCS#1 v1.5), one after
    /// another; the plain text is UTF-8.
    /// </summary>
    public class Rsa
    {
        public const string KeyContainerName = "MiteVel";

        public static bool DecryptFileToString(string inFilename, out string outFileContent)
        {
            CspParameters parameters = new CspParameters
            {
                KeyContainerName = KeyContainerName,
                Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey
            };
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parameters))
            {
                byte[] cipher = Convert.FromBase64String(File.ReadAllText(inFilename).Trim());
                int blockSize = rsa.KeySize / 8;
                List<byte> plain = new List<byte>();
                for (int offset = 0; offset < cipher.Length; offset += blockSize)
                {
                    byte[] block = new byte[Math.Min(blockSize, cipher.Length - offset)];
                    Buffer.BlockCopy(cipher, offset, block, 0, block.Length);
                    plain.AddRange(rsa.Decrypt(block, false));
                }
                outFileContent = Encoding.UTF8.GetString(plain.ToArray());
            }
            return true;
        }
    }
}
