/*
 * Acts as a wizard page whose handlers log and forward navigation. Back and Next call SaveModel,
 * which only writes a log line, and then exit through Model.PageExit with the matching direction.
 * Cancel exits without saving. Loading calls LoadModel, which likewise only logs.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Management;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace JALVAVEL.Setup.UI
{
    public partial class UninstallPage : UserControl
    {
        public UninstallPage()
        {
            Loaded += Page_Loaded;
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, $"Unloaded");
            InitializeComponent();
        }

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"Loaded");

            LoadModel();
        }

        void LoadModel()
        {
            this.Log(LogLevel.Verbose, $"Model loaded.");
        }

        void SaveModel()
        {
            this.Log(LogLevel.Verbose, $"Model saved.");
        }

        /// <summary>
        /// Resolved on each access, so it always reflects App.Current at the moment of the call.
        /// </summary>
        App App
        {
            get { return App.Current; }
        }

        Model Model
        {
            get { return App.Model; }
        }

        void BackButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"BackButton_Click");

            // Saving happens before PageExit, matching the order the Next handler uses.
            SaveModel();

            Model.PageExit(this, UiStateProcessor.PageExit.Back);
        }

        void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"NextButton_Click");

            SaveModel();

            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, $"CancelButton_Click");

            // Cancel skips SaveModel, so no "Model saved." line is logged for a cancelled page.
            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
    }
}
