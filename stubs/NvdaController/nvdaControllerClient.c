/* Stand-in for the NVDA controller client library (nvdaControllerClient64.dll): a screen reader that is
 * always running and speaks by printing. Each spoken text is one line on standard output (line breaks
 * inside it become spaces); a braille message is one line "braille: TEXT" on standard error. Text comes
 * as UTF-16 (what .NET passes for a Unicode string) and is written as UTF-8. Nothing is ever still
 * being spoken, so cancelling has nothing to stop. Every function returns 0, NVDA's "done". */
#include <stdint.h>
#include <stdio.h>
#include <pthread.h>

#if defined(_WIN32)
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;

/* Writes the UTF-16 text as UTF-8, a line break (CR, LF, or any other control character) as a space. */
static void write_line(FILE *out, const char *prefix, const uint16_t *text)
{
    pthread_mutex_lock(&s_lock);
    fputs(prefix, out);
    for (const uint16_t *p = text; p && *p; p++) {
        uint32_t c = *p;
        if (c >= 0xD800 && c <= 0xDBFF && p[1] >= 0xDC00 && p[1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (p[1] - 0xDC00);
            p++;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD; /* a lone surrogate */
        }
        if (c < 0x20 || c == 0x7F) c = ' ';
        if (c < 0x80) {
            fputc((int)c, out);
        } else if (c < 0x800) {
            fputc(0xC0 | (c >> 6), out);
            fputc(0x80 | (c & 0x3F), out);
        } else if (c < 0x10000) {
            fputc(0xE0 | (c >> 12), out);
            fputc(0x80 | ((c >> 6) & 0x3F), out);
            fputc(0x80 | (c & 0x3F), out);
        } else {
            fputc(0xF0 | (c >> 18), out);
            fputc(0x80 | ((c >> 12) & 0x3F), out);
            fputc(0x80 | ((c >> 6) & 0x3F), out);
            fputc(0x80 | (c & 0x3F), out);
        }
    }
    fputc('\n', out);
    fflush(out);
    pthread_mutex_unlock(&s_lock);
}

/* 0: the reader is running. */
EXPORT int nvdaController_testIfRunning(void) { return 0; }

EXPORT int nvdaController_speakText(const uint16_t *text)
{
    write_line(stdout, "", text);
    return 0;
}

/* Each line is printed whole when it is spoken, so there is never speech left to cut short. */
EXPORT int nvdaController_cancelSpeech(void) { return 0; }

EXPORT int nvdaController_brailleMessage(const uint16_t *text)
{
    write_line(stderr, "braille: ", text);
    return 0;
}
