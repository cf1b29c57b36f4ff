/*
 * Decides once, on first use, whether code runs in a designer (design-time license mode, the WPF
 * designer flag, or a devenv host process) and, if so, swaps EngineViewModel.Current for a
 * FakeEngineViewModel holding sample data.
 */
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;

namespace Selmevex.BootStrapper.Design
{
    public static class DesignMode
    {
        public static bool IsTrue;
        static DesignMode()
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                IsTrue = true;
            else if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                IsTrue = true;
            else if (Process.GetCurrentProcess().ProcessName == "devenv")
                IsTrue = true;

            if (IsTrue)
            {
                Selmevex.BootStrapper.ViewModel.EngineViewModel.Current = new FakeEngineViewModel();
            }
        }
    }
}
