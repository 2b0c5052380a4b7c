/*
 * Each instance represents one module's row in the module manager. Setting its properties fills
 * the labels, and the Version and InstalledVersion pair decides whether an update is offered.
 * Version must be assigned before InstalledVersion, because the comparison reads the stored
 * version string. The three buttons are wired once in the constructor. Install and update go
 * through DownloadModule and show an error box on failure, while uninstall only records the
 * product name in a file and marks the row as pending a reload.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DarkUI.Forms;
using Utilities;

namespace torsaFen.ModuleManager
{
    public partial class ModuleControlUI : UserControl
    {
        #region Properties

        /// <summary>
        /// These backing fields are kept alongside the labels because the labels show prefixed or
        /// altered text, such as "Version: 1.2".
        /// </summary>
        private string _title, _version, _installedVersion, _guid_string;
        private bool _isInstalled;
        public string Title 
        { 
            get => _title; 
            set { LBL_Title.Text = _title = value; } 
        }
        public string Description { get => LBL_Description.Text; set => LBL_Description.Text = value; }
        public string Company { get => LBL_CompanyName.Text; set => LBL_CompanyName.Text = value; }
        public string Version 
        { 
            get => _version; 
            set { LBL_Version.Text = "Version: " + (_version = value); } 
        }
        public string InstalledVersion 
        { 
            get => _installedVersion; 
            set 
            {
                _installedVersion = value;
                // With no installed version there is nothing to update, so the update button and
                // the installed label are both hidden.
                if (string.IsNullOrEmpty(_installedVersion))
                {
                    BTN_Update.Visible = false;
                    LBL_InstalledVersion.Visible = false;
                }
                else
                {
                    LBL_InstalledVersion.Text = "Installed: " + _installedVersion;
                    bool allow = true;
                    try
                    {
                        // The parts are compared as numbers from the left, a missing part as 0, so
                        // "1.10" is newer than "1.9" and "2.0" newer than "1.10".
                        int[] numVer = _version.Split('.').Select(int.Parse).ToArray();
                        int[] numINS = _installedVersion.Split('.').Select(int.Parse).ToArray();
                        // For example, version "1.2" against installed "1.2.1" is padded to 1,2,0
                        // against 1,2,1, and the first nonzero comparison is -1, so no update is
                        // offered. Equal versions give only zeros, FirstOrDefault returns 0, and
                        // the button stays hidden.
                        allow = Enumerable.Range(0, Math.Max(numVer.Length, numINS.Length))
                            .Select(i => (i < numVer.Length ? numVer[i] : 0).CompareTo(i < numINS.Length ? numINS[i] : 0))
                            .FirstOrDefault(c => c != 0) > 0;
                    }
                    catch
                    {
                        // A part that is not an integer, or a Version that was never set, ends up
                        // here and hides the update button.
                        allow = false;
                    }

                    BTN_Update.Visible = allow;
                    LBL_InstalledVersion.Visible = true;
                } 
            } 
        }
        public string GuidString 
        { 
            get => _guid_string; 
            set { GUID_Label.Text = "GUID: " + (_guid_string = value); } 
        }
        public bool IsInstalled 
        { 
            get => _isInstalled;
            // Any assignment, whether true or false, hides all three action buttons.
            set { _isInstalled = value; BTN_Install.Visible = false; BTN_Update.Visible = false; BTN_Uninstall.Visible = false; }
        }
        public string ModulePathRemote { get; set; }
        public string ProductName { get; set; }

        #endregion

        public ModuleControlUI()
        {
            // The buttons are created here, and HookEvents needs them to exist.
            InitializeComponent();
            HookEvents();
        }

        #region Events

        private void HookEvents()
        {
            BTN_Install.Click += BTN_Install_Click;
            BTN_Update.Click += BTN_Update_Click;
            BTN_Uninstall.Click += BTN_Uninstall_Click;
        }

        private void BTN_Uninstall_Click(object sender, EventArgs e)
        {
            // Appends ProductName as one line to the deletion list in the user data directory,
            // creating the file on first use.
            string dataDir = Settings.GetUserDataDirectory();
            string toUninstallFile = Path.Combine(dataDir, "to_be_deleted.txt");
            if (!File.Exists(toUninstallFile))
            {
                using (StreamWriter sw = File.CreateText(toUninstallFile))
                {
                    sw.WriteLine(ProductName);
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(toUninstallFile))
                {
                    sw.WriteLine(ProductName);
                }
            }

            // BeginInvoke queues the title change on the UI thread, so it runs after this handler
            // returns.
            this.BeginInvoke((MethodInvoker)(() => { LBL_Title.Text = _title + " - Pending... Reload required..."; }));
            // Hiding every button means this row cannot add the module to the list again.
            IsInstalled = false;
        }

        private void BTN_Update_Click(object sender, EventArgs e)
        {
            // A failed update keeps the button, so the user can retry.
            if (DownloadModule())
                BTN_Update.Visible = false;
            else
                DarkMessageBox.ShowError("Unable to download " + _title + ". Please retry.", "Module update");
        }

        private void BTN_Install_Click(object sender, EventArgs e)
        {            
            if (DownloadModule())
                IsInstalled = true;
            else
                DarkMessageBox.ShowError("Unable to download " + _title + ". Please retry.", "Module install");
            // The update button is hidden whether or not the download succeeded.
            BTN_Update.Visible = false;
        }

        #endregion
    }
}
