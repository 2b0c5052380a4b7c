using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DarkUI.Controls;
using DarkUI.Docking;
using Newtonsoft.Json;
using Utilities;

namespace torsaFen.ModuleManager
{
    /// <summary>
    /// Document page "ModuleManagerUI": one card per package of the module repository, with the
    /// version installed in the plug-ins folder. The repository is the setting "ModuleRepository"
    /// (a folder, relative to the program's folder or absolute, or an http(s) address; by default
    /// modules/ beside torsaFen.exe); it holds the packages (zip) and the catalogue modules.json,
    /// a JSON list of ModulePackage whose Metadata is a ModuleData in JSON and PackageContents the
    /// package's name in the repository.
    /// </summary>
    public class ModuleManagerUI : DarkDocument
    {
        public const string CatalogueFileName = "modules.json";

        private Panel ModulesPanel;
        private DarkLabel LBL_Status;
        private DarkButton BTN_Reload;

        public ModuleManagerUI()
        {
            DockText = "Manage extensions";
            InitializeComponent();
            ShowModules();
        }

        private void InitializeComponent()
        {
            ModulesPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            var top = new Panel { Dock = DockStyle.Top, Height = 34, Padding = new Padding(4) };
            BTN_Reload = new DarkButton { Text = "Reload", Dock = DockStyle.Right, Width = 90 };
            LBL_Status = new DarkLabel { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            // Installs and uninstalls take effect at the next start; Reload restarts with this page open.
            BTN_Reload.Click += (s, e) => MainView.GetInstance()?.RestartApp();
            top.Controls.Add(LBL_Status);
            top.Controls.Add(BTN_Reload);
            Controls.Add(ModulesPanel);
            Controls.Add(top);
        }

        public static Uri GetRepository()
        {
            string address = Settings.Instance["ModuleRepository"];
            if (String.IsNullOrWhiteSpace(address))
                address = "modules";
            if (address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return new Uri(address.TrimEnd('/') + "/");
            return new Uri(Path.GetFullPath(Path.Combine(Settings.GetRunningDirectory(), address)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
        }

        private void ShowModules()
        {
            Uri repository = GetRepository();
            List<ModulePackage> packages;
            try
            {
                WebRequest request = WebRequest.Create(new Uri(repository, CatalogueFileName));
                request.Timeout = 10000;
                using (WebResponse response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    packages = JsonConvert.DeserializeObject<List<ModulePackage>>(reader.ReadToEnd()) ?? new List<ModulePackage>();
            }
            catch (Exception ex)
            {
                LBL_Status.Text = "Module repository " + repository + " not available: " + ex.Message;
                return;
            }
            if (packages.Count == 0)
                LBL_Status.Text = "No modules in " + repository;

            Dictionary<Guid, string> installed = ReadInstalledVersions();
            foreach (ModulePackage package in packages)
            {
                ModuleData module = JsonConvert.DeserializeObject<ModuleData>(package.Metadata ?? "{}") ?? new ModuleData();
                installed.TryGetValue(module.Guid, out string installedVersion);
                var card = new ModuleControlUI
                {
                    Title = package.PackageTitle ?? module.Title,
                    Description = package.PackageDescription ?? module.Description,
                    Company = module.Company,
                    Version = module.AssemblyVersion,
                    InstalledVersion = installedVersion,
                    GuidString = module.Guid.ToString(),
                    ModulePathRemote = new Uri(repository, package.PackageContents).AbsoluteUri,
                    ProductName = module.ProductName
                };
                card.BTN_Install.Visible = installedVersion == null;
                card.BTN_Uninstall.Visible = installedVersion != null;
                // Cards docked at the top take the page's width; the first card added stays on top.
                card.Dock = DockStyle.Top;
                ModulesPanel.Controls.Add(card);
                card.BringToFront();
            }
        }

        // Guid attribute -> assembly version of the DLLs in the plug-ins folder.
        private static Dictionary<Guid, string> ReadInstalledVersions()
        {
            var versions = new Dictionary<Guid, string>();
            string pluginsDir = Settings.GetUserPluginsDirectory();
            if (!Directory.Exists(pluginsDir))
                return versions;
            foreach (string file in Directory.GetFiles(pluginsDir, "*.dll"))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    var guid = assembly.GetCustomAttribute<GuidAttribute>();
                    if (guid != null)
                        versions[new Guid(guid.Value)] = assembly.GetName().Version.ToString();
                }
                catch
                {
                    // Not a .NET assembly (e.g. a native helper of a plug-in).
                }
            }
            return versions;
        }
    }
}
