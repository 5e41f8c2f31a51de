using System;

namespace HPGraphicsAnalytics.Utils.OpenCL
{
  /// <summary>
  /// Type of memory used by the device.
  /// </summary>
  public enum CLDeviceLocalMemType : uint
  {
    Local = 1,
    Global = 2,
  }

  /// <summary>
  /// Type of memory cache used by the device.
  /// </summary>
  public enum CLDeviceMemCacheType : uint
  {
    None = 0,
    ReadOnlyCache = 1,
    ReadWriteCache = 2,
  }

  /// <summary>
  /// Bitfield identifying the type of device.
  /// </summary>
  public enum CLDeviceType : ulong
  {
    Default = 1 << 0,
    CPU = 1 << 1,
    GPU = 1 << 2,
    Accelerator = 1 << 3,
    Custom = 1 << 4,
    /// <summary>
    /// Sets only the low 32 bits, which covers every flag above. Flags combine with OR, e.g. CPU |
    /// GPU = 2 | 4 = 6.
    /// </summary>
    All = 0xffffffffuL,
  }

  /// <summary>
  /// Handle identifying an OpenCL platform.
  /// </summary>
  public struct CLPlatformID
  {
    public IntPtr Value;
  }

  /// <summary>
  /// Type of platform info requested from OpenCL.
  /// </summary>
  public enum CLPlatformInfo : uint
  {
    /// <summary>
    /// Query codes passed to the OpenCL platform-info call. They must match the native constants.
    /// </summary>
    Profile = 0x0900,
    Version = 0x0901,
    Name = 0x0902,
    Vendor = 0x0903,
    Extensions = 0x0904,
    HostTimerResolution = 0x0905,
  }
}
