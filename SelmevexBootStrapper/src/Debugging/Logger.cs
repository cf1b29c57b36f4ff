/*
 * Writes a trace of the WiX Burn bootstrapper's run into the engine's own log. The constructor
 * keeps the bootstrapper application, logs its launch command once, and then subscribes one
 * handler to each engine event it lists. Each handler turns its event arguments into a single line
 * of Name=Value pairs and passes it to LogMessage. LogMessage adds the process and managed thread
 * ids and writes the text at Verbose level through Bootstrapper.Engine.Log. The handlers only read
 * their arguments and never assign Result, and the only state they share is the bootstrapper
 * reference and the cached process id.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Selmevex.BootStrapper.Debugging
{

    /// <summary>
    /// Create one instance per bootstrapper application, and only once its Command and Engine can
    /// be used, because the constructor reads both at once. Each new instance adds another set of
    /// subscriptions, so a second Logger on the same application would write every event line
    /// twice.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Assigned only in the constructor. Every handler and LogMessage reach the engine log
        /// through it, so it must not be null once construction starts.
        /// </summary>
        public BootstrapperApplication Bootstrapper { get; private set; }

        /// <summary>
        /// Read once when the instance is created, so every line written by this logger carries the
        /// same process id even though the thread id is read fresh for each message.
        /// </summary>
        private int mProcessId = Process.GetCurrentProcess().Id;

        /// <summary>
        /// Order matters here: the reference is stored, the launch parameters are logged, and only
        /// then are the handlers attached. The subscriptions are never removed, so the handlers
        /// stay attached for as long as the application's events hold them.
        /// </summary>
        public Logger(BootstrapperApplication bootstrapper)
        {
            // Must come first, because LogLaunchParameters and every handler dereference this
            // property.
            Bootstrapper = bootstrapper;

            // Runs before any handler is attached, so the launch-parameter block is the first line
            // this instance writes, ahead of any event line.
            LogLaunchParameters();
            Bootstrapper.ApplyBegin += ApplyBegin;
            Bootstrapper.ApplyComplete += ApplyComplete;
            Bootstrapper.CacheAcquireBegin += CacheAcquireBegin;
            Bootstrapper.CacheAcquireComplete += CacheAcquireComplete;
            Bootstrapper.CacheAcquireProgress += CacheAcquireProgress;
            Bootstrapper.CacheBegin += CacheBegin;
            Bootstrapper.CacheComplete += CacheComplete;
            Bootstrapper.CachePackageBegin += CachePackageBegin;
            Bootstrapper.CachePackageComplete += CachePackageComplete;
            Bootstrapper.CacheVerifyBegin += CacheVerifyBegin;
            Bootstrapper.CacheVerifyComplete += CacheVerifyComplete;
            Bootstrapper.DetectBegin += DetectBegin;
            Bootstrapper.DetectComplete += DetectComplete;
            Bootstrapper.DetectForwardCompatibleBundle += DetectForwardCompatibleBundle;
            Bootstrapper.DetectMsiFeature += DetectMsiFeature;
            Bootstrapper.DetectPackageBegin += DetectPackageBegin;
            Bootstrapper.DetectPackageComplete += DetectPackageComplete;
            Bootstrapper.DetectPriorBundle += DetectPriorBundle;
            Bootstrapper.DetectRelatedBundle += DetectRelatedBundle;
            Bootstrapper.DetectRelatedMsiPackage += DetectRelatedMsiPackage;
            Bootstrapper.DetectTargetMsiPackage += DetectTargetMsiPackage;
            Bootstrapper.DetectUpdateBegin += DetectUpdateBegin;
            Bootstrapper.DetectUpdateComplete += DetectUpdateComplete;
            Bootstrapper.Elevate += Elevate;
            // Error and ExecuteFilesInUse, subscribed here and below, flatten their list arguments
            // into the log line instead of printing the collection object.
            Bootstrapper.Error += Error;
            Bootstrapper.ExecuteBegin += ExecuteBegin;
            Bootstrapper.ExecuteComplete += ExecuteComplete;
            Bootstrapper.ExecuteFilesInUse += ExecuteFilesInUse;
            Bootstrapper.ExecuteMsiMessage += ExecuteMsiMessage;
            Bootstrapper.ExecutePackageBegin += ExecutePackageBegin;
            Bootstrapper.ExecutePackageComplete += ExecutePackageComplete;
            Bootstrapper.ExecutePatchTarget += ExecutePatchTarget;
            Bootstrapper.ExecuteProgress += ExecuteProgress;
            Bootstrapper.PlanBegin += PlanBegin;
            Bootstrapper.PlanComplete += PlanComplete;
            Bootstrapper.PlanMsiFeature += PlanMsiFeature;
            Bootstrapper.PlanPackageBegin += PlanPackageBegin;
            Bootstrapper.PlanPackageComplete += PlanPackageComplete;
            Bootstrapper.PlanRelatedBundle += PlanRelatedBundle;
            Bootstrapper.PlanTargetMsiPackage += PlanTargetMsiPackage;
            Bootstrapper.Progress += Progress;
            Bootstrapper.RegisterBegin += RegisterBegin;
            Bootstrapper.RegisterComplete += RegisterComplete;
            Bootstrapper.ResolveSource += ResolveSource;
            Bootstrapper.RestartRequired += RestartRequired;
            Bootstrapper.Shutdown += Shutdown;
            Bootstrapper.Startup += Startup;
            Bootstrapper.SystemShutdown += SystemShutdown;
            Bootstrapper.UnregisterBegin += UnregisterBegin;
            Bootstrapper.UnregisterComplete += UnregisterComplete;
        }


        /// <summary>
        /// Every line gets the same header, followed by a newline and then the message. For
        /// example, process 4120 on managed thread 7 logging Startup gives "SelmevexCustom
        /// ProcessId=4120 ThreadId=7 \nStartup". The thread id is read at call time, so lines
        /// written from different managed threads can be told apart. The level is fixed at Verbose,
        /// so these lines only appear when the engine writes verbose entries.
        /// </summary>
        private void LogMessage(String message)
        {
            Bootstrapper.Engine.Log(LogLevel.Verbose,
            "SelmevexCustom ProcessId=" + mProcessId + " ThreadId=" + Thread.CurrentThread.ManagedThreadId + " \n" + message);
        }

        /// <summary>
        /// Logs the parsed command fields together with the raw argument list, so the engine's
        /// interpretation can be checked against what was actually passed.
        /// </summary>
        private void LogLaunchParameters()
        {
            var command = Bootstrapper.Command;

            // The raw arguments are joined with single spaces. An argument that itself contains a
            // space therefore looks the same as two separate arguments, and an empty argument list
            // prints as "CommandLineArgs=[]".
            var args = command.GetCommandLineArgs();
            var strArgs = String.Join(" ", args);

            // Each field begins on its own line because of the "\n" in each format piece.
            // Placeholders 0 to 7 map in order to the eight arguments that follow, so adding a
            // field means adding both a format piece and an argument at the same position.
            LogMessage(String.Format("LaunchParameters " +
              "\nAction={0} " +
              "\nDisplay={1} " +
              "\nLayoutDirectory={2} " +
              "\nPassthrough={3} " +
              "\nRelation={4} " +
              "\nRestart={5} " +
              "\nResume={6} " +
              "\nCommandLineArgs=[{7}]",
              command.Action,
              command.Display,
              command.LayoutDirectory,
              command.Passthrough,
              command.Relation,
              command.Restart,
              command.Resume,
              strArgs));
        }
        /// <summary>
        /// Like the other handlers below, this prints Result as it stands when the handler runs. It
        /// does not change it, so any decision about the result is left to other subscribers or to
        /// the engine's default.
        /// </summary>
        private void CachePackageBegin(object sender, CachePackageBeginEventArgs e)
        {
            LogMessage($"CachePackageBegin  CachePayloads={e.CachePayloads} PackageCacheSize={e.PackageCacheSize} PackageId={e.PackageId} Result={e.Result}");
        }
        private void RegisterComplete(object sender, RegisterCompleteEventArgs e)
        {
            LogMessage($"RegisterComplete  Status={e.Status}");
        }
        private void UnregisterComplete(object sender, UnregisterCompleteEventArgs e)
        {
            LogMessage($"UnregisterComplete  Status={e.Status}");
        }
        private void UnregisterBegin(object sender, UnregisterBeginEventArgs e)
        {
            LogMessage("UnregisterBegin");
        }
        private void SystemShutdown(object sender, SystemShutdownEventArgs e)
        {
            // Reasons is printed through its ToString, so a combination of several reasons appears
            // however that type formats its value.
            LogMessage($"SystemShutdown Reasons={e.Reasons} Result={e.Result}");
        }
        private void Startup(object sender, StartupEventArgs e)
        {
            LogMessage("Startup");
        }
        private void Shutdown(object sender, ShutdownEventArgs e)
        {
            LogMessage($"Shutdown Result={e.Result}");
        }
        private void RestartRequired(object sender, RestartRequiredEventArgs e)
        {
            LogMessage($"RestartRequired Restart={e.Restart}");
        }
        private void ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            LogMessage($"ResolveSource DownloadSource={e.DownloadSource} LocalSource={e.LocalSource} PackageOrContainerId={e.PackageOrContainerId} PayloadId={e.PayloadId} Result={e.Result}");
        }
        private void RegisterBegin(object sender, RegisterBeginEventArgs e)
        {
            LogMessage($"RegisterBegin Result={e.Result}");
        }
        private void PlanTargetMsiPackage(object sender, PlanTargetMsiPackageEventArgs e)
        {
            LogMessage($"PlanTargetMsiPackage PackageId={e.PackageId} ProductCode={e.ProductCode} State={e.State} Result={e.Result}");
        }
        private void PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            LogMessage($"PlanRelatedBundle BundleId={e.BundleId} State={e.State} Result={e.Result}");
        }
        private void PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            // One line records both the Requested state and the Execute and Rollback actions
            // planned for the package, so a mismatch between request and plan shows up in a single
            // entry.
            LogMessage($"PlanPackageComplete Execute={e.Execute} PackageId={e.PackageId} Requested={e.Requested} Rollback={e.Rollback} State={e.State} Status={e.Status}");
        }
        private void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            LogMessage($"PlanPackageBegin PackageId={e.PackageId} State={e.State} Result={e.Result}");
        }
        private void PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            LogMessage($"PlanMsiFeature FeatureId={e.FeatureId} PackageId={e.PackageId} State={e.State} Result={e.Result}");
        }
        private void PlanBegin(object sender, PlanBeginEventArgs e)
        {
            LogMessage($"PlanBegin PackageCount={e.PackageCount} Result={e.Result}");
        }
        private void ExecutePatchTarget(object sender, ExecutePatchTargetEventArgs e)
        {
            LogMessage($"ExecutePatchTarget PackageId={e.PackageId} TargetProductCode={e.TargetProductCode} Result={e.Result}");
        }
        private void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            // Restart is logged per package here, while ApplyComplete logs the overall Restart
            // value for the whole apply.
            LogMessage($"ExecutePackageComplete PackageId={e.PackageId} Restart={e.Restart} Result={e.Result} Status={e.Status}");
        }
        private void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            LogMessage($"ExecutePackageBegin PackageId={e.PackageId} ShouldExecute={e.ShouldExecute} Result={e.Result}");
        }
        private void ExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            LogMessage($"ExecuteComplete Status={e.Status}");
        }
        private void ExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
            LogMessage($"ExecuteBegin PackageCount={e.PackageCount} Result={e.Result}");
        }
        private void DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e)
        {
            LogMessage($"DetectUpdateBegin UpdateLocation={e.UpdateLocation} Result={e.Result}");
        }
        private void Elevate(object sender, ElevateEventArgs e)
        {
            LogMessage($"Elevate Result={e.Result}");
        }
        private void DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e)
        {
            LogMessage($"DetectUpdateComplete UpdateLocation={e.UpdateLocation} Status={e.Status}");
        }
        private void DetectTargetMsiPackage(object sender, DetectTargetMsiPackageEventArgs e)
        {
            LogMessage($"DetectTargetMsiPackage PackageId={e.PackageId} ProductCode={e.ProductCode} State={e.State} Result={e.Result}");
        }
        private void DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            // Operation shows how the detected related package relates to this one, and PerMachine
            // shows whether it is installed per machine or per user.
            LogMessage($"DetectRelatedMsiPackage Operation={e.Operation} PackageId={e.PackageId} PerMachine={e.PerMachine} ProductCode={e.ProductCode} Version={e.Version} Result={e.Result}");
        }
        private void DetectPackageBegin(object sender, DetectPackageBeginEventArgs e)
        {
            LogMessage($"DetectPackageBegin PackageId={e.PackageId} Result={e.Result}");
        }
        private void DetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
            LogMessage($"DetectMsiFeature FeatureId={e.FeatureId} PackageId={e.PackageId} State={e.State} Result={e.Result}");
        }
        private void DetectForwardCompatibleBundle(object sender, DetectForwardCompatibleBundleEventArgs e)
        {
            // BundleTag and RelationType are logged next to Version, so a newer compatible bundle
            // that is already installed can be identified from this line alone.
            LogMessage($"DetectForwardCompatibleBundle BundleId={e.BundleId} BundleTag={e.BundleTag} PerMachine={e.PerMachine} RelationType={e.RelationType} Version={e.Version} Result={e.Result}");
        }
        private void CacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs e)
        {
            LogMessage($"CacheVerifyComplete PackageId={e.PackageId} PayloadId={e.PayloadId} Result={e.Result}");
        }
        private void CachePackageComplete(object sender, CachePackageCompleteEventArgs e)
        {
            LogMessage($"CachePackageComplete PackageId={e.PackageId} Result={e.Result} Status={e.Status}");
        }
        private void CacheVerifyBegin(object sender, CacheVerifyBeginEventArgs e)
        {
            LogMessage($"CacheVerifyBegin PackageId={e.PackageId} PayloadId={e.PayloadId} Result={e.Result}");
        }
        private void CacheComplete(object sender, CacheCompleteEventArgs e)
        {
            LogMessage($"CacheComplete Status={e.Status}");
        }
        private void CacheBegin(object sender, CacheBeginEventArgs e)
        {
            LogMessage($"CacheBegin Result={e.Result}");
        }
        private void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            // Each progress callback adds one line, so a long download can produce many Verbose
            // entries. Progress and Total are raw amounts, while OverallPercentage is the engine's
            // own figure for the whole operation.
            LogMessage($"CacheAcquireProgress OverallPercentage={e.OverallPercentage} PackageOrContainerId={e.PackageOrContainerId} PayloadId={e.PayloadId} Progress={e.Progress} Total={e.Total} Result={e.Result}");
        }
        private void CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            LogMessage($"CacheAcquireComplete PackageOrContainerId={e.PackageOrContainerId} PayloadId={e.PayloadId} Status={e.Status} Result={e.Result}");
        }
        private void CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
            LogMessage($"CacheAcquireBegin Operation={e.Operation} PackageOrContainerId={e.PackageOrContainerId} PayloadId={e.PayloadId} Source={e.Source}  Result={e.Result}");
        }
        private void DetectPriorBundle(object sender, DetectPriorBundleEventArgs e)
        {
            LogMessage($"DetectPriorBundle BundleId={e.BundleId} Result={e.Result}");
        }
        private void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // ProductCode here is the related bundle's identifier as the event supplies it. Unlike
            // DetectPriorBundle, which logs BundleId, this handler prints ProductCode.
            LogMessage($"DetectRelatedBundle BundleTag={e.BundleTag} Operation={e.Operation} PerMachine={e.PerMachine} ProductCode={e.ProductCode} RelationType={e.RelationType} Version={e.Version} Result={e.Result}");
        }
        private void Error(object sender, ErrorEventArgs e)
        {
            // The Data entries are joined with newlines, so each one sits on its own line inside
            // the brackets. An empty collection gives "Data=[]". For example, entries "a" and "b"
            // print as "Data=[a\nb]".
            var s = String.Join("\n", e.Data.ToArray());
            // ErrorCode, ErrorMessage, ErrorType and UIHint are written side by side, so a single
            // line holds both the engine's code and the text and kind of prompt that came with it.
            LogMessage($"Error Data=[{s}] ErrorCode={e.ErrorCode} ErrorMessage={e.ErrorMessage} ErrorType={e.ErrorType} PackageId={e.PackageId} UIHint={e.UIHint} Result={e.Result}");
        }
        private void ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            // The files in use are listed one per line between the brackets. Two files, x.dll and
            // y.exe, give "Files=[x.dll\ny.exe]", and an empty list gives "Files=[]".
            var files = String.Join("\n", e.Files.ToArray());
            LogMessage($"ExecuteFilesInUse Files=[{files}] PackageId={e.PackageId} Result={e.Result}");
        }
        private void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            LogMessage($"DetectPackageComplete PackageId={e.PackageId} State={e.State} Status={e.Status}");
        }
        private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            // Built the same way as in the Error handler, so the MSI message data stays readable
            // even when entries contain spaces.
            var dataArray = String.Join("\n", e.Data.ToArray());

            // DisplayParameters is written next to the message text, so a line can be matched to
            // whatever the MSI message would have shown.
            LogMessage($"ExecuteMsiMessage Data=[{dataArray}] DisplayParameters={e.DisplayParameters} Message={e.Message} MessageType={e.MessageType} PackageId={e.PackageId} Result={e.Result}");
        }
        private void ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            // Logs both package-level and overall percentages, because ExecuteProgress reports the
            // current package's progress alongside the total.
            LogMessage($"ExecuteProgress OverallPercentage={e.OverallPercentage} PackageId={e.PackageId} ProgressPercentage={e.ProgressPercentage} Result={e.Result}");
        }
        private void Progress(object sender, ProgressEventArgs e)
        {
            // Progress is separate from ExecuteProgress and carries no package id, so these lines
            // only show the engine's aggregate percentages.
            LogMessage($"Progress OverallPercentage={e.OverallPercentage} ProgressPercentage={e.ProgressPercentage} Result={e.Result}");
        }
        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            LogMessage($"PlanComplete Status={e.Status}");
        }
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            LogMessage($"DetectComplete Status={e.Status}");
        }
        private void DetectBegin(object sender, DetectBeginEventArgs e)
        {
            // Installed indicates whether the bundle was already installed when detection began,
            // which sets the context for the detect lines that follow.
            LogMessage($"DetectBegin Installed={e.Installed} PackageCount={e.PackageCount} Result={e.Result}");
        }
        private void ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            LogMessage($"ApplyBegin Result={e.Result}");
        }
        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // Last handler in the apply sequence. Status and Restart here summarise the whole
            // apply, after the per-package Execute lines above.
            LogMessage($"ApplyComplete Restart={e.Restart} Result={e.Result} Status={e.Status}");
        }
    }
}
