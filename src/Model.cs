/*
 * Holds the installer session state and updates it from the bootstrapper's detect, plan and apply
 * callbacks, which callers forward into its On methods. Detect callbacks fill the package model
 * and set flags such as bundle installed, upgrade required and unsupported version.
 * OnDetectComplete then checks launch conditions, fixes the action and install folder, and
 * estimates disk space. Plan callbacks choose each package's requested state and add up disk cost.
 * Apply callbacks record errors and wait on a reset event while the user decides whether to
 * cancel. ErrorMessage keeps only the first error, two flags decide whether the window may close
 * in each phase, and PageExit validates a page before a state processor picks the next one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace JALVAVEL.Setup.UI
{
    public class Model
    {
        private Engine Engine => App.Current.Engine;

        public bool IsFullUIMode => 
            App.Current.Command.Display == Display.Full && !_forcePassiveMode;

        public bool IsSilentMode => 
            App.Current.Command.Display == Display.None;

        public bool IsEmbeddedMode => 
            App.Current.Command.Display == Display.Embedded;

        public bool IsMaintenanceMode { get; private set; }

        public void OnMaintenanceLoad()
        {
            IsMaintenanceMode = true;
        }

        /// <summary>
        /// Reads the state that OnDetectPackageComplete recorded for the main package; only Present
        /// counts as installed.
        /// </summary>
        public bool IsProductInstalled => InstallModel.GetPackages()[Constants.MainPackageName].PackageState == PackageState.Present;

        public int ProductLanguage
        {
            get
            {
                return _productLanguage;
            }

            set
            {
                // Only a real change is logged and applied, so assigning the same code again does
                // not reapply the UI culture.
                if (_productLanguage != value)
                {
                    JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Standard, string.Format(Resource.Change_Property, nameof(ProductLanguage), _productLanguage, value));
                    _productLanguage = value;
                    UiLanguages.ApplyCulture(_productLanguage);
                }
            }
        }

        /// <summary>
        /// Static, so the per-machine choice is shared by every Model instance;
        /// PrepareForMaintenance may set it or clear it.
        /// </summary>
        public static bool IsPerMachine { get; set; }

        /// <summary>
        /// Per-machine installs go under the 64-bit Program Files folder on 64-bit Windows. That
        /// folder comes from ProgramW6432 because SpecialFolder.ProgramFiles returns the x86 folder
        /// in a 32-bit process. Per-user installs go under LocalApplicationData\Programs. Both get
        /// the same three fixed subfolders appended.
        /// </summary>
        public string DefaultInstallFolder =>
            Path.Combine(
                IsPerMachine
                    ? (Environment.Is64BitOperatingSystem 
                        ? Environment.GetEnvironmentVariable("ProgramW6432")
                        : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles))
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs"), 
                "TORLATIX", "ScanningPlugin", "3.0");

        /// <summary>
        /// Built-in bundle variable holding the folder the bundle was started from.
        /// </summary>
        internal string BundleSourceFolder => Engine.StringVariables["WixBundleOriginalSourceFolder"];

        public bool WasMaintenancePageLoaded { get; private set; }

        private bool _forcePassiveMode = true;
        /// <summary>
        /// Starting value only; the constructor logs it and then replaces it with the code from
        /// UiLanguages.
        /// </summary>
        private int _productLanguage = 1033;

        public string InstallFolder { get; set; } = string.Empty;
        
        /// <summary>
        /// Package map filled during detection, first by AddPackage and then by AddPackageState for
        /// the same id, and read when planning and estimating disk cost.
        /// </summary>
        internal PackageModel InstallModel = new PackageModel();

        private bool _isCancelled;

        private const bool NeedConfirmCancelDefault = true;
        /// <summary>
        /// _needConfirmCancel decides whether closing the window asks the user first.
        /// _canCloseFrameNow is false while detect, plan or apply runs and true between phases.
        /// </summary>
        private bool _needConfirmCancel = NeedConfirmCancelDefault;
        private bool _canCloseFrameNow = true;
        private LaunchAction installAction;
        private bool isUnsupportedVersionInstalled;
        private readonly UiStateProcessor _uiStateProcessor;

        // Used when operation is applied
        private CommandLine UserCommandLine = new CommandLine();

        // Disk space calculation
        internal InstallCost InstallCost = new InstallCost();

        public Model()
        {
            _uiStateProcessor = new UiStateProcessor(this);
            InstallAction = App.Current.Command.Action;

            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, "Action at start is " + InstallAction);
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, "ProductLanguage at start is " + ProductLanguage);
            // The action is read from the command line before this line. Assigning through the
            // setter applies the culture, and UseLanguageFromModel runs last so it sees the new
            // code.
            ProductLanguage = UiLanguages.GetLanguageCode();
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, "ProductLanguage at start is (2)" + ProductLanguage);
            UiLanguages.UseLanguageFromModel(this);
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }

            set
            {
                // Only the first error is stored, so later follow-up failures do not hide the root
                // cause, but every value is still logged at Error level. For example, an apply
                // error followed by a cancel message leaves the apply error in place.
                if (String.IsNullOrEmpty(_errorMessage))
                {
                    _errorMessage = value;
                }

                JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Error, "*** ERROR: " + value);
            }
        }
        private string _errorMessage = string.Empty;

        public bool IsCancelled
        {
            get
            {
                return _isCancelled;
            }

            private set
            {
                _isCancelled = value;
                // Clearing the flag does nothing more. Setting it logs the cancel and records a
                // cancel message, worded for uninstall when the action is Uninstall; ErrorMessage
                // keeps that message only if no error came first.
                if (!_isCancelled)
                {
                    return;
                }

                JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, "Operation cancelled");
                ErrorMessage = installAction == LaunchAction.Uninstall ? Resource.Apply_Cancel_Uninstall : Resource.Apply_Cancel;
            }
        }
        
        /// <summary>
        /// Starts signaled so engine callbacks pass straight through CheckIsCancelled.
        /// AskCancelConfirmation resets it while the cancel dialog is open, which blocks those
        /// callbacks until the user answers.
        /// </summary>
        private readonly System.Threading.ManualResetEvent CancelDecisionWaitEvent = new System.Threading.ManualResetEvent(initialState: true);

        public LaunchAction InstallAction
        {
            get
            {
                return installAction;
            }

            set
            {
                // Every assignment is logged with the old and new value, even when the value does
                // not change.
                JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, string.Format(Resource.Change_Property, nameof(InstallAction), installAction, value));
                installAction = value;
            }
        }

        /// <summary>
        /// Stays true once any error is recorded, because the ErrorMessage setter never replaces a
        /// non-empty message.
        /// </summary>
        public bool HasErrors => !String.IsNullOrEmpty(ErrorMessage);
        public string GetLogFile()
        {
            // Prefers the log of the package being executed when that file exists, so a failure
            // points at the package's own log. Otherwise, and after a successful apply clears
            // _currentPackageId, it falls back to the bundle log.
            if (!string.IsNullOrEmpty(_currentPackageId))
            {
                var packageLogName = GetPackageLogName(_currentPackageId);
                if (File.Exists(packageLogName))
                {
                    return packageLogName;
                }
            }

            return Engine.StringVariables["WixBundleLog"];
        }
        private string GetPackageLogName(string packageId)
        {
            string result;
            // Uses the per-package log variable when the engine has one; the Try call logs a miss.
            // Otherwise the name is derived from the bundle log: C:\Temp\Setup.log with package
            // Main becomes C:\Temp\Setup_Main.log.
            if (Engine.TryGetStringVariable("WixBundleLog_" + packageId, out result))
            {
                return result;
            }
            return Engine.StringVariables["WixBundleLog"].Replace(".log", $"_{packageId}.log");
        }
        public bool IsBundleInstalled
        {
            get;
            private set;
        }

        /// <summary>
        /// Same check as IsProductInstalled, but for the alternate package, which planning always
        /// requests as Absent.
        /// </summary>
        private bool IsAltProductPackageInstalled => InstallModel.GetPackages()[Constants.AltPackageName].PackageState == PackageState.Present;
        private bool IsUnsupportedVersionInstalled
        {
            get
            {
                return isUnsupportedVersionInstalled;
            }
            set
            {
                isUnsupportedVersionInstalled = value;
                if (isUnsupportedVersionInstalled)
                {
                    JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, Resource.Another_Product_Version_Installed);
                }
            }
        }
        public bool IsUpgradeRequired
        {
            get;
            private set;
        }

        /// <summary>
        /// True only when neither package is present and detection found no major upgrade of an
        /// older bundle; otherwise OnDetectComplete runs PrepareForMaintenance.
        /// </summary>
        public bool IsFirstInstall => !IsProductInstalled && !IsAltProductPackageInstalled && !IsUpgradeRequired;
        public void OnDetectBegin(DetectBeginEventArgs e)
        {
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, $"Bundle is installed: {e.Installed}");
            IsBundleInstalled = e.Installed;

            // Detection is running, so the window cannot close and a cancel needs confirmation;
            // OnDetectComplete allows closing again.
            _needConfirmCancel = NeedConfirmCancelDefault;
            _canCloseFrameNow = false;
        }
        public void OnDetectPackageBegin(string package)
        {
            InstallModel.AddPackage(package);
        }

        private Package MainPackage => InstallModel.GetPackages()[Constants.MainPackageName];

        public void OnDetectPackageComplete(string packageId, PackageState state)
        {
            InstallModel.AddPackageState(packageId, state);
        }

        public void OnDetectFeature(string packageId, string featureId, FeatureState state)
        {

        }

        public void OnDetectRelatedBundle(DetectRelatedBundleEventArgs e)
        {
            // During an install, a related bundle that would be downgraded, or that has no upgrade
            // relation, counts as an unsupported version and skips the upgrade check.
            if(e.Operation == RelatedOperation.Downgrade || e.Operation == RelatedOperation.None)
            {
                if (InstallAction == LaunchAction.Install)
                {
                    IsUnsupportedVersionInstalled = true;
                    return;
                }
            }

            if (e.Operation == RelatedOperation.MajorUpgrade && InstallAction == LaunchAction.Install)
            {
                var version = new Version(Engine.StringVariables["WixBundleVersion"]);
                if (version.ToString(3).Equals(e.Version.ToString(3)))
                {
                    IsUnsupportedVersionInstalled = true;
                    return;
                }

                IsUpgradeRequired = true;
            }

        }

        public void OnDetectRelatedMsiPackage(DetectRelatedMsiPackageEventArgs e)
        {
            if (e.Operation == RelatedOperation.Downgrade || e.Operation == RelatedOperation.None)
            {
                // Only the main package matters here; other related MSI packages with a downgrade
                // or no relation are ignored.
                if (InstallAction == LaunchAction.Install && Constants.IsMainPackage(e.PackageId))
                {
                    IsUnsupportedVersionInstalled = true;
                }
            }
        }

        public void OnDetectComplete()
        {
            _canCloseFrameNow = true;
            _needConfirmCancel = NeedConfirmCancelDefault;

            try
            {
                // Launch conditions are checked only when the bundle is not yet installed. Their
                // UserMessageException lands in the first catch, becomes the error message and
                // skips the remaining steps.
                if (!IsBundleInstalled)
                {
                    LaunchConditions();
                }

                // A command line without an action defaults to Install.
                if (InstallAction == LaunchAction.Unknown)
                {
                    InstallAction = LaunchAction.Install;
                }

                // Command-line settings are applied after the action is fixed, and the folder is
                // normalized only after they have been applied.
                UserCommandLine.ConfigurationToModel(this);
                InstallFolder = NormalizePath(InstallFolder);
                // For upgrades and existing installs the saved folder is restored first, so disk
                // space is estimated for the folder actually used.
                if (!IsFirstInstall)
                {
                    PrepareForMaintenance();
                }
                InstallCost.EvaluateDiskSpace(InstallFolder, InstallAction, InstallModel.GetPackages());
            }
            catch (UserMessageException ex)
            {
                ErrorMessage = ex.Message;
            }
            catch (Exception ex)
            {
                // Any other failure also becomes the shown message, and the full exception text is
                // logged.
                ErrorMessage = ex.Message;
                JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Error, ex.ToString());
            }
        }

        private static string NormalizePath(string path)
        {
            // Strips surrounding quotes and trailing separators: a quoted "C:\App\" becomes
            // C:\App.
            return path.Trim('"').TrimEnd(Path.DirectorySeparatorChar);
        }

        #region Metadata

        public void PrepareForMaintenance()
        {
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Standard, $"PrepareForMaintenance.");

            string savedInstallFolder_CU;
            // Saved per-user (CU) and per-machine (LM) folders come from engine variables. A
            // missing one is logged by the Try call and leaves its flag false.
            IsUserInstallFound = Engine.TryGetStringVariable("SavedInstallDir_CU", out savedInstallFolder_CU);

            // Was installed per machine?
            string savedInstallFolder_LM;
            IsAdminInstallFound = Engine.TryGetStringVariable("SavedInstallDir_LM", out savedInstallFolder_LM);

            // Finding a per-machine install forces per-machine mode; only the special case below
            // turns per-machine mode off again.
            IsPerMachine = IsPerMachine || IsAdminInstallFound;

            // For example: with an admin install found, the LM folder is used. With per-user mode
            // and a user install found, the CU folder is used. If per-machine was requested but
            // only a user install exists, the block below switches to per-user with the CU folder.
            if (IsPerMachine && IsAdminInstallFound)
            {
                InstallFolder = savedInstallFolder_LM;
            }
            else if (!IsPerMachine && IsUserInstallFound)
            {
                InstallFolder = savedInstallFolder_CU;
            }

            // Special case: per machine found but admin install is false. Switch to per user install.
            if (IsPerMachine && !IsAdminInstallFound && IsUserInstallFound)
            {
                IsPerMachine = false;
                InstallFolder = savedInstallFolder_CU;
            }

            // If no saved folder was applied and nothing was configured, the default for the scope
            // is used, and IsPerMachine may have just changed that scope.
            if (String.IsNullOrEmpty(InstallFolder))
            {
                JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Standard, $"!!! PrepareForMaintenance InstallFolder is Empty. Will be set to the default value.");
                InstallFolder = DefaultInstallFolder;
            }

            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Standard, $"PrepareForMaintenance InstallFolder={InstallFolder}.");
        }

        /// <summary>
        /// Set only by PrepareForMaintenance; both stay false until it runs.
        /// </summary>
        public bool IsUserInstallFound = false;
        public bool IsAdminInstallFound = false;

        public static bool PathsEqual(string path1, string path2)
        {
            try
            {
                // Full paths are compared case-insensitively with trailing separators removed, so
                // C:\App\ and c:\app match, and relative paths resolve against the current
                // directory. A path that GetFullPath rejects is logged and counts as not equal.
                return String.Compare(
                    Path.GetFullPath(path1).TrimEnd(Path.DirectorySeparatorChar),
                    Path.GetFullPath(path2).TrimEnd(Path.DirectorySeparatorChar),
                    StringComparison.InvariantCultureIgnoreCase) == 0;
            }
            catch (Exception ex)
            {
                JALVAVEL.Setup.UI.Log.Write(typeof(Model), LogLevel.Standard, ex.ToString());
                return false;
            }

        }
        #endregion

        // Launch conditions
        private void LaunchConditions()
        {
            // Checks run in order, and the first one that fails throws a UserMessageException,
            // which OnDetectComplete turns into the error message.
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, $"LaunchConditions evaluation started.");

            string disableMsiValue = RegistryWrap.GetStringValue(RegistryWrap.KeyLocation.LocalMachine,@"SOFTWARE\Policies\Microsoft\Windows\Installer", "DisableMsi", "0");
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, $"Current HKLM\\SOFTWARE\\Policies\\Microsoft\\Windows\\Installer DisableMsi={disableMsiValue}.");
            // Any DisableMsi value other than the string "0", such as "1" or "2", stops setup.
            if (!disableMsiValue.Equals("0"))
            {
                throw new UserMessageException(Resource.Error_DisableMsi);
            }
            
            if (IsUnsupportedVersionInstalled)
            {
                throw new UserMessageException(Resource.Another_Product_Version_Installed);
            }

            if (!OsVersion.IsX64())
            {
                throw new UserMessageException(Resource.Error_OS_Not_Supported_x86);
            }

            // Maintenance actions need the bundle to be present. This method runs only when it is
            // not, so any of these actions fails here.
            if (InstallAction == LaunchAction.Uninstall || InstallAction == LaunchAction.Modify || installAction == LaunchAction.Repair)
            {
                if (!IsBundleInstalled)
                {
                    throw new UserMessageException(Resource.Detect_Nothing_Install);
                }
            }
            
            if (!OsVersion.IsSupported())
            {
                throw new UserMessageException(Resource.Error_OSVersion_Not_Supported);
            }
        }

        public bool CheckCorrectParametersAndMessage(IPage page)
        {
            try
            {
                page.ValidateModel();
            }
            catch (Exception ex)
            {
                JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Standard, ex.Message);

                // In full UI the problem is shown in a dialog and false keeps the current page. In
                // other modes it is recorded as the error and true is returned, so navigation
                // still goes on.
                if ( IsFullUIMode)
                {
                    App.Current.ShowUserMessage(ex.Message, null, false, MessageBoxButtons.OK);
                    return false;
                }

                ErrorMessage = ex.Message;
            }
            return true;
        }

        public void OnPlanBegin()
        {
            // Planning blocks closing, and the model's choices are pushed to the package and
            // engine before any package is planned.
            _canCloseFrameNow = false;
            _needConfirmCancel = NeedConfirmCancelDefault;
            FromModel();
            UpdateEngineVariables();
        }

        private void FromModel()
        {
            // SetLocal gets false only for Uninstall and true for every other action.
            MainPackage.SetLocal(InstallAction == LaunchAction.Uninstall ? false : true);            
        }

        private void UpdateEngineVariables()
        {
            // Written at plan begin so the engine holds the final folder before packages are
            // planned.
            Engine.StringVariables["InstallFolder"] = InstallFolder;
        }

        /// <summary>
        /// The alternate package is always removed. Configurable packages follow the user's
        /// request, and Torlatix packages are repaired during Repair. An installed .NET package
        /// stays present on Repair.
        /// </summary>
        public void OnPlanPackageBegin(PlanPackageBeginEventArgs e)
        {
            // Remembered so OnPlanPackageComplete can check that the engine completed the same
            // package.
            _currentPlanPackageId = e.PackageId;

            if (Constants.AltPackageName.Equals(e.PackageId))
            {
                e.State = RequestState.Absent;
                return;
            }

            if (Constants.IsConfigurablePackage(e.PackageId))
            {
                // An unrequested configurable package becomes Absent. A requested one that also
                // passes the second Constants check becomes Repair during a Repair action. Every
                // other requested package becomes Present.
                e.State = (InstallModel.IsPackageRequested(e.PackageId) == false) ? RequestState.Absent :
                          ((Constants.IsTorlatixPackage(e.PackageId) == true) && (InstallAction == LaunchAction.Repair)) ? RequestState.Repair : RequestState.Present;
              return;
            }

            // Packages not matched by any branch keep the state the engine proposed.
            if (((InstallAction == LaunchAction.Repair) && (e.PackageId.Equals(Constants.NetFxPackageName) == true) && (InstallModel.IsInstalled(Constants.NetFxPackageName) == true)))
            {
               e.State = RequestState.Present;
               return;
            }

        }

        private string _currentPackageId;
        private string _currentPlanPackageId;
        public void OnPlanPackageComplete(PlanPackageCompleteEventArgs e)
        {
            // Verify the package is the same we expected at the begining of the operation
            if (_currentPlanPackageId != e.PackageId)
            {
                // A mismatch records an error, but only if no earlier error exists.
                ErrorMessage = string.Format(Resource.Detect_Error, e.PackageId);
            }

            // Only install, modify, repair and upgrade actions add the package to the planned disk
            // cost; removal and no-op states add nothing.
            if ((e.Execute == ActionState.Install) || (e.Execute == ActionState.Modify) || (e.Execute == ActionState.Repair) || (e.Execute == ActionState.MajorUpgrade) || (e.Execute == ActionState.MinorUpgrade))
            {
                InstallCost.PlanDiskSpaceForPackage(e.PackageId);
            }
        }

        #region PassThrough
        internal void OnPlanMsiFeature(PlanMsiFeatureEventArgs e)
        {
        }
        #endregion

        public void OnPlanComplete(PlanCompleteEventArgs e)
        {
            // The cost added up during planning is checked once here; a shortfall becomes the
            // error unless another error came first.
            if (InstallCost.IsOutOfDiskSpace())
            {
                ErrorMessage = InstallCost.GetOutOfDiskSpaceInfo();
            }

            _canCloseFrameNow = true;
            _needConfirmCancel = NeedConfirmCancelDefault;
        }

        private void CheckIsCancelled(ResultEventArgs e)
        {
            // Stop thread, and wait until user selects whether to cancell or to continue the operation
            CancelDecisionWaitEvent.WaitOne();
            // After the wait, a confirmed cancel makes the engine callback return Cancel;
            // otherwise the result stays as the engine set it.
            if (IsCancelled )
            {
                e.Result = Result.Cancel;
            }
        }

        public void OnApplyBegin(ApplyBeginEventArgs e)
        {
            // Applying blocks closing until OnApplyComplete.
            _needConfirmCancel = NeedConfirmCancelDefault;
            _canCloseFrameNow = false;
        }

        public void OnApplyComplete(ApplyPage applyPage, ApplyCompleteEventArgs e)
        {
            // After apply the window may close without asking. The current package is forgotten
            // only on success, so after an error GetLogFile still returns that package's log.
            _needConfirmCancel = false;
            _canCloseFrameNow = true;
            if (!HasErrors)
            {
                _currentPackageId = null;
            }
        }

        public void OnApplyError(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, "OnApplyError()");
            // The message names the package when the engine reports one.
            ErrorMessage = String.IsNullOrEmpty(e.PackageId) ? string.Format(Resource.Apply_Error, e.ErrorMessage) : string.Format(Resource.Apply_Error_Package, e.PackageId, e.ErrorMessage);
        }

        #region Not Much Used

        public void OnCacheAcquireBegin(CacheAcquireBeginEventArgs e)
        {
            CheckIsCancelled(e);
        }

        public void OnCacheAcquireProgress(CacheAcquireProgressEventArgs e)
        {
            CheckIsCancelled(e);
        }

        public void OnCacheAcquireComplete(CacheAcquireCompleteEventArgs e)
        {
            // A nonzero status means failure, which is recorded instead of checking for a cancel.
            if (e.Status != 0)
            {
                ErrorMessage = String.Format(Resource.Apply_Acquire_Error, e.PayloadId, e.PackageOrContainerId);
                JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Error, $"OnCacheAcquireComplete() -> Result: {e.Result}, Status: {e.Status}");
            }
            else
            {
                CheckIsCancelled(e);
            }
        }

        public void OnCacheVerifyBegin(CacheVerifyBeginEventArgs e)
        {
            CheckIsCancelled(e);
        }

        public void OnCacheVerifyComplete(CacheVerifyCompleteEventArgs e)
        {
            if (e.Status != 0)
            {
                ErrorMessage = String.Format(Resource.Apply_Acquire_Error, e.PayloadId, e.PackageId);
                JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Error, $"OnCacheVerifyComplete() -> Result: {e.Result}, Status: {e.Status}, Payload: {e.PayloadId}");
            }
            else
            {
                CheckIsCancelled(e);
            }
        }

        public void OnExecutePackageBegin(ExecutePackageBeginEventArgs e)
        {
            // May block while the cancel dialog is open; only then does the package become current
            // for log lookup.
            CheckIsCancelled(e);
            _currentPackageId = e.PackageId;
        }

        public void OnExecutePackageComplete(ExecutePackageCompleteEventArgs e)
        {
            JALVAVEL.Setup.UI.Extension.Log(this, LogLevel.Verbose, "OnExecutePackageComplete " + e.PackageId);

            if (e.Status != 0)
            {
                // Keeps an earlier, more specific error, such as one from OnApplyError, and avoids
                // logging a second, generic one.
                if (!HasErrors)
                {
                    ErrorMessage = string.Format(Resource.Apply_Error_Package, e.PackageId, "");
                }
            }
            else
            {
                CheckIsCancelled(e);
            }
        }
        #endregion

        public void OnApplyProgress(ResultEventArgs e)
        {
            CheckIsCancelled(e);
        }

        private void AskCancelConfirmation()
        {
            // If already canceled, user can't change his mind.
            if (IsCancelled)
            {
                return;
            }

            // Pause threads, which are waiting for the default answer
            CancelDecisionWaitEvent.Reset();
            // Engine callbacks that arrive meanwhile wait in CheckIsCancelled; Set below releases
            // them whether or not the user cancelled.
            if (App.Current.ShowCancelDialog())
            {
                IsCancelled = true;
            }
            CancelDecisionWaitEvent.Set();
        }

        public void PageExit(object page, UiStateProcessor.PageExit exit)
        {
            var validModel = true;
            var iPage = page as IPage;

            if (exit == UiStateProcessor.PageExit.Next && page != null)
            {                
                // Next is validated unless this is an embedded uninstall or the page is not an
                // IPage; in full UI a failed check keeps the current page.
                validModel = (InstallAction == LaunchAction.Uninstall && IsEmbeddedMode) || iPage == null || CheckCorrectParametersAndMessage(iPage);
            }

            if (validModel)
            {
                // Back, Cancel and a validated Next all go through the state processor, which
                // picks the page to switch to.
                var newPage = _uiStateProcessor.Process(page, exit);
                App.Current.Frame.SwitchPage(newPage);
            }
        }


        public bool CanCloseFrame()
        {
            // While confirmation is needed, closing asks the user, and the frame closes only if
            // the phase allows it and the user confirmed. During apply, for example,
            // _canCloseFrameNow is false, so a confirmed cancel still returns false and the engine
            // is stopped through CheckIsCancelled instead.
            if (_needConfirmCancel)
            {
                AskCancelConfirmation();
                return _canCloseFrameNow && IsCancelled;
            }

            return _canCloseFrameNow;
        }

        public void OnErrorPageLoaded()
        {
            // Closing from the error page does not ask for confirmation.
            _needConfirmCancel = false;
        }
    }
}
