using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace JALVAVEL.Setup.UI
{
    /// <summary>
    /// Totals the extra bytes each drive needs. Only the system drive and the install drive are
    /// tracked, and they share one entry when they are the same drive.
    /// </summary>
    class InstallCost
    {
        /// <summary>
        /// All drives that are assocciated with installing files.
        /// </summary>
        private Dictionary<DriveInfo, long> _drives;

        /// <summary>
        /// Disk where user wants to make install.
        /// </summary>
        private DriveInfo installDrive;

        /// <summary>
        /// Primary system disk. OS must be run from it.
        /// </summary>
        private DriveInfo windowsDrive;

        /// <summary>
        /// Partial initialization of internal data structures.
        /// </summary>
        /// <param name="installFolder"></param>
        private void Init(string installFolder)
        {
            // The exception's parameter name is given as a readable label rather than an argument
            // name.
            if (string.IsNullOrEmpty(installFolder))
            {
                throw new ArgumentNullException("Destination folder");
            }

            // Rebuilt on every evaluation, so earlier totals never carry over.
            _drives = new Dictionary<DriveInfo, long>();
            installDrive = null;

            string windowsRoot = Path.GetPathRoot((new FileInfo(Environment.SystemDirectory)).FullName);
            string installRoot = Path.GetPathRoot((new FileInfo(installFolder)).FullName);

            foreach (DriveInfo item in DriveInfo.GetDrives())
            {
                if (item.Name.Equals(windowsRoot, StringComparison.OrdinalIgnoreCase))
                {
                    windowsDrive = item;
                    _drives.Add(windowsDrive, 0);
                }
                if (item.Name.Equals(installRoot, StringComparison.OrdinalIgnoreCase))
                {
                    installDrive = item;
                    // Skipping the duplicate avoids a key-already-present exception and keeps both
                    // sizes summed on a single entry.
                    if (!installRoot.Equals(windowsRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        _drives.Add(installDrive, 0);
                    }
                }
            }
        }

        /// <summary>
        /// This routine stores estimated additional disk space requred for installation of multiple packages into different disks. Only singe installation direcroty is used to estimate.
        /// </summary>
        /// <param name="package"></param>
        internal void PlanDiskSpaceForPackage(string package)
        {
            // get maximum disk space required for install
            long maxSize = App.Current.BootstrapperApplicationData.GetPackageInstalledSize(package);

            // The main package goes to the install drive; every other package goes to the system
            // drive.
            if (package.Equals(Constants.MainPackageName))
            {
                // An install folder on a network share has no local drive to check.
                if (installDrive != null)
                    _drives[installDrive] += maxSize;
            }
            else
            {
                _drives[windowsDrive] += maxSize;
            }

            Extension.Log(this, LogLevel.Verbose, string.Format("Maximum space required to install package '{0}' : {1}.", package, maxSize));
        }

        /// <summary>
        /// This routine evaluates additional disk space requred for installation depending of installing packages. Only singe installation direcroty is used to estimate.
        /// </summary>
        internal void EvaluateDiskSpace(string installFolder, LaunchAction installAction, Dictionary<string, Package> packages)
        {
            Extension.Log(this, LogLevel.Verbose, "Evaluate disk space.");

            Init(installFolder);
            foreach (string package in packages.Keys)
            {
                // && binds before ||, so the rule is: non-local packages when installing, or the
                // matching packages when repairing.
                if (!packages[package].IsLocal() && installAction == LaunchAction.Install || Constants.IsTorlatixPackage(package) && installAction == LaunchAction.Repair)
                {
                    PlanDiskSpaceForPackage(package);
                }
            }
        }

        /// <summary>
        /// Checks if the drive has not enough free space for the required size.
        /// </summary>
        /// <returns></returns>
        private bool IsOutOfDiskSpace(DriveInfo d, long requiredSize)
        {
            // Equality also counts as out of space, so free space exactly equal to the required
            // size fails.
            return d.AvailableFreeSpace <= requiredSize;
        }

        /// <summary>
        /// Evaluates if there is enough disk space for installation.
        /// </summary>
        /// <returns></returns>
        internal bool IsOutOfDiskSpace()
        {
            foreach (KeyValuePair<DriveInfo, long> entry in _drives)
            {
                if (IsOutOfDiskSpace(entry.Key, entry.Value))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Creates error message regarding all disk evaluation procedures.
        /// </summary>
        /// <returns></returns>
        internal string GetOutOfDiskSpaceInfo()
        {
            StringBuilder result = new StringBuilder("");

            foreach (KeyValuePair<DriveInfo, long> entry in _drives)
            {
                if (IsOutOfDiskSpace(entry.Key, entry.Value))
                    result.Append(string.Format(Resource.Out_Of_Space_Info, entry.Value / 1024, entry.Key.Name, entry.Key.Name, entry.Key.AvailableFreeSpace / 1024) + "\n");
            }

            return result.ToString();
        }

        /// <summary>
        /// Shows additional space requred for installation depending on chosen disk volume.
        /// </summary>
        /// <param name="diskVolume"></param>
        /// <returns></returns>
        internal string GetSpaceInfo(string diskVolume)
        {
            // Accepts "C", "C:" or "C:\" and turns each into the "C:\" form used by
            // DriveInfo.Name.
            if (!diskVolume.EndsWith("\\"))
            {
                diskVolume += diskVolume.EndsWith(":") ? "\\" : ":\\";
            }

            long requiredSize = 0;

            foreach (KeyValuePair<DriveInfo, long> entry in _drives)
            {
                if (entry.Key.Name.Equals(diskVolume, StringComparison.InvariantCultureIgnoreCase))
                {
                    requiredSize = entry.Value;
                    break;
                }
            }

            // Each step divides by 1024 and truncates. For example, 5,000,000 bytes gives 4882 KB,
            // which becomes 4 MB. A drive not tracked reads 0 KB.
            requiredSize /= 1024;
            if (requiredSize < 1024)
            {
                return string.Format("{0} {1}", requiredSize, Resource.Common_KB);
            }

            requiredSize /= 1024;
            if (requiredSize < 1024)
            {
                return string.Format("{0} {1}", requiredSize, Resource.Common_MB);
            }

            requiredSize /= 1024;
            return string.Format("{0} {1}", requiredSize, Resource.Common_GB);
        }
    }
}
