/* Stand-in for the modem lines (DTR, RTS, CTS...) of a real serial port, which a
 * pseudo-terminal does not have. Mono's SerialPort (libMonoPosixHelper.so) reads and sets
 * them with TIOCMGET/TIOCMSET (TIOCMBIS/TIOCMBIC alike) when it opens a port; on a
 * pseudo-terminal these fail with ENOTTY ("Inappropriate ioctl for device"). Preloaded, this
 * shim keeps the lines of each pseudo-terminal itself; every other call goes to the real ioctl.
 * It also keeps a read's timeout on a pseudo-terminal: Mono waits for input with poll and, when a
 * signal interrupts it (its garbage collector stops threads with signals), polls again for the whole
 * timeout, so in a busy program a port that has gone silent never times out (ReadTimeout). Here an
 * interrupted poll on one pseudo-terminal goes on for what is left of its timeout.
 *
 * Build: gcc -shared -fPIC -O2 -o ptyshim.so ptyshim.c -ldl
 * Use:   LD_PRELOAD=/path/to/ptyshim.so mono Player.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <time.h>

static int lines[8 * 256]; /* modem lines per pseudo-terminal */

/* Index of the pseudo-terminal slave (/dev/pts/N, majors 136 to 143) open on fd, or -1. */
static int pty_index(int fd)
{
	struct stat st;
	if (fstat(fd, &st) || !S_ISCHR(st.st_mode) || major(st.st_rdev) < 136 || major(st.st_rdev) > 143)
		return -1;
	return (major(st.st_rdev) - 136) * 256 + minor(st.st_rdev) % 256;
}

int ioctl(int fd, unsigned long req, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	va_start(ap, req);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	int r = real(fd, req, arg), i;
	if (r == 0 || errno != ENOTTY || (i = pty_index(fd)) < 0)
		return r;
	int *v = arg;
	switch (req) {
	case TIOCMGET: *v = lines[i]; break;
	case TIOCMSET: lines[i] = *v; break;
	case TIOCMBIS: lines[i] |= *v; break;
	case TIOCMBIC: lines[i] &= ~*v; break;
	default: return r;
	}
	return 0;
}

static long now_ms(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec * 1000L + t.tv_nsec / 1000000;
}

int poll(struct pollfd *fds, nfds_t n, int timeout)
{
	static int (*real)(struct pollfd *, nfds_t, int);
	if (!real)
		real = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
	if (n != 1 || timeout <= 0 || pty_index(fds[0].fd) < 0)
		return real(fds, n, timeout);
	long end = now_ms() + timeout;
	for (;;) {
		int r = real(fds, n, timeout);
		if (r >= 0 || errno != EINTR)
			return r;
		if ((timeout = end - now_ms()) <= 0) {
			fds[0].revents = 0;
			return 0;
		}
	}
}
