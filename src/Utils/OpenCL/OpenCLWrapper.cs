using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HPGraphicsAnalytics.Utils.OpenCL
{
    /// <summary>
    /// Exposes functions and definitions from the OpenCL shared library. See http://www.khronos.org/
    /// </summary>
    internal class OpenCLWrapper
    {
        // The logger for the class
        private static readonly ILog LOG = LogManager.GetLogger(typeof(OpenCLWrapper));

        /// <summary>
        /// This function obtains the list of available OpenCL-capable platforms.
        /// </summary>
        /// <returns>The platform IDs for the available OpenCL platforms.</returns>
        /// <exception cref="OpenCLException">When there is any problem to retrieve platforms.</exception>
        public static CLPlatformID[] GetPlatforms()
        {
            // The count is filled by the first call and reused as the array size for the second,
            // so it must start at zero and stay unsigned.
            uint numPlatforms = 0;

            // Check how many platforms are available.
            CLError result = OpenCL.clGetPlatformIDs(0, IntPtr.Zero, ref numPlatforms);
            LOG.Debug(string.Format("clGetPlatformIDs: {0}.", result));

            // Check if the call fails.
            if (result != CLError.Success)
            {
                throw new OpenCLException(result);
            }

            // Check if at least 1 platform is available
            if (numPlatforms < 1)
            {
                // An empty array rather than null, so callers can loop over the result without a
                // null check.
                return new CLPlatformID[0];
            }

            // Allocate the memory for the platforms.
            CLPlatformID[] platforms = new CLPlatformID[numPlatforms];

            // Retrieve all platforms.
            result = OpenCL.clGetPlatformIDs2(numPlatforms, platforms, ref numPlatforms);
            LOG.Debug(string.Format("GetPlatforms: {0}.", result));

            // Check if the call fails.
            if (result != CLError.Success)
            {
                throw new OpenCLException(result);
            }

            // Return the list with all platforms.
            return platforms;
        }

        /// <summary>
        /// This function retrieve the info about a given platform.
        /// </summary>
        /// <param name="platform">The platform id to get infos.</param>
        /// <param name="info">The platform info to be queried.</param>
        /// <returns>The interested data.</returns>
        /// <exception cref="OpenCLException">If there is any problem retrieving the infos about a platform.</exception>
        public static object GetPlatformInfo(CLPlatformID platform, CLPlatformInfo info)
        {
            // OpenCl call result
            CLError result = CLError.Success;

            // The size in bytes of the data to be get.
            SizeT length = 0;

            // A pointer to the memory region of the result.
            IntPtr buffer = IntPtr.Zero;
            // Stays null when the reported size is zero or the info kind has no case below, so
            // callers must expect a null return.
            object value = null;

            // Get the size of the info.
            result = OpenCL.clGetPlatformInfo(platform, info, 0, IntPtr.Zero, ref length);
            LOG.Debug(string.Format("clGetPlatformInfo: {0}.", result));

            // Check if the call fails.
            if (result != CLError.Success)
            {
                throw new OpenCLException(result);
            }

            // Make sure the space is sufficient.
            // Some situations, some function might not have a size and return zero.
            if (length < 1)
            {
                return value;
            }

            // Allocate the memory to store the result and retrieve the result.
            buffer = Marshal.AllocHGlobal((int)length);

            // Make sure the memory will be released when finish its retrieval.
            try
            {
                // If the size is complying, get the content of info.
                result = OpenCL.clGetPlatformInfo(platform, info, length, buffer, ref length);
                LOG.Debug(string.Format("GetPlatformInfo: {0}.", result));

                // Check if the call fails, before the buffer is decoded.
                if (result != CLError.Success)
                {
                    throw new OpenCLException(result);
                }

                // Convert the result according to the desired info.
                switch (info)
                {
                    case CLPlatformInfo.Profile:
                        // The length includes the terminating null byte, so the returned string
                        // ends with "\0"; callers strip it with Replace.
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLPlatformInfo.Version:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLPlatformInfo.Name:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLPlatformInfo.Vendor:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLPlatformInfo.Extensions:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                }
            }
            finally
            {
                // Free the memory
                Marshal.FreeHGlobal(buffer);
                // Clearing the pointer keeps a later accidental free from touching released
                // memory.
                buffer = IntPtr.Zero;
            }

            // Return the result.
            return value;
        }

        /// <summary>
        /// This function obtains the list of available devices of a given type in a given platform.
        /// </summary>
        /// <param name="platform">The platform to be queried.</param>
        /// <param name="devType">The type of device to be queried.</param>
        /// <returns>The device ids of the devices.</returns>
        /// <exception cref="OpenCLException">When there is any problem to retrieve the ids of the devices.</exception>
        public static CLDeviceID[] GetDevices(CLPlatformID platform, CLDeviceType devType)
        {
            // Same two-call pattern as GetPlatforms: first ask for the count, then fill an array
            // of exactly that size.
            uint numDevice = 0;

            // Check how many devices are available.
            CLError result = OpenCL.clGetDeviceIDs(platform, devType, 0, IntPtr.Zero, ref numDevice);
            LOG.Debug(string.Format("clGetDeviceIDs: {0}.", result));

            // Check if the call fails. DeviceNotFound only says that the platform has no device of
            // that type, such as a CPU-only runtime asked for GPUs, and the count stays 0.
            if (result != CLError.Success && result != CLError.DeviceNotFound)
            {
                throw new OpenCLException(result);
            }

            // Check if at least 1 device is available
            if (numDevice < 1)
            {
                return new CLDeviceID[0];
            }

            // Allocate the memory for the devices.
            CLDeviceID[] device = new CLDeviceID[numDevice];

            // Retrieve all devices.
            result = OpenCL.clGetDeviceIDs2(platform, devType, numDevice, device, ref numDevice);
            LOG.Debug(string.Format("GetDevices: {0}.", result));

            // Check if the call fails.
            if (result != CLError.Success)
            {
                throw new OpenCLException(result);
            }

            // Return the list with all devices.
            return device;
        }

        /// <summary>
        /// This function retrieve the info about a given device.
        /// </summary>
        /// <param name="device">The device to be queried.</param>
        /// <param name="info">The device info to be queried.</param>
        /// <returns>The interested data.</returns>
        /// <exception cref="OpenCLException">If there is any problem retrieving the info about a device.</exception>
        public static object GetDeviceInfo(CLDeviceID device, CLDeviceInfo info)
        {
            // OpenCl call result
            CLError result = CLError.Success;

            // The size in bytes of the data to be get.
            SizeT length = 0;

            // A pointer to the memory region of the result.
            IntPtr buffer = IntPtr.Zero;
            // Stays null for DoubleFPConfig, for info kinds with no case and for a zero-size
            // answer.
            object value = null;

            // Get the size of the info.
            result = OpenCL.clGetDeviceInfo(device, info, 0, IntPtr.Zero, ref length);
            LOG.Debug(string.Format("clGetDeviceInfo: {0}.", result));

            // Check if the call fails.
            if (result != CLError.Success)
            {
                throw new OpenCLException(result);
            }

            // Make sure the space is sufficient.
            // Some situations, some function might not have a size and return zero.
            if (length < 1)
            {
                return value;
            }

            // Allocate the memory to store the result and retrieve the result.
            buffer = Marshal.AllocHGlobal((int)length);

            // Make sure the memory will be released when finish its retrieval.
            try
            {
                // If the size is complying, get the content of info.
                result = OpenCL.clGetDeviceInfo(device, info, length, buffer, ref length);

                // Check if the call fails, before the buffer is decoded.
                if (result != CLError.Success)
                {
                    throw new OpenCLException(result);
                }

                // Convert the result according to the desire info.
                switch (info)
                {
                    case CLDeviceInfo.Type:
                        // Bitfield infos are 64-bit in OpenCL, hence ReadInt64 for Type, the FP
                        // configuration, the execution capabilities and the queue properties.
                        value = (CLDeviceType)Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.VendorID:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MaxComputeUnits:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MaxWorkItemDimensions:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MaxWorkGroupSize:
                        // Size-typed values are read as SizeT so they follow the process bitness:
                        // 4 bytes in a 32-bit process, 8 in a 64-bit one.
                        value = Marshal.PtrToStructure(buffer, typeof(SizeT));
                        break;
                    case CLDeviceInfo.MaxWorkItemSizes:
                        // The buffer holds one size_t per dimension, so the dimension count comes
                        // from a separate recursive query. For example, 3 dimensions in a 64-bit
                        // process means entries at byte offsets 0, 8 and 16.
                        uint numDims = (uint)GetDeviceInfo(device, CLDeviceInfo.MaxWorkItemDimensions);
                        SizeT[] sizes = new SizeT[numDims];
                        for (int i = 0; i < numDims; ++i)
                        {
                            // The stride is IntPtr.Size, which matches size_t for the current
                            // process bitness.
                            sizes[i] = new SizeT(Marshal.ReadIntPtr(buffer, i * IntPtr.Size).ToInt64());
                        }
                        value = sizes;
                        break;
                    case CLDeviceInfo.PreferredVectorWidthChar:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.PreferredVectorWidthShort:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.PreferredVectorWidthInt:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.PreferredVectorWidthLong:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.PreferredVectorWidthFloat:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.PreferredVectorWidthDouble:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MaxClockFrequency:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.AddressBits:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MaxReadImageArgs:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MaxWriteImageArgs:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MaxMemAllocSize:
                        value = (UInt64)Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.Image2DMaxWidth:
                        value = Marshal.PtrToStructure(buffer, typeof(SizeT));
                        break;
                    case CLDeviceInfo.Image2DMaxHeight:
                        value = Marshal.PtrToStructure(buffer, typeof(SizeT));
                        break;
                    case CLDeviceInfo.Image3DMaxWidth:
                        value = Marshal.PtrToStructure(buffer, typeof(SizeT));
                        break;
                    case CLDeviceInfo.Image3DMaxHeight:
                        value = Marshal.PtrToStructure(buffer, typeof(SizeT));
                        break;
                    case CLDeviceInfo.Image3DMaxDepth:
                        value = Marshal.PtrToStructure(buffer, typeof(SizeT));
                        break;
                    case CLDeviceInfo.ImageSupport:
                        // OpenCL booleans are 32-bit values, so they are read with ReadInt32 and
                        // cast to CLBool.
                        value = (CLBool)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MaxParameterSize:
                        value = Marshal.PtrToStructure(buffer, typeof(SizeT));
                        break;
                    case CLDeviceInfo.MaxSamplers:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MemBaseAddrAlign:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.MinDataTypeAlignSize:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.SingleFPConfig:
                        value = (CLDeviceFPConfig)Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.DoubleFPConfig:
                        //Ignore double FP config.
                        break;
                    case CLDeviceInfo.GlobalMemCacheType:
                        value = (CLDeviceMemCacheType)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.GlobalMemCacheLineSize:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.GlobalMemCacheSize:
                        value = (UInt64)Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.GlobalMemSize:
                        value = (UInt64)Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.MaxConstantBufferSize:
                        value = (UInt64)Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.MaxConstantArgs:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.LocalMemType:
                        value = (CLDeviceLocalMemType)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.LocalMemSize:
                        value = (UInt64)Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.ErrorCorrectionSupport:
                        value = (CLBool)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.ProfilingTimerResolution:
                        value = Marshal.PtrToStructure(buffer, typeof(SizeT));
                        break;
                    case CLDeviceInfo.EndianLittle:
                        value = (CLBool)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.Available:
                        value = (CLBool)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CompilerAvailable:
                        value = (CLBool)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.ExecutionCapabilities:
                        value = (CLDeviceExecCapabilities)Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.QueueProperties:
                        value = (CLCommandQueueProperties)Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.Name:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLDeviceInfo.Vendor:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLDeviceInfo.DriverVersion:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLDeviceInfo.Profile:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLDeviceInfo.Version:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLDeviceInfo.Extensions:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLDeviceInfo.Platform:
                        value = Marshal.PtrToStructure(buffer, typeof(CLPlatformID));
                        break;
                    case CLDeviceInfo.PreferredVectorWidthHalf:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.HostUnifiedMemory:
                        value = (CLBool)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.NativeVectorWidthChar:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.NativeVectorWidthShort:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.NativeVectorWidthInt:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.NativeVectorWidthLong:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.NativeVectorWidthFloat:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.NativeVectorWidthDouble:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.NativeVectorWidthHalf:
                        value = (uint)Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.OpenCLCVersion:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLDeviceInfo.CL_DEVICE_PROFILING_TIMER_OFFSET_AMD:
                        // The AMD-specific cases return signed int or long rather than uint, so
                        // callers must cast to the matching signed type.
                        value = Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_TOPOLOGY_AMD:
                        // The topology is a structure (cl_device_topology_amd): a 4-byte type, 17
                        // unused bytes, then the PCIe bus, device and function bytes. Its bus is
                        // boxed as an int, for GetDevicePCIBusID.
                        value = (int)Marshal.ReadByte(buffer, 21);
                        break;
                    case CLDeviceInfo.CL_DEVICE_BOARD_NAME_AMD:
                        value = Marshal.PtrToStringAnsi(buffer, (int)length);
                        break;
                    case CLDeviceInfo.CL_DEVICE_GLOBAL_FREE_MEMORY_AMD:
                        value = Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_SIMD_PER_COMPUTE_UNIT_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_SIMD_WIDTH_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_SIMD_INSTRUCTION_WIDTH_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_WAVEFRONT_WIDTH_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_GLOBAL_MEM_CHANNELS_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_GLOBAL_MEM_CHANNEL_BANKS_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_GLOBAL_MEM_CHANNEL_BANK_WIDTH_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_LOCAL_MEM_SIZE_PER_COMPUTE_UNIT_AMD:
                        value = Marshal.ReadInt64(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_LOCAL_MEM_BANKS_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_THREAD_TRACE_SUPPORTED_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_GFXIP_MAJOR_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_GFXIP_MINOR_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_AVAILABLE_ASYNC_QUEUES_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_PREFERRED_WORK_GROUP_SIZE_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_MAX_WORK_GROUP_SIZE_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_PREFERRED_CONSTANT_BUFFER_SIZE_AMD:
                        value = Marshal.ReadInt32(buffer);
                        break;
                    case CLDeviceInfo.CL_DEVICE_PCIE_ID_AMD:
                    case CLDeviceInfo.NVIDIA_PCI_BUS_ID:
                        // These values are boxed as an int, which is what the (int) cast in
                        // GetDevicePCIBusID expects when either info is passed as the topology.
                        value = Marshal.ReadInt32(buffer);
                        break;
                }
            }
            finally
            {
                // Free the memory
                Marshal.FreeHGlobal(buffer);
                buffer = IntPtr.Zero;
            }

            // This logs the result of the second query.
            LOG.Debug(string.Format("GetDeviceInfo: {0}.", result));

            // Return the result.
            return value;
        }

        /// <summary>
        /// Get all devices informations from the supported platforms.
        /// </summary>
        /// <returns>All the devices found.</returns>
        /// <exception cref="OpenCLException">If some problem occurred when querying devices.</exception>
        public static List<CLDeviceID> GetDevices()
        {
            // Throws OpenCLException when the platform query fails, and DeviceNotFound when no
            // platform has a GPU; a platform without one is skipped.
            CLPlatformID[] platforms = GetPlatforms();
            List<CLDeviceID> devices = new List<CLDeviceID>();
            // Only GPU devices are collected. Their order follows platform order, then device
            // order within each platform.
            foreach (CLPlatformID currentPlatform in platforms)
            {
                // Call the API to get devices for each platform.
                devices.AddRange(GetDevices(currentPlatform, CLDeviceType.GPU));
            }

            if (devices.Count > 0)
            {
                return devices;
            }

            // No platform has a GPU: the search fails as the query of a platform without one does.
            if (platforms.Length > 0)
            {
                throw new OpenCLException(CLError.DeviceNotFound);
            }

            // Returns null instead of an empty list when there is no platform; callers fall back to
            // an empty list with ??.
            return null;
        }

        /// <summary>
        /// Retrieve the device PCI Bus ID.
        /// </summary>
        /// <param name="device">Target device to retrieve the info.</param>
        /// <param name="topology">Topology parameter to retrieve the PCI Bus ID.</param>
        /// <returns>The device PCI Bus ID.</returns>
        public static int GetDevicePCIBusID(CLDeviceID device, CLDeviceInfo topology)
        {
            // Marking for a failing state.
            int busID = -1;

            // Every failure, including an unboxing failure when the info is not an int, is caught
            // and logged, and -1 is returned.
            try
            {
                // Get the real PCI Bus ID.
                busID = (int)GetDeviceInfo(device, topology);

                // Validate if it is a proper value for bus ID.
                if (busID < 0)
                {
                    // A negative value is treated as invalid. Throwing it lands in the general
                    // catch below, so the result stays -1 in that case too.
                    throw new Exception("Bad format bus ID.");
                }
            }
            catch (InvalidCastException ice)
            {
                LOG.Debug("Not possible to convert device PCI bus ID.");
                LOG.Debug("Cause: " + ice.Message + ".");
            }
            catch (Exception e)
            {
                LOG.Debug("Not possible to convert device PCI bus ID.");
                LOG.Debug("Cause: " + e.Message + ".");
            }

            // This is logged even when one of the catch blocks ran.
            LOG.Debug("GetDevicePCIBusID: Success.");

            // Everything is ok.
            return busID;
        }

        /// <summary>
        /// Retrieve the OpenCL information according to the received parameters.
        /// </summary>
        /// <param name="deviceName">Device name.</param>
        /// <param name="info">Device information to be gathered. For more information what we can have here, check CLDeviceInfo enum.</param>
        /// <param name="vendorId">Device vendor id.</param>
        /// <param name="busId">Device bus id.</param>
        /// <param name="topology">Device topology to validate bus id.</param>
        /// <returns>Result as an object to be the most generic as possible.</returns>
        public static object GetInfoFromOpenCL(string deviceName, CLDeviceInfo info, string vendorId = "", string busId = "", CLDeviceInfo topology = default(CLDeviceInfo))
        {
            // Retrieve all the OpenCL devices.
            List<CLDeviceID> devices = GetDevices() ?? new List<CLDeviceID>();

            // Check all devices.
            foreach (CLDeviceID device in devices)
            {
                try
                {
                    // Get device name for validation.
                    string currentDeviceName = string.Empty;

                    // We need to do this check only to AMD - The query param is specific for AMD GPUs.
                    if (topology == CLDeviceInfo.CL_DEVICE_PCIE_ID_AMD)
                    {
                        // AMD boards are matched on the board name when the AMD PCIe topology is
                        // used; all other devices are matched on the generic device name.
                        currentDeviceName = GetDeviceInfo(device, CLDeviceInfo.CL_DEVICE_BOARD_NAME_AMD).ToString().Replace("\0", "");
                    }
                    else
                    {
                        // The trailing "\0" left by string decoding is removed so the name
                        // compares equal to a plain .NET string.
                        currentDeviceName = GetDeviceInfo(device, CLDeviceInfo.Name).ToString().Replace("\0", "");
                    }

                    // If this isn't the one, jump to the next available.
                    if (!deviceName.Equals(currentDeviceName))
                    {
                        continue;
                    }

                    #region Vendor Id
                    // If vendor id was informed, use it to make the search more accurate.
                    if (vendorId != "")
                    {
                        // Check current vendor id.
                        string currentVendorId = int.Parse(GetDeviceInfo(device, CLDeviceInfo.VendorID).ToString()).ToString("X8");

                        // Clean it of the initial left zeros.
                        currentVendorId = currentVendorId.TrimStart('0');

                        // If the vendor id is not the one from the current device, jump to the next.
                        if (!vendorId.Equals(currentVendorId))
                        {
                            // Check next device regardless if this match or not.
                            continue;
                        }
                    }
                    #endregion

                    #region Bus Id
                    // If Bus Id was informed, use it to make the search more accurate.
                    if ((busId != "") && (topology != default(CLDeviceInfo)))
                    {
                        // Check current bus id.
                        string currentBusId = GetDevicePCIBusID(device, topology).ToString();

                        // Compare if Bus Id.
                        if (!busId.Equals(currentBusId))
                        {
                            // Check next device regardless.
                            continue;
                        }
                    }
                    #endregion

                    // Retrieve the requested info. A null (an info kind with no decoding here, or a
                    // zero-size answer) gives the empty object that stands for nothing found.
                    object result = GetDeviceInfo(device, info) ?? new object();

                    // Validate if string ends with "\0".
                    if (result.ToString().EndsWith("\0"))
                    {
                        // Clean the string with the replacement.
                        result = result.ToString().Replace("\0", "");
                    }

                    // Return whatever object is.
                    return result;
                }
                catch (OpenCLException openCLEx)
                {
                    // An OpenCL error on one device is only logged; the search goes on with the
                    // next device.
                    LOG.Debug("GetInfoFromOpenCL: " + openCLEx.Message + ".");
                }
            }

            // Return an empty object - Doesn't mean anything, just treatment of wrong formatting things.
            return new object();
        }

        /// <summary>
        /// Retrieve the OpenCL supported version according to some criteria.
        /// </summary>
        /// <param name="busId">PCI Bus Id to definitely identify a device. If it is used, it MUST be informed. If it is empty, the value passed in the parameter "deviceName" has to be used (which is optional).</param>
        /// <param name="topology">Bus Id parameter to be used to query device PCI Id.</param>
        /// <param name="deviceName">Optional device name to be used if busId parameter was empty.</param>
        /// <param name="validateDeviceId">Device Id to validate whithin the OpenCL API.</param>
        /// <returns>The version in use for the OpenCL version supported.</returns>
        public static string GetOpenCLSupportedVersion(int? busId, CLDeviceInfo topology, string deviceName = "", string validateDeviceId = "")
        {
            // Stays empty when no device matches; the empty string is the "not found" value.
            string result = string.Empty;

            // If bus id was informed, need to find the correct device to check the supported OpenCL version.
            if (busId != null)
            {
                // Check all devices.
                foreach (CLDeviceID device in GetDevices() ?? new List<CLDeviceID>())
                {
                    try
                    {
                        // Check current bus id.
                        if (busId == GetDevicePCIBusID(device, topology))
                        {
                            // Validate the device name if it was informed.
                            if (!deviceName.Equals(string.Empty))
                            {
                                // Get device name for validation.
                                string currentDeviceName = GetDeviceInfo(device, CLDeviceInfo.Name).ToString().Replace("\0", "");

                                // If this isn't the one, jump to the next available.
                                if (!deviceName.Equals(currentDeviceName))
                                {
                                    continue;
                                }
                            }

                            #region Additional validation
                            // If device id was informed, use it to make the search more accurate.
                            if (!validateDeviceId.Equals(string.Empty))
                            {
                                // Check current vendor id.
                                int currentInt = int.Parse(GetDeviceInfo(device, CLDeviceInfo.VendorID).ToString());
                                // "X4" pads to at least 4 hexadecimal digits, so 32902 gives
                                // "8086". Despite the parameter name, this checks the vendor id.
                                string currentDeviceId = currentInt.ToString("X4");

                                // If the vendor id is not the one from the current device, jump to the next.
                                if (!validateDeviceId.Equals(currentDeviceId))
                                {
                                    // Check next device regardless of this match or not.
                                    continue;
                                }
                            }
                            #endregion

                            // Store current information for OpenCL version.
                            result = GetDeviceInfo(device, CLDeviceInfo.OpenCLCVersion).ToString().Replace("\0", "");

                            // The first device that passes every check wins.
                            break;
                        }
                    }
                    catch (OpenCLException openCLEx)
                    {
                        LOG.Debug("GetOpenCLSupportedVersion: " + openCLEx.Message + ".");
                    }
                }

                // When a bus id is given, the name-only search below is skipped, even if no device
                // matched.
                return result;
            }

            // OpenCL supported version in function of device name.
            if (deviceName != string.Empty)
            {
                // Check all devices.
                foreach (CLDeviceID device in GetDevices() ?? new List<CLDeviceID>())
                {
                    try
                    {
                        // Validate the device name if it was informed.
                        if (!deviceName.Equals(string.Empty))
                        {
                            // Get device name for validation.
                            string currentDeviceName = GetDeviceInfo(device, CLDeviceInfo.Name).ToString().Replace("\0", "");

                            // If this isn't the one, jump to the next available.
                            if (!deviceName.Equals(currentDeviceName))
                            {
                                continue;
                            }
                        }

                        #region Additional validation
                        // If device id was informed, use it to make the search more accurate.
                        if (!validateDeviceId.Equals(string.Empty))
                        {
                            // Check current vendor id.
                            int currentInt = int.Parse(GetDeviceInfo(device, CLDeviceInfo.VendorID).ToString());
                            string currentDeviceId = currentInt.ToString("X4");

                            // If the vendor id is not the one from the current device, jump to the next.
                            if (!validateDeviceId.Equals(currentDeviceId))
                            {
                                // Check next device regardless of this match or not.
                                continue;
                            }
                        }
                        #endregion

                        // Store current information for OpenCL version.
                        result = GetDeviceInfo(device, CLDeviceInfo.OpenCLCVersion).ToString().Replace("\0", "");

                        break;
                    }
                    catch (OpenCLException openCLEx)
                    {
                        LOG.Debug("GetOpenCLSupportedVersion: " + openCLEx.Message + ".");
                    }
                }
            }

            if (!result.Equals(string.Empty))
            {
                // Only CLError values are logged here; no exception is raised in either case.
                LOG.Debug(string.Format("GetOpenCLSupportedVersion: {0}", CLError.Success));
            }
            else
            {
                LOG.Debug(string.Format("GetOpenCLSupportedVersion: {0}", CLError.InvalidValue));
            }

            return result;
        }
    }
}
