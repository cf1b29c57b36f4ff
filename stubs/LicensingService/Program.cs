// Starts the licensing web service stand-in (CustomerActivationService) on the address given on the
// command line, e.g. LicensingService.exe http://127.0.0.1:8731/CustomerActivationService.svc
using System;
using System.ServiceModel;
using Selmevex.Core.License;

namespace Selmevex.LicensingService
{
    /// <summary>
    /// Hosts the licensing service stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Serves at args[0] until Enter is pressed.
        /// </summary>
        public static void Main(string[] args)
        {
            using (Open(new Uri(args[0])))
            {
                Console.WriteLine("Licensing service stand-in at {0}; press Enter to stop.", args[0]);
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Opens the stand-in at an http address with a BasicHttpBinding endpoint.
        /// </summary>
        public static ServiceHost Open(Uri address)
        {
            ServiceHost lHost = new ServiceHost(typeof(CustomerActivationService), address);
            lHost.AddServiceEndpoint(typeof(ICustomerActivationService), new BasicHttpBinding(), "");
            lHost.Open();
            return lHost;
        }
    }
}
