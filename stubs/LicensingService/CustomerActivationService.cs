// Stand-in for the licensing web service behind ICustomerActivationService (the vendor's service is
// not reachable here). It is a licence server that grants nothing: every activation and deactivation
// is refused with a FaultException; HandShakeTest answers the reversed message, so answering the
// answer gives back the message.
using System.Linq;
using System.ServiceModel;
using Selmevex.Core.License;

namespace Selmevex.LicensingService
{
    /// <summary>
    /// The refusing licensing service.
    /// </summary>
    // Mono hands a thrown FaultException's text to the client only with exception details on.
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class CustomerActivationService : ICustomerActivationService
    {
        /// <summary>
        /// Refuses the activation.
        /// </summary>
        public ActivationResult ActivateProduct(CustomerQueryRequest query)
        {
            throw Refusal(query, "activates");
        }

        /// <summary>
        /// Refuses the deactivation.
        /// </summary>
        public void DeactivateProduct(CustomerQueryRequest query)
        {
            throw Refusal(query, "deactivates");
        }

        /// <summary>
        /// The message reversed.
        /// </summary>
        public string HandShakeTest(string message)
        {
            return new string(message.Reverse().ToArray());
        }

        private static FaultException Refusal(CustomerQueryRequest query, string operation)
        {
            return new FaultException(string.Format("Activation code {0} is refused for computer {1}: this licensing service stand-in {2} nothing.", query.ActivationCode, query.ComputerId, operation));
        }
    }
}
