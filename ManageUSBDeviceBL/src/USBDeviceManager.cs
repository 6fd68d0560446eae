/*
 * Finds attached USB devices through WMI and turns each into a DeviceEntityInfo. The full scan and
 * the per-event path follow the same steps: take a Win32_USBControllerDevice link, keep it only if
 * its device ID holds a VID_xxxx&PID_xxxx pair, look up the matching Win32_PnPEntity, map its
 * class GUID to a readable type, and add it to the full list. A device is also added to a second
 * list when it matches the XPERIA rule or the WPD manufacturer rule. AddUSBEventWatcher keeps its
 * single WMI creation-event watcher in a field so it can be stopped after a failure.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Management;
using System.Linq;
using WelbeLio.Logger;
using System.Text.RegularExpressions;
using WelbeLio.App;
using MiteVel.Utilities;
using System.IO;
using MiteVel.Utilities.VCUtilities;

namespace ManageUSBDeviceBL
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class USBDeviceManager
    {
        /// <summary>
        /// Searched for case-insensitively in each device's Name and then its Description.
        /// </summary>
        private const string XPERIA = "Xperia";
        private const string XPERIA_FLAG_FILE = "XperiaDeviceInfo.xml";
        /// <summary>
        /// Must stay identical to the map value for the WPD class, because the classification
        /// compares Type against this constant.
        /// </summary>
        private const string WPD_TYPE = "Windows Portable Devices (WPD)";
        /// <summary>
        /// Lowercase substring searched for in the lowercased Manufacturer of WPD devices that did
        /// not match XPERIA.
        /// </summary>
        private const string SONY_NAME = "sony";
        /// <summary>
        /// The one watcher this class holds; each AddUSBEventWatcher call with a handler replaces
        /// it, and RemoveUSBEventWatcher stops and clears it.
        /// </summary>
        ManagementEventWatcher insertWatcher = null;
        private bool bXperiaExist = false;
        string XPERIA_FLAG_FILE_PATH = Path.Combine(VCPathManager.VCProgramDataPath, XPERIA_FLAG_FILE);
        /// <summary>
        /// Builds a new dictionary on every read, so each device lookup allocates the whole table
        /// again.
        /// </summary>
        private Dictionary<string, string> UsbDeviceTypeMap
        {
            get { return GetUsbDeviceTypeMap(); }
        }
        // GUIDs are got from MSDN
        // http://msdn.microsoft.com/en-us/library/windows/hardware/ff553426%28v=vs.85%29.aspx
        private Dictionary<string, string> GetUsbDeviceTypeMap()
        {
            // Keys are lowercase, hyphenated and without braces, the form Guid.ToString() returns.
            // A class GUID not listed here makes the indexer throw KeyNotFoundException, which the
            // callers' per-device catch logs, and the device is skipped.
            return new Dictionary<string, string>()
            {
                {"72631e54-78a4-11d0-bcf7-00aa00b7b32a", "Battery Devices"},
                {"53d29ef7-377c-4d14-864b-eb3a85769359", "Biometric Device"},
                {"e0cbf06c-cd8b-4647-bb8a-263b43f0f974", "Bluetooth Devices"},
                {"4d36e965-e325-11ce-bfc1-08002be10318", "CD-ROM Drives"},
                {"4d36e967-e325-11ce-bfc1-08002be10318", "Disk Drives"},
                {"4d36e968-e325-11ce-bfc1-08002be10318", "Display Adapters"},
                {"4d36e969-e325-11ce-bfc1-08002be10318", "Floppy Disk Controllers"},
                {"4d36e980-e325-11ce-bfc1-08002be10318", "Floppy Disk Drives"},
                {"4d36e96a-e325-11ce-bfc1-08002be10318", "Hard Disk Controllers"},
                {"745a17a0-74d3-11d0-b6fe-00a0c90f57da", "Human Interface Devices (HID)"},
                {"48721b56-6795-11d2-b1a8-0080c72e74a2", "IEEE 1284.4 Devices"},
                {"49ce6ac8-6f86-11d2-b1e5-0080c72e74a2", "IEEE 1284.4 Print Functions"},
                {"7ebefbc0-3200-11d2-b4c2-00a0c9697d07", "IEEE 1394 Devices That Support the 61883 Protocol"},
                {"c06ff265-ae09-48f0-812c-16753d7cba83", "IEEE 1394 Devices That Support the AVC Protocol"},
                {"d48179be-ec20-11d1-b6b8-00c04fa372a7", "IEEE 1394 Devices That Support the SBP2 Protocol"},
                {"6bdd1fc1-810f-11d0-bec7-08002be2092f", "IEEE 1394 Host Bus Controller"},
                {"6bdd1fc6-810f-11d0-bec7-08002be2092f", "Imaging Device"},
                {"6bdd1fc5-810f-11d0-bec7-08002be2092f", "IrDA Devices"},
                {"4d36e96b-e325-11ce-bfc1-08002be10318", "Keyboard"},
                {"ce5939ae-ebde-11d0-b181-0000f8753ec4", "Media Changers"},
                {"4d36e970-e325-11ce-bfc1-08002be10318", "Memory Technology Driver"},
                {"4d36e96d-e325-11ce-bfc1-08002be10318", "Modem"},
                {"4d36e96e-e325-11ce-bfc1-08002be10318", "Monitor"},
                {"4d36e96f-e325-11ce-bfc1-08002be10318", "Mouse"},
                {"4d36e971-e325-11ce-bfc1-08002be10318", "Multifunction Devices"},
                {"4d36e96c-e325-11ce-bfc1-08002be10318", "Multimedia"},
                {"50906cb8-ba12-11d1-bf5d-0000f805f530", "Multiport Serial Adapters"},
                {"4d36e972-e325-11ce-bfc1-08002be10318", "Network Adapter"},
                {"4d36e973-e325-11ce-bfc1-08002be10318", "Network Client"},
                {"4d36e974-e325-11ce-bfc1-08002be10318", "Network Service"},
                {"4d36e975-e325-11ce-bfc1-08002be10318", "Network Transport"},
                {"268c95a1-edfe-11d3-95c3-0010dc4050a5", "PCI SSL Accelerator"},
                {"4d36e977-e325-11ce-bfc1-08002be10318", "PCMCIA Adapters"},
                {"4d36e978-e325-11ce-bfc1-08002be10318", "Ports (COM & LPT ports)"},
                {"4d36e979-e325-11ce-bfc1-08002be10318", "Printers"},
                {"4658ee7e-f050-11d1-b6bd-00c04fa372a7", "Printers, Bus-specific class drivers"},
                {"50127dc3-0f36-415e-a6cc-4cb3be910b65", "Processors"},
                {"4d36e97b-e325-11ce-bfc1-08002be10318", "SCSI and RAID Controllers"},
                {"5175d334-c371-4806-b3ba-71fd53c9258d", "Sensors"},
                {"50dd5230-ba8a-11d1-bf5d-0000f805f530", "Smart Card Readers"},
                {"71a27cdd-812a-11d0-bec7-08002be2092f", "Storage Volumes"},
                {"4d36e97d-e325-11ce-bfc1-08002be10318", "System Devices"},
                {"6d807884-7d21-11cf-801c-08002be10318", "Tape Drives"},
                {"36fc9e60-c465-11cf-8056-444553540000", "USB"},
                {"25dbce51-6c8f-4a72-8a6d-b54c2b4fc835", "Windows CE USB ActiveSync Devices"},
                {"eec5ad98-8080-425f-922a-dabf3de3f69a", WPD_TYPE},
                {"997b5d8d-c442-4f2e-baf3-9c8e671e9e21", "Windows SideShow"}
            };
        }

        /// <summary>
        /// Scans every USB controller-to-device link WMI reports and, when it returns normally,
        /// gives two non-null lists: all devices that could be read, and the subset picked by the
        /// XPERIA or WPD rules. A device that throws while being read is in neither list.
        /// Exceptions outside the per-device try, such as a failed query or a null Dependent, leave
        /// the method instead.
        /// </summary>
        public void GetUsbDevicesFromWMI(out List<DeviceEntityInfo> deviceList, out List<DeviceEntityInfo> deviceXperiaList)
        {
            List<DeviceEntityInfo> entityList = new List<DeviceEntityInfo>();
            List<DeviceEntityInfo> xperiaEntityList = new List<DeviceEntityInfo>();

            ManagementObjectSearcher usbControllerSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_USBControllerDevice");
            ManagementObjectCollection usbControllerCollection = usbControllerSearcher.Get();
            if (null != usbControllerCollection)
            {
                foreach (ManagementObject controllerObject in usbControllerCollection)
                {
                    // Dependent is a WMI object path whose key follows '='. The piece after the
                    // first '=' keeps its quotes and is appended verbatim as the DeviceID value in
                    // the query below.
                    string deviceID = (controllerObject["Dependent"] as string).Split(new char[] { '=' })[1];
                    // The match is case-sensitive and needs exactly four characters after each
                    // prefix. For example, a path containing VID_1234&PID_ABCD passes; links
                    // without both IDs are skipped without a PnP query.
                    Match deviceMatch = Regex.Match(deviceID, @"VID_[0-9|A-F]{4}&PID_[0-9|A-F]{4}");
                    if (deviceMatch.Success)
                    {
                        ManagementObjectSearcher pnpEntitySearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE DeviceID=" + deviceID);
                        ManagementObjectCollection pnpEntityCollection = pnpEntitySearcher.Get();
                        if (null != pnpEntityCollection)
                        {
                            foreach (ManagementObject pnpEntityObject in pnpEntityCollection)
                            {
                                try
                                {
                                    // A null or malformed ClassGuid throws here, so that device is
                                    // caught and skipped.
                                    Guid classGuid = new Guid(pnpEntityObject["ClassGuid"] as string);
                                    DeviceEntityInfo entity = new DeviceEntityInfo();
                                    entity.DeviceID = pnpEntityObject["PNPDeviceID"] as string;
                                    entity.Name = pnpEntityObject["Name"] as string;
                                    entity.Manufacturer = pnpEntityObject["Manufacturer"] as string;
                                    // Normalizing through Guid makes the lookup independent of the
                                    // letter case and braces WMI uses. Example:
                                    // {4D36E967-E325-11CE-BFC1-08002BE10318} becomes
                                    // 4d36e967-e325-11ce-bfc1-08002be10318, which is a map key.
                                    entity.Type = UsbDeviceTypeMap[classGuid.ToString()];
                                    string Description = pnpEntityObject["Description"] as string;

                                    // Description is read only when Name does not match. A null
                                    // Name, or a null Description when it is reached, throws, and
                                    // the device is dropped from both lists.
                                    if (entity.Name.ToLowerInvariant().IndexOf(XPERIA.ToLowerInvariant()) > -1
                                        || Description.ToLowerInvariant().IndexOf(XPERIA.ToLowerInvariant()) > -1)
                                    {
                                        xperiaEntityList.Add(entity);
                                    }
                                    else if(entity.Type.Equals(WPD_TYPE))
                                    { 
                                        // Reached only for WPD devices whose Name and Description
                                        // lack XPERIA; a null Manufacturer throws here and drops
                                        // the device.
                                        if (entity.Manufacturer.ToLowerInvariant().Contains(SONY_NAME))
                                        {
                                            //the workaround for P1 device
                                            xperiaEntityList.Add(entity);
                                        }
                                    }
                                    // Every device that gets this far goes into the full list,
                                    // including those also placed in the second list.
                                    entityList.Add(entity);
                                }
                                catch (Exception e)
                                {
                                    var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                                    // Logging inside the loop lets one unreadable entity be
                                    // skipped while the scan continues with the rest.
                                    logger.Log("Failed to Get usb info by WMI: " + e.Message, Category.Debug, Priority.Medium);
                                }
                            }
                        }
                    }
                }
            }

            // Assigned after the loops, so callers get empty lists rather than null when nothing
            // matched.
            deviceList = entityList;
            deviceXperiaList = xperiaEntityList;
        }

        /// <summary>
        /// Starts a WMI watcher in root\CIMV2 that calls usbInsertHandler whenever a new
        /// Win32_USBControllerDevice instance appears, polled every withinInterval. The module
        /// passes 3 seconds, so a plug-in can be reported up to about that late. Returns true on
        /// success, and also when the handler is null, in which case nothing is started. On any
        /// failure it stops any held watcher, logs, and returns false.
        /// </summary>
        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, TimeSpan withinInterval)
        {
            try
            {
                ManagementScope scope = new ManagementScope("root\\CIMV2");
                // Asks WMI to enable the caller's privileges on this connection.
                scope.Options.EnablePrivileges = true;

                if (null != usbInsertHandler)
                {
                    // Produces SELECT * FROM __InstanceCreationEvent WITHIN n WHERE TargetInstance
                    // isa 'Win32_USBControllerDevice', where n is withinInterval in seconds and
                    // sets how often WMI polls for new instances.
                    WqlEventQuery insertQuery = new WqlEventQuery("__InstanceCreationEvent", withinInterval, "TargetInstance isa 'Win32_USBControllerDevice'");
                    insertWatcher = new ManagementEventWatcher(scope, insertQuery);
                    // The handler is attached before Start so no event raised after starting is
                    // missed.
                    insertWatcher.EventArrived += usbInsertHandler;
                    insertWatcher.Start();
                }

                return true;
            }
            catch (Exception e)
            {
                // Clears a watcher left by this or an earlier call, so a half-set-up subscription
                // does not keep running.
                RemoveUSBEventWatcher();
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to add device plug-in event : " + e.Message, Category.Debug, Priority.Medium);
            }

            return false;
        }

        private void RemoveUSBEventWatcher()
        {
            // Does nothing when no watcher is held, so the failure path can call it
            // unconditionally.
            if (null != insertWatcher)
            {
                insertWatcher.Stop();
                insertWatcher = null;
            }
        }

        /// <summary>
        /// Applies the same extraction as GetUsbDevicesFromWMI, but only to the association object
        /// carried by one creation event. It returns empty lists when the event holds another class
        /// or the device ID lacks a VID/PID pair.
        /// </summary>
        public void GetUSBDevicePlugging(EventArrivedEventArgs e, out List<DeviceEntityInfo> deviceList, out List<DeviceEntityInfo> deviceXperiaList)
        {
            List<DeviceEntityInfo> entityList = new List<DeviceEntityInfo>();
            List<DeviceEntityInfo> xperiaEntityList = new List<DeviceEntityInfo>();

            // TargetInstance is the newly created association; the class-name check drops events
            // for any other class.
            ManagementBaseObject targetInstance = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            if (null != targetInstance && "Win32_USBControllerDevice" == targetInstance.ClassPath.ClassName)
            {
                // Same Dependent parsing as the full scan. A null Dependent throws outside the
                // per-device try and leaves the method, so the event handler receives no lists.
                string deviceID = (targetInstance["Dependent"] as string).Split(new char[] { '=' })[1];
                Match deviceMatch = Regex.Match(deviceID, @"VID_[0-9|A-F]{4}&PID_[0-9|A-F]{4}");
                if (deviceMatch.Success)
                {
                    ManagementObjectSearcher pnpEntitySearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE DeviceID=" + deviceID);
                    ManagementObjectCollection pnpEntityCollection = pnpEntitySearcher.Get();
                    if (null != pnpEntityCollection)
                    {
                        foreach (ManagementObject pnpEntityObject in pnpEntityCollection)
                        {
                            try
                            {
                                // The same per-device rules as the full scan apply from here:
                                // missing classes or null fields throw and are logged, and the
                                // device is skipped.
                                Guid classGuid = new Guid(pnpEntityObject["ClassGuid"] as string);
                                DeviceEntityInfo entity = new DeviceEntityInfo();
                                entity.DeviceID = pnpEntityObject["PNPDeviceID"] as string;
                                entity.Name = pnpEntityObject["Name"] as string;
                                entity.Manufacturer = pnpEntityObject["Manufacturer"] as string;
                                entity.Type = UsbDeviceTypeMap[classGuid.ToString()];
                                string Description = pnpEntityObject["Description"] as string;

                                // Classification matches the full scan, so a device is put in the
                                // same lists whether it was found at startup or by a plug-in
                                // event.
                                if (entity.Name.ToLowerInvariant().IndexOf(XPERIA.ToLowerInvariant()) > -1
                                    || Description.ToLowerInvariant().IndexOf(XPERIA.ToLowerInvariant()) > -1)
                                {
                                    xperiaEntityList.Add(entity);
                                }
                                else if (entity.Type.Equals(WPD_TYPE))
                                {
                                    if (entity.Manufacturer.ToLowerInvariant().Contains(SONY_NAME))
                                    {
                                        //the workaround for P1 device
                                        xperiaEntityList.Add(entity);
                                    }
                                }
                                // Added to the full list whether or not it also went into the
                                // second list.
                                entityList.Add(entity);
                            }
                            catch (Exception entityException)
                            {
                                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                                logger.Log("Failed to Get usb plug-in info by WMI: " + entityException.Message, Category.Debug, Priority.Medium);
                            }
                        }
                    }
                }
            }

            // Callers test Count before saving, so empty lists here simply mean nothing is
            // recorded for this event.
            deviceList = entityList;
            deviceXperiaList = xperiaEntityList;
        }
    }
}
