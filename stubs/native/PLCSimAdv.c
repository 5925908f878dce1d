/*
 * Stand-in for the native PLC simulation component "PLCSimAdv" of a backend installation: a shared
 * library with the eleven exports that src/NativeDllWrapper.cs binds (cdecl, int32 result, 0 =
 * success; strings UTF-16, as the wrapper's delegates declare CharSet.Unicode).
 *
 * What it does, and no more:
 * - a life cycle: registerCallback, setup(controllerId), start, boot, execute (one PLC cycle),
 *   shutdown, stop, teardown; calls out of order fail;
 * - boot starts the PLC runtime as a child process (here "cat" reading an idle pipe, so it ends
 *   by itself when the library or the middleware goes away) and raises RegisterProcess (9) with
 *   its pid; shutdown ends it, waiting up to the timeout given by SetTimeout, and raises
 *   UnregisterProcess (10); execute fails once the runtime has gone;
 * - performCommand answers the commands of MWXmlPerformCommandBuilder's XML that the middleware
 *   sends to every component (SetTimeout, RegisterForeignProcessID, VCEvent, RegisterJobList,
 *   UnregisterJobList, RegisterForToolDataChange, UnregisterFromToolDataChange, UploadToolData);
 *   it owns no tool data, so any other command fails;
 * - setup writes its data-dictionary catalog PLCSimAdv_CATALOG (layout of
 *   src/OA/VMxOADataDictionaryAccessService.cs) with the one entry the middleware reads from it,
 *   Events (no PLC events occur here, so it stays 0); Mono keeps named memory maps inside its
 *   process, so the catalog is the shared-memory file /dev/shm/PLCSimAdv_CATALOG, which the
 *   middleware opens instead; teardown removes it;
 * - load and save: the PLC keeps no project data. Native code here has no OLE structured
 *   storage to write into the .vcp, so both only check that the given file is a compound file
 *   and write nothing.
 * Trace lines go to the file named by VMX_TRACE_FILE (all levels), else errors to stderr.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <spawn.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/time.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

extern char **environ;

/* sendEvent callback of the middleware (VMxNativeDllEventHandler). */
typedef int32_t (*send_event_fn)(uint32_t controllerId, uint32_t eventType, uint32_t lParam, uint32_t wParam);

/* VMxEventTypeEnum values used here. */
enum
{
    EVT_REGISTER_PROCESS = 9,
    EVT_UNREGISTER_PROCESS = 10,
    EVT_CONTROLLER_APP_RESET = 23
};

enum plc_state
{
    PLC_LOADED,
    PLC_SET_UP,
    PLC_STARTED,
    PLC_BOOTED
};

#define INFINITE_TIMEOUT 0xFFFFFFFFu
#define MAX_PARAMETERS 3

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static send_event_fn g_send_event;
static uint32_t g_controller_id;
static enum plc_state g_state = PLC_LOADED;
static uint32_t g_timeout_ms = 5000;
static uint32_t g_foreign_pid;
static uint32_t g_job_lists;
static int g_tool_data_registered;
static uint64_t g_cycles;
static pid_t g_runtime_pid;
static int g_runtime_pipe = -1;

/* ---- tracing ---------------------------------------------------------------------------- */

static void trace(const char *level, const char *fmt, ...)
{
    const char *path = getenv("VMX_TRACE_FILE");
    int to_file = path != NULL && path[0] != '\0';
    if (!to_file && strcmp(level, "ERR") != 0 && strcmp(level, "WRN") != 0)
    {
        return;
    }

    char text[1024];
    va_list args;
    va_start(args, fmt);
    vsnprintf(text, sizeof text, fmt, args);
    va_end(args);

    struct timeval now;
    struct tm local;
    gettimeofday(&now, NULL);
    localtime_r(&now.tv_sec, &local);
    char line[1200];
    int length = snprintf(line, sizeof line, "%04d-%02d-%02d %02d:%02d:%02d.%03ld [%d/native] %s PLCSimAdv: %s\n",
                          local.tm_year + 1900, local.tm_mon + 1, local.tm_mday, local.tm_hour, local.tm_min,
                          local.tm_sec, (long)(now.tv_usec / 1000), (int)getpid(), level, text);
    if (length < 0)
    {
        return;
    }
    if (length >= (int)sizeof line)
    {
        length = (int)sizeof line - 1;
        line[length - 1] = '\n';
    }

    int fd = to_file ? open(path, O_WRONLY | O_APPEND | O_CREAT | O_CLOEXEC, 0644) : -1;
    if (fd < 0)
    {
        fd = STDERR_FILENO;
    }
    ssize_t written = write(fd, line, (size_t)length);
    (void)written;
    if (fd != STDERR_FILENO)
    {
        close(fd);
    }
}

/* ---- strings ---------------------------------------------------------------------------- */

/* UTF-16 (as the wrapper marshals a string) to a new UTF-8 string; NULL for NULL or no memory. */
static char *utf16_to_utf8(const uint16_t *text)
{
    if (text == NULL)
    {
        return NULL;
    }
    size_t units = 0;
    while (text[units] != 0)
    {
        units++;
    }
    char *result = malloc(units * 3 + 1);
    if (result == NULL)
    {
        return NULL;
    }
    size_t out = 0;
    for (size_t i = 0; i < units; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < units && text[i + 1] >= 0xDC00 && text[i + 1] <= 0xDFFF)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (text[i + 1] - 0xDC00);
            i++;
        }
        else if (c >= 0xD800 && c <= 0xDFFF)
        {
            c = 0xFFFD; /* lone surrogate */
        }
        if (c < 0x80)
        {
            result[out++] = (char)c;
        }
        else if (c < 0x800)
        {
            result[out++] = (char)(0xC0 | (c >> 6));
            result[out++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            result[out++] = (char)(0xE0 | (c >> 12));
            result[out++] = (char)(0x80 | ((c >> 6) & 0x3F));
            result[out++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            result[out++] = (char)(0xF0 | (c >> 18));
            result[out++] = (char)(0x80 | ((c >> 12) & 0x3F));
            result[out++] = (char)(0x80 | ((c >> 6) & 0x3F));
            result[out++] = (char)(0x80 | (c & 0x3F));
        }
    }
    result[out] = '\0';
    return result;
}

/* Decimal text without sign or blanks that fits 32 bits. */
static int parse_u32(const char *text, uint32_t *value)
{
    if (text == NULL || text[0] < '0' || text[0] > '9')
    {
        return 0;
    }
    errno = 0;
    char *end = NULL;
    unsigned long long parsed = strtoull(text, &end, 10);
    if (errno != 0 || *end != '\0' || parsed > 0xFFFFFFFFull)
    {
        return 0;
    }
    *value = (uint32_t)parsed;
    return 1;
}

/* ---- perform command XML ----------------------------------------------------------------- */

struct command
{
    char *name;
    char *parameterCount;
    char *parameter[MAX_PARAMETERS];
};

static void free_command(struct command *command)
{
    free(command->name);
    free(command->parameterCount);
    for (int i = 0; i < MAX_PARAMETERS; i++)
    {
        free(command->parameter[i]);
    }
    memset(command, 0, sizeof *command);
}

/* Resolves the five XML entities and character references in place; 0 on a broken reference. */
static int unescape(char *text)
{
    static const struct { const char *entity; char c; } entities[] = {
        { "&lt;", '<' }, { "&gt;", '>' }, { "&amp;", '&' }, { "&quot;", '"' }, { "&apos;", '\'' }
    };
    char *out = text;
    for (char *in = text; *in != '\0';)
    {
        if (*in != '&')
        {
            *out++ = *in++;
            continue;
        }
        int matched = 0;
        for (size_t i = 0; i < sizeof entities / sizeof entities[0]; i++)
        {
            size_t length = strlen(entities[i].entity);
            if (strncmp(in, entities[i].entity, length) == 0)
            {
                *out++ = entities[i].c;
                in += length;
                matched = 1;
                break;
            }
        }
        if (matched)
        {
            continue;
        }
        if (in[1] != '#')
        {
            return 0;
        }
        char *end = NULL;
        unsigned long c = in[2] == 'x' ? strtoul(in + 3, &end, 16) : strtoul(in + 2, &end, 10);
        if (end == NULL || *end != ';' || c == 0 || c > 0x10FFFF)
        {
            return 0;
        }
        char encoded[4];
        int n;
        if (c < 0x80) { encoded[0] = (char)c; n = 1; }
        else if (c < 0x800) { encoded[0] = (char)(0xC0 | (c >> 6)); encoded[1] = (char)(0x80 | (c & 0x3F)); n = 2; }
        else if (c < 0x10000) { encoded[0] = (char)(0xE0 | (c >> 12)); encoded[1] = (char)(0x80 | ((c >> 6) & 0x3F)); encoded[2] = (char)(0x80 | (c & 0x3F)); n = 3; }
        else { encoded[0] = (char)(0xF0 | (c >> 18)); encoded[1] = (char)(0x80 | ((c >> 12) & 0x3F)); encoded[2] = (char)(0x80 | ((c >> 6) & 0x3F)); encoded[3] = (char)(0x80 | (c & 0x3F)); n = 4; }
        /* A reference is at least four characters, so the encoding never overtakes the input. */
        memcpy(out, encoded, (size_t)n);
        out += n;
        in = end + 1;
    }
    *out = '\0';
    return 1;
}

static int is_space(char c)
{
    return c == ' ' || c == '\t' || c == '\r' || c == '\n';
}

/*
 * Reads the attributes of one <command .../> element starting after "<command". Returns the
 * position after the element, or NULL when the element is broken.
 */
static const char *read_command(const char *p, struct command *command)
{
    for (;;)
    {
        while (is_space(*p))
        {
            p++;
        }
        if (p[0] == '/' && p[1] == '>')
        {
            return p + 2;
        }
        if (p[0] == '>')
        {
            /* <command ...></command> */
            const char *close = strstr(p, "</command>");
            return close != NULL ? close + strlen("</command>") : NULL;
        }
        const char *name = p;
        while ((*p >= 'a' && *p <= 'z') || (*p >= 'A' && *p <= 'Z') || (*p >= '0' && *p <= '9') || *p == '_' || *p == ':' || *p == '-')
        {
            p++;
        }
        size_t name_length = (size_t)(p - name);
        while (is_space(*p))
        {
            p++;
        }
        if (name_length == 0 || *p != '=')
        {
            return NULL;
        }
        p++;
        while (is_space(*p))
        {
            p++;
        }
        char quote = *p;
        if (quote != '"' && quote != '\'')
        {
            return NULL;
        }
        const char *value = ++p;
        const char *value_end = strchr(value, quote);
        if (value_end == NULL)
        {
            return NULL;
        }
        char *copy = strndup(value, (size_t)(value_end - value));
        if (copy == NULL || !unescape(copy))
        {
            free(copy);
            return NULL;
        }
        char **slot = NULL;
        if (name_length == 4 && strncmp(name, "name", 4) == 0) slot = &command->name;
        else if (name_length == 14 && strncmp(name, "parameterCount", 14) == 0) slot = &command->parameterCount;
        else if (name_length == 10 && strncmp(name, "parameter1", 10) == 0) slot = &command->parameter[0];
        else if (name_length == 10 && strncmp(name, "parameter2", 10) == 0) slot = &command->parameter[1];
        else if (name_length == 10 && strncmp(name, "parameter3", 10) == 0) slot = &command->parameter[2];
        if (slot == NULL)
        {
            free(copy); /* an attribute the builder does not write */
        }
        else
        {
            free(*slot);
            *slot = copy;
        }
        p = value_end + 1;
    }
}

/* ---- the PLC runtime process --------------------------------------------------------------- */

static int start_runtime(void)
{
    int fds[2];
    if (pipe2(fds, O_CLOEXEC) != 0)
    {
        trace("ERR", "pipe for the runtime failed: %s", strerror(errno));
        return -1;
    }

    posix_spawn_file_actions_t actions;
    posix_spawnattr_t attributes;
    sigset_t none;
    sigset_t all;
    sigemptyset(&none);
    sigfillset(&all);
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_adddup2(&actions, fds[0], STDIN_FILENO);
    posix_spawn_file_actions_addopen(&actions, STDOUT_FILENO, "/dev/null", O_WRONLY, 0);
    posix_spawnattr_init(&attributes);
    posix_spawnattr_setsigmask(&attributes, &none);
    posix_spawnattr_setsigdefault(&attributes, &all);
    posix_spawnattr_setflags(&attributes, POSIX_SPAWN_SETSIGMASK | POSIX_SPAWN_SETSIGDEF);

    char *argv[] = { "cat", NULL };
    pid_t pid = 0;
    int rc = posix_spawnp(&pid, "cat", &actions, &attributes, argv, environ);
    posix_spawn_file_actions_destroy(&actions);
    posix_spawnattr_destroy(&attributes);
    close(fds[0]);
    if (rc != 0)
    {
        close(fds[1]);
        trace("ERR", "runtime process can't be started: %s", strerror(rc));
        return -1;
    }

    g_runtime_pid = pid;
    g_runtime_pipe = fds[1];
    trace("INF", "runtime process %d started", (int)pid);
    return 0;
}

/* True while the runtime process runs; reaps it once it has ended. */
static int runtime_alive(void)
{
    if (g_runtime_pid <= 0)
    {
        return 0;
    }
    int status = 0;
    pid_t rc = waitpid(g_runtime_pid, &status, WNOHANG);
    if (rc == 0)
    {
        return 1;
    }
    trace("ERR", "runtime process %d has ended", (int)g_runtime_pid);
    g_runtime_pid = 0;
    if (g_runtime_pipe >= 0)
    {
        close(g_runtime_pipe);
        g_runtime_pipe = -1;
    }
    return 0;
}

/*
 * Ends the runtime: closing its pipe lets it end by itself; after the timeout it is killed.
 * Returns the pid it had (0 when none ran) in *ended_pid; -1 when it had to be killed.
 */
static int stop_runtime(pid_t *ended_pid)
{
    *ended_pid = g_runtime_pid;
    if (g_runtime_pipe >= 0)
    {
        close(g_runtime_pipe);
        g_runtime_pipe = -1;
    }
    if (g_runtime_pid <= 0)
    {
        return 0;
    }

    int result = 0;
    uint64_t waited_ms = 0;
    for (;;)
    {
        int status = 0;
        pid_t rc = waitpid(g_runtime_pid, &status, WNOHANG);
        if (rc != 0)
        {
            break; /* ended (or already reaped elsewhere: ECHILD) */
        }
        if (g_timeout_ms != INFINITE_TIMEOUT && waited_ms >= g_timeout_ms)
        {
            trace("ERR", "runtime process %d did not end within %u ms, killed", (int)g_runtime_pid, g_timeout_ms);
            kill(g_runtime_pid, SIGKILL);
            waitpid(g_runtime_pid, &status, 0);
            result = -1;
            break;
        }
        struct timespec pause = { 0, 10 * 1000 * 1000 };
        nanosleep(&pause, NULL);
        waited_ms += 10;
    }
    trace("INF", "runtime process %d ended", (int)g_runtime_pid);
    g_runtime_pid = 0;
    return result;
}

/* Raises an event through the middleware's callback; call without holding g_lock. */
static void raise_event(send_event_fn send_event, uint32_t controller_id, uint32_t type, uint32_t lparam)
{
    if (send_event == NULL)
    {
        trace("WRN", "no callback registered, event %u not raised", type);
        return;
    }
    if (send_event(controller_id, type, lparam, 0) != 0)
    {
        trace("ERR", "middleware refused event %u", type);
    }
}

/* Shuts the runtime down (state must be PLC_BOOTED); returns the unregister event's pid. */
static int shutdown_locked(pid_t *ended_pid)
{
    int result = stop_runtime(ended_pid);
    g_state = PLC_STARTED;
    trace("INF", "shut down after %llu cycles", (unsigned long long)g_cycles);
    return result;
}

/* ---- commands ------------------------------------------------------------------------------ */

static int expect_parameters(const struct command *command, uint32_t count)
{
    uint32_t given = 0;
    if (command->parameterCount == NULL || !parse_u32(command->parameterCount, &given) || given != count)
    {
        trace("ERR", "%s needs %u parameter(s), got parameterCount \"%s\"", command->name, count,
              command->parameterCount != NULL ? command->parameterCount : "");
        return 0;
    }
    for (uint32_t i = 0; i < count; i++)
    {
        if (command->parameter[i] == NULL)
        {
            trace("ERR", "%s: parameter%u is missing", command->name, i + 1);
            return 0;
        }
    }
    return 1;
}

/* Runs one command; g_lock is held. */
static int run_command(const struct command *command)
{
    const char *name = command->name;
    uint32_t value = 0;
    if (strcmp(name, "SetTimeout") == 0)
    {
        if (!expect_parameters(command, 1) || !parse_u32(command->parameter[0], &value))
        {
            trace("ERR", "SetTimeout: invalid timeout");
            return -1;
        }
        g_timeout_ms = value;
        trace("INF", "timeout set to %u ms", value);
        return 0;
    }
    if (strcmp(name, "RegisterForeignProcessID") == 0)
    {
        if (!expect_parameters(command, 1) || !parse_u32(command->parameter[0], &value) || value == 0)
        {
            trace("ERR", "RegisterForeignProcessID: invalid process id");
            return -1;
        }
        g_foreign_pid = value;
        trace("INF", "foreign process id %u registered", value);
        return 0;
    }
    if (strcmp(name, "VCEvent") == 0)
    {
        uint32_t lparam = 0;
        uint32_t wparam = 0;
        if (!expect_parameters(command, 3) || !parse_u32(command->parameter[0], &value)
            || !parse_u32(command->parameter[1], &lparam) || !parse_u32(command->parameter[2], &wparam))
        {
            trace("ERR", "VCEvent: invalid event (\"%s\", \"%s\", \"%s\")", command->parameter[0] ? command->parameter[0] : "",
                  command->parameter[1] ? command->parameter[1] : "", command->parameter[2] ? command->parameter[2] : "");
            return -1;
        }
        if (value == EVT_CONTROLLER_APP_RESET)
        {
            trace("INF", "controller application reset after %llu cycles", (unsigned long long)g_cycles);
            g_cycles = 0;
        }
        else
        {
            trace("INF", "event %u (%u, %u) of another controller received", value, lparam, wparam);
        }
        return 0;
    }
    if (strcmp(name, "RegisterJobList") == 0 || strcmp(name, "UnregisterJobList") == 0)
    {
        if (!expect_parameters(command, 1))
        {
            return -1;
        }
        int registering = name[0] == 'R';
        if (!registering && g_job_lists == 0)
        {
            trace("ERR", "UnregisterJobList without a registered job list");
            return -1;
        }
        if (registering)
        {
            g_job_lists++;
        }
        else
        {
            g_job_lists--;
        }
        trace("INF", "%s: %u job list(s) registered; the PLC runs no jobs of them", name, g_job_lists);
        return 0;
    }
    if (strcmp(name, "RegisterForToolDataChange") == 0 || strcmp(name, "UnregisterFromToolDataChange") == 0)
    {
        int registering = name[0] == 'R';
        if (!expect_parameters(command, registering ? 1 : 0))
        {
            return -1;
        }
        g_tool_data_registered = registering;
        trace("INF", "%s: the PLC holds no tool data, it will report no change", name);
        return 0;
    }
    if (strcmp(name, "UploadToolData") == 0)
    {
        if (!expect_parameters(command, 1))
        {
            return -1;
        }
        trace("INF", "UploadToolData to \"%s\": the PLC holds no tool data, nothing to upload", command->parameter[0]);
        return 0;
    }
    trace("ERR", "unknown command \"%s\" (PLCSimAdv has no entries to add)", name);
    return -1;
}

/* Compound-file signature check (the .vcp given to load and save). */
static int is_compound_file(const char *path)
{
    static const unsigned char signature[8] = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
    unsigned char head[8];
    int fd = open(path, O_RDONLY | O_CLOEXEC);
    if (fd < 0)
    {
        trace("ERR", "project file \"%s\" can't be opened: %s", path, strerror(errno));
        return 0;
    }
    ssize_t got = read(fd, head, sizeof head);
    close(fd);
    if (got != (ssize_t)sizeof head || memcmp(head, signature, sizeof head) != 0)
    {
        trace("ERR", "\"%s\" is no compound file", path);
        return 0;
    }
    return 1;
}

static int32_t check_project_file(const uint16_t *compoundFilePath, const char *what)
{
    char *path = utf16_to_utf8(compoundFilePath);
    if (path == NULL || path[0] == '\0')
    {
        free(path);
        trace("ERR", "%s: no project file given", what);
        return -1;
    }
    int ok = is_compound_file(path);
    if (ok)
    {
        trace("INF", "%s \"%s\": the PLC keeps no project data, nothing to %s", what, path, what);
    }
    free(path);
    return ok ? 0 : -1;
}

/* ---- exports ------------------------------------------------------------------------------ */

#define CATALOG_FILE "/dev/shm/PLCSimAdv_CATALOG"

static void put_u32(uint8_t *at, uint32_t value)
{
    at[0] = (uint8_t)value;
    at[1] = (uint8_t)(value >> 8);
    at[2] = (uint8_t)(value >> 16);
    at[3] = (uint8_t)(value >> 24);
}

static void put_utf16(uint8_t *at, const char *text)
{
    for (; *text != '\0'; text++, at += 2)
    {
        at[0] = (uint8_t)*text;
    }
}

/* Writes the catalog: header, one record (Events, UnsignedInt64, Read, public), its 8-byte value. */
static void write_catalog(void)
{
    enum { header = 32, record = 352, values = header + record, size = values + 8 };
    uint8_t map[size];
    memset(map, 0, sizeof map);
    put_u32(map, 0x44444D56);
    put_u32(map + 4, 1);
    put_u32(map + 8, 1);
    put_u32(map + 12, 1);
    put_u32(map + 16, values);
    put_u32(map + 20, 8);
    put_u32(map + 24, 8);
    put_utf16(map + header, "Events");
    put_u32(map + header + 256, 0x200000);
    put_u32(map + header + 260, 9);
    put_u32(map + header + 272, 1);
    put_u32(map + header + 276, values);
    put_utf16(map + header + 284, "PLCSimAdv");

    int fd = open(CATALOG_FILE, O_RDWR | O_CREAT | O_TRUNC, 0600);
    int written = fd >= 0 && write(fd, map, sizeof map) == (ssize_t)sizeof map;
    if (fd >= 0)
    {
        close(fd);
    }
    if (!written)
    {
        trace("ERR", "can't write catalog %s: %s", CATALOG_FILE, strerror(errno));
    }
}

EXPORT int32_t registerCallback(send_event_fn callback)
{
    pthread_mutex_lock(&g_lock);
    g_send_event = callback;
    pthread_mutex_unlock(&g_lock);
    trace("INF", "%s", callback != NULL ? "callback registered" : "callback removed");
    return 0;
}

EXPORT int32_t setup(uint32_t controllerId)
{
    pthread_mutex_lock(&g_lock);
    if (g_state > PLC_SET_UP)
    {
        pthread_mutex_unlock(&g_lock);
        trace("ERR", "setup while started");
        return -1;
    }
    /* Without the catalog only the OA events of the PLC are missing, so setup goes on. */
    write_catalog();
    g_controller_id = controllerId;
    g_state = PLC_SET_UP;
    pthread_mutex_unlock(&g_lock);
    trace("INF", "set up as controller %u", controllerId);
    return 0;
}

EXPORT int32_t start(void)
{
    pthread_mutex_lock(&g_lock);
    int32_t result = g_state == PLC_SET_UP ? 0 : -1;
    if (result == 0)
    {
        g_state = PLC_STARTED;
    }
    pthread_mutex_unlock(&g_lock);
    trace(result == 0 ? "INF" : "ERR", "%s", result == 0 ? "started" : "start refused: not set up, or already started");
    return result;
}

EXPORT int32_t boot(void)
{
    pthread_mutex_lock(&g_lock);
    if (g_state != PLC_STARTED)
    {
        pthread_mutex_unlock(&g_lock);
        trace("ERR", "boot refused: not started, or already booted");
        return -1;
    }
    if (start_runtime() != 0)
    {
        pthread_mutex_unlock(&g_lock);
        return -1;
    }
    g_state = PLC_BOOTED;
    g_cycles = 0;
    send_event_fn send_event = g_send_event;
    uint32_t controller_id = g_controller_id;
    uint32_t pid = (uint32_t)g_runtime_pid;
    pthread_mutex_unlock(&g_lock);

    trace("INF", "booted");
    raise_event(send_event, controller_id, EVT_REGISTER_PROCESS, pid);
    return 0;
}

EXPORT int32_t execute(void)
{
    pthread_mutex_lock(&g_lock);
    int32_t result = -1;
    if (g_state != PLC_BOOTED)
    {
        trace("ERR", "execute refused: not booted");
    }
    else if (runtime_alive())
    {
        g_cycles++;
        result = 0;
    }
    pthread_mutex_unlock(&g_lock);
    return result;
}

EXPORT int32_t shutdown(void)
{
    pthread_mutex_lock(&g_lock);
    if (g_state != PLC_BOOTED)
    {
        pthread_mutex_unlock(&g_lock);
        trace("INF", "shutdown: not booted, nothing to shut down");
        return 0;
    }
    pid_t ended = 0;
    int32_t result = shutdown_locked(&ended);
    send_event_fn send_event = g_send_event;
    uint32_t controller_id = g_controller_id;
    pthread_mutex_unlock(&g_lock);

    if (ended > 0)
    {
        raise_event(send_event, controller_id, EVT_UNREGISTER_PROCESS, (uint32_t)ended);
    }
    return result;
}

/* Stops (shutting down first when booted); g_lock is held. */
static int32_t stop_locked(pid_t *ended_pid)
{
    int32_t result = 0;
    *ended_pid = 0;
    if (g_state == PLC_BOOTED)
    {
        result = shutdown_locked(ended_pid);
    }
    if (g_state == PLC_STARTED)
    {
        g_state = PLC_SET_UP;
        trace("INF", "stopped");
    }
    return result;
}

EXPORT int32_t stop(void)
{
    pthread_mutex_lock(&g_lock);
    pid_t ended = 0;
    int32_t result = stop_locked(&ended);
    send_event_fn send_event = g_send_event;
    uint32_t controller_id = g_controller_id;
    pthread_mutex_unlock(&g_lock);

    if (ended > 0)
    {
        raise_event(send_event, controller_id, EVT_UNREGISTER_PROCESS, (uint32_t)ended);
    }
    return result;
}

EXPORT int32_t teardown(void)
{
    pthread_mutex_lock(&g_lock);
    pid_t ended = 0;
    int32_t result = stop_locked(&ended);
    send_event_fn send_event = g_send_event;
    uint32_t controller_id = g_controller_id;
    g_state = PLC_LOADED;
    unlink(CATALOG_FILE);
    g_controller_id = 0;
    g_foreign_pid = 0;
    g_job_lists = 0;
    g_tool_data_registered = 0;
    pthread_mutex_unlock(&g_lock);

    if (ended > 0)
    {
        raise_event(send_event, controller_id, EVT_UNREGISTER_PROCESS, (uint32_t)ended);
    }
    trace("INF", "torn down");
    return result;
}

EXPORT int32_t performCommand(const uint16_t *xmlCommand)
{
    char *xml = utf16_to_utf8(xmlCommand);
    if (xml == NULL)
    {
        trace("ERR", "performCommand without command text");
        return -1;
    }

    const char *p = xml;
    while (is_space(*p))
    {
        p++;
    }
    if (strncmp(p, "<commands", 9) != 0)
    {
        trace("ERR", "performCommand: no <commands> element");
        free(xml);
        return -1;
    }

    int32_t result = 0;
    pthread_mutex_lock(&g_lock);
    for (;;)
    {
        p = strstr(p, "<command");
        if (p == NULL)
        {
            break;
        }
        p += strlen("<command");
        if (!is_space(*p) && *p != '/' && *p != '>')
        {
            continue; /* <commands> */
        }
        struct command command;
        memset(&command, 0, sizeof command);
        p = read_command(p, &command);
        if (p == NULL || command.name == NULL)
        {
            trace("ERR", "performCommand: broken <command> element");
            free_command(&command);
            result = -1;
            break;
        }
        result = run_command(&command);
        free_command(&command);
        if (result != 0)
        {
            break;
        }
    }
    pthread_mutex_unlock(&g_lock);
    free(xml);
    return result;
}

EXPORT int32_t load(const uint16_t *compoundFilePath)
{
    return check_project_file(compoundFilePath, "load");
}

EXPORT int32_t save(const uint16_t *compoundFilePath)
{
    return check_project_file(compoundFilePath, "save");
}

/* Unloading the library ends a runtime that is still running. */
__attribute__((destructor)) static void unload_library(void)
{
    pid_t ended = 0;
    pthread_mutex_lock(&g_lock);
    if (g_runtime_pid > 0)
    {
        stop_runtime(&ended);
    }
    pthread_mutex_unlock(&g_lock);
}
