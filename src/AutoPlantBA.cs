/*
 * Hosts the installer's user interface inside the bootstrapper engine. Run reads the bundle name,
 * creates the shared Model, Dispatcher and MainViewModel, and starts detection. For quiet or
 * embedded runs it sets engine variables from the registry and command line, and quits when
 * neither supported host version is found. Full-display runs take a named mutex so a second copy
 * exits, and passive or full runs show MainView unless the view model reports a failed state. Run
 * then blocks in the dispatcher loop until a window shuts it down, and quits the engine with
 * Model.Result; the static members are the state the windows and view models share.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Diagnostics;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Bentley.Installer.AutoPlant.UX.Properties;

namespace Bentley.Installer.AutoPlant.UX
{
    class AutoPlantBA : BootstrapperApplication
    {
        #region Props
        /// <summary>
        /// Created once in Run. Plan and LaunchUrl reach the engine through it, so neither works
        /// before Run has set it.
        /// </summary>
        public static Model Model
        {
            get;
            private set;
        }

        /// <summary>
        /// The windows in these files assign themselves here when constructed, so it points at the
        /// latest of them; LaunchUrl changes this window's cursor.
        /// </summary>
        public static Window View
        {
            get;
            set;
        }

        public static MainViewModel ViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the dispatcher of the thread that runs Run. Its Run call drives the UI, and
        /// InvokeShutdown from a window's Closed handler ends it.
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get;            
            private set;
        }

        /// <summary>
        /// Stays empty until Run reads WixBundleName, so text fixed up before then has the token
        /// replaced by nothing.
        /// </summary>
        private static string BundleName = "";

        #endregion

        #region Methods

        public static string GetLocalizedString(string strId)
        {
            // Looks the resource up in Resources.Culture, then substitutes the bundle name.
            return GetFixedLocalizedString(Resources.ResourceManager.GetString(strId, Resources.Culture));
        }

        public static string GetFixedLocalizedString(string strValue)
        {
            // With a bundle name of "Setup X", for example, "Install [AUTOPLANT]" becomes "Install
            // Setup X".
            return strValue.Replace("[AUTOPLANT]", BundleName);
        }

        protected override void Run()
        {
            Engine.Log(LogLevel.Standard, "AutoPlantBA: Running the AutoPlant Bootstrapper Application.");

            // Stays null unless the display is Full, so the later Close calls do nothing in other
            // display modes.
            Mutex mutex = null;            

            Engine.Log(LogLevel.Standard, "AutoPlantBA: Initialize Model and ViewModel.");
            // Read before any localized text is built, since every message depends on the name.
            BundleName = Engine.StringVariables["WixBundleName"];
            Model = new Model(this);            
            // Captured on the thread that runs Run, which is the thread that later creates the
            // windows and calls Dispatcher.Run.
            Dispatcher = Dispatcher.CurrentDispatcher;
            ViewModel = new MainViewModel();            

            // Starts package detection; the engine reports its results through the bootstrapper's
            // events.
            Engine.Detect();

            // Unattended runs can't ask the user, so the host version, unit flags and optional
            // features are decided here from the registry and command line.
            if (Model.Command.Display == Display.None || Model.Command.Display == Display.Embedded)
            {
                try
                {
                    bool is2019 = false;
                    bool is2020 = false;

                    // The 64-bit view is opened so these keys are found even when this process
                    // runs as 32-bit.
                    using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        // The R23.1 key leads to the "2020" selection and the R23.0 key below to
                        // "2019".
                        using (var readkey20 = localKey.OpenSubKey(@"SOFTWARE\Autodesk\AutoCAD\R23.1\InstalledProducts"))
                        {
                            if (readkey20 != null)
                            {
                                // The key's default value holds the AutoCAD install folder; a
                                // version counts only if Acad.exe is present there, so a key
                                // without that value reads as "" and counts as not installed.
                                string sPath = readkey20.GetValue(null, "").ToString();
                                is2020 = File.Exists(Path.Combine(sPath, "Acad.exe"));
                            }
                        }

                        using (var readkey19 = localKey.OpenSubKey(@"SOFTWARE\Autodesk\AutoCAD\R23.0\InstalledProducts"))
                        {
                            if (readkey19 != null)
                            {
                                string sPath = readkey19.GetValue(null, "").ToString();
                                is2019 = File.Exists(Path.Combine(sPath, "Acad.exe"));
                            }
                        }
                    }

                    // When both versions are present, "2020" is the default and an
                    // AutocadSelect=value argument can replace it. With only 2019 no override is
                    // read. All three unit flags are set to 1 in either case.
                    if (is2020)
                    {
                        Model.Engine.StringVariables["AutocadSelect"] = "2020";
                        Model.Engine.NumericVariables["UseMetric"] = 1;
                        Model.Engine.NumericVariables["UseImperial"] = 1;
                        Model.Engine.NumericVariables["UseMMetric"] = 1;

                        if (is2019)
                        {
                            string sVersion = GetCmdLineVariable("AutocadSelect");
                            if (!string.IsNullOrEmpty(sVersion))
                            {
                                Model.Engine.StringVariables["AutocadSelect"] = sVersion;
                            }
                        }
                    }
                    else if (is2019)
                    {
                        Model.Engine.StringVariables["AutocadSelect"] = "2019";
                        Model.Engine.NumericVariables["UseMetric"] = 1;
                        Model.Engine.NumericVariables["UseImperial"] = 1;
                        Model.Engine.NumericVariables["UseMMetric"] = 1;
                    }
                    else
                    {
                        // Quiet and embedded runs are unattended, so the message goes to the log
                        // alone; with no supported AutoCAD the setup quits with code 0 and skips
                        // the message loop.
                        Engine.Log(LogLevel.Standard, "AutoPlantBA: AutoCAD 2019/2020 not found.");
                        Engine.Quit(0);
                        return;
                    }

                    // An InstallFolder=path argument overrides the folder, and a trailing
                    // backslash is added, so D:\Apps becomes D:\Apps\.
                    string sInstallFolder = GetCmdLineVariable("InstallFolder");
                    if (!string.IsNullOrEmpty(sInstallFolder))
                    {
                        if (!sInstallFolder.EndsWith(@"\"))
                            sInstallFolder = sInstallFolder + @"\";

                        Model.Engine.StringVariables["InstallFolder"] = sInstallFolder;
                    }

                    string sInstallAPiMB = GetCmdLineVariable("InstallAPiMB");
                    // Only an explicit "0" turns the feature off; a missing argument or any other
                    // value sets it to 1.
                    if ("0" == sInstallAPiMB)
                    {
                        Model.Engine.NumericVariables["InstallAPiMB"] = 0;
                    }
                    else
                    {
                        Model.Engine.NumericVariables["InstallAPiMB"] = 1;
                    }

                    // Follows the same rule as InstallAPiMB: only "0" disables it.
                    string sInstallModeler = GetCmdLineVariable("InstallModeler");
                    if ("0" == sInstallModeler)
                    {
                        Model.Engine.NumericVariables["InstallModeler"] = 0;
                    }
                    else
                    {
                        Model.Engine.NumericVariables["InstallModeler"] = 1;
                    }
                }
                catch (Exception e)
                {
                    // Any failure in the checks above is logged, as no one watches these runs, and
                    // setup continues with whatever variables were already set.
                    Engine.Log(LogLevel.Error, "AutoPlantBA: " + e.Message);
                }
            }

            // Only an interactive full run guards against a second copy; the other modes skip the
            // mutex.
            if (Command.Display == Display.Full)
            {
                bool result;

                // The out result is true only if this process created the named mutex. False means
                // another running setup already holds it, so this one shows a message and quits
                // with 0.
                mutex = new Mutex(true, @"AutoPlant Setup {CF4B5FD6-CB5B-4E43-9110-C5A84ADA2372}", out result);
                if (!result)
                {
                    MessageBox.Show(GetFixedLocalizedString(Resources.STR_INSTALLER_RUNNING_MESSAGE), GetFixedLocalizedString(Resources.STR_SETUP_WINDOW_TITLE), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    Engine.Log(LogLevel.Standard, "AutoPlantBA: Installer already running.");
                    Engine.Quit(0);
                    return;
                }
            }

            // Embedded and quiet runs create no window and go straight to the message loop.
            if (Model.Command.Display == Display.Passive || Model.Command.Display == Display.Full)
            {
                Engine.Log(LogLevel.Standard, "AutoPlantBA: Creating application UI");
                View = new MainView();
                // A Failed state here is treated as an existing installation. The message says
                // whether the same version or another one is installed. Then the loop, the mutex
                // and the engine are shut down without showing the window.
                if (ViewModel.State == InstallationState.Failed)
                {
                    if (ViewModel.InstallationViewModel.InstalledVersion == Engine.StringVariables["WixBundleVersion"])
                    {
                        MessageBox.Show(Engine.StringVariables["WixBundleName"]
                                                + " Version: " + ViewModel.InstallationViewModel.InstalledVersion
                                                + GetFixedLocalizedString(Resources.STR_ALREADY_INSTALLED_SAMEVERSION), BundleName);
                    }
                    else
                    {
                        MessageBox.Show(Engine.StringVariables["WixBundleName"]
                                                + GetFixedLocalizedString(Resources.STR_ALREADY_INSTALLED), BundleName);
                    }

                    Dispatcher.InvokeShutdown();
                    mutex?.Close();
                    Model.Engine.Quit(0);  // Quit the program. It would be better to shut down using 
                                            // the App.xaml context properties so other WPF assets are closed appropriately.
                    return;
                }

                View.WindowStartupLocation = WindowStartupLocation.CenterScreen; // Center the window
                View.Show(); // Show the application window
            }
            
            // Run the message queue.
            Dispatcher.Run();

            // Reached once a window's Closed handler shuts the dispatcher down; releasing the
            // mutex lets another setup start.
            if (mutex != null)
            {
                mutex.Close();
                mutex = null;
            }

            // Model.Result becomes the bundle's exit code.
            Engine.Quit(Model.Result);
        }

        /// <summary>
        /// Returns the text after the first '=' of the first argument that starts with sVarName, as
        /// a case-sensitive prefix. For example, InstallModeler=0 gives "0". It returns "" when no
        /// argument matches.
        /// </summary>
        private string GetCmdLineVariable(string sVarName)
        {
            string sValue = "";
            // The first element is the program path; it is passed over unless it happens to start
            // with the name.
            var args = Environment.GetCommandLineArgs();
            if (args == null)
                return "";

            foreach (string arg in args)
            {
                if (arg.StartsWith(sVarName))
                {
                    // A leading '=' (iPos 0) or no '=' at all (-1) skips this argument, and the
                    // search goes on.
                    var iPos = arg.IndexOf('=');
                    if (iPos > 0)
                    {
                        sValue = arg.Substring(iPos + 1);
                        break;
                    }
                }
            }
            return sValue;            
        }

        /// <summary>
        /// The action is stored on the Model before the engine is asked, so it stays readable from
        /// Model.PlannedAction.
        /// </summary>
        public static void Plan(LaunchAction action)
        {
            Model.PlannedAction = action;
            Model.Engine.Plan(Model.PlannedAction); // Ask the elevated engine to plan the changes
        }

        /// <summary>
        /// Opens the URI with the shell's default handler and shows a wait cursor on the current
        /// window meanwhile. View must be set, and the finally block restores the cursor even when
        /// Start throws.
        /// </summary>
        public static void LaunchUrl(string uri)
        {
            Model.Engine.Log(LogLevel.Standard, "AutoPlantBA: LaunchUrl - Opening " + uri);
            Cursor originalCursor = View.Cursor;
            View.Cursor = Cursors.Wait;
            try
            {
                // Use the OS shell to open the requested URI

                using (Process p = new Process())
                {
                    p.StartInfo.FileName = uri;
                    // Shell execution lets a link or document open in its registered application
                    // instead of being run as a program.
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.Verb = "open";
                    p.Start();
                }
            }
            finally
            {
                View.Cursor = originalCursor;
            }
        }

        #endregion

    }    
}
