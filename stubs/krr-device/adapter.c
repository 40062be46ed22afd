/*
 * Stand-in for the USB serial adapter's driver (a preload library; see run).
 * On a pseudo-terminal, which is where run links the stand-in receiver, it answers what a USB
 * serial adapter answers and a pty does not: the modem lines (TIOCMGET/TIOCMSET) and the custom
 * rate of 1250000 bps (TIOCGSERIAL/TIOCSSERIAL), and it lets tcsetattr succeed where only the
 * parity did not stick (a pty keeps no parity). Every other call, and every other file, is left
 * to the C library as it is.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <linux/serial.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

static int modem_lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
static struct serial_struct serial = { .baud_base = 24000000 };

static int is_pty(int fd)
{
    char path[64], target[64];
    ssize_t n;

    snprintf(path, sizeof path, "/proc/self/fd/%d", fd);
    n = readlink(path, target, sizeof target - 1);
    if (n < 0)
        return 0;
    target[n] = '\0';
    return strncmp(target, "/dev/pts/", 9) == 0;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    if (is_pty(fd)) {
        switch (request) {
        case TIOCMGET:
            *(int *)arg = modem_lines;
            return 0;
        case TIOCMSET:
            modem_lines = *(int *)arg;
            return 0;
        case TIOCGSERIAL:
            *(struct serial_struct *)arg = serial;
            return 0;
        case TIOCSSERIAL:
            serial = *(struct serial_struct *)arg;
            return 0;
        }
    }
    return real_ioctl(fd, request, arg);
}

int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    const tcflag_t parity = PARENB | PARODD;
    struct termios now;
    int ret;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

    ret = real_tcsetattr(fd, optional_actions, termios_p);
    if (ret < 0 && errno == EINVAL && is_pty(fd) && tcgetattr(fd, &now) == 0
        && (now.c_cflag & ~parity) == (termios_p->c_cflag & ~parity))
        return 0;
    return ret;
}
