using System;

namespace torsaFen.Forms.Dialogs
{
    /// <summary> Arguments handed to the job of a progress dialog. </summary>
    public class ProgressWorkerEventArgs : EventArgs
    {
        public string[] Arguments { get; set; }
    }
}
