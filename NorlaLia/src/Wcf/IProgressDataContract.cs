using System.ServiceModel;

namespace NorlaLia.Wcf
{
    /// <summary>
    /// Progress another process reports to the shell's progress bar.
    /// </summary>
    [ServiceContract]
    public interface IProgressDataContract
    {
        [OperationContract]
        void UpdateProgress(bool isVisible, int progress, string title, string description);
    }
}
