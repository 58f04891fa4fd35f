/*
 * serial.c - stands in for the maker's native serial.dll, which is not
 * available. Built as libserial.so for Mono on Linux, which loads it for
 * [DllImport("serial.dll")] when it sits beside sprncore.dll:
 *
 *   gcc -shared -fPIC -O2 -Wall -o libserial.so serial.c -lpthread
 *
 * Only the functions that sprncore/src/SerialPort2.cs actually calls are
 * here. POSIX termios, raw mode, poll() for all timeouts.
 *
 * Marshalling on Mono (x86-64): strings and StringBuilder are UTF-16, a C#
 * bool is a 4-byte int, StdCall is ignored, serial_get_com_names returns
 * UTF-8 (read with Marshal.PtrToStringAuto).
 *
 * Device names without '/' are looked up in $SERIAL_DEV_DIR (default /dev).
 */
#define _DEFAULT_SOURCE

#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

/* Values shared with SerialPort2.cs */
#define MAX_OPEN_COMS      10
#define INFINITE_TIMEOUT   0xFFFFFFFFu
#define SERIAL_FLOW_NONE   0
#define SERIAL_FLOW_RTSCTS 1
#define SERIAL_STOPB_1     0
#define SERIAL_STOPB_2     1
#define SERIAL_PARITY_NONE 0
#define SERIAL_PARITY_ODD  1
#define SERIAL_PARITY_EVEN 2
#define SERIAL_FLUSH_RX    1
#define SERIAL_FLUSH_TX    2
#define LOG_IN             0
#define LOG_OUT            1

#define WRITE_SLICE_MS     50    /* how often a waiting write checks for cancel */
#define ERR_LEN            256

/* SerialSettings, Pack = 1: five ints, no padding anyway */
typedef struct {
    int32_t csize;
    int32_t parity;
    int32_t stop_bits;
    int32_t control;
    int32_t baud;
} serial_settings;

typedef void (*serial_logger)(void *arg, uint32_t dir, const uint8_t *data, uint32_t len);

typedef struct {
    int fd;                   /* -1 when the slot is free */
    int closing;              /* set while serial_close runs */
    int wake[2];              /* self-pipe that wakes a blocked read */
    unsigned rd_gen, wr_gen;  /* bumped to cancel running reads / writes */
    serial_logger logger;
    void *log_arg;
    char err[ERR_LEN];        /* last error text, UTF-8 */
    pthread_mutex_t state;    /* guards the fields above; always taken last */
    pthread_mutex_t rd, wr;   /* one reader and one writer at a time */
} port_t;

static port_t ports[MAX_OPEN_COMS];
static pthread_mutex_t table_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t init_once = PTHREAD_ONCE_INIT;

/* Text for serial_strerror(MAX_OPEN_COMS): a failed open with no free slot
   returns -(MAX_OPEN_COMS + 1), which the managed side folds to that index. */
static const char no_slot_msg[] = "No free port slot (too many open ports) or invalid port handle";

static void init_ports(void)
{
    for (int i = 0; i < MAX_OPEN_COMS; i++) {
        port_t *p = &ports[i];
        p->fd = -1;
        p->wake[0] = p->wake[1] = -1;
        pthread_mutex_init(&p->state, NULL);
        pthread_mutex_init(&p->rd, NULL);
        pthread_mutex_init(&p->wr, NULL);
    }
}

static port_t *get_port(int port)
{
    pthread_once(&init_once, init_ports);
    return (port >= 0 && port < MAX_OPEN_COMS) ? &ports[port] : NULL;
}

/* ---- helpers ---------------------------------------------------------- */

static int64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* Deadline for a timeout in ms; -1 means none */
static int64_t deadline_of(uint32_t timeout)
{
    return timeout == INFINITE_TIMEOUT ? -1 : now_ms() + timeout;
}

/* Milliseconds left until deadline as a poll() timeout (-1 = forever) */
static int ms_left(int64_t deadline)
{
    if (deadline < 0)
        return -1;
    int64_t left = deadline - now_ms();
    if (left <= 0)
        return 0;
    return left > INT_MAX ? INT_MAX : (int)left;
}

static void set_err_locked(port_t *p, const char *msg)
{
    snprintf(p->err, sizeof p->err, "%s", msg);
}

static void set_err(port_t *p, const char *msg)
{
    pthread_mutex_lock(&p->state);
    set_err_locked(p, msg);
    pthread_mutex_unlock(&p->state);
}

static void set_errno_text(port_t *p, int err)
{
    char buf[ERR_LEN];
    if (strerror_r(err, buf, sizeof buf) != 0)
        snprintf(buf, sizeof buf, "Error %d", err);
    set_err(p, buf);
}

/* UTF-16 -> UTF-8; returns 0, or -1 when out does not fit */
static int utf16_to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    while (*in) {
        uint32_t c = *in++;
        if (c >= 0xD800 && c <= 0xDBFF && *in >= 0xDC00 && *in <= 0xDFFF)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        else if (c >= 0xD800 && c <= 0xDFFF)
            c = 0xFFFD;                       /* lone surrogate */

        char tmp[4];
        size_t k;
        if (c < 0x80) {
            tmp[0] = (char)c; k = 1;
        } else if (c < 0x800) {
            tmp[0] = (char)(0xC0 | c >> 6);
            tmp[1] = (char)(0x80 | (c & 0x3F)); k = 2;
        } else if (c < 0x10000) {
            tmp[0] = (char)(0xE0 | c >> 12);
            tmp[1] = (char)(0x80 | (c >> 6 & 0x3F));
            tmp[2] = (char)(0x80 | (c & 0x3F)); k = 3;
        } else {
            tmp[0] = (char)(0xF0 | c >> 18);
            tmp[1] = (char)(0x80 | (c >> 12 & 0x3F));
            tmp[2] = (char)(0x80 | (c >> 6 & 0x3F));
            tmp[3] = (char)(0x80 | (c & 0x3F)); k = 4;
        }
        if (n + k >= size)
            return -1;
        memcpy(out + n, tmp, k);
        n += k;
    }
    out[n] = '\0';
    return 0;
}

/* UTF-8 -> NUL-terminated UTF-16, truncated to size units (size > 0) */
static void utf8_to_utf16(const char *in, uint16_t *out, size_t size)
{
    const unsigned char *s = (const unsigned char *)in;
    size_t n = 0;
    while (*s) {
        uint32_t c = *s++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (c >= 0x80 && extra == 0) {
            c = 0xFFFD;                       /* stray continuation byte */
        } else if (extra) {
            c &= 0x3F >> extra;
            for (; extra && (*s & 0xC0) == 0x80; extra--)
                c = c << 6 | (*s++ & 0x3F);
            if (extra || c > 0x10FFFF)
                c = 0xFFFD;                   /* truncated sequence */
        }
        if (c >= 0x10000) {
            if (n + 2 >= size)
                break;
            c -= 0x10000;
            out[n++] = (uint16_t)(0xD800 + (c >> 10));
            out[n++] = (uint16_t)(0xDC00 + (c & 0x3FF));
        } else {
            if (n + 1 >= size)
                break;
            out[n++] = (uint16_t)c;
        }
    }
    out[n] = 0;
}

static const char *dev_dir(void)
{
    const char *dir = getenv("SERIAL_DEV_DIR");
    return (dir && *dir) ? dir : "/dev";
}

static int baud_to_speed(int baud, speed_t *speed)
{
    static const struct { int baud; speed_t speed; } map[] = {
        { 1200, B1200 }, { 2400, B2400 }, { 4800, B4800 }, { 9600, B9600 },
        { 19200, B19200 }, { 38400, B38400 }, { 57600, B57600 },
        { 115200, B115200 }, { 230400, B230400 }, { 460800, B460800 },
        { 921600, B921600 },
    };
    for (size_t i = 0; i < sizeof map / sizeof map[0]; i++)
        if (map[i].baud == baud) {
            *speed = map[i].speed;
            return 0;
        }
    return -1;
}

/* Check settings and fill tio; returns NULL or an error text */
static const char *make_termios(const serial_settings *cfg, struct termios *tio)
{
    static const tcflag_t sizes[] = { CS5, CS6, CS7, CS8 };
    speed_t speed;

    if (cfg->csize < 5 || cfg->csize > 8)
        return "Unsupported character size";
    if (cfg->parity < SERIAL_PARITY_NONE || cfg->parity > SERIAL_PARITY_EVEN)
        return "Unsupported parity";
    if (cfg->stop_bits != SERIAL_STOPB_1 && cfg->stop_bits != SERIAL_STOPB_2)
        return "Unsupported number of stop bits";
    if (cfg->control != SERIAL_FLOW_NONE && cfg->control != SERIAL_FLOW_RTSCTS)
        return "Unsupported flow control";
    if (baud_to_speed(cfg->baud, &speed) != 0)
        return "Unsupported baud rate";

    cfmakeraw(tio);
    tio->c_cflag &= ~(CSIZE | PARENB | PARODD | CSTOPB | CRTSCTS);
    tio->c_cflag |= CLOCAL | CREAD | sizes[cfg->csize - 5];
    if (cfg->parity != SERIAL_PARITY_NONE)
        tio->c_cflag |= PARENB | (cfg->parity == SERIAL_PARITY_ODD ? PARODD : 0);
    if (cfg->stop_bits == SERIAL_STOPB_2)
        tio->c_cflag |= CSTOPB;
    if (cfg->control == SERIAL_FLOW_RTSCTS)
        tio->c_cflag |= CRTSCTS;
    tio->c_cc[VMIN] = 0;
    tio->c_cc[VTIME] = 0;
    cfsetispeed(tio, speed);
    cfsetospeed(tio, speed);
    return NULL;
}

static int make_wake_pipe(port_t *p)
{
    if (p->wake[0] >= 0)
        return 0;
    if (pipe(p->wake) != 0)
        return -1;
    for (int i = 0; i < 2; i++) {
        fcntl(p->wake[i], F_SETFL, O_NONBLOCK);
        fcntl(p->wake[i], F_SETFD, FD_CLOEXEC);
    }
    return 0;
}

static void poke(port_t *p)
{
    if (p->wake[1] >= 0 && write(p->wake[1], "x", 1) < 0) {
        /* pipe full: a wake-up is pending already */
    }
}

static void drain_wake(port_t *p)
{
    char buf[64];
    while (read(p->wake[0], buf, sizeof buf) > 0)
        ;
}

/* fd of an open port, or -1 with error text set */
static int port_fd(port_t *p)
{
    pthread_mutex_lock(&p->state);
    int fd = p->closing ? -1 : p->fd;
    if (fd < 0)
        set_err_locked(p, "Port is not open");
    pthread_mutex_unlock(&p->state);
    return fd;
}

static void log_data(port_t *p, uint32_t dir, const uint8_t *data, uint32_t len)
{
    pthread_mutex_lock(&p->state);
    serial_logger logger = p->logger;
    void *arg = p->log_arg;
    pthread_mutex_unlock(&p->state);
    if (logger && len > 0)
        logger(arg, dir, data, len);
}

/* ---- open / close ----------------------------------------------------- */

int serial_open(const uint16_t *name, const serial_settings *cfg,
                serial_logger logger, void *log_arg)
{
    char name8[PATH_MAX], path[PATH_MAX];
    struct termios tio;
    const char *msg = NULL;
    int slot = -1, fd = -1, err = 0;

    pthread_once(&init_once, init_ports);
    pthread_mutex_lock(&table_lock);

    /* Pick a free slot; a failed open keeps its error text there */
    for (int i = 0; i < MAX_OPEN_COMS && slot < 0; i++) {
        pthread_mutex_lock(&ports[i].state);
        if (ports[i].fd < 0 && !ports[i].closing)
            slot = i;
        pthread_mutex_unlock(&ports[i].state);
    }
    if (slot < 0) {
        pthread_mutex_unlock(&table_lock);
        return -(MAX_OPEN_COMS + 1);
    }
    port_t *p = &ports[slot];

    if (!name || !cfg)
        msg = "Invalid argument";
    else if (utf16_to_utf8(name, name8, sizeof name8) != 0)
        msg = "Port name is too long";
    else if (!name8[0])
        msg = "Empty port name";
    else if (strchr(name8, '/'))
        snprintf(path, sizeof path, "%s", name8);
    else if (snprintf(path, sizeof path, "%s/%s", dev_dir(), name8) >= (int)sizeof path)
        msg = "Port name is too long";

    if (!msg) {
        do
            fd = open(path, O_RDWR | O_NOCTTY | O_NONBLOCK | O_CLOEXEC);
        while (fd < 0 && errno == EINTR);
        if (fd < 0 || tcgetattr(fd, &tio) != 0)
            err = errno;
        else if ((msg = make_termios(cfg, &tio)) == NULL &&
                 (tcsetattr(fd, TCSANOW, &tio) != 0 || make_wake_pipe(p) != 0))
            err = errno;
    }

    if (msg || err) {
        if (fd >= 0)
            close(fd);
        if (err)
            set_errno_text(p, err);
        else
            set_err(p, msg);
        pthread_mutex_unlock(&table_lock);
        return -(slot + 1);
    }

    tcflush(fd, TCIFLUSH);              /* start with an empty receive queue */
    drain_wake(p);

    pthread_mutex_lock(&p->state);
    p->fd = fd;
    p->logger = logger;
    p->log_arg = log_arg;
    p->err[0] = '\0';
    pthread_mutex_unlock(&p->state);

    pthread_mutex_unlock(&table_lock);
    return slot;
}

int serial_close(int port)
{
    port_t *p = get_port(port);
    if (!p)
        return 0;

    /* Cancel running calls, then wait for them to leave */
    pthread_mutex_lock(&p->state);
    if (p->fd < 0 || p->closing) {
        set_err_locked(p, "Port is not open");
        pthread_mutex_unlock(&p->state);
        return 0;
    }
    p->closing = 1;
    p->rd_gen++;
    p->wr_gen++;
    tcflush(p->fd, TCOFLUSH);           /* releases a write stuck on flow control */
    poke(p);
    pthread_mutex_unlock(&p->state);

    pthread_mutex_lock(&p->rd);
    pthread_mutex_lock(&p->wr);
    pthread_mutex_lock(&p->state);
    close(p->fd);
    p->fd = -1;
    p->closing = 0;
    p->logger = NULL;
    p->log_arg = NULL;
    pthread_mutex_unlock(&p->state);
    pthread_mutex_unlock(&p->wr);
    pthread_mutex_unlock(&p->rd);
    return 1;
}

/* ---- reading ---------------------------------------------------------- */

/* Wait for input until deadline: 1 ready, 0 timeout, -1 error or cancel */
static int wait_input(port_t *p, int fd, unsigned gen, int64_t deadline)
{
    for (;;) {
        pthread_mutex_lock(&p->state);
        int cancelled = p->rd_gen != gen;
        pthread_mutex_unlock(&p->state);
        if (cancelled) {
            set_err(p, "Read cancelled");
            return -1;
        }

        struct pollfd pfd[2] = {
            { .fd = fd, .events = POLLIN },
            { .fd = p->wake[0], .events = POLLIN },
        };
        int r = poll(pfd, 2, ms_left(deadline));
        if (r < 0) {
            if (errno == EINTR)
                continue;
            set_errno_text(p, errno);
            return -1;
        }
        if (pfd[1].revents)
            drain_wake(p);              /* loop re-checks rd_gen */
        if (pfd[0].revents & POLLIN)
            return 1;
        if (pfd[0].revents & (POLLHUP | POLLERR | POLLNVAL)) {
            set_errno_text(p, EIO);
            return -1;
        }
        if (r == 0 && ms_left(deadline) == 0)
            return 0;
    }
}

/*
 * Read up to len bytes. gap_mode: the timeout restarts after every chunk
 * (serial_read); otherwise it is a total budget and *timeout gets the
 * time left (serial_read_exact). Returns bytes read, or -1.
 */
static int do_read(int port, uint8_t *data, uint32_t len, uint32_t *timeout, int gap_mode)
{
    port_t *p = get_port(port);
    uint32_t tmo = timeout ? *timeout : INFINITE_TIMEOUT;
    int64_t deadline = deadline_of(tmo);
    uint32_t n = 0;
    int failed = 0;

    if (!p)
        return -1;
    if (len > INT_MAX || (!data && len)) {
        set_err(p, "Invalid argument");
        return -1;
    }

    /* Taken before queueing, so a flush also cancels waiting readers */
    pthread_mutex_lock(&p->state);
    unsigned gen = p->rd_gen;
    pthread_mutex_unlock(&p->state);

    pthread_mutex_lock(&p->rd);
    int fd = port_fd(p);
    if (fd < 0)
        failed = 1;

    while (!failed && n < len) {
        int w = wait_input(p, fd, gen, deadline);
        if (w == 0) {
            if (n == 0 || !gap_mode)
                set_err(p, "Timeout");  /* a pause after some data is normal */
            break;
        }
        if (w < 0) {
            failed = 1;
            break;
        }
        ssize_t r = read(fd, data + n, len - n);
        if (r > 0) {
            n += (uint32_t)r;
            if (gap_mode)
                deadline = deadline_of(tmo);
        } else if (r == 0) {
            set_err(p, "Device disconnected");
            failed = 1;
        } else if (errno != EINTR && errno != EAGAIN) {
            set_errno_text(p, errno);
            failed = 1;
        }
    }
    pthread_mutex_unlock(&p->rd);

    if (n > 0)
        log_data(p, LOG_IN, data, n);
    if (!gap_mode && timeout && tmo != INFINITE_TIMEOUT)
        *timeout = (uint32_t)ms_left(deadline);
    return failed ? -1 : (int)n;
}

int serial_read(int port, uint8_t *data, uint32_t start, uint32_t len, uint32_t *timeout)
{
    return do_read(port, data ? data + start : NULL, len, timeout, 1);
}

int serial_read_exact(int port, uint8_t *data, uint32_t start, uint32_t len, uint32_t *timeout)
{
    return do_read(port, data ? data + start : NULL, len, timeout, 0);
}

uint8_t serial_read_byte(int port, uint32_t *timeout, int *ok)
{
    uint8_t b = 0;
    int r = do_read(port, &b, 1, timeout, 1);
    if (ok)
        *ok = (r == 1);
    return r == 1 ? b : 0;
}

/* ---- writing ---------------------------------------------------------- */

/* Write cancelled by flush or close? */
static int write_cancelled(port_t *p, unsigned gen)
{
    pthread_mutex_lock(&p->state);
    int cancelled = p->wr_gen != gen;
    pthread_mutex_unlock(&p->state);
    if (cancelled)
        set_err(p, "Write cancelled");
    return cancelled;
}

/* Sleep up to WRITE_SLICE_MS or until deadline; 0 when deadline passed */
static int write_pause(int fd, short events, int64_t deadline)
{
    int ms = ms_left(deadline);
    if (ms == 0)
        return 0;
    struct pollfd pfd = { .fd = fd, .events = events };
    poll(&pfd, events ? 1 : 0, (ms < 0 || ms > WRITE_SLICE_MS) ? WRITE_SLICE_MS : ms);
    return 1;
}

/*
 * Write and wait until the data has left the port. *timeout is the total
 * budget (left unchanged). Returns bytes transmitted (less than len on
 * timeout), or -1 on error or cancel.
 */
int serial_write(int port, const uint8_t *data, uint32_t start, uint32_t len, uint32_t *timeout)
{
    port_t *p = get_port(port);
    int64_t deadline = deadline_of(timeout ? *timeout : INFINITE_TIMEOUT);
    uint32_t n = 0;
    int result = -1, outq = 0;

    if (!p)
        return -1;
    if (len > INT_MAX || (!data && len)) {
        set_err(p, "Invalid argument");
        return -1;
    }
    if (data)
        data += start;

    pthread_mutex_lock(&p->state);
    unsigned gen = p->wr_gen;
    pthread_mutex_unlock(&p->state);

    pthread_mutex_lock(&p->wr);
    int fd = port_fd(p);
    if (fd < 0)
        goto done;

    while (n < len) {
        if (write_cancelled(p, gen))
            goto done;
        ssize_t w = write(fd, data + n, len - n);
        if (w > 0) {
            n += (uint32_t)w;
        } else if (w < 0 && errno != EINTR && errno != EAGAIN) {
            set_errno_text(p, errno);
            goto done;
        } else if (!write_pause(fd, POLLOUT, deadline)) {
            set_err(p, "Timeout");
            result = (int)n;
            goto done;
        }
    }

    /* Wait for the output queue to empty, then for the last byte */
    for (;;) {
        if (write_cancelled(p, gen))
            goto done;
        if (ioctl(fd, TIOCOUTQ, &outq) != 0) {
            outq = 0;                   /* not supported: tcdrain only */
            break;
        }
        if (outq == 0)
            break;
        if (!write_pause(fd, 0, deadline)) {
            set_err(p, "Timeout");
            result = (int)(n - (uint32_t)outq);
            goto done;
        }
    }
    while (tcdrain(fd) != 0 && errno == EINTR)
        ;
    result = (int)n;

done:
    pthread_mutex_unlock(&p->wr);
    if (n > 0)
        log_data(p, LOG_OUT, data, n);
    return result;
}

/* ---- misc ------------------------------------------------------------- */

int serial_flush(int port, int what)
{
    port_t *p = get_port(port);
    static const int queue[] = { 0, TCIFLUSH, TCOFLUSH, TCIOFLUSH };
    int ok = 0;

    if (!p)
        return 0;
    pthread_mutex_lock(&p->state);
    if (p->fd < 0 || p->closing) {
        set_err_locked(p, "Port is not open");
    } else if (what < SERIAL_FLUSH_RX || what > (SERIAL_FLUSH_RX | SERIAL_FLUSH_TX)) {
        set_err_locked(p, "Invalid flush flags");
    } else {
        if (what & SERIAL_FLUSH_RX) {
            p->rd_gen++;                /* cancel reads */
            poke(p);
        }
        if (what & SERIAL_FLUSH_TX)
            p->wr_gen++;                /* cancel writes */
        ok = tcflush(p->fd, queue[what]) == 0;
        if (!ok && strerror_r(errno, p->err, sizeof p->err) != 0)
            set_err_locked(p, "Flush failed");
    }
    pthread_mutex_unlock(&p->state);
    return ok;
}

/*
 * Last error text of a port (also of a failed open: the managed side maps
 * handle -(k+1) to k). Index MAX_OPEN_COMS explains a failed open with no
 * free slot. len is in UTF-16 units. Returns 1, or 0 for a bad index.
 */
int serial_strerror(int port, uint16_t *buf, uint32_t len)
{
    char text[ERR_LEN];

    if (!buf || len == 0)
        return 0;
    if (port == MAX_OPEN_COMS) {
        snprintf(text, sizeof text, "%s", no_slot_msg);
    } else {
        port_t *p = get_port(port);
        if (!p)
            return 0;
        pthread_mutex_lock(&p->state);
        snprintf(text, sizeof text, "%s", p->err);
        pthread_mutex_unlock(&p->state);
    }
    utf8_to_utf16(text, buf, len);
    return 1;
}

/* ';'-separated ttyUSB* and ttyACM* names in the device folder, or NULL */
const char *serial_get_com_names(void)
{
    static char names[4096];
    static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
    const char *dir = dev_dir();
    size_t used = 0;
    DIR *d;
    struct dirent *e;

    pthread_mutex_lock(&lock);
    names[0] = '\0';
    if ((d = opendir(dir)) != NULL) {
        while ((e = readdir(d)) != NULL) {
            char path[PATH_MAX];
            struct stat st;

            if (strncmp(e->d_name, "ttyUSB", 6) != 0 && strncmp(e->d_name, "ttyACM", 6) != 0)
                continue;
            /* stat follows symlinks: a link to a pty slave counts */
            snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
            if (stat(path, &st) != 0 || !S_ISCHR(st.st_mode))
                continue;
            size_t k = strlen(e->d_name);
            if (used + k + 2 > sizeof names)
                break;
            if (used)
                names[used++] = ';';
            memcpy(names + used, e->d_name, k + 1);
            used += k;
        }
        closedir(d);
    }
    pthread_mutex_unlock(&lock);
    return used ? names : NULL;
}
