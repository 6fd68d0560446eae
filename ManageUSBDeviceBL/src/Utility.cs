/*
 * Keeps two AES-encrypted XML files of seen USB devices under the program data folder and reports
 * the main one to metrics. The main file holds a Timestamp and a USBDevices list. IsAfterSomeTime
 * creates it when absent and reports whether the timestamp is over 7 days old.
 * SendUSBInfoToMetrics logs every stored entry, then recreates the file empty with a fresh
 * timestamp, and SaveUsbDeviceList appends devices not yet stored. The second file holds only the
 * devices passed to SaveXperiaUsbDeviceList. All file access in the public methods runs under one
 * static lock, and each file's entries are cached in memory after the first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities;
using WelbeLio.Logger;
using WelbeLio.App;
using WelbeLio.Metrics;
using WelbeLio.APIs;
using System.IO;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.Utilities;

namespace ManageUSBDeviceBL
{
    /// <summary>
    /// One device, read either from WMI or from a stored entry. Both save methods treat two entries
    /// as the same when Type, Manufacturer and Name are equal, ignoring DeviceID.
    /// </summary>
    public struct DeviceEntityInfo
    {
        public String DeviceID;
        public String Name;
        public String Manufacturer;
        public String Type;
    }

    class Utility
    {
        const string USBDEVICELISTNAME = "USBDeviceInfoList.xml";
        const string XPERIA_USBDEVICELISTNAME = "XperiaUSBDeviceInfoList.xml";

        /// <summary>
        /// Both paths are fixed when the instance is created, from the program data folder and the
        /// file names above.
        /// </summary>
        string _deviceListPathName = Path.Combine(VCPathManager.VCProgramDataPath, USBDEVICELISTNAME);
        string _deviceXperiaListPathName = Path.Combine(VCPathManager.VCProgramDataPath, XPERIA_USBDEVICELISTNAME);
        /// <summary>
        /// Static, so every Utility instance serializes on it. The public methods hold it around
        /// all reads and writes, and the private file helpers are only called while it is held.
        /// </summary>
        static object _fileLocker = new object();

        /// <summary>
        /// Cache of the main file's USBDevices entries. Null means SaveUsbDeviceList rebuilds it
        /// from the file on its next call; SendUSBInfoToMetrics sets it to null after emptying the
        /// file.
        /// </summary>
        public List<DeviceEntityInfo> DeviceInfoInXMLList
        {
            get;
            set;
        }

        /// <summary>
        /// Cache of the second file's entries. It is built on the first SaveXperiaUsbDeviceList
        /// call that loads the file, then only appended to.
        /// </summary>
        public List<DeviceEntityInfo> DeviceXperiaInfoInXMLList
        {
            get;
            set;
        }
        /// <summary>
        /// Returns true when the main file loads and its Timestamp is more than 7 days old or
        /// cannot be parsed. A missing or unreadable file is recreated with the current time and
        /// gives false. A timestamp in the future is reset to now and saved, also giving false.
        /// Example: stored 10 days ago gives true, 3 days ago gives false. Exceptions are logged
        /// and give false.
        /// </summary>
        public bool IsAfterSomeTime()
        {
            bool bIsHalfYearsle = false;
            XMLWrapper xml = null;
            try
            {
                lock (_fileLocker)
                {   if (File.Exists(_deviceListPathName))
                    {
                        xml = new XMLWrapper();
                        // LoadFile may already have deleted the file when its XML did not parse;
                        // File.Delete does not throw for a missing file, so the file is simply
                        // recreated.
                        if (!LoadFile(xml, _deviceListPathName) || null == xml)
                        {
                            File.Delete(_deviceListPathName);
                            CreatDeviceInfoFile();
                        }
                        else
                        {
                            // Reads child 0, which CreatDeviceInfoFile always writes as Timestamp;
                            // the update below finds the same node by name.
                            string strDateTime = xml.GetChild(0).GetAttrValue("value");
                            DateTime previousTime = DateTime.UtcNow;
                            // On a parse failure TryParse overwrites previousTime with
                            // DateTime.MinValue, not the UtcNow set above, so an unreadable
                            // timestamp counts as expired.
                            DateTime.TryParse(strDateTime, out previousTime);
                            // Without this reset, a timestamp ahead of the clock would keep the
                            // 7-day test false until the clock passed it by 7 days.
                            if (previousTime > DateTime.UtcNow)
                            {
                                xml.FindChild("Timestamp").UpdateAttribute(
                                    "value", DateTime.UtcNow.ToUniversalTime().ToString());
                                SaveFile(xml, _deviceListPathName);
                            }
                            else if (previousTime.AddDays(7) < DateTime.UtcNow)
                            {
                                bIsHalfYearsle = true;
                            }
                        }
                    }
                    else
                    {
                        CreatDeviceInfoFile();
                    }
                }
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to judge usb info file time: " + e.Message, Category.Debug, Priority.Medium);
            }
            
            return bIsHalfYearsle;
        }

        /// <summary>
        /// Writes a fresh main file: root USBDevicesInfo, then a Timestamp child whose value is the
        /// current UTC time in the current culture's date format, then an empty USBDevices child.
        /// The child order matters, because IsAfterSomeTime reads the timestamp as child 0. A
        /// failed save is only logged, by SaveFile.
        /// </summary>
        private void CreatDeviceInfoFile()
        {
            try
            {
                XMLWrapper xmlWrapper = new XMLWrapper();
                xmlWrapper.Encoding = "utf-8";
                xmlWrapper.Standalone = true;
                xmlWrapper.Tag = "USBDevicesInfo";
                XMLWrapper timeStamp = xmlWrapper.NewChild("Timestamp", string.Empty);
                timeStamp.AddAttribute("value",DateTime.UtcNow.ToUniversalTime().ToString());
                xmlWrapper.NewChild("USBDevices", string.Empty);
                SaveFile(xmlWrapper, _deviceListPathName);
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to create usb info file: " + e.Message, Category.Debug, Priority.Medium);
            }
        }

        /// <summary>
        /// Writes an empty second file: a USBXperiaDevicesInfo root with no children. Devices are
        /// later added directly under the root, and this file has no timestamp.
        /// </summary>
        private void CreatXperiaDeviceInfoFile()
        {
            try
            {
                XMLWrapper xmlWrapper = new XMLWrapper();
                xmlWrapper.Encoding = "utf-8";
                xmlWrapper.Standalone = true;
                xmlWrapper.Tag = "USBXperiaDevicesInfo";
                SaveFile(xmlWrapper, _deviceXperiaListPathName);
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to create usb Xperia info file: " + e.Message, Category.Debug, Priority.Medium);
            }
        }

        /// <summary>
        /// Serializes the XML, encrypts the text with the Aes helper, and overwrites the whole
        /// file. Returns true only when the write completes; an exception during encryption or
        /// writing is logged and gives false.
        /// </summary>
        private bool SaveFile(XMLWrapper xmlFile, string fileName)
        {
            bool saveResult = false;

            var aes = Aes.CreateAESEncryptionObject();
            try
            {
                File.WriteAllText(fileName, aes.Encrypt(xmlFile.SaveXmlToString()));
                saveResult = true;
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to save file: " + e.Message, Category.Debug, Priority.Medium);
            }
            
            return saveResult;
        }

        /// <summary>
        /// Reverses SaveFile: reads, decrypts and parses into xmlFile, returning true only when
        /// parsing succeeds. A file that decrypts but does not parse is deleted. A read or decrypt
        /// exception returns false and leaves the file in place.
        /// </summary>
        private bool LoadFile(XMLWrapper xmlFile, string fileName)
        {
            bool loadResult = true;
            var aes = Aes.CreateAESEncryptionObject();
            try
            {
                string content = aes.Decrypt(File.ReadAllText(fileName));
                loadResult = xmlFile.LoadXml(content);
                if (!loadResult)
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to load file: " + e.Message, Category.Debug, Priority.Medium);
                loadResult = false;
            }

            return loadResult;
        }

        /// <summary>
        /// When the main file exists and VCCommonFunc.IsEUALAccepted() holds, logs each stored
        /// device as a USBDeviceInformation metrics item and asks the metrics log to update its
        /// file. It then replaces the device file with an empty one and clears the cache. The new
        /// timestamp restarts the 7-day window.
        /// </summary>
        public void SendUSBInfoToMetrics()
        {
            try
            {
                lock (_fileLocker)
                {
                    if (File.Exists(_deviceListPathName) && VCCommonFunc.IsEUALAccepted())
                    {
                        XMLWrapper xmlWrapper = new XMLWrapper();
                        if (LoadFile(xmlWrapper, _deviceListPathName) || null != xmlWrapper)
                        {
                            // Without a USBDevices node nothing is sent and the file is left
                            // unchanged, so its old timestamp stays.
                            XMLWrapper usbElement = xmlWrapper.FindChild("USBDevices");
                            if (null != usbElement)
                            {
                                string DeviceID = string.Empty;
                                string DeviceName = string.Empty;
                                string Manufacturer = string.Empty;
                                string Type = string.Empty;

                                for (int i = 0; i < usbElement.NumChildren; i++)
                                {
                                    DeviceID = usbElement.GetChild(i).GetAttrValue("DeviceID");
                                    DeviceName = usbElement.GetChild(i).GetAttrValue("Name");
                                    Manufacturer = usbElement.GetChild(i).GetAttrValue("Manufacturer");
                                    Type = usbElement.GetChild(i).GetAttrValue("Type");

                                    // Each entry becomes one item: Type, Manufacturer and Name as
                                    // the item fields, and DeviceID as its only extra value.
                                    MetricsController.LogItem("USBDeviceInformation", Type, Manufacturer, DeviceName, new string[] { DeviceID });
                                }

                                // Refresh metrics file.
                                IMetricsLog metricsLog = AppCore.ApplicationService.GetInstanceOf<IMetricsLog>();
                                // When no metrics log service is registered, the items are still
                                // logged but no file update is requested.
                                if (null != metricsLog)
                                {
                                    metricsLog.UpdateMetricsFile();
                                }

                                // Replacing the file under the same lock keeps SaveUsbDeviceList
                                // from appending to the old list in between. Clearing the cache
                                // makes the next save reload from the new, empty file, so devices
                                // already sent are stored again when seen later.
                                File.Delete(_deviceListPathName);
                                CreatDeviceInfoFile();
                                DeviceInfoInXMLList = null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to send USB Info to metrics: " + e.Message, Category.Debug, Priority.Medium);
            }
        }

        /// <summary>
        /// Appends to the main file each device whose Type, Manufacturer and Name are not stored
        /// yet. It does nothing unless the file already exists, which IsAfterSomeTime and
        /// SendUSBInfoToMetrics ensure, and the acceptance check holds.
        /// </summary>
        public void SaveUsbDeviceList(List<DeviceEntityInfo> deviceInfoList)
        {
            try
            {
                lock (_fileLocker)
                {
                    if (File.Exists(_deviceListPathName) && VCCommonFunc.IsEUALAccepted())
                    {
                        XMLWrapper xmlWrapper = new XMLWrapper();
                        if (LoadFile(xmlWrapper, _deviceListPathName) || null != xmlWrapper)
                        {
                            XMLWrapper usbElement = xmlWrapper.FindChild("USBDevices");
                            if (null != usbElement)
                            {
                                // The cache is filled from the file only once; after that, each
                                // new entry added below keeps it in step with the file.
                                if (null == DeviceInfoInXMLList)
                                {
                                    DeviceInfoInXMLList = new List<DeviceEntityInfo>();
                                    for (int i = 0; i < usbElement.NumChildren; i++)
                                    {
                                        DeviceEntityInfo entity = new DeviceEntityInfo();
                                        entity.DeviceID = usbElement.GetChild(i).GetAttrValue("DeviceID");
                                        entity.Name = usbElement.GetChild(i).GetAttrValue("Name");
                                        entity.Manufacturer = usbElement.GetChild(i).GetAttrValue("Manufacturer");
                                        entity.Type = usbElement.GetChild(i).GetAttrValue("Type");
                                        DeviceInfoInXMLList.Add(entity);
                                    }
                                }

                                bool isNeedSave = false;
                                foreach (var deviceinfo in deviceInfoList)
                                {
                                    // Matching ignores DeviceID. Example: for input A, B, A2,
                                    // where A2 has A's Type, Manufacturer and Name but another
                                    // DeviceID, A and B are added and A2 is skipped because A was
                                    // just cached. A null Type in a cached entry, or a null
                                    // Manufacturer or Name reached after a Type match, throws; the
                                    // outer catch logs it and nothing is saved.
                                    if (!DeviceInfoInXMLList.Where(p => p.Type.Equals(deviceinfo.Type)
                                                                        && p.Manufacturer.Equals(deviceinfo.Manufacturer)
                                                                        && p.Name.Equals(deviceinfo.Name)).Any())
                                    {
                                        XMLWrapper newUsbDevice;
                                        newUsbDevice = usbElement.NewChild("USBDevice", string.Empty);
                                        newUsbDevice.AddAttribute("DeviceID", deviceinfo.DeviceID);
                                        newUsbDevice.AddAttribute("Name", deviceinfo.Name);
                                        newUsbDevice.AddAttribute("Manufacturer", deviceinfo.Manufacturer);
                                        newUsbDevice.AddAttribute("Type", deviceinfo.Type);
                                        DeviceInfoInXMLList.Add(deviceinfo);
                                        if (!isNeedSave)
                                        {
                                            isNeedSave = true;
                                        }
                                    }
                                     
                                }

                                // Writes only when at least one entry was added, so repeated
                                // events for known devices leave the file untouched.
                                if (isNeedSave)
                                {
                                    SaveFile(xmlWrapper, _deviceListPathName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to save USB Info to file: " + e.Message, Category.Debug, Priority.Medium);
            }
        }

        /// <summary>
        /// Uses the same matching and append as SaveUsbDeviceList, but for the second file. It
        /// creates that file when missing instead of requiring it, stores USBXperiaDevice nodes
        /// directly under the root, and continues only when the file actually loads.
        /// </summary>
        public void SaveXperiaUsbDeviceList(List<DeviceEntityInfo> deviceInfoList)
        {
            try
            {
                lock (_fileLocker)
                {
                    if (VCCommonFunc.IsEUALAccepted())
                    {
                        if (!File.Exists(_deviceXperiaListPathName))
                        {
                            CreatXperiaDeviceInfoFile();
                        }
                        XMLWrapper xmlWrapper = new XMLWrapper();
                        // A failed load skips the save. If the XML did not parse, LoadFile has
                        // deleted the file, so the next call recreates it empty.
                        if (LoadFile(xmlWrapper, _deviceXperiaListPathName) && null != xmlWrapper)
                        {
                            if (null == DeviceXperiaInfoInXMLList)
                            {
                                DeviceXperiaInfoInXMLList = new List<DeviceEntityInfo>();
                                // Entries are the root's own children here, since this file has no
                                // USBDevices wrapper or Timestamp.
                                for (int i = 0; i < xmlWrapper.NumChildren; i++)
                                {
                                    DeviceEntityInfo entity = new DeviceEntityInfo();
                                    entity.DeviceID = xmlWrapper.GetChild(i).GetAttrValue("DeviceID");
                                    entity.Name = xmlWrapper.GetChild(i).GetAttrValue("Name");
                                    entity.Manufacturer = xmlWrapper.GetChild(i).GetAttrValue("Manufacturer");
                                    entity.Type = xmlWrapper.GetChild(i).GetAttrValue("Type");
                                    DeviceXperiaInfoInXMLList.Add(entity);
                                }
                            }
                            bool isNeedSave = false;
                            foreach (var deviceinfo in deviceInfoList)
                            {
                                if (!DeviceXperiaInfoInXMLList.Where(p => p.Type.Equals(deviceinfo.Type)
                                                                    && p.Manufacturer.Equals(deviceinfo.Manufacturer)
                                                                    && p.Name.Equals(deviceinfo.Name)).Any())
                                {
                                    XMLWrapper newUsbDevice;
                                    newUsbDevice = xmlWrapper.NewChild("USBXperiaDevice", string.Empty);
                                    newUsbDevice.AddAttribute("DeviceID", deviceinfo.DeviceID);
                                    newUsbDevice.AddAttribute("Name", deviceinfo.Name);
                                    newUsbDevice.AddAttribute("Manufacturer", deviceinfo.Manufacturer);
                                    newUsbDevice.AddAttribute("Type", deviceinfo.Type);
                                    DeviceXperiaInfoInXMLList.Add(deviceinfo);
                                    if (!isNeedSave)
                                    {
                                        isNeedSave = true;
                                    }
                                }
                            }
                               
                            if (isNeedSave)
                            {
                                SaveFile(xmlWrapper, _deviceXperiaListPathName);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to save USB Info to file: " + e.Message, Category.Debug, Priority.Medium);
            }
        }

        /// <summary>
        /// Sets the value attribute of xml when value is non-empty, then returns the node's next
        /// sibling, so chained calls fill consecutive nodes. An empty value leaves the attribute
        /// unchanged but still advances, and a null node is returned as null.
        /// </summary>
        private XMLWrapper SetChildNodeVaule(XMLWrapper xml, string value)
        {
            if (null != xml)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    xml.UpdateAttribute("value", value);
                }
                xml = xml.NextSibling();
            }
            return xml;
        }
    }
}
