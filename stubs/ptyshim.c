/*
 * Stand-in for the sensor's serial line (not part of the program): preloaded with LD_PRELOAD into
 * the program's process, it lets Mono's SerialPort open the pseudo-terminal that
 * sensor_standin.py makes. A pseudo-terminal has no modem lines, so the modem-line ioctls that
 * Mono sends when it opens a port fail there with ENOTTY; this makes them succeed on such a device.
 * Every other call passes through unchanged.
 *
 *   gcc -shared -fPIC -o stubs/libptyshim.so stubs/ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    __builtin_va_list args;
    __builtin_va_start(args, request);
    void *arg = __builtin_va_arg(args, void *);
    __builtin_va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
