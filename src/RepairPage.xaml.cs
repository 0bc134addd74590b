/*
 * Confirmation step with Back, Next and Cancel buttons. Each click logs its name and passes the
 * matching PageExit value to Model, which picks the next page. The page leaves InstallAction as it
 * was set before this page was shown.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Controls;

namespace JALVAVEL.Setup.UI
{
    /// <summary>
    /// Interaction logic for RepairPage.xaml
    /// </summary>
    public partial class RepairPage : UserControl
    {
        public RepairPage()
        {
            this.Loaded += (sender, e) =>
            {
                Extension.Log(this, LogLevel.Verbose, "Loaded");
            };

            this.Unloaded += (sender, e) =>
            {
                Extension.Log(this, LogLevel.Verbose, "Unloaded");
            };

            InitializeComponent();
        }

        /// <summary>
        /// Local reference to the application object
        /// </summary>
        private App App
        {
            get { return App.Current; }
        }

        /// <summary>
        /// The data model the App operates on.
        /// </summary>
        private Model Model
        {
            get { return this.App.Model; }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            Extension.Log(this, LogLevel.Verbose, "BackButton_Click");

            // Back returns control to Model without changing any state here.
            this.Model.PageExit(this, UiStateProcessor.PageExit.Back);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            Extension.Log(this, LogLevel.Verbose, "NextButton_Click");

            this.Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Extension.Log(this, LogLevel.Verbose, "CancelButton_Click");

            // Cancel is passed to Model as a page exit of its own.
            this.Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
    }
}
