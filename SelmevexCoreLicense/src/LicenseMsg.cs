namespace Selmevex.Core.License
{
    /// <summary>
    /// The messages the licence manager shows.
    /// </summary>
    public static class LicenseMsg
    {
        /// <summary>
        /// Caption of the change licence page when a valid licence exists; {0} is the product.
        /// </summary>
        public const string ChangeLicenseForProduct = "Change the license settings of {0}:";

        /// <summary>
        /// Caption of the change licence page without a valid licence; {0} is the product.
        /// </summary>
        public const string NoValidLicenseWhatYouWantQuestion = "{0} has no valid license. What do you want to do?";

        /// <summary>
        /// The floating licence connection on the active licence page; {0} host, {1} port.
        /// </summary>
        public const string FlsConnectionMsgOnAboutPage = "Floating license server: {0}, port {1}";

        /// <summary>
        /// Shown when the licensing service refused the recorded activation code.
        /// </summary>
        public const string LicenseHasBeenDeactivated = "The license of this computer has been deactivated.";

        /// <summary>
        /// The connection test's line for a good handshake with the licensing service.
        /// </summary>
        public const string LicensingServiceHandshakeOk = "Handshake with the licensing service succeeded";

        /// <summary>
        /// The connection test's line for a page holding the expected content.
        /// </summary>
        public const string WebRequestResponseValidated = "Response validation succeeded";

        /// <summary>
        /// The name of the add-in of licence bit 0x80.
        /// </summary>
        public const string MBEWorksAddinName = "MBEWorks add-in";

        /// <summary>
        /// Shown when two of the floating licence server's ports are the same.
        /// </summary>
        public const string PortNumbersConflict = "The license server, vendor server and web server ports must all differ.";
    }
}
