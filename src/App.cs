using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Xml;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Win32;

[assembly: BootstrapperApplication(typeof(JALVAVEL.Setup.UI.App))]

namespace JALVAVEL.Setup.UI
{
    /// <summary>
    /// Custom Burn front end. Run drives everything: load data and check start conditions, build
    /// the window, enter the page machine, then block in the dispatcher loop until a page ends it.
    /// </summary>
    public class App : BootstrapperApplication
    {
        public App()
        {
        }

        /// <summary>
        /// Internally the application object of the bootstrapper application.
        /// </summary>
        internal static App Current
        {
            get;
            private set;
        }

        /// <summary>
        /// Internal data of the bootstrapper application.
        /// </summary>
        internal BootstrapperApplicationData BootstrapperApplicationData
        {
            get;
            private set;
        }

        /// <summary>
        /// Data model of the bootstrapper application this is where all
        /// the states are kept.
        /// </summary>
        internal Model Model
        {
            get;
            private set;
        }

        /// <summary>
        /// The main UI window.
        /// </summary>
        internal Frame Frame
        {
            get;
            private set;
        }

        /// <summary>
        /// Entry point of the bootstrapper application.
        /// </summary>
        protected override void Run()
        {
            // Pages reach the app through this static, so it must be set before any window or page
            // is built and stays valid only for the duration of Run.
            Current = this;

            try
            {
                Extension.Log(this, LogLevel.Verbose, "App is ready.");

                // Loading also evaluates the start conditions, which throw on failure, so a failed
                // condition skips the UI and ends in the catch with that exception's HResult.
                BootstrapperApplicationData = this.LoadBootstrapperApplicationData();
                Model = new Model();

                // Per-machine mode when the PerMachine switch asks for it, else it follows
                // elevation: an administrator run installs for all machine users, any other run
                // installs per user.
                Model.IsPerMachine = InstallPerMachine();
                Extension.Log(this, LogLevel.Verbose, string.Format("{0} at start = {1}", "PerMachine", Model.IsPerMachine));

                // Create the main UI window and all UI control.
                CreateFrame();

                // Step into the page machine.
                Model.PageExit(null, UiStateProcessor.PageExit.Next);

                // Keep the app alive until it decides to exit.
                RunMessageLoop();

                // Iniciate quitting.
                Engine.Quit(Model.HasErrors ? -1 : 0);
            }
            catch (Exception e)
            {
                Extension.Log(this, LogLevel.Error, string.Format("App failed: {0}", e));
                // The engine receives the exception's HResult as the exit code, which is nonzero
                // for ordinary exceptions, while a normal run returns -1 or 0.
                Engine.Quit(e.HResult);
            }

            // Cleared after Engine.Quit, so any page that reads Current after this point will get
            // null.
            Current = null;
        }

        public bool InstallPerMachine()
        {
            return ForceInstallPerMachine() || IsRunAsAdmin();
        }

        /// <summary>
        /// Check if the installer is running as an administrator.
        /// </summary>
        /// <returns></returns>
        private bool IsRunAsAdmin()
        {
            // Under UAC this is true only when the process token is elevated, not merely when the
            // user belongs to Administrators.
            bool isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            Extension.Log(this, LogLevel.Verbose, "Is run as admin = " + isAdmin);

            return isAdmin;
        }

        /// <summary>
        /// Check if product is installed for all users.
        /// </summary>
        /// <returns></returns>
        private bool IsInstalledForAllUsers()
        {
            string productGuid = BootstrapperApplicationData.GetProductCode(Constants.AdPackageNameLM);

            // A missing Uninstall key gives null, so the product counts as not installed.
            using (RegistryKey perMachineKey = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productGuid))
            {
                if (perMachineKey != null)
                {
                    Extension.Log(this, LogLevel.Verbose, "Product is installed for all users.");
                }

                return perMachineKey != null;
            }
        }

        /// <summary>
        /// Check if product is installed for current user.
        /// </summary>
        /// <returns></returns>
        private bool IsInstalledForCurrentUser()
        {
            string productGuid = BootstrapperApplicationData.GetProductCode(Constants.AdPackageNameCU);

            // This also reads LocalMachine, not CurrentUser; the only difference from the
            // all-users check is the package name used for the product code.
            using (RegistryKey perUserKey = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productGuid))
            {
                if (perUserKey != null)
                {
                    Extension.Log(this, LogLevel.Verbose, "Product is installed for current user.");
                }

                return perUserKey != null;
            }
        }

        /// <summary>
        /// Check if product is forced to be installed for all users. It allows quiet install scenario.
        /// </summary>
        /// <returns></returns>
        private bool ForceInstallPerMachine()
        {
            CommandLine commandLine = new CommandLine();
            bool forceInstallPerMachine = commandLine.ExtractBoolValue("PerMachine", false);

            return forceInstallPerMachine;
        }

        /// <summary>
        /// The bootstrap application data is embedded in the exe of bootstrap application at the build stage. The file is automatically 
        /// generated by build task (ProcessPayloadsTask).
        /// </summary>
        /// <returns>Reference to the loaded data.</returns>
        private BootstrapperApplicationData LoadBootstrapperApplicationData()
        {
            // The XML file is looked up next to this assembly, so it must be deployed in the same
            // folder.
            string dataFile = Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), "BootstrapperApplicationData.xml");

            XmlDocument document = new XmlDocument();
            document.Load(dataFile);

            Extension.Log(this, LogLevel.Verbose, "BootstrapperApplicationData is loaded from " + dataFile + ".");

            ValidateStartupConditions(document);

            return new BootstrapperApplicationData(document);
        }

        /// <summary>
        /// All these conditions are copied from associated custom bundle that has been created in advancer.
        /// </summary>
        /// <param name="document"></param>
        private void ValidateStartupConditions(XmlDocument document)
        {
            // This is used because GetElementsByName does not work with custom elements.
            XmlNodeList nodes = document.SelectNodes("//*[local-name()='WixBalCondition']");
            if (nodes != null)
            {
                // Conditions are checked in document order, and the first false one stops the run,
                // so later conditions are never evaluated.
                for (int i = 0; i < nodes.Count; i++)
                {
                    // The null-conditional guards only Attributes; if a node lacks the Condition
                    // or Message attribute, the indexer returns null and .Value throws.
                    string condition = nodes[i].Attributes?["Condition"].Value;
                    string message = nodes[i].Attributes?["Message"].Value;

                    if (condition != null)
                    {
                        bool result = Engine.EvaluateCondition(condition);
                        Extension.Log(this, LogLevel.Verbose, string.Format("Condition: {0} is evaluated to {1}", condition, result));

                        if (!result)
                        {
                            // The message box blocks until the user dismisses it, and the
                            // exception is thrown afterwards so that Run quits.
                            System.Windows.Forms.MessageBox.Show(message);
                            throw new Exception(message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create the main UI window, all UI control pages instances and pass over a reference to it.
        /// </summary>
        private void CreateFrame()
        {
            Frame = new Frame();

            // This procedure is required to show the window for later update in silent mode.
            Frame.Show();

            // In silent mode the window is shown minimised and then hidden, so it has a handle for
            // later updates but never stays visible.
            if (Model.IsSilentMode)
            {
                Frame.WindowState = WindowState.Minimized;
                Frame.Show();
                Frame.Hide();
            }

            Extension.Log(this, LogLevel.Verbose, string.Format("Frame is ready. Display = {0}.", Command.Display));
        }

        /// <summary>
        /// Enter message loop to serve all events over UI.
        /// </summary>
        private void RunMessageLoop()
        {
            Extension.Log(this, LogLevel.Verbose, "Message loop is started.");
            // Blocks this thread until a page shuts the dispatcher down; Engine.Quit runs only
            // after that.
            Dispatcher.Run();
            Extension.Log(this, LogLevel.Verbose, "Message loop is finished.");
        }

        /// <summary>
        /// This dialogue is shared among all pages that need such a check.
        /// </summary>
        /// <returns>true if Yes button is pressed.</returns>
        internal bool ShowCancelDialog()
        {
            // Invoke is synchronous, so the modal dialog has closed before the result is read,
            // whichever thread calls this.
            Frame.Dispatcher.Invoke(new Action(() =>
            {
                string caption = Model.InstallAction == LaunchAction.Uninstall ? Resource.Confirm_Cancel_Page_Title_Uninstall : Resource.Confirm_Cancel_Page_Title;
                UserMessagePage page = new UserMessagePage(Model.InstallAction == LaunchAction.Uninstall ? Resource.Confirm_Cancel_Page_Description_Uninstall : Resource.Confirm_Cancel_Page_Description, caption);
                page.Buttons = MessageBoxButtons.YesNo;
                page.Owner = Frame;
                page.ShowDialog();
            }
            ));

            // The answer is read from a static on UserMessagePage, so a concurrent second dialog
            // would overwrite it.
            return UserMessagePage.Result == DialogResult.Yes;
        }

        /// <summary>
        /// The caption argument is accepted but never passed to the page.
        /// </summary>
        internal DialogResult ShowUserMessage(string message, string caption = null, bool isError = false, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            Frame.Dispatcher.Invoke(new Action(() =>
            {
                UserMessagePage page = new UserMessagePage(message);
                page.IsError = isError;
                page.Buttons = buttons;
                page.Owner = Frame;
                page.ShowDialog();
            }
            ));

            return UserMessagePage.Result;
        }

        /// <summary>
        /// Open the specified file with its associated application.
        /// </summary>
        /// <param name="fileName"></param>
        internal bool OpenFile(string fileName)
        {
            bool result = false;

            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = fileName;
                // Shell execute opens documents and links with their associated program, not only
                // executables.
                info.UseShellExecute = true;

                Process.Start(info);
                result = true;
            }
            catch (FileNotFoundException)
            {
                // File-not-found gets a dedicated localised message; every other failure shows the
                // exception text together with the file name.
                ShowUserMessage(string.Format(Resource.Error_File_Not_Found, fileName));
            }
            catch (Exception e)
            {
                // Catching System.Exception, since events and commands may be handled on non-UI threads.
                ShowUserMessage(e.Message + ": " + fileName);
            }

            return result;
        }
    }
}
