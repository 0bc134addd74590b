/*
 * Wraps Microsoft.Win32 registry access to the LocalMachine and CurrentUser hives with an explicit
 * choice between the 32-bit and 64-bit views. It adds helpers that read a string or bool with a
 * default, write a value and delete a value. Every open goes through OpenBaseKey, which maps the
 * KeyLocation to a hive and picks the view. After deleting a value, DeleteValue can walk up the
 * key path and remove each ancestor that has become empty. The walk stops at the first key that
 * still holds anything.
 */
using Microsoft.Win32;
using System;

namespace JALVAVEL.Setup.UI
{
    static class RegistryWrap
    {
        public enum KeyLocation
        {
            LocalMachine,
            CurrentUser
        }

        /// <summary>
        /// OpenSubKey returns null when the key does not exist. Callers here either check for that
        /// or pass the key to the null-tolerant GetStringValue.
        /// </summary>
        public static RegistryKey OpenRegistryKey(KeyLocation location, string subKey, bool writable = false, bool? is64BitRegistry = null)
        {
            return OpenBaseKey(location, is64BitRegistry).OpenSubKey(subKey, writable);
        }

        public static RegistryKey CreateRegistryKey(KeyLocation location, string subKey, bool writable = false, bool? is64BitRegistry = null)
        {
            return OpenBaseKey(location, is64BitRegistry).CreateSubKey(subKey, writable);
        }

        static RegistryKey OpenBaseKey(KeyLocation location, bool? is64BitRegistry)
        {
            var hive = default(RegistryHive);
            switch (location)
            {
                case KeyLocation.LocalMachine:
                    hive = RegistryHive.LocalMachine;
                    break;

                case KeyLocation.CurrentUser:
                    hive = RegistryHive.CurrentUser;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("location", location, null);
            }

            // On a 64-bit OS the 64-bit view is the default: null and true both select Registry64,
            // and only an explicit false selects Registry32.
            var view = RegistryView.Registry32;
            if (Environment.Is64BitOperatingSystem)
                view = is64BitRegistry == false ? RegistryView.Registry32 : RegistryView.Registry64;
            else
                view = RegistryView.Registry32; // Protect ourselves from peeking into an empty Registry64 Wow64 node which would conceal the values in the Registry32 equivalent.

            return RegistryKey.OpenBaseKey(hive, view);
        }

        /// <summary>
        /// The subKey argument is used as a value name. A null key or a missing value gives
        /// defaultValue, and values of other kinds come back through ToString.
        /// </summary>
        public static string GetStringValue(RegistryKey regKey, string subKey, string defaultValue)
        {
            var val = regKey?.GetValue(subKey)?.ToString();
            return val ?? defaultValue;
        }

        public static string GetStringValue(KeyLocation location, string rootKeyName, string subKeyName, string defaultValue)
        {
            using (var regKey = OpenRegistryKey(location, rootKeyName))
            {
                return GetStringValue(regKey, subKeyName, defaultValue);
            }
        }

        /// <summary>
        /// Unlike GetStringValue, this overload needs a non-null regKey. Only text that
        /// bool.TryParse accepts counts: a DWORD 1 becomes "1" and so gives defaultValue.
        /// </summary>
        public static bool GetBoolValue(RegistryKey regKey, string subKey, bool defaultValue)
        {
            var val = regKey.GetValue(subKey);
            if (val != null)
                if (bool.TryParse(val.ToString(), out bool value))
                    return value;
            return defaultValue;
        }

        public static void SetValue(RegistryKey regKey, string subKey, object val, RegistryValueKind kind = RegistryValueKind.String)
        {
            regKey.SetValue(subKey, val, kind);
        }

        public static void SetValue(KeyLocation location, string rootKeyName, string subKeyName, object val, RegistryValueKind kind = RegistryValueKind.String)
        {
            // CreateSubKey creates any missing keys along rootKeyName, so nothing has to be set up
            // first. A null result writes nothing.
            using (var rootKey = CreateRegistryKey(location, rootKeyName, true))
                if (rootKey != null)
                    SetValue(rootKey, subKeyName, val, kind);
        }

        public static void DeleteValue(KeyLocation location, string rootKeyName, string valueName, bool recirsively = true)
        {
            // A value that is already gone is not an error, so the parents are still cleaned up.
            using (var regKey = OpenRegistryKey(location, rootKeyName, true))
                if (regKey != null)
                    regKey.DeleteValue(valueName, false);

            // Example: for Software\A\B, this first checks B under Software\A, then A under
            // Software. It stops when a key is not empty or when the remaining name has no
            // backslash past its first character, so the first path segment is never deleted.
            if (recirsively)
            {
                string parentKeyName = "";
                string subKeyName = "";
                char separator = '\\';

                rootKeyName = rootKeyName.Trim();
                while (!string.IsNullOrEmpty(rootKeyName))
                {
                    var i = rootKeyName.LastIndexOf(separator);
                    if (i <= 0)
                        break; // not found delimiter

                    parentKeyName = rootKeyName.Substring(0, i);
                    subKeyName = rootKeyName.Substring(i + 1);
                    if (!DeleteEmptySubKey(location, parentKeyName, subKeyName))
                        break;
                    rootKeyName = parentKeyName;
                }
            }
        }

        /// <summary>
        /// Returns true when the upward walk may go on: the parent key cannot be opened, the child
        /// is already gone, or the child had no subkeys and no values and was deleted. A child with
        /// any content is kept and gives false.
        /// </summary>
        static bool DeleteEmptySubKey(KeyLocation location, string rootKeyName, string subKeyName)
        {
            using (var regKey = OpenRegistryKey(location, rootKeyName, true))
            {
                if (regKey != null)
                {
                    bool empty = false;
                    using (var subKey = regKey.OpenSubKey(subKeyName))
                    {
                        if (subKey == null)
                            return true;     // doesn't exist => nothing to do

                        empty = subKey.GetSubKeyNames().Length == 0 && subKey.GetValueNames().Length == 0;
                    }

                    if (empty)
                        regKey.DeleteSubKey(subKeyName);

                    return empty;
                }
            }

            return true;
        }
    }
}
