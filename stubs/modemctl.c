/*
 * Stand-in for the modem-control lines of a real serial adapter (LD_PRELOAD library).
 * A pty has no DTR or RTS, and Mono's SerialPort fails to open one because it sets them with
 * TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC. Where the real ioctl fails for one of those, this
 * answers success (TIOCMGET: no lines set); every other call goes to the real ioctl.
 * Build: gcc -shared -fPIC -o modemctl.so modemctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list ap;
    void *arg;
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    ret = real_ioctl(fd, request, arg);
    if (ret < 0 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        ret = 0;
    }
    return ret;
}
