using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Selmevex.BootStrapper.Debugging;
using Selmevex.BootStrapper.ViewModel;

[assembly: BootstrapperApplication(typeof(Selmevex.BootStrapper.SelmevexBA))]

namespace Selmevex.BootStrapper
{
    /// <summary>
    /// The bootstrapper application that Burn loads (BootstrapperCore.config names this assembly).
    /// Burn runs Run() on the BA's own thread.
    /// </summary>
    public class SelmevexBA : BootstrapperApplication
    {
        /// <summary>
        /// Shows the wizard until its window closes, then quits Burn with the last error code.
        /// </summary>
        protected override void Run()
        {
            this.Engine.Log(LogLevel.Standard, "AutoDebugAttacher: " + AutoDebugAttacher.Attach());
            EngineViewModel lEngineViewModel = new EngineViewModel(this);
            MainWindow lMainWindow = new MainWindow(lEngineViewModel);
            lMainWindow.Closed += (sender, e) => lMainWindow.Dispatcher.InvokeShutdown();
            lMainWindow.Show();
            lEngineViewModel.CloseSplashScreen();
            Dispatcher.Run();
            this.Engine.Quit(lEngineViewModel.LastErrorCode);
        }
    }
}
