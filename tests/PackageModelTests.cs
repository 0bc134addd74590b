/*
 * Exercises PackageModel and Constants together: which package counts as main depends on the
 * static Model.IsPerMachine, and IsProductInstalled reads the detected state of that main package.
 * Detected builds a model holding both the LM and CU packages with the given states.
 */
using System.Collections.Generic;
using JALVAVEL.Setup.UI;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace SP.Setup.UI.Tests
{
    // Model.IsPerMachine is static, so every test that sets it stays in this one class.
    public class PackageModelTests
    {
        /// <summary>
        /// Both packages are added before their states, because AddPackageState throws
        /// KeyNotFoundException for an id never added, as the last test shows.
        /// </summary>
        private static PackageModel Detected(PackageState lmState, PackageState cuState)
        {
            PackageModel model = new PackageModel();
            model.AddPackage(Constants.AdPackageNameLM);
            model.AddPackage(Constants.AdPackageNameCU);
            model.AddPackageState(Constants.AdPackageNameLM, lmState);
            model.AddPackageState(Constants.AdPackageNameCU, cuState);
            return model;
        }

        [Fact]
        public void MainPackageFollowsPerMachine()
        {
            Model.IsPerMachine = true;
            Assert.True(Constants.IsMainPackage("ScanningPluginLM"));
            Assert.Equal("ScanningPlugin", Constants.AltPackageName);

            Model.IsPerMachine = false;
            Assert.True(Constants.IsMainPackage("ScanningPlugin"));
            Assert.False(Constants.IsMainPackage("ScanningPluginLM"));
            Assert.Equal("ScanningPluginLM", Constants.AltPackageName);
        }

        [Fact]
        public void ProductInstalledFollowsTheMainPackageState()
        {
            // With LM Present and CU Absent, switching IsPerMachine from true to false flips the
            // result, showing the main package moves with that flag.
            PackageModel model = Detected(PackageState.Present, PackageState.Absent);

            Model.IsPerMachine = true;
            Assert.True(model.IsProductInstalled);

            Model.IsPerMachine = false;
            Assert.False(model.IsProductInstalled);
        }

        [Fact]
        public void UnknownPackageFallsBackButCannotTakeAState()
        {
            PackageModel model = Detected(PackageState.Present, PackageState.Absent);

            // Queries on an id never added fall back to not requested, Absent and not installed
            // rather than throwing; only setting its state throws.
            Assert.False(model.IsPackageRequested("Unknown"));
            Assert.Equal(PackageState.Absent, model.GetPackageState("Unknown"));
            Assert.False(model.IsInstalled("Unknown"));
            Assert.True(model.IsInstalled(Constants.AdPackageNameLM));
            Assert.Throws<KeyNotFoundException>(() => model.AddPackageState("Unknown", PackageState.Present));
        }
    }
}
