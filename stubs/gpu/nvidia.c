/*
 * NVIDIA part of the GPU stand-in (see gpustandin.c for the description file format): plain C
 * exports, under their API names, of the NVML and NVAPI functions that the library's Nvidia
 * collectors reach. It answers for the [gpu] sections that carry nvml_index (NVML) or
 * nvapi_index (NVAPI); a handle of one API is refused by the other's calls. Values are reported
 * in the units of the native API, as the file gives them: the library does the converting.
 *
 * A call answers only when the file has all of its keys; otherwise it returns
 * NVML_ERROR_NOT_SUPPORTED or NVAPI_NOT_SUPPORTED. Exceptions are named below. The file is read
 * again in nvmlInit and NvAPI_EnumPhysicalGPUs. The NVAPI calls that take no GPU handle read
 * their keys from the GPU that NVAPI lists first; with no NVAPI GPU they, and the enumeration,
 * return NVAPI_NVIDIA_DEVICE_NOT_FOUND. NVAPI structures are checked for the version the library
 * passes (NVAPI_INCOMPATIBLE_STRUCT_VERSION otherwise).
 *
 * Keys, by call:
 *   nvmlDeviceGetCount, nvmlDeviceGetHandleByIndex
 *     nvml_index                 position in NVML's list (sections are ordered by it)
 *   nvmlDeviceGetPciInfo (the 36-byte v1 nvmlPciInfo_t; busId is formatted "%04X:%02X:%02X.0")
 *     pci_domain, bus, pci_device   PCI domain, bus and device (slot) number
 *     pci_device_id              device id << 16 | vendor id, e.g. 0x248410DE
 *     pci_subsystem_id           subsystem id << 16 | subsystem vendor id, e.g. 0x88691043
 *   nvmlDeviceGetUUID            uuid                   text, e.g. GPU-1b2c...
 *   nvmlDeviceGetCudaComputeCapability   cuda_major, cuda_minor
 *   nvmlDeviceGetTemperature (sensor 0, the GPU)        temperature_gpu_c        degrees C
 *   nvmlDeviceGetTemperatureThreshold, by threshold type, degrees C:
 *     temperature_shutdown_c (0), temperature_slowdown_c (1), temperature_memory_max_c (2),
 *     temperature_gpu_max_c (3)
 *   nvmlDeviceGetUtilizationRates    utilization_gpu_percent, utilization_memory_percent
 *   nvmlDeviceGetMemoryInfo      memory_total_bytes, memory_free_bytes, memory_used_bytes
 *   nvmlDeviceGetEncoderUtilization  encoder_utilization_percent, encoder_sampling_period_us
 *   nvmlDeviceGetDecoderUtilization  decoder_utilization_percent, decoder_sampling_period_us
 *   nvmlDeviceGetCurrentClocksThrottleReasons  clocks_throttle_reasons  NVML bit mask
 *   nvmlDeviceGetPcieThroughput, by counter, KB/s: pcie_tx_kb_s (0), pcie_rx_kb_s (1)
 *
 *   NvAPI_EnumPhysicalGPUs       nvapi_index            position in NVAPI's list
 *   NvAPI_GPU_GetBusId           bus
 *   NvAPI_GPU_GetPCIIdentifiers  pci_device_id, pci_subsystem_id (as above), pci_revision_id,
 *                                pci_ext_device_id
 *   NvAPI_GPU_GetFullName        name                   e.g. NVIDIA GeForce RTX 3070
 *   NvAPI_GPU_GetShortName       short_name             the chip, e.g. GA104
 *   NvAPI_GPU_GetBusType         bus_type               1 PCI, 2 AGP, 3 PCIE, 4 FPCI, 5 AXI
 *   NvAPI_GPU_GetGPUType         gpu_type               1 integrated, 2 discrete
 *   NvAPI_GPU_GetPCIEInfo (PCIe performance state 0)
 *     pcie_transfer_rate_mts     MT/s, e.g. 8000
 *     pcie_version               the state's version word
 *     pcie_lanes                 lane count
 *     pcie_generation            0 PCIe 1.0, 1 PCIe 1.1, 2 PCIe 2.0, 3 PCIe 3.0
 *   NvAPI_GPU_GetAllClockFrequencies   clock_<type>_<domain>_khz   kHz
 *     type: current, base, boost; domain: graphics, memory, processor, video. A domain without
 *     its key is reported not present; the call fails only when the type has no key at all.
 *   NvAPI_GPU_GetMemoryInfo (V3), all in KB but the count:
 *     memory_dedicated_kb, memory_available_dedicated_kb, memory_system_kb,
 *     memory_shared_system_kb, memory_current_available_dedicated_kb,
 *     memory_evictions_size_kb, memory_eviction_count
 *   NvAPI_GPU_GetRamType         ram_type               NV_GPU_RAM_TYPE, e.g. 8 GDDR5, 14 GDDR6
 *   NvAPI_GPU_GetRamBusWidth     ram_bus_width_bits
 *   NvAPI_GPU_GetGpuCoreCount    core_count
 *   NvAPI_GPU_GetROPCount        rop_count
 *   NvAPI_GPU_GetPartitionCount  partition_count
 *   NvAPI_GPU_GetVbiosVersionString   vbios_version     text, e.g. 94.04.3A.00.7D
 *   NvAPI_GPU_GetECCStatusInfo   ecc_supported (0/1), ecc_configuration (0 none, 1 deferred,
 *                                2 immediate), ecc_enabled (0/1)
 *   NvAPI_GPU_GetECCErrorInfo    ecc_current_single_bit_errors, ecc_current_double_bit_errors,
 *                                ecc_aggregate_single_bit_errors, ecc_aggregate_double_bit_errors
 *   NvAPI_GPU_GetDynamicPstatesInfoEx   dynamic_pstates_enabled (0/1), and per utilization
 *     domain dynamic_utilization_<domain>_percent, domain: gpu, fb, vid, bus. A domain without
 *     its key is reported not present.
 *   NvAPI_SYS_GetDriverAndBranchVersion   driver_version (e.g. 47214 for 472.14), driver_branch
 *   NvAPI_D3D11_MultiGPU_GetCaps (V0: the caller leaves the version word 0)
 *     multigpu_version, multigpu_total_gpus, multigpu_sli_gpus, multigpu_video_bridge (0/1)
 */
#include "gpustandin.h"

#include <stdint.h>
#include <stdio.h>
#include <string.h>

/* ---------------------------------------------------------------- NVML */

typedef int nvmlReturn_t;
#define NVML_SUCCESS 0
#define NVML_ERROR_INVALID_ARGUMENT 2
#define NVML_ERROR_NOT_SUPPORTED 3
#define NVML_ERROR_INSUFFICIENT_SIZE 7

typedef void *nvmlDevice_t;

typedef struct {
    char busId[16];
    unsigned int domain;
    unsigned int bus;
    unsigned int device;
    unsigned int pciDeviceId;
    unsigned int pciSubSystemId;
} nvmlPciInfo_t;

typedef struct {
    unsigned long long total;
    unsigned long long free;
    unsigned long long used;
} nvmlMemory_t;

typedef struct {
    unsigned int gpu;
    unsigned int memory;
} nvmlUtilization_t;

_Static_assert(sizeof(nvmlPciInfo_t) == 36, "nvmlPciInfo_t v1 is 36 bytes");
_Static_assert(sizeof(nvmlMemory_t) == 24, "nvmlMemory_t is 24 bytes");

#define MAX_LIST 64

/* The section of a handle when it is listed by the API whose index key is given, else -1. */
static int listed_gpu(const void *handle, const char *index_key)
{
    long long index;
    int gpu = standin_gpu(handle);
    return gpu >= 0 && standin_int(gpu, index_key, &index) ? gpu : -1;
}

/* One NVML answer of one or two unsigned ints. */
static nvmlReturn_t nvml_uints(nvmlDevice_t device, const char *key1, unsigned int *value1,
                               const char *key2, unsigned int *value2)
{
    const char *keys[3] = { key1, key2, NULL };
    long long values[2];
    int gpu = listed_gpu(device, "nvml_index");
    if (gpu < 0 || value1 == NULL || (key2 != NULL && value2 == NULL)) return NVML_ERROR_INVALID_ARGUMENT;
    if (!standin_ints(gpu, keys, values)) return NVML_ERROR_NOT_SUPPORTED;
    *value1 = (unsigned int)values[0];
    if (key2 != NULL) *value2 = (unsigned int)values[1];
    return NVML_SUCCESS;
}

nvmlReturn_t nvmlInit(void)
{
    standin_load();
    return NVML_SUCCESS;
}

nvmlReturn_t nvmlDeviceGetCount(unsigned int *deviceCount)
{
    int gpus[MAX_LIST];
    if (deviceCount == NULL) return NVML_ERROR_INVALID_ARGUMENT;
    *deviceCount = (unsigned int)standin_list("nvml_index", gpus, MAX_LIST);
    return NVML_SUCCESS;
}

nvmlReturn_t nvmlDeviceGetHandleByIndex(unsigned int index, nvmlDevice_t *device)
{
    int gpus[MAX_LIST];
    int count = standin_list("nvml_index", gpus, MAX_LIST);
    if (device == NULL || index >= (unsigned int)count) return NVML_ERROR_INVALID_ARGUMENT;
    *device = standin_handle(gpus[index]);
    return NVML_SUCCESS;
}

nvmlReturn_t nvmlDeviceGetPciInfo(nvmlDevice_t device, nvmlPciInfo_t *pci)
{
    static const char *const keys[] = { "pci_domain", "bus", "pci_device", "pci_device_id", "pci_subsystem_id", NULL };
    long long values[5];
    int gpu = listed_gpu(device, "nvml_index");
    if (gpu < 0 || pci == NULL) return NVML_ERROR_INVALID_ARGUMENT;
    if (!standin_ints(gpu, keys, values)) return NVML_ERROR_NOT_SUPPORTED;
    pci->domain = (unsigned int)values[0];
    pci->bus = (unsigned int)values[1];
    pci->device = (unsigned int)values[2];
    pci->pciDeviceId = (unsigned int)values[3];
    pci->pciSubSystemId = (unsigned int)values[4];
    snprintf(pci->busId, sizeof pci->busId, "%04X:%02X:%02X.0", pci->domain, pci->bus, pci->device);
    return NVML_SUCCESS;
}

nvmlReturn_t nvmlDeviceGetUUID(nvmlDevice_t device, char *uuid, unsigned int length)
{
    const char *text;
    int gpu = listed_gpu(device, "nvml_index");
    if (gpu < 0 || uuid == NULL) return NVML_ERROR_INVALID_ARGUMENT;
    if ((text = standin_str(gpu, "uuid")) == NULL) return NVML_ERROR_NOT_SUPPORTED;
    if (strlen(text) >= length) return NVML_ERROR_INSUFFICIENT_SIZE;
    strcpy(uuid, text);
    return NVML_SUCCESS;
}

nvmlReturn_t nvmlDeviceGetCudaComputeCapability(nvmlDevice_t device, int *major, int *minor)
{
    return nvml_uints(device, "cuda_major", (unsigned int *)major, "cuda_minor", (unsigned int *)minor);
}

nvmlReturn_t nvmlDeviceGetTemperature(nvmlDevice_t device, int sensorType, unsigned int *temp)
{
    if (sensorType != 0) return NVML_ERROR_INVALID_ARGUMENT;
    return nvml_uints(device, "temperature_gpu_c", temp, NULL, NULL);
}

nvmlReturn_t nvmlDeviceGetTemperatureThreshold(nvmlDevice_t device, int thresholdType, unsigned int *temp)
{
    static const char *const keys[] = {
        "temperature_shutdown_c", "temperature_slowdown_c", "temperature_memory_max_c", "temperature_gpu_max_c"
    };
    if (thresholdType < 0 || thresholdType > 3) return NVML_ERROR_INVALID_ARGUMENT;
    return nvml_uints(device, keys[thresholdType], temp, NULL, NULL);
}

nvmlReturn_t nvmlDeviceGetUtilizationRates(nvmlDevice_t device, nvmlUtilization_t *utilization)
{
    if (utilization == NULL) return NVML_ERROR_INVALID_ARGUMENT;
    return nvml_uints(device, "utilization_gpu_percent", &utilization->gpu,
                      "utilization_memory_percent", &utilization->memory);
}

nvmlReturn_t nvmlDeviceGetMemoryInfo(nvmlDevice_t device, nvmlMemory_t *memory)
{
    static const char *const keys[] = { "memory_total_bytes", "memory_free_bytes", "memory_used_bytes", NULL };
    long long values[3];
    int gpu = listed_gpu(device, "nvml_index");
    if (gpu < 0 || memory == NULL) return NVML_ERROR_INVALID_ARGUMENT;
    if (!standin_ints(gpu, keys, values)) return NVML_ERROR_NOT_SUPPORTED;
    memory->total = (unsigned long long)values[0];
    memory->free = (unsigned long long)values[1];
    memory->used = (unsigned long long)values[2];
    return NVML_SUCCESS;
}

nvmlReturn_t nvmlDeviceGetEncoderUtilization(nvmlDevice_t device, unsigned int *utilization, unsigned int *samplingPeriodUs)
{
    return nvml_uints(device, "encoder_utilization_percent", utilization, "encoder_sampling_period_us", samplingPeriodUs);
}

nvmlReturn_t nvmlDeviceGetDecoderUtilization(nvmlDevice_t device, unsigned int *utilization, unsigned int *samplingPeriodUs)
{
    return nvml_uints(device, "decoder_utilization_percent", utilization, "decoder_sampling_period_us", samplingPeriodUs);
}

nvmlReturn_t nvmlDeviceGetCurrentClocksThrottleReasons(nvmlDevice_t device, unsigned long long *clocksThrottleReasons)
{
    long long value;
    int gpu = listed_gpu(device, "nvml_index");
    if (gpu < 0 || clocksThrottleReasons == NULL) return NVML_ERROR_INVALID_ARGUMENT;
    if (!standin_int(gpu, "clocks_throttle_reasons", &value)) return NVML_ERROR_NOT_SUPPORTED;
    *clocksThrottleReasons = (unsigned long long)value;
    return NVML_SUCCESS;
}

nvmlReturn_t nvmlDeviceGetPcieThroughput(nvmlDevice_t device, int counter, unsigned int *value)
{
    static const char *const keys[] = { "pcie_tx_kb_s", "pcie_rx_kb_s" };
    if (counter < 0 || counter > 1) return NVML_ERROR_INVALID_ARGUMENT;
    return nvml_uints(device, keys[counter], value, NULL, NULL);
}

/* ---------------------------------------------------------------- NVAPI */

typedef uint32_t NvU32;
typedef int NvAPI_Status;
#define NVAPI_OK 0
#define NVAPI_INVALID_ARGUMENT (-5)
#define NVAPI_NVIDIA_DEVICE_NOT_FOUND (-6)
#define NVAPI_INCOMPATIBLE_STRUCT_VERSION (-9)
#define NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE (-101)
#define NVAPI_NOT_SUPPORTED (-104)

#define NVAPI_MAX_PHYSICAL_GPUS 64
#define NVAPI_SHORT_STRING_MAX 64
#define MAKE_NVAPI_VERSION(type, version) ((NvU32)(sizeof(type) | ((version) << 16)))

typedef void *NvPhysicalGpuHandle;

typedef struct {
    NvU32 version;
    NvU32 clockType : 4;
    NvU32 reserved : 20;
    NvU32 reserved1 : 8;
    struct {
        NvU32 bIsPresent : 1;
        NvU32 reserved : 31;
        NvU32 frequency;
    } domain[32];
} NV_GPU_CLOCK_FREQUENCIES;
#define NV_GPU_CLOCK_FREQUENCIES_VER_3 MAKE_NVAPI_VERSION(NV_GPU_CLOCK_FREQUENCIES, 3)

typedef struct {
    NvU32 version;
    NvU32 reserved[7];
    struct {
        NvU32 transferRate;
        NvU32 version;
        NvU32 lanes;
        NvU32 generation;
    } pstates[10];
} NV_PCIE_INFO;
#define NV_PCIE_INFO_VER_2 MAKE_NVAPI_VERSION(NV_PCIE_INFO, 2)

typedef struct {
    NvU32 version;
    NvU32 dedicatedVideoMemory;
    NvU32 availableDedicatedVideoMemory;
    NvU32 systemVideoMemory;
    NvU32 sharedSystemMemory;
    NvU32 curAvailableDedicatedVideoMemory;
    NvU32 dedicatedVideoMemoryEvictionsSize;
    NvU32 dedicatedVideoMemoryEvictionCount;
} NV_DISPLAY_DRIVER_MEMORY_INFO_V3;
#define NV_DISPLAY_DRIVER_MEMORY_INFO_VER_3 MAKE_NVAPI_VERSION(NV_DISPLAY_DRIVER_MEMORY_INFO_V3, 3)

typedef enum {
    NV_ECC_CONFIGURATION_NOT_SUPPORTED = 0,
    NV_ECC_CONFIGURATION_DEFERRED,
    NV_ECC_CONFIGURATION_IMMEDIATE
} NV_ECC_CONFIGURATION;

typedef struct {
    NvU32 version;
    NvU32 isSupported : 1;
    NV_ECC_CONFIGURATION configurationOptions;
    NvU32 isEnabled : 1;
} NV_GPU_ECC_STATUS_INFO;
#define NV_GPU_ECC_STATUS_INFO_VER MAKE_NVAPI_VERSION(NV_GPU_ECC_STATUS_INFO, 1)

typedef struct {
    NvU32 version;
    struct {
        uint64_t singleBitErrors;
        uint64_t doubleBitErrors;
    } current, aggregate;
} NV_GPU_ECC_ERROR_INFO;
#define NV_GPU_ECC_ERROR_INFO_VER MAKE_NVAPI_VERSION(NV_GPU_ECC_ERROR_INFO, 1)

typedef struct {
    NvU32 version;
    NvU32 flags;
    struct {
        NvU32 bIsPresent : 1;
        NvU32 percentage;
    } utilization[8];
} NV_GPU_DYNAMIC_PSTATES_INFO_EX;
#define NV_GPU_DYNAMIC_PSTATES_INFO_EX_VER MAKE_NVAPI_VERSION(NV_GPU_DYNAMIC_PSTATES_INFO_EX, 1)

typedef struct {
    NvU32 multiGPUVersion;
    NvU32 reserved;             /* the version word; 0 asks for this V0 layout */
    NvU32 nTotalGPUs;
    NvU32 nSLIGPUs;
    NvU32 videoBridgePresent;
} NV_MULTIGPU_CAPS_V0;

/* The sizes the library's Structure.cs declares. */
_Static_assert(sizeof(NV_GPU_CLOCK_FREQUENCIES) == 264, "NV_GPU_CLOCK_FREQUENCIES is 264 bytes");
_Static_assert(sizeof(NV_PCIE_INFO) == 192, "NV_PCIE_INFO is 192 bytes");
_Static_assert(sizeof(NV_DISPLAY_DRIVER_MEMORY_INFO_V3) == 32, "memory info V3 is 32 bytes");
_Static_assert(sizeof(NV_GPU_ECC_STATUS_INFO) == 16, "NV_GPU_ECC_STATUS_INFO is 16 bytes");
_Static_assert(sizeof(NV_GPU_ECC_ERROR_INFO) == 40, "NV_GPU_ECC_ERROR_INFO is 40 bytes");
_Static_assert(sizeof(NV_GPU_DYNAMIC_PSTATES_INFO_EX) == 72, "dynamic p-states info is 72 bytes");

/* The section of an NVAPI handle, or -1 when NVAPI does not list it. */
#define NVAPI_GPU(handle) listed_gpu((handle), "nvapi_index")

/* The GPU NVAPI lists first, which answers the calls that take no GPU handle; -1 without one. */
static int first_nvapi_gpu(void)
{
    int gpus[MAX_LIST];
    return standin_list("nvapi_index", gpus, MAX_LIST) > 0 ? gpus[0] : -1;
}

/* One NVAPI answer of a single unsigned int. */
static NvAPI_Status nvapi_uint(NvPhysicalGpuHandle handle, const char *key, NvU32 *value)
{
    long long number;
    int gpu = NVAPI_GPU(handle);
    if (gpu < 0) return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (value == NULL) return NVAPI_INVALID_ARGUMENT;
    if (!standin_int(gpu, key, &number)) return NVAPI_NOT_SUPPORTED;
    *value = (NvU32)number;
    return NVAPI_OK;
}

/* One NVAPI answer of a short string. */
static NvAPI_Status nvapi_string(NvPhysicalGpuHandle handle, const char *key, char *text)
{
    int gpu = NVAPI_GPU(handle);
    if (gpu < 0) return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (text == NULL) return NVAPI_INVALID_ARGUMENT;
    return standin_copy(gpu, key, text, NVAPI_SHORT_STRING_MAX) ? NVAPI_OK : NVAPI_NOT_SUPPORTED;
}

NvAPI_Status NvAPI_EnumPhysicalGPUs(NvPhysicalGpuHandle handles[NVAPI_MAX_PHYSICAL_GPUS], NvU32 *count)
{
    int gpus[NVAPI_MAX_PHYSICAL_GPUS], listed, i;
    if (handles == NULL || count == NULL) return NVAPI_INVALID_ARGUMENT;
    standin_load();
    listed = standin_list("nvapi_index", gpus, NVAPI_MAX_PHYSICAL_GPUS);
    for (i = 0; i < listed; i++) handles[i] = standin_handle(gpus[i]);
    *count = (NvU32)listed;
    return listed > 0 ? NVAPI_OK : NVAPI_NVIDIA_DEVICE_NOT_FOUND;
}

NvAPI_Status NvAPI_GPU_GetBusId(NvPhysicalGpuHandle handle, NvU32 *busId)
{
    return nvapi_uint(handle, "bus", busId);
}

NvAPI_Status NvAPI_GPU_GetPCIIdentifiers(NvPhysicalGpuHandle handle, NvU32 *deviceId, NvU32 *subSystemId,
                                         NvU32 *revisionId, NvU32 *extDeviceId)
{
    static const char *const keys[] = { "pci_device_id", "pci_subsystem_id", "pci_revision_id", "pci_ext_device_id", NULL };
    long long values[4];
    int gpu = NVAPI_GPU(handle);
    if (gpu < 0) return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (deviceId == NULL || subSystemId == NULL || revisionId == NULL || extDeviceId == NULL) return NVAPI_INVALID_ARGUMENT;
    if (!standin_ints(gpu, keys, values)) return NVAPI_NOT_SUPPORTED;
    *deviceId = (NvU32)values[0];
    *subSystemId = (NvU32)values[1];
    *revisionId = (NvU32)values[2];
    *extDeviceId = (NvU32)values[3];
    return NVAPI_OK;
}

NvAPI_Status NvAPI_GPU_GetFullName(NvPhysicalGpuHandle handle, char *name)
{
    return nvapi_string(handle, "name", name);
}

NvAPI_Status NvAPI_GPU_GetShortName(NvPhysicalGpuHandle handle, char *name)
{
    return nvapi_string(handle, "short_name", name);
}

NvAPI_Status NvAPI_GPU_GetVbiosVersionString(NvPhysicalGpuHandle handle, char *biosRevision)
{
    return nvapi_string(handle, "vbios_version", biosRevision);
}

NvAPI_Status NvAPI_GPU_GetBusType(NvPhysicalGpuHandle handle, NvU32 *busType)
{
    return nvapi_uint(handle, "bus_type", busType);
}

NvAPI_Status NvAPI_GPU_GetGPUType(NvPhysicalGpuHandle handle, NvU32 *gpuType)
{
    return nvapi_uint(handle, "gpu_type", gpuType);
}

NvAPI_Status NvAPI_GPU_GetRamType(NvPhysicalGpuHandle handle, NvU32 *ramType)
{
    return nvapi_uint(handle, "ram_type", ramType);
}

NvAPI_Status NvAPI_GPU_GetRamBusWidth(NvPhysicalGpuHandle handle, NvU32 *busWidth)
{
    return nvapi_uint(handle, "ram_bus_width_bits", busWidth);
}

NvAPI_Status NvAPI_GPU_GetGpuCoreCount(NvPhysicalGpuHandle handle, NvU32 *count)
{
    return nvapi_uint(handle, "core_count", count);
}

NvAPI_Status NvAPI_GPU_GetROPCount(NvPhysicalGpuHandle handle, NvU32 *count)
{
    return nvapi_uint(handle, "rop_count", count);
}

NvAPI_Status NvAPI_GPU_GetPartitionCount(NvPhysicalGpuHandle handle, NvU32 *count)
{
    return nvapi_uint(handle, "partition_count", count);
}

NvAPI_Status NvAPI_GPU_GetPCIEInfo(NvPhysicalGpuHandle handle, NV_PCIE_INFO *info)
{
    static const char *const keys[] = { "pcie_transfer_rate_mts", "pcie_version", "pcie_lanes", "pcie_generation", NULL };
    long long values[4];
    int gpu = NVAPI_GPU(handle);
    if (gpu < 0) return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (info == NULL) return NVAPI_INVALID_ARGUMENT;
    if (info->version != NV_PCIE_INFO_VER_2) return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    if (!standin_ints(gpu, keys, values)) return NVAPI_NOT_SUPPORTED;
    memset((char *)info + sizeof info->version, 0, sizeof *info - sizeof info->version);
    info->pstates[0].transferRate = (NvU32)values[0];
    info->pstates[0].version = (NvU32)values[1];
    info->pstates[0].lanes = (NvU32)values[2];
    info->pstates[0].generation = (NvU32)values[3];
    return NVAPI_OK;
}

NvAPI_Status NvAPI_GPU_GetAllClockFrequencies(NvPhysicalGpuHandle handle, NV_GPU_CLOCK_FREQUENCIES *frequencies)
{
    static const char *const types[] = { "current", "base", "boost" };
    static const struct { int id; const char *name; } domains[] = {
        { 0, "graphics" }, { 4, "memory" }, { 7, "processor" }, { 8, "video" }
    };
    char key[64];
    long long value;
    int gpu = NVAPI_GPU(handle), present = 0, clockType, i;
    if (gpu < 0) return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (frequencies == NULL) return NVAPI_INVALID_ARGUMENT;
    if (frequencies->version != NV_GPU_CLOCK_FREQUENCIES_VER_3) return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    clockType = frequencies->clockType;
    if (clockType > 2) return NVAPI_INVALID_ARGUMENT;
    memset(frequencies->domain, 0, sizeof frequencies->domain);
    for (i = 0; i < 4; i++) {
        snprintf(key, sizeof key, "clock_%s_%s_khz", types[clockType], domains[i].name);
        if (!standin_int(gpu, key, &value)) continue;
        frequencies->domain[domains[i].id].bIsPresent = 1;
        frequencies->domain[domains[i].id].frequency = (NvU32)value;
        present++;
    }
    return present > 0 ? NVAPI_OK : NVAPI_NOT_SUPPORTED;
}

NvAPI_Status NvAPI_GPU_GetMemoryInfo(NvPhysicalGpuHandle handle, NV_DISPLAY_DRIVER_MEMORY_INFO_V3 *info)
{
    static const char *const keys[] = {
        "memory_dedicated_kb", "memory_available_dedicated_kb", "memory_system_kb", "memory_shared_system_kb",
        "memory_current_available_dedicated_kb", "memory_evictions_size_kb", "memory_eviction_count", NULL
    };
    long long values[7];
    int gpu = NVAPI_GPU(handle);
    if (gpu < 0) return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (info == NULL) return NVAPI_INVALID_ARGUMENT;
    if (info->version != NV_DISPLAY_DRIVER_MEMORY_INFO_VER_3) return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    if (!standin_ints(gpu, keys, values)) return NVAPI_NOT_SUPPORTED;
    info->dedicatedVideoMemory = (NvU32)values[0];
    info->availableDedicatedVideoMemory = (NvU32)values[1];
    info->systemVideoMemory = (NvU32)values[2];
    info->sharedSystemMemory = (NvU32)values[3];
    info->curAvailableDedicatedVideoMemory = (NvU32)values[4];
    info->dedicatedVideoMemoryEvictionsSize = (NvU32)values[5];
    info->dedicatedVideoMemoryEvictionCount = (NvU32)values[6];
    return NVAPI_OK;
}

NvAPI_Status NvAPI_GPU_GetECCStatusInfo(NvPhysicalGpuHandle handle, NV_GPU_ECC_STATUS_INFO *info)
{
    static const char *const keys[] = { "ecc_supported", "ecc_configuration", "ecc_enabled", NULL };
    long long values[3];
    int gpu = NVAPI_GPU(handle);
    if (gpu < 0) return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (info == NULL) return NVAPI_INVALID_ARGUMENT;
    if (info->version != NV_GPU_ECC_STATUS_INFO_VER) return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    if (!standin_ints(gpu, keys, values)) return NVAPI_NOT_SUPPORTED;
    info->isSupported = values[0] != 0;
    info->configurationOptions = (NV_ECC_CONFIGURATION)values[1];
    info->isEnabled = values[2] != 0;
    return NVAPI_OK;
}

NvAPI_Status NvAPI_GPU_GetECCErrorInfo(NvPhysicalGpuHandle handle, NV_GPU_ECC_ERROR_INFO *info)
{
    static const char *const keys[] = {
        "ecc_current_single_bit_errors", "ecc_current_double_bit_errors",
        "ecc_aggregate_single_bit_errors", "ecc_aggregate_double_bit_errors", NULL
    };
    long long values[4];
    int gpu = NVAPI_GPU(handle);
    if (gpu < 0) return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (info == NULL) return NVAPI_INVALID_ARGUMENT;
    if (info->version != NV_GPU_ECC_ERROR_INFO_VER) return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    if (!standin_ints(gpu, keys, values)) return NVAPI_NOT_SUPPORTED;
    info->current.singleBitErrors = (uint64_t)values[0];
    info->current.doubleBitErrors = (uint64_t)values[1];
    info->aggregate.singleBitErrors = (uint64_t)values[2];
    info->aggregate.doubleBitErrors = (uint64_t)values[3];
    return NVAPI_OK;
}

NvAPI_Status NvAPI_GPU_GetDynamicPstatesInfoEx(NvPhysicalGpuHandle handle, NV_GPU_DYNAMIC_PSTATES_INFO_EX *info)
{
    static const char *const domains[] = { "gpu", "fb", "vid", "bus" };
    char key[64];
    long long value;
    int gpu = NVAPI_GPU(handle), i;
    if (gpu < 0) return NVAPI_EXPECTED_PHYSICAL_GPU_HANDLE;
    if (info == NULL) return NVAPI_INVALID_ARGUMENT;
    if (info->version != NV_GPU_DYNAMIC_PSTATES_INFO_EX_VER) return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    if (!standin_int(gpu, "dynamic_pstates_enabled", &value)) return NVAPI_NOT_SUPPORTED;
    info->flags = value != 0;
    memset(info->utilization, 0, sizeof info->utilization);
    for (i = 0; i < 4; i++) {
        snprintf(key, sizeof key, "dynamic_utilization_%s_percent", domains[i]);
        if (!standin_int(gpu, key, &value)) continue;
        info->utilization[i].bIsPresent = 1;
        info->utilization[i].percentage = (NvU32)value;
    }
    return NVAPI_OK;
}

NvAPI_Status NvAPI_SYS_GetDriverAndBranchVersion(NvU32 *driverVersion, char *buildBranch)
{
    long long version;
    int gpu = first_nvapi_gpu();
    if (driverVersion == NULL || buildBranch == NULL) return NVAPI_INVALID_ARGUMENT;
    if (gpu < 0) return NVAPI_NVIDIA_DEVICE_NOT_FOUND;
    if (!standin_int(gpu, "driver_version", &version) || standin_str(gpu, "driver_branch") == NULL) return NVAPI_NOT_SUPPORTED;
    *driverVersion = (NvU32)version;
    standin_copy(gpu, "driver_branch", buildBranch, NVAPI_SHORT_STRING_MAX);
    return NVAPI_OK;
}

NvAPI_Status NvAPI_D3D11_MultiGPU_GetCaps(NV_MULTIGPU_CAPS_V0 *caps)
{
    static const char *const keys[] = { "multigpu_version", "multigpu_total_gpus", "multigpu_sli_gpus", "multigpu_video_bridge", NULL };
    long long values[4];
    int gpu = first_nvapi_gpu();
    if (caps == NULL) return NVAPI_INVALID_ARGUMENT;
    if (caps->reserved != 0) return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    if (gpu < 0) return NVAPI_NVIDIA_DEVICE_NOT_FOUND;
    if (!standin_ints(gpu, keys, values)) return NVAPI_NOT_SUPPORTED;
    caps->multiGPUVersion = (NvU32)values[0];
    caps->nTotalGPUs = (NvU32)values[1];
    caps->nSLIGPUs = (NvU32)values[2];
    caps->videoBridgePresent = (NvU32)values[3];
    return NVAPI_OK;
}
