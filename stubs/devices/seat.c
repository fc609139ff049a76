/* Stand-in for the motion seat (four electric cylinders) on its serial port. It opens a
 * pseudo-terminal, links its slave to the path given (the seat code opens "\\.\COM8", which
 * Mono on Linux opens as a file of that name in its working directory) and prints each
 * 14-byte frame it receives, decoded, one line per frame:
 *   AA 01 04 S1 S2 00 00 00 00 00 C1 C2 55 00   initialisation, speed S1S2 (0..FFFF = 0..1)
 *   AA 02 A1 A2 B1 B2 C1 C2 D1 D2 C1 C2 55 00   the four cylinder commands (FFFF = 0.2 m)
 * C1 C2 is the CRC-16 XMODEM of the first ten bytes. The seat answers nothing.
 * The link is removed at exit (SIGINT, SIGTERM).
 *
 * Build: gcc -O2 -o seat seat.c
 * Run:   seat '\\.\COM8'        (in the player's working directory)
 */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <termios.h>
#include <unistd.h>
#include "pty.h"

static volatile sig_atomic_t quit;
static void on_signal(int s) { (void)s; quit = 1; }


static unsigned crc16(const unsigned char *b, int n)
{
	unsigned crc = 0;
	for (int i = 0; i < n; i++) {
		crc ^= b[i] << 8;
		for (int k = 0; k < 8; k++)
			crc = crc & 0x8000 ? (crc << 1 ^ 0x1021) & 0xFFFF : crc << 1 & 0xFFFF;
	}
	return crc;
}

static void decode(const unsigned char *f)
{
	unsigned crc = crc16(f, 10), sent = f[10] << 8 | f[11], v[4];
	char check[48];
	if (crc == sent)
		strcpy(check, "crc ok");
	else
		sprintf(check, "crc BAD (sent %04X, computed %04X)", sent, crc);
	for (int i = 0; i < 4; i++)
		v[i] = f[2 + 2 * i] << 8 | f[3 + 2 * i];
	if (f[1] == 1)
		printf("seat: init speed %u (%.3f) %s\n", f[3] << 8 | f[4], (f[3] << 8 | f[4]) / 65535.0, check);
	else if (f[1] == 2)
		printf("seat: cylinders %u %u %u %u (%.3f %.3f %.3f %.3f m) %s\n", v[0], v[1], v[2], v[3],
		       v[0] * 0.2 / 65535, v[1] * 0.2 / 65535, v[2] * 0.2 / 65535, v[3] * 0.2 / 65535, check);
	else
		printf("seat: unknown command type %02X %s\n", f[1], check);
	fflush(stdout);
}

int main(int argc, char **argv)
{
	if (argc != 2) {
		fprintf(stderr, "usage: seat LINK   (e.g. seat '\\\\.\\COM8')\n");
		return 2;
	}
	struct sigaction sa = { .sa_handler = on_signal };
	sigaction(SIGINT, &sa, NULL);
	sigaction(SIGTERM, &sa, NULL);
	int m = open_pty(argv[1], 0), n = 0, skipped = 0;
	unsigned char b[512];
	printf("seat: %s -> %s\n", argv[1], ptsname(m));
	fflush(stdout);
	while (!quit) {
		ssize_t r = read(m, b + n, sizeof b - n);
		if (r < 0 && errno == EINTR)
			continue;
		if (r <= 0)
			break;
		for (n += r; n >= 14;) {
			if (b[0] == 0xAA && b[12] == 0x55 && b[13] == 0) {
				if (skipped)
					printf("seat: skipped %d bytes\n", skipped);
				skipped = 0;
				decode(b);
				memmove(b, b + 14, n -= 14);
			} else {
				memmove(b, b + 1, --n);
				skipped++;
			}
		}
	}
	unlink(argv[1]);
	return 0;
}
