using System;
using System.ServiceModel;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Calls to the licensing web service.
    /// </summary>
    public static class WcfServiceCallHelper
    {
        /// <summary>
        /// A channel to the service at the client endpoint of the running program's configuration.
        /// </summary>
        public static T CreateServiceChannel<T>()
        {
            return new ChannelFactory<T>("*").CreateChannel();
        }

        /// <summary>
        /// The query for MachineLicenseInfo.Instance's activation code on this computer.
        /// </summary>
        public static CustomerQueryRequest GetCustomerQueryRequest()
        {
            return new CustomerQueryRequest { ActivationCode = MachineLicenseInfo.Instance.ActivationCode, ComputerId = LicenseManager.E };
        }

        /// <summary>
        /// Asks the service about the recorded activation code (nothing is asked when none is). When
        /// the service refuses it, the record is cleared and onDeactivated runs; any other failure
        /// (no connection) is swallowed, as this runs on a pool thread.
        /// </summary>
        public static void Check(Action onDeactivated, string activationCode, Action<string> recordActivationCode, string computerId)
        {
            if (activationCode == null)
            {
                return;
            }
            try
            {
                ICustomerActivationService lService = CreateServiceChannel<ICustomerActivationService>();
                lService.ActivateProduct(new CustomerQueryRequest { ActivationCode = activationCode, ComputerId = computerId });
                ((IClientChannel)lService).Close();
            }
            catch (FaultException)
            {
                recordActivationCode(null);
                onDeactivated();
            }
            catch (Exception)
            {
            }
        }
    }
}
