using System.Runtime.InteropServices;

namespace JALVAVEL.Setup.UI
{
    internal static class NativeMethods
    {
        // Get the language ID for the user's default UI language.
        [DllImport("Kernel32.dll", EntryPoint = "GetUserDefaultUILanguage", CharSet = CharSet.Auto)]
        public static extern ushort GetUserDefaultUILanguage();
    }
}
