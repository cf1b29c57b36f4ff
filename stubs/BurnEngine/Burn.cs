// Stand-in for Burn, the native WiX v3 engine that hosts the BA; the real one lives only inside a
// bundle's exe on Windows. It keeps the bundle's variables, formats [Variable] strings, keeps its log,
// and answers Detect, Plan and Apply on its own engine thread by calling the BA back through
// IBootstrapperApplication, as Burn does. A test, or Program's arguments, lay out the bundle: its
// packages, a related bundle, and how each package's download and install end.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BurnEngine
{
    /// <summary>
    /// The engine a BA talks to through BootstrapperCore's Engine.
    /// </summary>
    public class Burn : IBootstrapperEngine
    {
        /// <summary>
        /// HRESULT_FROM_WIN32(ERROR_INSTALL_USEREXIT): what Apply ends with when the BA cancels.
        /// </summary>
        public const int UserExit = unchecked((int)0x80070642);
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int DISP_E_TYPEMISMATCH = unchecked((int)0x80020005);

        private readonly Dictionary<string, object> mVariables = new Dictionary<string, object>();
        private readonly List<string> mLog = new List<string>();
        private readonly BlockingCollection<Action> mMessages = new BlockingCollection<Action>();
        private readonly List<Tuple<BurnPackage, RequestState, ActionState>> mPlan = new List<Tuple<BurnPackage, RequestState, ActionState>>();
        private readonly Command mCommand;
        private readonly Thread mEngineThread;
        private IBootstrapperApplication mBA;
        private LaunchAction mPlannedAction;

        /// <summary>
        /// A bundle started with the given command; its packages are added to Packages. The command
        /// line is the bundle's own arguments, which the BA reads through Command.
        /// </summary>
        public Burn(string bundleName, Version bundleVersion, LaunchAction action, Display display, ResumeType resume, string commandLine = null)
        {
            // Burn fills the Command struct natively; its fields are private, so they are set here.
            object lCommand = new Command();
            foreach (KeyValuePair<string, object> lField in new Dictionary<string, object> { { "action", action }, { "display", display }, { "resume", resume }, { "wzCommandLine", commandLine } })
            {
                typeof(Command).GetField(lField.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lCommand, lField.Value);
            }
            this.mCommand = (Command)lCommand;
            this.mVariables["WixBundleName"] = bundleName;
            this.mVariables["WixBundleVersion"] = Engine.NormalizeVersion(bundleVersion);
            this.mVariables["WixBundleInstalled"] = 0L;
            this.Packages = new List<BurnPackage>();
            // Burn's engine thread: Detect, Plan, Apply and Quit are queued and run in order.
            this.mEngineThread = new Thread(() =>
            {
                foreach (Action lMessage in this.mMessages.GetConsumingEnumerable())
                {
                    try
                    {
                        lMessage();
                    }
                    catch (Exception lException)
                    {
                        // At Burn's COM boundary a BA exception becomes a failed call; it is logged.
                        this.Log(LogLevel.Error, "BA callback failed: " + lException);
                    }
                }
            }) { IsBackground = true, Name = "Burn" };
            this.mEngineThread.Start();
        }

        /// <summary>
        /// The bundle's chain, in order.
        /// </summary>
        public List<BurnPackage> Packages { get; private set; }

        /// <summary>
        /// The version of an installed related (upgrade) bundle, or null when there is none.
        /// </summary>
        public Version RelatedBundleVersion { get; set; }

        /// <summary>
        /// Every line logged so far.
        /// </summary>
        public string[] LogLines
        {
            get
            {
                lock (this.mLog)
                {
                    return this.mLog.ToArray();
                }
            }
        }

        /// <summary>
        /// The exit code the BA quit with, or null while it runs.
        /// </summary>
        public int? ExitCode { get; private set; }

        /// <summary>
        /// When set, each logged line is written there too.
        /// </summary>
        public TextWriter LogWriter { get; set; }

        /// <summary>
        /// Loads the BA as Burn's managed host does: creates the type named by the assembly's
        /// [BootstrapperApplication] attribute and gives it this engine and the Command. Burn then
        /// calls OnStartup, which runs Run() (WPF); tests create EngineViewModel themselves instead.
        /// </summary>
        public BootstrapperApplication Load(Assembly baAssembly)
        {
            BootstrapperApplicationAttribute lAttribute = (BootstrapperApplicationAttribute)baAssembly.GetCustomAttributes(typeof(BootstrapperApplicationAttribute), false)[0];
            BootstrapperApplication lBA = (BootstrapperApplication)Activator.CreateInstance(lAttribute.BootstrapperApplicationType);
            object lEngine = Activator.CreateInstance(typeof(Engine), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
            typeof(BootstrapperApplication).GetProperty("Engine").SetValue(lBA, lEngine, null);
            typeof(BootstrapperApplication).GetProperty("Command").SetValue(lBA, this.mCommand, null);
            this.mBA = lBA;
            return lBA;
        }

        /// <summary>
        /// Numbers and versions are given as text too; unknown names answer E_NOTFOUND.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            object lValue = this.Find(wzVariable);
            if (lValue == null)
            {
                return E_NOTFOUND;
            }
            string lText = Convert.ToString(lValue, CultureInfo.InvariantCulture) + "\0";
            // The caller's buffer holds pcchValue characters; when it is too small the size needed
            // is returned with E_MOREDATA and the caller asks again.
            if (wzValue == IntPtr.Zero || pcchValue < lText.Length)
            {
                pcchValue = lText.Length;
                return E_MOREDATA;
            }
            Marshal.Copy(lText.ToCharArray(), 0, wzValue, lText.Length);
            return 0;
        }

        /// <summary>
        /// Versions give their packed value, text is parsed.
        /// </summary>
        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            return this.GetNumber(wzVariable, false, out pllValue);
        }

        /// <summary>
        /// The version packed as BootstrapperCore's Engine.VersionToLong does.
        /// </summary>
        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            return this.GetNumber(wzVariable, true, out pqwValue);
        }

        /// <summary>
        /// Stores text; a null pointer removes the variable.
        /// </summary>
        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            this.Set(wzVariable, wzValue == IntPtr.Zero ? null : Marshal.PtrToStringUni(wzValue));
        }

        /// <summary>
        /// Stores a number.
        /// </summary>
        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            this.Set(wzVariable, llValue);
        }

        /// <summary>
        /// Stores a packed version.
        /// </summary>
        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            this.Set(wzVariable, Engine.LongToVersion(qwValue));
        }

        /// <summary>
        /// Replaces each [Name] by the variable's text (empty when unknown) and [\c] by c.
        /// </summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            if (string.IsNullOrEmpty(wzIn))
            {
                return E_INVALIDARG;
            }
            string lText = Regex.Replace(wzIn, @"\[(\\.|[^\[\]\\]+)\]",
                m => m.Value[1] == '\\' ? m.Value.Substring(2, 1) : Convert.ToString(this.Find(m.Groups[1].Value), CultureInfo.InvariantCulture));
            if (pcchOut <= lText.Length)
            {
                pcchOut = lText.Length;
                return E_MOREDATA;
            }
            wzOut.Append(lText);
            return 0;
        }

        /// <summary>
        /// Keeps the line for LogLines.
        /// </summary>
        public void Log(LogLevel level, string wzMessage)
        {
            string lLine = level + ": " + wzMessage;
            lock (this.mLog)
            {
                this.mLog.Add(lLine);
                if (this.LogWriter != null)
                {
                    this.LogWriter.WriteLine(lLine);
                }
            }
        }

        /// <summary>
        /// Reports the related bundle and every package's state, then DetectComplete.
        /// </summary>
        public void Detect(IntPtr hwndParent)
        {
            this.mMessages.Add(() =>
            {
                this.mBA.OnDetectBegin((long)this.Find("WixBundleInstalled") == 1, this.Packages.Count);
                if (this.RelatedBundleVersion != null)
                {
                    int lCompare = this.RelatedBundleVersion.CompareTo(this.Find("WixBundleVersion"));
                    this.mBA.OnDetectRelatedBundle(Guid.NewGuid().ToString("B"), RelationType.Upgrade, string.Empty, true, Engine.VersionToLong(Engine.NormalizeVersion(this.RelatedBundleVersion)),
                        lCompare > 0 ? RelatedOperation.Downgrade : lCompare < 0 ? RelatedOperation.MajorUpgrade : RelatedOperation.None);
                }
                foreach (BurnPackage lPackage in this.Packages)
                {
                    this.mBA.OnDetectPackageBegin(lPackage.Id);
                    this.mBA.OnDetectPackageComplete(lPackage.Id, 0, lPackage.State);
                }
                this.mBA.OnDetectComplete(0);
            });
        }

        /// <summary>
        /// Requests each package's state for the action (the BA may change it) and plans what runs.
        /// </summary>
        public void Plan(LaunchAction action)
        {
            this.mMessages.Add(() =>
            {
                this.mPlannedAction = action;
                this.mPlan.Clear();
                this.mBA.OnPlanBegin(this.Packages.Count);
                foreach (BurnPackage lPackage in this.Packages)
                {
                    RequestState lRequest = action == LaunchAction.Uninstall ? RequestState.Absent : action == LaunchAction.Layout ? RequestState.Cache
                        : action == LaunchAction.Repair ? RequestState.Repair : RequestState.Present;
                    this.mBA.OnPlanPackageBegin(lPackage.Id, ref lRequest);
                    ActionState lExecute = lRequest == RequestState.Repair ? ActionState.Repair
                        : lRequest == RequestState.Absent && lPackage.State == PackageState.Present ? ActionState.Uninstall
                        : lRequest == RequestState.Present && lPackage.State != PackageState.Present ? ActionState.Install : ActionState.None;
                    this.mBA.OnPlanPackageComplete(lPackage.Id, 0, lPackage.State, lRequest, lExecute,
                        lExecute == ActionState.Install ? ActionState.Uninstall : lExecute == ActionState.Uninstall ? ActionState.Install : ActionState.None);
                    this.mPlan.Add(Tuple.Create(lPackage, lRequest, lExecute));
                }
                this.mBA.OnPlanComplete(0);
            });
        }

        /// <summary>
        /// Caches (downloading what is not local), executes the plan, then ApplyComplete. A failure
        /// or cancel leaves every package as it was, as Burn's rollback does.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            this.mMessages.Add(() =>
            {
                int lStatus = this.mBA.OnApplyBegin() == Result.Cancel ? UserExit : 0;
                foreach (var lStep in this.mPlan.Where(s => s.Item1.DownloadSource != null && s.Item2 != RequestState.Absent && s.Item2 != RequestState.None))
                {
                    lStatus = lStatus < 0 ? lStatus : this.Acquire(lStep.Item1);
                }
                if (lStatus >= 0)
                {
                    lStatus = this.Execute();
                }
                if (lStatus >= 0)
                {
                    foreach (var lStep in this.mPlan.Where(s => s.Item3 != ActionState.None))
                    {
                        lStep.Item1.State = lStep.Item3 == ActionState.Uninstall ? PackageState.Absent : PackageState.Present;
                    }
                    if (this.mPlannedAction != LaunchAction.Layout)
                    {
                        this.Set("WixBundleInstalled", this.mPlannedAction == LaunchAction.Uninstall ? 0L : 1L);
                    }
                }
                this.mBA.OnApplyComplete(lStatus, ApplyRestart.None);
            });
        }

        /// <summary>
        /// Ends the engine thread after what is queued; ExitCode holds the BA's result.
        /// </summary>
        public void Quit(int dwExitCode)
        {
            this.mMessages.Add(() =>
            {
                this.ExitCode = dwExitCode;
                this.mMessages.CompleteAdding();
            });
        }

        /// <summary>
        /// Waits until the BA has quit and the engine thread has ended; returns the exit code.
        /// </summary>
        public int WaitForQuit()
        {
            this.mEngineThread.Join();
            return this.ExitCode.Value;
        }

        /// <summary>
        /// There is no splash screen here to close.
        /// </summary>
        public void CloseSplashScreen()
        {
        }

        /// <summary>
        /// The number of packages in the chain.
        /// </summary>
        public void GetPackageCount(out int pcPackages)
        {
            pcPackages = this.Packages.Count;
        }

        /// <summary>Not used by the Selmevex BA.</summary>
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            throw new NotImplementedException();
        }

        /// <summary>Not used by the Selmevex BA.</summary>
        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            throw new NotImplementedException();
        }

        /// <summary>Not used by the Selmevex BA.</summary>
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>Not used by the Selmevex BA.</summary>
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult)
        {
            throw new NotImplementedException();
        }

        /// <summary>Not used by the Selmevex BA.</summary>
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash)
        {
            throw new NotImplementedException();
        }

        /// <summary>Not used by the Selmevex BA.</summary>
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
        {
            throw new NotImplementedException();
        }

        /// <summary>Not used by the Selmevex BA.</summary>
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword)
        {
            throw new NotImplementedException();
        }

        /// <summary>Not used by the Selmevex BA.</summary>
        public int Elevate(IntPtr hwndParent)
        {
            throw new NotImplementedException();
        }

        /// <summary>Not used by the Selmevex BA.</summary>
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout)
        {
            throw new NotImplementedException();
        }

        private object Find(string name)
        {
            lock (this.mVariables)
            {
                object lValue;
                this.mVariables.TryGetValue(name, out lValue);
                return lValue;
            }
        }

        private void Set(string name, object value)
        {
            lock (this.mVariables)
            {
                if (value == null)
                {
                    this.mVariables.Remove(name);
                }
                else
                {
                    this.mVariables[name] = value;
                }
            }
        }

        private int GetNumber(string name, bool asVersion, out long value)
        {
            object lValue = this.Find(name);
            long lNumber;
            Version lVersion;
            value = 0;
            if (lValue == null)
            {
                return E_NOTFOUND;
            }
            if (lValue is Version)
            {
                value = Engine.VersionToLong((Version)lValue);
            }
            else if (lValue is long)
            {
                value = (long)lValue;
            }
            else if (!asVersion && long.TryParse((string)lValue, out lNumber))
            {
                value = lNumber;
            }
            else if (asVersion && Version.TryParse(((string)lValue).TrimStart('v'), out lVersion))
            {
                value = Engine.VersionToLong(Engine.NormalizeVersion(lVersion));
            }
            else
            {
                return DISP_E_TYPEMISMATCH;
            }
            return 0;
        }

        // The payload is not beside the bundle: the BA is asked where to get it. Download fetches it
        // from DownloadSource; any other answer gives up (ERROR_INSTALL_USEREXIT). After a failed
        // download Burn recommends trying again, which asks the BA again.
        private int Acquire(BurnPackage package)
        {
            int lStatus;
            Result lAnswer;
            do
            {
                lStatus = UserExit;
                if (this.mBA.OnResolveSource(package.Id, package.Id, package.Id, package.DownloadSource) == Result.Download)
                {
                    this.mBA.OnCacheAcquireBegin(package.Id, package.Id, CacheOperation.Download, package.DownloadSource);
                    try
                    {
                        using (WebClient lClient = new WebClient())
                        {
                            lClient.DownloadFile(package.DownloadSource, Path.Combine(Path.GetTempPath(), package.Id));
                        }
                        lStatus = this.mBA.OnCacheAcquireProgress(package.Id, package.Id, 1, 1, 100) == Result.Cancel ? UserExit : 0;
                    }
                    catch (WebException lException)
                    {
                        lStatus = lException.HResult;
                    }
                }
                lAnswer = this.mBA.OnCacheAcquireComplete(package.Id, package.Id, lStatus, (int)(lStatus < 0 && lStatus != UserExit ? Result.Retry : Result.None));
            }
            while (lAnswer == Result.Retry);
            return lStatus;
        }

        // Runs each planned package in turn with its progress; the BA may cancel from any callback.
        private int Execute()
        {
            var lSteps = this.mPlan.Where(s => s.Item3 != ActionState.None).ToList();
            int lStatus = 0;
            this.mBA.OnExecuteBegin(lSteps.Count);
            for (int i = 0; i < lSteps.Count && lStatus >= 0; i++)
            {
                BurnPackage lPackage = lSteps[i].Item1;
                bool lCanceled = this.mBA.OnExecutePackageBegin(lPackage.Id, true) == Result.Cancel
                    || this.mBA.OnExecuteMsiMessage(lPackage.Id, InstallMessage.ActionStart, 0, "Action: InstallFiles", 0, new string[0], 0) == Result.Cancel
                    || this.mBA.OnExecuteProgress(lPackage.Id, 50, (2 * i + 1) * 50 / lSteps.Count) == Result.Cancel
                    || this.mBA.OnProgress(50, (2 * i + 1) * 50 / lSteps.Count) == Result.Cancel
                    || this.mBA.OnExecuteProgress(lPackage.Id, 100, (i + 1) * 100 / lSteps.Count) == Result.Cancel;
                lStatus = lCanceled ? UserExit : lPackage.ExitCode == 0 ? 0 : unchecked((int)0x80070000) | lPackage.ExitCode;
                if (lStatus < 0 && !lCanceled)
                {
                    this.mBA.OnError(ErrorType.WindowsInstaller, lPackage.Id, lPackage.ExitCode, lPackage.ErrorMessage, 0, 0, new string[0], 0);
                }
                this.mBA.OnExecutePackageComplete(lPackage.Id, lStatus, ApplyRestart.None, 0);
            }
            this.mBA.OnExecuteComplete(lStatus);
            return lStatus;
        }
    }
}
