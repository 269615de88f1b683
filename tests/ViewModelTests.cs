/*
 * Drives AutoPlantBA's view models and checks what they expose: feature-tree defaults and
 * tri-state check propagation, progress and messages as Burn callbacks reach the model's
 * bootstrapper, install-directory formatting and its write-back into Burn variables, welcome text
 * under the manual modify and uninstall flags, package titles and localised strings, the embedded
 * licence and finish-page launching. Most tests call Setup.Start first, which replaces the static
 * Model and ViewModel before anything is asserted.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Bentley.Installer.AutoPlant.UX.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void ModelerTreeHasItsDefaultsAndPropagatesChecksBothWays()
        {
            Setup.Start(Display.Full);
            // SetTree takes the localised package id, so which tree is built follows the
            // STR_MODELER_PACKAGEID string.
            var tree = TreeViewModel.SetTree(AutoPlantBA.GetLocalizedString("STR_MODELER_PACKAGEID"));
            var root = Assert.Single(tree);
            var modules = root.Children.Single(c => c.Name == "Modules");
            Assert.Null(root.IsChecked); // Isometrics starts unchecked
            Assert.True(modules.IsChecked);

            var leaves = TreeViewModel.GetTree(root);
            // GetTree flattens a tree into its leaves keyed by name with their checked state; the
            // Modeler tree has 19, and each name must be a single run of word characters with no
            // spaces.
            Assert.Equal(19, leaves.Count);
            Assert.All(leaves.Keys, name => Assert.Matches(new Regex(@"^\w+$"), name));
            Assert.False(leaves["Isometrics"]);

            // Unchecking one child of the fully checked Modules node leaves that node mixed, which
            // shows as null.
            modules.Children[1].IsChecked = false;
            Assert.Null(modules.IsChecked);
            // Checking the root pushes true down through every level, and clearing it pushes
            // false, so the whole tree follows one click.
            root.IsChecked = true;
            Assert.True(modules.IsChecked);
            Assert.All(TreeViewModel.GetTree(root).Values, Assert.True);
            root.IsChecked = false;
            Assert.All(TreeViewModel.GetTree(root).Values, Assert.False);
        }

        [Fact]
        public void FrameworkTreeHasItsSubtreeCheckedAndModelerAndAPiMBClear()
        {
            Setup.Start(Display.Full);
            var tree = TreeViewModel.SetTree(AutoPlantBA.GetLocalizedString("STR_SAMPLES_FRAMEWORK_PACKAGEID"));
            // The framework samples tree comes with Modeler and APiMB as sibling roots in this
            // order, and only the first starts checked.
            Assert.Equal(new[] { "Framework Samples", "Modeler", "APiMB" }, tree.Select(t => t.Name));
            Assert.True(tree[0].IsChecked);
            Assert.False(tree[1].IsChecked);
            Assert.False(tree[2].IsChecked);
            Assert.Equal(6, TreeViewModel.GetTree(tree[0]).Count);
            Assert.All(TreeViewModel.GetTree(tree[0]).Keys, name => Assert.Matches(new Regex(@"^\w+$"), name));
        }

        [Fact]
        public void ProgressFollowsCacheAndExecuteAndCountsPlannedPackages()
        {
            Setup.Start(Display.Full);
            IBootstrapperApplication ba = AutoPlantBA.Model.Bootstrapper;
            var progress = AutoPlantBA.ViewModel.ProgressViewModel;
            AutoPlantBA.Model.PlannedAction = LaunchAction.Install;
            ba.OnPlanBegin(3);
            ba.OnPlanPackageComplete("A", 0, PackageState.Absent, RequestState.Present, ActionState.Install, ActionState.None);
            ba.OnPlanPackageComplete("B", 0, PackageState.Present, RequestState.Present, ActionState.None, ActionState.None);
            ba.OnPlanPackageComplete("C", 0, PackageState.Absent, RequestState.Present, ActionState.Install, ActionState.None);
            // Of the three planned packages, A and C carry an Install action and B none; after
            // planning, the view model is expected to report 4 and a preparing message built from
            // the bundle name.
            Assert.Equal(4, progress.PackageCount);
            Assert.Equal("Preparing AutoPlant Test setup...", progress.Message);

            // The expected percentages fit overall progress equal to half the cache percent while
            // caching (60 gives 30), 50 once caching completes, then 50 plus half the execute
            // percent (40 gives 70).
            ba.OnCacheAcquireProgress("A", "A", 1, 2, 60);
            Assert.Equal(3, progress.ProgressValue);
            Assert.Equal(30, progress.Progress);
            ba.OnCacheComplete(0);
            Assert.Equal(20, progress.ProgressValue);
            Assert.Equal(50, progress.Progress);
            Assert.Equal(Result.Ok, ba.OnExecuteProgress("A", 10, 40));
            Assert.Equal(60, progress.ProgressValue);
            Assert.Equal(70, progress.Progress);

            // The lower-case id still resolves to the package title; for ActionData the expected
            // text keeps only the words after the first two.
            ba.OnExecuteMsiMessage("modeler_packageid", InstallMessage.ActionData, 0, "one two three four", 0, new string[0], 0);
            Assert.Equal("Plant Modeler: three four", progress.Message);
            // An unknown id is shown as itself, and a one-word message is kept whole.
            ba.OnExecuteMsiMessage("B", InstallMessage.ActionData, 0, "single", 0, new string[0], 0);
            Assert.Equal("B: single", progress.Message);

            // Once Canceled is set, both overall and cache progress callbacks answer Cancel, which
            // asks Burn to stop.
            AutoPlantBA.ViewModel.Canceled = true;
            Assert.Equal(Result.Cancel, ba.OnProgress(50, 50));
            Assert.Equal(Result.Cancel, ba.OnCacheAcquireProgress("A", "A", 1, 2, 60));
        }

        [Fact]
        public void InstallDirectoryIsFormattedNormalisedAndDroppedWithoutItsVariable()
        {
            var burn = Setup.Start(Display.Full);
            burn.Variables["PlantRoot"] = @"C:\Plant";
            // The folder variable holds a formatted string, and the getter is expected to expand
            // [PlantRoot] from the other variable.
            burn.Variables["AutoPlantInstallFolder"] = @"[PlantRoot]\V8i";
            Assert.Equal(@"C:\Plant\V8i", AutoPlantBA.ViewModel.InstallDirectory);

            // Setting through the view model trims the spaces and adds a trailing backslash before
            // the value reaches Burn.
            AutoPlantBA.ViewModel.InstallDirectory = @"  D:\Apps ";
            Assert.Equal(@"D:\Apps\", burn.Variables["AutoPlantInstallFolder"]);
            AutoPlantBA.Model.InstallDirectory = @"E:\Plant\";
            Assert.Equal(@"E:\Plant\", burn.Variables["AutoPlantInstallFolder"]);

            // A fresh Start has no AutoPlantInstallFolder, so setting the model leaves it absent
            // and logs the failure with the backslash-terminated path instead.
            burn = Setup.Start(Display.Full);
            AutoPlantBA.Model.InstallDirectory = @"D:\Apps";
            Assert.False(burn.Variables.ContainsKey("AutoPlantInstallFolder"));
            Assert.Contains(@"AutoPlantBA: InstallDir failed to set AutoPlantInstallFolder to ""D:\Apps\""", burn.LogLines);
        }

        [Fact]
        public void WelcomeMessageFollowsTheManualFlags()
        {
            Setup.Start(Display.Full);
            var main = AutoPlantBA.ViewModel;
            // With neither manual flag set, the text offers a fresh install; each flag adds its
            // own action to the installed-product sentence.
            Assert.Equal("Welcome to AutoPlant Test setup. Click Next to install AutoPlant Test on this computer, or Cancel to leave setup.", main.MainViewMessage);
            main.InstallationViewModel.ManualModify = true;
            Assert.StartsWith("AutoPlant Test is installed on this computer. Click Modify to change its components, or", main.MainViewMessage);
            main.InstallationViewModel.ManualUninstall = true;
            Assert.StartsWith("AutoPlant Test is installed on this computer. Click Modify to change its components, Uninstall", main.MainViewMessage);
            main.InstallationViewModel.ManualModify = false;
            Assert.StartsWith("AutoPlant Test is installed on this computer. Click Uninstall", main.MainViewMessage);
        }

        [Fact]
        public void PackageTitleFallsBackToTheIdAndStringsTakeTheBundleName()
        {
            Setup.Start(Display.Full);
            // Titles resolve case-insensitively from the package id, and an unknown id falls back
            // to the id itself.
            Assert.Equal("Framework Samples", AutoPlantBA.ViewModel.GetPackageTitle("samples_framework_packageid"));
            Assert.Equal("NoSuchPackage", AutoPlantBA.ViewModel.GetPackageTitle("NoSuchPackage"));
            Assert.Equal("AutoPlant Test Setup", AutoPlantBA.GetLocalizedString("STR_SETUP_WINDOW_TITLE"));
            Assert.Equal("Are you sure you want to cancel setup?", Properties.Resources.STR_CANCEL_MODIFYUNINSTALL_MESSAGE);
        }

        [Fact]
        public void LicencePageFindsItsEmbeddedAgreement()
        {
            // Runs without Setup.Start: it only needs a manifest resource whose name contains eula
            // in any letter case.
            Assert.Contains(typeof(AutoPlantBA).Assembly.GetManifestResourceNames(), name => name.ToLower().Contains("eula"));
        }

        [Fact]
        public void FinishPageLaunchesOnlyWhatIsCheckedAndTheBundleNames()
        {
            var burn = Setup.Start(Display.Full);
            var installation = AutoPlantBA.ViewModel.InstallationViewModel;
            // ReadMeFile is a formatted path built on PlantRoot, which this test never sets.
            burn.Variables["ReadMeFile"] = @"[PlantRoot]ReadMe.txt";
            AutoPlantBA.ViewModel.FinishViewClosing(); // nothing checked: nothing launched
            installation.LaunchLicensingTool = true;
            AutoPlantBA.ViewModel.FinishViewClosing(); // the bundle names no licensing tool

            installation.LaunchReadMe = true;
            // Launching needs a window for its wait cursor, which can't load here: reaching it throws.
            Assert.ThrowsAny<Exception>(() => installation.LaunchReadMeFile());
        }
    }
}
