using System.Management;

namespace DrasaRio
{
	/// <summary>
	/// The serial number WMI reports for the disk that holds the boot partition, trimmed; empty
	/// when none is found.
	/// </summary>
	internal static class wmi_functions
	{
		public static string GetBootDriveSerialNumber()
		{
			using (ManagementObjectSearcher partitions = new ManagementObjectSearcher("SELECT DiskIndex FROM Win32_DiskPartition WHERE BootPartition = TRUE"))
			{
				foreach (ManagementObject partition in partitions.Get())
				{
					string query = "SELECT SerialNumber FROM Win32_DiskDrive WHERE Index = " + partition["DiskIndex"];
					using (ManagementObjectSearcher drives = new ManagementObjectSearcher(query))
					{
						foreach (ManagementObject drive in drives.Get())
						{
							object serial = drive["SerialNumber"];
							return serial == null ? string.Empty : serial.ToString().Trim();
						}
					}
				}
			}
			return string.Empty;
		}
	}
}
