/*
 * Holds one lazily created Dalvetia WCF proxy shared across the process, built under a lock on
 * first access once the admin service opens.
 */
using System;
using AdvancedToolsBL.Wcf;
using AdvancedToolsBL.HardwareDiagnostic.DalvetiaWcf;
using MiteVel.Utilities.VCUtilities;

namespace AdvancedToolsBL
{
    public class VCAdminInstance
    {
        private static DalvetiaProxy _seageteToolInstance = null;
        private static object _seageteToolSyncRoot = new Object();

        /// <summary>
        /// Gets the dalvetia WCF instance
        /// </summary>
        /// <returns>null or instance of Dalvetia WCF object</returns>
        public static DalvetiaProxy SeageteToolInstance
        {
            get
            {
                lock (_seageteToolSyncRoot)
                {
                    if (_seageteToolInstance == null)
                    {
                        // If the admin service does not open, the field stays null and null is
                        // returned, and the next access tries again.
                        if (VCCommonFunc.Instance.OpenVCAdminServic())
                        {
                            _seageteToolInstance = new DalvetiaProxy();
                            // WaitForWcf takes the field by ref, so it can replace the stored
                            // proxy; its result is not checked.
                            DalvetiaProxy.WaitForWcf(ref _seageteToolInstance);
                        }
                    }
                }

                return _seageteToolInstance;
            }
        }

        /// <summary>
        /// Method for closing the WCF service
        /// </summary>
        public static void CloseService()
        {
            // Clearing the field after Abort makes the next SeageteToolInstance access build a new
            // proxy.
            if (_seageteToolInstance != null)
            {
                _seageteToolInstance.Abort();
                _seageteToolInstance = null;
            }
        }
    }
}
