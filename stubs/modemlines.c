/* Device stand-in: the USB serial adapter's modem lines. A pseudo-terminal has none, and
 * Mono's SerialPort.Open sets RTS, so loaded with LD_PRELOAD this passes every ioctl on and
 * answers success only where a modem-line request fails for want of them (ENOTTY). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    __builtin_va_list args;
    void *arg;
    int result;

    __builtin_va_start(args, request);
    arg = __builtin_va_arg(args, void *);
    __builtin_va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
