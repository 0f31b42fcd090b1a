/*
 * Stand-in for aygshell.dll, the Windows Mobile shell's sound and vibration calls. There is no
 * speaker or vibrator here: a sound is opened for real (a missing file fails) and playing it
 * writes one line to stderr and returns at once.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define E_INVALIDARG 0x80070057u
#define HRESULT_FILE_NOT_FOUND 0x80070002u

typedef struct
{
    char path[4096];
} Sound;

/* Windows CE paths use '\'. */
static void toUnixPath(char *dst, const char *src, size_t size)
{
    size_t i;
    for (i = 0; i + 1 < size && src[i]; i++)
        dst[i] = src[i] == '\\' ? '/' : src[i];
    dst[i] = 0;
}

uint32_t SndOpen(const char *file, Sound **sound)
{
    Sound *s;
    if (file == NULL || sound == NULL)
        return E_INVALIDARG;
    s = calloc(1, sizeof(Sound));
    toUnixPath(s->path, file, sizeof(s->path));
    if (access(s->path, R_OK) != 0)
    {
        fprintf(stderr, "aygshell: cannot open %s\n", s->path);
        free(s);
        return HRESULT_FILE_NOT_FOUND;
    }
    *sound = s;
    return 0;
}

uint32_t SndPlayAsync(Sound *sound, uint32_t flags)
{
    if (sound == NULL)
        return E_INVALIDARG;
    fprintf(stderr, "aygshell: play %s\n", sound->path);
    return 0;
}

uint32_t SndPlaySync(const char *file, uint32_t flags)
{
    char path[4096];
    if (file == NULL)
        return E_INVALIDARG;
    toUnixPath(path, file, sizeof(path));
    if (access(path, R_OK) != 0)
    {
        fprintf(stderr, "aygshell: cannot play %s\n", path);
        return HRESULT_FILE_NOT_FOUND;
    }
    fprintf(stderr, "aygshell: play %s\n", path);
    return 0;
}

uint32_t SndStop(int32_t scope, Sound *sound)
{
    fprintf(stderr, "aygshell: stop sounds\n");
    return 0;
}

uint32_t SndClose(Sound *sound)
{
    if (sound == NULL)
        return E_INVALIDARG;
    free(sound);
    return 0;
}

uint32_t Vibrate(uint32_t count, void *notes, uint32_t repeat, uint32_t timeout)
{
    fprintf(stderr, "aygshell: vibrate on\n");
    return 0;
}

uint32_t VibrateStop(void)
{
    fprintf(stderr, "aygshell: vibrate off\n");
    return 0;
}
