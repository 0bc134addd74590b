/*
 * Reads name=value switches from the command-line arguments supplied by App.Current.Command and
 * turns them into strings, integers or booleans, falling back to a default the caller gives. The
 * arguments are captured once in the constructor. Matching is a case-insensitive prefix test on
 * the name followed by an equals sign. ConfigurationToModel uses the string reader to fill the
 * model's install folder.
 */
using System;

namespace JALVAVEL.Setup.UI
{
    public class CommandLine
    {
        /// <summary>
        /// Filled once by the constructor and only read afterwards by the Extract methods.
        /// </summary>
        private string[] arguments;

        public CommandLine()
        {
            this.arguments = App.Current.Command.GetCommandLineArgs();
        }

        public void ConfigurationToModel(Model model)
        {
            // On a first install with no InstallFolder= switch, the model's default folder is
            // used. In other cases a missing switch gives an empty string, so a repeat run without
            // the switch sets InstallFolder to "".
            model.InstallFolder =
                this.ExtractStringValue(Constants.CmdParam.InstallFolder, model.IsFirstInstall ? model.DefaultInstallFolder : string.Empty);
        }

        public string ExtractStringValue(string name, string defaultValue)
        {
            return ExtractStringValue(name, null, defaultValue);
        }

        /// <summary>
        /// The first matching argument decides the result, because this loop either returns or
        /// throws on it. With validValues null, any text after the equals sign is returned, even an
        /// empty one from "InstallFolder=". With a list, the value must equal an entry exactly, and
        /// unlike the name this test is case-sensitive; otherwise a UserMessageException lists the
        /// allowed values.
        /// </summary>
        private string ExtractStringValue(string name, string[] validValues, string defaultValue)
        {
            string nameWithEqual = name + "=";
            for (int i = 0; i < this.arguments.Length; ++i)
            {
                string value = defaultValue;
                if (this.arguments[i].StartsWith(nameWithEqual, StringComparison.OrdinalIgnoreCase))
                {
                    value = this.arguments[i].Substring(nameWithEqual.Length);

                    if (validValues == null)
                        return value;

                    foreach (string validValue in validValues)
                        if (value.Equals(validValue))
                            return value;

                    throw new UserMessageException(
                        string.Format(Resource.Invalid_Cmd_Parameter_Value, name, string.Join(", ", validValues), value));
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Unlike the string and bool readers, an argument whose text is not an int is skipped, so
        /// a later one can still match. For example, "Size=abc Size=5" gives 5, and "Size=abc"
        /// alone gives the default.
        /// </summary>
        public int ExtractIntValue(string name, int defaultValue)
        {
            string nameWithEqual = name + "=";
            for (int i = 0; i < this.arguments.Length; ++i)
            {
                if (this.arguments[i].StartsWith(nameWithEqual, StringComparison.OrdinalIgnoreCase))
                {
                    int value = 0;
                    if (int.TryParse(arguments[i].Substring(nameWithEqual.Length), out value))
                    {
                        return value;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Accepts true or false in any case through bool.TryParse, plus yes or no in any case, and
        /// 1 or 0. Any other text in the first matching argument raises a UserMessageException that
        /// offers "Yes, No" as the choices.
        /// </summary>
        public bool ExtractBoolValue(string name, bool defaultValue)
        {
            string nameWithEqual = name + "=";
            for (int i = 0; i < arguments.Length; ++i)
            {
                if (arguments[i].StartsWith(nameWithEqual, StringComparison.OrdinalIgnoreCase))
                {
                    bool value = defaultValue;
                    string strValue = arguments[i].Substring(nameWithEqual.Length);
                    if (bool.TryParse(strValue, out value))
                        return value;
                    if (strValue.ToLower().Equals("yes") || strValue.Equals("1"))
                        return true;
                    if (strValue.ToLower().Equals("no") || strValue.Equals("0"))
                        return false;

                    throw new UserMessageException(
                        string.Format(Resource.Invalid_Cmd_Parameter_Value, name, "Yes, No", strValue));
                }
            }

            return defaultValue;
        }
    }
}
