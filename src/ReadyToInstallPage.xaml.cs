/*
 * Shows the last step before the engine runs. On load it retitles the heading and the Next button
 * for uninstall, repair or upgrade, and otherwise keeps the text they start with. Next saves and
 * then leaves through Model.PageExit; Cancel leaves without saving. Outside full UI mode the page
 * moves on by itself as soon as it loads. A separate helper asks WMI whether a named process runs
 * under a given account.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace JALVAVEL.Setup.UI
{
    public partial class ReadyToInstallPage : UserControl
    {
        public ReadyToInstallPage()
        {
            Loaded += Page_Loaded;
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, $"Unloaded");

            InitializeComponent();
        }

        Engine Engine => App.Current.Engine;

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"Loaded");

            // The branches are checked in this order, so an uninstall or repair launch wins over a
            // required upgrade; any other action keeps the initial text.
            if (Model.InstallAction == LaunchAction.Uninstall)
            {
                Title_0.Text = Resource.Ready_To_Install_Page_Title_0_Uninstall;
                NextButton.Content = Resource.Common_Button_Uninstall;
            }
            else if (Model.InstallAction == LaunchAction.Repair)
            {
                Title_0.Text = Resource.Ready_To_Install_Page_Title_0_Repair;
                NextButton.Content = Resource.Common_Button_Repair;
            }
            else if (Model.IsUpgradeRequired)
            {
                Title_0.Text = Resource.Ready_To_Install_Page_Title_0_Upgrade;
                NextButton.Content = Resource.Common_Button_Upgrade;
            }

            LoadModel();

            // Without full UI the same Next path runs at once, so no click is needed to pass this
            // page.
            if (!Model.IsFullUIMode)
            {
                OnNextTransition();
            }
        }

        App App
        {
            get { return App.Current; }
        }

        Model Model
        {
            get { return App.Model; }
        }

        void LoadModel()
        {
        }

        void SaveModel()
        {
        }

        void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"NextButton_Click");

            OnNextTransition();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"CancelButton_Click");

            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }

        /// <summary>
        /// Shared by the Next button and the automatic advance, so both save before exiting.
        /// </summary>
        void OnNextTransition()
        {
            SaveModel();

            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        public bool FindProcessWithOwner(string processName, string userName)
        {
            // Backslashes are doubled before quotes are escaped, so a"b becomes a\"b inside the
            // WQL literal; the reverse order would double the backslash added for the quote. A
            // null name stays null and concatenates as empty.
            string escapedName = processName?.Replace("\\", "\\\\").Replace("\"", "\\\"");

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Process Where Name = \"" + escapedName + "\""))
            using (ManagementObjectCollection processes = searcher.Get())
            foreach (ManagementObject mo in processes)
            using (mo)
            {
                // GetOwner fills its out parameters in array order: the user name first, then the
                // domain.
                string[] o = new String[2] { string.Empty, string.Empty };

                // A return code of 0 means the owner was read; any other code skips that process.
                if (Convert.ToInt32(mo.InvokeMethod("GetOwner", o)) == 0)
                {
                    if ((o[1] + "\\" + o[0]).Equals(userName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            // Also reached when no process has the name or none is owned by userName.
            return false;
        }
    }
}
