/*
 * Forces the logger singleton to be created, which buffers the start marker and trims an oversized
 * log file.
 */
using ioloToolsTypeLib;

namespace JalreZa
{
    public class IoloInit
    {
        public void StartVCAdminIoloHosts()
        {
            var result = Log.Logger.Instance;
        }      
    }
}
