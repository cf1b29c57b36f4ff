/*
 * Chooses the licensing product mode from where the executable sits, applies command-line options,
 * and on exit signals other processes when licence settings changed. OnStartup runs
 * GuessApplicationMode before ArgumentParser, so the mode is settled before options are parsed and
 * before the first window is shown. A folder path containing \CadTransformerWebInterface\bin wins
 * over a neighbouring rlm.exe, and with neither the product factory is left as it was. OnExit
 * opens a named manual-reset event whose name comes from the current product factory, and sets it
 * only if Option.LicenseSettingsChanged was raised during the session.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using LicenseManager;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void GuessApplicationMode()
        {
            String lExeDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The match is case-insensitive and can hit anywhere in the directory path, so for
            // example C:\Sites\cadtransformerwebinterface\bin\tools still selects web server mode.
            Regex lFindWebServerBinString = new Regex(@"\\CadTransformerWebInterface\\bin", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Match lMatch = lFindWebServerBinString.Match(lExeDirectory);
            if (lMatch.Success)
            {
                MachineLicenseInfo.Instance.UpdateProductFactory(ApplicationMode.CADTransformerWebServer);
                return;
            }
            else if (File.Exists(Path.Combine(lExeDirectory, "rlm.exe")))
            {                
                MachineLicenseInfo.Instance.UpdateProductFactory(ApplicationMode.RlmLicenseServer);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            GuessApplicationMode();
            new ArgumentParser(e.Args); //sets global options so no need hold onto a reference to this parser
            base.OnStartup(e);
        }
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                if (Option.LicenseSettingsChanged)
                {
                    var lEventName = MachineLicenseInfo.Instance.ProductFactory.LicenseChangedEventName;
                    // A named event is visible to other processes, and manual reset keeps it
                    // signalled for every waiter until someone resets it.
                    EventWaitHandle lSignalEvent = new EventWaitHandle(false, EventResetMode.ManualReset, lEventName);
                    lSignalEvent.Set();
                }
            }
            catch (Exception)
            {
                //Insure that faults in signalling dont propagate up
            }
            
            base.OnExit(e);
        }
    }
}
