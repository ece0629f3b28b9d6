/* Stands in for the product's native library ValraBexNative.dll (its log: Log_setModuleName,
 * Log_writeLog) and for the Windows calls the add-in makes: kernel32's GetCurrentProcessId and
 * CallNamedPipe, user32's FlashWindowEx (and the list control's GetCapture, LoadCursor and SetCursor).
 * Mono's <dllmap> in the add-in's and the control's .dll.config sends these
 * DLL names here.
 *
 * Log: one line per call, appended to $VALRABEX_LOG, else ($TMPDIR or /tmp)/ValraBexNative.log.
 * CallNamedPipe: the named pipe is an AF_UNIX stream socket at
 *   ($VALRABEX_PIPE_DIR or /tmp) + "/" + pipe name with every '\' and '/' replaced by '_'.
 * The request ends when the writing side is shut down; the answer ends when the service closes.
 * Failures set errno (which Mono hands to Marshal.GetLastWin32Error for SetLastError imports) and
 * a per-thread last error that Log_writeLog's GLE flag reports, as GetLastError would. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

enum { LOG_DBG = 0x02, LOG_INFO = 0x05, LOG_WARN = 0x08, LOG_ERR = 0x0B, LOG_GLE = 0x10 };

static pthread_mutex_t moduleLock = PTHREAD_MUTEX_INITIALIZER;
static char moduleName[256] = "";
static __thread int lastError = 0;

/* UTF-16 (what Mono passes for CharSet.Unicode) to a malloc'd UTF-8 string. */
static char* utf16ToUtf8(const uint16_t* s)
{
    size_t n = 0;
    if (s == NULL) return strdup("");
    while (s[n] != 0) n++;
    char* out = malloc(n * 3 + 1);
    if (out == NULL) return NULL;
    char* p = out;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        }
        else if (c >= 0xD800 && c < 0xE000) c = 0xFFFD;
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | (c >> 6)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *p++ = (char)(0xE0 | (c >> 12)); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xF0 | (c >> 18)); *p++ = (char)(0x80 | ((c >> 12) & 0x3F)); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return out;
}

static const char* levelName(int level)
{
    switch (level & ~LOG_GLE)
    {
        case LOG_DBG: return "DBG";
        case LOG_INFO: return "INFO";
        case LOG_WARN: return "WARN";
        case LOG_ERR: return "ERR";
        default: return "?";
    }
}

static void logPath(char* path, size_t size)
{
    const char* env = getenv("VALRABEX_LOG");
    if (env != NULL && env[0] != 0) { snprintf(path, size, "%s", env); return; }
    const char* dir = getenv("TMPDIR");
    snprintf(path, size, "%s/ValraBexNative.log", dir != NULL && dir[0] != 0 ? dir : "/tmp");
}

/* Appends one line (timestamp, pid, level, module, text) with a single write, so lines from
 * several processes do not mix. */
static void writeLine(int level, const char* text)
{
    int err = lastError;
    char path[4096], stamp[32], module[256], line[8192], errText[256] = "";
    struct timeval tv;
    struct tm tm;
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tm);
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", &tm);
    pthread_mutex_lock(&moduleLock);
    snprintf(module, sizeof module, "%s", moduleName[0] != 0 ? moduleName : "-");
    pthread_mutex_unlock(&moduleLock);
    if (level & LOG_GLE)
    {
        char buf[200];
        const char* msg = strerror_r(err, buf, sizeof buf);
        snprintf(errText, sizeof errText, " (last error %d: %s)", err, msg);
    }
    int len = snprintf(line, sizeof line, "%s.%03ld [%ld] %-4s %s: %s%s\n", stamp, (long)(tv.tv_usec / 1000),
        (long)getpid(), levelName(level), module, text, errText);
    if (len < 0) return;
    if ((size_t)len >= sizeof line) { len = sizeof line - 1; line[len - 1] = '\n'; }
    logPath(path, sizeof path);
    int fd = open(path, O_WRONLY | O_APPEND | O_CREAT | O_CLOEXEC, 0644);
    if (fd < 0) return;
    ssize_t w = write(fd, line, (size_t)len);
    (void)w;
    close(fd);
}

EXPORT void Log_setModuleName(const uint16_t* name)
{
    char* s = utf16ToUtf8(name);
    if (s == NULL) return;
    pthread_mutex_lock(&moduleLock);
    snprintf(moduleName, sizeof moduleName, "%s", s);
    pthread_mutex_unlock(&moduleLock);
    free(s);
}

EXPORT void Log_writeLog(int level, const uint16_t* line)
{
    char* s = utf16ToUtf8(line);
    if (s == NULL) return;
    writeLine(level, s);
    free(s);
}

EXPORT uint32_t GetCurrentProcessId(void)
{
    return (uint32_t)getpid();
}

static int fail(int err)
{
    lastError = err;
    errno = err;
    return 0;
}

/* Milliseconds left before the deadline; -1 waits without limit. */
static int remainingMs(const struct timespec* deadline, int forever)
{
    if (forever) return -1;
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    long long ms = (deadline->tv_sec - now.tv_sec) * 1000LL + (deadline->tv_nsec - now.tv_nsec) / 1000000;
    return ms < 0 ? 0 : (int)(ms > 0x7FFFFFFF ? 0x7FFFFFFF : ms);
}

static int waitFor(int fd, short events, const struct timespec* deadline, int forever)
{
    struct pollfd p = { fd, events, 0 };
    for (;;)
    {
        int r = poll(&p, 1, remainingMs(deadline, forever));
        if (r > 0) return 0;
        if (r == 0) return ETIMEDOUT;
        if (errno != EINTR) return errno;
    }
}

/* Connects to the pipe's socket, sends the request, reads the answer (up to outLen bytes) and
 * closes, all within timeoutMs (0xFFFFFFFF: no limit; 0: the pipe default of 50 ms). */
EXPORT int CallNamedPipe(const uint16_t* pipeName, const void* inBuf, uint32_t inLen, void* outBuf,
    uint32_t outLen, uint32_t* bytesRead, uint32_t timeoutMs)
{
    struct sockaddr_un addr;
    struct timespec deadline;
    int forever = timeoutMs == 0xFFFFFFFFu;
    if (bytesRead != NULL) *bytesRead = 0;
    if (timeoutMs == 0) timeoutMs = 50;
    clock_gettime(CLOCK_MONOTONIC, &deadline);
    deadline.tv_sec += timeoutMs / 1000;
    deadline.tv_nsec += (long)(timeoutMs % 1000) * 1000000;
    if (deadline.tv_nsec >= 1000000000) { deadline.tv_sec++; deadline.tv_nsec -= 1000000000; }

    char* name = utf16ToUtf8(pipeName);
    if (name == NULL) return fail(ENOMEM);
    for (char* c = name; *c != 0; c++) if (*c == '\\' || *c == '/') *c = '_';
    const char* dir = getenv("VALRABEX_PIPE_DIR");
    memset(&addr, 0, sizeof addr);
    addr.sun_family = AF_UNIX;
    int n = snprintf(addr.sun_path, sizeof addr.sun_path, "%s/%s", dir != NULL && dir[0] != 0 ? dir : "/tmp", name);
    free(name);
    if (n < 0 || (size_t)n >= sizeof addr.sun_path) return fail(ENAMETOOLONG);

    int fd = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC | SOCK_NONBLOCK, 0);
    if (fd < 0) return fail(errno);
    int err = 0;
    if (connect(fd, (struct sockaddr*)&addr, sizeof addr) != 0)
    {
        err = errno;
        if (err == EINPROGRESS || err == EAGAIN)
        {
            socklen_t len = sizeof err;
            err = waitFor(fd, POLLOUT, &deadline, forever);
            if (err == 0 && getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &len) != 0) err = errno;
        }
    }
    for (uint32_t sent = 0; err == 0 && sent < inLen;)
    {
        ssize_t w = send(fd, (const char*)inBuf + sent, inLen - sent, MSG_NOSIGNAL);
        if (w > 0) sent += (uint32_t)w;
        else if (w < 0 && errno == EINTR) continue;
        else if (w < 0 && errno == EAGAIN) err = waitFor(fd, POLLOUT, &deadline, forever);
        else err = w < 0 ? errno : EPIPE;
    }
    if (err == 0 && shutdown(fd, SHUT_WR) != 0) err = errno;
    uint32_t got = 0;
    while (err == 0 && got < outLen)
    {
        ssize_t r = recv(fd, (char*)outBuf + got, outLen - got, 0);
        if (r > 0) got += (uint32_t)r;
        else if (r == 0) break;
        else if (errno == EINTR) continue;
        else if (errno == EAGAIN) err = waitFor(fd, POLLIN, &deadline, forever);
        else err = errno;
    }
    close(fd);
    /* A service that closes without answering is a broken pipe, as on Windows. */
    if (err == 0 && got == 0 && outLen > 0) err = EPIPE;
    if (err != 0) return fail(err);
    if (bytesRead != NULL) *bytesRead = got;
    errno = 0;
    return 1;
}

/* FLASHWINFO as user32 declares it; hwnd is pointer-sized. */
typedef struct
{
    uint32_t cbSize;
    void* hwnd;
    uint32_t dwFlags;
    uint32_t uCount;
    uint32_t dwTimeout;
} FLASHWINFO;

/* There is no window to flash here: the flash is recorded in the log. */
EXPORT int FlashWindowEx(const FLASHWINFO* info)
{
    char text[160];
    if (info == NULL || info->cbSize != sizeof(FLASHWINFO)) return fail(EINVAL);
    snprintf(text, sizeof text, "FlashWindowEx hwnd=%p flags=0x%X count=%u timeout=%u",
        info->hwnd, info->dwFlags, info->uCount, info->dwTimeout);
    writeLine(LOG_INFO, text);
    return 1;
}

/* The list control's user32 calls. Mono's Windows Forms keeps the mouse capture to itself, so no
 * native window holds it; a cursor handle stands for the system cursor id it was loaded from, and
 * SetCursor keeps the current one. */
static intptr_t currentCursor = 0;

EXPORT void* GetCapture(void)
{
    return NULL;
}

EXPORT intptr_t LoadCursor(intptr_t instance, intptr_t cursorName)
{
    (void)instance;
    return cursorName;
}

EXPORT intptr_t SetCursor(intptr_t cursor)
{
    intptr_t previous = currentCursor;
    currentCursor = cursor;
    return previous;
}
