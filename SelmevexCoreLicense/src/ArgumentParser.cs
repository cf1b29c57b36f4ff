using System;
using System.Windows;
using Selmevex.Core.License;

namespace LicenseManager
{
    /// <summary>
    /// Turns the name=value command-line arguments into the global options.
    /// </summary>
    public class ArgumentParser
    {
        /// <summary>
        /// center=x,y sets Option.DesiredCenter; autoquit=true|false sets Option.AutoQuit;
        /// licensecode=code activates the code; floatinglicenseserver=host with floatinglicenseport=port
        /// connects to that server. A failure is dropped, so the window still opens.
        /// </summary>
        public ArgumentParser(string[] args)
        {
            string lFloatingLicenseServer = null;
            string lFloatingLicensePort = null;
            try
            {
                foreach (string lArg in args)
                {
                    string[] lPair = lArg.Split(new[] { '=' }, 2);
                    string lValue = lPair.Length > 1 ? lPair[1] : null;
                    switch (lPair[0].ToLowerInvariant())
                    {
                        case "center":
                            Option.DesiredCenter = Point.Parse(lValue);
                            break;
                        case "autoquit":
                            Option.AutoQuit = bool.Parse(lValue);
                            break;
                        case "licensecode":
                            LicensingTasks.ActivateLicenseCode(lValue, MachineLicenseInfo.Instance);
                            break;
                        case "floatinglicenseserver":
                            lFloatingLicenseServer = lValue;
                            break;
                        case "floatinglicenseport":
                            lFloatingLicensePort = lValue;
                            break;
                    }
                }
                if (lFloatingLicenseServer != null)
                {
                    LicensingTasks.ConfigureFloatingLicense(lFloatingLicenseServer, lFloatingLicensePort, MachineLicenseInfo.Instance);
                }
            }
            catch (Exception)
            {
                // The landing page's checkout then shows the licence state.
            }
        }
    }
}
