/*
 * Stand-in for Windows' ole32.dll, built as libole32.so beside the program (DllImport("ole32.dll")
 * in src/VMxNativeStorageFileWrapper.cs resolves to it under Mono). It holds the one function the
 * middleware calls, StgIsStorageFile: is the named file a compound (structured storage) file?
 * The name comes as UTF-16 (MarshalAs LPWStr); the answer is an HRESULT as ole32 gives it.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define S_OK 0x00000000
#define S_FALSE 0x00000001
#define STG_E_FILENOTFOUND ((int32_t)0x80030002)
#define STG_E_PATHNOTFOUND ((int32_t)0x80030003)
#define STG_E_ACCESSDENIED ((int32_t)0x80030005)
#define STG_E_INVALIDPOINTER ((int32_t)0x80030009)
#define STG_E_READFAULT ((int32_t)0x8003001E)
#define STG_E_INVALIDNAME ((int32_t)0x800300FC)

/* UTF-16 to a new UTF-8 string; NULL when out of memory. */
static char *utf16_to_utf8(const uint16_t *text)
{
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
            c = 0xFFFD;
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

/*
 * S_OK: the file starts with the compound-file signature D0 CF 11 E0 A1 B1 1A E1; S_FALSE: it
 * exists but does not; otherwise an STG_E_* error (missing file or folder, no access, read error,
 * no or empty name).
 */
__attribute__((visibility("default"))) int32_t StgIsStorageFile(const uint16_t *pwcsName)
{
    static const unsigned char signature[8] = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

    if (pwcsName == NULL)
    {
        return STG_E_INVALIDPOINTER;
    }
    char *path = utf16_to_utf8(pwcsName);
    if (path == NULL)
    {
        return STG_E_READFAULT;
    }
    if (path[0] == '\0')
    {
        free(path);
        return STG_E_INVALIDNAME;
    }

    int fd = open(path, O_RDONLY | O_CLOEXEC);
    int open_error = errno;
    free(path);
    if (fd < 0)
    {
        switch (open_error)
        {
            case ENOENT:
                return STG_E_FILENOTFOUND;
            case ENOTDIR:
                return STG_E_PATHNOTFOUND;
            case EACCES:
            case EPERM:
                return STG_E_ACCESSDENIED;
            case ENAMETOOLONG:
                return STG_E_INVALIDNAME;
            default:
                return STG_E_READFAULT;
        }
    }

    unsigned char head[sizeof signature];
    size_t got = 0;
    while (got < sizeof head)
    {
        ssize_t n = read(fd, head + got, sizeof head - got);
        if (n < 0 && errno == EINTR)
        {
            continue;
        }
        if (n < 0)
        {
            int read_error = errno;
            close(fd);
            /* A folder can be opened but not read. */
            return read_error == EISDIR ? STG_E_ACCESSDENIED : STG_E_READFAULT;
        }
        if (n == 0)
        {
            break;
        }
        got += (size_t)n;
    }
    close(fd);

    return got == sizeof head && memcmp(head, signature, sizeof head) == 0 ? S_OK : S_FALSE;
}
