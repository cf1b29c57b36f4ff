using System;
using System.IO;
using System.Linq;
using System.Threading;
using BurnEngine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Selmevex.BootStrapper.Resources;
using Selmevex.BootStrapper.ViewModel;
using Selmevex.Core.License;
using Selmevex.Core.License.Tests;
using Xunit;

namespace Selmevex.Tests.BootStrapper
{
    /// <summary>
    /// The bootstrapper's jobs, run through the real BootstrapperCore with the Burn stand-in as host.
    /// Detect, Plan and Apply answer on Burn's thread, so each test waits for the page it expects.
    /// </summary>
    public class BootStrapperTests
    {
        /// <summary>
        /// The package id used by the workstation cases; server and floating licence server tests
        /// pass their own id to Start.
        /// </summary>
        private const string MainPackage = "CoreWorkstationPackageIdx64";
        private Burn mBurn;
        private BootstrapperApplication mBA;

        // Burn loads SelmevexBA; EngineViewModel is created as Run() creates it.
        private EngineViewModel Start(string bundleName, LaunchAction action, Display display = Display.Full, ResumeType resume = ResumeType.None, string package = MainPackage)
        {
            // The bundle name gets the " x64 1.0.0" suffix, matching the Version 1.0.0 given here,
            // which the related-version case compares against.
            this.mBurn = new Burn(bundleName + " x64 1.0.0", new Version(1, 0, 0), action, display, resume);
            // Exactly one package, Absent, so Packages[0] in the tests below is always this one.
            this.mBurn.Packages.Add(new BurnPackage(package, PackageState.Absent));
            this.mBA = this.mBurn.Load(typeof(EngineViewModel).Assembly);
            return new EngineViewModel(this.mBA);
        }

        /// <summary>
        /// Polls up to 100 times at 50 ms, about 5 s in all, then asserts. On a timeout the failure
        /// reports the page actually reached rather than hanging.
        /// </summary>
        private static void WaitFor(EngineViewModel engineViewModel, PageEnum page)
        {
            for (int i = 0; i < 100 && engineViewModel.CurrentPage != page; i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(page, engineViewModel.CurrentPage);
        }

        // Install launches are left out: their OS check calls kernel32 (OSDetails).
        [Theory]
        [InlineData(LaunchAction.Uninstall, ResumeType.None, null, PageEnum.UninstallPrompt, 0)]
        [InlineData(LaunchAction.Modify, ResumeType.None, null, PageEnum.Modify, 0)]
        [InlineData(LaunchAction.Layout, ResumeType.None, null, PageEnum.InstallUninstallSuccess, 0)]
        [InlineData(LaunchAction.Install, ResumeType.Reboot, null, PageEnum.InstallUninstallFailure, EngineViewModel.REBOOT_REQUIRED_CODE)]
        [InlineData(LaunchAction.Repair, ResumeType.None, "9.0.0", PageEnum.NewerVersionAlreadyInstalled, 0)]
        public void DetectRoutesToThePageForTheLaunch(LaunchAction action, ResumeType resume, string relatedVersion, PageEnum page, int errorCode)
        {
            EngineViewModel lEngine = this.Start(Strings.WorkstationBundleName, action, resume: resume);
            // Set after Start but before detection runs, so Detect reports the related bundle. For
            // example, 9.0.0 against this bundle's 1.0.0 is expected to end on
            // NewerVersionAlreadyInstalled.
            this.mBurn.RelatedBundleVersion = relatedVersion == null ? null : new Version(relatedVersion);
            lEngine.InitiateDetection();
            WaitFor(lEngine, page);
            Assert.Equal(errorCode, lEngine.LastErrorCode);
        }

        [Fact]
        public void InstallPlansAppliesAndEndsOnTheSuccessPage()
        {
            EngineViewModel lEngine = this.Start(Strings.WorkstationBundleName, LaunchAction.Install);
            Assert.True(lEngine.ExecuteCommand(CommandId.Install));
            WaitFor(lEngine, PageEnum.InstallUninstallSuccess);
            // Apply's success moves the package from Absent to Present.
            Assert.Equal(PackageState.Present, this.mBurn.Packages[0].State);
            Assert.Equal("Selmevex Core Workstation has been successfully installed.", lEngine.SuccessMessage);
            // The Logger mirrors the engine's events into its log.
            Assert.Contains(this.mBurn.LogLines, l => l.Contains("SelmevexCustom") && l.Contains("ApplyComplete"));
        }

        [Fact]
        public void FailingApplyShowsTheFailurePageWithTheInstallersError()
        {
            EngineViewModel lEngine = this.Start(Strings.WorkstationBundleName, LaunchAction.Install);
            // The package fails with 1603. The asserted code below is that value in
            // HRESULT_FROM_WIN32 form: 0x80070000 | 0x643.
            this.mBurn.Packages[0].ExitCode = 1603;
            this.mBurn.Packages[0].ErrorMessage = "Error 1931: the disk is full.";
            lEngine.ExecuteCommand(CommandId.Install);
            WaitFor(lEngine, PageEnum.InstallUninstallFailure);
            Assert.Equal(unchecked((int)0x80070643), lEngine.LastErrorCode);
            // The installer's own text reaches the list of error descriptions shown to the user.
            Assert.Contains("Error 1931: the disk is full.", lEngine.ErrorDescriptions);
        }

        [Theory]
        [InlineData(true, "daemonuser=DOMAIN\\svc", "DAEMONPASSWORD=secret", "licensecode=ABC-123")]
        [InlineData(false, "daemonuser=DOMAIN\\svc", "licensecode=ABC-123")]
        public void PassiveCommandLineIsCheckedBeforeTheSharedOptions(bool accepted, params string[] args)
        {
            EngineViewModel lEngine = this.Start(Strings.ServerBundleName, LaunchAction.Install, Display.Passive, package: "CoreServerPackageIdx64");
            lEngine.CommandLineArgs = args;
            Assert.True(lEngine.IsPassiveMode);
            // Parsing fails in the case without the password. In both cases the daemon user is
            // still set, but the licence code is kept only when parsing succeeds.
            Assert.Equal(accepted, lEngine.Product.ParseCommandLineArgs());
            Assert.True(lEngine.SetCoreDaemonUser);
            Assert.Equal("DOMAIN\\svc", lEngine.SelmevexCoreDaemonUser);
            Assert.Equal(accepted ? "ABC-123" : null, lEngine.CommandLineLicenseCode);
        }

        // Exit after a passive server install waits a minute, then starts the configuration tool
        // with the database options; here the tool is a script that writes down each argument.
        [Fact]
        public void PassiveServerInstallPassesEachDatabaseOptionToTheConfigurationTool()
        {
            EngineViewModel lEngine = this.Start(Strings.ServerBundleName, LaunchAction.Install, Display.Passive, package: "CoreServerPackageIdx64");
            // Two values contain spaces, so the expected list checks that each arrives as a single
            // argument.
            lEngine.CommandLineArgs = new[] { "dbserver=localhost", "dbname=Selmevex Db", "appdbuser=app", "appdbpassword=app pass", "admindbuser=sa", "admindbpassword=secret" };
            Assert.True(lEngine.Product.ParseCommandLineArgs());
            // A fresh temp folder per run, so a stale arguments file from an earlier run cannot
            // satisfy the poll.
            lEngine.RootInstallFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string lArguments = Path.Combine(lEngine.RootInstallFolder, "arguments");
            string lTool = Path.Combine(Directory.CreateDirectory(Path.Combine(lEngine.RootInstallFolder, "CadTransformerWebInterface", "bin")).FullName, "ACSConfig.exe");
            // The script writes every argument on its own line to a .part file, then renames it.
            // The poll below therefore sees the file only once it is complete.
            File.WriteAllText(lTool, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + lArguments + ".part' && mv '" + lArguments + ".part' '" + lArguments + "'\n");
            // The tool is started directly, so the script needs the execute bit.
            System.Diagnostics.Process.Start("chmod", "+x \"" + lTool + "\"").WaitForExit();
            lEngine.ExecuteCommand(CommandId.Install);
            WaitFor(lEngine, PageEnum.InstallUninstallSuccess);
            lEngine.HandleApplicationLaunchOnExit();
            // Waits up to about 5 s for the renamed file.
            for (int i = 0; i < 100 && !File.Exists(lArguments); i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(new[] { "-dbserver", "localhost", "-dbname", "Selmevex Db", "-appuser", "app", "-apppassword", "app pass", "-updatedb", "-adminuser", "sa", "-adminpassword", "secret" },
                File.ReadAllLines(lArguments));
        }

        [Fact]
        public void FailedDownloadsAreRetriedThreeTimesThenGivenUp()
        {
            EngineViewModel lEngine = this.Start(Strings.WorkstationBundleName, LaunchAction.Install);
            // Nothing listens on 127.0.0.1:9, so every download fails.
            this.mBurn.Packages[0].DownloadSource = "http://127.0.0.1:9/CoreWorkstation.msi";
            lEngine.ExecuteCommand(CommandId.Install);
            WaitFor(lEngine, PageEnum.InstallUninstallFailure);
            // Three ResolveSource log lines with Result=Download means the download was offered
            // exactly three times before the engine gave up.
            Assert.Equal(3, this.mBurn.LogLines.Count(l => l.Contains("ResolveSource") && l.Contains("Result=Download")));
            Assert.Equal(Burn.UserExit, lEngine.LastErrorCode);
        }

        [Fact]
        public void CancelDuringProgressStopsTheInstall()
        {
            EngineViewModel lEngine = this.Start(Strings.WorkstationBundleName, LaunchAction.Install);
            // As the Cancel button does while the progress page is shown.
            this.mBA.ExecuteProgress += (sender, e) => lEngine.Canceled = true;
            lEngine.ExecuteCommand(CommandId.Install);
            WaitFor(lEngine, PageEnum.InstallUninstallFailure);
            Assert.Equal(Burn.UserExit, lEngine.LastErrorCode);
            // The package was never installed, so it stays Absent.
            Assert.Equal(PackageState.Absent, this.mBurn.Packages[0].State);
        }

        // Each check runs before the advapi32 LogonUser call.
        [Theory]
        [InlineData("", "", "Please specify a user login for the Core Daemon service")]
        [InlineData("DOMAIN\\svc", "", "Please specify the password for user")]
        [InlineData("svc", "secret", "Please specify the domain of the account (ex DOMAIN\\username")]
        public void DaemonAccountIsValidatedBeforeThePlan(string user, string password, string error)
        {
            EngineViewModel lEngine = this.Start(Strings.ServerBundleName, LaunchAction.Install, package: "CoreServerPackageIdx64");
            lEngine.SetCoreDaemonUser = true;
            lEngine.SelmevexCoreDaemonUser = user;
            lEngine.SelmevexCoreDaemonUserPassword = password;
            lEngine.ExecuteCommand(CommandId.Install);
            WaitFor(lEngine, PageEnum.InstallUninstallFailure);
            // Exactly one description is expected, so each case stops at its first failing check.
            Assert.Equal(new[] { error }, lEngine.ErrorDescriptions);
            // No PlanBegin in the log shows that the plan never started.
            Assert.DoesNotContain(this.mBurn.LogLines, l => l.Contains("PlanBegin"));
        }

        // IIS is read only when elevated: under Mono that is root.
        [Fact]
        public void ServerUpgradeKeepsHttpsWhenTheSslFlagIsSetWithOthers()
        {
            // Written to the base directory, which ServerManager combines with the configured
            // relative path. The location value "Ssl, SslNegotiateCert" is trimmed per flag to 8 +
            // 32 = 40, and it wins over the global None (0).
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationHost.config"),
                "<configuration><system.webServer><security><access sslFlags='None' /></security></system.webServer>"
                + "<location path='Default Web Site/CoreService'><system.webServer><security><access sslFlags='Ssl, SslNegotiateCert' />"
                + "</security></system.webServer></location></configuration>");
            EngineViewModel lEngine = this.Start(Strings.ServerBundleName, LaunchAction.Install, package: "CoreServerPackageIdx64");
            // A previous install folder is set, so the install reads the existing IIS settings.
            lEngine.SetEngineVariableValue("SelmevexPreviousInstallFolder", Path.GetTempPath());
            lEngine.ExecuteCommand(CommandId.Install);
            WaitFor(lEngine, PageEnum.InstallUninstallSuccess);
            Assert.Equal("true", lEngine.GetEngineVariableValue<string>("UseHttps"));
            Assert.Equal("false", lEngine.GetEngineVariableValue<string>("AnonymousAuth"));
        }

        // The licence manager (002) keeps its licence file in the same folder.
        [Fact]
        public void UninstallOffersDeactivationWhenTheProductsLicenceFileExists()
        {
            EngineViewModel lEngine = this.Start(Strings.FLSBundleName, LaunchAction.Uninstall, package: "CoreFloatingLicenseServerPackageIdx64");
            MachineLicenseInfo lInfo = new MachineLicenseInfo();
            // The same product factory is used for the floating licence server mode, so the
            // licence folder matches the one the view model checks.
            lInfo.UpdateProductFactory(ApplicationMode.RlmLicenseServer);
            LicenseTests.InLicenseFolder(lInfo.ProductFactory, () =>
            {
                // Checked both before and after the licence file is written, so the result follows
                // the file itself rather than a value read once.
                Assert.False(lEngine.NeedsToDeactivateLicense);
                lInfo.ProductFactory.WriteManualLicenseFile("LICENSE selmevex");
                Assert.True(lEngine.NeedsToDeactivateLicense);
            });
        }
    }
}
