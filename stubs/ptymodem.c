/*
 * Stand-in for the modem-control lines (DTR, RTS, ...) that a pseudo-terminal lacks.
 * Loaded with LD_PRELOAD into every Mono process that opens the socat link, so that the
 * unchanged SerialPort can open a pty: TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC calls that the
 * kernel refuses with ENOTTY succeed with no lines set; every other call is passed through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*realIoctl)(int, unsigned long, void *);
    va_list args;
    void *argument;
    int result;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);

    if (realIoctl == NULL)
    {
        realIoctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }

    result = realIoctl(fd, request, argument);

    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
        {
            *(int *)argument = 0;
        }

        return 0;
    }

    return result;
}
