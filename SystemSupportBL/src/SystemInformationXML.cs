/*
 * Writes a SystemInfomation record to an XML file under the program data folder, through one
 * XMLWrapper field that is reset, filled and saved on each call. SaveSystemInformationFile makes
 * sure the folders exist and tries to load the existing file, deleting it if the load fails. It
 * then always reinitialises the root and adds three sections with their values before saving.
 * Errors inside the helpers are swallowed, so a partly filled document can still be written.
 */
using System.Text;
using System.IO;
using WelbeLio.APIs;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.Logger;

namespace SystemSupportBL
{
    public class SystemInformationXML
    {
        #region Private member

        /// <summary>
        /// Reassigned by CreateChilds as it steps between sections and replaced after a successful
        /// save, so each save starts from InitSystemInformationFile.
        /// </summary>
        private XMLWrapper _xmlSys = new XMLWrapper();

        #endregion Private member

        #region Private method

        /// <summary>
        /// Initial create system information file for Diagnose tool
        /// </summary>
        private bool InitSystemInformationFile()
        {
            bool isSuccessful = false;

            try
            {
                _xmlSys.Clear();
                _xmlSys.Tag = Constants.SYSTEM_TNFORMATION;
                _xmlSys.Encoding = "utf-8";
                _xmlSys.FirstChild2();
                isSuccessful = true;

            }
            catch
            {
                // Do nothing
            }

            return isSuccessful;
        }

        /// <summary>
        /// Create child
        /// </summary>
        /// <param name="information"></param>
        private void CreateChilds(SystemInfomation information)
        {
            try
            {
                // The three section tags are added first. Each is then found and filled in the
                // same order, moving on with NextSibling, so the order of these lines and of the
                // blocks below must match.
                _xmlSys.NewChildToFirst(Constants.HARDWARE_CONFIGURATION, string.Empty);
                _xmlSys.NewChild(Constants.PRODUCTINFORMATION, string.Empty);
                _xmlSys.NewChild(Constants.VC_INFORMATION, string.Empty);

                _xmlSys.FindChild2(Constants.HARDWARE_CONFIGURATION);
                // A null record throws on this first property read, and the catch leaves only the
                // section tags; any later failure keeps whatever was added before it.
                _xmlSys.NewChildToFirst(Constants.CPU, information.CPU);
                _xmlSys.NewChild(Constants.CPU_CLOCK_FREQUENCY, information.CPUClockFrequency);
                _xmlSys.NewChild(Constants.SYSTEM_MEMORY, information.SystemMemory);
                _xmlSys.NewChild(Constants.CACHE_MEMORY, information.CacheMemory);

                _xmlSys = _xmlSys.NextSibling();
                _xmlSys.FindChild2(Constants.PRODUCTINFORMATION);
                _xmlSys.NewChildToFirst(Constants.MANU_FACTURER, information.Manufacturer);
                _xmlSys.NewChild(Constants.MODEL_NAME, information.ModelName);
                _xmlSys.NewChild(Constants.SERVICE_TAG_NUMBER, information.ServiceTagNumber);
                _xmlSys.NewChild(Constants.SERIAL_NUMBER, information.SerialNumber);
                _xmlSys.NewChild(Constants.BIOS_VERSION, information.BIOSVersion);
                _xmlSys.NewChild(Constants.OS_VERSION, information.OSVersion);
                _xmlSys.NewChild(Constants.ME_VERSION, information.MEVersion);
                _xmlSys.NewChild(Constants.SYSTEM_TYPE, information.SystemType);

                _xmlSys = _xmlSys.NextSibling();
                _xmlSys.FindChild2(Constants.VC_INFORMATION);
                _xmlSys.NewChild(Constants.VERSION_VC, information.VersionVC);
            }
            catch
            { }
        }

        #endregion Private method

        #region Public method

        /// <summary>
        ///  Save system information to file xml
        /// </summary>
        public bool SaveSystemInformationFile(SystemInfomation information)
        {
            bool result = false;

            // Create system information folder if nessesary.
            string dir = VCPathManager.VCProgramDataPath + Constants.VC_LOCALSITE_PATH;
            string path = VCPathManager.VCProgramDataPath + Constants.VC_INFORMATION_PATH;
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch { }

            string pathFileXML = path + Constants.SYSTEM_INFO_XML;
            // A file that exists but fails to load is deleted and a fresh wrapper is made. The
            // second load's result is not checked, and the initialisation below runs either way.
            if (!_xmlSys.LoadXmlFile(pathFileXML))
            {
                if(File.Exists(pathFileXML))
                {
                    try
                    {
                        File.Delete(pathFileXML);
                        _xmlSys = new XMLWrapper();
                    }
                    catch { }
                }
                InitSystemInformationFile();
                _xmlSys.LoadXmlFile(pathFileXML);
            }

            InitSystemInformationFile();
            CreateChilds(information);

            if (_xmlSys.SaveXml(pathFileXML))
            {
                result = true;
                // A new wrapper replaces the one CreateChilds moved along the sections, so the
                // next call starts fresh; after a failed save the old one is kept.
                _xmlSys = new XMLWrapper();
            }
            return result;
        }

        #endregion Public method
    }
}
