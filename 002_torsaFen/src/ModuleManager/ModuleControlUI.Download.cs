using System;
using System.IO;
using System.Net;
using GDPlugin;

namespace torsaFen.ModuleManager
{
    public partial class ModuleControlUI
    {
        // Downloads the module package (a zip) from ModulePathRemote into the plug-ins' pending
        // folder; PluginLoader unpacks it at the next start. True when the package was stored.
        public bool DownloadModuleAndExtract()
        {
            if (String.IsNullOrEmpty(ModulePathRemote))
                return false;
            InstallProgress.Value = 0;
            InstallProgress.Visible = true;
            try
            {
                Directory.CreateDirectory(PluginLoader.PendingDirectory);
                string name = String.IsNullOrEmpty(GuidString) ? Path.GetFileNameWithoutExtension(ModulePathRemote) : _guid_string;
                string target = Path.Combine(PluginLoader.PendingDirectory, name + ".zip");
                using (var client = new WebClient())
                    client.DownloadFile(ModulePathRemote, target);
                InstallProgress.Value = InstallProgress.Maximum;
                LBL_Title.Text = _title + " - Pending... Reload required...";
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                InstallProgress.Visible = false;
            }
        }
    }
}
