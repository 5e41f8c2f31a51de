/* Stand-in for the GPU driver libraries: the description file reader shared by the API parts. */
#ifndef GPUSTANDIN_H
#define GPUSTANDIN_H

#include <stddef.h>

/* Re-reads the file named by GPU_STANDIN; returns the number of [gpu] sections (0 without one). */
int standin_load(void);

/* The value of key in section gpu, or NULL when the section lacks it. */
const char *standin_str(int gpu, const char *key);

/* Parses the value of key (decimal, or hex with 0x) into *value; 0 when absent or not a number. */
int standin_int(int gpu, const char *key, long long *value);

/* Parses the values of the keys (a NULL-terminated list) into values; 0 when any is absent. */
int standin_ints(int gpu, const char *const *keys, long long *values);

/* Copies the value of key into buf (cut to size - 1, NUL-terminated); 0 when absent. */
int standin_copy(int gpu, const char *key, char *buf, size_t size);

/* Lists the sections that carry index_key, ordered by its value, into gpus; returns how many. */
int standin_list(const char *index_key, int *gpus, int max);

/* A handle for section gpu, and back: handles are section numbers plus one, -1 if unknown. */
void *standin_handle(int gpu);
int standin_gpu(const void *handle);

#endif
