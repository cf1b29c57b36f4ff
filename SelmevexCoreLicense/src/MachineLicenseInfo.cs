using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Selmevex.Core.License
{
    /// <summary>
    /// This machine's licence state: the product factory of the running mode, the floating licence
    /// settings kept in its licence file, the hardware ids and what the last checkout granted.
    /// </summary>
    public class MachineLicenseInfo
    {
        /// <summary>
        /// The one instance the app's windows, pages and converters share.
        /// </summary>
        public static readonly MachineLicenseInfo Instance = new MachineLicenseInfo();

        /// <summary>
        /// Starts in workstation mode and reads this machine's hardware ids.
        /// </summary>
        public MachineLicenseInfo()
        {
            UpdateProductFactory(ApplicationMode.Workstation);
            using (LicenseManager lLicenseManager = new LicenseManager(this))
            {
                lLicenseManager.DetectHardWare();
            }
        }

        /// <summary>
        /// The factory of the running mode.
        /// </summary>
        public ProductFactory ProductFactory { get; private set; }

        /// <summary>
        /// Switches to the factory of a mode and reads the floating licence settings from its licence
        /// file (RLM's HOST line: host and port; ISV line: port=vendor port).
        /// </summary>
        public void UpdateProductFactory(ApplicationMode applicationMode)
        {
            ProductFactory = new ProductFactory(applicationMode, this);
            FloatingLicenseHost = null;
            FloatingLicensePort = 5053; // RLM's default port
            FloatingLicenseSelmevexPort = 0;
            FoundLicenseSelmevexPortInLicenseFile = false;
            if (!ProductFactory.DoesLicenseFileExist)
            {
                return;
            }
            foreach (string lLine in File.ReadAllLines(ProductFactory.LicenseFilePath))
            {
                string[] lParts = lLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                Match lIsvPort = Regex.Match(lLine, @"^ISV\s.*\bport=(\d+)");
                if (lLine.StartsWith("HOST ") && lParts.Length > 1)
                {
                    FloatingLicenseHost = lParts[1];
                    if (lParts.Length > 3)
                    {
                        FloatingLicensePort = int.Parse(lParts[3]);
                    }
                }
                else if (lIsvPort.Success)
                {
                    FloatingLicenseSelmevexPort = int.Parse(lIsvPort.Groups[1].Value);
                    FoundLicenseSelmevexPortInLicenseFile = true;
                }
            }
        }

        /// <summary>
        /// The floating licence server's host, or null when none is set.
        /// </summary>
        public string FloatingLicenseHost { get; set; }

        /// <summary>
        /// The floating licence server's RLM port.
        /// </summary>
        public int FloatingLicensePort { get; set; }

        /// <summary>
        /// The floating licence server's vendor (selmevex) port; 0 when not known.
        /// </summary>
        public int FloatingLicenseSelmevexPort { get; set; }

        /// <summary>
        /// Whether the vendor port is known from the licence file.
        /// </summary>
        public bool FoundLicenseSelmevexPortInLicenseFile { get; set; }

        /// <summary>
        /// The activation code being activated.
        /// </summary>
        public string ActivationCode { get; set; }

        /// <summary>
        /// The machine hash host id.
        /// </summary>
        public string MachineHash { get; set; }

        /// <summary>
        /// The MAC address host id.
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// The dongle id, or null when no dongle is found.
        /// </summary>
        public string Dongle { get; set; }

        /// <summary>
        /// The virtual machine type, "none" on a physical machine.
        /// </summary>
        public string VMType { get; set; }

        /// <summary>
        /// Whether a dongle was found.
        /// </summary>
        public bool HasDetectedDongle
        {
            get { return !string.IsNullOrEmpty(Dongle); }
        }

        /// <summary>
        /// The licence manager's version.
        /// </summary>
        public string Version
        {
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// Whether the checked-out licence is a trial.
        /// </summary>
        public bool TrialMode { get; set; }

        /// <summary>
        /// The days left of a trial licence.
        /// </summary>
        public int RemainingDays { get; set; }

        /// <summary>
        /// The option bits of the checked-out licence.
        /// </summary>
        public int Bit { get; set; }
    }
}
