/*
 * Runs the bootstrapper's detect phase for this page. When the control loads, it subscribes to the
 * App's detect events and calls Engine.Detect. Each handler passes the event's data to the Model
 * and does its UI-thread work through Dispatcher.Invoke. Detection ends in App_DetectComplete,
 * which lets the model settle its results and then leaves the page with Next. ValidateModel, the
 * IPage check, rejects a changed install folder for per-user installs. For a per-machine install
 * where a per-user copy was found, it asks the user whether to continue.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Markup;


namespace JALVAVEL.Setup.UI
{
    public partial class DetectPage : System.Windows.Controls.UserControl, IPage
    {
        public DetectPage()
        {
            // The detect events are attached in Loaded rather than here, so detection starts only
            // once the page has loaded.
            this.Loaded += DetectPage_Loaded;
            this.Unloaded +=
                (object sender, RoutedEventArgs e) =>
                {
                    this.Log(LogLevel.Verbose, "Unloaded");
                };

            InitializeComponent();
        }

        private App App { get { return JALVAVEL.Setup.UI.App.Current; } }
        private Engine Engine { get { return this.App.Engine; } }
        private Model Model { get { return this.App.Model; } }

        void DetectPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "DetectPage_LoadedLoaded");

            this.App.DetectBegin += App_DetectBegin;
            this.App.DetectPackageBegin += App_DetectPackageBegin;
            this.App.DetectMsiFeature += App_DetectMsiFeature;
            this.App.DetectPackageComplete += App_DetectPackageComplete;
            this.App.DetectComplete += App_DetectComplete;

            this.App.DetectUpdateBegin += App_DetectUpdateBegin;
            this.App.DetectUpdate += App_DetectUpdate;
            this.App.DetectUpdateComplete += App_DetectUpdateComplete;

            this.App.DetectRelatedBundle += App_DetectRelatedBundle;
            this.App.DetectRelatedMsiPackage += App_DetectRelatedMsiPackage;

            // Detect is called only after every handler is attached, so callbacks raised by this
            // detect pass reach the handlers above.
            Engine.Detect();
        }

        private void App_DetectBegin(Object sender, DetectBeginEventArgs e)
        {
            // The model is updated on the calling thread. Only the UI work is sent to the
            // dispatcher, and Invoke blocks until that work has run.
            this.Model.OnDetectBegin(e);

            this.Dispatcher.Invoke(
                () =>
                {
                    string selectedText = Resource.Detect_Begin + "\r\n";
                });
        }

        private void App_DetectPackageBegin(Object sender, DetectPackageBeginEventArgs e)
        {
            this.Model.OnDetectPackageBegin(e.PackageId);

            this.Dispatcher.Invoke(
                () =>
                {
                    string selectedText = string.Format(Resource.Detect_Package_Begin, App.BootstrapperApplicationData.GetPackageDisplayName(e.PackageId)) + "\r\n";
                });
        }

        private void App_DetectMsiFeature(Object sender, DetectMsiFeatureEventArgs e)
        {
            this.Model.OnDetectFeature(e.PackageId, e.FeatureId, e.State);

            this.Dispatcher.Invoke(
                () =>
                {
                    string selectedText = string.Format(Resource.Detect_Package_Feature, e.FeatureId, e.State) + "\r\n";
                });
        }

        private void App_DetectPackageComplete(Object sender, DetectPackageCompleteEventArgs e)
        {
            this.Model.OnDetectPackageComplete(e.PackageId, e.State);

            this.Dispatcher.Invoke(
                () =>
                {
                    string selectedText = string.Format(Resource.Detect_Package_Complete, e.State) + "\r\n";
                });
        }

        private void App_DetectUpdateBegin(Object sender, DetectUpdateBeginEventArgs e)
        {
            this.Dispatcher.Invoke(
                () =>
                {
                    string selectedText = Resource.Detect_Update + "\r\n";
                });
        }

        private void App_DetectUpdate(Object sender, DetectUpdateEventArgs e)
        {
            this.Dispatcher.Invoke(
                () =>
                {
                    string selectedText = string.Format(Resource.Detect_Version, e.Version) + "\r\n";
                });
        }

        private void App_DetectUpdateComplete(Object sender, DetectUpdateCompleteEventArgs e)
        {
            this.Dispatcher.Invoke(
                () =>
                {
                    string selectedText = string.Format(Resource.Detect_Location, e.UpdateLocation) + "\r\n";
                });
        }

        void App_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            this.Model.OnDetectRelatedBundle(e);

            this.Dispatcher.Invoke(
                () =>
                {
                    string selectedText = string.Format(Resource.Detect_Related_Bundle, e.ProductCode, e.Operation) + "\r\n";
                });
        }

        void App_DetectRelatedMsiPackage(Object sender, DetectRelatedMsiPackageEventArgs e)
        {
            this.Dispatcher.Invoke(
                () =>
                {
                    string selectedText = string.Format(Resource.Detect_Related_Package, e.PackageId, e.Operation) + "\r\n";
                });

            // Here the model is told only after the UI-thread call returns, which is the reverse
            // of the other handlers.
            this.Model.OnDetectRelatedMsiPackage(e);
        }

        private void App_DetectComplete(Object sender, DetectCompleteEventArgs e)
        {
            // OnDetectComplete is called before HasErrors, ErrorMessage and InstallAction are
            // read, so those reads see whatever it sets.
            this.Model.OnDetectComplete();
            if (this.Model.HasErrors)
            {
                this.Dispatcher.Invoke(
                     () =>
                     {
                         string errorText = this.Model.ErrorMessage + "\r\n";
                     });
            }

            this.Dispatcher.Invoke(
                    () =>
                    {
                        string completeText = string.Format(Resource.Detect_Complete, this.Model.InstallAction) + "\r\n";
                    });
            // PageExit with Next is called whether or not errors were found.
            this.Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the page through the same PageExit path as completion, with Cancel
            // instead of Next.
            this.Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }

        void IPage.ValidateModel()
        {
            // An uninstall, or a model already in error, skips every check below.
            if (this.Model.InstallAction == LaunchAction.Uninstall || this.Model.HasErrors)
                return;

            // For a per-user install the folder must equal the default as compared by
            // Model.PathsEqual. For example, a per-user run with InstallFolder=D:\Apps fails with
            // an error naming the InstallFolder switch unless that path is the default.
            if (!Model.IsPerMachine && !Model.PathsEqual(this.Model.InstallFolder, this.Model.DefaultInstallFolder))
            {
                throw new InvalidParameterException(Constants.CmdParam.InstallFolder, this.Model.InstallFolder,
                    Resource.Error_Change_Installdir);
            }

            // per user product is installed and to perform per machine installation
            if (Model.IsPerMachine)
            {
                string message = $"{Resource.Error_Product_Installed_To_Another_Folder}\n\n{Resource.Error_Product_Installed_To_Another_Folder_Quest}";

                // Validation passes when the user answers Yes. Answering No throws an exception
                // that carries the installed-to-another-folder text.
                if (this.Model.IsUserInstallFound)
                {
                    if (JALVAVEL.Setup.UI.App.Current.ShowUserMessage(message,
                            buttons: MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        throw new InvalidParameterException(Constants.CmdParam.InstallFolder, this.Model.InstallFolder,
                            Resource.Error_Product_Installed_To_Another_Folder);
                    }
                }
            }
        }
    }
}
