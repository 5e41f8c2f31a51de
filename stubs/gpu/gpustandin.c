/*
 * Stand-in for the GPU driver libraries (NVML, NVAPI, ADL, OpenCL, DXGI) on machines without
 * them. It simulates the GPUs described in the text file named by the environment variable
 * GPU_STANDIN and reports only what that file says; it holds no values of its own.
 *
 * File format:
 *   # a comment
 *   [gpu]                     starts the description of one simulated GPU (or adapter entry)
 *   key = value               one property of it; keys are case-sensitive, values are text,
 *                             numbers are decimal or hex (0x...)
 *
 * Each API lists the sections that carry its index key, ordered by that key, so one file can
 * describe GPUs of several vendors and list them in a different order per API:
 *   nvml_index, nvapi_index, adl_index, opencl_index, dxgi_index
 * The keys each API reads are listed at the top of its part (nvidia.c, amd.c, opencl.c,
 * dxgi.c) and in the README. A call whose key is missing fails with the API's "not supported"
 * status. The file is read again at each enumeration (nvmlInit, NvAPI_EnumPhysicalGPUs,
 * ADL_Adapter_NumberOfAdapters_Get, clGetPlatformIDs, CreateDXGIFactory).
 */
#include "gpustandin.h"

#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_GPUS 16
#define MAX_KEYS 128

struct entry {
    char key[64];
    char value[256];
};

struct section {
    int count;
    struct entry entries[MAX_KEYS];
};

static struct section sections[MAX_GPUS];
static int section_count;

static char *trim(char *text)
{
    char *end;
    while (*text == ' ' || *text == '\t') text++;
    end = text + strlen(text);
    while (end > text && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n')) end--;
    *end = '\0';
    return text;
}

int standin_load(void)
{
    const char *path = getenv("GPU_STANDIN");
    char line[512];
    FILE *file;

    section_count = 0;
    if (path == NULL || (file = fopen(path, "r")) == NULL) return 0;
    while (fgets(line, sizeof line, file) != NULL) {
        char *text = trim(line), *equals;
        if (*text == '\0' || *text == '#') continue;
        if (strcmp(text, "[gpu]") == 0) {
            if (section_count < MAX_GPUS) sections[section_count++].count = 0;
            continue;
        }
        equals = strchr(text, '=');
        if (equals != NULL && section_count > 0) {
            struct section *section = &sections[section_count - 1];
            struct entry *entry;
            if (section->count == MAX_KEYS) continue;
            entry = &section->entries[section->count++];
            *equals = '\0';
            snprintf(entry->key, sizeof entry->key, "%s", trim(text));
            snprintf(entry->value, sizeof entry->value, "%s", trim(equals + 1));
        }
    }
    fclose(file);
    return section_count;
}

const char *standin_str(int gpu, const char *key)
{
    int i;
    if (gpu < 0 || gpu >= section_count) return NULL;
    for (i = 0; i < sections[gpu].count; i++) {
        if (strcmp(sections[gpu].entries[i].key, key) == 0) return sections[gpu].entries[i].value;
    }
    return NULL;
}

int standin_int(int gpu, const char *key, long long *value)
{
    const char *text = standin_str(gpu, key);
    char *end;
    if (text == NULL || *text == '\0') return 0;
    /* Base 0 would read a leading zero as octal; the format has decimal and 0x hex only. */
    *value = strtoll(text, &end, text[0] == '0' && (text[1] == 'x' || text[1] == 'X') ? 16 : 10);
    return *end == '\0';
}

int standin_ints(int gpu, const char *const *keys, long long *values)
{
    for (; *keys != NULL; keys++, values++) {
        if (!standin_int(gpu, *keys, values)) return 0;
    }
    return 1;
}

int standin_copy(int gpu, const char *key, char *buf, size_t size)
{
    const char *text = standin_str(gpu, key);
    if (text == NULL || size == 0) return 0;
    snprintf(buf, size, "%s", text);
    return 1;
}

int standin_list(const char *index_key, int *gpus, int max)
{
    long long indexes[MAX_GPUS], index;
    int count = 0, gpu, i;
    for (gpu = 0; gpu < section_count && count < max; gpu++) {
        if (!standin_int(gpu, index_key, &index)) continue;
        /* Insertion by index keeps the list ordered as the file asks. */
        for (i = count; i > 0 && indexes[i - 1] > index; i--) {
            indexes[i] = indexes[i - 1];
            gpus[i] = gpus[i - 1];
        }
        indexes[i] = index;
        gpus[i] = gpu;
        count++;
    }
    return count;
}

void *standin_handle(int gpu)
{
    return (void *)(intptr_t)(gpu + 1);
}

int standin_gpu(const void *handle)
{
    int gpu = (int)(intptr_t)handle - 1;
    return gpu >= 0 && gpu < section_count ? gpu : -1;
}
