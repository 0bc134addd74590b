/*
 * Lets any object write to the engine log, prefixing the message with its runtime type name.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace JALVAVEL.Setup.UI
{
    public static class Extension
    {
        public static void Log(this object logOwner, LogLevel level, string message)
        {
            App.Current.Engine.Log(level, $"{logOwner.GetType()}: {message}");
        }
    }
}
