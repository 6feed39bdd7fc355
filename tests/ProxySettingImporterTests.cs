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

        private static void RunImporter(object proxyEnable)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
            {
                key.SetValue("ProxyEnable", proxyEnable);
                key.SetValue("ProxyServer", "proxy.local:8080");
                key.Flush();
            }

            File.Delete(DataFile);
            var domain = AppDomain.CreateDomain("importer");
            try
            {
                domain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ElreNix.ProxySettingImporter.exe"));
            }
            finally
            {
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
        }
    }
}
