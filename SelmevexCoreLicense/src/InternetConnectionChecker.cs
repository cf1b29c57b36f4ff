/*
 * Runs a fixed sequence of network diagnostics and records each step as a line of text in the
 * static Results list, which ConnectionStatsPage reads. Constructing an instance clears the list.
 * CheckConnectivity then resolves two host names, fetches three pages over HTTP and HTTPS, and
 * finally round-trips a handshake with the licensing service. Each check runs inside
 * ExceptionSafeWrapper, so a failure adds an exception line and the sequence continues with the
 * next check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Selmevex.Core.License
{
    public class InternetConnectionChecker
    {
        /// <summary>
        /// Static and shared by all instances, so a new checker wipes whatever earlier runs wrote.
        /// </summary>
        public static List<string> Results = new List<string>();
        public InternetConnectionChecker()
        {
            Results.Clear();
        }

        void ExceptionSafeWrapper(Action a)
        {
            try
            {
                a();
            }
            catch (Exception exc)
            {
                Results.Add("Exception encountered " + exc.Message);
            }
        }

        void CheckDnsResolving(string hostname)
        {
            Results.Add("DNS resolving " + hostname);
            ExceptionSafeWrapper(() =>
            {
                IPHostEntry lHostEntry = Dns.GetHostEntry(hostname);

                foreach (var aIpEntry in lHostEntry.AddressList)
                {
                    Results.Add("Ip Found " + aIpEntry);
                }
            });
        }
        void AttemptToFetchPage(string uri, string validateResponseContent)
        {
            ExceptionSafeWrapper(() =>
            {
                // The target is logged inside the wrapper before the request is made, so any
                // exception line follows the target it belongs to.
                Results.Add("Attempting connection to \n"+uri);

                var request = WebRequest.Create(uri);
                String lResponseContent;
                using (var response = request.GetResponse())
                using (StreamReader lReader = new StreamReader(response.GetResponseStream()))
                {
                    lResponseContent = lReader.ReadToEnd();
                }
                Results.Add("Connection was successful");
                // A null or empty expected string skips content validation, so only reaching the
                // server and reading the body is checked.
                if (!string.IsNullOrEmpty(validateResponseContent))
                {
                    string lValidationResults = lResponseContent.Contains(validateResponseContent) ? LicenseMsg.WebRequestResponseValidated : "Response validation failed";
                    Results.Add(lValidationResults);
                }
            });
        }

        void AttemptLicensingServiceHandShake()
        {
            ExceptionSafeWrapper(() =>
            {
                Results.Add("Attempting to handshake with licensing service");

                ICustomerActivationService lService = WcfServiceCallHelper.CreateServiceChannel<ICustomerActivationService>();
                // A fresh GUID makes each run's message unique. The handshake counts as good only
                // if two HandShakeTest calls in a row give the original back, and a mismatch adds
                // no line.
                string message1 = Guid.NewGuid().ToString();
               
                string message2 = lService.HandShakeTest(message1);
                string message3 = lService.HandShakeTest(message2);

                ((IClientChannel)lService).Close();

                if (message1 == message3)
                {
                    Results.Add(LicenseMsg.LicensingServiceHandshakeOk);
                }
                
            });
        }
        

        public void CheckConnectivity()
        {
            try
            {
                CheckDnsResolving("www.google.com");
                CheckDnsResolving("licensing.selmevex.example");
                AttemptToFetchPage("http://www.google.com", null);
                AttemptToFetchPage("https://www.google.com", null);
                AttemptToFetchPage("https://licensing.selmevex.example/connectiontest/sample.txt", "354B3465-7459-49C5-A12F-6D2FD3E13202");
                AttemptLicensingServiceHandShake();
            }
            catch (Exception exc)
            {
                Results.Add("Exception encountered" + exc.Message);
            }

        }
    }
}
