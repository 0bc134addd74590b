/*
 * Checks wiring that only fails at run time: the shipped BootstrapperCore.config must name the
 * assembly whose BootstrapperApplication attribute points at App, and OSVERSIONINFOEX must marshal
 * to its native size.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using JALVAVEL.Setup.UI;
using Xunit;

namespace SP.Setup.UI.Tests
{
    public class StartTests
    {
        [Fact]
        public void ShippedConfigNamesTheAssemblyWhoseAttributeNamesApp()
        {
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootstrapperCore.config"));
            // SelectSingleNode returns null when the path matches nothing, so a renamed element
            // fails here with a NullReferenceException.
            string assemblyName = config.SelectSingleNode("/configuration/wix.bootstrapper/host/@assemblyName").Value;

            Assembly assembly = Assembly.Load(assemblyName);
            // Same, not Equal: the assembly the config names must be the very one under test.
            Assert.Same(typeof(BootstrapperApplicationData).Assembly, assembly);

            // Read as data only: loading App itself would pull in WPF.
            CustomAttributeData attribute = assembly.GetCustomAttributesData()
                .Single(a => a.AttributeType.FullName == "Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplicationAttribute");
            Assert.Equal("JALVAVEL.Setup.UI.App", ((Type)attribute.ConstructorArguments[0].Value).FullName);
        }

        /// <summary>
        /// The expected size sums to 20 + 256 + 6 + 2 = 284 bytes, so a field of the wrong width or
        /// a narrow string buffer changes the marshalled size.
        /// </summary>
        [Fact]
        public void OsVersionInfoHasTheSizeOfTheWideNativeStructure()
        {
            // RTL_OSVERSIONINFOEXW: five ULONGs, WCHAR[128], three USHORTs and two UCHARs.
            Assert.Equal(5 * 4 + 128 * 2 + 3 * 2 + 2, Marshal.SizeOf(typeof(OsVersion.OSVERSIONINFOEX)));
        }
    }
}
