// Stand-in for the RLM licence engine (the vendor's native library, which is not served): only the
// calls LicenseManager makes. It is a licence server that grants nothing: every checkout and every
// floating server test is refused with the refusal's text. Host ids are read from this machine.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Rlm
{
    /// <summary>
    /// The RLM calls the licence manager needs: checkout, floating server test and host ids.
    /// </summary>
    public static class RlmEngine
    {
        /// <summary>
        /// Checks out a product from the licences in licensePath. Returns the refusal's text, or null
        /// with the licence's option bits and days left when granted; this stand-in grants nothing.
        /// </summary>
        public static string Checkout(string licensePath, string product, string version, out int options, out int daysLeft)
        {
            options = 0;
            daysLeft = 0;
            bool lHasLicenseFile = Directory.Exists(licensePath) && Directory.GetFiles(licensePath, "*.lic").Length > 0;
            return string.Format("No license for {0} {1}: {2} {3}.", product, version,
                lHasLicenseFile ? "this RLM stand-in grants no license from" : "no license file in", licensePath);
        }

        /// <summary>
        /// Tests a floating licence server. Returns the refusal's text; this stand-in accepts no server.
        /// </summary>
        public static string TestServer(string host, int port)
        {
            try
            {
                using (new TcpClient(host, port))
                {
                    return string.Format("{0}:{1} answered, but this RLM stand-in accepts no floating license server.", host, port);
                }
            }
            catch (SocketException lExc)
            {
                return string.Format("Cannot reach the floating license server {0}:{1}: {2}", host, port, lExc.Message);
            }
        }

        /// <summary>
        /// A host id of this machine: "ether" (MAC address), "hash" (machine hash), "dongle" (null:
        /// no dongle driver here) or "vm" ("none": no virtual machine detection here).
        /// </summary>
        public static string HostId(string type)
        {
            switch (type)
            {
                case "ether":
                    return NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Select(n => n.GetPhysicalAddress().ToString())
                        .FirstOrDefault(a => a.Length == 12);
                case "hash":
                    string lMachineData = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.VersionString;
                    using (SHA1 lSha = SHA1.Create())
                    {
                        byte[] lHash = lSha.ComputeHash(Encoding.UTF8.GetBytes(lMachineData));
                        return BitConverter.ToString(lHash, 0, 8).Replace("-", "");
                    }
                case "vm":
                    return "none";
                default:
                    return null;
            }
        }
    }
}
