using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Selmevex.BootStrapper.Common
{
    /// <summary>
    /// A Windows logon token (from LogonUser), closed with CloseHandle.
    /// </summary>
    public sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle()
            : base(true)
        {
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Closes the token.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            return CloseHandle(this.handle);
        }
    }
}
