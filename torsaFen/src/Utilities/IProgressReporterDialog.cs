using System;

namespace Utilities
{
    /// <summary> What a background job may do with the window that shows its progress. </summary>
    public interface IProgressReporterDialog
    {
        /// <summary> Raised when the user cancels the job. </summary>
        event EventHandler Aborted;

        void UpdateStatus(string status);
    }
}
