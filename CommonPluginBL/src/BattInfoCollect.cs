/*
 * Coordinates battery-info collection between a timer and an assist button through one flag. A
 * button press collects and sets the flag, so the next timer tick only clears it. A further press
 * before that tick asks the module to delete the last collection instead.
 */
using WelbeLio;
using CommonPluginBL.WCF;

namespace CommonPluginBL
{
    public class BattInfoCollect
    {
        private bool isCollectforAssistBtn = false;

        public void CollectBattInfoforTimer()
        {
            HighPrivilegeCommonFunc hpm = new HighPrivilegeCommonFunc();
            if (isCollectforAssistBtn)
            {
                isCollectforAssistBtn = false;
                return;
            }
            hpm.BatteryModule("CollectBattInfo");
        }
        public void CollectBattInfoforAssistBtn()
        {
            HighPrivilegeCommonFunc hpm = new HighPrivilegeCommonFunc();
            if (isCollectforAssistBtn)
            {
                hpm.BatteryModule("DeleteLastCollect");
                return;
            }
            hpm.BatteryModule("CollectBattInfo");
            isCollectforAssistBtn = true;
        }
    }
}
