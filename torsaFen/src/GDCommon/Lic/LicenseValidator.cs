using System;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;
using Utilities;

namespace torsaFen.GDCommon.Lic
{
    /// <summary>
    /// Asks the licence server about a machine GUID and keeps the activation record in the registry.
    /// The server address is the setting "LicenseServer". Only an HTTP 200 answer whose body is
    /// "ACCEPTED" is an acceptance; no answer or any other answer is a refusal.
    /// </summary>
    public class LicenseValidator
    {
        private const string DefaultServer = "http://127.0.0.1:8080/";
        private const int TimeoutMs = 10000;

        private static LicenseValidator _instance;

        public static LicenseValidator Instance()
        {
            if (_instance == null)
                _instance = new LicenseValidator();
            return _instance;
        }

        // Whether the server still accepts the licence of this GUID.
        public bool Validate(string guid)
        {
            return Ask("license/validate", "guid=" + Uri.EscapeDataString(guid));
        }

        // Asks the server to activate the GUID with the key; on acceptance the activation record
        // is stored.
        public bool Activate(string guid, string activationKey)
        {
            if (!Ask("license/activate", "guid=" + Uri.EscapeDataString(guid) + "&key=" + Uri.EscapeDataString(activationKey ?? "")))
                return false;
            using (var key = Registry.CurrentUser.CreateSubKey(License.ActivationKeyPath))
                key.SetValue(guid, activationKey);
            return true;
        }

        public void RemoveRegistryEntry(string guid)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(License.ActivationKeyPath, true))
                key?.DeleteValue(guid, false);
        }

        internal static bool HasActivationRecord(string guid)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(License.ActivationKeyPath))
                return key?.GetValue(guid) != null;
        }

        private static string ServerAddress()
        {
            string address = null;
            try
            {
                address = Settings.Instance["LicenseServer"];
            }
            catch
            {
            }
            if (String.IsNullOrWhiteSpace(address))
                address = DefaultServer;
            return address.EndsWith("/") ? address : address + "/";
        }

        private static bool Ask(string path, string form)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(ServerAddress() + path);
                request.Method = "POST";
                request.Timeout = TimeoutMs;
                request.ReadWriteTimeout = TimeoutMs;
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.UTF8.GetBytes(form);
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return response.StatusCode == HttpStatusCode.OK && reader.ReadToEnd().Trim() == "ACCEPTED";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
