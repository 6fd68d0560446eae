using SolveAPI.Entities;

namespace SolveAPI
{
    /// <summary>
    /// Called when ExecuteTroubleshooterAsync finishes, with the result code in SolveEventArgs.
    /// </summary>
    public delegate void ExecuteTroubleshooterCompletedEventHandler(object sender, SolveEventArgs e);

    public delegate void VCCFinishEventHandler();

    public delegate void VECFinishEventHandler();

    /// <summary>
    /// Entry point for the help tool: lists categories and fixers, runs a fixer in the background
    /// and checks for or starts the companion VCC, VEC and support apps.
    /// </summary>
    public interface ISolve
    {
        /// <summary>
        /// Raised when the VCC application finishes; handlers take no arguments.
        /// </summary>
        event VCCFinishEventHandler VCCFinishEvent;

        /// <summary>
        /// Raised when the VEC application finishes.
        /// </summary>
        event VECFinishEventHandler VECFinishEvent;

        /// <summary>
        /// Get a list of top level categories
        /// </summary>
        TroubleshooterCategory[] GetCategories();

        /// <summary>
        /// Get a list of troubleshooters for a given category
        /// </summary>
        TroubleshooterEntity[] GetEntitiesForCategory(TroubleshooterCategory category);

        /// <summary>
        /// Run a specific troubleshooter
        /// </summary>
        void ExecuteTroubleshooterAsync(TroubleshooterEntity troubleshooter, ExecuteTroubleshooterCompletedEventHandler onComplete, bool bRemove = false);

        /// <summary>
        /// Check if VEC is installed
        /// </summary>
        /// <returns>True or false that VEC is installed</returns>
        bool IsVECInstalled();

        /// <summary>
        /// Launch VEC application
        /// </summary>
        void LaunchVEC();

        /// <summary>
        /// Check if VCC is installed
        /// </summary>
        /// <returns>True or false that VCC is installed></returns>
        bool IsVCCInstalled();

        /// <summary>
        /// Check suport pen or not
        /// </summary>
        /// <returns>True or false that Suport pen or not</returns>
        bool IsSupportPen();

        /// <summary>
        /// Launch VCC application
        /// </summary>
        void LaunchVCC();

        /// <summary>
        /// Launch Sony Support
        /// </summary>
        void LaunchSupport();

        /// <summary>
        /// Clear the post list
        /// </summary>
        void ClearPostList();

        /// <summary>
        /// Resume the operation of RunFlightDataRecorder
        /// </summary>
        void RunFlightDataRecorder();

        /// <summary>
        /// Set the lock to no lock
        /// </summary>
        void ReleaseMyLock();

        /// <summary>
        /// Check the PELVOVAN Manual is intalled or not
        /// </summary>
        bool IsPELVOVANManualVisible();

        /// <summary>
        /// Check the Support is intalled or not
        /// </summary>
        bool IsSupportVisible();
    }
}
