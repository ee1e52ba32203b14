/* Stands in for the modem side of a USB serial adapter (DTR/RTS/CTS lines, custom divisor) on a pseudo-terminal.
   Loaded with LD_PRELOAD under mono: Mono's System.IO.Ports helper (libMonoPosixHelper set_signal/get_signals,
   set_attributes) sends TIOCMGET/TIOCMSET and, for speeds outside termios' table, TIOCGSERIAL/TIOCSSERIAL
   (flags ASYNC_SPD_CUST, custom_divisor = baud_base / speed), which a pty refuses with ENOTTY.
   For a pty slave those are answered here; a custom speed is carried to the pty with termios2 BOTHER. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <asm/termbits.h>
#include <linux/serial.h>

#define MAXFD 4096
#define BAUD_BASE 252000000 /* divisible by 9600, 57600, 1M, 2M, 3M, 4M, 4.5M, 10.5M; 1900 rounds back exactly */

static int modem[MAXFD], serialFlags[MAXFD], divisor[MAXFD];

static int is_pty(int fd)
{
	struct stat st;
	return fd >= 0 && fd < MAXFD && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*next)(int, unsigned long, void *);
	va_list ap;
	va_start(ap, request);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	if (!next)
		next = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	int ret = next(fd, request, arg);
	if (ret == 0 || errno != ENOTTY || !is_pty(fd))
		return ret;
	int *bits = arg;
	struct serial_struct *ss = arg;
	switch (request) {
	case TIOCMGET:
		*bits = modem[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
		return 0;
	case TIOCMSET:
		modem[fd] = *bits & (TIOCM_DTR | TIOCM_RTS);
		return 0;
	case TIOCMBIS:
		modem[fd] |= *bits & (TIOCM_DTR | TIOCM_RTS);
		return 0;
	case TIOCMBIC:
		modem[fd] &= ~*bits;
		return 0;
	case TIOCGSERIAL:
		memset(ss, 0, sizeof *ss);
		ss->type = PORT_16550A;
		ss->xmit_fifo_size = 16;
		ss->flags = serialFlags[fd];
		ss->custom_divisor = divisor[fd];
		ss->baud_base = BAUD_BASE;
		return 0;
	case TIOCSSERIAL:
		serialFlags[fd] = ss->flags;
		divisor[fd] = ss->custom_divisor;
		if ((ss->flags & ASYNC_SPD_MASK) == ASYNC_SPD_CUST && ss->custom_divisor > 0) {
			struct termios2 t;
			if (next(fd, TCGETS2, &t) < 0)
				return -1;
			t.c_cflag = (t.c_cflag & ~(CBAUD | CIBAUD)) | BOTHER | (BOTHER << IBSHIFT);
			t.c_ispeed = t.c_ospeed = (BAUD_BASE + ss->custom_divisor / 2) / ss->custom_divisor;
			return next(fd, TCSETS2, &t);
		}
		return 0;
	}
	errno = ENOTTY;
	return ret;
}
