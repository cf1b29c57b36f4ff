using System;
using System.IO;
using Rlm;

namespace Selmevex.Core.License
{
    /// <summary>
    /// The RLM licence engine's calls for one MachineLicenseInfo (checkout, floating server test,
    /// hardware ids), and the activation code record and computer id the service check uses.
    /// </summary>
    public class LicenseManager : IDisposable
    {
        private readonly MachineLicenseInfo mMachineLicenseInfo;

        /// <summary>
        /// Creates a licence manager over the given machine info.
        /// </summary>
        public LicenseManager(MachineLicenseInfo machineLicenseInfo)
        {
            mMachineLicenseInfo = machineLicenseInfo;
        }

        /// <summary>
        /// The activation code recorded on this machine, or null when none is.
        /// </summary>
        public static string A
        {
            get { return File.Exists(ActivationCodeRecordPath) ? File.ReadAllText(ActivationCodeRecordPath) : null; }
        }

        /// <summary>
        /// Records an activation code after its activation; null clears the record.
        /// </summary>
        public static void B(string activationCode)
        {
            if (activationCode == null)
            {
                File.Delete(ActivationCodeRecordPath);
                return;
            }
            Directory.CreateDirectory(MachineLicenseInfo.Instance.ProductFactory.LicenseFolderPath);
            File.WriteAllText(ActivationCodeRecordPath, activationCode);
        }

        /// <summary>
        /// This machine's computer id.
        /// </summary>
        public static string E
        {
            get
            {
                MachineLicenseInfo lInfo = MachineLicenseInfo.Instance;
                return ComputerIdEncoder.Encode(lInfo.MachineHash, lInfo.MacAddress, lInfo.Dongle, lInfo.VMType);
            }
        }

        private static string ActivationCodeRecordPath
        {
            get { return Path.Combine(MachineLicenseInfo.Instance.ProductFactory.LicenseFolderPath, "activationcode.txt"); }
        }

        /// <summary>
        /// Checks out the running product's licence and keeps its bits and trial days. A refusal
        /// throws with its text when errorPopUp is set, else returns false.
        /// </summary>
        public bool TryCheckoutAppLicense(bool errorPopUp)
        {
            ProductFactory lFactory = mMachineLicenseInfo.ProductFactory;
            int lOptions;
            int lDaysLeft;
            string lRefusal = RlmEngine.Checkout(lFactory.LicenseFolderPath, lFactory.ProductEditionName, mMachineLicenseInfo.Version, out lOptions, out lDaysLeft);
            if (lRefusal != null)
            {
                if (errorPopUp)
                {
                    throw new Exception(lRefusal);
                }
                return false;
            }
            mMachineLicenseInfo.Bit = lOptions;
            mMachineLicenseInfo.RemainingDays = lDaysLeft;
            mMachineLicenseInfo.TrialMode = lDaysLeft > 0;
            return true;
        }

        /// <summary>
        /// Throws with the refusal's text unless the floating licence server answers.
        /// </summary>
        public void TestFloatingLicenseServer()
        {
            string lRefusal = RlmEngine.TestServer(mMachineLicenseInfo.FloatingLicenseHost, mMachineLicenseInfo.FloatingLicensePort);
            if (lRefusal != null)
            {
                throw new Exception(lRefusal);
            }
        }

        /// <summary>
        /// Reads the hardware ids (machine hash, MAC address, dongle, VM type) into the machine info.
        /// </summary>
        public void DetectHardWare()
        {
            mMachineLicenseInfo.MachineHash = RlmEngine.HostId("hash");
            mMachineLicenseInfo.MacAddress = RlmEngine.HostId("ether");
            mMachineLicenseInfo.Dongle = RlmEngine.HostId("dongle");
            mMachineLicenseInfo.VMType = RlmEngine.HostId("vm");
        }

        /// <summary>
        /// Ends the licence engine session; the RLM calls used hold no handle, so nothing is released.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
