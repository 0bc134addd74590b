/*
 * Checks RegistryWrap's reads, writes and value deletion under a GUID-named key, so tests never
 * see each other's data. xUnit creates one instance per test and calls Dispose after it, which
 * removes the whole shared parent key.
 */
using System;
using JALVAVEL.Setup.UI;
using Microsoft.Win32;
using Xunit;

namespace SP.Setup.UI.Tests
{
    // Runs against Mono's file-backed registry, under a key of its own in CurrentUser.
    public class RegistryWrapTests : IDisposable
    {
        /// <summary>
        /// Format N gives 32 hex digits with no hyphens or braces, so the name stays one plain key
        /// segment.
        /// </summary>
        private readonly string root = @"Software\SP.Setup.UI.Tests\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            using (RegistryKey software = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.CurrentUser, "Software", true))
            {
                // Passing false keeps DeleteSubKeyTree from throwing when the parent key is
                // already gone.
                software.DeleteSubKeyTree("SP.Setup.UI.Tests", false);
            }
        }

        [Fact]
        public void GetStringValueGivesTheDefaultForAMissingKeyOrValue()
        {
            RegistryWrap.SetValue(RegistryWrap.KeyLocation.CurrentUser, root, "InstallDir", "/opt/scanning");

            Assert.Equal("/opt/scanning", RegistryWrap.GetStringValue(RegistryWrap.KeyLocation.CurrentUser, root, "InstallDir", "0"));
            // The default comes back both for a missing value in an existing key and for a key
            // that does not exist.
            Assert.Equal("0", RegistryWrap.GetStringValue(RegistryWrap.KeyLocation.CurrentUser, root, "DisableMsi", "0"));
            Assert.Equal("0", RegistryWrap.GetStringValue(RegistryWrap.KeyLocation.CurrentUser, root + @"\Missing", "DisableMsi", "0"));
        }

        [Fact]
        public void DeleteValueRemovesEmptiedParentsUpToOneWithData()
        {
            RegistryWrap.SetValue(RegistryWrap.KeyLocation.CurrentUser, root, "Keep", "yes");
            RegistryWrap.SetValue(RegistryWrap.KeyLocation.CurrentUser, root + @"\A\B", "Value", "1");

            // Removing the only value in A\B empties B and then A, so both go, but the climb stops
            // at root because root still holds Keep.
            RegistryWrap.DeleteValue(RegistryWrap.KeyLocation.CurrentUser, root + @"\A\B", "Value");

            using (RegistryKey a = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.CurrentUser, root + @"\A"))
            {
                Assert.Null(a);
            }
            Assert.Equal("yes", RegistryWrap.GetStringValue(RegistryWrap.KeyLocation.CurrentUser, root, "Keep", null));

            // A value that is already gone still lets the emptied key be removed.
            RegistryWrap.CreateRegistryKey(RegistryWrap.KeyLocation.CurrentUser, root + @"\C").Dispose();
            RegistryWrap.DeleteValue(RegistryWrap.KeyLocation.CurrentUser, root + @"\C", "Value");
            using (RegistryKey c = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.CurrentUser, root + @"\C"))
            {
                Assert.Null(c);
            }
        }
    }
}
