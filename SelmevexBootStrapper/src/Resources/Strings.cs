namespace Selmevex.BootStrapper.Resources
{
    /// <summary>
    /// The bundle names that EngineViewModel.SetupProduct matches WixBundleName against, by prefix.
    /// No name is a prefix of one checked after it.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Bundle name of the floating licence server.
        /// </summary>
        public const string FLSBundleName = "Selmevex Core Floating License Server";

        /// <summary>
        /// Bundle name of the server.
        /// </summary>
        public const string ServerBundleName = "Selmevex Core Server";

        /// <summary>
        /// Bundle name of the workstation.
        /// </summary>
        public const string WorkstationBundleName = "Selmevex Core Workstation";

        /// <summary>
        /// Bundle name of the OEM workstation.
        /// </summary>
        public const string CoreOEMBundleName = "Selmevex CoreOEM";

        /// <summary>
        /// Bundle name of the CATIA integration.
        /// </summary>
        public const string CatiaIntegrationBundleName = "Selmevex CATIA Integration";
    }
}
