/*
 * Shows the setup success page and swaps in the uninstall title for uninstall runs. Outside full
 * UI mode the page reports a Next exit as soon as it loads; otherwise only the close button does.
 * Both paths go through OnNextTransition.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Controls;

namespace JALVAVEL.Setup.UI
{
    public partial class SuccessPage
    {
        public SuccessPage()
        {
            this.Loaded += Page_Loaded;

            this.Unloaded += (s, e) => this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Unloaded.");



            InitializeComponent();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Page_Loaded");

            if (this.Model.InstallAction == LaunchAction.Uninstall)
            {
                Title_0.Text = Resource.Success_Page_Title_0_Uninstall;

            }

            // Without full UI nobody clicks Close, so the page has to advance on its own.
            if (!this.Model.IsFullUIMode)
            {
                OnNextTransition();
            }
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
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "CloseButton_Click");

            OnNextTransition();
        }

        private void OnNextTransition()
        {
            this.Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }
    }

}
