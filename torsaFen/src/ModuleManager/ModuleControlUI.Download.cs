using System;
using System.IO;
using System.Net;
using GDPlugin;

namespace torsaFen.ModuleManager
{
    public partial class ModuleControlUI
    {
        // Copies the module package (a zip) from ModulePathRemote (a file or http address) into
        // PluginLoader.PendingDirectory; PluginLoader unpacks it into the plug-ins folder at the
        // next start. True when the package was stored.
        public bool DownloadModule()
        {
            if (String.IsNullOrEmpty(ModulePathRemote))
                return false;
            InstallProgress.Value = 0;
            InstallProgress.Visible = true;
            try
            {
                Directory.CreateDirectory(PluginLoader.PendingDirectory);
                string target = Path.Combine(PluginLoader.PendingDirectory, Path.GetFileName(new Uri(ModulePathRemote).LocalPath));
                WebRequest request = WebRequest.Create(ModulePathRemote);
                request.Timeout = 10000;
                using (WebResponse response = request.GetResponse())
                using (Stream source = response.GetResponseStream())
                using (FileStream file = File.Create(target))
                {
                    long length = response.ContentLength, done = 0;
                    byte[] buffer = new byte[16384];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, read);
                        done += read;
                        if (length > 0)
                        {
                            InstallProgress.Value = (int)Math.Min(InstallProgress.Maximum, done * InstallProgress.Maximum / length);
                            InstallProgress.Refresh();
                        }
                    }
                }
                // The full bar stays as the sign of a package waiting for the reload.
                InstallProgress.Value = InstallProgress.Maximum;
                LBL_Title.Text = _title + " - Pending... Reload required...";
                return true;
            }
            catch
            {
                InstallProgress.Visible = false;
                return false;
            }
        }
    }
}
