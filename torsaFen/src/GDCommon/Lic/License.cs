using System;
using System.IO;
using Microsoft.Win32;

namespace torsaFen.GDCommon.Lic
{
    /// <summary>
    /// The licence of this machine: its GUID and whether an activation is stored for it.
    /// </summary>
    public class License
    {
        internal const string AppKeyPath = @"Software\torsaFen";
        internal const string ActivationKeyPath = AppKeyPath + @"\Activation";

        private string _guid;

        // True only when an activation record for this machine's GUID is stored in the registry.
        public bool IsValidLicense
        {
            get { return LicenseValidator.HasActivationRecord(GetGuid()); }
        }

        // The machine's GUID: Windows' machine GUID, else the system's machine id, else a GUID made
        // once and kept for this user.
        public string GetGuid()
        {
            if (_guid == null)
                _guid = ReadMachineGuid() ?? ReadOrCreateUserGuid();
            return _guid;
        }

        private static string ReadMachineGuid()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    {
                        var value = key?.GetValue("MachineGuid") as string;
                        Guid guid;
                        if (Guid.TryParse(value, out guid))
                            return guid.ToString();
                    }
                }
                else if (File.Exists("/etc/machine-id"))
                {
                    Guid guid;
                    if (Guid.TryParse(File.ReadAllText("/etc/machine-id").Trim(), out guid))
                        return guid.ToString();
                }
            }
            catch
            {
            }
            return null;
        }

        private static string ReadOrCreateUserGuid()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(AppKeyPath))
            {
                Guid guid;
                if (!Guid.TryParse(key.GetValue("MachineGuid") as string, out guid))
                {
                    guid = Guid.NewGuid();
                    key.SetValue("MachineGuid", guid.ToString());
                }
                return guid.ToString();
            }
        }
    }
}
