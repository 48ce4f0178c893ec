/*
 * Stand-in for the Windows CE device this program runs on: the OS calls it imports from
 * coredll.dll (CAN driver "SSP1:" through CreateFile/DeviceIoControl, point-to-point message
 * queues, power state, memory, taskbar window), the board support library LobsterLib.dll
 * (external RTC, hardware revision) and iphlpapi.dll (GetAdaptersInfo), plus the instrument's
 * boards on the CAN bus behind the driver.
 *
 * Built with gcc as libcoredll.so by 009's project; the other DllImport spellings (Coredll.dll,
 * LobsterLib.dll, iphlpapi.dll) are empty libraries that need this one, so all share one state.
 * Structures follow the C# declarations byte for byte (009 CANBase/MsgQueueBase, 004
 * NativeMethod, ExternalRTCManager, SystemMemory, RemoteAccessBase, InstrumentInfo).
 *
 * The instrument: every frame sent with IOCTL_CAN_TX is answered by the addressed board, put
 * into the receive queue "canRx_input" as the driver would: 0x03 (done, first data byte 0) for a
 * SET (0x04), 0x02 for a GET (0x05) carrying the last value SET for that board and command, else
 * eight zero bytes, 0x07 with zero data for a DEBUG request (0x07).
 * Error and warning codes (DataID 0x15) follow each board's error state (see error_codes_set).
 * The power/misc board's door inputs follow its lock output and the doors opened through the
 * file CE_DOORS names (see power_misc_io).
 * The gantry's motor drives keep their position and travel (see gantry_motor).
 * The camera board reads the barcodes of the labware placed on the deck (see camera_answer).
 * The thermal boards' thermistors read room temperature (see thermistor_read); the thermal cycler,
 * the heater/shaker/magnet, the chiller and the camera's auto-teach vision are modelled in the
 * ce_pcr.c, ce_hsm.c, ce_chiller.c and ce_teach.c files included at the end.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <netpacket/packet.h>
#include <pthread.h>
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/sysinfo.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

typedef int32_t BOOL;
#define TRUE 1
#define FALSE 0

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_BUFFER_OVERFLOW 111
#define ERROR_NO_DATA 232
#define ERROR_TIMEOUT 1460

#define INVALID_HANDLE_VALUE (-1)
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 258
#define WAIT_FAILED ((int32_t)0xFFFFFFFF)
#define INFINITE (-1)

#define IOCTL_CAN_TX 0x220008
#define IOCTL_CAN_SPEED_SET 0x22000C
#define CAN_RX_QUEUE "canRx_input"
#define CAN_BROADCAST 0x1F

static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;
static __thread int32_t s_lastError = 0;

static void set_error(int32_t e)
{
	s_lastError = e;
	errno = e;
}

EXPORT int32_t GetLastError(void)
{
	return s_lastError;
}

/* ------------------------------------------------------------------ message queues ---- */

/* MsgQueueOptions (009): five 4-byte fields. */
typedef struct
{
	int32_t dwSize;
	int32_t dwFlags;
	int32_t dwMaxMessages;
	int32_t cbMaxMessage;
	int32_t bReadAccess;
} MSGQUEUEOPTIONS;

/* MsgQueueInfo (009): CE's MSGQUEUEINFO, six DWORDs then the reader and writer counts as WORDs. */
typedef struct
{
	int32_t dwSize;
	int32_t dwFlags;
	int32_t dwMaxMessages;
	int32_t cbMaxMessage;
	int32_t dwCurrentMessages;
	int32_t dwMaxQueueMessages;
	uint16_t wNumReaders;
	uint16_t wNumWriters;
} MSGQUEUEINFO;

typedef struct Message
{
	struct Message *next;
	int32_t flags;
	int32_t length;
	uint8_t bytes[];
} Message;

typedef struct Queue
{
	char *name;
	int32_t flags;
	int32_t maxMessages;
	int32_t cbMaxMessage;
	int32_t count;
	int32_t peak;
	int32_t readers;
	int32_t writers;
	Message *head;
	Message *tail;
	pthread_cond_t changed;
} Queue;

#define MAX_QUEUES 64
static Queue *s_queues[MAX_QUEUES];

enum HandleKind { H_FREE = 0, H_CAN, H_QUEUE_READ, H_QUEUE_WRITE, H_NDIS };

typedef struct
{
	enum HandleKind kind;
	Queue *queue;
	const uint8_t *usbClass; /* a queue that asked for USB drive notifications: their class */
	int usbPresent; /* the drive as last announced to it */
} Handle;

#define MAX_HANDLES 256
#define HANDLE_BASE 0x100
static Handle s_handles[MAX_HANDLES];

static intptr_t handle_new(enum HandleKind kind, Queue *q)
{
	for (int i = 0; i < MAX_HANDLES; i++)
	{
		if (s_handles[i].kind == H_FREE)
		{
			s_handles[i].kind = kind;
			s_handles[i].queue = q;
			s_handles[i].usbClass = NULL;
			return HANDLE_BASE + i * 4;
		}
	}
	return 0;
}

static Handle *handle_get(intptr_t h)
{
	intptr_t i = (h - HANDLE_BASE) / 4;
	if (h < HANDLE_BASE || (h - HANDLE_BASE) % 4 != 0 || i >= MAX_HANDLES || s_handles[i].kind == H_FREE)
		return NULL;
	return &s_handles[i];
}

static Queue *queue_find(const char *name)
{
	for (int i = 0; i < MAX_QUEUES; i++)
		if (s_queues[i] && s_queues[i]->name && strcmp(s_queues[i]->name, name) == 0)
			return s_queues[i];
	return NULL;
}

/* Puts a copy of the bytes at the tail; the caller holds s_lock and has checked room. */
static void queue_put(Queue *q, const uint8_t *bytes, int32_t length, int32_t flags)
{
	Message *m = malloc(sizeof(Message) + (size_t)length);
	m->next = NULL;
	m->flags = flags;
	m->length = length;
	memcpy(m->bytes, bytes, (size_t)length);
	if (q->tail)
		q->tail->next = m;
	else
		q->head = m;
	q->tail = m;
	q->count++;
	if (q->count > q->peak)
		q->peak = q->count;
	pthread_cond_broadcast(&q->changed);
}

static int queue_full(Queue *q)
{
	return q->maxMessages > 0 && q->count >= q->maxMessages;
}

/* Waits on the queue's condition until ready() holds or the time-out (ms, -1 = no limit) ends. */
static int wait_until(Queue *q, int (*ready)(Queue *), int32_t timeout)
{
	struct timespec until;
	if (timeout != INFINITE)
	{
		clock_gettime(CLOCK_REALTIME, &until);
		until.tv_sec += timeout / 1000;
		until.tv_nsec += (long)(timeout % 1000) * 1000000L;
		if (until.tv_nsec >= 1000000000L)
		{
			until.tv_sec++;
			until.tv_nsec -= 1000000000L;
		}
	}
	while (!ready(q))
	{
		if (timeout == INFINITE)
			pthread_cond_wait(&q->changed, &s_lock);
		else if (pthread_cond_timedwait(&q->changed, &s_lock, &until) == ETIMEDOUT)
			return ready(q);
	}
	return 1;
}

static int has_message(Queue *q) { return q->count > 0; }
static int has_room(Queue *q) { return !queue_full(q); }

EXPORT intptr_t CreateMsgQueue(const char *lpszName, MSGQUEUEOPTIONS *lpOptions)
{
	if (!lpOptions || lpOptions->cbMaxMessage <= 0)
	{
		set_error(ERROR_INVALID_PARAMETER);
		return 0;
	}
	pthread_mutex_lock(&s_lock);
	Queue *q = (lpszName && *lpszName) ? queue_find(lpszName) : NULL;
	if (!q)
	{
		int slot = -1;
		for (int i = 0; i < MAX_QUEUES && slot < 0; i++)
			if (!s_queues[i])
				slot = i;
		if (slot < 0)
		{
			pthread_mutex_unlock(&s_lock);
			set_error(ERROR_NOT_SUPPORTED);
			return 0;
		}
		q = calloc(1, sizeof(Queue));
		q->name = (lpszName && *lpszName) ? strdup(lpszName) : NULL;
		q->flags = lpOptions->dwFlags;
		q->maxMessages = lpOptions->dwMaxMessages;
		q->cbMaxMessage = lpOptions->cbMaxMessage;
		pthread_cond_init(&q->changed, NULL);
		s_queues[slot] = q;
	}
	intptr_t h = handle_new(lpOptions->bReadAccess ? H_QUEUE_READ : H_QUEUE_WRITE, q);
	if (h)
	{
		if (lpOptions->bReadAccess)
			q->readers++;
		else
			q->writers++;
	}
	pthread_mutex_unlock(&s_lock);
	set_error(h ? ERROR_SUCCESS : ERROR_NOT_SUPPORTED);
	return h;
}

EXPORT intptr_t OpenMsgQueue(intptr_t hSrcProc, intptr_t hMsgQ, MSGQUEUEOPTIONS *lpOptions)
{
	(void)hSrcProc;
	pthread_mutex_lock(&s_lock);
	Handle *src = handle_get(hMsgQ);
	intptr_t h = 0;
	if (src && src->queue && lpOptions)
	{
		h = handle_new(lpOptions->bReadAccess ? H_QUEUE_READ : H_QUEUE_WRITE, src->queue);
		if (h && lpOptions->bReadAccess)
			src->queue->readers++;
		else if (h)
			src->queue->writers++;
	}
	pthread_mutex_unlock(&s_lock);
	set_error(h ? ERROR_SUCCESS : ERROR_INVALID_HANDLE);
	return h;
}

/* Drops the handle; a queue whose last handle closes loses its name, so a later create is new. */
static BOOL close_handle(intptr_t h, int queuesOnly)
{
	pthread_mutex_lock(&s_lock);
	Handle *hd = handle_get(h);
	if (!hd || (queuesOnly && hd->kind == H_CAN))
	{
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_INVALID_HANDLE);
		return FALSE;
	}
	Queue *q = hd->queue;
	if (q)
	{
		if (hd->kind == H_QUEUE_READ)
			q->readers--;
		else
			q->writers--;
		if (q->readers + q->writers == 0 && q->name)
		{
			/* Memory stays: a thread may still be waiting on it. */
			free(q->name);
			q->name = NULL;
		}
		pthread_cond_broadcast(&q->changed);
	}
	hd->kind = H_FREE;
	hd->queue = NULL;
	pthread_mutex_unlock(&s_lock);
	set_error(ERROR_SUCCESS);
	return TRUE;
}

EXPORT BOOL CloseMsgQueue(intptr_t hMsgQ)
{
	return close_handle(hMsgQ, 1);
}

/* Storage notifications: a USB drive plugged or unplugged since the last read (defined at the end). */
static void usb_hotplug(Handle *hd);

EXPORT BOOL ReadMsgQueue(intptr_t hMsgQ, uint8_t *lpBuffer, int32_t cbBufferSize, int32_t *lpNumberOfBytesRead,
	int32_t dwTimeout, int32_t *pdwFlags)
{
	pthread_mutex_lock(&s_lock);
	Handle *hd = handle_get(hMsgQ);
	if (!hd || hd->kind != H_QUEUE_READ)
	{
		pthread_mutex_unlock(&s_lock);
		set_error(hd ? ERROR_ACCESS_DENIED : ERROR_INVALID_HANDLE);
		return FALSE;
	}
	Queue *q = hd->queue;
	usb_hotplug(hd);
	if (!wait_until(q, has_message, dwTimeout))
	{
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_TIMEOUT);
		return FALSE;
	}
	Message *m = q->head;
	if (!lpBuffer || m->length > cbBufferSize)
	{
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_INSUFFICIENT_BUFFER);
		return FALSE;
	}
	q->head = m->next;
	if (!q->head)
		q->tail = NULL;
	q->count--;
	pthread_cond_broadcast(&q->changed);
	pthread_mutex_unlock(&s_lock);

	memcpy(lpBuffer, m->bytes, (size_t)m->length);
	if (lpNumberOfBytesRead)
		*lpNumberOfBytesRead = m->length;
	if (pdwFlags)
		*pdwFlags = m->flags;
	free(m);
	set_error(ERROR_SUCCESS);
	return TRUE;
}

EXPORT BOOL WriteMsgQueue(intptr_t hMsgQ, const uint8_t *lpBuffer, int32_t cbDataSize, int32_t dwTimeout, int32_t dwFlags)
{
	pthread_mutex_lock(&s_lock);
	Handle *hd = handle_get(hMsgQ);
	if (!hd || hd->kind != H_QUEUE_WRITE)
	{
		pthread_mutex_unlock(&s_lock);
		set_error(hd ? ERROR_ACCESS_DENIED : ERROR_INVALID_HANDLE);
		return FALSE;
	}
	Queue *q = hd->queue;
	if (!lpBuffer || cbDataSize < 0 || cbDataSize > q->cbMaxMessage)
	{
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_INSUFFICIENT_BUFFER);
		return FALSE;
	}
	if (!wait_until(q, has_room, dwTimeout))
	{
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_TIMEOUT);
		return FALSE;
	}
	queue_put(q, lpBuffer, cbDataSize, dwFlags);
	pthread_mutex_unlock(&s_lock);
	set_error(ERROR_SUCCESS);
	return TRUE;
}

/* As on CE, the caller sets dwSize to the structure's size first; any other size fails. */
EXPORT BOOL GetMsgQueueInfo(intptr_t hMsgQ, MSGQUEUEINFO *lpInfo)
{
	int badInfo = !lpInfo || lpInfo->dwSize != (int32_t)sizeof(MSGQUEUEINFO);
	pthread_mutex_lock(&s_lock);
	Handle *hd = handle_get(hMsgQ);
	if (!hd || !hd->queue || badInfo)
	{
		pthread_mutex_unlock(&s_lock);
		set_error(badInfo ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE);
		return FALSE;
	}
	Queue *q = hd->queue;
	lpInfo->dwSize = sizeof(MSGQUEUEINFO);
	lpInfo->dwFlags = q->flags;
	lpInfo->dwMaxMessages = q->maxMessages;
	lpInfo->cbMaxMessage = q->cbMaxMessage;
	lpInfo->dwCurrentMessages = q->count;
	lpInfo->dwMaxQueueMessages = q->peak;
	lpInfo->wNumReaders = q->readers;
	lpInfo->wNumWriters = q->writers;
	pthread_mutex_unlock(&s_lock);
	set_error(ERROR_SUCCESS);
	return TRUE;
}

/* A read queue handle is signaled while it holds a message, a write handle while it has room. */
EXPORT int32_t WaitForSingleObject(intptr_t hHandle, int32_t dwMilliseconds)
{
	pthread_mutex_lock(&s_lock);
	Handle *hd = handle_get(hHandle);
	if (!hd || !hd->queue)
	{
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_INVALID_HANDLE);
		return WAIT_FAILED;
	}
	int ok = wait_until(hd->queue, hd->kind == H_QUEUE_READ ? has_message : has_room, dwMilliseconds);
	pthread_mutex_unlock(&s_lock);
	return ok ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
}

/* ------------------------------------------------------------- CAN driver + boards ---- */

static int32_t s_canSpeed = 0;

/* Last value SET per board and command (DataID), answered to a GET of the same pair. */
typedef struct
{
	uint8_t valid;
	uint8_t size;
	uint8_t data[8];
} SetValue;
static SetValue s_setValues[256][256];

typedef struct
{
	uint8_t priority, command, source, destination, dataID, extendedID, rtr, size;
	uint8_t data[8];
} Frame;

/* Frame layout of CANBase.GetCANFormat (RawData[13]). */
static void frame_decode(const uint8_t *raw, Frame *f)
{
	f->priority = (raw[0] >> 6) & 0x03;
	f->command = (raw[0] >> 3) & 0x07;
	f->source = (uint8_t)(((raw[0] & 0x07) << 5) | ((raw[1] >> 3) & 0x1C) | (raw[1] & 0x03));
	f->extendedID = (raw[1] >> 3) & 0x01;
	f->destination = raw[2];
	f->dataID = raw[3];
	f->rtr = (raw[4] >> 6) & 0x01;
	f->size = raw[4] & 0x0F;
	if (f->size > 8)
		f->size = 8;
	memset(f->data, 0, sizeof f->data);
	memcpy(f->data, raw + 5, f->size);
}

static void frame_encode(const Frame *f, uint8_t *raw)
{
	memset(raw, 0, 13);
	raw[0] = (uint8_t)(((f->priority & 0x03) << 6) | ((f->command & 0x07) << 3) | ((f->source >> 5) & 0x07));
	raw[1] = (uint8_t)(((f->source & 0x1C) << 3) | ((f->extendedID & 0x01) << 3) | (f->source & 0x03));
	raw[2] = f->destination;
	raw[3] = f->dataID;
	raw[4] = (uint8_t)(((f->rtr & 0x01) << 6) | (f->size & 0x0F));
	memcpy(raw + 5, f->data, f->size);
}

/* Numbers in board frames are 4 bytes, big-endian, both ways, as the modules send them and
 * CANBase reads them. */
static int32_t be32_get(const uint8_t *b)
{
	return (int32_t)(((uint32_t)b[0] << 24) | ((uint32_t)b[1] << 16) | ((uint32_t)b[2] << 8) | b[3]);
}

static void be32_put(uint8_t *b, int32_t value)
{
	for (int i = 0; i < 4; i++)
		b[i] = (uint8_t)((uint32_t)value >> (8 * (3 - i)));
}

/* A GET answered with one number. */
static void reply32(Frame *rsp, int32_t value)
{
	rsp->size = 4;
	be32_put(rsp->data, value);
}

/* Seconds on the monotonic clock, for the board models that move with time. */
static double clock_seconds(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

/* The addressed board's reply to req: same priority, DataID and extended ID, back to the sender,
 * command and data still zero. */
static void frame_reply(const Frame *req, Frame *rsp)
{
	memset(rsp, 0, sizeof *rsp);
	rsp->priority = req->priority;
	rsp->source = req->destination;
	rsp->destination = req->source;
	rsp->dataID = req->dataID;
	rsp->extendedID = req->extendedID;
}

/* Hands one board frame to the receive queue as the driver does: a message-ID byte (0) followed
 * by the 13 frame bytes, the layout CANBase.ByteArrayReconstruct reads. Called with s_lock held. */
static void board_send(const Frame *f)
{
	Queue *q = queue_find(CAN_RX_QUEUE);
	uint8_t message[14];
	message[0] = 0;
	frame_encode(f, message + 1);
	if (q && q->readers > 0 && !queue_full(q) && q->cbMaxMessage >= (int32_t)sizeof message)
		queue_put(q, message, sizeof message, 0);
}

/* Error and warning codes (DataID 0x15, 001 BlueJayModuleBase.SetErrorCodeReport/ResetErrorCode/
 * GetErrorCodeReportCode/GetErrorCodeReportMask): each board keeps its reported codes and mask (4 bytes
 * each). A SET carries code[4], mask action, error action and a big-endian delay (ms): mask action
 * 0 clears the mask, 1 sets the code's bits in it, 2 clears them; error action 0 clears the reported
 * codes, 1 adds the code's bits after the delay and then reports them (0x01, DataID 0x15, the 4 code
 * bytes), and once more ahead of its acknowledgement of the next SET, the command the error stops; a
 * retried command then goes through. The codes stay set until cleared or until the board reboots
 * (MOTOR_DOOR_ACTION_FW_REBOOT, as the modules' firmware error handler does). A GET
 * with selector 0 returns the codes, with selector 1 the mask. Called with s_lock held. */
#define ERROR_CODES_ID 0x15
#define BOARD_REBOOT_ID 0xC1
static uint8_t s_errorCodes[256][4];
static uint8_t s_errorMask[256][4];
static uint8_t s_errorPending[256];

typedef struct
{
	uint8_t board, host, priority, extendedID;
	uint8_t code[4];
	uint16_t delay;
} PendingError;

static void error_report(uint8_t board, uint8_t host, uint8_t priority, uint8_t extendedID)
{
	Frame f;
	memset(&f, 0, sizeof f);
	f.priority = priority;
	f.command = 0x01;
	f.source = board;
	f.destination = host;
	f.dataID = ERROR_CODES_ID;
	f.extendedID = extendedID;
	f.size = 4;
	memcpy(f.data, s_errorCodes[board], 4);
	board_send(&f);
}

static int error_is_set(uint8_t board)
{
	return (s_errorCodes[board][0] | s_errorCodes[board][1] | s_errorCodes[board][2] | s_errorCodes[board][3]) != 0;
}

/* The delayed part of error action 1: waits, adds the code and reports (after the SET's ack). */
static void *error_raise(void *arg)
{
	PendingError *e = (PendingError *)arg;
	if (e->delay > 0)
		usleep((useconds_t)e->delay * 1000);
	pthread_mutex_lock(&s_lock);
	for (int i = 0; i < 4; i++)
		s_errorCodes[e->board][i] |= e->code[i];
	if (error_is_set(e->board))
		error_report(e->board, e->host, e->priority, e->extendedID);
	s_errorPending[e->board] = 1;
	pthread_mutex_unlock(&s_lock);
	free(e);
	return NULL;
}

static void error_codes_set(const Frame *req)
{
	uint8_t board = req->destination;
	uint8_t maskAction = req->data[4], errorAction = req->data[5];
	for (int i = 0; i < 4; i++)
	{
		if (maskAction == 0)
			s_errorMask[board][i] = 0;
		else if (maskAction == 1)
			s_errorMask[board][i] |= req->data[i];
		else if (maskAction == 2)
			s_errorMask[board][i] &= (uint8_t)~req->data[i];
	}
	if (errorAction == 0)
		memset(s_errorCodes[board], 0, 4);
	else if (errorAction == 1)
	{
		PendingError *e = malloc(sizeof *e);
		pthread_t thread;
		if (!e)
			return;
		e->board = board;
		e->host = req->source;
		e->priority = req->priority;
		e->extendedID = req->extendedID;
		memcpy(e->code, req->data, 4);
		e->delay = (uint16_t)((req->data[6] << 8) | req->data[7]);
		if (pthread_create(&thread, NULL, error_raise, e) == 0)
			pthread_detach(thread);
		else
			free(e);
	}
}

/* The power/misc board's I/O (board 0x08; 001 PowerMiscModule.IoOutput/IoInput/IoInput2): a SET of
 * IO_OUTPUT (0x42) carries a pin mask and a state (0xFF on, 0x00 off) for the output port.
 * IO_INPUT (0x40) reads the lock sense while the lock output (OUT_LOCK_DOOR) is on, and both door
 * sensors and the door-closed input set while the instrument door is closed; IO_INPUT_2Pin (0x41)
 * reads a door open while it is open, and both waste bin switches closed while the waste bin is.
 * The doors open and close while the program runs: CE_DOORS names a file that lists the open
 * ones, "door" (the instrument door), "wastebin" and "chiller" (the chiller door, read by the chiller
 * board); no file, or an empty one, leaves all closed.
 * It is read at each input request.
 * The board counts the seconds the UV ballast output (OUT_BALLAST_ON) is on: each switch-off adds
 * them to its UV usage (tuning 0xF2, 4 bytes big-endian; 003 reads it, a SET resets it).
 * Called with s_lock held. */
#define POWER_MISC_BOARD 0x08
#define IO_INPUT_ID 0x40
#define IO_INPUT_2PIN_ID 0x41
#define IO_OUTPUT_ID 0x42
#define OUT_BALLAST_ON 0x80
#define UV_USAGE_ID 0xF2
static uint8_t s_pmOutputs = 0;
static time_t s_uvOnSince;

static void uv_usage_count(uint8_t outputs)
{
	SetValue *v = &s_setValues[POWER_MISC_BOARD][UV_USAGE_ID];
	if ((outputs & OUT_BALLAST_ON) && !(s_pmOutputs & OUT_BALLAST_ON))
		s_uvOnSince = time(NULL);
	if ((outputs & OUT_BALLAST_ON) || !(s_pmOutputs & OUT_BALLAST_ON))
		return;
	uint32_t seconds = (uint32_t)(time(NULL) - s_uvOnSince);
	if (v->valid)
		seconds += (uint32_t)be32_get(v->data);
	memset(v->data, 0, sizeof v->data);
	be32_put(v->data, (int32_t)seconds);
	v->valid = 1;
	v->size = 4;
}

#define DOOR_OPEN 1
#define WASTEBIN_OPEN 2
#define CHILLER_DOOR_OPEN 4
static int doors_open(void)
{
	const char *path = getenv("CE_DOORS");
	FILE *f = path ? fopen(path, "r") : NULL;
	char word[16];
	int open = 0;
	while (f && fscanf(f, "%15s", word) == 1)
		open |= !strcmp(word, "door") ? DOOR_OPEN : !strcmp(word, "wastebin") ? WASTEBIN_OPEN
			: !strcmp(word, "chiller") ? CHILLER_DOOR_OPEN : 0;
	if (f)
		fclose(f);
	return open;
}

static int power_misc_io(const Frame *req, Frame *rsp)
{
	if (req->destination != POWER_MISC_BOARD)
		return 0;
	if (req->command == 0x04 && req->dataID == IO_OUTPUT_ID)
	{
		uint8_t outputs = (uint8_t)((s_pmOutputs & ~req->data[0]) | (req->data[0] & req->data[1]));
		uv_usage_count(outputs);
		s_pmOutputs = outputs;
		return 0;
	}
	if (req->command != 0x05 || (req->dataID != IO_INPUT_ID && req->dataID != IO_INPUT_2PIN_ID))
		return 0;
	int open = doors_open();
	rsp->size = 1;
	if (req->dataID == IO_INPUT_ID)
		rsp->data[0] = (uint8_t)(((open & DOOR_OPEN) ? 0x00 : 0x01 | 0x02 | 0x04) | ((s_pmOutputs & 0x02) ? 0x10 : 0x00));
	else
		rsp->data[0] = (uint8_t)(((open & DOOR_OPEN) ? 0x01 : 0x00) | ((open & WASTEBIN_OPEN) ? 0x00 : 0x08 | 0x10));
	return 1;
}

/* The gantry's motor drives (boards 0x04 X, 0x05 Y, 0x07 Z; 001 GantryXYZModule): each keeps its
 * position in steps and its travel, from WAVE_MotorMinPosition (0x95) to WAVE_MotorMaxPosition (0x94).
 * GotoAbsolutePosition (0x09) moves the axis to the big-endian step count it carries, Homing (0x10)
 * to 0; a SET of 0x94/0x95 sets the travel. A GET of MOTOR_POSITION (0x31), 0x94 or 0x95 answers
 * the value. Numbers go big-endian both ways, as the module sends them and CANBase reads them. The
 * drives power up with the travel below, which holds every factory teach point and the 81 mm tip
 * sensing pass past TipBox1. Called with s_lock held. */
#define GANTRY_GOTO_ID 0x09
#define GANTRY_HOMING_ID 0x10
#define GANTRY_POSITION_ID 0x31
#define GANTRY_MAX_ID 0x94
#define GANTRY_MIN_ID 0x95
static int32_t s_gantryPosition[3];
static int32_t s_gantryMax[3] = { 100000, 100000, 40000 };
static int32_t s_gantryMin[3];

static int gantry_motor(const Frame *req, Frame *rsp)
{
	int axis = req->destination == 0x04 ? 0 : req->destination == 0x05 ? 1 : req->destination == 0x07 ? 2 : -1;
	int32_t *value;
	if (axis < 0)
		return 0;
	if (req->dataID == GANTRY_POSITION_ID || req->dataID == GANTRY_GOTO_ID)
		value = &s_gantryPosition[axis];
	else if (req->dataID == GANTRY_MAX_ID)
		value = &s_gantryMax[axis];
	else if (req->dataID == GANTRY_MIN_ID)
		value = &s_gantryMin[axis];
	else if (req->dataID == GANTRY_HOMING_ID && req->command == 0x04)
	{
		s_gantryPosition[axis] = 0;
		return 0;
	}
	else
		return 0;
	if (req->command == 0x04 && req->size >= 4)
		*value = be32_get(req->data);
	else if (req->command == 0x05 && req->dataID != GANTRY_GOTO_ID)
		reply32(rsp, *value);
	return 0;
}

/* The addressed board answers; the driver hands the reply to the receive queue as one message:
 * a message-ID byte (0) followed by the 13 frame bytes, the layout CANBase.ByteArrayReconstruct
 * reads. Called with s_lock held. */
static int firmware_answer(const Frame *req);
static int eeprom_answer(const Frame *req);
static int camera_answer(const Frame *req);
static int camera_decoder_answer(const Frame *req);
static void thermistor_read(const Frame *req, Frame *rsp);
/* The boards' own models (files included at the end): each looks at a request after the plain
 * answer above is formed in rsp, may change it, and returns non-zero when it answered itself. */
static int pcr_model(const Frame *req, Frame *rsp);
static int hsm_model(const Frame *req, Frame *rsp);
static int chiller_model(const Frame *req, Frame *rsp);
static int teach_model(const Frame *req, Frame *rsp);
static void board_answer(const Frame *req)
{
	Frame rsp;
	if (firmware_answer(req) || eeprom_answer(req) || camera_answer(req) || camera_decoder_answer(req))
		return;
	if (req->destination == CAN_BROADCAST || req->destination == (CAN_BROADCAST | 0x80))
		return;
	frame_reply(req, &rsp);
	SetValue *v = &s_setValues[req->destination][req->dataID];
	switch (req->command)
	{
	case 0x04:
		if (req->dataID == BOARD_REBOOT_ID)
			memset(s_errorCodes[req->destination], 0, 4);
		if (req->dataID != ERROR_CODES_ID && s_errorPending[req->destination] && error_is_set(req->destination))
		{
			error_report(req->destination, req->source, req->priority, req->extendedID);
			s_errorPending[req->destination] = 0;
		}
		v->valid = 1;
		v->size = req->size;
		memcpy(v->data, req->data, sizeof v->data);
		rsp.command = 0x03;
		rsp.size = 1;
		if (req->dataID == ERROR_CODES_ID)
			error_codes_set(req);
		power_misc_io(req, &rsp);
		gantry_motor(req, &rsp);
		break;
	case 0x05:
		rsp.command = 0x02;
		rsp.size = v->valid ? v->size : 8;
		if (v->valid)
			memcpy(rsp.data, v->data, v->size);
		power_misc_io(req, &rsp);
		gantry_motor(req, &rsp);
		thermistor_read(req, &rsp);
		if (req->dataID == ERROR_CODES_ID)
		{
			rsp.size = 4;
			memcpy(rsp.data, req->data[0] == 1 ? s_errorMask[req->destination] : s_errorCodes[req->destination], 4);
		}
		break;
	case 0x07:
		rsp.command = 0x07;
		rsp.size = 8;
		break;
	default:
		return;
	}
	if (pcr_model(req, &rsp) || hsm_model(req, &rsp) || chiller_model(req, &rsp) || teach_model(req, &rsp))
		return;
	board_send(&rsp);
}

/* NDIS (LAN settings page) and storage notifications (USB export pages): defined at the end. */
static int32_t ndis_open(void);
static BOOL ndis_ioctl(int32_t code, const uint8_t *in, int32_t inSize, uint8_t *out, int32_t outSize, int32_t *returned);

EXPORT int32_t CreateFile(const char *lpFileName, int32_t dwDesiredAccess, int32_t dwShareMode, int32_t lpSecurityAttributes,
	int32_t dwCreationDisposition, int32_t dwFlagsAndAttributes, int32_t hTemplateFile)
{
	(void)dwDesiredAccess; (void)dwShareMode; (void)lpSecurityAttributes;
	(void)dwCreationDisposition; (void)dwFlagsAndAttributes; (void)hTemplateFile;
	if (lpFileName && strcasecmp(lpFileName, "NDS0:") == 0)
		return ndis_open();
	if (!lpFileName || strcasecmp(lpFileName, "SSP1:") != 0)
	{
		set_error(ERROR_FILE_NOT_FOUND);
		return INVALID_HANDLE_VALUE;
	}
	pthread_mutex_lock(&s_lock);
	intptr_t h = handle_new(H_CAN, NULL);
	pthread_mutex_unlock(&s_lock);
	if (!h)
	{
		set_error(ERROR_NOT_SUPPORTED);
		return INVALID_HANDLE_VALUE;
	}
	set_error(ERROR_SUCCESS);
	return (int32_t)h;
}

EXPORT BOOL DeviceIoControl(int32_t hDevice, int32_t dwIoControlCode, const uint8_t *lpInBuffer, int32_t nInBufferSize,
	uint8_t *lpOutBuffer, int32_t nOutBufferSize, int32_t *lpBytesReturned, int32_t lpOverlapped)
{
	(void)lpOutBuffer; (void)nOutBufferSize; (void)lpOverlapped;
	pthread_mutex_lock(&s_lock);
	Handle *hd = handle_get(hDevice);
	if (hd && hd->kind == H_NDIS)
	{
		pthread_mutex_unlock(&s_lock);
		return ndis_ioctl(dwIoControlCode, lpInBuffer, nInBufferSize, lpOutBuffer, nOutBufferSize, lpBytesReturned);
	}
	if (!hd || hd->kind != H_CAN)
	{
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_INVALID_HANDLE);
		return FALSE;
	}
	BOOL ok = FALSE;
	int32_t error = ERROR_SUCCESS;
	if (dwIoControlCode == IOCTL_CAN_SPEED_SET)
	{
		/* The caller passes one int with a size of 1, so only the pointer is checked. */
		int32_t speed = -1;
		if (lpInBuffer && nInBufferSize > 0)
			memcpy(&speed, lpInBuffer, sizeof speed);
		if (!lpInBuffer || nInBufferSize <= 0 || speed < 0 || speed > 8)
			error = ERROR_INVALID_PARAMETER;
		else
		{
			s_canSpeed = speed;
			ok = TRUE;
		}
	}
	else if (dwIoControlCode == IOCTL_CAN_TX)
	{
		Frame req;
		if (!lpInBuffer || nInBufferSize < 5 || nInBufferSize < 5 + (lpInBuffer[4] & 0x0F) || (lpInBuffer[4] & 0x0F) > 8)
			error = ERROR_INVALID_PARAMETER;
		else
		{
			frame_decode(lpInBuffer, &req);
			board_answer(&req);
			ok = TRUE;
		}
	}
	else
		error = ERROR_NOT_SUPPORTED;
	pthread_mutex_unlock(&s_lock);
	if (ok && lpBytesReturned)
		*lpBytesReturned = 0;
	set_error(error);
	return ok;
}

EXPORT BOOL CloseHandle(int32_t hObject)
{
	return close_handle(hObject, 0);
}

/* ---------------------------------------------------------------- power and memory ---- */

/* POWER_STATE_RESET restarts the device: the program starts again as it was started (same
 * command line, folder and environment); other requests are accepted. */
#define POWER_STATE_RESET 0x00800000
EXPORT int32_t SetSystemPowerState(const char *psState, int32_t StateFlags, int32_t Options)
{
	(void)psState; (void)Options;
	if (StateFlags & POWER_STATE_RESET)
	{
		static char line[4096];
		char *argv[64];
		int argc = 0;
		FILE *f = fopen("/proc/self/cmdline", "rb");
		size_t n = f ? fread(line, 1, sizeof line - 1, f) : 0;
		if (f)
			fclose(f);
		for (size_t i = 0; i < n && argc < 63; i += strlen(line + i) + 1)
			argv[argc++] = line + i;
		argv[argc] = NULL;
		fprintf(stderr, "device stand-in: reset (POWER_STATE_RESET), restarting %s\n", argc > 1 ? argv[1] : "");
		for (int fd = 3; fd < 1024; fd++)
			fcntl(fd, F_SETFD, FD_CLOEXEC);
		if (argc > 0)
			execv("/proc/self/exe", argv);
		_exit(0);
	}
	return ERROR_SUCCESS;
}

/* MemoryStatus (004 RemoteAccessBase, 012 RemoteCAN): uint length then seven ints. */
typedef struct
{
	uint32_t dwLength;
	int32_t MemoryLoad;
	int32_t TotalPhysical;
	int32_t AvailablePhysical;
	int32_t TotalPageFile;
	int32_t AvailablePageFile;
	int32_t TotalVirtual;
	int32_t AvailableVirtual;
} MEMORYSTATUS;

static int32_t clamp32(unsigned long long v)
{
	return v > 0x7FFFFFFFULL ? 0x7FFFFFFF : (int32_t)v;
}

EXPORT void GlobalMemoryStatus(MEMORYSTATUS *ms)
{
	struct sysinfo si;
	if (!ms || sysinfo(&si) != 0)
		return;
	unsigned long long unit = si.mem_unit ? si.mem_unit : 1;
	unsigned long long total = si.totalram * unit, avail = (si.freeram + si.bufferram) * unit;
	unsigned long long vsize = 0, resident = 0;
	FILE *f = fopen("/proc/self/statm", "r");
	if (f)
	{
		if (fscanf(f, "%llu %llu", &vsize, &resident) != 2)
			vsize = 0;
		fclose(f);
	}
	vsize *= (unsigned long long)sysconf(_SC_PAGESIZE);
	ms->dwLength = sizeof(MEMORYSTATUS);
	ms->MemoryLoad = total ? (int32_t)(100 * (total - avail) / total) : 0;
	ms->TotalPhysical = clamp32(total);
	ms->AvailablePhysical = clamp32(avail);
	ms->TotalPageFile = clamp32(si.totalswap * unit);
	ms->AvailablePageFile = clamp32(si.freeswap * unit);
	ms->TotalVirtual = 0x7FFFFFFF;
	ms->AvailableVirtual = vsize >= 0x7FFFFFFFULL ? 0 : (int32_t)(0x7FFFFFFFULL - vsize);
}

/* Physical memory split between object store and program RAM, in pages. */
#define PAGE_SIZE_CE 4096
static int32_t s_storePages = -1, s_ramPages = 0;

static void memory_division_init(void)
{
	if (s_storePages >= 0)
		return;
	struct sysinfo si;
	unsigned long long total = (sysinfo(&si) == 0) ? si.totalram * (unsigned long long)(si.mem_unit ? si.mem_unit : 1) : 0;
	int32_t pages = clamp32(total / PAGE_SIZE_CE);
	if (pages > 0x7FFFFFFF / PAGE_SIZE_CE)
		pages = 0x7FFFFFFF / PAGE_SIZE_CE;
	s_storePages = pages / 2;
	s_ramPages = pages - s_storePages;
}

EXPORT BOOL GetSystemMemoryDivision(int32_t *lpdwStorePages, int32_t *lpdwRamPages, int32_t *lpdwPageSize)
{
	if (!lpdwStorePages || !lpdwRamPages || !lpdwPageSize)
	{
		set_error(ERROR_INVALID_PARAMETER);
		return FALSE;
	}
	pthread_mutex_lock(&s_lock);
	memory_division_init();
	*lpdwStorePages = s_storePages;
	*lpdwRamPages = s_ramPages;
	*lpdwPageSize = PAGE_SIZE_CE;
	pthread_mutex_unlock(&s_lock);
	set_error(ERROR_SUCCESS);
	return TRUE;
}

/* Returns SYSMEM_CHANGED (0) or SYSMEM_FAILED (3). */
EXPORT int32_t SetSystemMemoryDivision(int32_t dwStorePages)
{
	pthread_mutex_lock(&s_lock);
	memory_division_init();
	int32_t total = s_storePages + s_ramPages;
	if (dwStorePages < 0 || dwStorePages > total)
	{
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_INVALID_PARAMETER);
		return 3;
	}
	s_storePages = dwStorePages;
	s_ramPages = total - dwStorePages;
	pthread_mutex_unlock(&s_lock);
	set_error(ERROR_SUCCESS);
	return 0;
}

/* STORE_INFORMATION (004 SystemMemory): store size and free bytes. */
typedef struct
{
	uint32_t dwStoreSize;
	uint32_t dwFreeSize;
} STORE_INFORMATION;

EXPORT BOOL GetStoreInformation(STORE_INFORMATION *lpsi)
{
	struct statvfs fs;
	if (!lpsi)
	{
		set_error(ERROR_INVALID_PARAMETER);
		return FALSE;
	}
	pthread_mutex_lock(&s_lock);
	memory_division_init();
	unsigned long long size = (unsigned long long)s_storePages * PAGE_SIZE_CE;
	pthread_mutex_unlock(&s_lock);
	unsigned long long freeBytes = (statvfs(".", &fs) == 0) ? (unsigned long long)fs.f_bavail * fs.f_frsize : 0;
	lpsi->dwStoreSize = (uint32_t)size;
	lpsi->dwFreeSize = (uint32_t)(freeBytes < size ? freeBytes : size);
	set_error(ERROR_SUCCESS);
	return TRUE;
}

/* ------------------------------------------------------------- clock and time zone ---- */

/* SYSTEMTIME (004 ExternalRTCManager, DateTimeHelper): eight 16-bit fields. */
typedef struct
{
	uint16_t Year, Month, DayOfWeek, Day, Hour, Minute, Second, MilliSecond;
} SYSTEMTIME;

/* TIME_ZONE_INFORMATION (004 DateTimeHelper): names are 32 UTF-16 characters. */
typedef struct
{
	int32_t Bias;
	uint16_t StandardName[32];
	SYSTEMTIME StandardDate;
	int32_t StandardBias;
	uint16_t DaylightName[32];
	SYSTEMTIME DaylightDate;
	int32_t DaylightBias;
} TIME_ZONE_INFORMATION;

/* The OS clock is this machine's UTC plus an offset moved by SetLocalTime; local time is that
 * minus the zone's Bias (minutes). The zone starts as this machine's current offset, with no
 * daylight-saving rule, so local time starts equal to the machine's. Its standard and daylight
 * names are this machine's tz database name (TZ, else the /etc/localtime link), as 004's
 * TimeZoneCollection names the zones it lists. */
static long long s_clockOffset = 0;
static TIME_ZONE_INFORMATION s_zone;
static int s_zoneSet = 0;

static void zone_init(void)
{
	if (s_zoneSet)
		return;
	time_t now = time(NULL);
	struct tm lt;
	localtime_r(&now, &lt);
	memset(&s_zone, 0, sizeof s_zone);
	s_zone.Bias = (int32_t)(-lt.tm_gmtoff / 60);
	const char *name = getenv("TZ");
	char link[256] = "";
	if (name && *name == ':')
		name++;
	if (!name || !*name)
	{
		ssize_t length = readlink("/etc/localtime", link, sizeof link - 1);
		link[length > 0 ? length : 0] = 0;
		name = strstr(link, "zoneinfo/") ? strstr(link, "zoneinfo/") + 9 : "UTC";
	}
	for (int i = 0; name[i] && i < 31; i++)
		s_zone.StandardName[i] = s_zone.DaylightName[i] = (uint16_t)(unsigned char)name[i];
	s_zoneSet = 1;
}

static void tm_to_systemtime(const struct tm *t, uint16_t milliSecond, SYSTEMTIME *st)
{
	st->Year = (uint16_t)(t->tm_year + 1900);
	st->Month = (uint16_t)(t->tm_mon + 1);
	st->DayOfWeek = (uint16_t)t->tm_wday;
	st->Day = (uint16_t)t->tm_mday;
	st->Hour = (uint16_t)t->tm_hour;
	st->Minute = (uint16_t)t->tm_min;
	st->Second = (uint16_t)t->tm_sec;
	st->MilliSecond = milliSecond;
}

static int systemtime_to_tm(const SYSTEMTIME *st, struct tm *t, time_t *out)
{
	memset(t, 0, sizeof *t);
	t->tm_year = st->Year - 1900;
	t->tm_mon = st->Month - 1;
	t->tm_mday = st->Day;
	t->tm_hour = st->Hour;
	t->tm_min = st->Minute;
	t->tm_sec = st->Second;
	*out = timegm(t);
	struct tm check;
	gmtime_r(out, &check);
	return st->Month >= 1 && st->Month <= 12 && check.tm_mday == st->Day && check.tm_mon == t->tm_mon
		&& st->Hour <= 23 && st->Minute <= 59 && st->Second <= 59 && st->MilliSecond <= 999;
}

EXPORT BOOL SetLocalTime(const SYSTEMTIME *lpSystemTime)
{
	struct tm t;
	time_t wanted;
	if (!lpSystemTime || !systemtime_to_tm(lpSystemTime, &t, &wanted))
	{
		set_error(ERROR_INVALID_PARAMETER);
		return FALSE;
	}
	pthread_mutex_lock(&s_lock);
	zone_init();
	s_clockOffset = (long long)wanted + s_zone.Bias * 60LL - (long long)time(NULL);
	pthread_mutex_unlock(&s_lock);
	set_error(ERROR_SUCCESS);
	return TRUE;
}

EXPORT void GetLocalTime(SYSTEMTIME *lpSystemTime)
{
	struct timespec now;
	struct tm t;
	if (!lpSystemTime)
		return;
	clock_gettime(CLOCK_REALTIME, &now);
	pthread_mutex_lock(&s_lock);
	zone_init();
	time_t local = (time_t)((long long)now.tv_sec + s_clockOffset - s_zone.Bias * 60LL);
	pthread_mutex_unlock(&s_lock);
	gmtime_r(&local, &t);
	tm_to_systemtime(&t, (uint16_t)(now.tv_nsec / 1000000), lpSystemTime);
}

/* Returns TIME_ZONE_ID_UNKNOWN (0) for a zone without a daylight rule, else TIME_ZONE_ID_STANDARD
 * (1): the stand-in does not switch to daylight time. */
EXPORT int32_t GetTimeZoneInformation(TIME_ZONE_INFORMATION *lpTimeZoneInformation)
{
	if (!lpTimeZoneInformation)
	{
		set_error(ERROR_INVALID_PARAMETER);
		return -1;
	}
	pthread_mutex_lock(&s_lock);
	zone_init();
	*lpTimeZoneInformation = s_zone;
	pthread_mutex_unlock(&s_lock);
	set_error(ERROR_SUCCESS);
	return s_zone.DaylightDate.Month == 0 ? 0 : 1;
}

/* The local time follows the new Bias, as on the device. */
EXPORT BOOL SetTimeZoneInformation(const TIME_ZONE_INFORMATION *lpTimeZoneInformation)
{
	if (!lpTimeZoneInformation)
	{
		set_error(ERROR_INVALID_PARAMETER);
		return FALSE;
	}
	pthread_mutex_lock(&s_lock);
	s_zone = *lpTimeZoneInformation;
	s_zoneSet = 1;
	pthread_mutex_unlock(&s_lock);
	set_error(ERROR_SUCCESS);
	return TRUE;
}

/* ------------------------------------------------------------------ windows, input ---- */

/* The shell's taskbar ("HHTaskBar") and the window longs set on any other handle. */
typedef struct
{
	intptr_t hwnd;
	int32_t style;
	int32_t exStyle;
	BOOL visible;
	BOOL enabled;
} Window;

#define MAX_WINDOWS 128
#define TASKBAR_HWND 0x10010
static Window s_windows[MAX_WINDOWS] = { { TASKBAR_HWND, 0, 0, TRUE, TRUE } };
static int32_t s_cursorX = 0, s_cursorY = 0;

static Window *window_get(intptr_t hwnd, int create)
{
	if (!hwnd)
		return NULL;
	for (int i = 0; i < MAX_WINDOWS; i++)
		if (s_windows[i].hwnd == hwnd)
			return &s_windows[i];
	if (create)
		for (int i = 0; i < MAX_WINDOWS; i++)
			if (!s_windows[i].hwnd)
			{
				s_windows[i].hwnd = hwnd;
				s_windows[i].visible = TRUE;
				s_windows[i].enabled = TRUE;
				return &s_windows[i];
			}
	return NULL;
}

EXPORT int32_t FindWindow(const char *lpClassName, const char *lpWindowName)
{
	(void)lpWindowName;
	return (lpClassName && strcmp(lpClassName, "HHTaskBar") == 0) ? TASKBAR_HWND : 0;
}

/* Returns whether the window was visible before. */
EXPORT BOOL ShowWindow(int32_t hwnd, int32_t nCmdShow)
{
	pthread_mutex_lock(&s_lock);
	Window *w = window_get(hwnd, 0);
	BOOL was = w ? w->visible : FALSE;
	if (w)
		w->visible = nCmdShow != 0; /* SW_HIDE is 0 */
	pthread_mutex_unlock(&s_lock);
	return was;
}

/* Returns whether the window was disabled before. */
EXPORT BOOL EnableWindow(int32_t hwnd, BOOL enabled)
{
	pthread_mutex_lock(&s_lock);
	Window *w = window_get(hwnd, 0);
	BOOL wasDisabled = w ? !w->enabled : FALSE;
	if (w)
		w->enabled = enabled ? TRUE : FALSE;
	pthread_mutex_unlock(&s_lock);
	return wasDisabled;
}

#define GWL_STYLE (-16)
#define GWL_EXSTYLE (-20)

EXPORT int32_t GetWindowLong(intptr_t hWnd, int32_t nIndex)
{
	pthread_mutex_lock(&s_lock);
	Window *w = window_get(hWnd, 0);
	int32_t v = !w ? 0 : nIndex == GWL_STYLE ? w->style : nIndex == GWL_EXSTYLE ? w->exStyle : 0;
	pthread_mutex_unlock(&s_lock);
	return v;
}

/* Returns the previous value. Declared both with an IntPtr and an int new value. */
EXPORT intptr_t SetWindowLong(intptr_t hWnd, int32_t nIndex, intptr_t dwNewLong)
{
	pthread_mutex_lock(&s_lock);
	Window *w = window_get(hWnd, 1);
	int32_t old = 0;
	if (w && nIndex == GWL_STYLE)
	{
		old = w->style;
		w->style = (int32_t)dwNewLong;
	}
	else if (w && nIndex == GWL_EXSTYLE)
	{
		old = w->exStyle;
		w->exStyle = (int32_t)dwNewLong;
	}
	pthread_mutex_unlock(&s_lock);
	return old;
}

EXPORT BOOL SetWindowPos(intptr_t hwnd, intptr_t hWndInsertAfter, int32_t x, int32_t y, int32_t cx, int32_t cy, int32_t uFlags)
{
	(void)hWndInsertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)uFlags;
	return hwnd != 0;
}

EXPORT int32_t SendMessage(intptr_t hWnd, uint32_t msg, int32_t wParam, int32_t lParam)
{
	(void)hWnd; (void)msg; (void)wParam; (void)lParam;
	return 0;
}

EXPORT void keybd_event(uint8_t bVk, uint8_t bScan, int32_t dwFlags, int32_t dwExtraInfo)
{
	(void)bVk; (void)bScan; (void)dwFlags; (void)dwExtraInfo;
}

EXPORT BOOL SetCursorPos(int32_t x, int32_t y)
{
	pthread_mutex_lock(&s_lock);
	s_cursorX = x;
	s_cursorY = y;
	pthread_mutex_unlock(&s_lock);
	return TRUE;
}

/* MOUSEEVENTF_MOVE (1) without MOUSEEVENTF_ABSOLUTE moves the cursor by dx, dy. */
EXPORT void mouse_event(uint32_t dwFlags, int32_t dx, int32_t dy, int32_t dwData, int32_t dwExtraInfo)
{
	(void)dwData; (void)dwExtraInfo;
	pthread_mutex_lock(&s_lock);
	if ((dwFlags & 0x0001) && !(dwFlags & 0x8000))
	{
		s_cursorX += dx;
		s_cursorY += dy;
	}
	pthread_mutex_unlock(&s_lock);
}

/* ------------------------------------------------------ LobsterLib: board, external RTC ---- */


#define RTC_INVALID_SET_DATE 0x50C
#define HARDWARE_REVISION 0x0002
#define RTC_REGISTERS 29

/* The clock runs with this machine's local time plus an offset moved by SetExternalRTC. */
static long long s_rtcOffset = 0;
static uint32_t s_simulationError = 0;

static long long local_now(void)
{
	time_t now = time(NULL);
	struct tm lt;
	localtime_r(&now, &lt);
	return (long long)now + lt.tm_gmtoff;
}

static void rtc_read(struct tm *out)
{
	time_t t = (time_t)(local_now() + s_rtcOffset);
	gmtime_r(&t, out);
}

static uint8_t bcd(int v)
{
	return (uint8_t)(((v / 10) << 4) | (v % 10));
}

EXPORT uint32_t SetExternalRTC(SYSTEMTIME pTime)
{
	if (s_simulationError)
		return s_simulationError;
	struct tm t;
	time_t wanted;
	if (!systemtime_to_tm(&pTime, &t, &wanted))
		return RTC_INVALID_SET_DATE;
	pthread_mutex_lock(&s_lock);
	s_rtcOffset = (long long)wanted - local_now();
	pthread_mutex_unlock(&s_lock);
	return 0;
}

EXPORT uint32_t GetExternalRTC(SYSTEMTIME *pTime)
{
	if (s_simulationError)
		return s_simulationError;
	struct tm t;
	pthread_mutex_lock(&s_lock);
	rtc_read(&t);
	pthread_mutex_unlock(&s_lock);
	tm_to_systemtime(&t, 0, pTime);
	return 0;
}

EXPORT uint32_t GetHardwareRev(uint32_t *pHWRev)
{
	*pHWRev = HARDWARE_REVISION;
	return 0;
}

/* Registers 0-6 hold the time in BCD (seconds, minutes, hours, weekday, date, month, year). */
EXPORT uint32_t GetExternalRTCAllReg(uint32_t *pRTCAllReg)
{
	if (s_simulationError)
		return s_simulationError;
	struct tm t;
	pthread_mutex_lock(&s_lock);
	rtc_read(&t);
	pthread_mutex_unlock(&s_lock);
	memset(pRTCAllReg, 0, RTC_REGISTERS * sizeof(uint32_t));
	pRTCAllReg[0] = bcd(t.tm_sec);
	pRTCAllReg[1] = bcd(t.tm_min);
	pRTCAllReg[2] = bcd(t.tm_hour);
	pRTCAllReg[3] = (uint32_t)t.tm_wday + 1;
	pRTCAllReg[4] = bcd(t.tm_mday);
	pRTCAllReg[5] = bcd(t.tm_mon + 1);
	pRTCAllReg[6] = bcd(t.tm_year % 100);
	return 0;
}

EXPORT uint32_t GetExternalRTCTemp(float *pTemp)
{
	if (s_simulationError)
		return s_simulationError;
	*pTemp = 25.0f;
	return 0;
}

/* Back to the chip's default date, Jan 1 2006 00:00:00. */
EXPORT uint32_t ResetExternalRTC(void)
{
	struct tm t;
	memset(&t, 0, sizeof t);
	t.tm_year = 106;
	t.tm_mday = 1;
	pthread_mutex_lock(&s_lock);
	s_rtcOffset = (long long)timegm(&t) - local_now();
	pthread_mutex_unlock(&s_lock);
	return 0;
}

EXPORT uint32_t GetSimulationError(void)
{
	return s_simulationError;
}

EXPORT void SetSimulationError(uint32_t errorCode)
{
	s_simulationError = errorCode;
}

/* ------------------------------------------------------------ iphlpapi: adapters ---- */

/* IP_ADAPTER_INFO as the 32-bit device lays it out (640 bytes); 004 InstrumentInfo reads the
 * address length at 400 and the address at 404. Only this machine's first adapter is given. */
#define ADAPTER_INFO_SIZE 640
#define OFS_COMBO_INDEX 4
#define OFS_NAME 8
#define OFS_DESCRIPTION 268
#define OFS_ADDRESS_LENGTH 400
#define OFS_ADDRESS 404
#define OFS_INDEX 412
#define OFS_TYPE 416
#define OFS_IP_LIST 428 /* Next(4), IpAddress[16], IpMask[16], Context(4) */
#define MIB_IF_TYPE_ETHERNET 6

static void put32(uint8_t *p, uint32_t v)
{
	memcpy(p, &v, 4);
}

EXPORT uint32_t GetAdaptersInfo(uint8_t *pAdapterInfo, uint32_t *pOutBufLen)
{
	struct ifaddrs *list, *a, *b;
	const struct ifaddrs *link = NULL, *inet = NULL;
	if (!pOutBufLen)
		return ERROR_INVALID_PARAMETER;
	if (getifaddrs(&list) != 0)
		return ERROR_NO_DATA;
	/* The first Ethernet adapter that has an IPv4 address. */
	for (a = list; a && !link; a = a->ifa_next)
	{
		if (!a->ifa_addr || a->ifa_addr->sa_family != AF_INET || (a->ifa_flags & IFF_LOOPBACK))
			continue;
		for (b = list; b && !link; b = b->ifa_next)
			if (b->ifa_addr && b->ifa_addr->sa_family == AF_PACKET && strcmp(a->ifa_name, b->ifa_name) == 0
				&& ((struct sockaddr_ll *)b->ifa_addr)->sll_halen == 6)
			{
				link = b;
				inet = a;
			}
	}
	if (!link)
	{
		freeifaddrs(list);
		return ERROR_NO_DATA;
	}
	if (!pAdapterInfo || *pOutBufLen < ADAPTER_INFO_SIZE)
	{
		*pOutBufLen = ADAPTER_INFO_SIZE;
		freeifaddrs(list);
		return ERROR_BUFFER_OVERFLOW;
	}
	const struct sockaddr_ll *ll = (const struct sockaddr_ll *)link->ifa_addr;
	uint8_t *p = pAdapterInfo;
	memset(p, 0, ADAPTER_INFO_SIZE);
	unsigned int index = if_nametoindex(link->ifa_name);
	put32(p + OFS_COMBO_INDEX, index);
	strncpy((char *)p + OFS_NAME, link->ifa_name, 259);
	strncpy((char *)p + OFS_DESCRIPTION, link->ifa_name, 131);
	put32(p + OFS_ADDRESS_LENGTH, 6);
	memcpy(p + OFS_ADDRESS, ll->sll_addr, 6);
	put32(p + OFS_INDEX, index);
	put32(p + OFS_TYPE, MIB_IF_TYPE_ETHERNET);
	inet_ntop(AF_INET, &((struct sockaddr_in *)inet->ifa_addr)->sin_addr, (char *)p + OFS_IP_LIST + 4, 16);
	if (inet->ifa_netmask)
		inet_ntop(AF_INET, &((struct sockaddr_in *)inet->ifa_netmask)->sin_addr, (char *)p + OFS_IP_LIST + 20, 16);
	freeifaddrs(list);
	return ERROR_SUCCESS;
}

/* ------------------------------------------- NDIS "NDS0:" and storage notifications ---- */

/* The NDIS device of the LAN settings page: IOCTL_NDIS_GET_ADAPTER_NAMES gives this machine's
 * first IPv4 adapter (not loopback) as a null-terminated UTF-16 list, the name the start command
 * gave the adapter's HKLM\Comm\<name>\Parms\TcpIp key; IOCTL_NDIS_REBIND_ADAPTER accepts only that
 * name (the caller's string, marshalled as a C string) and counts the rebinds. */
#define IOCTL_NDIS_REBIND_ADAPTER 0x17002E
#define IOCTL_NDIS_GET_ADAPTER_NAMES 0x17003A
static int s_ndisRebinds;

static int first_adapter(char *name, size_t size)
{
	struct ifaddrs *list, *a;
	name[0] = 0;
	if (getifaddrs(&list) != 0)
		return 0;
	for (a = list; a; a = a->ifa_next)
		if (a->ifa_addr && a->ifa_addr->sa_family == AF_INET && !(a->ifa_flags & IFF_LOOPBACK))
		{
			strncpy(name, a->ifa_name, size - 1);
			name[size - 1] = 0;
			break;
		}
	freeifaddrs(list);
	return name[0] != 0;
}

static int32_t ndis_open(void)
{
	pthread_mutex_lock(&s_lock);
	intptr_t h = handle_new(H_NDIS, NULL);
	pthread_mutex_unlock(&s_lock);
	set_error(h ? ERROR_SUCCESS : ERROR_NOT_SUPPORTED);
	return h ? (int32_t)h : INVALID_HANDLE_VALUE;
}

static BOOL ndis_ioctl(int32_t code, const uint8_t *in, int32_t inSize, uint8_t *out, int32_t outSize, int32_t *returned)
{
	char name[64];
	if (!first_adapter(name, sizeof name))
	{
		set_error(ERROR_NOT_SUPPORTED);
		return FALSE;
	}
	size_t length = strlen(name);
	if (code == IOCTL_NDIS_GET_ADAPTER_NAMES)
	{
		/* The name, its null and the list's closing null, two bytes a character. */
		if (!out || outSize < (int32_t)(length + 2) * 2)
		{
			set_error(ERROR_INVALID_PARAMETER);
			return FALSE;
		}
		memset(out, 0, (size_t)(length + 2) * 2);
		for (size_t i = 0; i < length; i++)
			out[i * 2] = (uint8_t)name[i];
		if (returned)
			*returned = (int32_t)(length + 2) * 2;
		set_error(ERROR_SUCCESS);
		return TRUE;
	}
	if (code == IOCTL_NDIS_REBIND_ADAPTER)
	{
		if (!in || inSize <= 0 || strncmp((const char *)in, name, length + 1) != 0)
		{
			set_error(ERROR_INVALID_PARAMETER);
			return FALSE;
		}
		pthread_mutex_lock(&s_lock);
		s_ndisRebinds++;
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_SUCCESS);
		return TRUE;
	}
	set_error(ERROR_NOT_SUPPORTED);
	return FALSE;
}

/* Device notifications: with fAll the devices present are announced at once, as DEVDETAIL
 * messages (class GUID, reserved, attached, name byte count, UTF-16 name) into the caller's queue.
 * The USB drive is the stand-in folder "/USB Disk" (linked by the start command): while it exists
 * it is the block device "DSK3:" and the file system mount "USB Disk". Removing the link unplugs
 * the drive and making it again plugs it in: each read of a queue that asked for these classes
 * first announces a change since the last announcement (attached 0 or 1). */
static const uint8_t BLOCK_DRIVER_GUID[16] = { 0xDA, 0xED, 0xE7, 0xA4, 0x75, 0xE5, 0x52, 0x42, 0x9D, 0x6B, 0x41, 0x95, 0xD4, 0x8B, 0xB8, 0x65 };
static const uint8_t FSD_MOUNT_GUID[16] = { 0xE8, 0xED, 0x77, 0x8C, 0xB9, 0x47, 0xAE, 0x45, 0x8B, 0xC9, 0x86, 0xE7, 0xB8, 0xD0, 0x0E, 0xDD };
#define USB_FOLDER "/USB Disk"

static void notify_device(Queue *q, const uint8_t *guid, const char *name, int attached)
{
	uint8_t message[28 + 64 * 2];
	size_t length = strlen(name);
	int32_t cbName = (int32_t)(length + 1) * 2;
	memset(message, 0, sizeof message);
	memcpy(message, guid, 16);
	put32(message + 20, (uint32_t)attached);
	put32(message + 24, (uint32_t)cbName);
	for (size_t i = 0; i < length && i < 63; i++)
		message[28 + i * 2] = (uint8_t)name[i];
	if (q->cbMaxMessage >= 28 + cbName && !queue_full(q))
		queue_put(q, message, 28 + cbName, 0);
}

static int usb_present(void)
{
	struct stat st;
	return stat(USB_FOLDER, &st) == 0 && S_ISDIR(st.st_mode);
}

/* Called by ReadMsgQueue with s_lock held. */
static void usb_notify(Handle *hd)
{
	notify_device(hd->queue, hd->usbClass, hd->usbClass == BLOCK_DRIVER_GUID ? "DSK3:" : USB_FOLDER + 1, hd->usbPresent);
}

static void usb_hotplug(Handle *hd)
{
	if (hd->usbClass && hd->usbPresent != usb_present())
	{
		hd->usbPresent = !hd->usbPresent;
		usb_notify(hd);
	}
}

EXPORT intptr_t RequestDeviceNotifications(const uint8_t *devclass, intptr_t hMsgQ, BOOL fAll)
{
	pthread_mutex_lock(&s_lock);
	Handle *hd = handle_get(hMsgQ);
	if (!hd || !hd->queue || !devclass)
	{
		pthread_mutex_unlock(&s_lock);
		set_error(ERROR_INVALID_PARAMETER);
		return 0;
	}
	hd->usbClass = memcmp(devclass, BLOCK_DRIVER_GUID, 16) == 0 ? BLOCK_DRIVER_GUID
		: memcmp(devclass, FSD_MOUNT_GUID, 16) == 0 ? FSD_MOUNT_GUID : NULL;
	hd->usbPresent = usb_present();
	if (fAll && hd->usbClass && hd->usbPresent)
		usb_notify(hd);
	pthread_mutex_unlock(&s_lock);
	set_error(ERROR_SUCCESS);
	return hMsgQ;
}

EXPORT BOOL StopDeviceNotifications(intptr_t h)
{
	pthread_mutex_lock(&s_lock);
	Handle *hd = handle_get(h);
	if (hd)
		hd->usbClass = NULL;
	pthread_mutex_unlock(&s_lock);
	return TRUE;
}

/* ------------------------------------------------------------ board firmware update ---- */

/* Firmware update of the boards (003 FirmwareUpgrade): SET frames with DataID 0x20, to one board
 * or broadcast (0x1F), carry messages [length LE16][command][sub][data][CRC32 LE] cut into 8-byte
 * frames; the length counts the bytes after it, the CRC (MSB first, polynomial 0x04C11DB7, start
 * 0xFFFFFFFF) covers every byte before it. Each board of the stand-in instrument (the boards of
 * an "LP" instrument) puts the frames together, checks the CRC (a bad message gets no answer) and
 * answers in the same form (0x03 frames, DataID 0x20): process start/end FA/FB and reboot FE are
 * echoed, download start E0 -> 7A (image cleared), data E1 -> 7B (block appended), last data E2
 * -> 7C + image size LE32 (the host checks the CRC of that part, sent as a second frame),
 * download end E3 -> 7D, abort E4 -> 80. On reboot the received image becomes the running
 * firmware; its first six bytes are its version record (boot, GRB, main FW hi/lo, app FW hi/lo),
 * the answer to GET_MODULE_FW_VERSION (0xB0) from then on. Called with s_lock held. */
#define FW_UPGRADE_ID 0x20
#define FW_VERSION_ID 0xB0
static const uint8_t s_fwBoards[] = { 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x0A, 0x0D };

typedef struct
{
	uint8_t rx[0x110];
	int rxLength;
	uint8_t *image;
	uint32_t imageLength, imageCapacity;
	uint8_t running[6];
	int hasRunning;
} FwBoard;
static FwBoard s_fw[256];

static uint32_t fw_crc32(const uint8_t *p, int n)
{
	uint32_t c = 0xFFFFFFFFu;
	for (int i = 0; i < n; i++)
	{
		c ^= (uint32_t)p[i] << 24;
		for (int b = 0; b < 8; b++)
			c = (c & 0x80000000u) ? (c << 1) ^ 0x04C11DB7u : (c << 1);
	}
	return c;
}

static void fw_reply(uint8_t board, const Frame *req, const uint8_t *body, int bodyLength)
{
	uint8_t message[32];
	int total = 2 + bodyLength + 4;
	message[0] = (uint8_t)((bodyLength + 4) & 0xFF);
	message[1] = (uint8_t)((bodyLength + 4) >> 8);
	memcpy(message + 2, body, bodyLength);
	uint32_t crc = fw_crc32(message, 2 + bodyLength);
	for (int i = 0; i < 4; i++)
		message[2 + bodyLength + i] = (uint8_t)(crc >> (8 * i));
	Queue *q = queue_find(CAN_RX_QUEUE);
	for (int offset = 0; offset < total; offset += 8)
	{
		Frame f;
		uint8_t raw[14];
		memset(&f, 0, sizeof f);
		f.priority = req->priority;
		f.command = 0x03;
		f.source = board;
		f.destination = req->source;
		f.dataID = FW_UPGRADE_ID;
		f.extendedID = req->extendedID;
		f.size = (uint8_t)(total - offset < 8 ? total - offset : 8);
		memcpy(f.data, message + offset, f.size);
		raw[0] = 0;
		frame_encode(&f, raw + 1);
		if (q && q->readers > 0 && !queue_full(q) && q->cbMaxMessage >= (int32_t)sizeof raw)
			queue_put(q, raw, sizeof raw, 0);
	}
}

static void fw_message(uint8_t board, const Frame *req, const uint8_t *m, int length)
{
	FwBoard *b = &s_fw[board];
	uint32_t stored = 0;
	const uint8_t *data = m + 4;
	int dataLength = length - 8;
	uint8_t answer[6] = { m[2], m[3] };
	int answerLength = 2;
	if (fw_crc32(m, length - 4) != (uint32_t)(m[length - 4] | m[length - 3] << 8 | m[length - 2] << 16 | (uint32_t)m[length - 1] << 24))
		return;
	if (m[2] == 0xF3)
	{
		switch (m[3])
		{
		case 0xE0:
			b->imageLength = 0;
			answer[1] = 0x7A;
			break;
		case 0xE1:
		case 0xE2:
			if (b->imageLength + (uint32_t)dataLength > b->imageCapacity)
			{
				uint32_t capacity = b->imageCapacity ? b->imageCapacity * 2 : 0x10000;
				while (capacity < b->imageLength + (uint32_t)dataLength)
					capacity *= 2;
				uint8_t *image = realloc(b->image, capacity);
				if (!image)
					return;
				b->image = image;
				b->imageCapacity = capacity;
			}
			memcpy(b->image + b->imageLength, data, dataLength);
			b->imageLength += (uint32_t)dataLength;
			answer[1] = m[3] == 0xE1 ? 0x7B : 0x7C;
			if (m[3] == 0xE2)
			{
				stored = b->imageLength;
				for (int i = 0; i < 4; i++)
					answer[2 + i] = (uint8_t)(stored >> (8 * i));
				answerLength = 6;
			}
			break;
		case 0xE3:
			answer[1] = 0x7D;
			break;
		case 0xE4:
			b->imageLength = 0;
			answer[1] = 0x80;
			break;
		default:
			return;
		}
	}
	else if (m[2] == 0xFE && b->imageLength >= 6)
	{
		memcpy(b->running, b->image, 6);
		b->hasRunning = 1;
		b->imageLength = 0;
	}
	else if (m[2] != 0xFA && m[2] != 0xFB && m[2] != 0xFE)
		return;
	fw_reply(board, req, answer, answerLength);
}

static void fw_frame(uint8_t board, const Frame *req)
{
	FwBoard *b = &s_fw[board];
	if (b->rxLength + req->size > (int)sizeof b->rx)
		b->rxLength = 0;
	memcpy(b->rx + b->rxLength, req->data, req->size);
	b->rxLength += req->size;
	if (b->rxLength < 2)
		return;
	int length = 2 + (b->rx[0] | b->rx[1] << 8);
	if (length < 8 || length > (int)sizeof b->rx)
	{
		b->rxLength = 0;
		return;
	}
	if (b->rxLength >= length)
	{
		b->rxLength = 0;
		fw_message(board, req, b->rx, length);
	}
}

/* Answers the firmware-update frames and, for a board running an uploaded image, its version;
 * returns 1 when the request was one of those. Firmware frames always carry data: a SET 0x20
 * without data is the barcode board's CAM_NEW_INIT (001 BarcodeModule.BarcodeNewInit), answered
 * by camera_decoder_answer. */
static int firmware_answer(const Frame *req)
{
	uint8_t destination = req->destination & 0x7F;
	if (req->command == 0x04 && req->dataID == FW_UPGRADE_ID && req->size > 0)
	{
		for (size_t i = 0; i < sizeof s_fwBoards; i++)
			if (destination == CAN_BROADCAST || destination == s_fwBoards[i])
				fw_frame(s_fwBoards[i], req);
		return 1;
	}
	if (req->command == 0x05 && req->dataID == FW_VERSION_ID && s_fw[req->destination].hasRunning)
	{
		Frame f = *req;
		f.command = 0x02;
		f.source = req->destination;
		f.destination = req->source;
		f.size = 6;
		memset(f.data, 0, sizeof f.data);
		memcpy(f.data, s_fw[req->destination].running, 6);
		board_send(&f);
		return 1;
	}
	return 0;
}

/* ------------------------------------------------------------------- board EEPROM ---- */

/* Each board keeps 4-byte EEPROM slots behind DataID 0xB5 (001 Eeprom_Write/Eeprom_Read): a SET
 * [index hi, index lo, 4 data bytes] stores the slot, a GET [index hi, index lo] answers its 4 bytes
 * as they were written (big-endian). The gantry board (0x04) leaves the factory with the values
 * 001 Eeprom.cs documents for its slots (taught deck positions, illegal zones, Z coefficient),
 * but for tip boxes 2 and 4 taught at the Z of boxes 1 and 3 (13200), where the layout's tip-box
 * rule (TipBox3's Z plus a height offset of 0) verifies them; every other slot reads 0 until
 * written. Called with s_lock held. */
#define EEPROM_ID 0xB5
#define EEPROM_SLOTS 1024
#define EEPROM_GANTRY 0x04
static uint8_t s_eeprom[256][EEPROM_SLOTS][4];
static int s_eepromFactoryLoaded;
static const struct { uint16_t slot; int32_t value; } s_gantryFactory[] = {
	{ 33, 1 }, { 51, 12800 }, { 52, 12700 }, { 53, 10250 }, { 54, 9500 }, { 55, 30650 }, { 56, 10950 },
	{ 57, 9800 }, { 58, 35000 }, { 59, 14490 }, { 60, 28200 }, { 61, 35000 }, { 62, 8850 }, { 63, 28765 },
	{ 64, 9710 }, { 65, 13200 }, { 66, 28765 }, { 67, 9710 }, { 68, 13200 }, { 69, 28765 }, { 70, 18815 },
	{ 71, 13200 }, { 72, 28765 }, { 73, 18815 }, { 74, 13200 }, { 75, 9000 }, { 76, 30350 }, { 77, 11000 },
	{ 78, 31500 }, { 79, 22450 }, { 80, 4500 }, { 81, 19100 }, { 82, 39980 }, { 83, 4300 }, { 84, 31500 },
	{ 85, 39900 }, { 86, 4300 }, { 87, 20600 }, { 88, 24000 }, { 89, 12690 }, { 90, 28200 }, { 91, 9710 },
	{ 92, 10450 }, { 93, 9190 }, { 94, 43140 }, { 105, 14800 }, { 106, 15050 }, { 107, 11200 }, { 108, 17200 },
	{ 109, 18000 }, { 110, 11900 }, { 111, 19550 }, { 112, 15500 }, { 113, 12500 }, { 114, 21950 },
	{ 115, 17500 }, { 116, 13990 }, { 117, 12350 }, { 118, 15500 }, { 119, 12500 }, { 120, 14750 },
	{ 121, 17500 }, { 122, 13990 }, { 123, 18575 }, { 124, 17900 }, { 125, 11100 }, { 126, 23400 },
	{ 127, 30470 }, { 128, 17990 }
};

static int eeprom_answer(const Frame *req)
{
	if (req->dataID != EEPROM_ID || (req->command != 0x04 && req->command != 0x05) || req->size < 2)
		return 0;
	if (!s_eepromFactoryLoaded)
	{
		for (size_t i = 0; i < sizeof s_gantryFactory / sizeof s_gantryFactory[0]; i++)
			be32_put(s_eeprom[EEPROM_GANTRY][s_gantryFactory[i].slot], s_gantryFactory[i].value);
		s_eepromFactoryLoaded = 1;
	}
	uint16_t slot = (uint16_t)((req->data[0] << 8) | req->data[1]);
	if (slot >= EEPROM_SLOTS)
		return 0;
	Frame rsp;
	frame_reply(req, &rsp);
	if (req->command == 0x04)
	{
		memcpy(s_eeprom[req->destination][slot], req->data + 2, 4);
		rsp.command = 0x03;
		rsp.size = 1;
	}
	else
	{
		rsp.command = 0x02;
		rsp.size = 4;
		memcpy(rsp.data, s_eeprom[req->destination][slot], 4);
	}
	board_send(&rsp);
	return 1;
}

/* ------------------------------------------------------------------ camera barcode ---- */

/* The camera/barcode board (0x03; 001 BarcodeModule.RetrieveBarcodeEx): CAM_SCAN_EX (0x27) SET
 * [station, 0, 0, 0] reads the barcode of the labware placed at that barcode station (001
 * BarcodeStationEnum number): the ack's data byte is its length, and a found barcode is a pending
 * task (non-zero first byte) whose completion (0x01) follows when the read is done; CAM_GET_EX
 * (0x28) GET [offset] answers 8 bytes of the last read from that offset, zero padded, in the
 * reversed order the module turns back. The labware on the deck is set when the program starts,
 * from CE_DECK_BARCODES="station=barcode[,station=barcode]" (e.g. "20=R123456": the reagent
 * plate); a station with no labware reads length 0. Called with s_lock held. */
#define CAMERA_BOARD 0x03
#define CAM_SCAN_EX_ID 0x27
#define CAM_GET_EX_ID 0x28
#define CAMERA_READ_MS 50
static char s_deckBarcode[64][33];
static int s_deckLoaded;
static char s_lastBarcode[33];

static void camera_send(const Frame *f)
{
	board_send(f);
}

/* The end of a read: the completion notification, after the ack. */
static void *camera_read_done(void *arg)
{
	Frame *f = (Frame *)arg;
	usleep(CAMERA_READ_MS * 1000);
	pthread_mutex_lock(&s_lock);
	camera_send(f);
	pthread_mutex_unlock(&s_lock);
	free(f);
	return NULL;
}

/* The labware on the deck, from CE_DECK_BARCODES, read once. */
static void deck_load(void)
{
	if (!s_deckLoaded)
	{
		const char *deck = getenv("CE_DECK_BARCODES");
		int station, used;
		char code[33];
		while (deck && sscanf(deck, "%d=%32[^,]%n", &station, code, &used) == 2)
		{
			if (station > 0 && station < 64)
				strcpy(s_deckBarcode[station], code);
			deck += used;
			deck += (*deck == ',');
		}
		s_deckLoaded = 1;
	}
}

static int camera_answer(const Frame *req)
{
	if (req->destination != CAMERA_BOARD || req->size < 1
		|| !((req->command == 0x04 && req->dataID == CAM_SCAN_EX_ID) || (req->command == 0x05 && req->dataID == CAM_GET_EX_ID)))
		return 0;
	deck_load();
	Frame rsp;
	frame_reply(req, &rsp);
	if (req->command == 0x04)
	{
		strcpy(s_lastBarcode, req->data[0] < 64 ? s_deckBarcode[req->data[0]] : "");
		rsp.command = 0x03;
		rsp.size = 1;
		rsp.data[0] = (uint8_t)strlen(s_lastBarcode);
		camera_send(&rsp);
		Frame *done = rsp.data[0] > 0 ? malloc(sizeof *done) : NULL;
		pthread_t thread;
		if (!done)
			return 1;
		*done = rsp;
		done->command = 0x01;
		done->dataID = 0x01;
		done->data[0] = 0;
		if (pthread_create(&thread, NULL, camera_read_done, done) == 0)
			pthread_detach(thread);
		else
			free(done);
		return 1;
	}
	rsp.command = 0x02;
	rsp.size = 8;
	for (int i = 0; i < 8 && req->data[0] + i < (int)strlen(s_lastBarcode); i++)
		rsp.data[7 - i] = (uint8_t)s_lastBarcode[req->data[0] + i];
	camera_send(&rsp);
	return 1;
}

/* ------------------------------------------------------------ thermal board sensors ---- */

/* The thermal boards' thermistors (PCR 0x02 and HSM heater 0x0D: DataID 0x27 thermistors 1-4, 0x28
 * thermistors 5-8 with hot top and heat sink; chiller 0x0A: 13 peltier, 14 heat sink; 001
 * ThermalCyclerModule.GetPeltierInfo/GetPeltierHotTopHeatSinkInfo, HeaterShakerMagnetModule.
 * HeaterGetPeltierInfo, ChillerModule.GetChillerPeltierInfo/GetChillerHeatSinkInfo): a sensor
 * reads the room the instrument stands in, 25.00 degC, a big-endian count of hundredths, until a
 * board model drives its block (thermal cycler ce_pcr.c, HSM heater ce_hsm.c, chiller ce_chiller.c).
 * Called with s_lock held. */
#define ROOM_TEMPERATURE_CENTI 2500

static void thermistor_read(const Frame *req, Frame *rsp)
{
	uint8_t board = req->destination;
	if (!(((board == 0x02 || board == 0x0D) && (req->dataID == 0x27 || req->dataID == 0x28))
		|| (board == 0x0A && (req->dataID == 13 || req->dataID == 14))))
		return;
	rsp->size = 8;
	for (int i = 0; i < 8; i += 2)
	{
		rsp->data[i] = (uint8_t)(ROOM_TEMPERATURE_CENTI >> 8);
		rsp->data[i + 1] = (uint8_t)(ROOM_TEMPERATURE_CENTI & 0xFF);
	}
}

/* ------------------------------------------------------------------ camera decoder ---- */

/* The camera's barcode decoder (board 0x03; 001 BarcodeModule.BarcodeNewInit, BarcodeGetDecoderVersion):
 * CAM_NEW_INIT (SET 0x20 without data) restarts the decoder, which then holds its version text as
 * its response; CAM_GET_RESPONSE (GET 0x26 without data) answers the response's length (one byte);
 * CAM_GET_EX reads the text as it reads a barcode (camera_answer). The decoder version is the
 * simulated camera's own, like a board's firmware version. Called with s_lock held. */
#define CAM_NEW_INIT_ID 0x20
#define CAM_GET_RESPONSE_ID 0x26
#define CAMERA_DECODER_VERSION "1.0"

static int camera_decoder_answer(const Frame *req)
{
	if (req->destination != CAMERA_BOARD || req->size != 0
		|| !((req->command == 0x04 && req->dataID == CAM_NEW_INIT_ID) || (req->command == 0x05 && req->dataID == CAM_GET_RESPONSE_ID)))
		return 0;
	Frame rsp;
	frame_reply(req, &rsp);
	rsp.size = 1;
	if (req->command == 0x04)
	{
		strcpy(s_lastBarcode, CAMERA_DECODER_VERSION);
		rsp.command = 0x03;
	}
	else
	{
		rsp.command = 0x02;
		rsp.data[0] = (uint8_t)strlen(s_lastBarcode);
	}
	camera_send(&rsp);
	return 1;
}

/* ------------------------------------------------------------------- board models ---- */

#include "ce_pcr.c"
#include "ce_hsm.c"
#include "ce_chiller.c"
#include "ce_teach.c"
