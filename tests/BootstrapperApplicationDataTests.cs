/*
 * Checks the lookups BootstrapperApplicationData answers from a manifest XML deployed beside the
 * test assembly: package display names, installed sizes, product codes and a bundle property. Each
 * test calls Load for its own instance, so tests share no state.
 */
using System;
using System.IO;
using System.Xml;
using JALVAVEL.Setup.UI;
using Xunit;

namespace SP.Setup.UI.Tests
{
    public class BootstrapperApplicationDataTests
    {
        /// <summary>
        /// The fixture is resolved from the base directory, so the runner's current folder does not
        /// matter; if the file is not copied to the output, XmlDocument.Load throws.
        /// </summary>
        private static BootstrapperApplicationData Load()
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootstrapperApplicationData.xml"));
            return new BootstrapperApplicationData(document);
        }

        [Fact]
        public void DisplayNameFallsBackToThePackageId()
        {
            BootstrapperApplicationData data = Load();

            // An id with a display name gets that name, while one without, or one not in the data
            // at all, gets its own id back.
            Assert.Equal("Scanning Plugin", data.GetPackageDisplayName("ScanningPluginLM"));
            Assert.Equal("ScanningPlugin", data.GetPackageDisplayName("ScanningPlugin"));
            Assert.Equal("Unknown", data.GetPackageDisplayName("Unknown"));
        }

        [Fact]
        public void InstalledSizeIsZeroWhenMissingOrNotANumber()
        {
            BootstrapperApplicationData data = Load();

            Assert.Equal(52428800, data.GetPackageInstalledSize("ScanningPluginLM"));
            Assert.Equal(0, data.GetPackageInstalledSize("ScanningPlugin"));
            Assert.Equal(0, data.GetPackageInstalledSize("NetFx472Redist"));
        }

        [Fact]
        public void ProductCodeOnlyForMsiAndThrowsForAnUnknownPackage()
        {
            BootstrapperApplicationData data = Load();

            // A package that is not MSI gives an empty string, but an unlisted id throws instead
            // of falling back as display names do.
            Assert.Equal("{0A1B2C3D-4E5F-4071-8293-A4B5C6D7E8F9}", data.GetProductCode("ScanningPluginLM"));
            Assert.Equal("", data.GetProductCode("NetFx472Redist"));
            Assert.ThrowsAny<Exception>(() => data.GetProductCode("Unknown"));
        }

        [Fact]
        public void BundlePropertyIsRead()
        {
            Assert.Equal("Scanning Plugin Setup", Load().GetBundleDisplayName());
        }
    }
}
