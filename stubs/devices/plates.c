/* Stand-in for the two force plates (left and right), each on its own serial port. One
 * pseudo-terminal per plate, its slave linked to a path where Mono's SerialPort.GetPortNames
 * looks (/dev/ttyS*, /dev/ttyUSB*, /dev/ttyACM*). Each plate obeys the one-byte commands of
 * StaticVRByteCode.cs: 'N' (GET_NAME) answers KFORCEPlateL or KFORCEPlateR, 'S'
 * (START_DATAFLOW) starts and 'X' (STOP_DATAFLOW) stops a stream of 17-byte frames at 75 Hz,
 * laid out as TickInformation.cs reads them:
 *   FF FF FE, 16-bit sample counter, then front left, front right, rear left, rear right
 *   loads in grams, 24 bits each, all big-endian.
 * A stop is answered with one 'X' byte: the probe (StaticVRState) reads what is pending after
 * its stop with ReadExisting, which under Mono on Linux waits ReadTimeout and throws
 * TimeoutException when nothing is pending. 'F' (SET_FREQUENCY_75HZ) and 'P'
 * (START_SOLVIRA_PROTOCOL) are only logged (75 Hz is the one rate, this layout the one protocol).
 * Corner loads (kg) come from the command line and from lines typed on standard input:
 *   left FL FR RL RR | right FL FR RL RR   set a plate's corner loads
 *   stop left|right                        the plate goes silent (no frames, no answers),
 *                                          as if unplugged: the reader times out
 *   start left|right                       the plate answers again (and streams once asked)
 * The links are removed at exit (end of standard input, SIGINT, SIGTERM).
 *
 * Build: gcc -O2 -o plates plates.c
 * Run:   plates /dev/ttyUSB90 /dev/ttyUSB91 [FL FR RL RR [FL FR RL RR]]   (left, then right)
 */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>
#include "pty.h"

static struct plate {
	const char *side, *name, *path;
	int m, silent, streaming;
	unsigned counter;
	double load[4]; /* kg: front left, front right, rear left, rear right */
} p[2] = { { "left", "KFORCEPlateL" }, { "right", "KFORCEPlateR" } };

static volatile sig_atomic_t quit;
static void on_signal(int s) { (void)s; quit = 1; }


static void say(struct plate *q, const char *what)
{
	printf("plates: %s %s\n", q->side, what);
	fflush(stdout);
}

static void send_frame(struct plate *q)
{
	unsigned char f[17] = { 0xFF, 0xFF, 0xFE, q->counter >> 8 & 0xFF, q->counter & 0xFF };
	for (int i = 0; i < 4; i++) {
		double g = q->load[i] * 1000 + 0.5;
		unsigned v = g < 0 ? 0 : g > 16000000 ? 16000000 : (unsigned)g;
		f[5 + 3 * i] = v >> 16, f[6 + 3 * i] = v >> 8 & 0xFF, f[7 + 3 * i] = v & 0xFF;
	}
	q->counter = (q->counter + 1) & 0xFFFF;
	if (write(q->m, f, sizeof f) < 0 && errno != EAGAIN)
		perror(q->path);
}

static void command(struct plate *q, unsigned char c)
{
	char s[64];
	if (q->silent)
		return;
	switch (c) {
	case 'N':
		say(q, "name asked");
		if (write(q->m, q->name, strlen(q->name)) < 0)
			perror(q->path);
		break;
	case 'S':
		if (!q->streaming)
			say(q, "stream started");
		q->streaming = 1;
		break;
	case 'X':
		if (q->streaming)
			say(q, "stream stopped");
		q->streaming = 0;
		if (write(q->m, "X", 1) < 0)
			perror(q->path);
		break;
	case 'F': say(q, "frequency 75 Hz"); break;
	case 'P': say(q, "protocol started"); break;
	default:
		sprintf(s, "unknown command byte %02X", c);
		say(q, s);
	}
}

static void typed(char *line)
{
	char a[16], b[16];
	double l[4];
	int n = sscanf(line, "%15s %15s", a, b);
	for (int i = 0; i < 2; i++) {
		struct plate *q = &p[i];
		if (n >= 1 && !strcmp(a, q->side)
		    && sscanf(line, "%*s %lf %lf %lf %lf", &l[0], &l[1], &l[2], &l[3]) == 4) {
			memcpy(q->load, l, sizeof l);
			printf("plates: %s loads %g %g %g %g kg\n", q->side, l[0], l[1], l[2], l[3]);
			fflush(stdout);
			return;
		}
		if (n == 2 && !strcmp(b, q->side) && (!strcmp(a, "stop") || !strcmp(a, "start"))) {
			q->silent = !strcmp(a, "stop");
			q->streaming = 0;
			say(q, q->silent ? "silent (unplugged)" : "back (answers again)");
			return;
		}
	}
	if (n >= 1)
		fprintf(stderr, "plates: ? left|right FL FR RL RR, stop|start left|right\n");
}

static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

int main(int argc, char **argv)
{
	if (argc < 3 || argc > 11) {
		fprintf(stderr, "usage: plates LEFTLINK RIGHTLINK [FL FR RL RR [FL FR RL RR]]\n");
		return 2;
	}
	struct sigaction sa = { .sa_handler = on_signal };
	sigaction(SIGINT, &sa, NULL);
	sigaction(SIGTERM, &sa, NULL);
	for (int i = 3; i < argc; i++)
		p[(i - 3) / 4].load[(i - 3) % 4] = atof(argv[i]);
	for (int i = 0; i < 2; i++) {
		p[i].path = argv[1 + i];
		p[i].m = open_pty(p[i].path, O_NONBLOCK);
		printf("plates: %s %s -> %s, loads %g %g %g %g kg\n", p[i].side, p[i].path, ptsname(p[i].m),
		       p[i].load[0], p[i].load[1], p[i].load[2], p[i].load[3]);
	}
	fflush(stdout);
	char line[256];
	int len = 0;
	double next = now();
	while (!quit) {
		struct pollfd fds[3] = { { 0, POLLIN }, { p[0].m, POLLIN }, { p[1].m, POLLIN } };
		double wait = next - now();
		if (poll(fds, 3, wait > 0 ? (int)(wait * 1000) + 1 : 0) < 0 && errno != EINTR)
			break;
		if (fds[0].revents) {
			ssize_t r = read(0, line + len, sizeof line - 1 - len);
			if (r <= 0)
				break;
			for (len += r; memchr(line, '\n', len) || len == sizeof line - 1;) {
				char *e = memchr(line, '\n', len);
				int k = e ? e - line + 1 : len;
				line[k - (e != NULL)] = 0;
				typed(line);
				memmove(line, line + k, len -= k);
			}
		}
		for (int i = 0; i < 2; i++) {
			unsigned char b[64];
			ssize_t r = fds[1 + i].revents & POLLIN ? read(p[i].m, b, sizeof b) : 0;
			for (ssize_t k = 0; k < r; k++)
				command(&p[i], b[k]);
		}
		if (now() >= next) {
			for (int i = 0; i < 2; i++)
				if (p[i].streaming && !p[i].silent)
					send_frame(&p[i]);
			next += 1 / 75.0;
			if (now() - next > 1)
				next = now();
		}
	}
	unlink(p[0].path);
	unlink(p[1].path);
	return 0;
}
