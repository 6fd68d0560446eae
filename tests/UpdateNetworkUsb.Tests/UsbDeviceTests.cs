/*
 * Tests the USB device module's internal Utility class, which it reaches by reflection, against an
 * AES-encrypted device list in the working folder. One test checks three things in turn. The first
 * check creates the file with an encrypted timestamp. An eight-day-old timestamp makes the list
 * due. While the EULA is not accepted, saving a device leaves it out of the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ManageUSBDeviceBL;
using MiteVel.Utilities.KeyUtilities;
using Xunit;

namespace UpdateNetworkUsb.Tests
{
    public class UsbDeviceTests
    {
        private const string DeviceList = "USBDeviceInfoList.xml";

        private static string ReadDeviceList()
        {
            // The file on disk holds only ciphertext; the same AES helper decrypts it back to the
            // XML.
            return Aes.CreateAESEncryptionObject().Decrypt(File.ReadAllText(DeviceList));
        }

        private static object Call(object utility, string method, params object[] args)
        {
            return utility.GetType().GetMethod(method).Invoke(utility, args);
        }

        [Fact]
        public void Device_list_is_created_encrypted_falls_due_after_a_week_and_takes_no_devices_before_the_EULA()
        {
            // The Host is built only for what its constructor sets in AppCore, and the instance is
            // then dropped.
            new Host(typeof(ManageUSBDeviceModuleInit));
            File.Delete(DeviceList);
            // The true argument lets Activator use a constructor that is not public.
            object utility = Activator.CreateInstance(typeof(ManageUSBDeviceModuleInit).Assembly.GetType("ManageUSBDeviceBL.Utility"), true);

            Assert.False((bool)Call(utility, "IsAfterSomeTime"));
            Assert.Contains("<Timestamp value=", ReadDeviceList());
            Assert.DoesNotContain("Timestamp", File.ReadAllText(DeviceList));

            // The timestamp is eight days old, past the one-week mark, and is written in the
            // current culture's default DateTime format, which the reader must parse.
            string lastWeek = "<USBDevicesInfo><Timestamp value=\"" + DateTime.UtcNow.AddDays(-8) + "\" /><USBDevices /></USBDevicesInfo>";
            File.WriteAllText(DeviceList, Aes.CreateAESEncryptionObject().Encrypt(lastWeek));
            Assert.True((bool)Call(utility, "IsAfterSomeTime"));
            Assert.False(MiteVel.Utilities.VCUtilities.VCCommonFunc.IsEUALAccepted());

            var devices = new List<DeviceEntityInfo>();
            devices.Add(new DeviceEntityInfo { DeviceID = @"USB\VID_054C&PID_0001", Name = "Stick", Manufacturer = "Maker", Type = "Storage" });
            Call(utility, "SaveUsbDeviceList", devices);
            Assert.DoesNotContain("Stick", ReadDeviceList());
        }
    }
}
