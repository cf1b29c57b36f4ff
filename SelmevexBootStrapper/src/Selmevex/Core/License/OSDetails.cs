using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Selmevex.Core.License
{
    /// <summary>
    /// Provides OS details.
    /// </summary>
    public static class OSDetails
    {
        #region Methods

        /// <summary>
        /// Gets the OS details.
        /// </summary>
        /// <returns>An instance of OSDetailedInfo.</returns>
        public static OSDetailedInfo Get()
        {
            // Starts zeroed, so a failed version call leaves service pack 0 and Unknown product
            // type and suite.
            OSDetailedInfo detailedInfo = new OSDetailedInfo();
            // The size field must be set before the call, because the API uses it to decide which
            // structure layout to fill. Measuring the full struct, including the 128-character
            // string and the trailing extended fields, asks for the extended layout, which carries
            // the service pack, suite and product type.
            OSVERSIONINFOEX osVersionInfo =
                new OSVERSIONINFOEX
                    {
                        dwOSVersionInfoSize =
                            (uint)Marshal.SizeOf(typeof(OSVERSIONINFOEX))
                    };
            // The result is read straight from the struct afterwards, so a failed call yields the
            // zeroed defaults rather than an exception.
            GetVersionEx(ref osVersionInfo);
            // Only the major service pack number is kept; the minor number and the text in
            // szCSDVersion are discarded.
            detailedInfo.ServicePackNumber = osVersionInfo.wServicePackMajor;
            // The native byte maps directly onto OSProductType's byte values 1 to 3. Any other
            // value is kept as an unnamed enum value.
            detailedInfo.OSProductType = (OSProductType)osVersionInfo.wProductType;
            // The suite mask can hold several bits at once, which is why OSSuite is a flags enum.
            // For example, 16 | 256 gives Terminal | SingleUserRts.
            detailedInfo.OSSuite = (OSSuite)osVersionInfo.wSuiteMask;
            return detailedInfo;
        }
        #endregion

        #region DLL imports

        /// <summary>
        /// No CharSet is given, so the default Ansi marshalling applies. The ByValTStr field is
        /// then 128 single-byte characters, which is the size the call is told through
        /// dwOSVersionInfoSize.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetVersionEx")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osvi);
        #endregion

        #region Structs

        /// <summary>
        /// Structure that contains OS details.
        /// </summary>
        public struct OSDetailedInfo
        {
            #region Fields

            /// <summary>
            /// The service pack number.
            /// </summary>
            public int ServicePackNumber;

            /// <summary>
            /// The OS product type.
            /// </summary>
            public OSProductType OSProductType;

            /// <summary>
            /// The OS suite.
            /// </summary>
            public OSSuite OSSuite;
            #endregion
        }

        /// <summary>
        /// OSVERSIONINFOEX Structure.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            #region Fields

            /// <summary>
            /// Dword OS version info size.
            /// </summary>
            public uint dwOSVersionInfoSize;

            /// <summary>
            /// Dword major version.
            /// </summary>
            public uint dwMajorVersion;

            /// <summary>
            /// Dword minor version.
            /// </summary>
            public uint dwMinorVersion;

            /// <summary>
            /// Dword build number.
            /// </summary>
            public uint dwBuildNumber;

            /// <summary>
            /// Dword platform id.
            /// </summary>
            public uint dwPlatformId;

            /// <summary>
            /// String CSD version.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            /// <summary>
            /// Short service pack major.
            /// </summary>
            public short wServicePackMajor;

            /// <summary>
            /// Short service pack minor.
            /// </summary>
            public short wServicePackMinor;

            /// <summary>
            /// Short suite mask.
            /// </summary>
            public short wSuiteMask;

            /// <summary>
            /// Byte product type.
            /// </summary>
            public byte wProductType;

            /// <summary>
            /// Byte reserved.
            /// </summary>
            public byte wReserved;

            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Enum that describes the OSProductType.
    /// </summary>
    [DataContract]
    [Flags]
    public enum OSProductType : byte
    {
        /// <summary>
        /// OSProductType is unknown.
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// OSProductType is Workstation.
        /// </summary>
        [EnumMember]
        Workstation = 1,

        /// <summary>
        /// OSProductType is DomainController.
        /// </summary>
        [EnumMember]
        DomainController = 2,

        /// <summary>
        /// OSProductType is NtServer.
        /// </summary>
        [EnumMember]
        NtServer = 3,
    }

    /// <summary>
    /// Note that the OSSuite values refer to the wSuiteMask field of the OSVERSIONINFOEX Structure.
    /// </summary>
    [DataContract]
    [Flags]
    public enum OSSuite
    {
        /// <summary>
        /// OSSuite is unknown.
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        ///  0x00000004 : Microsoft Back Office components are installed.
        /// </summary>    
        [EnumMember]
        BackOffice = 4,

        /// <summary>
        /// 0x00000400 Windows Server 2003, Web Edition is installed. 
        /// </summary>  
        [EnumMember]
        Blade = 1024,

        /// <summary>
        /// 0x00004000 Windows Server 2003, Compute Cluster Edition is installed.
        /// </summary>
        [EnumMember]
        ComputeServer = 16384,

        /// <summary>
        /// 0x00000080 Windows Server 2003, Datacenter Edition is installed.
        /// </summary>
        [EnumMember]
        DataCenter = 128,

        /// <summary>
        /// 0x00000002 : Windows Server 2003, Enterprise Edition is installed.
        /// </summary>
        [EnumMember]
        Enterprise = 2,

        /// <summary>
        /// 0x00000040 : Windows XP Embedded is installed.
        /// </summary>
        [EnumMember]
        Embedded = 64,

        /// <summary>
        /// 0x00000200 : Windows Vista Home Premium, Windows Vista Home Basic, or Windows XP Home Edition is installed.
        /// </summary>
        [EnumMember]
        Personal = 512,

        /// <summary>
        /// 0x00000100 : Remote Desktop is supported, but only one interactive session is supported. This value is set unless the system is running in application server mode.
        /// </summary>
        [EnumMember]
        SingleUserRts = 256,

        /// <summary>
        /// 0x00000001 : Microsoft Small Business Server was once installed on the system, but may have been upgraded to another version of Windows.
        /// </summary>
        [EnumMember]
        SmallBusiness = 1,

        /// <summary>
        /// 0x00000020 : Microsoft Small Business Server is installed with the restrictive client license in force.
        /// </summary>
        [EnumMember]
        SmallBusinessRestricted = 32,

        /// <summary>
        /// 0x00002000 : Windows Server 2003, Storage Edition is installed.
        /// </summary>
        [EnumMember]
        StorageServer = 8192,

        /// <summary>
        /// 0x00000010 : Terminal Services is installed. This value is always set.
        ///If this value is set along with SuiteValue.SingleUserRts, the system is running in application server mode.
        ///</summary>
        [EnumMember]
        Terminal = 16,

        /// <summary>
        /// 0x00008000 : Windows Home Server is installed.
        /// </summary>
        [EnumMember]
        HomeServer = 32768
    }
}
