namespace Selmevex.Core.License
{
    /// <summary>
    /// The licensing service's answer to an activation.
    /// </summary>
    public class ActivationResult
    {
        /// <summary>
        /// The licence file text.
        /// </summary>
        public string Result { get; set; }
    }
}
