/*
 * Shows the setup failure page. When it loads, it notifies the shared Model, picks the uninstall
 * or install title, and shows the Model's error message. It then reports a Next exit to the Model
 * right away. The close button reports a Cancel exit, and the log link opens the file path the
 * Model returns.
 */
using System.Windows;

namespace JALVAVEL.Setup.UI
{
    public partial class ErrorPage
    {
        public ErrorPage()
        {
            this.Loaded += ErrorPage_Loaded;
            this.Unloaded += (s, e) => this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Unloaded");

            InitializeComponent();

            // This check comes after InitializeComponent because LogPanel is only assigned once
            // the markup has loaded. Hidden keeps the panel's layout space, unlike Collapsed.
            if(this.Model.IsCancelled)
            {
                LogPanel.Visibility = Visibility.Hidden;
            }
        }


        private void ErrorPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "ErrorPage_Loaded");
            this.Model.OnErrorPageLoaded();

            Title_0.Text = (this.Model.InstallAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall ? Resource.Error_Page_Title_0_Uninstall : Resource.Error_Page_Title_0);
            ErrorDescription.Text = this.Model.ErrorMessage;

            this.Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }


        private Model Model
        {
            get
            {
                return (UI.App.Current as App).Model;
            }
        }


        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "CancelButton_Click");
            this.Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }

        private void OpenLog_Click(object sender, RoutedEventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "OpenLog_Click");
            string logFile = this.Model.GetLogFile();
            UI.App.Current.OpenFile(logFile);
        }
    }
}
