/*
 * Starts the USB tracking module. Initialize resolves the shared USBDeviceManager and launches one
 * background thread, so host startup does not wait on WMI. That thread checks whether the stored
 * device list is due for metrics, records the currently attached USB devices, and then subscribes
 * USBEventHandler, which records each newly plugged device the same way. The init thread and the
 * WMI callbacks share one Utility instance.
 */
using System;
using System.Threading;
using System.ComponentModel.Composition;
using WelbeLio.App;
using WelbeLio.Logger;
using WelbeLio.Plugins;
using System.Management;
using System.Collections.Generic;

namespace ManageUSBDeviceBL
{
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IModuleInit))]
    public class ManageUSBDeviceModuleInit : IModuleInit
    {
        [Import]
        private USBDeviceManager _usbDeviceManager = null;

        private Utility _utilities = new Utility();

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            // Set before the worker runs, so it means the work was started, not that the scan or
            // watcher finished.
            IsInitialized = true;
            // The import stays null when MEF has not composed this part, so the instance is
            // fetched from the application service instead.
            if (_usbDeviceManager == null)
            {
                _usbDeviceManager = AppCore.ApplicationService.GetInstanceOf<USBDeviceManager>();
            }

            try
            {
                Thread initthread = new Thread(InitUSBManagerThread)
                {
                    IsBackground = true,
                    Name = "MiteVel Manage USB device Initialization worker",
                    Priority = ThreadPriority.Normal,
                };
                initthread.Start();
            }
            catch (Exception e)
            {
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to Initialize ManageUSBDevice module: " + e.Message, Category.Debug, Priority.Medium);
            }
        }

        private void InitUSBManagerThread()
        {
            // This call must come first: besides the age check, it creates the main device file
            // when missing, and SaveUsbDeviceList writes nothing unless that file exists.
            if (_utilities.IsAfterSomeTime())
            {
                _utilities.SendUSBInfoToMetrics();
            }

            List<DeviceEntityInfo> entityList, xperiaEntityList;
            _usbDeviceManager.GetUsbDevicesFromWMI(out entityList, out xperiaEntityList);
            if (entityList != null && entityList.Count > 0)
            {
                _utilities.SaveUsbDeviceList(entityList);
            }

            if (xperiaEntityList != null && xperiaEntityList.Count > 0)
            {
                _utilities.SaveXperiaUsbDeviceList(xperiaEntityList);
            }

            // Registered only after the startup scan is saved; each later event is handled on a
            // WMI thread through the same Utility.
            _usbDeviceManager.AddUSBEventWatcher(USBEventHandler, new TimeSpan(0, 0, 3));
        }

        public void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            // Only creation events are acted on; everything else is ignored.
            if ("__InstanceCreationEvent" == e.NewEvent.ClassPath.ClassName)
            {
                List<DeviceEntityInfo> entityList, xperiaEntityList;
                _usbDeviceManager.GetUSBDevicePlugging(e, out entityList, out xperiaEntityList);
                if (entityList != null && entityList.Count > 0)
                {
                    _utilities.SaveUsbDeviceList(entityList);
                }

                if (xperiaEntityList != null && xperiaEntityList.Count > 0)
                {
                    _utilities.SaveXperiaUsbDeviceList(xperiaEntityList);
                }
            }
        }

        public bool IsInitialized
        {
            get;
            set;
        }
    }
}
