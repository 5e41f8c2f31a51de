using System;

namespace HPGraphicsAnalytics.Utils.OpenCL
{
  /// <summary>
  /// OpenCL's boolean (cl_bool), a 32-bit value.
  /// </summary>
  public enum CLBool : uint
  {
    False = 0,
    True = 1,
  }

  /// <summary>
  /// Bitfield of the command-queue properties of a device (cl_command_queue_properties).
  /// </summary>
  [Flags]
  public enum CLCommandQueueProperties : ulong
  {
    OutOfOrderExecModeEnable = 1 << 0,
    ProfilingEnable = 1 << 1,
    OnDevice = 1 << 2,
    OnDeviceDefault = 1 << 3,
  }

  /// <summary>
  /// Bitfield of the execution capabilities of a device (cl_device_exec_capabilities).
  /// </summary>
  [Flags]
  public enum CLDeviceExecCapabilities : ulong
  {
    Kernel = 1 << 0,
    NativeKernel = 1 << 1,
  }

  /// <summary>
  /// Bitfield of the floating-point capabilities of a device (cl_device_fp_config).
  /// </summary>
  [Flags]
  public enum CLDeviceFPConfig : ulong
  {
    Denorm = 1 << 0,
    InfNan = 1 << 1,
    RoundToNearest = 1 << 2,
    RoundToZero = 1 << 3,
    RoundToInf = 1 << 4,
    FMA = 1 << 5,
    SoftFloat = 1 << 6,
    CorrectlyRoundedDivideSqrt = 1 << 7,
  }

  /// <summary>
  /// Handle identifying an OpenCL device.
  /// </summary>
  public struct CLDeviceID
  {
    public IntPtr Value;
  }

  /// <summary>
  /// Type of device info requested from OpenCL (cl_device_info). The values are those of cl.h and
  /// of the vendor extensions in cl_ext.h; none is 0, so default(CLDeviceInfo) means "no query".
  /// </summary>
  public enum CLDeviceInfo : uint
  {
    // cl.h
    Type = 0x1000,
    VendorID = 0x1001,
    MaxComputeUnits = 0x1002,
    MaxWorkItemDimensions = 0x1003,
    MaxWorkGroupSize = 0x1004,
    MaxWorkItemSizes = 0x1005,
    PreferredVectorWidthChar = 0x1006,
    PreferredVectorWidthShort = 0x1007,
    PreferredVectorWidthInt = 0x1008,
    PreferredVectorWidthLong = 0x1009,
    PreferredVectorWidthFloat = 0x100A,
    PreferredVectorWidthDouble = 0x100B,
    MaxClockFrequency = 0x100C,
    AddressBits = 0x100D,
    MaxReadImageArgs = 0x100E,
    MaxWriteImageArgs = 0x100F,
    MaxMemAllocSize = 0x1010,
    Image2DMaxWidth = 0x1011,
    Image2DMaxHeight = 0x1012,
    Image3DMaxWidth = 0x1013,
    Image3DMaxHeight = 0x1014,
    Image3DMaxDepth = 0x1015,
    ImageSupport = 0x1016,
    MaxParameterSize = 0x1017,
    MaxSamplers = 0x1018,
    MemBaseAddrAlign = 0x1019,
    MinDataTypeAlignSize = 0x101A,
    SingleFPConfig = 0x101B,
    GlobalMemCacheType = 0x101C,
    GlobalMemCacheLineSize = 0x101D,
    GlobalMemCacheSize = 0x101E,
    GlobalMemSize = 0x101F,
    MaxConstantBufferSize = 0x1020,
    MaxConstantArgs = 0x1021,
    LocalMemType = 0x1022,
    LocalMemSize = 0x1023,
    ErrorCorrectionSupport = 0x1024,
    ProfilingTimerResolution = 0x1025,
    EndianLittle = 0x1026,
    Available = 0x1027,
    CompilerAvailable = 0x1028,
    ExecutionCapabilities = 0x1029,
    QueueProperties = 0x102A,
    Name = 0x102B,
    Vendor = 0x102C,
    DriverVersion = 0x102D,
    Profile = 0x102E,
    Version = 0x102F,
    Extensions = 0x1030,
    Platform = 0x1031,
    DoubleFPConfig = 0x1032,
    PreferredVectorWidthHalf = 0x1034,
    HostUnifiedMemory = 0x1035,
    NativeVectorWidthChar = 0x1036,
    NativeVectorWidthShort = 0x1037,
    NativeVectorWidthInt = 0x1038,
    NativeVectorWidthLong = 0x1039,
    NativeVectorWidthFloat = 0x103A,
    NativeVectorWidthDouble = 0x103B,
    NativeVectorWidthHalf = 0x103C,
    OpenCLCVersion = 0x103D,

    // cl_ext.h, NVIDIA (cl_nv_device_attribute_query): CL_DEVICE_PCI_BUS_ID_NV
    NVIDIA_PCI_BUS_ID = 0x4008,

    // cl_ext.h, AMD (cl_amd_device_attribute_query)
    CL_DEVICE_PREFERRED_WORK_GROUP_SIZE_AMD = 0x4030,
    CL_DEVICE_MAX_WORK_GROUP_SIZE_AMD = 0x4031,
    CL_DEVICE_PREFERRED_CONSTANT_BUFFER_SIZE_AMD = 0x4033,
    CL_DEVICE_PCIE_ID_AMD = 0x4034,
    CL_DEVICE_PROFILING_TIMER_OFFSET_AMD = 0x4036,
    CL_DEVICE_TOPOLOGY_AMD = 0x4037,
    CL_DEVICE_BOARD_NAME_AMD = 0x4038,
    CL_DEVICE_GLOBAL_FREE_MEMORY_AMD = 0x4039,
    CL_DEVICE_SIMD_PER_COMPUTE_UNIT_AMD = 0x4040,
    CL_DEVICE_SIMD_WIDTH_AMD = 0x4041,
    CL_DEVICE_SIMD_INSTRUCTION_WIDTH_AMD = 0x4042,
    CL_DEVICE_WAVEFRONT_WIDTH_AMD = 0x4043,
    CL_DEVICE_GLOBAL_MEM_CHANNELS_AMD = 0x4044,
    CL_DEVICE_GLOBAL_MEM_CHANNEL_BANKS_AMD = 0x4045,
    CL_DEVICE_GLOBAL_MEM_CHANNEL_BANK_WIDTH_AMD = 0x4046,
    CL_DEVICE_LOCAL_MEM_SIZE_PER_COMPUTE_UNIT_AMD = 0x4047,
    CL_DEVICE_LOCAL_MEM_BANKS_AMD = 0x4048,
    CL_DEVICE_THREAD_TRACE_SUPPORTED_AMD = 0x4049,
    CL_DEVICE_GFXIP_MAJOR_AMD = 0x404A,
    CL_DEVICE_GFXIP_MINOR_AMD = 0x404B,
    CL_DEVICE_AVAILABLE_ASYNC_QUEUES_AMD = 0x404C,
  }

  /// <summary>
  /// OpenCL's error codes (cl_int), as cl.h defines them; Success is 0 and errors are negative.
  /// </summary>
  public enum CLError : int
  {
    Success = 0,
    DeviceNotFound = -1,
    DeviceNotAvailable = -2,
    CompilerNotAvailable = -3,
    MemObjectAllocationFailure = -4,
    OutOfResources = -5,
    OutOfHostMemory = -6,
    ProfilingInfoNotAvailable = -7,
    MemCopyOverlap = -8,
    ImageFormatMismatch = -9,
    ImageFormatNotSupported = -10,
    BuildProgramFailure = -11,
    MapFailure = -12,
    MisalignedSubBufferOffset = -13,
    ExecStatusErrorForEventsInWaitList = -14,
    CompileProgramFailure = -15,
    LinkerNotAvailable = -16,
    LinkProgramFailure = -17,
    DevicePartitionFailed = -18,
    KernelArgInfoNotAvailable = -19,
    InvalidValue = -30,
    InvalidDeviceType = -31,
    InvalidPlatform = -32,
    InvalidDevice = -33,
    InvalidContext = -34,
    InvalidQueueProperties = -35,
    InvalidCommandQueue = -36,
    InvalidHostPtr = -37,
    InvalidMemObject = -38,
    InvalidImageFormatDescriptor = -39,
    InvalidImageSize = -40,
    InvalidSampler = -41,
    InvalidBinary = -42,
    InvalidBuildOptions = -43,
    InvalidProgram = -44,
    InvalidProgramExecutable = -45,
    InvalidKernelName = -46,
    InvalidKernelDefinition = -47,
    InvalidKernel = -48,
    InvalidArgIndex = -49,
    InvalidArgValue = -50,
    InvalidArgSize = -51,
    InvalidKernelArgs = -52,
    InvalidWorkDimension = -53,
    InvalidWorkGroupSize = -54,
    InvalidWorkItemSize = -55,
    InvalidGlobalOffset = -56,
    InvalidEventWaitList = -57,
    InvalidEvent = -58,
    InvalidOperation = -59,
    InvalidGLObject = -60,
    InvalidBufferSize = -61,
    InvalidMipLevel = -62,
    InvalidGlobalWorkSize = -63,
    InvalidProperty = -64,
    InvalidImageDescriptor = -65,
    InvalidCompilerOptions = -66,
    InvalidLinkerOptions = -67,
    InvalidDevicePartitionCount = -68,
    InvalidPipeSize = -69,
    InvalidDeviceQueue = -70,
    /// <summary>
    /// CL_PLATFORM_NOT_FOUND_KHR (cl_khr_icd): the ICD loader found no platform.
    /// </summary>
    PlatformNotFoundKhr = -1001,
  }

  /// <summary>
  /// The process's size_t: 4 bytes in a 32-bit process, 8 in a 64-bit one. It holds a single
  /// UIntPtr, so it marshals as size_t by value, by ref and through Marshal.PtrToStructure.
  /// </summary>
  public struct SizeT
  {
    private UIntPtr value;

    public SizeT(long value)
    {
      this.value = new UIntPtr((ulong)value);
    }

    public static implicit operator SizeT(int value)
    {
      return new SizeT(value);
    }

    public static explicit operator int(SizeT size)
    {
      return (int)size.value.ToUInt64();
    }

    public static bool operator <(SizeT left, SizeT right)
    {
      return left.value.ToUInt64() < right.value.ToUInt64();
    }

    public static bool operator >(SizeT left, SizeT right)
    {
      return left.value.ToUInt64() > right.value.ToUInt64();
    }

    /// <summary>
    /// The number itself, so a boxed size prints as its value.
    /// </summary>
    public override string ToString()
    {
      return value.ToUInt64().ToString();
    }
  }

  /// <summary>
  /// Raised when an OpenCL call returns an error code.
  /// </summary>
  public class OpenCLException : Exception
  {
    public OpenCLException(CLError error)
      : base(string.Format("OpenCL error: {0} ({1}).", error, (int)error))
    {
      Error = error;
    }

    /// <summary>
    /// The error code the OpenCL call returned.
    /// </summary>
    public CLError Error { get; }
  }
}
