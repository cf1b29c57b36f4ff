/*
 * Drives a WiX Burn bootstrapper user interface by subscribing to the engine's detect, plan,
 * apply, cache and progress events and turning them into bindable properties such as CurrentPage,
 * CurrentProgress, CurrentFeedbackMessage and the last error. The flow starts with
 * InitiateDetection, after which DetectComplete chooses the first page. ExecutePlan then validates
 * options on a pool thread and calls Plan, PlanComplete calls Apply, and ApplyComplete picks the
 * success or failure page. Installer settings live in Burn engine variables, which the typed
 * GetEngineVariableValue and SetEngineVariableValue helpers read and write. A product view model
 * chosen from the bundle name supplies blocking processes, critical packages and launch paths. The
 * Canceled flag, read under a lock on this instance by the progress and MSI message callbacks, is
 * how cancellation reaches the engine.
 */
using Selmevex.BootStrapper.Common;
using Selmevex.BootStrapper.Debugging;
using Selmevex.BootStrapper.Resources;
using Selmevex.Core.License;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;
using IO = System.IO;
using Microsoft.Web.Administration;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Each backed property raises PropertyChanged through the BasePropertyChanged base only when
    /// its value actually changes, so assigning an equal value sends no notification.
    /// </summary>
    public class EngineViewModel : BasePropertyChanged
    {
        /// <summary>
        /// Null means the folder has not yet been read from the engine; the getter fills it on
        /// first use.
        /// </summary>
        private string mRootInstallFolder = null;
        private bool mIsBusy = false;
        private string mLastErrorMessage = null;
        private int mLastErrorCode = 0;
        private PageEnum mCurrentPage;
        private LaunchAction mPlannedAction;
        private LaunchAction mLaunchAction;
        private string mMsiMessage = null;
        private int mCurrentProgress = 0;
        private string mCurrentFeedbackMessage = null;
        /// <summary>
        /// Guards ShowHelp so that repeated Help requests do nothing while a pool thread is still
        /// fetching or opening the help file.
        /// </summary>
        private bool mIsAttemptingToShowHelp = false;

        private BootstrapperApplication Bootstrapper { get; set; }
        /// <summary>
        /// Counts ResolveSource calls per package or container id. ApplyBegin clears it, so each
        /// apply starts with a fresh retry budget.
        /// </summary>
        private Dictionary<string, int> mDownloadAttempts = new Dictionary<string, int>();
        /// <summary>
        /// Maps package ids to display names for download and progress text. Ids missing from the
        /// map produce no feedback message.
        /// </summary>
        private Dictionary<string, string> mPackageIdMap = new Dictionary<string, string>();

        public Guid LegacyInstalledProductCode { get; private set; }
        public ProductViewModel Product { get; set; }
        /// <summary>
        /// Assigned in the constructor, so it refers to the most recently constructed instance.
        /// </summary>
        public static EngineViewModel Current { get; set; }

        /// <summary>
        /// Holds Major.Minor.Build of an already installed bundle, filled by
        /// Bootstrapper_DetectRelatedBundle or by DetectComplete. It stays null when neither of
        /// them sets it.
        /// </summary>
        public Version ExistingInstallVersion { get; set; }


        /// <summary>
        /// Set only by DetectPackageComplete when a critical package is present, and never cleared
        /// here. DetectComplete uses it to tell a first install from maintenance.
        /// </summary>
        public bool IsMainPackageInstalled { get; set; }
        public string InstallPrereqFailureMessage { get; set; }
        public bool Canceled { get; set; }
        public bool IsRebootRequired { get; set; }
        public bool IsPassiveMode { get; set; }
        public string[] CommandLineArgs { get; set; }
        public ResourcesViewModel Resources { get; private set; }

        /// <summary>
        /// Handlers are attached and the package map filled before anything else. SetupProduct
        /// needs Bootstrapper assigned because it reads WixBundleName through the engine. The
        /// detection handlers are attached later, in InitiateDetection.
        /// </summary>
        public EngineViewModel(BootstrapperApplication bootstrapper)
        {
            this.LegacyInstalledProductCode = Guid.Empty;
            this.Bootstrapper = bootstrapper;
            this.Bootstrapper.PlanComplete += this.PlanComplete;
            this.Bootstrapper.PlanPackageBegin += Bootstrapper_PlanPackageBegin;
            this.Bootstrapper.Error += this.Error;
            this.Bootstrapper.ApplyBegin += this.Bootstrapper_ApplyBegin;
            this.Bootstrapper.ApplyComplete += this.Bootstrapper_ApplyComplete;
            this.Bootstrapper.ExecuteMsiMessage += this.Bootstrapper_ExecuteMsiMessage;
            this.Bootstrapper.CacheAcquireBegin += this.Bootstrapper_CacheAcquireBegin;
            this.Bootstrapper.CacheAcquireProgress += this.Bootstrapper_CacheAcquireProgress;
            this.Bootstrapper.ExecuteProgress += this.Bootstrapper_ExecuteProgress;
            this.Bootstrapper.Progress += this.Bootstrapper_Progress;
            this.Bootstrapper.ResolveSource += this.Bootstrapper_ResolveSource;
            this.InitPackageMap();

            // Logger is built only for what its constructor does with the bootstrapper; the
            // instance is not kept.
            new Logger(this.Bootstrapper);
            this.LaunchAction = this.Bootstrapper.Command.Action;
            this.Resources = new ResourcesViewModel();
            this.IsPassiveMode = (Bootstrapper.Command.Display == Display.Passive);


            // The bundle name decides which product view model supplies the product-specific
            // rules.
            this.SetupProduct(GetEngineVariableValue<string>("WixBundleName"));
            Current = this;
            this.CommandLineArgs = this.Bootstrapper.Command.GetCommandLineArgs();


        }

        /// <summary>
        /// Turns off any package whose id ends in x64 on a 32-bit OS, so only what can run gets
        /// planned. For example, VSCRTPrereqsPackageIdx64 gets RequestState.None there.
        /// </summary>
        void Bootstrapper_PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            if (!Environment.Is64BitOperatingSystem && e.PackageId.EndsWith("x64"))
            {
                e.State = RequestState.None;
            }
        }

        private void Bootstrapper_CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
            string packageName = string.Empty;
            // On a miss, TryGetValue leaves packageName null. The empty check below treats that
            // like an unknown id and keeps the previous message.
            mPackageIdMap.TryGetValue(e.PackageOrContainerId, out packageName);
            if (!string.IsNullOrEmpty(packageName))
            {
                this.CurrentFeedbackMessage = "Downloading " + packageName;
            }
        }

        private void Bootstrapper_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            // Resets the per-package retry counts used by Bootstrapper_ResolveSource at the start
            // of every apply.
            this.mDownloadAttempts.Clear();
        }
        /// <summary>
        /// Limits downloads to three attempts per package or container. The first call finds 0
        /// prior attempts and returns Download, and the fourth finds 3 and returns Ok instead. A
        /// blank DownloadSource returns Ok on the first call.
        /// </summary>
        private void Bootstrapper_ResolveSource(Object sender, ResolveSourceEventArgs e)
        {
            int attemptsSoFar = 0;
            this.mDownloadAttempts.TryGetValue(e.PackageOrContainerId, out attemptsSoFar);
            this.mDownloadAttempts[e.PackageOrContainerId] = attemptsSoFar + 1;

            e.Result = (attemptsSoFar < 3 && !string.IsNullOrEmpty(e.DownloadSource)) ? Result.Download : Result.Ok;
        }
        /// <summary>
        /// Shares the lock on this instance with the progress and MSI message callbacks that read
        /// Canceled. ExecutePlan, CheckForProcessesBlockingInstall and the credential setters call
        /// it to clear stale error state.
        /// </summary>
        public void ResetErrors()
        {
            lock (this)
            {
                this.LastErrorCode = 0;
                this.LastErrorMessage = null;
                this.Canceled = false;
            }
        }

        public string RootInstallFolder
        {
            get
            {
                // This is computed once, on first read, by expanding the Burn variable's formatted
                // string. Later changes to SelmevexInstallFolder in the engine are not seen unless
                // the setter is used.
                if (this.mRootInstallFolder == null)
                {
                    this.mRootInstallFolder = Bootstrapper.Engine.FormatString(this.GetEngineVariableValue<string>("SelmevexInstallFolder"));
                }

                return this.mRootInstallFolder;
            }
            set
            {
                if (value != this.mRootInstallFolder)
                {
                    this.mRootInstallFolder = value;
                    this.RaisePropertyChanged("RootInstallFolder");
                    // Also moves the product's installation directory, so Product must be non-null
                    // whenever this setter runs.
                    this.Product.ChangeInstallationDirectory(this.mRootInstallFolder);
                }
            }
        }
        /// <summary>
        /// Stored in the engine as the string "true" or "false". Any other value, or a missing
        /// variable read as null, counts as false.
        /// </summary>
        public bool SetCoreDaemonUser
        {
            get
            {
                return this.GetEngineVariableValue<string>("SetCoreDaemonUser") == "true";
            }
            set
            {
                this.SetEngineVariableValue("SetCoreDaemonUser", value ? "true" : "false");
                this.RaisePropertyChanged("SetCoreDaemonUser");
            }
        }
        public string SelmevexCoreDaemonUser
        {
            get
            {
                return this.GetEngineVariableValue<string>("SelmevexCoreDaemonUser");
            }
            set
            {
                this.SetEngineVariableValue("SelmevexCoreDaemonUser", value);
                this.RaisePropertyChanged("SelmevexCoreDaemonUser");
                // Editing a credential clears the previous error, so a failed validation message
                // does not linger after the user changes the value.
                this.ResetErrors();
            }
        }

        /// <summary>
        /// Kept as a string engine variable; ValidateInstallationOptions reads it back and passes
        /// it to LogonUser.
        /// </summary>
        public string SelmevexCoreDaemonUserPassword
        {
            get
            {
                return this.GetEngineVariableValue<string>("SelmevexCoreDaemonUserPassword");
            }
            set
            {
                this.SetEngineVariableValue("SelmevexCoreDaemonUserPassword", value);
                this.RaisePropertyChanged("SelmevexCoreDaemonUserPassword");
                this.ResetErrors();
            }
        }
        public string SldworksUserName
        {
            get
            {
                return this.GetEngineVariableValue<string>("SldworksUserName");
            }
            set
            {
                this.SetEngineVariableValue("SldworksUserName", value);
                this.RaisePropertyChanged("SldworksUserName");
                this.ResetErrors();
            }
        }

        /// <summary>
        /// True from ExecutePlan until PlanComplete fails, the ExecutePlan worker catches an
        /// exception, or ApplyComplete runs.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this.mIsBusy;
            }
            set
            {
                if (value != this.mIsBusy)
                {
                    this.mIsBusy = value;
                    this.RaisePropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Keeps only the latest engine error text and leaves LastErrorCode as it was.
        /// ErrorDescriptions combines the two values.
        /// </summary>
        private void Error(Object sender, ErrorEventArgs e)
        {
            this.LastErrorMessage = e.ErrorMessage;
        }

        /// <summary>
        /// DetectComplete sets this value when the engine resumes after a reboot, and
        /// ErrorDescriptions turns it into system text through Win32Exception.
        /// </summary>
        public const int REBOOT_REQUIRED_CODE = -2147024546;

        public string LastErrorMessage
        {
            get
            {
                return this.mLastErrorMessage;
            }
            set
            {
                if (value != this.mLastErrorMessage)
                {
                    this.mLastErrorMessage = value;
                    this.RaisePropertyChanged("LastErrorMessage");
                }
            }
        }

        public int LastErrorCode
        {
            get
            {
                return this.mLastErrorCode;
            }
            set
            {
                if (value != this.mLastErrorCode)
                {
                    this.mLastErrorCode = value;
                    this.RaisePropertyChanged("LastErrorCode");
                }
            }
        }
        /// <summary>
        /// Written from the ExecutePlan pool thread as well as from event handlers, so
        /// PropertyChanged for it can be raised off the UI thread.
        /// </summary>
        public PageEnum CurrentPage
        {
            get
            {
                return this.mCurrentPage;
            }
            set
            {
                if (value != this.mCurrentPage)
                {
                    this.mCurrentPage = value;
                    this.RaisePropertyChanged("CurrentPage");
                }
            }
        }
        /// <summary>
        /// The action being carried out, or last carried out. ExecutePlan and DetectComplete set
        /// it, and it drives the action verbs, SuccessMessage and the launch-at-exit decision.
        /// </summary>
        public LaunchAction PlannedAction
        {
            get
            {
                return this.mPlannedAction;
            }
            set
            {
                if (value != this.mPlannedAction)
                {
                    this.mPlannedAction = value;
                    this.RaisePropertyChanged("PlannedAction");
                }
            }
        }
        /// <summary>
        /// Set in the constructor from the engine's command. PlannedAction, not this value, holds
        /// what ExecutePlan runs when the user picks repair or uninstall.
        /// </summary>
        public LaunchAction LaunchAction
        {
            get
            {
                return this.mLaunchAction;
            }
            set
            {
                if (value != this.mLaunchAction)
                {
                    this.mLaunchAction = value;
                    this.RaisePropertyChanged("LaunchAction");
                }
            }
        }

        /// <summary>
        /// Virtual pass-through to the product view model, which decides whether the Core Daemon
        /// account options apply.
        /// </summary>
        public virtual bool NeedsCoreDaemonOptions
        {
            get
            {
                return this.Product.NeedsCoreDaemonOptions;
            }
        }

        public virtual bool NeedsMBEWorksOptions
        {
            get
            {
                return this.Product.NeedsMBEWorksOptions;
            }
        }

        /// <summary>
        /// SetLastError lets ValidateInstallationOptions read the failure code with
        /// Marshal.GetLastWin32Error right after LogonUser returns false.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(
         string lpszUsername,
         string lpszDomain,
         string lpszPassword,
         int dwLogonType,
         int dwLogonProvider,
         out SafeTokenHandle phToken);

        /// <summary>
        /// CopyExistingConfiguration reads IIS settings only when the current token is in the
        /// Administrators role.
        /// </summary>
        private bool IsAdmin()
        {
            WindowsIdentity current = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(current);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        /// <summary>
        /// Accepts only a name with exactly one backslash. "CORP\svc" gives domain "CORP" and user
        /// "svc", while "svc" or "a\b\c" returns false with both outputs null.
        /// </summary>
        private bool IsUserADomainAccount(out string domainName, out string userName)
        {
            domainName = null;
            userName = null;
            string[] parts = this.SelmevexCoreDaemonUser.Split('\\');
            if (parts.Length == 2)
            {
                domainName = parts[0];
                userName = parts[1];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts from anonymous HTTP authentication. When an earlier install folder is recorded,
        /// it sets RestorePrevConfig and copies each web and daemon config file that exists into
        /// the temp folder, publishing each copy's path in its Prev*Config variable. A missing file
        /// leaves its variable unset.
        /// </summary>
        private void CopyExistingConfiguration()
        {
            this.SetEngineVariableValue("AnonymousAuth", "true");
            this.SetEngineVariableValue("BasicAuth", "false");
            this.SetEngineVariableValue("UseHttps", "false");
            string prevInstallFolder = this.GetEngineVariableValue<string>("SelmevexPreviousInstallFolder");
            if (!string.IsNullOrWhiteSpace(prevInstallFolder))
            {
                this.SetEngineVariableValue("RestorePrevConfig", "true");
                // Cached copies use fixed names in the temp folder, and File.Copy with overwrite
                // replaces any copy left by an earlier run.
                var tempConfigFolder = IO.Path.GetTempPath();
                string prevAutoConfigPath = IO.Path.Combine(prevInstallFolder, @"AutomationWebInterface\Web.config");
                if (IO.File.Exists(prevAutoConfigPath))
                {
                    string cacheFile = IO.Path.Combine(tempConfigFolder, "AutomationWebInterface.Web.config");
                    IO.File.Copy(prevAutoConfigPath, cacheFile, true);
                    this.SetEngineVariableValue("PrevAutoConfig", cacheFile);
                }
                string prevCadConfigPath = IO.Path.Combine(prevInstallFolder, @"CadTransformerWebInterface\Web.config");
                if (IO.File.Exists(prevCadConfigPath))
                {
                    string cacheFile = IO.Path.Combine(tempConfigFolder, "CadTransformerWebInterface.Web.config");
                    IO.File.Copy(prevCadConfigPath, cacheFile, true);
                    this.SetEngineVariableValue("PrevCadConfig", cacheFile);
                }
                string prevCoreConfigPath = IO.Path.Combine(prevInstallFolder, @"CoreServiceWebInterface\Web.config");
                if (IO.File.Exists(prevCoreConfigPath))
                {
                    string cacheFile = IO.Path.Combine(tempConfigFolder, "CoreServiceWebInterface.Web.config");
                    IO.File.Copy(prevCoreConfigPath, cacheFile, true);
                    this.SetEngineVariableValue("PrevCoreConfig", cacheFile);
                }
                string prevDaemonConfigPath = IO.Path.Combine(prevInstallFolder, @"CoreDaemon\CoreDaemon.exe.config");
                if (IO.File.Exists(prevDaemonConfigPath))
                {
                    string cacheFile = IO.Path.Combine(tempConfigFolder, "CoreDaemon.exe.config");
                    IO.File.Copy(prevDaemonConfigPath, cacheFile, true);
                    this.SetEngineVariableValue("PrevDaemonConfig", cacheFile);
                }
                // Without admin rights the IIS read is skipped, and the anonymous, non-HTTPS
                // defaults set above stay in place.
                if (IsAdmin())
                {
                    using (ServerManager serverManager = new ServerManager())
                    {
                        Configuration config = serverManager.GetApplicationHostConfiguration();
                        var section = config.GetSection("system.webServer/security/access", "Default Web Site/CoreService");
                        // HTTPS is required when the Ssl flag (8) is set, alone or combined with
                        // others such as SslNegotiateCert (40).
                        // The cast throws if the site or application path is missing, and
                        // ExecutePlan reports that as a failure.
                        var sslFlags = (int)section["sslFlags"];
                        // With sslFlags 0 the variables stay anonymous and plain HTTP. With 8 they
                        // switch to basic authentication over HTTPS.
                        var httpsIsRequired = (sslFlags & 8) == 8;
                        this.SetEngineVariableValue("AnonymousAuth", httpsIsRequired ? "false" : "true");
                        this.SetEngineVariableValue("BasicAuth", httpsIsRequired ? "true" : "false");
                        this.SetEngineVariableValue("UseHttps", httpsIsRequired ? "true" : "false");
                    }
                }
            }
        }
        /// <summary>
        /// The blocking-process check runs on the caller's thread; on a hit it shows its own
        /// failure page and leaves IsBusy untouched. The remaining work runs on a pool thread so
        /// validation, config copying and Plan do not block the caller, and Plan's outcome arrives
        /// later through PlanComplete. Any exception there, such as a validation
        /// ApplicationException or a LogonUser Win32Exception, shows the failure page with its
        /// message and clears IsBusy.
        /// </summary>
        public void ExecutePlan(LaunchAction action)
        {

            if (this.CheckForProcessesBlockingInstall())
            {
                return;
            }
            this.ResetErrors();
            this.PlannedAction = action;
            this.IsBusy = true;

            System.Threading.ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    CurrentFeedbackMessage = "Creating Restore Point ...";
                    CurrentPage = PageEnum.InstallUninstallProgress;
                    // Uninstall skips option validation and config preservation, and config
                    // copying runs only for the server product.
                    if (this.PlannedAction != LaunchAction.Uninstall)
                    {
                        this.ValidateInstallationOptions();
                    }
                    if (this.PlannedAction != LaunchAction.Uninstall && this.Product is ServerViewModel)
                    {
                        this.CopyExistingConfiguration();
                    }
                    this.Bootstrapper.Engine.Plan(action);
                }
                catch (Exception ex)
                {
                    this.LastErrorMessage = ex.Message;
                    CurrentPage = PageEnum.InstallUninstallFailure;
                    this.IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Builds the verb from PlannedAction: Repair gives "repaired", Uninstall gives
        /// "uninstalled", and any other action, Modify or Layout included, gives "installed".
        /// Database guidance is appended only for a server install.
        /// </summary>
        public string SuccessMessage
        {
            get
            {
                string extraAction = "installed";
                if (this.PlannedAction == LaunchAction.Repair)
                {
                    extraAction = "repaired";
                }
                if (this.PlannedAction == LaunchAction.Uninstall)
                {
                    extraAction = "uninstalled";
                }
                string message = string.Format("{0} has been successfully {1}.", this.Product.Name, extraAction);
                if (this.Product is ServerViewModel && this.PlannedAction == LaunchAction.Install)
                {
                    message += Environment.NewLine + "If this is a new installation, you must configure the database connection and initialize the database. For existing installations, you may require a database update. Exit the installer to do this now. You may repeat the database configuration at any time by selecting the Selmevex Core Server Configuration Tool from the start menu.";
                }
                return message;
            }
        }
        /// <summary>
        /// Status is an HRESULT. Zero or above means planning succeeded, and Apply starts with no
        /// parent window handle. A negative value is kept as LastErrorCode for ErrorDescriptions,
        /// and IsBusy drops because no apply follows.
        /// </summary>
        private void PlanComplete(Object sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0)
            {
                this.Bootstrapper.Engine.Apply(IntPtr.Zero);
                this.CurrentPage = PageEnum.InstallUninstallProgress;
            }
            else
            {
                this.IsBusy = false;
                this.LastErrorCode = e.Status;
                this.CurrentPage = PageEnum.InstallUninstallFailure;
            }
        }

        /// <summary>
        /// Picks the product view model by bundle name prefix; the workstation and CoreOEM prefixes
        /// share one model. The bundle name must begin with one of these prefixes, since Product is
        /// dereferenced right after the chain.
        /// </summary>
        private void SetupProduct(string bundleName)
        {

            if (bundleName.StartsWith(Strings.FLSBundleName))
            {
                this.Product = new FLSViewModel();

            }
            else if (bundleName.StartsWith(Strings.ServerBundleName))
            {
                this.Product = new ServerViewModel();
            }
            else if (bundleName.StartsWith(Strings.WorkstationBundleName) || bundleName.StartsWith(Strings.CoreOEMBundleName))
            {
                this.Product = new WorkstationViewModel();
            }
            else if (bundleName.StartsWith(Strings.CatiaIntegrationBundleName))
            {
                this.Product = new CatiaIntegrationViewModel();
            }
            Product.EngineViewModel = this;
            this.ApplicationTitle = bundleName;
        }

        /// <summary>
        /// Supports only string, Version and long; any other T returns default(T). A caught
        /// Win32Exception is ignored and any other exception is logged, and both return default(T).
        /// So a missing long reads as 0, and a missing string or Version reads as null.
        /// </summary>
        public T GetEngineVariableValue<T>(string variableName)
        {
            Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine eng = this.Bootstrapper.Engine;
            T ret = default(T);

            try
            {
                Type typeOfResult = typeof(T);
                if (typeOfResult == typeof(string))
                {
                    ret = (T)(object)(eng.StringVariables[variableName]);

                }
                else if (typeOfResult == typeof(Version))
                {
                    ret = (T)(object)(eng.VersionVariables[variableName]);
                }
                else if (typeOfResult == typeof(long))
                {
                    ret = (T)(object)eng.NumericVariables[variableName];
                }
            }
            catch (Win32Exception) //to handle cases where the wix engine is not configured for the variable. 
            {
                //Variable hasn't been defined, ignore. 
            }
            catch (Exception ex)
            {
                eng.Log(LogLevel.Standard, string.Format("GetVariableValue ({0}) exception {1}", variableName, ex.Message));
            }
            return ret;
        }

        /// <summary>
        /// Each overload writes to the engine's matching typed variable collection without raising
        /// PropertyChanged. Callers such as the credential setters raise it themselves.
        /// </summary>
        public void SetEngineVariableValue(string variableName, string newValue)
        {
            this.Bootstrapper.Engine.StringVariables[variableName] = newValue;

        }

        public void SetEngineVariableValue(string variableName, Version newValue)
        {
            this.Bootstrapper.Engine.VersionVariables[variableName] = newValue;
        }

        public void SetEngineVariableValue(string variableName, long newValue)
        {
            this.Bootstrapper.Engine.NumericVariables[variableName] = newValue;
        }

        public string ApplicationTitle { get; set; }
        /// <summary>
        /// The base view model always allows auto-progress; subclasses may override it.
        /// </summary>
        public virtual bool CanAutoProgress()
        {
            return true;
        }

        /// <summary>
        /// The detection handlers are attached before Detect is called, so none of its callbacks
        /// are missed. DetectComplete then chooses the first page.
        /// </summary>
        public void InitiateDetection()
        {

            this.Bootstrapper.DetectRelatedBundle += Bootstrapper_DetectRelatedBundle;
            this.Bootstrapper.DetectComplete += this.DetectComplete;
            this.Bootstrapper.DetectPackageComplete += DetectPackageComplete;
            this.Bootstrapper.Engine.Detect();
        }

        /// <summary>
        /// Only a critical package, as the product defines it, reported as Present marks the main
        /// product as installed.
        /// </summary>
        private void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            if (e.State == PackageState.Present && this.Product.IsCriticalPackage(e.PackageId))
            {
                this.IsMainPackageInstalled = true;
            }
        }

        void Bootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            this.ExistingInstallVersion = new Version(e.Version.Major, e.Version.Minor, e.Version.Build);

        }


        /// <summary>
        /// Stops at the first running process named in the product's list. The names carry no
        /// ".exe", as GetProcessesByName expects, and the message appends it. ErrorDescriptions
        /// turns code 32 into system text. ResetErrors runs first, so a clean pass returns false
        /// with no stale error.
        /// </summary>
        public bool CheckForProcessesBlockingInstall()
        {
            this.ResetErrors();

            foreach (string processName in this.Product.BlockingProcessNames)
            {
                if (System.Diagnostics.Process.GetProcessesByName(processName).Length > 0)
                {
                    this.LastErrorCode = 32;
                    this.LastErrorMessage = string.Format("{0}.exe is running. Please close the application", processName);
                    this.CurrentPage = PageEnum.InstallUninstallFailure;
                    return true;
                }
            }

            return false;
        }

        [DllImport("msi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern uint MsiEnumRelatedProducts(string upgradeCode, uint dwReserved, uint iProductIndex, [Out] StringBuilder lpProductBuf);

        /// <summary>
        /// Asks Windows Installer for the first product registered with the legacy upgrade code.
        /// The 40-character buffer holds a braced 38-character product code plus its terminator.
        /// The return code is not inspected: when nothing is found the buffer stays empty,
        /// Guid.TryParse fails and the method returns false.
        /// </summary>
        private bool IsLegacyVersionInstalled()
        {

            string legacyUpgradeCode = this.Product.LegacyUpgradeCode;
            StringBuilder productCode = new StringBuilder(40);
            MsiEnumRelatedProducts(legacyUpgradeCode, 0, 0, productCode);
            Guid installedLegacyProduct = Guid.Empty;
            if (Guid.TryParse(productCode.ToString(), out installedLegacyProduct))
            {
                this.LegacyInstalledProductCode = installedLegacyProduct;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fails on 32-bit Windows first, then on versions below 5.1. Workstations below 6.0 also
        /// need service pack 3, and other product types need at least 5.2. For example, a 5.1
        /// workstation with SP2 fails, the same with SP3 passes, a 5.1 server fails, and 6.1 passes
        /// every check.
        /// </summary>
        private bool OperatingSystemNotSuitable()
        {
            this.InstallPrereqFailureMessage = null;
            if (!Environment.Is64BitOperatingSystem)
            {
                this.InstallPrereqFailureMessage = "This product is 64-bit and can only be installed on 64-bit operating systems";
                return true;
            }
            Version minServer2008Version = new Version(5, 1, 0, 0);
            Version minXP64 = new Version(6, 0, 0, 0);
            Version minServer2003Version = new Version(5, 2, 0, 0);
            Version osVersion = Environment.OSVersion.Version;
            if (osVersion < minServer2008Version)
            {
                this.InstallPrereqFailureMessage = "This product can only be installed on Windows XP SP3 or later. On server operating systems it needs Windows Server 2008 R2 or later";
                return true;
            }

            OSDetails.OSDetailedInfo info = OSDetails.Get();
            if (info.OSProductType == OSProductType.Workstation)
            {
                if (osVersion < minXP64 && info.ServicePackNumber < 3)
                {
                    InstallPrereqFailureMessage = "This product can only be installed on Windows XP Server Pack 3 or later";
                    return true;
                }
            }
            else if (osVersion < minServer2003Version)
            {
                this.InstallPrereqFailureMessage = "This product can only be installed on Windows Server 2003 SP2 or later";
                return true;
            }

            return false;
        }
        /// <summary>
        /// The order matters. Layout skips every check, and a resume after reboot goes straight to
        /// the failure page with the reboot code. The OS and legacy-product checks apply only to
        /// Install, and each sends its own page before any version comparison.
        /// </summary>
        private void DetectComplete(Object sender, DetectCompleteEventArgs e)
        {
            if (this.LaunchAction == LaunchAction.Layout)
            {
                this.ExecutePlan(LaunchAction.Layout);
                return;
            }
            if (Bootstrapper.Command.Resume == ResumeType.Reboot)
            {
                LastErrorCode = REBOOT_REQUIRED_CODE;
                CurrentPage = PageEnum.InstallUninstallFailure;
                return;
            }
            if (this.LaunchAction == LaunchAction.Install && OperatingSystemNotSuitable())
            {
                this.CurrentPage = PageEnum.InstallOSCheckFailure;
                return;
            }
            if (this.LaunchAction == LaunchAction.Install && this.IsLegacyVersionInstalled())
            {
                this.CurrentPage = PageEnum.LegacyInstallShieldVersionInstalled;
                return;
            }
            // Trims this bundle's version to three parts. When Burn reports this bundle itself as
            // installed (WixBundleInstalled is 1), that version replaces any related-bundle
            // version, so the equal case leads to Modify.
            var wixVersion = this.GetEngineVariableValue<Version>("WixBundleVersion");
            Version newerVersionCheck = new Version(wixVersion.Major, wixVersion.Minor, wixVersion.Build);
            if (this.GetEngineVariableValue<long>("WixBundleInstalled") == 1)
            {
                this.ExistingInstallVersion = newerVersionCheck;
            }
            Version existingVersion = this.ExistingInstallVersion;

            this.PlannedAction = this.LaunchAction;
            // Uninstall and Modify go straight to their pages, and an Install whose critical
            // package is absent goes to the license page. Otherwise an existing version above this
            // bundle shows NewerVersionAlreadyInstalled, an equal one shows Modify, and a lower or
            // absent one on Install shows the license page. For example, an existing 4.1.0 against
            // a 4.0.3 bundle counts as newer. Other actions reaching the last branch leave
            // CurrentPage as it was.
            if (this.LaunchAction == LaunchAction.Uninstall)
            {
                this.CurrentPage = PageEnum.UninstallPrompt;
            }
            else if (this.LaunchAction == LaunchAction.Modify)
            {
                this.CurrentPage = PageEnum.Modify;
            }
            else if (this.LaunchAction == LaunchAction.Install && !this.IsMainPackageInstalled)
            {
                this.CurrentPage = PageEnum.LicenseAgreement;
            }
            else if (existingVersion != null && existingVersion >= newerVersionCheck)
            {
                if (existingVersion > newerVersionCheck)
                {
                    this.CurrentPage = PageEnum.NewerVersionAlreadyInstalled;
                }
                else if (existingVersion == newerVersionCheck)
                {
                    this.CurrentPage = PageEnum.Modify;
                }
            }
            else if (this.LaunchAction == LaunchAction.Install)
            {
                this.CurrentPage = PageEnum.LicenseAgreement;
            }
        }

        /// <summary>
        /// Answering Cancel from any progress or MSI message callback is how setting Canceled stops
        /// the engine. The lock pairs with ResetErrors clearing the flag.
        /// </summary>
        private void Bootstrapper_Progress(Object sender, ProgressEventArgs e)
        {
            lock (this)
            {
                e.Result = this.Canceled ? Result.Cancel : Result.Ok;
            }
        }

        public string InstallationLogFilePath
        {
            get
            {
                return this.GetEngineVariableValue<string>("WixBundleLog");
            }
        }

        /// <summary>
        /// With code 0 and message "X" the result is ["X"]. A nonzero code adds its system text
        /// first, and the message is dropped when it begins with that same text, so it is not shown
        /// twice.
        /// </summary>
        public List<string> ErrorDescriptions
        {
            get
            {
                List<string> messages = new List<string>();
                string win32ErrorMessage = string.Empty;
                if (this.LastErrorCode != 0)
                {
                    win32ErrorMessage = new Win32Exception(this.LastErrorCode).Message;
                    if (!string.IsNullOrWhiteSpace(win32ErrorMessage))
                    {
                        messages.Add(win32ErrorMessage);
                    }
                }
                if (!string.IsNullOrWhiteSpace(this.LastErrorMessage))
                {
                    if (string.IsNullOrWhiteSpace(win32ErrorMessage) || !LastErrorMessage.StartsWith(win32ErrorMessage))
                    {
                        messages.Add(LastErrorMessage);
                    }

                }
                return messages;
            }
        }

        /// <summary>
        /// The keys must match the bundle's package ids exactly. Unmapped ids produce no download
        /// or progress text.
        /// </summary>
        private void InitPackageMap()
        {
            mPackageIdMap["VSCRTPrereqsPackageIdx64"] = "Visual Studio C Run Time Prerequisites";
            mPackageIdMap["SelmevexCommonThirdPartyPackageIdx64"] = "Selmevex Core Third Party Libraries";
            mPackageIdMap["CoreFloatingLicenseServerPackageIdx64"] = "Selmevex Core Floating License Server";
            mPackageIdMap["CoreServerPackageIdx64"] = "Selmevex Core Server";
            mPackageIdMap["CoreWorkstationPackageIdx64"] = "Selmevex Core Workstation";
            mPackageIdMap["CoreOEMPackageIdx64"] = "CoreOEM";

        }

        /// <summary>
        /// Cache and execute progress both write CurrentProgress, so the bar shows the overall
        /// percentage from whichever phase reported last.
        /// </summary>
        private void Bootstrapper_ExecuteProgress(Object sender, ExecuteProgressEventArgs e)
        {
            lock (this)
            {
                e.Result = this.Canceled ? Result.Cancel : Result.Ok;
                this.CurrentProgress = e.OverallPercentage;
            }
        }

        private void Bootstrapper_CacheAcquireProgress(Object sender, CacheAcquireProgressEventArgs e)
        {
            lock (this)
            {
                e.Result = this.Canceled ? Result.Cancel : Result.Ok;
                this.CurrentProgress = e.OverallPercentage;
            }
        }

        public string MsiMessage
        {
            get
            {
                return this.mMsiMessage;
            }
            set
            {
                if (value != this.mMsiMessage)
                {
                    this.mMsiMessage = value;
                    this.RaisePropertyChanged("MsiMessage");
                }
            }
        }

        public virtual bool NeedsToDeactivateLicense
        {
            get
            {
                return this.Product.NeedsToDeactivateLicense;
            }
        }

        public int CurrentProgress
        {
            get
            {
                return this.mCurrentProgress;
            }
            set
            {
                if (value != this.mCurrentProgress)
                {
                    this.mCurrentProgress = value;
                    this.RaisePropertyChanged("CurrentProgress");
                }
            }
        }

        public string CurrentFeedbackMessage
        {
            get
            {
                return this.mCurrentFeedbackMessage;
            }
            set
            {
                if (value != this.mCurrentFeedbackMessage)
                {
                    this.mCurrentFeedbackMessage = value;
                    this.RaisePropertyChanged("CurrentFeedbackMessage");
                }
            }
        }

        /// <summary>
        /// True only when Burn itself was started with the Install action.
        /// </summary>
        public bool WasLaunchedDirectly
        {
            get
            {
                return this.LaunchAction == LaunchAction.Install;
            }
        }

        /// <summary>
        /// The trailing space lets a package display name be appended directly, as in "Repairing
        /// Selmevex Core Server"; unlisted actions get "Processing ".
        /// </summary>
        private string GetPlannedActionVerb()
        {
            if (this.PlannedAction == LaunchAction.Install)
            {
                return "Installing ";
            }
            else if (this.PlannedAction == LaunchAction.Uninstall)
            {
                return "Removing ";
            }
            else if (this.PlannedAction == LaunchAction.Repair)
            {
                return "Repairing ";
            }
            return "Processing ";
        }
        /// <summary>
        /// Always forwards the raw MSI text; the friendly feedback line changes only for packages
        /// listed in the package map.
        /// </summary>
        private void Bootstrapper_ExecuteMsiMessage(Object sender, ExecuteMsiMessageEventArgs e)
        {
            lock (this)
            {
                e.Result = this.Canceled ? Result.Cancel : Result.Ok;
                this.MsiMessage = e.Message;
                string packageName = string.Empty;
                if (mPackageIdMap.TryGetValue(e.PackageId, out packageName))
                {
                    this.CurrentFeedbackMessage = GetPlannedActionVerb() + packageName;
                }
            }
        }

        /// <summary>
        /// Clears IsBusy in every outcome. IsRebootRequired later suppresses launching the
        /// application at exit, and a negative Status is kept as the error code for
        /// ErrorDescriptions.
        /// </summary>
        private void Bootstrapper_ApplyComplete(Object sender, ApplyCompleteEventArgs e)
        {
            lock (this)
            {
                this.IsBusy = false;
                this.IsRebootRequired = (e.Restart == ApplyRestart.RestartRequired);
                if (e.Status >= 0)
                {
                    this.CurrentPage = PageEnum.InstallUninstallSuccess;
                }
                else
                {
                    this.LastErrorCode = e.Status;
                    this.CurrentPage = PageEnum.InstallUninstallFailure;
                }
            }
        }

        /// <summary>
        /// Cancel is disabled once Canceled is set; every other command is always enabled.
        /// </summary>
        public bool CanExecuteCommand(CommandId commandId)
        {
            if (commandId == CommandId.Cancel)
            {
                return !this.Canceled;
            }

            return true;
        }

        private void ValidateInstallationOptions()
        {
            if (this.Product.NeedsCoreDaemonOptions && this.SetCoreDaemonUser)
            {
                if (string.IsNullOrWhiteSpace(this.SelmevexCoreDaemonUser))
                {
                    throw new ApplicationException("Please specify a user login for the Core Daemon service");
                }
                if (string.IsNullOrWhiteSpace(this.SelmevexCoreDaemonUserPassword))
                {
                    throw new ApplicationException("Please specify the password for user");
                }
                string domainName = null;
                string userName = null;
                if (!this.IsUserADomainAccount(out domainName, out userName))
                {
                    throw new ApplicationException("Please specify the domain of the account (ex DOMAIN\\username");
                }
                const int LOGON32_LOGON_BATCH = 0x00000004;
                SafeTokenHandle safeTokenHandle;
                bool returnValue = LogonUser(userName, domainName, SelmevexCoreDaemonUserPassword, LOGON32_LOGON_BATCH, 0,
                                    out safeTokenHandle);
                if (!returnValue)
                {
                    int ret = Marshal.GetLastWin32Error();
                    throw new System.ComponentModel.Win32Exception(ret, "Login failed for Core Daemon user: error code " + ret);
                }
                safeTokenHandle.Close();
            }
            // Without a chosen service account the stored user name is blanked; that setter also
            // clears errors.
            if (!this.SetCoreDaemonUser)
            {
                this.SelmevexCoreDaemonUser = "";
            }
        }
        /// <summary>
        /// Each pass looks for the help file beside the assembly and opens it. If the file is
        /// absent, the pass downloads it to that path so the next pass can open it. With attempts
        /// at 3 the pre-decrement loop runs twice, allowing one download and then one open. An
        /// exception only ends that pass, and the method returns true straight away.
        /// </summary>
        private bool ShowHelp()
        {
            if (this.mIsAttemptingToShowHelp)
            {
                return true;
            }
            this.mIsAttemptingToShowHelp = true;
            string helpFileName = this.GetEngineVariableValue<string>("SelmevexProductHelpFile");
            int attempts = 3;
            System.Threading.ThreadPool.QueueUserWorkItem(x =>
           {
               while (--attempts > 0)
               {
                   try
                   {
                       string helpFile = IO.Path.Combine(IO.Path.GetDirectoryName(this.GetType().Assembly.Location), helpFileName);
                       if (IO.File.Exists(helpFile))
                       {
                           HelpLauncher.ShowHelp(helpFile);
                           break;
                       }
                       else
                       {
                           // Whitespace is stripped from the name in the URL only. "Core Help.chm"
                           // is fetched as ".../CoreHelp.chm" but saved locally as "Core
                           // Help.chm".
                           var httpUrl = string.Format("{0}/{1}", this.GetEngineVariableValue<string>("SelmevexS3FolderPath"), Regex.Replace(helpFileName, @"\s*", string.Empty));
                           using (WebClient wc = new WebClient())
                           {
                               wc.DownloadFile(httpUrl, helpFile);
                           }
                       }
                   }
                   catch (Exception)
                   {
                   }
               }
               this.mIsAttemptingToShowHelp = false;
           });
            return true;
        }
        /// <summary>
        /// Help is handled without planning. Repair, Uninstall and Install each start ExecutePlan,
        /// and any other command returns false.
        /// </summary>
        public bool ExecuteCommand(CommandId commandId)
        {
            LaunchAction launchAction;
            switch (commandId)
            {
                case CommandId.Help:
                    return this.ShowHelp();
                case CommandId.Repair:
                    launchAction = LaunchAction.Repair;
                    break;
                case CommandId.Uninstall:
                    launchAction = LaunchAction.Uninstall;
                    break;
                case CommandId.Install:
                    launchAction = LaunchAction.Install;
                    break;

                default:
                    return false;

            }
            this.ExecutePlan(launchAction);
            return true;

        }

        public void CloseSplashScreen()
        {
            this.Bootstrapper.Engine.CloseSplashScreen();
        }

        /// <summary>
        /// Offers a launch only after an Install that needs no reboot and whose product executable
        /// exists on disk.
        /// </summary>
        public virtual bool NeedsApplicationLaunchAtExit
        {
            get
            {
                return this.PlannedAction == LaunchAction.Install
                      && !this.IsRebootRequired
                      && IO.File.Exists(this.Product.LaunchExeFullPath);
            }
        }
        /// <summary>
        /// Null means the value was not given, and that choice selects which arguments
        /// HandleApplicationLaunchOnExit passes to the product executable.
        /// </summary>
        public bool LaunchAppAtEndUserPreference { get; set; }
        public string CommandLineLicenseCode { get; set; }
        public string CommandLineFloatingLicenseServer { get; set; }
        public string CommandLineFloatingLicensePort { get; set; }

        /// <summary>
        /// Used only when passing database settings to ACSConfig in passive mode.
        /// </summary>
        public string DbServer { get; set; }
        public string DbName { get; set; }
        public bool UseWindowsAuth { get; set; }
        public string AppUser { get; set; }
        public string AppPassword { get; set; }
        public string AdminUser { get; set; }
        public string AdminPassword { get; set; }

        /// <summary>
        /// Applies Windows command-line quoting for values placed inside double quotes. Backslashes
        /// before a quote are doubled and the quote is escaped, and trailing backslashes are
        /// doubled so they cannot escape the closing quote. For example, a\"b becomes a\\\"b, and
        /// C:\dir\ becomes C:\dir\\. Null and empty values come back unchanged.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// After a successful server install, the server configuration tool starts elevated through
        /// the "runas" verb, and the product executable may then be launched when the user asked
        /// for it.
        /// </summary>
        public void HandleApplicationLaunchOnExit()
        {

            if (this.Product is ServerViewModel && this.CurrentPage == PageEnum.InstallUninstallSuccess && this.PlannedAction == LaunchAction.Install)
            {
                System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo();
                proc.FileName = IO.Path.Combine(this.RootInstallFolder, @"CadTransformerWebInterface\bin\ACSConfig.exe");
                proc.Verb = "runas";
                // Passive runs with complete database settings pass them on; otherwise ACSConfig
                // starts with no arguments.
                if (this.IsPassiveMode &&
                    !string.IsNullOrWhiteSpace(this.DbServer) &&
                    !string.IsNullOrWhiteSpace(this.DbName) &&
                    !string.IsNullOrWhiteSpace(this.AdminUser) &&
                    (this.UseWindowsAuth || !string.IsNullOrWhiteSpace(this.AppUser)))
                {
                    // Windows authentication sends a single switch. SQL authentication sends the
                    // application user and password, each escaped and quoted.
                    string dbCommandLine = this.UseWindowsAuth ? "-usewindowsauthentication" : "-appuser \"" + EscapeArgument(this.AppUser) + "\" -apppassword \"" + EscapeArgument(this.AppPassword) + "\"";
                    if (!string.IsNullOrWhiteSpace(this.AdminUser))
                    {
                        dbCommandLine += " -updatedb -adminuser \"" + EscapeArgument(this.AdminUser) + "\" -adminpassword \"" + EscapeArgument(this.AdminPassword) + "\"";
                    }
                    // Each option and each quoted value reaches the tool as an argument of its own.
                    proc.Arguments = "-dbserver \"" + EscapeArgument(this.DbServer) + "\" -dbname \"" + EscapeArgument(this.DbName) + "\" " + dbCommandLine;
                    // The wait blocks the calling thread for sixty seconds before ACSConfig
                    // starts.
                    System.Threading.Thread.Sleep(60000); //To account for server start and reset
                }
                System.Diagnostics.Process.Start(proc);
            }
            if (this.NeedsApplicationLaunchAtExit &&
                this.LaunchAppAtEndUserPreference)
            {
                // A license code takes priority over a floating server. The server value is
                // escaped and quoted together with its name as one argument, and the port and
                // license code are passed as given.
                if (this.CommandLineLicenseCode != null)
                {
                    System.Diagnostics.Process.Start(this.Product.LaunchExeFullPath, "licensecode=" + this.CommandLineLicenseCode);
                }
                else if (this.CommandLineFloatingLicenseServer != null)
                {
                    System.Diagnostics.Process.Start(this.Product.LaunchExeFullPath, "\"floatinglicenseserver="
                        + EscapeArgument(this.CommandLineFloatingLicenseServer)
                        + "\" floatinglicenseport=" + this.CommandLineFloatingLicensePort);
                }
                else
                {
                    System.Diagnostics.Process.Start(this.Product.LaunchExeFullPath);
                }
            }
        }
    }
}
