/*
 * Builds a BurnStandIn seeded with the bundle name and package ids, loads the bootstrapper
 * application through it, then fills AutoPlantBA's static Model, BundleName and ViewModel so a
 * test starts from a freshly wired state.
 */
using System;
using System.Reflection;
using Bentley.Installer.AutoPlant.UX.Stubs;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bentley.Installer.AutoPlant.UX.Tests
{
    /// <summary>
    /// Joins the classes as Run does: Burn loads the application, then Model, the bundle name and
    /// the view models are set.
    /// </summary>
    internal static class Setup
    {
        public const string BundleName = "AutoPlant Test";

        public static BurnStandIn Start(Display display, LaunchAction action = LaunchAction.Install, params string[] packageIds)
        {
            var burn = new BurnStandIn();
            burn.Variables["WixBundleName"] = BundleName;
            // With no ids given, only Modeler_PackageId is listed, so Start(display) alone yields
            // a one-package bundle.
            burn.PackageIds.AddRange(packageIds.Length > 0 ? packageIds : new[] { "Modeler_PackageId" });
            BootstrapperApplication ba = burn.Load(AppContext.BaseDirectory, display, action);
            typeof(AutoPlantBA).GetProperty("Model").SetValue(null, new Model(ba));
            // BundleName is read back through Model.Engine, so this must follow the Model
            // assignment; the field is non-public, hence reflection.
            typeof(AutoPlantBA).GetField("BundleName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, AutoPlantBA.Model.Engine.StringVariables["WixBundleName"]);
            AutoPlantBA.ViewModel = new MainViewModel();
            return burn;
        }
    }
}
