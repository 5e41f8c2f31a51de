/*
 * OpenCL part of the GPU stand-in; see gpustandin.c for the file format.
 *
 * The platforms are numbered 0 up to the highest opencl_platform of a device (0 when none gives
 * one). A platform's devices are the sections that carry opencl_index and its number as
 * opencl_platform (0 when absent), in opencl_index order, all of type CL_DEVICE_TYPE_GPU; a
 * platform without one has no GPU, as a CPU-only runtime. clGetDeviceInfo answers these queries
 * from these keys, as OpenCL reports them; a query without its key, or any other query, fails
 * with CL_INVALID_VALUE:
 *   CL_DEVICE_NAME                 opencl_name                 string, e.g. Ellesmere
 *   CL_DEVICE_VENDOR_ID            opencl_vendor_id            cl_uint, PCI vendor id, e.g. 0x1002
 *   CL_DEVICE_MAX_CLOCK_FREQUENCY  opencl_max_clock_frequency  cl_uint, MHz
 *   CL_DEVICE_MAX_COMPUTE_UNITS    opencl_max_compute_units    cl_uint
 *   CL_DEVICE_MAX_CONSTANT_ARGS    opencl_max_constant_args    cl_uint
 *   CL_DEVICE_OPENCL_C_VERSION     opencl_c_version            string, e.g. OpenCL C 2.0
 *   CL_DEVICE_BOARD_NAME_AMD       opencl_board_name_amd       string, e.g. Radeon RX 580 Series
 *   CL_DEVICE_PCIE_ID_AMD          opencl_pcie_id_amd          cl_uint, PCIe device id
 *   CL_DEVICE_PCI_BUS_ID_NV        opencl_pci_bus_id_nv        cl_uint, PCI bus number
 *   CL_DEVICE_DOUBLE_FP_CONFIG     opencl_double_fp_config     cl_device_fp_config, 64-bit bit field
 * Strings are returned NUL-terminated; sizes follow OpenCL (param_value NULL asks the size only,
 * a buffer too small is CL_INVALID_VALUE). The file is read again at clGetPlatformIDs.
 */
#include "gpustandin.h"

#include <stdint.h>
#include <string.h>

#define CL_SUCCESS 0
#define CL_DEVICE_NOT_FOUND -1
#define CL_INVALID_VALUE -30
#define CL_INVALID_DEVICE_TYPE -31
#define CL_INVALID_PLATFORM -32
#define CL_INVALID_DEVICE -33

#define CL_DEVICE_TYPE_DEFAULT 1ULL
#define CL_DEVICE_TYPE_GPU 4ULL
#define CL_DEVICE_TYPE_KNOWN 0x1FULL
#define CL_DEVICE_TYPE_ALL 0xFFFFFFFFULL

#define CL_MAX_DEVICES 64
#define CL_MAX_PLATFORMS 8

typedef int32_t cl_int;
typedef uint32_t cl_uint;
typedef uint64_t cl_device_type;

static const struct {
    cl_uint param;
    const char *key;
    int string;
    int wide;
} cl_queries[] = {
    { 0x102B, "opencl_name", 1 },
    { 0x1001, "opencl_vendor_id", 0 },
    { 0x100C, "opencl_max_clock_frequency", 0 },
    { 0x1002, "opencl_max_compute_units", 0 },
    { 0x1021, "opencl_max_constant_args", 0 },
    { 0x103D, "opencl_c_version", 1 },
    { 0x4038, "opencl_board_name_amd", 1 },
    { 0x4034, "opencl_pcie_id_amd", 0 },
    { 0x4008, "opencl_pci_bus_id_nv", 0 },
    { 0x1032, "opencl_double_fp_config", 0, 1 },
};

/* The platforms' handles: addresses that are not NULL and are the stand-in's own. */
static const char cl_platforms[CL_MAX_PLATFORMS];
static int cl_platform_count;

/* The platform number of section gpu: its opencl_platform, 0 when absent. */
static long long cl_platform_of(int gpu)
{
    long long number;
    return standin_int(gpu, "opencl_platform", &number) ? number : 0;
}

cl_int clGetPlatformIDs(cl_uint num_entries, void **platforms, cl_uint *num_platforms)
{
    int gpus[CL_MAX_DEVICES], count, i;
    if ((num_entries == 0 && platforms != NULL) || (platforms == NULL && num_platforms == NULL)) return CL_INVALID_VALUE;
    standin_load();
    count = standin_list("opencl_index", gpus, CL_MAX_DEVICES);
    for (cl_platform_count = 1, i = 0; i < count; i++) {
        long long number = cl_platform_of(gpus[i]);
        if (number >= cl_platform_count && number < CL_MAX_PLATFORMS) cl_platform_count = (int)number + 1;
    }
    for (i = 0; platforms != NULL && i < cl_platform_count && i < (int)num_entries; i++) platforms[i] = (void *)&cl_platforms[i];
    if (num_platforms != NULL) *num_platforms = cl_platform_count;
    return CL_SUCCESS;
}

cl_int clGetDeviceIDs(void *platform, cl_device_type type, cl_uint num_entries, void **devices, cl_uint *num_devices)
{
    int gpus[CL_MAX_DEVICES], listed, count, i;
    uintptr_t number = (uintptr_t)platform - (uintptr_t)cl_platforms;
    if (number >= (uintptr_t)cl_platform_count) return CL_INVALID_PLATFORM;
    if (type != CL_DEVICE_TYPE_ALL && (type == 0 || (type & ~CL_DEVICE_TYPE_KNOWN) != 0)) return CL_INVALID_DEVICE_TYPE;
    if ((num_entries == 0 && devices != NULL) || (devices == NULL && num_devices == NULL)) return CL_INVALID_VALUE;
    listed = standin_list("opencl_index", gpus, CL_MAX_DEVICES);
    for (count = i = 0; i < listed; i++) {
        if (cl_platform_of(gpus[i]) == (long long)number) gpus[count++] = gpus[i];
    }
    /* Every device is a GPU; the default device is the first. */
    if (type != CL_DEVICE_TYPE_ALL && (type & CL_DEVICE_TYPE_GPU) == 0) count = (type & CL_DEVICE_TYPE_DEFAULT) != 0 && count > 0 ? 1 : 0;
    if (count == 0) return CL_DEVICE_NOT_FOUND;
    for (i = 0; devices != NULL && i < count && i < (int)num_entries; i++) devices[i] = standin_handle(gpus[i]);
    if (num_devices != NULL) *num_devices = count;
    return CL_SUCCESS;
}

cl_int clGetDeviceInfo(void *device, cl_uint param_name, size_t param_value_size, void *param_value, size_t *param_value_size_ret)
{
    int gpu = standin_gpu(device);
    long long number;
    cl_uint value;
    uint64_t value64;
    const char *text;
    const void *answer;
    size_t i, size;

    if (gpu < 0 || !standin_int(gpu, "opencl_index", &number)) return CL_INVALID_DEVICE;
    for (i = 0; i < sizeof cl_queries / sizeof cl_queries[0] && cl_queries[i].param != param_name; i++) {
    }
    if (i == sizeof cl_queries / sizeof cl_queries[0]) return CL_INVALID_VALUE;
    if (cl_queries[i].string) {
        if ((text = standin_str(gpu, cl_queries[i].key)) == NULL) return CL_INVALID_VALUE;
        answer = text;
        size = strlen(text) + 1;
    } else {
        if (!standin_int(gpu, cl_queries[i].key, &number)) return CL_INVALID_VALUE;
        value = (cl_uint)number;
        value64 = (uint64_t)number;
        answer = cl_queries[i].wide ? (const void *)&value64 : &value;
        size = cl_queries[i].wide ? sizeof value64 : sizeof value;
    }
    if (param_value != NULL) {
        if (param_value_size < size) return CL_INVALID_VALUE;
        memcpy(param_value, answer, size);
    }
    if (param_value_size_ret != NULL) *param_value_size_ret = size;
    return CL_SUCCESS;
}
