/*
 * Exercises the licence manager's jobs that need no UI: picking a product factory for each
 * application mode, parsing command-line options, activating, deactivating and configuring
 * floating licences, and checking out a licence. Tests that write into the licence folders run
 * through InLicenseFolder, which deletes the licence file and activation code record afterwards.
 * It also removes the folders the test created, but only if they are empty. Static Option flags
 * such as LicenseSettingsChanged are shared by every test, so tests reset them before or after
 * acting. The service tests open the licensing service on the endpoint address configured for
 * ICustomerActivationService, and the using block closes it again.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using Xunit;

// The tests of both parts share the licence folders and the service stand-in's port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selmevex.Core.License.Tests
{
    /// <summary>
    /// The licence manager's jobs that run without WPF, against the RLM and licensing service stand-ins.
    /// </summary>
    public class LicenseTests
    {
        /// <summary>
        /// Each mode maps to a licence subfolder name, and only the RLM licence server mode is
        /// expected to be unable to reach a floating licence server.
        /// </summary>
        [Theory]
        [InlineData(ApplicationMode.Workstation, "Workstation")]
        [InlineData(ApplicationMode.CADTransformerWebServer, "Server")]
        [InlineData(ApplicationMode.RlmLicenseServer, "FloatingLicenseServer")]
        public void ModeGuessPicksTheProductFactory(ApplicationMode mode, string licenseSubFolder)
        {
            MachineLicenseInfo lInfo = new MachineLicenseInfo();
            lInfo.UpdateProductFactory(mode);
            Assert.Equal(mode, lInfo.ProductFactory.ApplicationMode);
            // Only the last path segment is compared, so this test does not fix where the licence
            // folder lives.
            Assert.Equal(licenseSubFolder, Path.GetFileName(lInfo.ProductFactory.LicenseFolderPath));
            Assert.Equal(mode != ApplicationMode.RlmLicenseServer, lInfo.ProductFactory.CanConnectToFloatingLicenseServer);
        }

        [Fact]
        public void ArgumentParserSetsTheOptionsAndSurvivesAFailedActivation()
        {
            // The parser is built only for its effect on the static Option; the bad licence code
            // is passed alongside to show that center and autoquit are still applied.
            new global::LicenseManager.ArgumentParser(new[] { "center=300,200", "autoquit=true", "licensecode=bad" });
            Assert.Equal(new Point(300, 200), Option.DesiredCenter);
            Assert.True(Option.AutoQuit);
            // Restores the static options so later tests do not see this test's values.
            Option.DesiredCenter = null;
            Option.AutoQuit = false;
        }

        [Fact]
        public void MalformedActivationCodeIsRejected()
        {
            // Cleared first so the final assertion proves the failed activation left it unset.
            Option.LicenseSettingsChanged = false;
            Assert.Throws<FormatException>(() => LicensingTasks.ActivateLicenseCode("ABCDE-12345", MachineLicenseInfo.Instance));
            Assert.False(Option.LicenseSettingsChanged);
        }

        [Fact]
        public void ActivationRefusedByTheServiceWritesNoLicense()
        {
            Option.LicenseSettingsChanged = false;
            // The "*" configuration name takes the configured endpoint for the contract, so the
            // service opens on the same URI the client will call.
            using (LicensingService.Program.Open(new ChannelFactory<ICustomerActivationService>("*").Endpoint.Address.Uri))
            {
                // The code is passed in lower case with spaces around it, and the fault carries
                // the trimmed upper-case form, so the code is normalised before it is sent.
                FaultException lFault = Assert.ThrowsAny<FaultException>(() => LicensingTasks.ActivateLicenseCode(" abcde-12345-abcde-12345 ", MachineLicenseInfo.Instance));
                Assert.Contains("ABCDE-12345-ABCDE-12345", lFault.Message);
            }
            Assert.False(Option.LicenseSettingsChanged);
            Assert.False(MachineLicenseInfo.Instance.ProductFactory.DoesLicenseFileExist);
        }

        [Fact]
        public void FloatingLicenseWithABadPortOrARefusingServerIsNotWritten()
        {
            MachineLicenseInfo lInfo = new MachineLicenseInfo();
            // A non-numeric port is rejected with a FormatException rather than a connection
            // error.
            Assert.Throws<FormatException>(() => LicensingTasks.ConfigureFloatingLicense("127.0.0.1", "port", lInfo));
            // Port 1 on the loopback address is expected to refuse the connection, and the error
            // must name both the host and the port.
            Assert.Contains("127.0.0.1:1", Assert.Throws<Exception>(() => LicensingTasks.ConfigureFloatingLicense("127.0.0.1", "1", lInfo)).Message);
            Assert.False(lInfo.ProductFactory.DoesLicenseFileExist);
            // Reset afterwards so the shared flag does not carry over into later tests.
            Option.LicenseSettingsChanged = false;
        }

        [Fact]
        public void CheckoutIsRefused()
        {
            MachineLicenseInfo lInfo = new MachineLicenseInfo();
            using (LicenseManager lManager = new LicenseManager(lInfo))
            {
                // Without a popup a refusal comes back as false; with a popup it becomes an
                // exception naming the product edition.
                Assert.False(lManager.TryCheckoutAppLicense(errorPopUp: false));
                Assert.Contains(lInfo.ProductFactory.ProductEditionName, Assert.Throws<Exception>(() => lManager.TryCheckoutAppLicense(errorPopUp: true)).Message);
            }
            Assert.Equal(0, lInfo.Bit);
        }

        [Fact]
        public void FloatingLicenseServerPortsAreReadBackByANewMachineLicenseInfo()
        {
            MachineLicenseInfo lInfo = new MachineLicenseInfo();
            lInfo.UpdateProductFactory(ApplicationMode.RlmLicenseServer);
            InLicenseFolder(lInfo.ProductFactory, () =>
            {
                // A fresh MachineLicenseInfo then has to read the ports back from disk, which
                // shows they were persisted and not only held in memory.
                lInfo.ProductFactory.UpdateFloatingLicenseServicePortNumbers(5060, 5061);
                MachineLicenseInfo lNext = new MachineLicenseInfo();
                lNext.UpdateProductFactory(ApplicationMode.RlmLicenseServer);
                Assert.Equal(Environment.MachineName, lNext.FloatingLicenseHost);
                Assert.Equal(5060, lNext.FloatingLicensePort);
                Assert.Equal(5061, lNext.FloatingLicenseSelmevexPort);
                Assert.True(lNext.FoundLicenseSelmevexPortInLicenseFile);
            });
        }

        [Fact]
        public void DeactivationRefusedByTheServiceKeepsTheLicense()
        {
            Option.LicenseSettingsChanged = false;
            ProductFactory lFactory = MachineLicenseInfo.Instance.ProductFactory;
            InLicenseFolder(lFactory, () =>
            {
                // A licence file is written first so the test can show that a refused deactivation
                // leaves it in place.
                lFactory.WriteManualLicenseFile("LICENSE selmevex");
                LicenseManager.B("ABCDE-12345-ABCDE-12345");
                using (LicensingService.Program.Open(new ChannelFactory<ICustomerActivationService>("*").Endpoint.Address.Uri))
                {
                    FaultException lFault = Assert.ThrowsAny<FaultException>(() => LicensingTasks.DeactivateLicense(MachineLicenseInfo.Instance));
                    Assert.Contains("ABCDE-12345-ABCDE-12345", lFault.Message);
                }
                Assert.False(Option.LicenseSettingsChanged);
                Assert.True(lFactory.DoesLicenseFileExist);
                Assert.Equal("ABCDE-12345-ABCDE-12345", LicenseManager.A);
            });
        }

        [Fact]
        public void ManualLicenseFileIsFound()
        {
            ProductFactory lFactory = new MachineLicenseInfo().ProductFactory;
            InLicenseFolder(lFactory, () =>
            {
                lFactory.WriteManualLicenseFile("LICENSE selmevex");
                Assert.True(lFactory.DoesLicenseFileExist);
            });
        }

        /// <summary>
        /// Runs a test, then deletes the licence file, the activation code record and the licence
        /// folders it created.
        /// </summary>
        internal static void InLicenseFolder(ProductFactory factory, Action test)
        {
            string lFolder = factory.LicenseFolderPath;
            // The licence folder, its parent and its grandparent are recorded with their prior
            // existence, so cleanup removes only the folders the test created.
            string[] lFolders = { lFolder, Path.GetDirectoryName(lFolder), Path.GetDirectoryName(Path.GetDirectoryName(lFolder)) };
            bool[] lExisted = lFolders.Select(Directory.Exists).ToArray();
            try
            {
                test();
            }
            finally
            {
                // Runs in finally, so cleanup also happens when an assertion in the test throws.
                File.Delete(factory.LicenseFilePath);
                File.Delete(Path.Combine(lFolder, "activationcode.txt"));
                // The loop goes from the innermost folder outwards, so removing a child can leave
                // its parent empty enough to be removed next; if only the grandparent existed
                // beforehand, the other two are deleted and the grandparent is kept.
                for (int i = 0; i < lFolders.Length; i++)
                {
                    if (!lExisted[i] && !Directory.EnumerateFileSystemEntries(lFolders[i]).Any())
                    {
                        Directory.Delete(lFolders[i]);
                    }
                }
            }
        }
    }
}
