/*
 * Runs the proxy importer executable end to end: each run sets ProxyEnable and ProxyServer in the
 * current user's Internet Settings, deletes the output file, and runs the executable in a fresh
 * application domain. The test judges the result only by whether the file exists and which lines
 * it holds.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ElreNix.Tests
{
    public class ProxySettingImporterTests
    {
        private static readonly string DataFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "i3LM", "proxyAutodetect.dat");

        /// <summary>
        /// A null proxyServer removes the value, and DeleteValue with false does not throw when it
        /// is already absent.
        /// </summary>
        private static void RunImporter(object proxyEnable, string proxyServer = "proxy.local:8080")
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
            {
                key.SetValue("ProxyEnable", proxyEnable);
                if (proxyServer == null)
                {
                    key.DeleteValue("ProxyServer", false);
                }
                else
                {
                    key.SetValue("ProxyServer", proxyServer);
                }

                key.Flush();
            }

            // Deleting first means a missing file afterwards shows that this run wrote nothing.
            File.Delete(DataFile);
            var domain = AppDomain.CreateDomain("importer");
            try
            {
                domain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElreNix.ProxySettingImporter.exe"));
            }
            finally
            {
                // Unloading in finally drops the importer's static state even when it throws, so
                // every run starts clean.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void WritesAddressAndPortWhenProxyIsEnabledAndNothingOtherwise()
        {
            RunImporter(1);
            Assert.Equal(new[] {"proxy.local", "8080"}, File.ReadAllLines(DataFile));

            RunImporter(0);
            Assert.False(File.Exists(DataFile));

            RunImporter(1, null);
            Assert.False(File.Exists(DataFile));

            // A server without a port: the proxy's default port 80.
            RunImporter(1, "proxy.local");
            Assert.Equal(new[] {"proxy.local", "80"}, File.ReadAllLines(DataFile));
        }
    }
}
