/* Stand-in for the macOS native calls that the application makes through DllImport:
 * ApplicationServices' AXIsProcessTrusted, libSystem's sysctlbyname, and the IOKit and
 * CoreFoundation calls that list PCI devices. Values come from this machine's /proc and /sys. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/utsname.h>

enum { TYPE_DATA = 1, TYPE_DICTIONARY = 2, TYPE_IO = 3 };

typedef struct { int type; long length; unsigned char bytes[]; } cf_data;
typedef struct { int type; cf_data *model; } cf_dictionary;
typedef struct { int type; char model[128]; } io_entry;
typedef struct { int type; int count; int next; char models[64][128]; } io_iterator;

int AXIsProcessTrusted(void) { return 1; }

static int read_line(const char *path, const char *prefix, char *out, size_t size)
{
    FILE *file = fopen(path, "r");
    char line[512];
    int found = 0;
    if (!file) return 0;
    while (!found && fgets(line, sizeof line, file)) {
        if (strncmp(line, prefix, strlen(prefix)) == 0) {
            char *value = strchr(line, ':');
            value = value && prefix[0] ? value + 1 : line;
            while (*value == ' ' || *value == '\t') value++;
            value[strcspn(value, "\n")] = 0;
            snprintf(out, size, "%s", value);
            found = 1;
        }
    }
    fclose(file);
    return found;
}

int sysctlbyname(const char *name, void *oldp, size_t *oldlenp, void *newp, size_t newlen)
{
    char text[256];
    long long memsize;
    const void *value = text;
    size_t length;
    if (strcmp(name, "machdep.cpu.brand_string") == 0) {
        if (!read_line("/proc/cpuinfo", "model name", text, sizeof text)) return -1;
        length = strlen(text) + 1;
    } else if (strcmp(name, "hw.model") == 0) {
        if (!read_line("/sys/class/dmi/id/product_name", "", text, sizeof text)) {
            struct utsname machine;
            uname(&machine);
            snprintf(text, sizeof text, "%s", machine.machine);
        }
        length = strlen(text) + 1;
    } else if (strcmp(name, "hw.memsize") == 0) {
        if (!read_line("/proc/meminfo", "MemTotal", text, sizeof text)) return -1;
        memsize = atoll(text) * 1024;
        value = &memsize;
        length = sizeof memsize;
    } else {
        return -1;
    }
    if (oldp) memcpy(oldp, value, length < *oldlenp ? length : *oldlenp);
    *oldlenp = length;
    return 0;
}

void *IOServiceMatching(const char *name) { return strdup(name); }

/* Lists PCI display controllers (class 0x03xxxx) by vendor and device ID. */
int IOServiceGetMatchingServices(void *port, void *matching, io_iterator **iterator)
{
    io_iterator *list = calloc(1, sizeof *list);
    DIR *devices = opendir("/sys/bus/pci/devices");
    struct dirent *device;
    char path[512], class_id[32], vendor[32], device_id[32];
    free(matching);
    list->type = TYPE_IO;
    while (devices && (device = readdir(devices)) && list->count < 64) {
        if (device->d_name[0] == '.') continue;
        snprintf(path, sizeof path, "/sys/bus/pci/devices/%s/class", device->d_name);
        if (!read_line(path, "", class_id, sizeof class_id) || strncmp(class_id, "0x03", 4) != 0) continue;
        snprintf(path, sizeof path, "/sys/bus/pci/devices/%s/vendor", device->d_name);
        read_line(path, "", vendor, sizeof vendor);
        snprintf(path, sizeof path, "/sys/bus/pci/devices/%s/device", device->d_name);
        read_line(path, "", device_id, sizeof device_id);
        snprintf(list->models[list->count++], 128, "PCI display controller %s:%s", vendor + 2, device_id + 2);
    }
    if (devices) closedir(devices);
    *iterator = list;
    return 0;
}

io_entry *IOIteratorNext(io_iterator *iterator)
{
    io_entry *entry;
    if (iterator->next >= iterator->count) return NULL;
    entry = calloc(1, sizeof *entry);
    entry->type = TYPE_IO;
    memcpy(entry->model, iterator->models[iterator->next++], 128);
    return entry;
}

int IOObjectRelease(void *object) { free(object); return 0; }

int IORegistryEntryCreateCFProperties(io_entry *entry, cf_dictionary **properties, void *allocator, int options)
{
    size_t length = strlen(entry->model);
    cf_dictionary *dictionary = calloc(1, sizeof *dictionary);
    dictionary->type = TYPE_DICTIONARY;
    dictionary->model = malloc(sizeof(cf_data) + length);
    dictionary->model->type = TYPE_DATA;
    dictionary->model->length = length;
    memcpy(dictionary->model->bytes, entry->model, length);
    *properties = dictionary;
    return 0;
}

void *CFDictionaryGetValue(cf_dictionary *dictionary, const char *key)
{
    return strcmp(key, "model") == 0 ? dictionary->model : NULL;
}

int CFGetTypeID(int *object) { return *object; }

int CFDataGetTypeID(void) { return TYPE_DATA; }

long CFDataGetLength(cf_data *data) { return data->length; }

unsigned char *CFDataGetBytePtr(cf_data *data) { return data->bytes; }

void CFRelease(int *object)
{
    if (*object == TYPE_DICTIONARY) free(((cf_dictionary *)object)->model);
    free(object);
}
