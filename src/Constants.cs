/*
 * Holds the command-line switch names and the bundle package ids, plus helpers that choose the
 * main package by install scope. MainPackageName and AltPackageName read Model.IsPerMachine on
 * every access, so the result follows the current scope: per-machine picks the LM id, and the
 * other id becomes the alternate.
 */
using System;

namespace JALVAVEL.Setup.UI
{
    static class Constants
    {
        internal const string InvalidCommandLineErrorLog = "Invalid command line.";
        internal static class CmdParam
        {
            internal const string InstallFolder = "InstallFolder";
            internal const string PerMachine = "PerMachine";
        }

        internal static readonly string AdPackageNameCU = "ScanningPlugin";
        internal static string AdPackageNameLM = "ScanningPluginLM";
        internal static readonly string NetFxPackageName = "NetFx472Redist";

        internal static string MainPackageName
        {
            get
            {
                return Model.IsPerMachine ? AdPackageNameLM : AdPackageNameCU;
            }
        }

        internal static string AltPackageName
        {
            get
            {
                return Model.IsPerMachine ? AdPackageNameCU : AdPackageNameLM;
            }
        }

        /// <summary>
        /// Compares case-sensitively against the scope-dependent id, and a null packageId throws
        /// NullReferenceException.
        /// </summary>
        internal static bool IsMainPackage(String packageId)
        {
            return packageId.Equals(MainPackageName);
        }

        /// <summary>
        /// Both of these helpers pass straight down to IsMainPackage.
        /// </summary>
        internal static bool IsTorlatixPackage(String packageId)
        {
            return IsMainPackage(packageId);
        }

        internal static bool IsConfigurablePackage(String packageId)
        {
            return IsTorlatixPackage(packageId);
        }
    }
}
