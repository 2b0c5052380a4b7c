using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using DarkUI.Controls;
using DarkUI.Docking;
using Newtonsoft.Json;
using Utilities;

namespace torsaFen.ModuleManager
{
    /// <summary>
    /// Document page "ModuleManagerUI": one card per module, installed (the DLLs of the plug-ins
    /// folder) or offered by the module repository (setting "ModuleRepository": a JSON list of
    /// ModulePackage, whose Metadata is a ModuleData in JSON and PackageContents the package URL).
    /// </summary>
    public class ModuleManagerUI : DarkDocument
    {
        private const string DefaultRepository = "http://127.0.0.1:8080/modules";

        private FlowLayoutPanel ModulesPanel;
        private List<ModuleData> _installed;
        private bool _repositoryAsked;
        private DarkLabel LBL_Status;
        private DarkButton BTN_Reload;

        public ModuleManagerUI()
        {
            DockText = "Manage extensions";
            InitializeComponent();
            ShowModules();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!_repositoryAsked)
            {
                _repositoryAsked = true;
                AskRepository();
            }
        }

        private void InitializeComponent()
        {
            ModulesPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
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

        private void ShowModules()
        {
            _installed = ReadInstalledModules();
            foreach (var module in _installed)
                AddCard(module, module.AssemblyVersion, null, true);
        }

        // The repository's modules are added when its answer comes, on the UI thread.
        private void AskRepository()
        {
            LBL_Status.Text = "Asking the module repository...";
            Task.Run(() => ReadRepository()).ContinueWith(t =>
            {
                if (IsDisposed || !IsHandleCreated)
                    return;
                BeginInvoke((MethodInvoker)(() =>
                {
                    if (t.IsFaulted)
                    {
                        LBL_Status.Text = "Module repository not available.";
                        return;
                    }
                    LBL_Status.Text = "";
                    foreach (var package in t.Result)
                    {
                        ModuleData module = JsonConvert.DeserializeObject<ModuleData>(package.Metadata ?? "{}") ?? new ModuleData();
                        if (String.IsNullOrEmpty(module.Title))
                            module.Title = package.PackageTitle;
                        if (String.IsNullOrEmpty(module.Description))
                            module.Description = package.PackageDescription;
                        ModuleData local = _installed.FirstOrDefault(m => m.Guid == module.Guid);
                        if (local != null)
                        {
                            // The installed card is replaced by the repository's, which can offer an update.
                            RemoveCard(local.Guid);
                            AddCard(module, local.AssemblyVersion, package.PackageContents, true);
                        }
                        else
                            AddCard(module, null, package.PackageContents, false);
                    }
                }));
            });
        }

        private void AddCard(ModuleData module, string installedVersion, string packageUrl, bool isInstalled)
        {
            var card = new ModuleControlUI
            {
                Title = module.Title,
                Description = module.Description,
                Company = module.Company,
                Version = module.AssemblyVersion,
                InstalledVersion = installedVersion,
                GuidString = module.Guid.ToString(),
                ModulePathRemote = packageUrl,
                ProductName = module.ProductName,
                Tag = module.Guid
            };
            card.BTN_Install.Visible = !isInstalled && !String.IsNullOrEmpty(packageUrl);
            card.BTN_Uninstall.Visible = isInstalled;
            ModulesPanel.Controls.Add(card);
        }

        private void RemoveCard(Guid guid)
        {
            foreach (Control card in ModulesPanel.Controls.Cast<Control>().Where(c => guid.Equals(c.Tag)).ToList())
            {
                ModulesPanel.Controls.Remove(card);
                card.Dispose();
            }
        }

        private static List<ModuleData> ReadInstalledModules()
        {
            var modules = new List<ModuleData>();
            string pluginsDir = Settings.GetUserPluginsDirectory();
            if (!Directory.Exists(pluginsDir))
                return modules;
            foreach (string file in Directory.GetFiles(pluginsDir, "*.dll"))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    var guid = assembly.GetCustomAttribute<GuidAttribute>();
                    modules.Add(new ModuleData
                    {
                        Title = assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assembly.GetName().Name,
                        ProductName = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name,
                        Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description,
                        Company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company,
                        Guid = guid != null ? new Guid(guid.Value) : Guid.Empty,
                        AssemblyVersion = assembly.GetName().Version.ToString(),
                        AssemblyFileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version,
                        FilePathUri = new Uri(file).AbsoluteUri
                    });
                }
                catch
                {
                    // Not a .NET assembly (e.g. a native helper of a plug-in).
                }
            }
            return modules;
        }

        private static List<ModulePackage> ReadRepository()
        {
            string address = Settings.Instance["ModuleRepository"];
            if (String.IsNullOrWhiteSpace(address))
                address = DefaultRepository;
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                string json = client.GetStringAsync(address).ConfigureAwait(false).GetAwaiter().GetResult();
                return JsonConvert.DeserializeObject<List<ModulePackage>>(json) ?? new List<ModulePackage>();
            }
        }
    }
}
