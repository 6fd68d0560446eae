using System.Threading;
using OneClickCareAPI;

namespace OneClickCare.Tests
{
    /// <summary>
    /// Stands where the one-click view model receives the end of each operation.
    /// </summary>
    internal class Presentation : IOneClickCarePresentation
    {
        public readonly AutoResetEvent Done = new AutoResetEvent(false);
        public int Result;
        public OCCOperation Operation;

        public void UpdateCompletedOperation(int result, OCCOperation operation, FixType fix = FixType.All)
        {
            Result = result;
            Operation = operation;
            Done.Set();
        }
    }
}
