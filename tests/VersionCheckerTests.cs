/*
 * Checks that HasNewVersion reports a newer published version but not an older one, and fails on a
 * malformed manifest, by rewriting the output folder's test manifest between calls on one checker.
 */
using System;
using System.IO;
using ElreNix.Services.VersionCheckerManager;
using Xunit;

namespace ElreNix.Tests
{
    public class VersionCheckerTests
    {
        private static void PublishManifest(string text)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-manifest.xml"), text);
        }

        [Fact]
        public void HasNewVersionComparesThePublishedVersionWithTheInstalledOne()
        {
            var checker = new VersionCheckerManager();

            PublishManifest("<manifest><version>99.0.0.0</version><date>2026-12-14</date></manifest>");
            Assert.True(checker.HasNewVersion());

            PublishManifest("<manifest><version>1.0.0.0</version><date>2026-12-14</date></manifest>");
            Assert.False(checker.HasNewVersion());

            PublishManifest("<manifest><version>");
            // An unclosed manifest must throw; ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => checker.HasNewVersion());
        }
    }
}
