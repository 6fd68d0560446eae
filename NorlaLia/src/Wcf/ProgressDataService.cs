/*
 * Copies each progress report from another process into the application's IProgressData.
 */
using WelbeLio.App;
using WelbeLio.ProgressBar;

namespace NorlaLia.Wcf
{
    public class ProgressDataService : IProgressDataContract
    {
        public void UpdateProgress(bool isVisible, int progress, string title, string description)
        {
            IProgressData progressData = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
            // Without a registered IProgressData, the report is dropped.
            if (progressData == null)
                return;
            progressData.Title = title;
            progressData.Description = description;
            progressData.Progress = progress;
            progressData.IsVisible = isVisible;
        }
    }
}
