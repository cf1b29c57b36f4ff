using System.Threading;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Named events other processes can wait on.
    /// </summary>
    public static class LicenseNamedEvent
    {
        /// <summary>
        /// Set once the licence manager has checked out a licence.
        /// </summary>
        public static readonly EventWaitHandle LicMgrGotLicense = new EventWaitHandle(false, EventResetMode.ManualReset, "SelmevexLicMgrGotLicense");

        /// <summary>
        /// Set after each background task of a page.
        /// </summary>
        public static readonly EventWaitHandle BackGroundTaskComplete = new EventWaitHandle(false, EventResetMode.AutoReset, "SelmevexLicMgrBackGroundTaskComplete");
    }
}
