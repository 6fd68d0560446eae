/*
 * Writes, deletes and clears notification entries in the current user's registry.
 * InitialNotificationConfig fills a ConfigNotification, which RegisterNotification stores as six
 * named values in a subkey named by the item id; RemoveNotification and RemoveAll delete such
 * subkeys. The register and remove methods open the gate key for writing and change nothing when
 * it is absent.
 */
using Microsoft.Win32;

namespace WelbeLio.VGNotification
{
    /// <summary>
    /// Registers notifications with the gate application, which keeps them under its per-user
    /// key, one subkey per notification item. Registration fails when the gate is not installed
    /// (its key is missing) or the item has no id, so the caller shows the notification itself.
    /// </summary>
    public class VGNotification
    {
        public const string GateKey = @"Software\WelbeLio\VGNotification";

        /// <summary>
        /// The struct is filled through ref because it is a value type; a copy passed by value
        /// would lose every assignment.
        /// </summary>
        public void InitialNotificationConfig(string message, string action, int priority, int eventId, string description, string iconPath, ref ConfigNotification config)
        {
            config.Message = message;
            config.Action = action;
            config.Priority = priority;
            config.EventId = eventId;
            config.Description = description;
            config.IconPath = iconPath;
        }

        public bool RegisterNotification(string itemId, ConfigNotification config)
        {
            if (string.IsNullOrEmpty(itemId))
                return false;

            using (RegistryKey gate = Registry.CurrentUser.OpenSubKey(GateKey, true))
            {
                if (gate == null)
                    return false;

                // CreateSubKey also opens an existing item key, so registering the same id again
                // overwrites its values.
                using (RegistryKey item = gate.CreateSubKey(itemId))
                {
                    // Null strings are written as empty strings, since the registry cannot store a
                    // null value.
                    item.SetValue("Message", config.Message ?? string.Empty);
                    item.SetValue("Action", config.Action ?? string.Empty);
                    // Priority and EventId are stored as 32-bit DWORD values.
                    item.SetValue("Priority", config.Priority, RegistryValueKind.DWord);
                    item.SetValue("EventId", config.EventId, RegistryValueKind.DWord);
                    item.SetValue("Description", config.Description ?? string.Empty);
                    item.SetValue("IconPath", config.IconPath ?? string.Empty);
                }
            }
            return true;
        }

        public bool RemoveNotification(string itemId)
        {
            using (RegistryKey gate = Registry.CurrentUser.OpenSubKey(GateKey, true))
            {
                if (gate == null || string.IsNullOrEmpty(itemId))
                    return false;

                // With false as the second argument a missing item is not an error, so removing an
                // unknown id still gives true.
                gate.DeleteSubKeyTree(itemId, false);
            }
            return true;
        }

        public void RemoveAll()
        {
            using (RegistryKey gate = Registry.CurrentUser.OpenSubKey(GateKey, true))
            {
                if (gate == null)
                    return;

                foreach (string itemId in gate.GetSubKeyNames())
                {
                    gate.DeleteSubKeyTree(itemId, false);
                }
            }
        }
    }
}
