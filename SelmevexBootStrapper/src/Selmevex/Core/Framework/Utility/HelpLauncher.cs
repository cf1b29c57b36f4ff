/*
 * Opens a help document only when the registry has an OpenWithList key for the .pdf extension;
 * otherwise it shows a message asking the user to install a PDF viewer.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace Selmevex.Core.Framework.Utility
{
    public static class HelpLauncher
    {
        public static void ShowHelp(string helpFilePath)
        {
            RegistryKey fileExtKey = Registry.ClassesRoot.OpenSubKey(".pdf\\OpenWithList");
            
            if (fileExtKey != null)
            {
                // Only the key's existence matters, so it is released at once and no values are
                // read from it.
                fileExtKey.Dispose();
                Process process = new Process {EnableRaisingEvents = false};
                process.StartInfo.FileName = helpFilePath;
                process.Start();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(
                    "A PDF viewer could not be found on this computer. Please install Adobe PDF Reader to view help documents.");
            }
        }
    }
}
