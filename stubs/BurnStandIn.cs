// STAND-IN for the Burn engine, the native Windows host program that loads a bootstrapper
// application and runs its bundle; it can't run here. It loads the application as Burn's managed
// host does, keeps the bundle's variables and calls the application back through detect, plan,
// apply and quit, synchronously on the caller's thread, for a bundle the caller describes.
namespace Bentley.Installer.AutoPlant.UX.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    public class BurnStandIn : IBootstrapperEngine
    {
        public const int E_NOTFOUND = unchecked((int)0x80070490);
        public const int E_MOREDATA = unchecked((int)0x800700EA);
        public const int E_USEREXIT = unchecked((int)0x80070642);

        private IBootstrapperApplication application;
        private List<KeyValuePair<string, ActionState>> plannedPackages = new List<KeyValuePair<string, ActionState>>();

        /// <summary>The bundle's variables, numeric (long) and string, in one store.</summary>
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();

        public List<string> LogLines { get; } = new List<string>();

        public List<KeyValuePair<int, int>> EmbeddedProgress { get; } = new List<KeyValuePair<int, int>>();

        // The bundle as the caller describes it.
        public List<string> PackageIds { get; } = new List<string>();

        public bool Installed { get; set; }

        /// <summary>Related bundles: relation type and version ("1.2.3.4").</summary>
        public List<KeyValuePair<RelationType, string>> RelatedBundles { get; } = new List<KeyValuePair<RelationType, string>>();

        public int ApplyStatus { get; set; }

        public bool RestartRequired { get; set; }

        // What the application did.
        public int? ExitCode { get; private set; }

        public bool ShutdownAnsweredRestart { get; private set; }

        /// <summary>
        /// Loads the assembly that the host element of directory/BootstrapperCore.config names,
        /// creates the class its BootstrapperApplication attribute names and hands it an Engine over
        /// this stand-in and a Command, as the native host does through BootstrapperCore's internals.
        /// </summary>
        public BootstrapperApplication Load(string directory, Display display, LaunchAction action)
        {
            XDocument config = XDocument.Load(Path.Combine(directory, "BootstrapperCore.config"));
            string assemblyName = config.Root.Element("wix.bootstrapper").Element("host").Attribute("assemblyName").Value;
            Assembly assembly = Assembly.Load(new AssemblyName(assemblyName));
            Type type = assembly.GetCustomAttribute<BootstrapperApplicationAttribute>().BootstrapperApplicationType;
            var ba = (BootstrapperApplication)Activator.CreateInstance(type, true);

            object command = new Command();
            SetField(command, "action", action);
            SetField(command, "display", display);
            SetField(command, "wzCommandLine", "");
            typeof(BootstrapperApplication).GetProperty("Command").SetValue(ba, command);
            typeof(BootstrapperApplication).GetProperty("Engine").SetValue(ba, Activator.CreateInstance(
                typeof(Engine), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { this }, null));
            this.application = ba;
            return ba;
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Calls the application back. An exception is logged as a failed callback and the
        /// sequence goes on, as Burn sees a managed exception across COM. False means Cancel.
        /// </summary>
        private bool Call(string name, Func<Result> callback)
        {
            try
            {
                return Result.Cancel != callback();
            }
            catch (Exception e)
            {
                this.LogLines.Add("Callback " + name + " failed: " + e.GetType().Name + ": " + e.Message);
                return true;
            }
        }

        private void Call(string name, Action callback)
        {
            this.Call(name, () => { callback(); return Result.Ok; });
        }

        /// <summary>
        /// Every package gets one state taken from Installed, and every related bundle is reported
        /// with a fixed id and an empty tag. Real Burn detects each package and reports each
        /// related bundle's own id.
        /// </summary>
        public void Detect(IntPtr hwndParent)
        {
            int status = 0;
            var ba = this.application;
            if (!this.Call("DetectBegin", () => ba.OnDetectBegin(this.Installed, this.PackageIds.Count))
                || !this.RelatedBundles.All(b => this.Call("DetectRelatedBundle", () => ba.OnDetectRelatedBundle(
                    "{related}", b.Key, "", true, VersionToLong(b.Value), RelatedOperation.None)))
                || !this.PackageIds.All(id => this.Call("DetectPackageBegin", () => ba.OnDetectPackageBegin(id))))
            {
                status = E_USEREXIT;
            }
            else
            {
                PackageState state = this.Installed ? PackageState.Present : PackageState.Absent;
                this.PackageIds.ForEach(id => this.Call("DetectPackageComplete", () => ba.OnDetectPackageComplete(id, 0, state)));
            }

            this.Call("DetectComplete", () => ba.OnDetectComplete(status));
        }

        private static long VersionToLong(string text)
        {
            Version v = Version.Parse(text);
            return ((long)v.Major << 48) | ((long)v.Minor << 32) | ((long)v.Build << 16) | (long)v.Revision;
        }

        public void Plan(LaunchAction action)
        {
            int status = 0;
            var ba = this.application;
            this.plannedPackages.Clear();
            if (!this.Call("PlanBegin", () => ba.OnPlanBegin(this.PackageIds.Count)))
            {
                status = E_USEREXIT;
            }
            else
            {
                foreach (string id in this.PackageIds)
                {
                    RequestState request = LaunchAction.Uninstall == action ? RequestState.Absent : RequestState.Present;
                    if (!this.Call("PlanPackageBegin", () => ba.OnPlanPackageBegin(id, ref request)))
                    {
                        status = E_USEREXIT;
                        break;
                    }

                    ActionState execute = RequestState.Present == request ? ActionState.Install
                        : RequestState.Absent == request ? ActionState.Uninstall : ActionState.None;
                    this.plannedPackages.Add(new KeyValuePair<string, ActionState>(id, execute));
                    // The current state is always reported as Absent, whatever Installed says;
                    // Burn reports each package's detected state.
                    this.Call("PlanPackageComplete", () => ba.OnPlanPackageComplete(id, 0, PackageState.Absent, request, execute, ActionState.None));
                }
            }

            this.Call("PlanComplete", () => ba.OnPlanComplete(status));
        }

        /// <summary>
        /// Caches, then executes every planned package that has something to do. The apply ends
        /// with ApplyStatus, or with user exit once a callback answers Cancel.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            var ba = this.application;
            var packages = this.plannedPackages.Where(p => ActionState.None != p.Value).Select(p => p.Key).ToList();
            int status = this.ApplyStatus;
            ApplyRestart restart = this.RestartRequired ? ApplyRestart.RestartRequired : ApplyRestart.None;
            bool go = this.Call("ApplyBegin", () => ba.OnApplyBegin())
                && this.Call("CacheBegin", () => ba.OnCacheBegin());
            for (int i = 0; go && i < packages.Count; i++)
            {
                int percent = (i + 1) * 100 / packages.Count;
                go = this.Call("CacheAcquireProgress", () => ba.OnCacheAcquireProgress(packages[i], packages[i], 100, 100, percent));
            }

            if (go)
            {
                this.Call("CacheComplete", () => ba.OnCacheComplete(0));
                go = this.Call("ExecuteBegin", () => ba.OnExecuteBegin(packages.Count));
            }

            for (int i = 0; go && i < packages.Count; i++)
            {
                string id = packages[i];
                int percent = (i + 1) * 100 / packages.Count;
                // Each package gets the same fixed MSI message and one progress step. Every
                // package completes with ApplyStatus even after a failure, and no rollback
                // happens.
                go = this.Call("ExecutePackageBegin", () => ba.OnExecutePackageBegin(id, true))
                    && this.Call("ExecuteMsiMessage", () => ba.OnExecuteMsiMessage(id, InstallMessage.ActionData, 0, "Action 12:00:00: InstallFiles. Copying new files", 0, new string[0], 0))
                    && this.Call("ExecuteProgress", () => ba.OnExecuteProgress(id, 100, percent))
                    && this.Call("ExecutePackageComplete", () => ba.OnExecutePackageComplete(id, this.ApplyStatus, restart, 0));
            }

            if (go)
            {
                this.Call("ExecuteComplete", () => ba.OnExecuteComplete(status));
            }
            else
            {
                status = E_USEREXIT;
                restart = ApplyRestart.None;
            }

            this.Call("ApplyComplete", () => ba.OnApplyComplete(status, restart));
        }

        public void Quit(int dwExitCode)
        {
            this.ExitCode = dwExitCode;
            this.ShutdownAnsweredRestart = false;
            this.Call("Shutdown", () => this.ShutdownAnsweredRestart = Result.Restart == this.application.OnShutdown());
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            pllValue = 0;
            if (!this.Variables.TryGetValue(wzVariable, out object value))
            {
                return E_NOTFOUND;
            }

            pllValue = Convert.ToInt64(value);
            return 0;
        }

        /// <summary>
        /// Writes the UTF-16 text and a NUL when the buffer holds them, else answers E_MOREDATA
        /// with the length needed.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            if (!this.Variables.TryGetValue(wzVariable, out object value))
            {
                return E_NOTFOUND;
            }

            string text = Convert.ToString(value) ?? "";
            if (IntPtr.Zero == wzValue || pcchValue <= text.Length)
            {
                pcchValue = text.Length;
                return E_MOREDATA;
            }

            Marshal.Copy((text + "\0").ToCharArray(), 0, wzValue, text.Length + 1);
            pcchValue = text.Length;
            return 0;
        }

        /// <summary>Replaces each [Name] by the variable's value; an unknown name gives "".</summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            // Only plain [Name] is replaced here. Burn's formatter also handles escapes such as
            // [\[] and other bracket forms.
            string text = Regex.Replace(wzIn, @"\[([^\[\]]+)\]",
                m => this.Variables.TryGetValue(m.Groups[1].Value, out object value) ? Convert.ToString(value) : "");
            if (pcchOut <= text.Length)
            {
                pcchOut = text.Length;
                return E_MOREDATA;
            }

            wzOut.Clear().Append(text);
            pcchOut = text.Length;
            return 0;
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            this.Variables[wzVariable] = llValue;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            this.Variables[wzVariable] = Marshal.PtrToStringUni(wzValue);
        }

        /// <summary>
        /// The level is ignored and every message is kept, whereas Burn drops messages above its
        /// configured log level.
        /// </summary>
        public void Log(LogLevel level, string wzMessage)
        {
            this.LogLines.Add(wzMessage);
        }

        /// <summary>
        /// The answer is always 0, meaning go on; real Burn forwards the progress to the parent
        /// bundle and returns the parent's answer.
        /// </summary>
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult)
        {
            this.EmbeddedProgress.Add(new KeyValuePair<int, int>(dwProgressPercentage, dwOverallProgressPercentage));
            pnResult = 0;
        }

        /// <summary>
        /// Empty here; real Burn closes the splash screen.
        /// </summary>
        public void CloseSplashScreen()
        {
        }

        // Nothing in the application calls the members below.
        public void GetPackageCount(out int pcPackages) { throw new NotImplementedException(); }

        public int GetVariableVersion(string wzVariable, out long pqwValue) { throw new NotImplementedException(); }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotImplementedException(); }

        public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotImplementedException(); }

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { throw new NotImplementedException(); }

        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotImplementedException(); }

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { throw new NotImplementedException(); }

        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { throw new NotImplementedException(); }

        public void SetVariableVersion(string wzVariable, long qwValue) { throw new NotImplementedException(); }

        public int Elevate(IntPtr hwndParent) { throw new NotImplementedException(); }

        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { throw new NotImplementedException(); }
    }
}
