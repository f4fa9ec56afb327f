/* Part of the logger stand-in (stubs/logger): an LD_PRELOAD library that lets Mono's SerialPort
 * work on the stand-in's pseudo-terminal. Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl
 * - Mono sets the modem-control lines (DTR, RTS) when it opens a port, which a pseudo-terminal
 *   refuses: a failed TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC reports success (no lines set).
 * - Mono's ReadExisting asks for BytesToRead (FIONREAD), then polls for a read of that many bytes
 *   with the port's read timeout; with nothing waiting it blocks (or times out) where .NET returns
 *   "" at once. A poll that follows a FIONREAD of 0 on the same terminal in the same thread
 *   returns at once as readable, so the read of 0 bytes gives "". */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static __thread int empty_fd = -1;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *argp;
    int result;

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    va_start(args, request);
    argp = va_arg(args, void *);
    va_end(args);
    result = real_ioctl(fd, request, argp);
    if (request == FIONREAD)
        empty_fd = (result == 0 && *(int *)argp == 0 && isatty(fd)) ? fd : -1;
    if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)argp = 0;
        result = 0;
    }
    return result;
}

int poll(struct pollfd *fds, nfds_t nfds, int timeout)
{
    static int (*real_poll)(struct pollfd *, nfds_t, int);
    int fd = empty_fd;

    if (!real_poll)
        real_poll = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
    empty_fd = -1;
    if (nfds == 1 && fds[0].fd == fd && (fds[0].events & POLLIN)) {
        fds[0].revents = POLLIN;
        return 1;
    }
    return real_poll(fds, nfds, timeout);
}
