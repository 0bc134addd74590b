/*
 * Checks that Model.PathsEqual ignores letter case and a trailing separator, yet still tells a
 * folder apart from its own subfolder.
 */
using System.IO;
using JALVAVEL.Setup.UI;
using Xunit;

namespace SP.Setup.UI.Tests
{
    public class ModelTests
    {
        [Fact]
        public void PathsEqualIgnoresCaseAndTrailingSeparator()
        {
            string folder = Path.Combine(Path.GetTempPath(), "Programs", "ScanningPlugin");

            Assert.True(Model.PathsEqual(folder + Path.DirectorySeparatorChar, folder.ToUpperInvariant()));
            Assert.False(Model.PathsEqual(folder, Path.Combine(folder, "3.0")));
        }
    }
}
