using System.Windows;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Globals defined for the NOM LicenseManager application. 
    /// </summary>
    public static class Option
    {
        /// <summary>
        /// Desired center of the window when the application launches. 
        /// </summary>
        public static Point? DesiredCenter;
        /// <summary>
        /// Public static fields: any code in the application can read or change these at any time.
        /// </summary>
        public static bool AutoQuit;
        public static bool LicenseSettingsChanged;
    }
}
