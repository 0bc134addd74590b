/*
 * Queries the Windows version through RtlGetVersion and turns it into a System.Version.
 * IsSupported combines that version with a server check. The check uses the ProductType byte, or
 * the registry when that byte is zero, and falls back to Environment.OSVersion when the native
 * call fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace JALVAVEL.Setup.UI
{
    public static class OsVersion
    {
        /// <summary>
        /// Field order and sizes must match the native structure, since RtlGetVersion fills it by
        /// layout. Unicode keeps CSDVersion the wide 128-character buffer of the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct OSVERSIONINFOEX
        {
            internal int OSVersionInfoSize;
            internal int MajorVersion;
            internal int MinorVersion;
            internal int BuildNumber;
            internal int PlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string CSDVersion;

            internal ushort ServicePackMajor;
            internal ushort ServicePackMinor;
            internal short SuiteMask;
            internal byte ProductType;
            internal byte Reserved;
        }

        [DllImport("ntdll.dll", EntryPoint = "RtlGetVersion", CharSet = CharSet.Unicode, SetLastError = true)]
        [SecurityCritical]
        internal static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        public static Version GetCurrent()
        {
            // RtlGetVersion reads OSVersionInfoSize to tell which structure layout it is filling,
            // so the size must be set before the call.
            var osVersionInfo = new OSVERSIONINFOEX
            {
                OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX))
            };

            RtlGetVersion(ref osVersionInfo);

            // The revision is always 0; e.g. major 10, minor 0, build 19045 gives 10.0.19045.0.
            var res = new Version($"{osVersionInfo.MajorVersion}.{osVersionInfo.MinorVersion}.{osVersionInfo.BuildNumber}.0");

            return res;
        }

        public static bool IsWin10OrNewer()
        {
            // Version("10.0") leaves Build and Revision undefined (-1), so any 10.x version with a
            // build compares as greater or equal.
            return GetCurrent().CompareTo(new Version("10.0")) >= 0;
        }

        public static bool IsSupported()
        {
            var version = new Version();
            var productType = 0;

            var osVersionInfo = new OSVERSIONINFOEX
            {
                OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX))
            };

            // A nonzero status means the call failed; productType then stays 0, so the registry
            // decides server status.
            if (RtlGetVersion(ref osVersionInfo) != 0)
            {
                version = Environment.OSVersion.Version;
                Log.Write(typeof(OsVersion), LogLevel.Standard, $"Env OS version: {version}");
            }
            else
            {
                version = new Version($"{osVersionInfo.MajorVersion}.{osVersionInfo.MinorVersion}.{osVersionInfo.BuildNumber}.0");
                productType = osVersionInfo.ProductType;
                Log.Write(typeof(OsVersion), LogLevel.Standard, $"OS version = {version}, ProductType = {osVersionInfo.ProductType}.");
            }

            // ProductType 2 (domain controller) and 3 count as server; when it is 0 the registry
            // InstallationType decides.
            var isServer = productType != 0 ? productType == 2 || productType == 3 : IsServer();
            Log.Write(typeof(OsVersion), LogLevel.Standard, $"This is a Server OS: {isServer}");

            // Clients need at least 6.1 and servers at least 6.3; e.g. 6.2.9200.0 passes for a
            // client but not for a server.
            return (version.CompareTo(new Version("6.1")) >= 0 && !isServer) || (version.CompareTo(new Version("6.3")) >= 0 && isServer);
        }

        public static bool IsServer()
        {
            // Choosing the view that matches the OS bitness reads the native registry even from a
            // 32-bit process.
            using (var localRegKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            using (var ntVersionKey = localRegKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                var installationType = ntVersionKey.GetValue("InstallationType");
                // Only a value equal to the string "Server" counts; a missing value means not a
                // server.
                return installationType != null && installationType.Equals("Server");
            }
        }

        public static bool IsX64()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
