using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Selmevex.Core.License
{
    /// <summary>
    /// What differs between the products of the application modes: name, licence folder, licence
    /// bits, activation code form and the licence file writes.
    /// </summary>
    public class ProductFactory
    {
        private readonly MachineLicenseInfo mMachineLicenseInfo;
        private readonly string mLicenseSubFolder;

        /// <summary>
        /// Creates the factory of a mode over the machine's licence info.
        /// </summary>
        public ProductFactory(ApplicationMode applicationMode, MachineLicenseInfo machineLicenseInfo)
        {
            ApplicationMode = applicationMode;
            mMachineLicenseInfo = machineLicenseInfo;
            switch (applicationMode)
            {
                case ApplicationMode.CADTransformerWebServer:
                    mLicenseSubFolder = "Server";
                    ProductEditionName = "Selmevex Core Server";
                    CriticalBits = 0x02;
                    CanConnectToFloatingLicenseServer = true;
                    break;
                case ApplicationMode.RlmLicenseServer:
                    mLicenseSubFolder = "FloatingLicenseServer";
                    ProductEditionName = "Selmevex Core Floating License Server";
                    break;
                default:
                    mLicenseSubFolder = "Workstation";
                    ProductEditionName = "Selmevex Core Workstation";
                    CriticalBits = 0x01;
                    CanConnectToFloatingLicenseServer = true;
                    break;
            }
        }

        /// <summary>
        /// The mode this factory serves.
        /// </summary>
        public ApplicationMode ApplicationMode { get; private set; }

        /// <summary>
        /// The product's name as the window title and the pages show it.
        /// </summary>
        public string ProductEditionName { get; private set; }

        /// <summary>
        /// The licence bits that must all be granted for the product to run.
        /// </summary>
        public int CriticalBits { get; private set; }

        /// <summary>
        /// Whether the product can take its licence from a floating licence server.
        /// </summary>
        public bool CanConnectToFloatingLicenseServer { get; private set; }

        /// <summary>
        /// The form of an activation code: X is a letter or digit, other characters stand as they are.
        /// </summary>
        public string ActivationCodeFormType
        {
            get { return "XXXXX-XXXXX-XXXXX-XXXXX"; }
        }

        /// <summary>
        /// The product's licence folder, where the bootstrapper looks for the licence file too.
        /// </summary>
        public string LicenseFolderPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Selmevex", "License", mLicenseSubFolder); }
        }

        /// <summary>
        /// The product's licence file in its licence folder.
        /// </summary>
        public string LicenseFilePath
        {
            get { return Path.Combine(LicenseFolderPath, "selmevex.lic"); }
        }

        /// <summary>
        /// Whether the licence file exists.
        /// </summary>
        public bool DoesLicenseFileExist
        {
            get { return File.Exists(LicenseFilePath); }
        }

        /// <summary>
        /// The named event App.OnExit sets when the licence settings changed.
        /// </summary>
        public string LicenseChangedEventName
        {
            get { return "Selmevex" + mLicenseSubFolder + "LicenseChanged"; }
        }

        /// <summary>
        /// Throws when MachineLicenseInfo.ActivationCode does not have the ActivationCodeFormType form.
        /// </summary>
        public void ValidateActivationCode()
        {
            string lPattern = "^" + ActivationCodeFormType.Replace("X", "[A-Z0-9]") + "$";
            if (mMachineLicenseInfo.ActivationCode == null || !Regex.IsMatch(mMachineLicenseInfo.ActivationCode, lPattern))
            {
                throw new FormatException(string.Format("The activation code must have the form {0}.", ActivationCodeFormType));
            }
        }

        /// <summary>
        /// Writes the given licence text as the licence file.
        /// </summary>
        public void WriteManualLicenseFile(string licenseText)
        {
            Directory.CreateDirectory(LicenseFolderPath);
            File.WriteAllText(LicenseFilePath, licenseText);
        }

        /// <summary>
        /// Writes the floating licence server's host and port, and the vendor port when known, into
        /// the licence file.
        /// </summary>
        public void WriteFloatingLicenseConnectionParameters()
        {
            WriteHostAndIsvLines(mMachineLicenseInfo.FloatingLicenseHost, mMachineLicenseInfo.FloatingLicensePort,
                mMachineLicenseInfo.FoundLicenseSelmevexPortInLicenseFile ? mMachineLicenseInfo.FloatingLicenseSelmevexPort : 0);
        }

        /// <summary>
        /// Sets the RLM port and the vendor (selmevex) port in the floating licence server's licence file.
        /// </summary>
        public void UpdateFloatingLicenseServicePortNumbers(int rlmPort, int selmevexPort)
        {
            WriteHostAndIsvLines(mMachineLicenseInfo.FloatingLicenseHost ?? Environment.MachineName, rlmPort, selmevexPort);
        }

        /// <summary>
        /// RLM's form: "HOST host hostid port" and "ISV selmevex ... port=N" (only when selmevexPort
        /// is above 0). Other lines, and the hostid of an existing HOST line, stay as they are.
        /// </summary>
        private void WriteHostAndIsvLines(string host, int port, int selmevexPort)
        {
            var lLines = new List<string>(DoesLicenseFileExist ? File.ReadAllLines(LicenseFilePath) : new string[0]);
            if (!lLines.Exists(l => l.StartsWith("HOST ")))
            {
                lLines.Insert(0, "HOST " + host + " ANY");
            }
            if (selmevexPort > 0 && !lLines.Exists(l => l.StartsWith("ISV ")))
            {
                lLines.Insert(1, "ISV selmevex");
            }
            for (int i = 0; i < lLines.Count; i++)
            {
                if (lLines[i].StartsWith("HOST "))
                {
                    string[] lParts = lLines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    lLines[i] = string.Join(" ", "HOST", host, lParts.Length > 2 ? lParts[2] : "ANY", port);
                }
                else if (selmevexPort > 0 && lLines[i].StartsWith("ISV "))
                {
                    lLines[i] = Regex.Replace(lLines[i], @"\s+port=\d+", "") + " port=" + selmevexPort;
                }
            }
            WriteManualLicenseFile(string.Join(Environment.NewLine, lLines) + Environment.NewLine);
        }
    }
}
