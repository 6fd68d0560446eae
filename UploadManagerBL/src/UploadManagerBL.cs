/*
 * Reads a local text file, stores each character as four bytes, gzips the result and posts it as
 * the single file part of a multipart/form-data request. The upload returns true only when the
 * server's XML reply has a RESPONSE element whose STATUSCODE attribute parses to 1. The
 * compression helper feeds the upload method, and both use a shared en-US culture for formatting
 * and parsing. A separate method asks the Windows wininet library whether the machine reports an
 * internet connection.
 */
namespace UploadManagerBL
{
    using System;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using MiteVel.Utilities;
    using MiteVel.Utilities.KeyUtilities;
    using WelbeLio.APIs;
    using MiteVel.Utilities.VCUtilities.Password;

    /// <summary>
    /// The shared creation policy makes MEF give every importer of IUploadManager the same
    /// instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IUploadManager))]
    public class UploadManagerBL: IUploadManager
    {
        /// <summary>
        /// Returns false when the file is missing, prePendName is null, urlServerPath is null or
        /// empty, or any step throws, since the catch turns every exception into false. prePendName
        /// becomes the filename of the form part, and the field name is always fname.
        /// </summary>
        public bool UploadToServer(string userAgent, string prePendName, string localFilePath, string urlServerPath)
        {
            bool uploadSuccess = false;

            if(File.Exists(localFilePath))
            {
                try
                {
                    byte[] uploadFileBytes = ZipStringToArray(File.ReadAllText(localFilePath));

                    if(null != prePendName && null != uploadFileBytes)
                    {
                        string newLine            = "\r\n";
                        // The boundary is "+++++" followed by the current tick count in lowercase
                        // hex, so it differs from call to call.
                        string boundary           = "+++++" + (DateTime.Now.Ticks.ToString("x", _culture));
                        // The leading CRLF lets this one array open the body, and the part headers
                        // follow the boundary line directly.
                        byte[] boundaryBytes      = Encoding.ASCII.GetBytes(newLine + "--" + boundary + newLine);
                        string formdataTemplate   = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"" + newLine + "Content-Type: application/x-zip-compressed" + newLine + newLine;
                        string formitem           = string.Format(_culture, formdataTemplate, "fname", prePendName);
                        byte[] formitembytes      = Encoding.UTF8.GetBytes(formitem);
                        // The closing delimiter adds "--" after the boundary, which marks the last
                        // part in multipart framing.
                        byte[] endbytes           = Encoding.ASCII.GetBytes(newLine + "--" + boundary + "--" + newLine);

                        if(!String.IsNullOrEmpty(urlServerPath))
                        {
                            HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(urlServerPath);
                            httpWebRequest.Method        = "POST";
                            httpWebRequest.UserAgent     = userAgent;
                            httpWebRequest.KeepAlive     = true;
                            httpWebRequest.Credentials   = new NetworkCredential("UPLOAD_USER_PLACEHOLDER", PasswordManager.GetNetworkPassword());
                            httpWebRequest.ContentType   = "multipart/form-data; boundary=" + boundary;

                            using(MemoryStream memStream = new MemoryStream())
                            {
                                memStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                                memStream.Write(formitembytes, 0, formitembytes.Length);
                                memStream.Write(uploadFileBytes, 0, uploadFileBytes.Length);
                                memStream.Write(endbytes, 0, endbytes.Length);

                                // ContentLength has to be set here because it cannot be changed
                                // once the request stream has been obtained.
                                httpWebRequest.ContentLength = memStream.Length;

                                using(Stream requestStream = httpWebRequest.GetRequestStream())
                                {
                                    // Rewinds the stream so the copy starts at the first byte
                                    // written above.
                                    memStream.Position = 0;
                                    byte[] tempBuffer = new byte[memStream.Length];
                                    memStream.Read(tempBuffer, 0, tempBuffer.Length);
                                    requestStream.Write(tempBuffer, 0, tempBuffer.Length);
                                }
                            }

                            string resultContent = null;
                            using(WebResponse webResponse = httpWebRequest.GetResponse())
                            {
                                using(Stream stream = webResponse.GetResponseStream())
                                using(StreamReader reader = new StreamReader(stream))
                                {
                                    resultContent = reader.ReadToEnd();
                                }
                            }

                            if(null != resultContent)
                            {
                                XMLWrapper wrapper = new XMLWrapper();
                                wrapper.LoadXml(resultContent);
                                wrapper.FindChild2("RESPONSE");

                                // byte.Parse throws on a missing value, a non-numeric value or one
                                // above 255, and the catch turns that into false. Any code other
                                // than 1 also yields false.
                                uploadSuccess = (byte.Parse(wrapper.GetAttrValue("STATUSCODE"), _culture) == 1);
                            }
                        }
                    }
                }
                catch
                {
                    uploadSuccess = false;
                }
            }

            return uploadSuccess;
        }

        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// The connection-description flags returned through Desc are dropped, and only the
        /// function's boolean result is reported.
        /// </summary>
        public bool IsInternetConnected()
        {
            int Desc = 0;
            return InternetGetConnectedState(out Desc, 0);
        }

        public bool IsOnAPayConnection()
        {
            bool isonline = false;

            return isonline;
        }

        /// <summary>
        /// Each UTF-16 char is written as a four-byte Int32 through BitConverter, in the machine's
        /// byte order. For example, 'A' (65) becomes 65,0,0,0 on little-endian hardware, so a
        /// 10-character string gives 40 bytes before compression.
        /// </summary>
        private byte[] ZipStringToArray(string value)
        {
            byte[] byteArray = new byte[value.Length * 4];
            int current      = 0;

            foreach (char chr in value.ToCharArray())
            {
                byte[] bytes = BitConverter.GetBytes(Convert.ToInt32(chr));

                byteArray[current++] = bytes[0];
                byteArray[current++] = bytes[1];
                byteArray[current++] = bytes[2];
                byteArray[current++] = bytes[3];
            }

            byte[] zipedByteArray = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Passing leaveOpen true keeps memoryStream usable after the GZipStream is
                // disposed. Disposing the GZipStream flushes the final compressed block, so
                // ToArray must come after this using block.
                using (GZipStream zipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
                {
                    zipStream.Write(byteArray, 0, byteArray.Length);
                }
                zipedByteArray = memoryStream.ToArray();
                return zipedByteArray;
            }
        }
        /// <summary>
        /// The fixed en-US culture makes boundary formatting and STATUSCODE parsing independent of
        /// the machine's regional settings.
        /// </summary>
        private CultureInfo _culture = new CultureInfo("en-US");
    }
}
