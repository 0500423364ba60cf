/*
 * Stand-in for Windows' user32.dll on this machine, which has no Windows. Mono loads it in place
 * of user32.dll through the dllmap in JaldaRel.CustomControls.dll.config. It answers SendMessage
 * for the command link messages that CommandLinkButton sends, keeping each window's note and
 * shield; every other message returns 0.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define BCM_SETNOTE 0x1609
#define BCM_GETNOTE 0x160A
#define BCM_GETNOTELENGTH 0x160B
#define BCM_SETSHIELD 0x160C

struct window {
    void *hwnd;
    uint16_t *note; /* UTF-16, null terminated */
    int shield;
};

static struct window *windows;
static int window_count;

static struct window *find_window(void *hwnd)
{
    for (int i = 0; i < window_count; i++)
        if (windows[i].hwnd == hwnd)
            return &windows[i];
    windows = realloc(windows, (window_count + 1) * sizeof *windows);
    windows[window_count] = (struct window){ hwnd, NULL, 0 };
    return &windows[window_count++];
}

static int note_length(const uint16_t *note)
{
    int length = 0;
    while (note && note[length])
        length++;
    return length;
}

intptr_t SendMessage(void *hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
    struct window *window = find_window(hwnd);
    switch (msg) {
    case BCM_SETNOTE: {
        const uint16_t *text = (const uint16_t *)lparam;
        int length = note_length(text);
        free(window->note);
        window->note = calloc(length + 1, sizeof(uint16_t));
        memcpy(window->note, text, length * sizeof(uint16_t));
        return 1;
    }
    case BCM_GETNOTELENGTH:
        return note_length(window->note);
    case BCM_GETNOTE: {
        int size = *(int *)wparam;
        uint16_t *buffer = (uint16_t *)lparam;
        int length = note_length(window->note);
        if (size <= length)
            return 0;
        memcpy(buffer, window->note, length * sizeof(uint16_t));
        buffer[length] = 0;
        return 1;
    }
    case BCM_SETSHIELD:
        window->shield = (int)lparam != 0;
        return 1;
    default:
        return 0;
    }
}
