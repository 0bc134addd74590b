/*
 * Reads bootstrapper engine string variables through extension methods. A single lookup turns a
 * failed read, reported as COMException, into a UserMessageException that names the variable.
 * Three Try variants call that lookup. When the variable is missing they log the message at
 * Standard level and return false, with an empty, false or zero result.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Runtime.InteropServices;

namespace JALVAVEL.Setup.UI
{
    internal static class EngineExt
    {
        internal static string GetStringVariable(this Engine Engine, string name)
        {
            try
            {
                return Engine.StringVariables[name];
            }
            catch (COMException)
            {
                throw new UserMessageException($"Variable '{name}' wasn't found in Engine variables.");
            }
        }

        internal static bool TryGetStringVariable(this Engine Engine, string name, out string result)
        {
            try
            {
                result = GetStringVariable(Engine, name);
                return true;
            }
            catch (UserMessageException ex)
            {
                Engine.Log(LogLevel.Standard, ex.Message);
                result = String.Empty;
                return false;
            }
        }

        /// <summary>
        /// Boolean.TryParse accepts only "true" or "false", in any case. A variable holding "1"
        /// therefore returns false with result false even though it exists, and nothing is logged.
        /// </summary>
        internal static bool TryGetBoolVariable(this Engine Engine, string name, out bool result)
        {
            try
            {
                return Boolean.TryParse(GetStringVariable(Engine, name), out result);
            }
            catch (UserMessageException ex)
            {
                Engine.Log(LogLevel.Standard, ex.Message);
                result = false;
                return false;
            }
        }

        internal static bool TryGetIntVariable(this Engine Engine, string name, out int result)
        {
            try
            {
                // A value that exists but is not numeric, such as "abc", returns false with result
                // 0 and is not logged, unlike a missing variable.
                return Int32.TryParse(GetStringVariable(Engine, name), out result);
            }
            catch (UserMessageException ex)
            {
                Engine.Log(LogLevel.Standard, ex.Message);
                result = 0;
                return false;
            }
        }
    }

}
