/*
 * Landing page for a product that is already installed: the Loaded handler lets Model prepare
 * through OnMaintenanceLoad. Each of the Modify, Uninstall and Repair buttons sets
 * Model.InstallAction and then calls PageExit with the matching exit. The action is set before the
 * exit so that the pages that follow read the chosen action.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Controls;

namespace JALVAVEL.Setup.UI
{
    /// <summary>
    /// Interaction logic for MaintenancePage.xaml
    /// </summary>
    public partial class MaintenancePage : UserControl
    {
        public MaintenancePage()
        {
            this.Loaded += MaintenancePage_Loaded;
            this.Unloaded += (sender, e) =>
            {
                Extension.Log(this, LogLevel.Verbose, "Unloaded");
            };

            InitializeComponent();
        }

        private void MaintenancePage_Loaded(object sender, RoutedEventArgs e)
        {
            Extension.Log(this, LogLevel.Verbose, "Loaded");

            this.Model.OnMaintenanceLoad();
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

        /// <summary>
        /// The main UI window.
        /// </summary>
        private Frame Frame
        {
            // Null when the parent isn't a Frame.
            get { return this.Parent as Frame; }
        }

        /// <summary>
        /// The Bootstrapper application (engine)
        /// </summary>
        private Engine Engine
        {
            get { return this.App.Engine; }
        }

        private void ModifyButton_Click(object sender, RoutedEventArgs e)
        {
            Extension.Log(this, LogLevel.Verbose, "ModifyButton_Click");

            // Must be set before PageExit below, since the next pages read InstallAction.
            this.Model.InstallAction = LaunchAction.Modify;

            this.Model.PageExit(this, UiStateProcessor.PageExit.Modify);
        }

        private void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            Extension.Log(this, LogLevel.Verbose, "UninstallButton_Click");

            // Set action.
            this.Model.InstallAction = LaunchAction.Uninstall;

            this.Model.PageExit(this, UiStateProcessor.PageExit.Uninstall);
        }

        private void RepairButton_Click(object sender, RoutedEventArgs e)
        {
            Extension.Log(this, LogLevel.Verbose, "RepairButton_Click");

            this.Model.InstallAction = LaunchAction.Repair;

            // Repair exits with its own PageExit value, not Next, so Model can tell the three
            // choices apart.
            this.Model.PageExit(this, UiStateProcessor.PageExit.Repair);
        }
    }
}
