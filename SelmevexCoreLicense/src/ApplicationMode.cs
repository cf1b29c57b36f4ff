namespace Selmevex.Core.License
{
    /// <summary>
    /// Where the licence manager runs; App.GuessApplicationMode picks it from the exe's folder.
    /// </summary>
    public enum ApplicationMode
    {
        /// <summary>
        /// A workstation: the mode that holds when no other matches.
        /// </summary>
        Workstation,

        /// <summary>
        /// The CAD Transformer web server (the exe runs from CadTransformerWebInterface\bin).
        /// </summary>
        CADTransformerWebServer,

        /// <summary>
        /// The RLM floating licence server (rlm.exe beside the exe).
        /// </summary>
        RlmLicenseServer
    }
}
