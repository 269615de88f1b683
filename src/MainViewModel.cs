/*
 * Holds the wizard's shared state and commands, and the windows bind to it as their DataContext.
 * That state covers the installation state, install folder, cancel flag and license acceptance,
 * and the commands cover restart, cancel and folder browsing. It owns the InstallationViewModel
 * and ProgressViewModel and gives each a reference back to itself. Closing a window goes through
 * OnWindowClosing, which asks the user to confirm; on Yes it marks the run canceled and opens the
 * finish window where the current window is. ShowFinishDialog picks the finish title and message
 * from State, Canceled and the manual modify and uninstall flags.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using Bentley.Installer.AutoPlant.UX.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using FolderDialog = System.Windows.Forms.FolderBrowserDialog;

namespace Bentley.Installer.AutoPlant.UX
{
    class MainViewModel : PropertyNotifyBase
    {
        public MainViewModel()
        {
            // Both child view models receive this instance so they can read and change the shared
            // state; they are created once, here, and their private setters keep them from being
            // replaced.
            InstallationViewModel = new InstallationViewModel(this);
            ProgressViewModel = new ProgressViewModel(this);
        }

        public InstallationViewModel InstallationViewModel { get; private set; }

        public ProgressViewModel ProgressViewModel { get; private set; }

        public IntPtr ViewWindowHandle { get; set; }

        private InstallationState state;
        /// <summary>
        /// Setting a different value also raises change notices for CancelEnabled and BackEnabled,
        /// because both are computed from State; assigning the same value raises nothing.
        /// </summary>
        public InstallationState State
        {
            get
            {
                return this.state;
            }

            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    OnPropertyChanged("State");
                    OnPropertyChanged("CancelEnabled");
                    OnPropertyChanged("BackEnabled");

                }
            }
        }

        /// <summary>
        /// Passes straight through to the model, so the value read back is what the model returns,
        /// not what was assigned: the model trims it, appends a trailing backslash, and stores it
        /// only when the engine has the install-folder variable. The equality check compares
        /// against that read-back value.
        /// </summary>
        public string InstallDirectory
        {
            get
            {
                return AutoPlantBA.Model.InstallDirectory;
            }
            set
            {
                if (AutoPlantBA.Model.InstallDirectory != value)
                {
                    AutoPlantBA.Model.InstallDirectory = value;
                    OnPropertyChanged("InstallDirectory");
                }
            }
        }

        private bool canceled;
        /// <summary>
        /// Set by CancelExecute from the user's answer; OnWindowClosing uses it to decide whether a
        /// close goes ahead, and ShowFinishDialog uses it to choose the interrupted messages.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return this.canceled;
            }

            set
            {
                if (this.canceled != value)
                {
                    this.canceled = value;
                    OnPropertyChanged("Canceled");
                }
            }
        }

        private ICommand restartNowCommand;
        public ICommand RestartNowCommand
        {
            get
            {
                if (null == this.restartNowCommand)
                {
                    // Assigns the state field directly, so no State, CancelEnabled or BackEnabled
                    // notice is raised before the current view closes. The command is created on
                    // first read and reused afterwards.
                    this.restartNowCommand = new RelayCommand((object param) =>
                    {
                        lock (this)
                        {
                            this.state = InstallationState.RestartNow;
                            AutoPlantBA.View.Close();
                        }
                    });
                }

                return this.restartNowCommand;
            }
        }

        private ICommand restartLaterCommand;
        public ICommand RestartLaterCommand
        {
            get
            {
                if (null == this.restartLaterCommand)
                {
                    // Works like the restart-now command but records RestartLater.
                    this.restartLaterCommand = new RelayCommand((object param) =>
                    {
                        lock (this)
                        {
                            this.state = InstallationState.RestartLater;
                            AutoPlantBA.View.Close();
                        }
                    });
                }

                return this.restartLaterCommand;
            }
        }

        /// <summary>
        /// Back is offered only before applying starts: it is false while applying, after applying
        /// and after a failure.
        /// </summary>
        public bool BackEnabled
        {
            get
            {
                switch (State)
                {
                    case InstallationState.Applying:
                    case InstallationState.Applied:
                    case InstallationState.Failed:
                        return false;
                }

                return true;
            }
        }
        public String MainViewMessage
        {
            get
            {
                // The combined modify-and-uninstall case is tested first, because otherwise the
                // uninstall-only branch would catch it.
                if (this.InstallationViewModel.ManualModify && this.InstallationViewModel.ManualUninstall)
                {
                    return AutoPlantBA.GetFixedLocalizedString(Resources.STR_MAINVIEW_MODIFYUNINSTALL_MESSAGE);
                }
                else if (this.InstallationViewModel.ManualUninstall)
                {
                    return AutoPlantBA.GetFixedLocalizedString(Resources.STR_MAINVIEW_UNINSTALL_MESSAGE);
                }
                else if (this.InstallationViewModel.ManualModify)
                {
                    return AutoPlantBA.GetFixedLocalizedString(Resources.STR_MAINVIEW_MODIFY_MESSAGE);
                }

                return AutoPlantBA.GetFixedLocalizedString(Resources.STR_MAINVIEW_INSTALL_MESSAGE);
            }
        }

        public bool MainViewButtonsEnabled
        {
            get
            {
                return !this.InstallationViewModel.ManualUninstall;
            }
        }

        /// <summary>
        /// Builds the confirmation text from the same flag combinations as MainViewMessage and
        /// shows a Yes/No box owned by the current view. On Yes it sets Canceled and opens the
        /// finish window over the current view's position, size and window state. On No it resets
        /// Canceled to false, so a later close attempt is judged afresh.
        /// </summary>
        private void CancelExecute()
        {
            string message = "";
            if (this.InstallationViewModel.ManualUninstall && this.InstallationViewModel.ManualModify)
            {
                message = Resources.STR_CANCEL_MODIFYUNINSTALL_MESSAGE;
            }
            else if (this.InstallationViewModel.ManualUninstall)
            {
                message = Resources.STR_CANCEL_UNINSTALL_MESSAGE;
            }
            else if (this.InstallationViewModel.ManualModify)
            {
                message = Resources.STR_CANCEL_MODIFY_MESSAGE;
            }
            else
            {
                message = Resources.STR_CANCEL_MESSAGE;
            }

            if (MessageBox.Show(AutoPlantBA.View, message, AutoPlantBA.GetFixedLocalizedString(Resources.STR_SETUP_WINDOW_TITLE), MessageBoxButton.YesNo, MessageBoxImage.Question)
                                == MessageBoxResult.Yes)
            {
                this.Canceled = true;

                ShowFinishDialog(AutoPlantBA.View.Left, AutoPlantBA.View.Top, AutoPlantBA.View.ActualHeight, AutoPlantBA.View.ActualWidth, AutoPlantBA.View.WindowState);
            }
            else
            {
                this.Canceled = false;
            }
        }

        private bool licenseAccepted = false;
        /// <summary>
        /// Raises a change notice on every assignment, even when the value does not change.
        /// </summary>
        public bool LicenseAccepted
        {
            get
            {
                return licenseAccepted;
            }
            set
            {
                this.licenseAccepted = value;
                OnPropertyChanged("LicenseAccepted");
            }
        }
        
        private ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (null == this.cancelCommand)
                {
                    // Only closes the current view; the confirmation prompt comes from that view's
                    // Closing handler, which calls OnWindowClosing when no navigation button
                    // started the close.
                    this.cancelCommand = new RelayCommand((object param) =>
                    {
                        lock (this)
                        {
                            AutoPlantBA.View.Close();
                        }
                    });
                }

                return this.cancelCommand;
            }
        }

        /// <summary>
        /// Cancel stays available in every state except Applied.
        /// </summary>
        public bool CancelEnabled
        {
            get
            {
                return InstallationState.Applied != this.State;
            }
        }

        /// <summary>
        /// The prompt is skipped once completion is enabled or the state is Failed, Restart or
        /// OfficeCheckClose, so those closes go ahead without asking. Otherwise e.Cancel is the
        /// inverse of the user's answer, and answering No keeps the window open.
        /// </summary>
        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (!this.InstallationViewModel.CompleteEnabled && InstallationState.Failed != State && InstallationState.Restart != State && InstallationState.OfficeCheckClose != State)
            {
                this.CancelExecute();
                e.Cancel = !this.Canceled;
            }
        }

        /// <summary>
        /// Looks up the localized title under "STR_" plus the upper-cased package id, so "samples"
        /// becomes "STR_SAMPLES"; if the lookup throws, the raw id is returned instead.
        /// </summary>
        internal string GetPackageTitle(string packageId)
        {
            try
            {
                return AutoPlantBA.GetLocalizedString("STR_" + packageId.ToUpper());
            }
            catch (Exception)
            {
                return packageId;
            }
        }

        public InstallationState PreApplyState { get; set; }

        public void FinishViewClosing()
        {
            this.InstallationViewModel.LaunchReadMeFile();
            this.InstallationViewModel.LaunchLicensingToolFile();
        }

        /// <summary>
        /// Failure takes priority over cancellation. A failure message gets two trailing newlines
        /// appended.
        /// </summary>
        public void ShowFinishDialog(double dLeft, double dTop, double dHeight, double dWidth, WindowState windowState)
        {
            // Failed and interrupted runs both turn off launching the readme and the licensing
            // tool, while the completed branch leaves those choices as they were. This branch
            // tests uninstall before modify, so a run with both flags gets the uninstall failure
            // message.
            if (InstallationState.Failed == this.state)
            {
                this.InstallationViewModel.LaunchReadMe = false;
                this.InstallationViewModel.LaunchLicensingTool = false;
                this.InstallationViewModel.FinishViewTitle = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_FAILED_TITLE);
                if (this.InstallationViewModel.ManualUninstall)
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_UNINSTALL_FAILED_MESSAGE);
                }
                else if (this.InstallationViewModel.ManualModify)
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_MODIFY_FAILED_MESSAGE);
                }
                else
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_FAILED_MESSAGE);
                }

                this.InstallationViewModel.FinishViewMessage += "\n\n";
            }
            else if (this.Canceled || InstallationState.OfficeCheckClose == this.state)
            {
                this.InstallationViewModel.LaunchReadMe = false;
                this.InstallationViewModel.LaunchLicensingTool = false;
                this.InstallationViewModel.FinishViewTitle = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_INTERRUPTED_TITLE);
                if (this.InstallationViewModel.ManualModify && this.InstallationViewModel.ManualUninstall)
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_MODIFYUNINSTALL_INTERRUPTED_MESSAGE);
                }
                else if (this.InstallationViewModel.ManualUninstall)
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_UNINSTALL_INTERRUPTED_MESSAGE);
                }
                else if (this.InstallationViewModel.ManualModify)
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_MODIFY_INTERRUPTED_MESSAGE);
                }
                else
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_INTERRUPTED_MESSAGE);
                }
            }
            else
            {
                this.InstallationViewModel.FinishViewTitle = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_COMPLETED_TITLE);
                if (this.InstallationViewModel.ManualUninstall)
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_UNINSTALL_COMPLETED_MESSAGE);
                }
                else if (this.InstallationViewModel.ManualModify)
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_MODIFY_COMPLETED_MESSAGE);
                }
                else
                {
                    this.InstallationViewModel.FinishViewMessage = AutoPlantBA.GetFixedLocalizedString(Resources.STR_FINISHVIEW_COMPLETED_MESSAGE);
                }
            }

            // The finish window takes the geometry passed in, so it appears where the previous
            // window was.
            FinishView finishView = new FinishView(dLeft, dTop, dHeight, dWidth, windowState);
            finishView.Show();
        }


        /// <summary>
        /// Browsing is allowed exactly when the install command can run.
        /// </summary>
        public bool BrowseEnabled
        {
            get
            {
                return this.InstallationViewModel.InstallCommand.CanExecute(this);
            }
        }

        /// <summary>
        /// Opens the dialog at the parent of the current folder. For "C:\Bentley\Plant\", trimming
        /// gives "C:\Bentley\Plant", and cutting the text after the last backslash ("Plant", 5
        /// characters) leaves "C:\Bentley\". With no backslash at all, LastIndexOf returns -1, the
        /// whole string is cut, and the dialog starts with an empty path.
        /// </summary>
        private void BrowseExecute()
        {
            FolderDialog folderDialog = new FolderDialog();
            folderDialog.ShowNewFolderButton = true;
            String testPath = InstallDirectory;
            testPath = testPath.TrimEnd(new char[]{'\\'});
            testPath = testPath.Substring(0, testPath.Length - testPath.Substring(testPath.LastIndexOf('\\')+1).Length);
            folderDialog.SelectedPath = testPath;
            System.Windows.Forms.DialogResult result = folderDialog.ShowDialog();
            if (System.Windows.Forms.DialogResult.OK == result)
            {
                AutoPlantBA.Model.Engine.Log(LogLevel.Verbose, "AutoPlantBA:InstallDir Browse path is \"" + folderDialog.SelectedPath + "\"");
                // The assignment goes through the model, which already appends a missing
                // backslash; the check below adds one only if the read-back value still lacks it.
                InstallDirectory = folderDialog.SelectedPath;
                if (!InstallDirectory.EndsWith("\\"))
                {
                    InstallDirectory += "\\";
                }
            }
        }

        private ICommand browseCommand;
        public ICommand BrowseCommand
        {
            get
            {
                if (null == this.browseCommand)
                {
                    this.browseCommand = new RelayCommand((object param) => this.BrowseExecute());
                }

                return this.browseCommand;
            }
        }
    }
}
