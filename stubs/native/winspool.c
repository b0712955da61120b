/* Plain stand-in for the Windows print spooler calls (winspool.Drv) that PrinterDriverUtil and
 * Win32_Printer make. A print queue is a folder under $PRINT_QUEUES_DIR (default $HOME/PrintQueues):
 * the folder's name is the queue's name, its file "driver" holds the driver name (the queue's name
 * when missing), and each document written to the queue lands in the folder as a file with the
 * bytes sent. Built as winspool.Drv.so, the name .NET probes for DllImport("winspool.Drv") on Linux. */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define ERROR_INVALID_PRINTER_NAME 1801
#define ERROR_INSUFFICIENT_BUFFER 122

typedef struct {
    char dir[4096];
    FILE *doc;
} queue_handle;

typedef struct {
    char *pDocName;
    char *pOutputFile;
    char *pDatatype;
} DOC_INFO_1A;

typedef struct {
    char *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    void *pDevMode;
    char *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    int32_t Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2A;

static __thread int last_error;

/* .NET reads the error of a SetLastError import from here on Unix. */
static void set_error(int error)
{
    last_error = error;
    errno = error;
}

static void queues_dir(char *out, size_t size)
{
    const char *dir = getenv("PRINT_QUEUES_DIR");
    if (dir && *dir)
        snprintf(out, size, "%s", dir);
    else
        snprintf(out, size, "%s/PrintQueues", getenv("HOME") ? getenv("HOME") : ".");
}

static int queue_path(const char *name, char *out, size_t size)
{
    char base[4096];
    struct stat st;
    if (!name || !*name || strchr(name, '/') || strcmp(name, ".") == 0 || strcmp(name, "..") == 0)
        return 0;
    queues_dir(base, sizeof base);
    snprintf(out, size, "%s/%s", base, name);
    return stat(out, &st) == 0 && S_ISDIR(st.st_mode);
}

static void driver_name(const char *dir, const char *fallback, char *out, size_t size)
{
    char path[4500];
    snprintf(path, sizeof path, "%s/driver", dir);
    snprintf(out, size, "%s", fallback);
    FILE *f = fopen(path, "r");
    if (!f)
        return;
    if (fgets(out, (int)size, f))
        out[strcspn(out, "\r\n")] = 0;
    fclose(f);
}

int OpenPrinterA(const char *name, void **handle, void *defaults)
{
    (void)defaults;
    char dir[4096];
    if (!queue_path(name, dir, sizeof dir)) {
        set_error(ERROR_INVALID_PRINTER_NAME);
        return 0;
    }
    queue_handle *q = calloc(1, sizeof *q);
    snprintf(q->dir, sizeof q->dir, "%s", dir);
    *handle = q;
    return 1;
}

int ClosePrinter(void *handle)
{
    queue_handle *q = handle;
    if (!q)
        return 0;
    if (q->doc)
        fclose(q->doc);
    free(q);
    return 1;
}

int StartDocPrinterA(void *handle, int level, DOC_INFO_1A *info)
{
    (void)level;
    static int counter;
    queue_handle *q = handle;
    char path[4400], name[256] = "document";
    if (!q || q->doc)
        return 0;
    if (info && info->pDocName) {
        snprintf(name, sizeof name, "%s", info->pDocName);
        for (char *c = name; *c; c++)
            if (*c == '/' || *c == '\\')
                *c = '_';
    }
    snprintf(path, sizeof path, "%s/%ld-%d-%d-%s", q->dir, (long)time(NULL), (int)getpid(), ++counter, name);
    q->doc = fopen(path, "wb");
    if (!q->doc) {
        set_error(errno);
        return 0;
    }
    return counter;
}

int StartPagePrinter(void *handle) { return handle != NULL; }

int EndPagePrinter(void *handle) { return handle != NULL; }

int WritePrinter(void *handle, const void *bytes, int count, int *written)
{
    queue_handle *q = handle;
    *written = 0;
    if (!q || !q->doc)
        return 0;
    *written = (int)fwrite(bytes, 1, (size_t)count, q->doc);
    return *written == count;
}

int EndDocPrinter(void *handle)
{
    queue_handle *q = handle;
    if (!q || !q->doc)
        return 0;
    fclose(q->doc);
    q->doc = NULL;
    return 1;
}

/* Lists the queues as PRINTER_INFO_2A records followed by their strings, as Windows does. */
int EnumPrintersA(int flags, const char *name, int level, unsigned char *buffer, int cbBuf, int *needed, int *returned)
{
    (void)flags; (void)name;
    char base[4096];
    queues_dir(base, sizeof base);
    *needed = 0;
    *returned = 0;
    if (level != 2)
        return 0;
    DIR *d = opendir(base);
    if (!d)
        return 1;
    char names[256][256], drivers[256][256];
    int n = 0;
    size_t strings = 0;
    struct dirent *e;
    while ((e = readdir(d)) && n < 256) {
        char dir[4400];
        if (e->d_name[0] == '.' || !queue_path(e->d_name, dir, sizeof dir))
            continue;
        snprintf(names[n], sizeof names[n], "%s", e->d_name);
        driver_name(dir, e->d_name, drivers[n], sizeof drivers[n]);
        strings += strlen(names[n]) + strlen(drivers[n]) + 2;
        n++;
    }
    closedir(d);
    size_t total = n * sizeof(PRINTER_INFO_2A) + strings;
    *needed = (int)total;
    if (!buffer || (size_t)cbBuf < total) {
        set_error(ERROR_INSUFFICIENT_BUFFER);
        return 0;
    }
    memset(buffer, 0, total);
    char *text = (char *)buffer + n * sizeof(PRINTER_INFO_2A);
    for (int i = 0; i < n; i++) {
        PRINTER_INFO_2A *info = (PRINTER_INFO_2A *)buffer + i;
        info->pPrinterName = strcpy(text, names[i]);
        text += strlen(names[i]) + 1;
        info->pDriverName = strcpy(text, drivers[i]);
        text += strlen(drivers[i]) + 1;
    }
    *returned = n;
    return 1;
}
