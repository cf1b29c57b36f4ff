/*
 * Implements the bootstrapper engine interface without a real engine, for design-time use, where
 * CreateFakeBA wraps an instance in an Engine. Variables set through the three setters go into one
 * dictionary keyed by name, and the numeric and version getters read it back, returning
 * INVALID_ARG for names never set. Most other calls do nothing or return fixed values so callers
 * proceed: conditions are always true, formatting returns the input unchanged, and the package
 * count is 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Runtime.InteropServices;

namespace Selmevex.BootStrapper.Design
{
    public class FakeEngine : IBootstrapperEngine
    {
        /// <summary>
        /// Shared by the numeric, version and string setters; a later set under the same name
        /// replaces the earlier value whatever its type.
        /// </summary>
        Dictionary<string, object> mVariables = new Dictionary<string, object>();
        public const int INVALID_ARG = unchecked((int)0x80070057);
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            // Writes nothing to the buffer and reports a length of 1 with success, whatever the
            // variable.
            pcchValue = 1;
            return 0;
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            pllValue = 1;
            object retVal = null;
            if (mVariables.TryGetValue(wzVariable, out retVal))
            {
                // Unboxes as long, so a name last set by SetVariableString holds a string and this
                // cast throws InvalidCastException.
                pllValue = (long)retVal;
                return 0;
            }
            else
            {
                return INVALID_ARG;
            }
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            pqwValue = 1;
            object retVal = null;
            if (mVariables.TryGetValue(wzVariable, out retVal))
            {
                pqwValue = (long)retVal;
                return 0;
            }
            else
            {
                return INVALID_ARG;
            }
        }

        public void Apply(IntPtr hwndParent)
        {

        }

        public void CloseSplashScreen()
        {

        }

        public void Detect(IntPtr hwndParent)
        {

        }

        public int Elevate(IntPtr hwndParent)
        {
            return 1;   //  Return is HRESULT where 1== success
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            return 1;   //  Return is HRESULT where 1== success
        }

        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            pf = true;
        }

        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            // Appends the input verbatim without expanding anything, e.g. "[WixBundleName]" stays
            // as is; pcchOut is left untouched.
            wzOut.Append(wzIn);
            return 0;
        }

        public void GetPackageCount(out int pcPackages)
        {
            pcPackages = 3;
        }

        public void Log(LogLevel level, string wzMessage)
        {

        }

        public void Plan(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction action)
        {

        }

        public void Quit(int dwExitCode)
        {

        }



        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout)
        {

        }

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult)
        {
            pnResult = 1;   //  Any non-result-returning value (Nothing, Cancel, OK, etc.) is ok
        }

        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult)
        {
            pnResult = 1;   //  Result of 1 means do not cancel the install
        }




        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword)
        {

        }

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
        {

        }

        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash)
        {

        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            mVariables[wzVariable] = llValue;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            // Copies the unmanaged string at wzValue into a managed string, so the dictionary does
            // not keep the pointer.
            mVariables[wzVariable] = Marshal.PtrToStringAuto(wzValue);
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            mVariables[wzVariable] = qwValue;
        }
    }
}
