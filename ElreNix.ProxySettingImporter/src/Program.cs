/*
 * Copies the current user's enabled Windows proxy setting into a data file. Main reads ProxyEnable
 * and ProxyServer from the registry and stops without writing when the key is missing, the proxy
 * is off or no server is set; otherwise it writes the host on one line and the port on the next.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace ElreNix.ProxySettingImporter
{
    class Program
    {
        static void Main(string[] args)
        {
            // The result is null when the Internet Settings key does not exist.
            RegistryKey proxySettingsKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", writable: true);
            if (proxySettingsKey == null)
            {
                return;
            }

            var proxyEnable = proxySettingsKey.GetValue("ProxyEnable");
            // Only the exact value 1 counts as enabled, so a missing or different value ends the
            // run.
            if (proxyEnable == null || proxyEnable.ToString() != "1")
            {
                return;
            }

            var proxyServer = proxySettingsKey.GetValue("ProxyServer");
            // No proxy server to copy: exits without writing anything.
            if (proxyServer == null)
            {
                return;
            }

            // A server without a port takes port 80, the default port of an HTTP proxy.
            if (!proxyServer.ToString().Contains(":"))
            {
                proxyServer += ":80";
            }

            StringBuilder sb = new StringBuilder();
            // Splitting at the last colon puts the text after it in port, so "proxy.example:8080"
            // gives address "proxy.example" and port "8080".
            string port = proxyServer.ToString().Substring(proxyServer.ToString().LastIndexOf(":") + 1);
            string address = proxyServer.ToString().Substring(0, proxyServer.ToString().LastIndexOf(":"));
            sb.AppendLine(address);
            sb.AppendLine(port);

            // The folder sits under the machine-wide application data folder rather than a
            // per-user one.
            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "i3LM");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // WriteAllText replaces any earlier file, so it holds only the latest setting.
            File.WriteAllText(Path.Combine(path, "proxyAutodetect.dat"), sb.ToString());
        }
    }
}
