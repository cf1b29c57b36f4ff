/*
 * Static operations behind the licence pages, each taking the MachineLicenseInfo to act on and
 * letting failures propagate to the caller. ConfigureFloatingLicense and ActivateLicenseCode store
 * new values on the info object, talk to the floating server or the licensing service, and write
 * the result through the product factory. DetectHardware only runs hardware detection through a
 * short-lived LicenseManager. All but DetectHardware raise Option.LicenseSettingsChanged, which
 * App.OnExit turns into a cross-process signal.
 */
using System;
using System.IO;
using System.Windows;
using LicenseManager;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace Selmevex.Core.License
{
    public static class LicensingTasks
    {
        public static void ConfigureFloatingLicense(string floatingLicenseHost, string portNumber, MachineLicenseInfo machineLicenseInfo)
        {
            // The host is assigned before int.Parse runs, so a port of "abc" throws after the host
            // is set but leaves the port unchanged and the settings flag unraised.
            machineLicenseInfo.FloatingLicenseHost = floatingLicenseHost; machineLicenseInfo.FloatingLicensePort = int.Parse(portNumber);

            // Raised before the server test, so the change is still signalled at exit even if
            // TestFloatingLicenseServer throws and the parameters are never written.
            Option.LicenseSettingsChanged = true;

            using (LicenseManager lm = new LicenseManager(machineLicenseInfo))
            {
                lm.TestFloatingLicenseServer();
                machineLicenseInfo.ProductFactory.WriteFloatingLicenseConnectionParameters();
            }
        }
        public static void ActivateLicenseCode(string enteredActivationCode, MachineLicenseInfo machineLicenseInfo)
        {
            // Normalised before validation; for example " ab12-cd " becomes "AB12-CD".
            machineLicenseInfo.ActivationCode = enteredActivationCode.Trim().ToUpper();
            machineLicenseInfo.ProductFactory.ValidateActivationCode(); //throws exception if format invalid
            var lQuery = WcfServiceCallHelper.GetCustomerQueryRequest();

            ICustomerActivationService lService = WcfServiceCallHelper.CreateServiceChannel<ICustomerActivationService>();

            // If ActivateProduct throws, no licence file is written and the settings flag stays as
            // it was.
            var lResult = lService.ActivateProduct(lQuery);
            ((IClientChannel)lService).Close();
            using (LicenseManager lm = new LicenseManager(machineLicenseInfo))
            {
                machineLicenseInfo.ProductFactory.WriteManualLicenseFile(lResult.Result);

            }

            // The flag is raised only after the licence file has been written.
            Option.LicenseSettingsChanged = true;
            LicenseManager.B(machineLicenseInfo.ActivationCode);
        }
        /// <summary>
        /// Asks the licensing service to deactivate the recorded activation code on this computer; on
        /// success the licence file and the record are removed. A refusal (FaultException) propagates
        /// and leaves both.
        /// </summary>
        public static void DeactivateLicense(MachineLicenseInfo machineLicenseInfo)
        {
            // The code to deactivate is the one recorded when it was activated.
            machineLicenseInfo.ActivationCode = LicenseManager.A;
            var lQuery = WcfServiceCallHelper.GetCustomerQueryRequest();

            ICustomerActivationService lService = WcfServiceCallHelper.CreateServiceChannel<ICustomerActivationService>();

            lService.DeactivateProduct(lQuery);
            ((IClientChannel)lService).Close();
            // File.Delete does not throw when the file is already absent.
            File.Delete(machineLicenseInfo.ProductFactory.LicenseFilePath);
            LicenseManager.B(null);
            Option.LicenseSettingsChanged = true;
        }
        public static void DetectHardware(MachineLicenseInfo machineLicenseInfo)
        {

            using (LicenseManager lm = new LicenseManager(machineLicenseInfo))
            {
                lm.DetectHardWare();
            }
        }
    }
}
