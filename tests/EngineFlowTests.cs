using System.Collections.Generic;
using Bentley.Installer.AutoPlant.UX.Stubs;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Bentley.Installer.AutoPlant.UX.Tests
{
    public class EngineFlowTests
    {
        /// <summary>
        /// Read afresh on every use, so after each Setup.Start it names that run's view model.
        /// </summary>
        private static InstallationViewModel Installation => AutoPlantBA.ViewModel.InstallationViewModel;

        [Fact]
        public void QuietInstallGoesFromDetectionToAppliedWithItsProgress()
        {
            var burn = Setup.Start(Display.None);
            AutoPlantBA.Model.Engine.Detect();

            Assert.Equal(InstallationState.Applied, AutoPlantBA.ViewModel.State);
            Assert.Equal(LaunchAction.Install, AutoPlantBA.Model.PlannedAction);
            Assert.Equal(0, AutoPlantBA.Model.Result);
            Assert.Equal(120, AutoPlantBA.ViewModel.ProgressViewModel.ProgressValue);
            Assert.Equal(100, AutoPlantBA.ViewModel.ProgressViewModel.Progress);
            Assert.Equal("Plant Modeler: InstallFiles. Copying new files", AutoPlantBA.ViewModel.ProgressViewModel.Message);
            Assert.Empty(burn.EmbeddedProgress);
        }

        [Fact]
        public void FailedApplyEndsFailedWithItsStatus()
        {
            var burn = Setup.Start(Display.None);
            // This status reaches ExecutePackageComplete and ApplyComplete. OnApplyComplete then
            // passes it to EndRun, which stores it as Model.Result and sets Failed.
            burn.ApplyStatus = unchecked((int)0x80070643);
            AutoPlantBA.Model.Engine.Detect();

            Assert.Equal(InstallationState.Failed, AutoPlantBA.ViewModel.State);
            Assert.Equal(unchecked((int)0x80070643), AutoPlantBA.Model.Result);
        }

        [Fact]
        public void CancelDuringApplyEndsWithUserExitAndOpensNoPage()
        {
            var burn = Setup.Start(Display.Full);
            // Setting Canceled while a package starts makes the apply end with E_USEREXIT.
            // OnApplyComplete maps that to Failed, and EndRun skips ShowLastPage because Canceled
            // is set.
            AutoPlantBA.Model.Bootstrapper.ExecutePackageBegin += (s, e) => AutoPlantBA.ViewModel.Canceled = true;
            AutoPlantBA.Model.Engine.Detect();
            Installation.InstallCommand.Execute(null);

            Assert.Equal(InstallationState.Failed, AutoPlantBA.ViewModel.State);
            Assert.Equal(BurnStandIn.E_USEREXIT, AutoPlantBA.Model.Result);
            // The finish page is opened by the cancel itself, so no window step ran.
            Assert.DoesNotContain(burn.LogLines, l => l.StartsWith("Callback"));
        }

        [Fact]
        public void EmbeddedRunSendsProgressToTheParent()
        {
            var burn = Setup.Start(Display.Embedded, LaunchAction.Install, "A", "B");
            AutoPlantBA.Model.Engine.Detect();

            Assert.Equal(new[] { new KeyValuePair<int, int>(100, 75), new KeyValuePair<int, int>(100, 100) }, burn.EmbeddedProgress);
            Assert.Equal(InstallationState.Applied, AutoPlantBA.ViewModel.State);
        }

        [Fact]
        public void DetectionOfTheInstalledBundleOffersModifyAndUninstallOrUninstallAlone()
        {
            var burn = Setup.Start(Display.Full);
            // OnDetectBegin sets DetectedPresent and ManualUninstall. ManualModify is true because
            // the command's action is not Uninstall.
            burn.Installed = true;
            AutoPlantBA.Model.Engine.Detect();
            Assert.Equal(InstallationState.DetectedPresent, AutoPlantBA.ViewModel.State);
            Assert.True(Installation.ManualModify && Installation.ManualUninstall);
            Assert.Null(AutoPlantBA.ViewModel.ProgressViewModel.Message); // Full display waits for the user

            burn = Setup.Start(Display.Full, LaunchAction.Uninstall);
            burn.Installed = true;
            AutoPlantBA.Model.Engine.Detect();
            // Here the action is Uninstall, so ManualModify = (Uninstall != Uninstall), which is
            // false.
            Assert.False(Installation.ManualModify);
            Assert.True(Installation.ManualUninstall);
            Assert.False(AutoPlantBA.ViewModel.MainViewButtonsEnabled);

            Setup.Start(Display.Full);
            AutoPlantBA.Model.Engine.Detect();
            Assert.Equal(InstallationState.DetectedAbsent, AutoPlantBA.ViewModel.State);
            Assert.False(Installation.ManualModify || Installation.ManualUninstall);
        }

        [Fact]
        public void AnotherInstalledVersionFailsDetectionButOtherRelationsDoNot()
        {
            var burn = Setup.Start(Display.Full);
            // OnDetectRelatedBundle reacts only to Upgrade, so this relation leaves the
            // DetectedAbsent state that OnDetectBegin set.
            burn.RelatedBundles.Add(new KeyValuePair<RelationType, string>(RelationType.Detect, "9.0.0.0"));
            AutoPlantBA.Model.Engine.Detect();
            Assert.Equal(InstallationState.DetectedAbsent, AutoPlantBA.ViewModel.State);

            burn = Setup.Start(Display.Full);
            burn.RelatedBundles.Add(new KeyValuePair<RelationType, string>(RelationType.Upgrade, "10.1.2.3"));
            AutoPlantBA.Model.Engine.Detect();
            // DetectBegin runs before DetectRelatedBundle, so Failed overwrites the DetectedAbsent
            // set just before.
            Assert.Equal(InstallationState.Failed, AutoPlantBA.ViewModel.State);
            Assert.Equal("10.1.2.3", Installation.InstalledVersion);

            burn = Setup.Start(Display.Passive);
            burn.RelatedBundles.Add(new KeyValuePair<RelationType, string>(RelationType.Upgrade, "9.5.0.7"));
            AutoPlantBA.Model.Engine.Detect();
            Assert.Equal(InstallationState.Failed, AutoPlantBA.ViewModel.State);
            // Passive display with Failed state fails the second test in OnDetectComplete, so Plan
            // is never called and PlannedAction keeps Unknown.
            Assert.Equal(LaunchAction.Unknown, AutoPlantBA.Model.PlannedAction);
        }

        [Fact]
        public void DetectionTellsWhichPackagesTheBundleCarries()
        {
            Setup.Start(Display.Full, LaunchAction.Install, "Samples_Framework_PackageId", "Modeler_PackageId");
            AutoPlantBA.Model.Engine.Detect();
            // OnDetectPackageComplete sets these flags only when a package's title equals the
            // matching localized package id string. These ids meet that test, and the id in the
            // next run matches neither.
            Assert.True(Installation.CheckFramework && Installation.CheckModeler);

            Setup.Start(Display.Full, LaunchAction.Install, "Other_PackageId");
            AutoPlantBA.Model.Engine.Detect();
            Assert.False(Installation.CheckFramework || Installation.CheckModeler);
        }

        [Fact]
        public void FailedDetectionOrPlanEndsTheRunWithItsStatus()
        {
            Setup.Start(Display.None);
            AutoPlantBA.Model.Bootstrapper.DetectBegin += (s, e) => e.Result = Result.Cancel;
            AutoPlantBA.Model.Engine.Detect();
            Assert.Equal(InstallationState.Failed, AutoPlantBA.ViewModel.State);
            Assert.Equal(BurnStandIn.E_USEREXIT, AutoPlantBA.Model.Result);

            Setup.Start(Display.None);
            // Detection succeeds and Display.None plans at once. Cancelling PlanBegin then sends
            // E_USEREXIT to OnPlanComplete, which calls EndRun with Failed.
            AutoPlantBA.Model.Bootstrapper.PlanBegin += (s, e) => e.Result = Result.Cancel;
            AutoPlantBA.Model.Engine.Detect();
            Assert.Equal(InstallationState.Failed, AutoPlantBA.ViewModel.State);
            Assert.Equal(BurnStandIn.E_USEREXIT, AutoPlantBA.Model.Result);
        }

        [Fact]
        public void InstallCommandPlansUninstallOrInstallAndIsRefusedWhileApplying()
        {
            var burn = Setup.Start(Display.Full);
            burn.Installed = true;
            // CanExecute is true only in DetectedAbsent or DetectedPresent, and no detection has
            // run yet.
            Assert.False(Installation.InstallCommand.CanExecute(null)); // before detection
            AutoPlantBA.Model.Engine.Detect();
            Assert.True(AutoPlantBA.ViewModel.BrowseEnabled);
            bool? canExecuteWhileApplying = null;
            // While packages execute, the state is Applying, so CanExecute must report false here.
            AutoPlantBA.Model.Bootstrapper.ExecutePackageBegin += (s, e) => canExecuteWhileApplying = Installation.InstallCommand.CanExecute(null);
            Installation.InstallCommand.Execute(null);

            Assert.Equal(LaunchAction.Uninstall, AutoPlantBA.Model.PlannedAction);
            Assert.Contains("AutopipeBA: Progress Message - Removing \"Plant Modeler\"", burn.LogLines);
            Assert.False(canExecuteWhileApplying);
            Assert.Equal(InstallationState.Applied, AutoPlantBA.ViewModel.State);
            Assert.True(Installation.CompleteEnabled);

            Setup.Start(Display.Full);
            AutoPlantBA.Model.Engine.Detect();
            Installation.InstallCommand.Execute(null);
            Assert.Equal(LaunchAction.Install, AutoPlantBA.Model.PlannedAction);
        }

        [Fact]
        public void ApplyNeedingRestartEndsInRestartAndOnlyRestartNowRestarts()
        {
            var burn = Setup.Start(Display.None);
            burn.RestartRequired = true;
            AutoPlantBA.Model.Engine.Detect();
            // ApplyComplete carries RestartRequired with a succeeding status, so OnApplyComplete
            // chooses Restart rather than Applied.
            Assert.Equal(InstallationState.Restart, AutoPlantBA.ViewModel.State);

            AutoPlantBA.ViewModel.State = InstallationState.RestartLater;
            AutoPlantBA.Model.Engine.Quit(AutoPlantBA.Model.Result);
            // OnShutdown answers Restart only in RestartNow, so RestartLater leaves Burn's default
            // answer.
            Assert.False(burn.ShutdownAnsweredRestart);

            AutoPlantBA.ViewModel.State = InstallationState.RestartNow;
            AutoPlantBA.Model.Engine.Quit(AutoPlantBA.Model.Result);
            Assert.True(burn.ShutdownAnsweredRestart);
            // The apply succeeded, so Model.Result is 0, and Quit records the code it is given.
            Assert.Equal(0, burn.ExitCode);
        }
    }
}
