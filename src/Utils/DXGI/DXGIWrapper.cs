using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using System;
using System.Collections.Generic;

namespace HPGraphicsAnalytics.Utils.DXGI
{
    /// <summary>
    /// Helper class to deal with DXGI utility.
    /// </summary>
    internal class DXGIWrapper
    {
        /// <summary>
        /// Main DXGI factory.
        /// </summary>
        private static IDXGIFactory dxgiFactory;

        /// <summary>
        /// The list of adapters (there might be multi GPU systems).
        /// </summary>
        private static List<DXGI_ADAPTER_DESC> DXGIAdapters;

        /// <summary>
        /// Interface identifier is a recommended one.
        /// </summary>
        private static Guid riid = new Guid("7b7166ec-21c7-44ae-b21a-c9ae321ae369");

        // Max adapters expected.
        private const int MAX_ADAPTERS = 6;

        // The logger for the class.
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DXGIWrapper));

        /// <summary>
        /// Empty constructor _ The only task is to populate the DXGI factory.
        /// </summary>
        static DXGIWrapper()
        {
            // Wrap all into a try/catch, just in case exception is launched and the
            // user doesn't catch the <see cref="NullReferenceException"/> when "dxgiFactory"
            // is null down the line.
            try
            {
                // Create the DXGI data source.
                DXGI.CreateDXGIFactory(riid, out dxgiFactory);

                // The adapter list is built only once, at type load. Adapters added after that are
                // not seen.
                GetDevices();
            }
            catch (Exception ex)
            {
                // Any failure leaves DXGIAdapters null or only partly filled. GetSharedMemorySize
                // then catches the resulting exception and returns null.
                LOG.Debug("Filed to create DXGI data source.");
                LOG.Debug(ex.Message);
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~DXGIWrapper()
        {
            // Clears the static fields when an instance is finalized.
            DXGIAdapters = null;
            dxgiFactory = null;
        }

        /// <summary>
        /// Populate all the needed data from the video drivers.
        /// </summary>
        /// <exception cref="Exception"></exception>
        private static void GetDevices()
        {
            LOG.Debug("Getting DXGI device handles.");

            // Create the list for the adapters.
            DXGIAdapters = new List<DXGI_ADAPTER_DESC>();
            // Index values past the last adapter simply fail EnumAdapters and are skipped.
            IDXGIAdapter currentAdapter;
            DXGI_ADAPTER_DESC adapterDesc;

            // Iterate over them all.
            for (int adapterIndex = 0; adapterIndex < MAX_ADAPTERS; adapterIndex++)
            {
                // Enum each adapter.
                if (dxgiFactory.EnumAdapters(Convert.ToUInt32(adapterIndex), out currentAdapter) == (int)DXGIReturn.S_OK)
                {
                    // Get the description.
                    if (currentAdapter.GetDesc(out adapterDesc) == (int)DXGIReturn.S_OK)
                    {
                        // Validate vendor ID so we can eliminate the software emulated ones.
                        if ((adapterDesc.VendorId == 0x10DE) || (adapterDesc.VendorId == 0x8086) || (adapterDesc.VendorId == 0x1002))
                        {
                            // Add device to the list.
                            DXGIAdapters.Add(adapterDesc);
                        }
                    }
                }
            }

            LOG.Debug(string.Format("Got [{0}] DXGI device handles.", DXGIAdapters.Count));
        }

        /// <summary>
        /// Retrieves the shared GPU memory (in GB).
        /// </summary>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="deviceId">The device id.</param>
        /// <param name="subsystemId">The subsystem id.</param>
        /// <returns><see cref="int"/> value to say how many GB of shared GPU memory  is available  or null in case it cannot find the value.</returns>
        public static int? GetSharedMemorySize(string vendorId, string deviceId, string subsystemId)
        {
            // Stays null when no adapter matches or when parsing fails.
            int? sharedGPUMemoryInGB = null;

            // If something wrong happens, need at least to try/catch it to any unexpected situation.
            try
            {
                // Convert values to be able to compare.
                uint vendorIdUint = Convert.ToUInt32(vendorId, 16);
                uint deviceIdUint = Convert.ToUInt32(deviceId, 16);
                // Dashes are removed so that a grouped hexadecimal string parses as one 32-bit
                // value.
                uint subsystemIdUint = Convert.ToUInt32(subsystemId.Replace("-", ""), 16);

                // Go through all the adapters.
                foreach (DXGI_ADAPTER_DESC adapter in DXGIAdapters)
                {
                    // Validate if it is the correct one.
                    if ((adapter.VendorId == vendorIdUint) && (adapter.DeviceId == deviceIdUint) && (adapter.SubSysId == subsystemIdUint))
                    {
                        // Get the info.
                        sharedGPUMemoryInGB = (int)FileSizeConvertor.ConvertByteToGB((long)adapter.SharedSystemMemory);
                        LOG.Debug("GetSharedMemorySize: Success.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug("GetSharedMemorySize: Fail");
                LOG.Debug(ex.Message);
            }

            return sharedGPUMemoryInGB;
        }
    }
}
