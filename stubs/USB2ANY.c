/* Stand-in for the USB2ANY adapter and its native library, which this machine lacks. It is built
 * into libUSB2ANY.so beside the exe, and the exe's config maps the library's entry points here.
 * Which adapters are plugged in is the setting USB2ANY_STANDIN_ADAPTERS: their serial numbers,
 * comma-separated. The SPI bus is a loopback (MISO wired to MOSI), and the LED is a line on stderr
 * for each write. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_ADAPTERS 16
#define ERR_NO_ADAPTER -1
#define ERR_ALREADY_OPEN -2
#define ERR_NOT_OPEN -3
#define ERR_SPI_NOT_SET_UP -4

static int is_open[MAX_ADAPTERS], spi_set_up[MAX_ADAPTERS], led[MAX_ADAPTERS];

/* Copies the serial number of the adapter at index into out, or returns 0 when there is none. */
static int serial_at(int index, char *out, size_t size)
{
    const char *list = getenv("USB2ANY_STANDIN_ADAPTERS");
    for (int i = 0; list && *list && i < MAX_ADAPTERS; i++) {
        size_t n = strcspn(list, ",");
        if (i == index) {
            snprintf(out, size, "%.*s", (int)n, list);
            return 1;
        }
        list += n + (list[n] == ',');
    }
    return 0;
}

static int open_index(int handle)
{
    return handle > 0 && handle <= MAX_ADAPTERS && is_open[handle - 1] ? handle - 1 : -1;
}

int u2aFindControllers(void)
{
    char s[2];
    int n = 0;
    while (serial_at(n, s, sizeof s))
        n++;
    return n;
}

/* The buffer comes pre-sized by the caller: its length on entry is the room it has. */
int u2aGetSerialNumber(int index, char *buffer)
{
    return serial_at(index, buffer, strlen(buffer) + 1) ? 0 : ERR_NO_ADAPTER;
}

int u2aOpen(const char *serial)
{
    char s[256];
    for (int i = 0; serial_at(i, s, sizeof s); i++) {
        if (strcmp(s, serial) == 0) {
            if (is_open[i])
                return ERR_ALREADY_OPEN;
            is_open[i] = 1;
            spi_set_up[i] = 0;
            return i + 1;
        }
    }
    return ERR_NO_ADAPTER;
}

int u2aClose(int handle)
{
    int i = open_index(handle);
    if (i < 0)
        return ERR_NOT_OPEN;
    is_open[i] = 0;
    return 0;
}

/* The returned text is the library's own: the caller reads it and does not free it. */
const char *u2aGetStatusText(int code, char *buffer, int size)
{
    const char *text = code == 0 ? "No error"
        : code == ERR_NO_ADAPTER ? "No such adapter is plugged in"
        : code == ERR_ALREADY_OPEN ? "The adapter is open already"
        : code == ERR_NOT_OPEN ? "The handle is not open"
        : code == ERR_SPI_NOT_SET_UP ? "The SPI bus is not set up"
        : "Unknown error";
    if (size > 0)
        snprintf(buffer, size, "%s", text);
    return text;
}

int u2aSPI_Control(int handle, int phase, int polarity, int bitDirection, int characterLength,
                   int latchType, int latchPolarity, int dividerHigh, int dividerLow)
{
    int i = open_index(handle);
    if (i < 0)
        return ERR_NOT_OPEN;
    spi_set_up[i] = 1;
    return 0;
}

/* MISO is wired to MOSI, so the bytes clocked in are the bytes sent: data stays as it is. */
int u2aSPI_WriteAndRead(int handle, int nBytes, unsigned char *data)
{
    int i = open_index(handle);
    if (i < 0)
        return ERR_NOT_OPEN;
    return spi_set_up[i] ? nBytes : ERR_SPI_NOT_SET_UP;
}

int u2aLED_WriteControl(int handle, int mode)
{
    int i = open_index(handle);
    if (i < 0)
        return ERR_NOT_OPEN;
    led[i] = mode == 2 ? !led[i] : mode;
    fprintf(stderr, "LED %s\n", led[i] ? "on" : "off");
    return 0;
}
