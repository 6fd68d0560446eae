/*
 * Service side of the finish callback. DalvetiaFinishHost exposes DalvetiaFinish at the endpoint
 * DalvetiaFinishProxy connects to, and OnDalvetiaFinish receives the status and report number sent
 * from DalvetiaTool.dalvetia_SetPresentation. When a report was logged, it publishes a
 * history-changed command line, then hands both values to the registered
 * HardwareDiagnosticBLPlugin.
 */
using AdvancedToolsBL.ServiceInterface;
using WelbeLio.App;
using static WelbeLio.App.AppCore;
using WelbeLio.WcfHelper;
using WelbeLio.Localization;
using WelbeLio.APIs;
using AdvancedToolsAPI;
using WelbeLio.PubSub;
using WelbeLio.APIs.Notification;

namespace AdvancedToolsBL.HardwareDiagnostic.VCWcf
{
    public class DalvetiaFinish : IDalvetiaFinishServiceContract
    {
        ILocalizationService _localize = null;
        INotification _notification = null;

        public void OnDalvetiaFinish(FinishStatus status, string reportFileNum)
        {
            // Only FailLogCreatation publishes a history-changed message, the same status that
            // triggers the report toast in DalvetiaTool.
            if (status == FinishStatus.FailLogCreatation)
            {
                // Notify that the report history changed.
                string HistoryChanged = ((int)ParameterActionType.ReportChanged).ToString();
                // The action number travels as text, the integer value of
                // ParameterActionType.ReportChanged, placed after the -historychanged switch.
                string[] param = new string[] { "-historychanged", HistoryChanged };
                CommandLineParametersXME publishedMessage = new CommandLineParametersXME
                {
                    CommandLineParameters = param
                };
                CrossModuleCommunication<CommandLineParametersXME>.Publish(publishedMessage);
            }

            // Fire event
            HardwareDiagnosticBLPlugin DLplugin = ApplicationService.GetInstanceOf<HardwareDiagnosticBLPlugin>();
            // When no plugin instance is registered, the finish event is dropped without an error.
            if (DLplugin != null)
            {
                DLplugin.PublishDalvetiaFinishEvent(status, reportFileNum);
            }
        }
    }

    public class DalvetiaFinishHost : AbstractWcfHost <DalvetiaFinish, IDalvetiaFinishServiceContract>
    {

    }
}
