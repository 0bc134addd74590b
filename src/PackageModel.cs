/*
 * Tracks the state of each bundle package by id in a dictionary. AddPackage registers an id with
 * an Unknown state, and AddPackageState later records a state for an id already registered. The
 * query methods treat an unregistered id as absent, not requested or not installed rather than
 * failing. MainPackage and AddPackageState throw KeyNotFoundException for an unknown id.
 * IsProductInstalled checks the scope-dependent main package named by Constants.
 */
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace JALVAVEL.Setup.UI
{
    internal class PackageModel
    {
        Engine Engine { get { return JALVAVEL.Setup.UI.App.Current.Engine; } }

        readonly Dictionary<string, Package> Packages = new Dictionary<string, Package>();

        public PackageModel()
        {
        }

        /// <summary>
        /// Returns the model's own dictionary rather than a copy, so changes made by callers alter
        /// this model.
        /// </summary>
        internal Dictionary<string, Package> GetPackages()
        {
            return this.Packages;
        }

        private Package MainPackage
        {
            get { return this.Packages[Constants.MainPackageName]; }
        }

        internal bool IsProductInstalled
        {
            get
            {
                return this.MainPackage.PackageState == PackageState.Present;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same id is registered twice.
        /// </summary>
        public void AddPackage(string package)
        {
            this.Packages.Add(package,
                new Package()
                {
                    PackageState = PackageState.Unknown
                });
        }

        /// <summary>
        /// Works only on an id that was passed to AddPackage first. It returns the stored Package
        /// instance, so callers can set further fields on it.
        /// </summary>
        public Package AddPackageState(string packageId, PackageState state)
        {
            Package package = this.Packages[packageId];
            package.PackageState = state;
            return package;
        }

        public bool IsPackageRequested(string packageId)
        {
            try
            {
                return this.Packages[packageId].RequestFlag;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        public PackageState GetPackageState(string packageId)
        {
            try
            {
                return this.Packages[packageId].PackageState;
            }
            catch (KeyNotFoundException)
            {
                return PackageState.Absent;
            }
        }

        public bool IsInstalled(string packageId)
        {
            try
            {
                return this.Packages[packageId].PackageState == PackageState.Present;
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }
    }
}
