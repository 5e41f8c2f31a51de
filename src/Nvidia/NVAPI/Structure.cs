using System;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.Nvidia.NVAPI
{
    /// <summary>
    /// Pack 8 and the inline array of 32 clock entries fix the native size; Version must be set
    /// before the struct is passed to native code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ClockFrequencies
    {
        public uint Version;			//structure version
        public uint ClockType;
        /// <summary>
        /// Always exactly 32 elements when marshalled; a shorter managed array breaks the
        /// marshalled layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public ClockDomainInfo[] Clocks;
    };

    /// <summary>
    /// Each nested error record holds two 64-bit counters, split into current and aggregated
    /// totals.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ECCErrorInfo
    {
        public uint Version;		                // structure version       
        public ECCError CurrentErrors;
        public ECCError AggregatedErrors;

        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct ECCError
        {
            public Int64 SingleBitErrors;
            public Int64 DoubleBitErrors;
        };
    };
}
