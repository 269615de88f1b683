namespace Bentley.Installer.AutoPlant.UX
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// Follows the engine through detect, plan and apply, and holds the wizard's choices. The
    /// callbacks arrive on the engine thread, so every window or Dispatcher use is kept in a small
    /// method of its own that goes through AutoPlantBA.Dispatcher.
    /// </summary>
    internal class InstallationViewModel : PropertyNotifyBase
    {
        private MainViewModel root;
        private ICommand installCommand;
        private bool launchReadMe;
        private bool launchLicensingTool;
        private string finishViewTitle;
        private string finishViewMessage;

        public InstallationViewModel(MainViewModel root)
        {
            this.root = root;
            this.AutoCADVersion = "";

            AutoPlantBA.Model.Bootstrapper.DetectBegin += this.OnDetectBegin;
            AutoPlantBA.Model.Bootstrapper.DetectRelatedBundle += this.OnDetectRelatedBundle;
            AutoPlantBA.Model.Bootstrapper.DetectPackageComplete += this.OnDetectPackageComplete;
            AutoPlantBA.Model.Bootstrapper.DetectComplete += this.OnDetectComplete;
            AutoPlantBA.Model.Bootstrapper.PlanComplete += this.OnPlanComplete;
            AutoPlantBA.Model.Bootstrapper.ApplyComplete += this.OnApplyComplete;
            AutoPlantBA.Model.Bootstrapper.Shutdown += this.OnShutdown;
        }

        /// <summary>
        /// Version of another installed version of this product, as found by detection.
        /// </summary>
        public string InstalledVersion { get; set; }

        public List<TreeViewModel> TreeView { get; set; }

        public bool InstallModeler { get; set; }

        public bool InstallAPiMB { get; set; }

        public bool CheckFramework { get; set; }

        public bool CheckModeler { get; set; }

        public bool ModelerUnitsConfigured { get; set; }

        public bool ManualModify { get; set; }

        public bool ManualUninstall { get; set; }

        public string AutoCADVersion { get; set; }

        public bool CompleteEnabled
        {
            get { return InstallationState.Applied == this.root.State; }
        }

        public bool LaunchReadMe
        {
            get { return this.launchReadMe; }
            set
            {
                if (this.launchReadMe != value)
                {
                    this.launchReadMe = value;
                    OnPropertyChanged("LaunchReadMe");
                }
            }
        }

        public bool LaunchLicensingTool
        {
            get { return this.launchLicensingTool; }
            set
            {
                if (this.launchLicensingTool != value)
                {
                    this.launchLicensingTool = value;
                    OnPropertyChanged("LaunchLicensingTool");
                }
            }
        }

        public string FinishViewTitle
        {
            get { return this.finishViewTitle; }
            set
            {
                if (this.finishViewTitle != value)
                {
                    this.finishViewTitle = value;
                    OnPropertyChanged("FinishViewTitle");
                }
            }
        }

        public string FinishViewMessage
        {
            get { return this.finishViewMessage; }
            set
            {
                if (this.finishViewMessage != value)
                {
                    this.finishViewMessage = value;
                    OnPropertyChanged("FinishViewMessage");
                }
            }
        }

        /// <summary>
        /// Plans an uninstall when the user chose it, else an install. It runs only once detection
        /// is done and nothing is being applied.
        /// </summary>
        public ICommand InstallCommand
        {
            get
            {
                if (null == this.installCommand)
                {
                    this.installCommand = new RelayCommand(
                        (object param) => AutoPlantBA.Plan(this.ManualUninstall ? LaunchAction.Uninstall : LaunchAction.Install),
                        (object param) => InstallationState.DetectedAbsent == this.root.State || InstallationState.DetectedPresent == this.root.State);
                }

                return this.installCommand;
            }
        }

        public void LaunchReadMeFile()
        {
            if (this.LaunchReadMe)
            {
                LaunchFile("ReadMeFile");
            }
        }

        public void LaunchLicensingToolFile()
        {
            if (this.LaunchLicensingTool)
            {
                LaunchFile("LicensingToolFile");
            }
        }

        /// <summary>
        /// Opens the file named by the bundle's string variable; a bundle without it opens nothing.
        /// </summary>
        private static void LaunchFile(string variable)
        {
            if (AutoPlantBA.Model.Engine.StringVariables.Contains(variable))
            {
                AutoPlantBA.LaunchUrl(AutoPlantBA.Model.Engine.FormatString(AutoPlantBA.Model.Engine.StringVariables[variable]));
            }
        }

        private void OnDetectBegin(object sender, DetectBeginEventArgs e)
        {
            this.root.State = e.Installed ? InstallationState.DetectedPresent : InstallationState.DetectedAbsent;
            if (e.Installed)
            {
                // Setup started to uninstall offers only the uninstall.
                this.ManualUninstall = true;
                this.ManualModify = LaunchAction.Uninstall != AutoPlantBA.Model.Command.Action;
            }
        }

        /// <summary>
        /// Another version of this product is installed: Run reads Failed and InstalledVersion after
        /// creating the main page, and refuses to go on.
        /// </summary>
        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            if (RelationType.Upgrade == e.RelationType)
            {
                this.InstalledVersion = e.Version.ToString();
                this.root.State = InstallationState.Failed;
            }
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            string title = this.root.GetPackageTitle(e.PackageId);
            if (title == AutoPlantBA.GetLocalizedString("STR_SAMPLES_FRAMEWORK_PACKAGEID"))
            {
                this.CheckFramework = true;
            }
            else if (title == AutoPlantBA.GetLocalizedString("STR_MODELER_PACKAGEID"))
            {
                this.CheckModeler = true;
            }
        }

        /// <summary>
        /// Runs without the wizard plan the command's action at once; the wizard waits for the user.
        /// A passive run that found another installed version plans nothing: Run refuses it.
        /// </summary>
        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            if (Hresult.Succeeded(e.Status))
            {
                if (Display.Full != AutoPlantBA.Model.Command.Display
                    && !(Display.Passive == AutoPlantBA.Model.Command.Display && InstallationState.Failed == this.root.State))
                {
                    AutoPlantBA.Plan(AutoPlantBA.Model.Command.Action);
                }
            }
            else
            {
                this.root.State = InstallationState.Failed;
                AutoPlantBA.Model.Result = e.Status;
                if (Display.Full != AutoPlantBA.Model.Command.Display)
                {
                    ShutdownDispatcher();
                }
            }
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (Hresult.Succeeded(e.Status))
            {
                this.root.State = InstallationState.Applying;
                AutoPlantBA.Model.Engine.Apply(this.root.ViewWindowHandle);
            }
            else
            {
                this.EndRun(e.Status, InstallationState.Failed);
            }
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            InstallationState state = InstallationState.Failed;
            if (Hresult.Succeeded(e.Status))
            {
                state = (ApplyRestart.RestartRequired == e.Restart) ? InstallationState.Restart : InstallationState.Applied;
            }

            this.EndRun(e.Status, state);
        }

        /// <summary>
        /// The status becomes the exit code that Run hands to the engine. Runs without the wizard
        /// end the message loop; the wizard opens its last page unless the user has cancelled, in
        /// which case the finish page is already open.
        /// </summary>
        private void EndRun(int status, InstallationState state)
        {
            AutoPlantBA.Model.Result = status;
            this.root.State = state;
            if (Display.Full != AutoPlantBA.Model.Command.Display)
            {
                ShutdownDispatcher();
            }
            else if (!this.root.Canceled)
            {
                this.ShowLastPage();
            }
        }

        private static void ShutdownDispatcher()
        {
            AutoPlantBA.Dispatcher.InvokeShutdown();
        }

        private void ShowLastPage()
        {
            AutoPlantBA.Dispatcher.Invoke((Action)delegate
            {
                var view = AutoPlantBA.View;
                if (InstallationState.Restart == this.root.State)
                {
                    new RestartView(view.Left, view.Top, view.ActualHeight, view.ActualWidth, view.WindowState).Show();
                }
                else
                {
                    this.root.ShowFinishDialog(view.Left, view.Top, view.ActualHeight, view.ActualWidth, view.WindowState);
                }

                view.Close();
            });
        }

        private void OnShutdown(object sender, ShutdownEventArgs e)
        {
            // RestartNowCommand asked for the machine to restart once setup has ended.
            if (InstallationState.RestartNow == this.root.State)
            {
                e.Result = Result.Restart;
            }
        }
    }
}
