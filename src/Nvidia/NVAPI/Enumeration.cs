namespace HPGraphicsAnalytics.Nvidia.NVAPI
{
    /// <summary>
    /// Several names share one value, so converting a number back to a name yields just one of
    /// them. GDDR5 at 4 means a 1750 MHz clock gives 7000 MT/s.
    /// </summary>
    public enum GDDRMultiplier
    {
        SDRAM = 1,
        DDR1 = 2,
        DDR2 = 2,
        DDR3 = 2,
        GDDR2 = 2,
        GDDR3 = 2,
        GDDR4 = 2,
        LPDDR2 = 2,
        GDDR5 = 4,
        GDDR5X = 8,
        HBM2 = 8,
        GDDR6 = 8,
        GDDR6X = 8
    };

    public enum GpuDynamicPStatesType
    {
        GPU = 0,
        FB = 1,
        VID = 2,
        BUS = 3
    }

    /// <summary>
    /// Members count up from 0 and are used as indexes, so their order must stay as it is.
    /// </summary>
    public enum MemoryInfoField
    {
        DedicatedVideoMemory = 0,
        AvailableDedicatedVideoMemory,
        SystemVideoMemory,
        SharedSystemMemory,
        CurrentAvailableDedicatedVideoMemory
    };

    public enum ClockDependentInfoField
    {
        MinimumFrequency = 0,
        MinimumVoltage = 1,
        MaximumFrequency = 2,
        MaximumVoltage = 3
    };

    public enum ECCConfiguration
    {
        NotSupported = 0,
        Deferred = 1,
        Immediate = 2
    };
}
