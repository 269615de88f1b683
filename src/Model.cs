/*
 * Wraps the bootstrapper application, exposing its command and engine, and keeps the wizard's
 * result code and planned action. The install folder lives in an engine string variable when that
 * variable exists. Otherwise it is read from a network root value under the 32-bit registry view
 * of the local machine, and in that case it cannot be written.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bentley.Installer.AutoPlant.UX
{
    class Model
    {
        public Model(BootstrapperApplication bootstrapper)
        {
            // Result starts at zero until other code sets it.
            this.Result = 0;
            this.Bootstrapper = bootstrapper;
        }

        public BootstrapperApplication Bootstrapper { get; private set; }

        public Command Command
        {
            get { return this.Bootstrapper.Command; }
        }

        public Engine Engine
        {
            get { return this.Bootstrapper.Engine; }
        }

        public int Result { get; set; }

        public LaunchAction PlannedAction { get; set; }

        public string InstallDirectory
        {
            get
            {
                string networkRoot = "";
                if (this.Engine.StringVariables.Contains("AutoPlantInstallFolder"))
                {
                    // The stored value goes through the engine's FormatString, so variable
                    // references inside it are expanded before it is returned.
                    networkRoot = this.Engine.FormatString(this.Engine.StringVariables["AutoPlantInstallFolder"]);
                }
                else
                {
                    // Used only when the engine has no such variable; if the key or the value is
                    // missing, the getter returns an empty string.
                    using (RegistryKey networkLocation = Registry.LocalMachine.OpenSubKey("Software\\Wow6432Node\\Bentley\\Plant V8i"))
                    {
                        if (networkLocation != null)
                        {
                            Object networkLocationObject = networkLocation.GetValue("NetworkRoot");
                            if (networkLocationObject != null)
                            {
                                networkRoot = networkLocationObject.ToString();
                            }
                        }
                    }
                }

                return networkRoot;
            }
            set
            {
                // With the trim and the added trailing backslash, " C:\Plant " is stored as
                // "C:\Plant\". A null value throws here at Trim.
                value = value.Trim();
                if (!value.EndsWith("\\"))
                {
                    value += "\\";
                }

                AutoPlantBA.Model.Engine.Log(LogLevel.Verbose, "AutoPlantBA:InstallDir new value is \"" + value + "\"");
                if (this.Engine.StringVariables.Contains("AutoPlantInstallFolder"))
                {
                    this.Engine.StringVariables["AutoPlantInstallFolder"] = value;
                }
                else
                {
                    // Without the engine variable, the new value is only logged and then dropped,
                    // so the getter keeps returning the registry value.
                    AutoPlantBA.Model.Engine.Log(LogLevel.Verbose, "AutoPlantBA: InstallDir failed to set AutoPlantInstallFolder to \"" + value + "\"");
                }
            }
        }
    }
}
