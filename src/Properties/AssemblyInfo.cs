using System.Runtime.CompilerServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Bentley.Installer.AutoPlant.UX;

// Burn's managed host creates the class named here once BootstrapperCore.config has led it to
// this assembly.
[assembly: BootstrapperApplication(typeof(AutoPlantBA))]
[assembly: InternalsVisibleTo("AutoPlantBA.Tests")]
