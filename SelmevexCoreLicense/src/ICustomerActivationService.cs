using System.ServiceModel;

namespace Selmevex.Core.License
{
    /// <summary>
    /// The licensing web service; its address comes from the app's system.serviceModel client endpoint.
    /// </summary>
    [ServiceContract]
    public interface ICustomerActivationService
    {
        /// <summary>
        /// Activates the query's code on its computer; Result is the licence file text. A refusal is
        /// a FaultException.
        /// </summary>
        [OperationContract]
        ActivationResult ActivateProduct(CustomerQueryRequest query);

        /// <summary>
        /// Deactivates the query's code on its computer. A refusal is a FaultException.
        /// </summary>
        [OperationContract]
        void DeactivateProduct(CustomerQueryRequest query);

        /// <summary>
        /// Answers a message so that answering the answer gives back the message.
        /// </summary>
        [OperationContract]
        string HandShakeTest(string message);
    }
}
