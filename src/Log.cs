/*
 * Static helpers that forward messages to the bootstrapper engine log, either prefixed with a
 * given type's name or unchanged.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace JALVAVEL.Setup.UI
{
    public static class Log
    {
        public static void Write(Type logOwner, LogLevel level, string message)
        {
            App.Current.Engine.Log(level, $"{logOwner}: {message}");
        }

        public static void Write(LogLevel level, string message)
        {
            App.Current.Engine.Log(level, message);
        }
    }
}
