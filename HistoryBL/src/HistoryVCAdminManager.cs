/*
 * WCF service in the VCAdmin process that returns the rescue list XML from the IoloToolOpt
 * library, with one instance per client session.
 */
using System.ServiceModel;
using System.ComponentModel.Composition;
using System.Threading;

using HistoryAPI;
using HistoryAPI.CrossProcessCommunication;

using IoloToolOpt;


namespace HistoryBL
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true)]
    public class HistoryVCAdminManager :
        IHistoryVCAdminServiceContract
    {
        #region IHistoryVCAdminServiceContract Members

        /// <summary>
        /// Calls the library on a new background STA thread and polls every second until that
        /// thread ends, so the reply can lag the work by up to a second. Any failure, in the call
        /// or in starting the thread, yields an empty string.
        /// </summary>
        public string GetRescueList()
        {
            string cleanResult = string.Empty;
            try
            {
                ThreadStart thread_start = delegate
                {
                    try
                    {
                        IoloToolOpt.IoloToolOpt iolo = new IoloToolOpt.IoloToolOpt();
                        cleanResult = iolo.GetRescueList();
                    }
                    catch
                    { }
                };
                Thread thread = new Thread(thread_start);
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();

                while (thread.IsAlive)
                {
                    Thread.Sleep(1000);
                }
            }
            catch
            {
            }

            return cleanResult;
        }
        #endregion
    }
}
