/*
 * Contract for the deploy manifest: the program data location, the remote document, and the remote
 * and current versions.
 */
using System;
using System.Xml.Linq;

namespace ElreNix.Interfaces
{
    public interface IDeployManifestAccessor
    {
        string ProgramDataLocation { get; }
        XDocument GetRemoteDocument();
        Version GetRemoteVersion();
        Version GetCurrentVersion();
    }
}
