/*
 * Reads and creates identifiers and a flag stored under HKEY_LOCAL_MACHINE. Each method catches
 * its own exceptions and logs them. It then falls back to doing nothing, an empty string, a
 * possibly unsaved GUID or false, so callers never see registry errors.
 */
using System;
using Solution.Types.Logger;
using Microsoft.Win32;


namespace Solution.ServiceCore.Helpers
{
	public class RegistryHelper
	{
		private const string KeyName = "Software\\Sony Corporation\\Metrics";
	    private const string RegPathMiteVel = @"Software\Sony Corporation\VAIO Care";
        private const string RegPathClientId = @"software\Sony Corporation\VAIO Care\ClientId";

        /// <summary>
        /// Creates the ClientId registry key to fetch data from.
        /// </summary>
        public static void CreateClientId()
        {
            var logger = LoggerEx.Instance;

            try
            {
                // The key is opened writable but never created here; when it is absent, only a
                // debug line is logged and no ID is written.
                var key = Registry.LocalMachine.OpenSubKey(RegPathClientId, true);
                if (key != null)
                {
                    var oldId = key.GetValue("ID");
                    // An existing ID is never overwritten, so once set, the client id stays the
                    // same across calls.
                    if (oldId == null)
                    {
                        var id = Guid.NewGuid().ToString();
                        key.SetValue("ID", id);
                        logger.Info("RegistryHelper.CreateClientId(): Client ID {0} is created.", id);
                    }
                }
                else
                {
                    logger.Debug("TerraService.Program.CreateClientId(): Key HKLM\\software\\Sony Corporation\\VAIO Care\\ClientId doesn't exist!");
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("RegistryHelper.CreateClientId(): Can't create/read the ClientId", ex);
            }
        }

        /// <summary>
        /// Reads the client id from the registry.
        /// </summary>
        public static string ReadClientId()
		{
			var logger = LoggerEx.Instance;
			var clientId = "";

			try
			{
				var key = Registry.LocalMachine.OpenSubKey(RegPathClientId, false);
				if (key != null)
				{
					// If the key exists without an ID value, GetValue returns null and ToString
					// throws; the catch then leaves the result as an empty string.
					clientId = key.GetValue("ID").ToString();
				}
			}
			catch (Exception ex)
			{
				logger.ErrorException("RegistryHelper.CreateClientId(): Can't create/read the ClientId", ex);
			}

			return clientId;
		}

        /// <summary>
        /// Reads the metrics GUID from the local system registry.
        /// </summary>
        public static string ReadMetricsGuid()
		{
			var logger = LoggerEx.Instance;
			var guid = String.Empty;
			try
			{
				var key = Registry.LocalMachine.OpenSubKey(KeyName, false);
				if (key != null)
				{
					guid = Convert.ToString(key.GetValue("GUID"));
				}
				// A missing key, a missing value and a blank value all lead to a newly generated
				// GUID.
				if (String.IsNullOrWhiteSpace(guid))
				{
					guid = Guid.NewGuid().ToString();
					// Registry.SetValue takes the full key path and creates the key if needed. The
					// new GUID is already assigned, so if this write throws, the caller still
					// receives it, unsaved.
					Registry.SetValue(Registry.LocalMachine.Name + "\\" + KeyName, "GUID", guid);
				}
			}
			catch (Exception ex)
			{
				logger.ErrorException("RegistryHelper.ReadMetricsGUID(): Couldn't read the registry key HKLM/Software/Sony Corporation/Metrics", ex);
			}
			return guid;
		}

        /// <summary>
        /// Determines whether the DecryptedSolution is allowed in MiteVels knowledgestore
        /// </summary>
        public static bool AllowDecrypted()
	    {
            var logger = LoggerEx.Instance;
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(RegPathMiteVel, false);
                if (key != null)
                {
                    // The cast throws for a non-string value, which the catch turns into false; an
                    // absent key or value also gives false.
                    string value = (string)key.GetValue("SolutionState");
                    // Only an exact, case-sensitive match with this fixed GUID string returns
                    // true.
                    if (value == "{91983F38-0023-43F0-B68F-E42A979A97FF}")
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Failed to read solution state", ex);
                return false;
            }
	    }
	}
}
