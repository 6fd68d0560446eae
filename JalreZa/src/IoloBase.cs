/*
 * Supplies part of the tool base class: an empty branding string, and a CanRun flag read from a
 * common implementation that each instance creates for itself.
 */
using JalreZa.Log;
using PELVOVANIntegrations.Tools;

namespace JalreZa
{
    public abstract partial class TalneniaBase : ICommonTool
    {
        public string ToolBranding
        {
            get { return string.Empty; }
        }

        public bool CanRun
        {
            get { return _ioloCommon.CanIoloRun; }
        }

        private readonly IoloCommonWcf.IoloCommonImpl _ioloCommon =
            new IoloCommonWcf.IoloCommonImpl();
    }
}
