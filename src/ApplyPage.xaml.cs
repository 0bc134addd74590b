/*
 * Runs the engine's apply and shows its progress: when the page loads it subscribes to the engine
 * events and calls Engine.Apply. Each handler first passes the event to Model and then updates the
 * page's text or progress bar through Dispatcher.Invoke, because the engine raises these events
 * off the UI thread. CurrentStage and currentPackageId are shared by the cache handlers so the
 * stage text changes only on a new stage or package. ApplyComplete fills the bar and moves the
 * page machine on with PageExit.Next.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace JALVAVEL.Setup.UI
{
    /// <summary>
    /// Interaction logic for ApplyPage.xaml
    /// </summary>
    public partial class ApplyPage : UserControl
    {
        /// <summary>
        /// Apply phase used only to decide when the stage text needs to be replaced.
        /// </summary>
        private enum InstallStage
        {
            Starting,
            Acquiring,
            Verifying,
            Packages
        }
        private InstallStage CurrentStage = InstallStage.Starting;
        /// <summary>
        /// Package or container the stage text currently names; starts empty so the first cache
        /// event always sets it.
        /// </summary>
        private string currentPackageId = string.Empty;

        public ApplyPage()
        {
            // Loaded wiring comes before InitializeComponent; the uninstall title can only be set
            // after it, once Title_0 exists.
            this.Loaded += ApplyPage_Loaded;
            this.Unloaded += (sender, e) =>
            {
                Extension.Log(this, LogLevel.Verbose, "Unloaded");
            };

            InitializeComponent();

            // InstallAction was already set by an earlier page, for example MaintenancePage's
            // Uninstall button, before this page is built.
            if (this.Model.InstallAction == LaunchAction.Uninstall)
            {
                Title_0.Text = string.Format(Resource.Apply_Page_Uninstall_Title_0, Resource.DisplayProductName);
            }
        }

        /// <summary>
        /// Local reference to the application object
        /// </summary>
        private App App
        {
            // Resolved on every access, so it is only valid while App.Run has Current set.
            get { return App.Current; }
        }

        /// <summary>
        /// The Bootstrapper application (engine)
        /// </summary>
        private Engine Engine
        {
            get { return this.App.Engine; }
        }

        /// <summary>
        /// The data model the App operates on.
        /// </summary>
        private Model Model
        {
            get { return this.App.Model; }
        }

        /// <summary>
        /// Subscribes to the engine events and starts applying the plan.
        /// </summary>
        private void ApplyPage_Loaded(object sender, RoutedEventArgs e)
        {
            Extension.Log(this, LogLevel.Verbose, "ApplyPage_Loaded");

            // All handlers must be attached before Apply below, or the first engine events would
            // reach no handler on this page.
            App.ApplyBegin += new EventHandler<ApplyBeginEventArgs>(App_ApplyBegin);
            App.CacheAcquireBegin += new EventHandler<CacheAcquireBeginEventArgs>(App_CacheAcquireBegin);
            App.CacheAcquireProgress += new EventHandler<CacheAcquireProgressEventArgs>(App_CacheAcquireProgress);
            App.CacheAcquireComplete += new EventHandler<CacheAcquireCompleteEventArgs>(App_CacheAcquireComplete);
            App.CacheVerifyBegin += new EventHandler<CacheVerifyBeginEventArgs>(App_CacheVerifyBegin);
            App.CacheVerifyComplete += new EventHandler<CacheVerifyCompleteEventArgs>(App_CacheVerifyComplete);
            App.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(App_ExecutePackageBegin);
            App.ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>(App_ExecutePackageComplete);
            App.Progress += new EventHandler<ProgressEventArgs>(App_Progress);
            App.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(App_ExecuteProgress);
            App.ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>(App_ExecuteMsiMessage);
            App.ExecuteFilesInUse += new EventHandler<ExecuteFilesInUseEventArgs>(App_ExecuteFilesInUse);
            App.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(App_ApplyComplete);
            App.Error += new EventHandler<ErrorEventArgs>(App_Error);

            // The engine gets the handle of the window hosting this page, and the events above
            // report back.
            Engine.Apply(new WindowInteropHelper(this.Parent as Window).Handle);
        }

        private void App_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                StageTextBlock.Text = string.Format(Resource.Apply_Begin, Resource.DisplayProductName);
            }
            ));

            Model.OnApplyBegin(e);
        }

        private void App_CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
            this.Model.OnCacheAcquireBegin(e);

            Dispatcher.Invoke(new Action(() =>
            {
                StageTextBlock.Text = string.Format(Resource.Apply_Acquire, this.App.BootstrapperApplicationData.GetPackageDisplayName(e.PackageOrContainerId));

                // A repeated begin for the same package while already acquiring only rewrites the
                // text, with the same name.
                if (CurrentStage != InstallStage.Acquiring || currentPackageId != e.PackageOrContainerId)
                {
                    currentPackageId = e.PackageOrContainerId;
                    CurrentStage = InstallStage.Acquiring;
                }
            }
            ));
        }

        private void App_CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            this.Model.OnCacheAcquireProgress(e);

            Dispatcher.Invoke(new Action(() =>
            {
                // Acquiring fills the first half of the bar: an OverallPercentage of 45 gives 45 /
                // 2 = 22 in integer division, and 100 gives 50.
                StatusProgressBar.Value = e.OverallPercentage / 2;
            }
            ));
        }

        private void App_CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            this.Model.OnCacheAcquireComplete(e);
        }

        private void App_CacheVerifyBegin(object sender, CacheVerifyBeginEventArgs e)
        {
            this.Model.OnCacheVerifyBegin(e);

            Dispatcher.Invoke(new Action(() =>
            {
                // While the stage is still Acquiring, a verify begin leaves the acquire text in
                // place. Otherwise the text changes only for a new package or on entering
                // Verifying.
                if (CurrentStage != InstallStage.Acquiring)
                {
                    if (CurrentStage != InstallStage.Verifying || currentPackageId != e.PackageId)
                    {
                        currentPackageId = e.PackageId;
                        CurrentStage = InstallStage.Verifying;
                        StageTextBlock.Text = string.Format(Resource.Apply_Verify, this.App.BootstrapperApplicationData.GetPackageDisplayName(e.PackageId));
                    }
                }
            }
            ));
        }

        private void App_CacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs e)
        {
            this.Model.OnCacheVerifyComplete(e);
        }

        private void App_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            this.Model.OnExecutePackageBegin(e);

            Dispatcher.Invoke(new Action(() =>
            {
                // Once packages execute, later cache events compare against Packages, so a verify
                // begin then always rewrites the text.
                CurrentStage = InstallStage.Packages;
                string displayName = this.App.BootstrapperApplicationData.GetPackageDisplayName(e.PackageId);
                // Errors take priority, so a package run after a failure shows the rollback text.
                // Otherwise uninstall, then repair, then install is chosen from InstallAction.
                string text = string.Format(this.Model.HasErrors ? Resource.Apply_Package_Rollback :
                        this.Model.InstallAction == LaunchAction.Uninstall ? Resource.Apply_Package_Uninstall : (this.Model.InstallAction == LaunchAction.Repair ? Resource.Apply_Package_Repair : Resource.Apply_Package_Install),
                    displayName, Resource.DisplayProductName);

                StageTextBlock.Text = text;
            }
            ));
        }

        private void App_Progress(object sender, ProgressEventArgs e)
        {
            this.Model.OnApplyProgress(e);
        }

        private void App_ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            this.Model.OnApplyProgress(e);

            Dispatcher.Invoke(new Action(() =>
            {
                // Execution fills the second half: an OverallPercentage of 40 gives 50 + 20 = 70,
                // and 100 gives 100.
                StatusProgressBar.Value = 50 + e.OverallPercentage / 2;
            }
            ));
        }

        private void App_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
            }
            ));
        }

        private void App_ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            StringBuilder builder = new StringBuilder();
            // Each non-blank file name is logged on its own line, prefixed with CRLF; blank
            // entries are skipped.
            foreach (var item in e.Files)
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    builder.Append("\r\n" + item);
                }
            }
            
            Extension.Log(this, LogLevel.Standard, "Files in use are detected: " + builder?.ToString());
        }

        private void App_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            this.Model.OnExecutePackageComplete(e);
        }

        private void App_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // Model sees the result before the bar is forced to 100 and before the page exit
            // below.
            this.Model.OnApplyComplete(this, e);

            Dispatcher.Invoke(new Action(() =>
            {
                StatusProgressBar.Value = 100;
                StageTextBlock.Text = Resource.Apply_Complete;
            }
            ));

            this.Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        private void App_Error(object sender, ErrorEventArgs e)
        {
            this.Model.OnApplyError(e);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // CanCloseFrame decides whether the cancel goes ahead; its outcome is read back from
            // Model.IsCancelled.
            this.Model.CanCloseFrame();

            if (this.Model.IsCancelled)
            {
                // Button is disabled if cancel is confirmed.
                Button button = sender as Button;
                // If the click came from something other than a Button, nothing is disabled.
                if (button != null)
                {
                    button.IsEnabled = false;
                }
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Continue.
            this.Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }
    }
}
