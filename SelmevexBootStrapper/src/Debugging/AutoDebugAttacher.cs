/*
 * Attaches the Visual Studio debugger to the running process in managed and native modes, but only
 * when the WIXAUTOATTACH environment variable is exactly "1". AttachInner picks the first devenv
 * process whose main window title starts with the expected solution name. GetDTE then finds that
 * instance's automation object in the COM Running Object Table, and the debugger's local process
 * list is searched for the current process ID. Every outcome is reported as a returned string
 * rather than thrown.
 */
using EnvDTE90;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Selmevex.BootStrapper.Debugging
{
    /// <summary>
    /// Attach the visual studio debugger to the current running process
    /// </summary>
    public static class AutoDebugAttacher
    {
        private const string ENV_VARIABLE_NAME = "WIXAUTOATTACH";
        private const string EXPECTED_ENV_VARIABLE_VALUE = "1";
        private const string EXPECT_DEVENV_SOLUTION = "CoreInstallers";   //  Only attach to VS solution that has this value in the title

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);

        public static string Attach()
        {
            string strResult = System.Environment.GetEnvironmentVariable(ENV_VARIABLE_NAME);
            // Any other value, such as "true", skips attaching and nothing throws.
            if (!string.IsNullOrWhiteSpace(strResult) && strResult == EXPECTED_ENV_VARIABLE_VALUE)
            {
                return AttachInner();
            }
            else
            {
                return "WIXAUTOATTACH not declared";
            }
        }

        private static string AttachInner()
        {
            // Stays empty unless an exception is caught, so a successful attach and a missing
            // debug entry both return an empty string.
            string strResult = string.Empty;
            try
            {
                Process[] devenvProcesses = Process.GetProcessesByName("devenv");
                Process devenvProcess = null;
                foreach (var devenvProc in devenvProcesses)
                {
                    // The match is case-sensitive, and the first match in enumeration order wins;
                    // processes with no main window have an empty title and never match.
                    if (devenvProc.MainWindowTitle.StartsWith(EXPECT_DEVENV_SOLUTION))
                    {
                        devenvProcess = devenvProc;
                        break;
                    }
                }

                if (devenvProcess == null)
                {
                    return "Devenv process not located";
                }
                // Get EnvDTE instance
                dynamic envDTE = GetDTE(devenvProcess);
                if (envDTE == null)
                {
                    return "EnvDTE could not be found";
                }

                var debugProcesses = envDTE.Debugger.LocalProcesses;
                var currentProcessID = Process.GetCurrentProcess().Id;
                foreach (dynamic debugProcess in debugProcesses)
                {
                    if (debugProcess.ProcessID == currentProcessID)
                    {
                        // Debug 'debugProcess'
                        string[] environmentNamesToDebugOnDevenv = new[] { "Managed", "Native" };

                        ((EnvDTE90.Process3)debugProcess).Attach2(environmentNamesToDebugOnDevenv);
                        break;
                    }
                }


            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }

        /// <summary>
        /// Gets the COM object that represents the Visual Studio DTE.
        /// </summary>
        private static object GetDTE(Process devenvProcess)
        {
            IBindCtx bindCtx = null;
            IRunningObjectTable rot = null;
            IEnumMoniker enumMoniker = null;
            object retObject = null;

            try
            {
                int processId = devenvProcess.Id;
                // This is the exact display name the target instance registers, e.g.
                // "!VisualStudio.DTE.10.0:4242" for process 4242; an instance registered under
                // another version string is not found.
                string dteProgID = "!VisualStudio.DTE.10.0:" + processId.ToString();

                Marshal.ThrowExceptionForHR(CreateBindCtx(0, out bindCtx));
                bindCtx.GetRunningObjectTable(out rot);
                rot.EnumRunning(out enumMoniker);

                IMoniker[] moniker = new IMoniker[1];
                IntPtr numberFetched = IntPtr.Zero;
                // Fetches one moniker per call; Next returns 0 while it fetched one, and
                // IntPtr.Zero skips reporting the count.
                while (enumMoniker.Next(1, moniker, numberFetched) == 0)
                {
                    IMoniker runningObjectMoniker = moniker[0];

                    string name = null;

                    try
                    {
                        if (runningObjectMoniker != null)
                        {
                            runningObjectMoniker.GetDisplayName(bindCtx, null, out name);
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Do nothing, there is something in the ROT that we do not have access to.
                    }

                    // Ordinal, exact match; names left null by the access error are skipped.
                    if (!string.IsNullOrEmpty(name) && string.Equals(name, dteProgID, StringComparison.Ordinal))
                    {
                        Marshal.ThrowExceptionForHR(rot.GetObject(runningObjectMoniker, out retObject));
                        break;
                    }
                }
            }
            finally
            {
                // Runs on every path, including when ThrowExceptionForHR throws; with no match
                // retObject stays null, which AttachInner reports as EnvDTE not found.
                if (enumMoniker != null)
                {
                    Marshal.ReleaseComObject(enumMoniker);
                }

                if (rot != null)
                {
                    Marshal.ReleaseComObject(rot);
                }

                if (bindCtx != null)
                {
                    Marshal.ReleaseComObject(bindCtx);
                }
            }

            return retObject;
        }
    }
}
