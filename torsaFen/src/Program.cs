using System;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // "--module_manager" is what MainView.RestartApp passes to reopen the module manager.
            Application.Run(new MainView(startModuleManager: args.Contains("--module_manager"), ignoreLicenseCheck: false, args));
        }
    }
}
