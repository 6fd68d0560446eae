/*
 * Declares the callback that receives the result code of a finished care operation.
 */
namespace OneClickCareAPI
{
    public interface IOneClickCarePresentation
    {
        /// <summary>
        /// When no fix type is passed, the fix type is FixType.All.
        /// </summary>
        void UpdateCompletedOperation(int result, OCCOperation operation, FixType fix = FixType.All);
    }
}
