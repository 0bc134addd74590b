/*
 * Hosts the setup pages in a single window whose content the Model swaps through SwitchPage and
 * ReloadCurrentPage. Both methods run their work on the window's dispatcher with a blocking
 * Invoke, so they can be called from another thread. Closing is vetoed while Model.CanCloseFrame
 * returns false. Once the window has closed, its dispatcher is shut down, which ends the UI
 * message loop.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;

namespace JALVAVEL.Setup.UI
{
    public partial class Frame
    {
        private App App
        {
            get
            {
                return UI.App.Current as App;
            }
        }

        private Model Model
        {
            get
            {
                return this.App.Model;
            }
        }

        public Frame()
        {
            this.Loaded += Frame_Loaded;

            this.Closed += Frame_Closed;
            this.Closing += Frame_Closing;
            this.Unloaded += (s, e) => this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Unloaded");

            InitializeComponent();
        }

        private void Frame_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Loaded");
            Title = Resource.DisplayProductName;
        }

        private void Frame_Closed(object sender, EventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Closed.");
            this.Dispatcher.InvokeShutdown();
        }
        private void Frame_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Cancel Closing.");

            if (!this.Model.CanCloseFrame())
            {
                e.Cancel = true;
            }
        }


        /// <summary>
        /// change current page
        /// </summary>
        /// <param name="newPage"></param>
        public void SwitchPage(Type newPage)
        {
            // A null page type ends the flow, so the window closes instead; that close still goes
            // through the CanCloseFrame veto in Frame_Closing.
            if (newPage == null)
            {
                this.Dispatcher.Invoke(new Action(() => this.Close()));
                return;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                // If the requested type is already shown, the current instance is kept, so its
                // constructor and Loaded handler don't run again; ReloadCurrentPage covers that
                // case. CreateInstance needs a public parameterless constructor.
                if (this.Content == null || this.Content.GetType() != newPage)
                {
                    this.Content = Activator.CreateInstance(newPage);
                }
            }));
        }

        /// <summary>
        /// reload current page
        /// </summary>
        public void ReloadCurrentPage()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Does nothing when no page is shown. Otherwise a fresh instance of the same type
                // replaces the page, rerunning its constructor and Loaded logic.
                if (this.Content != null)
                {
                    this.Content = Activator.CreateInstance(this.Content.GetType());
                }
            }));
        }
    }
}
