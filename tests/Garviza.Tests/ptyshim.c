/* Test helper, preloaded into the test host (LD_PRELOAD, see Garviza.Tests.csproj): it lets the
   modem-line ioctls (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) succeed on a pty, which has no modem
   lines, so Mono's SerialPort.Open (which sets DTR/RTS) works on the pty the serial-line test
   links as /dev/ttyUSB<n>. Such a call that fails with ENOTTY returns 0 (TIOCMGET: no line set);
   it changes nothing else: every other call and result comes from the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, request, arg);
    if (r < 0 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return r;
}
