namespace Selmevex.BootStrapper.ViewModel
{
    /// <summary>
    /// Command-ID's
    /// </summary>
    public enum CommandId
    {
        /// <summary>
        /// Accept command-id.
        /// </summary>
        Accept,

        /// <summary>
        /// Help command-id.
        /// </summary>
        Help,

        /// <summary>
        /// Back command-id.
        /// </summary>
        Back,

        /// <summary>
        /// Install command-id.
        /// </summary>
        Install,

        /// <summary>
        /// Repair command-id.
        /// </summary>
        Repair,

        /// <summary>
        /// Uninstall command-id.
        /// </summary>
        Uninstall,

        /// <summary>
        /// Cancel command-id.
        /// </summary>
        Cancel,

        /// <summary>
        /// Exit command-id.
        /// </summary>
        Exit,

        /// <summary>
        /// Next command-id.
        /// </summary>
        Next,
    }
}
