/*
 * Turns bootstrapper planning, caching and execution events into bindable progress values and a
 * status message for the installer UI. Planning resets the counters and records each package that
 * will run. Cache and execute events then feed two 0–100 phase percentages that are averaged into
 * Progress, while ProgressValue follows its own scale. Every progress and MSI-message callback
 * answers Cancel once the root view model reports cancellation. Most handlers lock on this
 * instance so that counter updates from separate callbacks do not interleave.
 */
namespace Bentley.Installer.AutoPlant.UX
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using Bentley.Installer.AutoPlant.UX.Properties;


    internal class ProgressViewModel : PropertyNotifyBase
    {
        /// <summary>
        /// Owning view model: its State drives ProgressEnabled and its Canceled flag decides each
        /// callback's result.
        /// </summary>
        private MainViewModel root;

        /// <summary>
        /// Maps each package id planned for execution to the order in which it was planned; cleared
        /// at each plan begin.
        /// </summary>
        private Dictionary<string, int> executingPackageOrderIndex;
        /// <summary>
        /// Set to 1 when the planned action is Layout and to 2 otherwise; the summed phase
        /// percentages are divided by it to give Progress.
        /// </summary>
        private int progressPhases;
        private int progress;
        private int cacheProgress;
        private int executeProgress;
        private string message;

        private int progressValue;
        private int packageCount;

        public ProgressViewModel(MainViewModel root)
        {
            this.root = root;
            this.executingPackageOrderIndex = new Dictionary<string, int>();

            // ProgressEnabled is computed rather than stored, so it is re-announced whenever the
            // root's State changes.
            this.root.PropertyChanged += this.OnRootPropertyChanged;

            AutoPlantBA.Model.Bootstrapper.ExecuteMsiMessage += this.OnExecuteMsiMessage;
            AutoPlantBA.Model.Bootstrapper.ExecuteProgress += this.OnApplyExecuteProgress;
            AutoPlantBA.Model.Bootstrapper.PlanBegin += this.OnPlanBegin;
            AutoPlantBA.Model.Bootstrapper.PlanPackageComplete += this.OnPlanPackageComplete;
            AutoPlantBA.Model.Bootstrapper.ExecutePackageBegin += this.OnExecutePackageBegin;

            AutoPlantBA.Model.Bootstrapper.Progress += this.OnApplyProgress;
            AutoPlantBA.Model.Bootstrapper.CacheAcquireProgress += this.OnCacheAcquireProgress;
            AutoPlantBA.Model.Bootstrapper.CacheComplete += this.OnCacheComplete;

            this.PackageCount = 2;
            this.ProgressValue = 0;
        }

        public int ProgressValue
        {
            get => this.progressValue;
            set
            {
                if (this.progressValue != value)
                {
                    this.progressValue = value;
                    this.OnPropertyChanged("ProgressValue");
                }
            }
        }

        public int PackageCount
        {
            get => this.packageCount;

            set
            {
                if (this.packageCount != value)
                {
                    this.packageCount = value;
                    this.OnPropertyChanged("PackageCount");
                }
            }
        }

        public bool ProgressEnabled
        {
            get { return this.root.State == InstallationState.Applying; }
        }

        public int Progress
        {
            get { return this.progress; }

            set
            {
                if (this.progress != value)
                {
                    this.progress = value;
                    this.OnPropertyChanged("Progress");
                }
            }
        }

        public string Message
        {
            get { return this.message; }

            set
            {
                if (this.message != value)
                {
                    this.message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        private void OnRootPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("State" == e.PropertyName)
            { 
                OnPropertyChanged("ProgressEnabled");
            }
        }

        private void OnPlanBegin(object sender, PlanBeginEventArgs e)
        {
            lock (this)
            {
                this.Message = AutoPlantBA.GetFixedLocalizedString(Resources.STR_PROGRESS_START);
                // Example: for Layout, a cache percentage of 60 gives Progress 60, while for other
                // actions it gives 30 until execute progress adds to it.
                this.progressPhases = (LaunchAction.Layout == AutoPlantBA.Model.PlannedAction) ? 1 : 2;
                this.executingPackageOrderIndex.Clear();
                // A new plan, such as a retry, counts its packages and progress afresh.
                this.PackageCount = 2;
                this.cacheProgress = 0;
                this.executeProgress = 0;
            }
        }

        private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            if (this.root.InstallationViewModel.ManualUninstall)
            {
                this.Message = Resources.STR_PROGRESS_EXECUTE_UNINSTALL + " \"" + this.root.GetPackageTitle(e.PackageId) + "\"";
            }
            else
            {
                this.Message = Resources.STR_PROGRESS_EXECUTE + " \"" + this.root.GetPackageTitle(e.PackageId) + "\"";
            }
            AutoPlantBA.Model.Engine.Log(LogLevel.Verbose, "AutopipeBA: Progress Message - " + this.Message);
        }

        private void OnPlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            // Packages whose execute action is None are neither indexed nor counted. Add throws if
            // the same package id is planned twice before a reset.
            if(e.Execute != ActionState.None)
            {
                lock (this)
                {
                    executingPackageOrderIndex.Add(e.PackageId, executingPackageOrderIndex.Count);
                    this.PackageCount++;
                }
            }
        }

        private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            lock (this)
            {
                // Drops the text up to and including the second space: "a b rest" shows as "rest".
                // With fewer than two spaces, both IndexOf calls miss, Remove(0, 0) runs and the
                // whole text is kept.
                if (e.MessageType == InstallMessage.ActionData)
                {
                    this.Message = this.root.GetPackageTitle(e.PackageId) + ": " + e.Message.Remove(0, e.Message.IndexOf(" " , e.Message.IndexOf(" ") +1) + 1);
                }
                e.Result = this.root.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        private void OnApplyProgress(object sender, ProgressEventArgs e)
        {
            lock (this)
            {
                e.Result = this.root.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        private void OnCacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            lock (this)
            {
                // Cache counts here as one twentieth of its percentage, so 100 percent gives 5;
                // OnCacheComplete then sets the value to 20.
                this.ProgressValue = e.OverallPercentage / 20;

                this.cacheProgress = e.OverallPercentage;
                this.Progress = (this.cacheProgress + this.executeProgress) / this.progressPhases;
                e.Result = this.root.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        private void OnCacheComplete(object sender, CacheCompleteEventArgs e)
        {
            lock (this)
            {
                // Cache completion pins both cache figures at their maximum, whatever percentage
                // was last reported.
                this.ProgressValue = 20;
                this.cacheProgress = 100;
                this.Progress = (this.cacheProgress + this.executeProgress) / this.progressPhases;
            }
        }

        private void OnApplyExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            lock (this)
            {
                // ProgressValue runs from 20 to 120 across execution, on top of the 20 set at
                // cache completion.
                this.ProgressValue = 20 + e.OverallPercentage;

                this.executeProgress = e.OverallPercentage;
                // Example: cache 100 and execute 50 give Progress 75.
                this.Progress = (this.cacheProgress + this.executeProgress) / 2;

                // Only in embedded display does this forward the package percentage and the
                // blended Progress to the embedding process.
                if (Display.Embedded == AutoPlantBA.Model.Command.Display)
                {
                    AutoPlantBA.Model.Engine.SendEmbeddedProgress(e.ProgressPercentage, this.Progress);
                }

                e.Result = this.root.Canceled ? Result.Cancel : Result.Ok;
            }
        }
    }
}
