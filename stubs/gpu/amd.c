/*
 * ADL (AMD Display Library) part of the GPU stand-in; see gpustandin.c for the file format.
 *
 * ADL's adapters are the sections that carry adl_index, in its order; adl_index is also the
 * adapter index ADL reports and every other call takes. Several sections on one bus are several
 * adapter entries of one card, as ADL lists them. Values are those ADL reports, in ADL's units;
 * outputs and struct fields without a key below are reported as 0. A call fails with
 * ADL_ERR_NOT_SUPPORTED when its adapter lacks any key it reads, and with
 * ADL_ERR_INVALID_ADL_IDX for an unknown adapter index.
 *
 *   ADL_Adapter_AdapterInfo_Get (AdapterInfo, iAdapterIndex = adl_index), every entry needs:
 *     adl_vendor_id         iVendorID, as ADL reports it (1002 for AMD, a decimal number)
 *     adl_bus               iBusNumber
 *     adl_adapter_name      strAdapterName, e.g. Radeon RX 580 Series
 *     adl_pnp               strPNPString, e.g. PCI\VEN_1002&DEV_67DF&SUBSYS_E3871DA2&REV_E7\...
 *   ADL_Overdrive_Caps:
 *     adl_od_version        Overdrive version (5, 6, 7 = OverdriveN, 8)
 *   ADL2_Adapter_Graphic_Core_Info_Get (ADLGraphicCoreInfo):
 *     adl_num_cus           iNumCUs, compute units
 *     adl_num_pes_per_cu    iNumPEsPerCU, processing elements per compute unit
 *     adl_num_rops          iNumROPs, render output units
 *   ADL_Overdrive5_CurrentActivity_Get (ADLPMActivity):
 *     adl_engine_clock      iEngineClock, current core clock in 10 kHz
 *     adl_memory_clock      iMemoryClock, current memory clock in 10 kHz
 *     adl_activity_percent  iActivityPercent, GPU activity in percent
 *     adl_max_bus_lanes     iMaximumBusLanes, PCIe lanes
 *   ADL_Overdrive6_StateEx_Get (ADLOD6StateEx, current state only):
 *     adl_od6_engine_clock_percent   iEngineClockPercent
 *     adl_od6_memory_clock_percent   iMemoryClockPercent
 *   ADL_Adapter_ObservedClockInfo_Get:
 *     adl_observed_core_clock    core clock in MHz
 *     adl_observed_memory_clock  memory clock in MHz
 *   ADL_Adapter_MemoryInfo_Get (ADLMemoryInfo):
 *     adl_memory_size       iMemorySize in bytes
 *     adl_memory_type       strMemoryType, e.g. GDDR5
 *     adl_memory_bandwidth  iMemoryBandwidth in MB/s
 *   ADL_Graphics_Versions_Get (ADLVersionsInfo), from the first adapter:
 *     adl_driver_version    strDriverVer
 *   ADL2_OverdriveN_Temperature_Get (core temperature only):
 *     adl_odn_temperature   core temperature in millidegrees Celsius
 *   ADL_Overdrive5_Temperature_Get (ADLTemperature, thermal controller 0 only):
 *     adl_od5_temperature   iTemperature in millidegrees Celsius
 *   ADL_Adapter_VideoBiosInfo_Get (ADLBiosInfo):
 *     adl_bios_version      strVersion
 *   ADL_Adapter_CrossFire_Get (ADLCrossfireInfo):
 *     adl_crossfire_supported  iSupported (1 = supported)
 *   ADL2_Workstation_ECC_Caps:
 *     adl_ecc_supported     ECC support (0 = none)
 *   ADL2_Workstation_ECC_Get:
 *     adl_ecc_current_mode  current ECC mode (ADL_ECC_MODE: 0 = off, 2 = on)
 *   ADL2_Workstation_ECCData_Get (ADLECCData):
 *     adl_ecc_sec           iSec, single-bit (corrected) errors
 *     adl_ecc_ded           iDed, double-bit (detected) errors
 *
 * The file is read again at ADL_Adapter_NumberOfAdapters_Get. The ADL2 calls ignore the context.
 */
#include "gpustandin.h"

#include <string.h>

#define ADL_OK 0
#define ADL_ERR_INVALID_PARAM -3
#define ADL_ERR_INVALID_ADL_IDX -5
#define ADL_ERR_NOT_SUPPORTED -8
#define ADL_ERR_NULL_POINTER -9

#define ADL_MAX_ADAPTERS 64
#define ADL_OD6_GETSTATEINFO_CURRENT 3
#define ADL_ODN_TEMPERATURE_TYPE_CORE 1

typedef struct {
    int iSize, iAdapterIndex;
    char strUDID[256];
    int iBusNumber, iDeviceNumber, iFunctionNumber, iVendorID;
    char strAdapterName[256], strDisplayName[256];
    int iPresent, iExist;
    char strDriverPath[256], strDriverPathExt[256], strPNPString[256];
    int iOSDisplayIndex;
} AdapterInfo;

typedef struct { int iGCGen, iNumCUs, iNumPEsPerCU, iNumSIMDs, iNumROPs, iReserved[11]; } ADLGraphicCoreInfo;
typedef struct {
    int iSize, iEngineClock, iMemoryClock, iVddc, iActivityPercent, iCurrentPerformanceLevel;
    int iCurrentBusSpeed, iCurrentBusLanes, iMaximumBusLanes, iReserved;
} ADLPMActivity;
typedef struct { int iEngineClockPercent, iMemoryClockPercent, iPowerControlPercent, extValue, extMask; } ADLOD6StateEx;
typedef struct { long long iMemorySize; char strMemoryType[256]; long long iMemoryBandwidth; } ADLMemoryInfo;
typedef struct { char strDriverVer[256], strCatalystVersion[256], strCatalystWebLink[256]; } ADLVersionsInfo;
typedef struct { int iSize, iTemperature; } ADLTemperature;
typedef struct { char strPartNumber[256], strVersion[256], strDate[256]; } ADLBiosInfo;
typedef struct { int iNumLinkAdapter, iAdaptLink[3]; } ADLCrossfireComb;
typedef struct { int iErrorCode, iState, iSupported; } ADLCrossfireInfo;
typedef struct { int iSec, iDed; } ADLECCData;

_Static_assert(sizeof(AdapterInfo) == 1572, "AdapterInfo as ADL lays it out");
_Static_assert(sizeof(ADLMemoryInfo) == 272, "ADLMemoryInfo as ADL lays it out");

/* The section of the adapter with the given index, or -1. */
static int adl_adapter(int index)
{
    int gpus[ADL_MAX_ADAPTERS], count = standin_list("adl_index", gpus, ADL_MAX_ADAPTERS), i;
    long long value;
    for (i = 0; i < count; i++) {
        if (standin_int(gpus[i], "adl_index", &value) && value == index) return gpus[i];
    }
    return -1;
}

/* Looks up the adapter and its keys: ADL_OK, or the error the call returns. */
static int adl_read(int index, const char *const *keys, long long *values)
{
    int gpu = adl_adapter(index);
    if (gpu < 0) return ADL_ERR_INVALID_ADL_IDX;
    return standin_ints(gpu, keys, values) ? ADL_OK : ADL_ERR_NOT_SUPPORTED;
}

int ADL_Adapter_NumberOfAdapters_Get(int *count)
{
    int gpus[ADL_MAX_ADAPTERS];
    if (count == NULL) return ADL_ERR_NULL_POINTER;
    standin_load();
    *count = standin_list("adl_index", gpus, ADL_MAX_ADAPTERS);
    return ADL_OK;
}

int ADL_Adapter_AdapterInfo_Get(AdapterInfo *info, int size)
{
    static const char *const keys[] = { "adl_index", "adl_vendor_id", "adl_bus", NULL };
    int gpus[ADL_MAX_ADAPTERS], count = standin_list("adl_index", gpus, ADL_MAX_ADAPTERS), i;
    long long values[3];
    if (info == NULL) return ADL_ERR_NULL_POINTER;
    if (size < 0) return ADL_ERR_INVALID_PARAM;
    if (count > size / (int)sizeof(AdapterInfo)) count = size / (int)sizeof(AdapterInfo);
    /* Every entry is checked before any is written. */
    for (i = 0; i < count; i++) {
        if (standin_str(gpus[i], "adl_adapter_name") == NULL || standin_str(gpus[i], "adl_pnp") == NULL
            || !standin_ints(gpus[i], keys, values)) return ADL_ERR_NOT_SUPPORTED;
    }
    /* The whole buffer is cleared: entries past the adapters read as blank, as the library's
     * blank array would on .NET (Mono's marshaller leaves the buffer of a null array unwritten). */
    memset(info, 0, size);
    for (i = 0; i < count; i++) {
        AdapterInfo *entry = &info[i];
        standin_ints(gpus[i], keys, values);
        entry->iSize = sizeof *entry;
        entry->iAdapterIndex = values[0];
        entry->iVendorID = values[1];
        entry->iBusNumber = values[2];
        standin_copy(gpus[i], "adl_adapter_name", entry->strAdapterName, sizeof entry->strAdapterName);
        standin_copy(gpus[i], "adl_pnp", entry->strPNPString, sizeof entry->strPNPString);
    }
    return ADL_OK;
}

int ADL_Overdrive_Caps(int index, int *supported, int *enabled, int *version)
{
    static const char *const keys[] = { "adl_od_version", NULL };
    long long values[1];
    int result;
    if (supported == NULL || enabled == NULL || version == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    *supported = 0;
    *enabled = 0;
    *version = values[0];
    return ADL_OK;
}

int ADL2_Adapter_Graphic_Core_Info_Get(void *context, int index, ADLGraphicCoreInfo *info)
{
    static const char *const keys[] = { "adl_num_cus", "adl_num_pes_per_cu", "adl_num_rops", NULL };
    long long values[3];
    int result;
    (void)context;
    if (info == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    memset(info, 0, sizeof *info);
    info->iNumCUs = values[0];
    info->iNumPEsPerCU = values[1];
    info->iNumROPs = values[2];
    return ADL_OK;
}

int ADL_Overdrive5_CurrentActivity_Get(int index, ADLPMActivity *activity)
{
    static const char *const keys[] = { "adl_engine_clock", "adl_memory_clock", "adl_activity_percent", "adl_max_bus_lanes", NULL };
    long long values[4];
    int result, size;
    if (activity == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    size = activity->iSize;
    memset(activity, 0, sizeof *activity);
    activity->iSize = size;
    activity->iEngineClock = values[0];
    activity->iMemoryClock = values[1];
    activity->iActivityPercent = values[2];
    activity->iMaximumBusLanes = values[3];
    return ADL_OK;
}

int ADL_Overdrive6_StateEx_Get(int index, int stateType, ADLOD6StateEx *state)
{
    static const char *const keys[] = { "adl_od6_engine_clock_percent", "adl_od6_memory_clock_percent", NULL };
    long long values[2];
    int result;
    if (state == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    if (stateType != ADL_OD6_GETSTATEINFO_CURRENT) return ADL_ERR_NOT_SUPPORTED;
    memset(state, 0, sizeof *state);
    state->iEngineClockPercent = values[0];
    state->iMemoryClockPercent = values[1];
    return ADL_OK;
}

int ADL_Adapter_ObservedClockInfo_Get(int index, int *coreClock, int *memoryClock)
{
    static const char *const keys[] = { "adl_observed_core_clock", "adl_observed_memory_clock", NULL };
    long long values[2];
    int result;
    if (coreClock == NULL || memoryClock == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    *coreClock = values[0];
    *memoryClock = values[1];
    return ADL_OK;
}

int ADL_Adapter_MemoryInfo_Get(int index, ADLMemoryInfo *info)
{
    int gpu = adl_adapter(index);
    long long size, bandwidth;
    if (info == NULL) return ADL_ERR_NULL_POINTER;
    if (gpu < 0) return ADL_ERR_INVALID_ADL_IDX;
    if (!standin_int(gpu, "adl_memory_size", &size) || !standin_int(gpu, "adl_memory_bandwidth", &bandwidth)
        || standin_str(gpu, "adl_memory_type") == NULL) return ADL_ERR_NOT_SUPPORTED;
    memset(info, 0, sizeof *info);
    info->iMemorySize = size;
    standin_copy(gpu, "adl_memory_type", info->strMemoryType, sizeof info->strMemoryType);
    info->iMemoryBandwidth = bandwidth;
    return ADL_OK;
}

int ADL_Graphics_Versions_Get(ADLVersionsInfo *info)
{
    int gpus[ADL_MAX_ADAPTERS];
    if (info == NULL) return ADL_ERR_NULL_POINTER;
    if (standin_list("adl_index", gpus, ADL_MAX_ADAPTERS) == 0 || standin_str(gpus[0], "adl_driver_version") == NULL) return ADL_ERR_NOT_SUPPORTED;
    memset(info, 0, sizeof *info);
    standin_copy(gpus[0], "adl_driver_version", info->strDriverVer, sizeof info->strDriverVer);
    return ADL_OK;
}

int ADL2_OverdriveN_Temperature_Get(void *context, int index, int temperatureType, int *temperature)
{
    static const char *const keys[] = { "adl_odn_temperature", NULL };
    long long values[1];
    int result;
    (void)context;
    if (temperature == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    if (temperatureType != ADL_ODN_TEMPERATURE_TYPE_CORE) return ADL_ERR_NOT_SUPPORTED;
    *temperature = values[0];
    return ADL_OK;
}

int ADL_Overdrive5_Temperature_Get(int index, int thermalControllerIndex, ADLTemperature *temperature)
{
    static const char *const keys[] = { "adl_od5_temperature", NULL };
    long long values[1];
    int result;
    if (temperature == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    if (thermalControllerIndex != 0) return ADL_ERR_NOT_SUPPORTED;
    temperature->iTemperature = values[0];
    return ADL_OK;
}

int ADL_Adapter_VideoBiosInfo_Get(int index, ADLBiosInfo *info)
{
    int gpu = adl_adapter(index);
    if (info == NULL) return ADL_ERR_NULL_POINTER;
    if (gpu < 0) return ADL_ERR_INVALID_ADL_IDX;
    if (standin_str(gpu, "adl_bios_version") == NULL) return ADL_ERR_NOT_SUPPORTED;
    memset(info, 0, sizeof *info);
    standin_copy(gpu, "adl_bios_version", info->strVersion, sizeof info->strVersion);
    return ADL_OK;
}

int ADL_Adapter_CrossFire_Get(int index, ADLCrossfireComb *combination, ADLCrossfireInfo *info)
{
    static const char *const keys[] = { "adl_crossfire_supported", NULL };
    long long values[1];
    int result;
    if (combination == NULL || info == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    memset(combination, 0, sizeof *combination);
    memset(info, 0, sizeof *info);
    info->iSupported = values[0];
    return ADL_OK;
}

int ADL2_Workstation_ECC_Caps(void *context, int index, int *supported)
{
    static const char *const keys[] = { "adl_ecc_supported", NULL };
    long long values[1];
    int result;
    (void)context;
    if (supported == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    *supported = values[0];
    return ADL_OK;
}

int ADL2_Workstation_ECC_Get(void *context, int index, int *defaultMode, int *currentMode, int *desiredMode)
{
    static const char *const keys[] = { "adl_ecc_current_mode", NULL };
    long long values[1];
    int result;
    (void)context;
    if (defaultMode == NULL || currentMode == NULL || desiredMode == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    *defaultMode = 0;
    *currentMode = values[0];
    *desiredMode = 0;
    return ADL_OK;
}

int ADL2_Workstation_ECCData_Get(void *context, int index, ADLECCData *data)
{
    static const char *const keys[] = { "adl_ecc_sec", "adl_ecc_ded", NULL };
    long long values[2];
    int result;
    (void)context;
    if (data == NULL) return ADL_ERR_NULL_POINTER;
    if ((result = adl_read(index, keys, values)) != ADL_OK) return result;
    data->iSec = values[0];
    data->iDed = values[1];
    return ADL_OK;
}
