using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Utilities;

namespace torsaFen.Forms
{
    /// <summary>
    /// Asks the update service for the latest version and runs its installer, downloaded from
    /// updateURL + UpdateFile. The setting "UpdateServer" (e.g. "http://host:port") replaces the
    /// server part of the addresses the caller gives.
    /// </summary>
    public class UpdateWizard : IDisposable
    {
        private readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public string updateURL { get; set; }
        public string UpdateFile { get; set; }
        public bool updateFailed { get; private set; }

        // Runs on the thread pool, so waiting for .Result on the UI thread does not deadlock.
        public Task<SoftwareVersion> CheckForUpdateService(string serviceURL)
        {
            return Task.Run(async () =>
            {
                string json = await _client.GetStringAsync(OnServer(serviceURL)).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<SoftwareVersion>(json);
            });
        }

        public void doUpdate()
        {
            updateFailed = false;
            try
            {
                string installer = Path.Combine(Path.GetTempPath(), UpdateFile);
                byte[] data = Task.Run(() => _client.GetByteArrayAsync(OnServer(updateURL + UpdateFile))).Result;
                File.WriteAllBytes(installer, data);
                Process.Start(new ProcessStartInfo(installer) { UseShellExecute = true });
            }
            catch
            {
                updateFailed = true;
            }
        }

        private static string OnServer(string url)
        {
            string server = Settings.Instance["UpdateServer"];
            return String.IsNullOrWhiteSpace(server) ? url : server.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
