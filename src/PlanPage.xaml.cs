/*
 * Starts the bootstrapper's plan phase when this page loads and forwards each plan callback to the
 * shared Model. Handlers are attached on Loaded and removed on Unloaded, so a page loaded again
 * does not get each event twice. When planning completes, the model checks disk space and the page
 * moves on as if Next had been pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace JALVAVEL.Setup.UI
{
    public partial class PlanPage : UserControl
    {
        public PlanPage()
        {
            Loaded += PlanPage_Loaded;
            // Removing the handlers here pairs with the ones added in PlanPage_Loaded; without it,
            // a page no longer shown would keep forwarding plan events.
            Unloaded += delegate
            {
                JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, "Unloaded");

                App.PlanBegin -= App_PlanBegin;
                App.PlanPackageBegin -= App_PlanPackageBegin;
                App.PlanMsiFeature -= App_PlanMsiFeature;
                App.PlanPackageComplete -= App_PlanPackageComplete;
                App.PlanComplete -= App_PlanComplete;
                App.PlanRelatedBundle -= App_PlanRelatedBundle;
            };

            InitializeComponent();
        }

        private App App => JALVAVEL.Setup.UI.App.Current;
        private Engine Engine => App.Engine;
        private Model Model => App.Model;


        #region Events

        /// <summary>
        /// Each load adds the handlers that the Unloaded handler removes, so every plan event
        /// reaches the model once.
        /// </summary>
        void PlanPage_Loaded(object sender, RoutedEventArgs e)
        {
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, "Loaded");

            App.PlanBegin += new EventHandler<PlanBeginEventArgs>(App_PlanBegin);
            App.PlanPackageBegin += new EventHandler<PlanPackageBeginEventArgs>(App_PlanPackageBegin);
            App.PlanMsiFeature += new EventHandler<PlanMsiFeatureEventArgs>(App_PlanMsiFeature);
            App.PlanPackageComplete += new EventHandler<PlanPackageCompleteEventArgs>(App_PlanPackageComplete);
            App.PlanComplete += new EventHandler<PlanCompleteEventArgs>(App_PlanComplete);
            App.PlanRelatedBundle += new EventHandler<PlanRelatedBundleEventArgs>(App_PlanRelatedBundle);
 
            // The handlers must be attached before Plan starts, or the first plan callbacks could
            // be missed.
            Engine.Plan(Model.InstallAction);
        }

        void App_PlanBegin(object sender, PlanBeginEventArgs e)
        {
            Model.OnPlanBegin();
        }

        void App_PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            Model.OnPlanPackageBegin(e);
        }

        void App_PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            // Feature planning is passed to the model without changes and only logged here.
            Model.OnPlanMsiFeature(e);

            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, $"App_PlanMsiFeature feature: {e.FeatureId}, state: {e.State}");
        }

        void App_PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {            
            Model.OnPlanPackageComplete(e);
        }

        void App_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // Disk space and the close state are settled before PageExit moves on; the call is
            // validated the same way as a Next click.
            Model.OnPlanComplete(e);
            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        void App_PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, $"App_PlanRelatedBundle bundle: {e.BundleId}, state: {e.State}");
        }
        #endregion

        #region UI events

        void NextButton_Click(object sender, RoutedEventArgs e)
        {
            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, "CancelButton_Click");
            // Cancel goes to the state processor without validating the page.
            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
        #endregion
    }
}
