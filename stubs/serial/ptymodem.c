/* Stand-in serial line: LD_PRELOAD library for programs that open a pseudo-terminal as a serial
 * port. A pty refuses the modem-line ioctls (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) with
 * "Inappropriate ioctl for device", which Mono's SerialPort.Open needs; here they are answered
 * from lines kept for each descriptor. A pty also drops the parity bit of the line settings, which
 * glibc's tcsetattr then reports as EINVAL; for a pty that is taken as done.
 * Build: gcc -shared -fPIC -o ptymodem.so ptymodem.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

static int lines[4096];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	va_start(ap, request);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	int res = real_ioctl(fd, request, arg);
	if (res == -1 && (errno == ENOTTY || errno == EINVAL) && fd >= 0 && fd < 4096) {
		int *v = (int *)arg;
		switch (request) {
		case TIOCMGET: *v = lines[fd]; return 0;
		case TIOCMSET: lines[fd] = *v; return 0;
		case TIOCMBIS: lines[fd] |= *v; return 0;
		case TIOCMBIC: lines[fd] &= ~*v; return 0;
		}
	}
	return res;
}

int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
	static int (*real_tcsetattr)(int, int, const struct termios *);
	char name[64];
	if (!real_tcsetattr)
		real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
	int res = real_tcsetattr(fd, optional_actions, termios_p);
	if (res == -1 && errno == EINVAL && ttyname_r(fd, name, sizeof name) == 0 && strncmp(name, "/dev/pts/", 9) == 0)
		return 0;
	return res;
}
