using System;
using System.Configuration;
using System.IO;
using System.Xml.Linq;
using ElreNix.Interfaces;
using ElreNix.Model;

namespace ElreNix.Services.DeployManifestAccessor
{
    /// <summary>
    /// The update manifest (root elements "version" and "date") is read from the address in the
    /// ManifestPath setting: a URL or a file path, which is taken from the program's folder when it
    /// is relative.
    /// </summary>
    public class DeployManifestAccessor : IDeployManifestAccessor
    {
        public string ProgramDataLocation =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Branding.DataFolderName);

        public XDocument GetRemoteDocument()
        {
            var address = ConfigurationManager.AppSettings["ManifestPath"];
            return XDocument.Load(Uri.IsWellFormedUriString(address, UriKind.Absolute)
                ? address
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, address));
        }

        public Version GetRemoteVersion()
        {
            return Version.Parse((string) GetRemoteDocument().Root.Element("version"));
        }

        public Version GetCurrentVersion()
        {
            return typeof(DeployManifestAccessor).Assembly.GetName().Version;
        }
    }
}
