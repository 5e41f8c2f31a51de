/*
 * DXGI part of the GPU stand-in; see gpustandin.c for the file format.
 *
 * CreateDXGIFactory reads the file again and gives an IDXGIFactory whose adapters
 * (EnumAdapters) are the sections that carry dxgi_index, in its order, as they were at that
 * moment. The objects follow DXGI's COM layout (IUnknown, IDXGIObject, then IDXGIFactory or
 * IDXGIAdapter) and count their references; the methods the library never calls return
 * E_NOTIMPL. IDXGIAdapter::GetDesc reports DXGI_ADAPTER_DESC from these keys, as DXGI reports
 * them; the other fields are 0, and an adapter lacking any of the keys fails GetDesc with
 * DXGI_ERROR_UNSUPPORTED:
 *   dxgi_vendor_id             VendorId, PCI vendor id, e.g. 0x1002
 *   dxgi_device_id             DeviceId, PCI device id, e.g. 0x67DF
 *   dxgi_subsys_id             SubSysId, PCI subsystem id (subsystem device in the high 16 bits,
 *                              subsystem vendor in the low 16), e.g. 0xE3871DA2
 *   dxgi_shared_system_memory  SharedSystemMemory in bytes
 */
#include "gpustandin.h"

#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define DXGI_ERROR_INVALID_CALL ((HRESULT)0x887A0001)
#define DXGI_ERROR_NOT_FOUND ((HRESULT)0x887A0002)
#define DXGI_ERROR_UNSUPPORTED ((HRESULT)0x887A0004)

#define DXGI_MAX_ADAPTERS 16

typedef struct {
    uint32_t Data1;
    uint16_t Data2, Data3;
    uint8_t Data4[8];
} GUID;

typedef struct {
    uint16_t Description[128];
    uint32_t VendorId, DeviceId, SubSysId, Revision;
    size_t DedicatedVideoMemory, DedicatedSystemMemory, SharedSystemMemory;
    uint32_t AdapterLuidLowPart;
    int32_t AdapterLuidHighPart;
} DXGI_ADAPTER_DESC;

_Static_assert(sizeof(DXGI_ADAPTER_DESC) == 304, "DXGI_ADAPTER_DESC as dxgi.h lays it out on x64");

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IDXGIObject = { 0xaec22fb8, 0x76f3, 0x4639, { 0x9b, 0xe0, 0x28, 0xeb, 0x43, 0xa6, 0x7a, 0x2e } };
static const GUID IID_IDXGIFactory = { 0x7b7166ec, 0x21c7, 0x44ae, { 0xb2, 0x1a, 0xc9, 0xae, 0x32, 0x1a, 0xe3, 0x69 } };
static const GUID IID_IDXGIAdapter = { 0x2411e7e1, 0x12ac, 0x4ccf, { 0xbd, 0x14, 0x97, 0x98, 0xe8, 0x53, 0x4d, 0xc0 } };

typedef void (*dxgi_slot)(void);

/* What GetDesc answers for one adapter. */
struct dxgi_adapter_data {
    HRESULT status;
    DXGI_ADAPTER_DESC desc;
};

/* A COM object: its vtable first, then its reference count and the interface it implements. */
struct dxgi_object {
    const dxgi_slot *vtable;
    uint32_t references;
    const GUID *iid;
};

struct dxgi_factory {
    struct dxgi_object object;
    int count;
    struct dxgi_adapter_data adapters[DXGI_MAX_ADAPTERS];
};

struct dxgi_adapter {
    struct dxgi_object object;
    struct dxgi_adapter_data data;
};

static HRESULT dxgi_query_interface(struct dxgi_object *self, const GUID *riid, void **object)
{
    if (object == NULL) return E_POINTER;
    if (riid != NULL && (memcmp(riid, &IID_IUnknown, sizeof *riid) == 0 || memcmp(riid, &IID_IDXGIObject, sizeof *riid) == 0
        || memcmp(riid, self->iid, sizeof *riid) == 0)) {
        __atomic_add_fetch(&self->references, 1, __ATOMIC_SEQ_CST);
        *object = self;
        return S_OK;
    }
    *object = NULL;
    return E_NOINTERFACE;
}

static uint32_t dxgi_add_ref(struct dxgi_object *self)
{
    return __atomic_add_fetch(&self->references, 1, __ATOMIC_SEQ_CST);
}

static uint32_t dxgi_release(struct dxgi_object *self)
{
    uint32_t references = __atomic_sub_fetch(&self->references, 1, __ATOMIC_SEQ_CST);
    if (references == 0) free(self);
    return references;
}

static HRESULT dxgi_not_implemented(void)
{
    return E_NOTIMPL;
}

static HRESULT dxgi_adapter_get_desc(struct dxgi_adapter *self, DXGI_ADAPTER_DESC *desc)
{
    if (desc == NULL) return E_INVALIDARG;
    if (self->data.status == S_OK) *desc = self->data.desc;
    return self->data.status;
}

static const dxgi_slot dxgi_adapter_vtable[] = {
    (dxgi_slot)dxgi_query_interface, (dxgi_slot)dxgi_add_ref, (dxgi_slot)dxgi_release,
    (dxgi_slot)dxgi_not_implemented, (dxgi_slot)dxgi_not_implemented, /* SetPrivateData, SetPrivateDataInterface */
    (dxgi_slot)dxgi_not_implemented, (dxgi_slot)dxgi_not_implemented, /* GetPrivateData, GetParent */
    (dxgi_slot)dxgi_not_implemented,                                  /* EnumOutputs */
    (dxgi_slot)dxgi_adapter_get_desc,
    (dxgi_slot)dxgi_not_implemented,                                  /* CheckInterfaceSupport */
};

static HRESULT dxgi_factory_enum_adapters(struct dxgi_factory *self, uint32_t index, struct dxgi_adapter **adapter)
{
    if (adapter == NULL) return DXGI_ERROR_INVALID_CALL;
    *adapter = NULL;
    if (index >= (uint32_t)self->count) return DXGI_ERROR_NOT_FOUND;
    if ((*adapter = calloc(1, sizeof **adapter)) == NULL) return E_OUTOFMEMORY;
    (*adapter)->object.vtable = dxgi_adapter_vtable;
    (*adapter)->object.references = 1;
    (*adapter)->object.iid = &IID_IDXGIAdapter;
    (*adapter)->data = self->adapters[index];
    return S_OK;
}

static const dxgi_slot dxgi_factory_vtable[] = {
    (dxgi_slot)dxgi_query_interface, (dxgi_slot)dxgi_add_ref, (dxgi_slot)dxgi_release,
    (dxgi_slot)dxgi_not_implemented, (dxgi_slot)dxgi_not_implemented, /* SetPrivateData, SetPrivateDataInterface */
    (dxgi_slot)dxgi_not_implemented, (dxgi_slot)dxgi_not_implemented, /* GetPrivateData, GetParent */
    (dxgi_slot)dxgi_factory_enum_adapters,
    (dxgi_slot)dxgi_not_implemented, (dxgi_slot)dxgi_not_implemented, /* MakeWindowAssociation, GetWindowAssociation */
    (dxgi_slot)dxgi_not_implemented, (dxgi_slot)dxgi_not_implemented, /* CreateSwapChain, CreateSoftwareAdapter */
};

/* Fills what GetDesc answers for section gpu. */
static void dxgi_read_adapter(int gpu, struct dxgi_adapter_data *data)
{
    static const char *const keys[] = { "dxgi_vendor_id", "dxgi_device_id", "dxgi_subsys_id", "dxgi_shared_system_memory", NULL };
    long long values[4];
    memset(data, 0, sizeof *data);
    if (!standin_ints(gpu, keys, values)) {
        data->status = DXGI_ERROR_UNSUPPORTED;
        return;
    }
    data->desc.VendorId = (uint32_t)values[0];
    data->desc.DeviceId = (uint32_t)values[1];
    data->desc.SubSysId = (uint32_t)values[2];
    data->desc.SharedSystemMemory = (size_t)values[3];
}

/* riid is passed by value, as the library's delegate passes its Guid. */
HRESULT CreateDXGIFactory(GUID riid, void **factory)
{
    int gpus[DXGI_MAX_ADAPTERS], i;
    struct dxgi_factory *created;
    HRESULT result;

    if (factory == NULL) return DXGI_ERROR_INVALID_CALL;
    *factory = NULL;
    standin_load();
    if ((created = calloc(1, sizeof *created)) == NULL) return E_OUTOFMEMORY;
    created->object.vtable = dxgi_factory_vtable;
    created->object.references = 1;
    created->object.iid = &IID_IDXGIFactory;
    created->count = standin_list("dxgi_index", gpus, DXGI_MAX_ADAPTERS);
    for (i = 0; i < created->count; i++) dxgi_read_adapter(gpus[i], &created->adapters[i]);

    /* The caller gets the interface it asked for, or E_NOINTERFACE. */
    result = dxgi_query_interface(&created->object, &riid, factory);
    dxgi_release(&created->object);
    return result;
}
