using System.Windows.Forms;

namespace torsaFen.MissionStorage
{
    /// <summary>Mission exchange with the vehicle (mission, fence and rally lists).</summary>
    public partial class Mission
    {
        private volatile bool cancelRequested;

        /// <summary>Asks a running upload or download to stop.</summary>
        public void DoCancel()
        {
            cancelRequested = true;
        }

        public bool UploadWPS(ProgressBar progressBar)
        {
            return false;
        }

        public bool DownloadWPS(ProgressBar progressBar)
        {
            return false;
        }
    }
}
