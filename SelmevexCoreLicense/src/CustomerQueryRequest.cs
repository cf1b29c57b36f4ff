namespace Selmevex.Core.License
{
    /// <summary>
    /// What the licensing service is asked about: an activation code on a computer.
    /// </summary>
    public class CustomerQueryRequest
    {
        /// <summary>
        /// The activation code.
        /// </summary>
        public string ActivationCode { get; set; }

        /// <summary>
        /// The computer id (LicenseManager.E).
        /// </summary>
        public string ComputerId { get; set; }
    }
}
