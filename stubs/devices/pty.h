/* Part of the device stand-ins (seat.c, plates.c): opens a pseudo-terminal and links its
 * slave where the project's serial code looks for the device. */
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <termios.h>
#include <unistd.h>

/* Opens a raw pseudo-terminal and links its slave to path; the slave stays open here so the
 * master never reads a hang-up while no program has the port open. */
static int open_pty(const char *path, int flags)
{
	int m = posix_openpt(O_RDWR | O_NOCTTY | flags), s;
	struct termios t;
	struct stat st;
	if (m < 0 || grantpt(m) || unlockpt(m) || (s = open(ptsname(m), O_RDWR | O_NOCTTY)) < 0) {
		perror("pseudo-terminal");
		exit(1);
	}
	tcgetattr(s, &t);
	cfmakeraw(&t);
	tcsetattr(s, TCSANOW, &t);
	if (lstat(path, &st) == 0 && S_ISLNK(st.st_mode))
		unlink(path);
	if (symlink(ptsname(m), path)) {
		perror(path);
		exit(1);
	}
	return m;
}
