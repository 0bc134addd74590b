/*
 * Holds one bootstrapper package's detected state: IsLocal is true only when PackageState is
 * Present, while SetLocal just records a separate request flag.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace JALVAVEL.Setup.UI
{
    class Package
    {
        public PackageState PackageState = PackageState.Unknown;

        public bool RequestFlag { get; private set; } = false;

        public bool IsLocal()
        {
            return PackageState == PackageState.Present;
        }

        public void SetLocal(bool value)
        {
            RequestFlag = value;
        }
    }
}
