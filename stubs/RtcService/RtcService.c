/* Stand-in for the native board library RtcService (the scan controller board driver behind RtcServiceLib's
 * RtcServicePINVOKE). It emulates one RTC6 board on PCI: discovery finds it, an IRTC reaches it, and each command given
 * to it is appended as one line, its name and values, to the log file named by RtcService.enableLogging(path).
 * Only the entry points the program calls have a body; an error is raised through the callback RtcServicePINVOKE
 * registers, which parks the matching exception in SWIGPendingException.
 * Build: gcc -shared -fPIC -o libRtcService.so RtcService.c (RtcServiceLib.csproj does this). */
#include <arpa/inet.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* Values of RtcType, ConnectionType and ListNumber (RtcServiceEnums.cs). */
enum { RTC4, RTC5, RTC6, RTC4_ETH, RTC_TYPES };
enum { PCI, IP_ADDRESS };
enum { LIST_1 = 1, LIST_2 = 2 };
/* The exception codes of RtcServicePINVOKE.SWIGExceptionHelper. */
enum { DUMMY_HARDWARE_OPERATION, DUMMY_OPERATION, INIT_FAILED, INVALID_INPUT, NOT_COMPATIBLE, RTC_CONNECTION, RTC_DLL_CALL };

#define LIST_MEMORY (1u << 20)          /* list entries of the emulated board */
#define CALIBRATION_FACTOR 10000.0      /* bits per mm of its correction table */
#define RESET_EDGE_LEVEL -1.0           /* the edge level that resets the delay mode */

typedef struct { int type, connection; unsigned serial_number, ip_address; } BoardInfo;
typedef struct { unsigned size; BoardInfo items[]; } BoardInfoVector;
typedef struct { int type; char *base_path; } RtcPackageManager;
typedef struct { int type; } BoardProvider;
typedef struct { const BoardInfo *board; } IRTC;

static const BoardInfo emulator = { RTC6, PCI, 1, 0 };
static unsigned list_size[2] = { LIST_MEMORY / 2, LIST_MEMORY / 2 };
static BoardProvider providers[RTC_TYPES] = { { RTC4 }, { RTC5 }, { RTC6 }, { RTC4_ETH } };
static char *log_path;
/* Extension 1's outputs are wired back to its inputs (a loop-back plug), so readIOPort reads what was last written. */
static unsigned ext1_out;
/* StartStopInfo flags: INTERNAL_LIST_EXECUTION_STARTED, INTERNAL_LIST_STOP_HAPPENED. The emulated board has no external
 * start input, so an external start is never reported. */
enum { INTERNAL_LIST_EXECUTION_STARTED = 1, INTERNAL_LIST_STOP_HAPPENED = 4 };
static int start_stop_info;

static void (*raise_callback)(int code, const char *message);

void SWIGRegisterExceptionCallback_RtcService(void (*callback)(int, const char *)) { raise_callback = callback; }

static void raise_error(int code, const char *format, ...)
{
  char message[256];
  va_list args;
  va_start(args, format);
  vsnprintf(message, sizeof message, format, args);
  va_end(args);
  raise_callback(code, message);
}

/* Logging */

void enableLogging(const char *path) { free(log_path); log_path = path ? strdup(path) : NULL; }
void disableLogging(void) { free(log_path); log_path = NULL; }
int isLogging(void) { return log_path != NULL; }
/* A returned string is freed by the marshaller. */
char *getLogPath(void) { return strdup(log_path ? log_path : ""); }

static void log_command(const char *name, int count, const double *values)
{
  FILE *log = log_path ? fopen(log_path, "a") : NULL;
  if (!log) return;
  fputs(name, log);
  for (int i = 0; i < count; i++) fprintf(log, " %.15g", values[i]);
  fputc('\n', log);
  fclose(log);
}

/* Checks the device, then logs the command with its values. */
#define COMMAND(self, name, ...) do { \
    double values_[] = { __VA_ARGS__ }; \
    if (!self) { raise_error(RTC_DLL_CALL, "%s: no device access", name); return; } \
    log_command(name, sizeof values_ / sizeof *values_, values_); \
  } while (0)

/* Package manager, board provider, discovery */

RtcPackageManager *createRtcPackageManager(int type, const char *base_path)
{
  struct stat st;
  if (type < 0 || type >= RTC_TYPES) { raise_error(INVALID_INPUT, "Unknown RTC type %d", type); return NULL; }
  if (!base_path || stat(base_path, &st) != 0 || !S_ISDIR(st.st_mode)) {
    raise_error(INIT_FAILED, "Package base path '%s' is not a directory", base_path ? base_path : "");
    return NULL;
  }
  RtcPackageManager *manager = malloc(sizeof *manager);
  manager->type = type;
  manager->base_path = strdup(base_path);
  return manager;
}

void delete_RtcPackageManager(RtcPackageManager *manager)
{
  free(manager->base_path);
  free(manager);
}

/* One provider per board type, kept by the library: the wrapper does not own it. */
BoardProvider *createBoardProvider(RtcPackageManager *manager)
{
  if (!manager) { raise_error(INVALID_INPUT, "No package manager"); return NULL; }
  return &providers[manager->type];
}

static int parse_ip(const char *text, unsigned *ip)
{
  struct in_addr addr;
  if (!text || inet_pton(AF_INET, text, &addr) != 1) { raise_error(INVALID_INPUT, "Invalid IP address '%s'", text ? text : ""); return 0; }
  *ip = addr.s_addr;
  return 1;
}

/* The emulated board sits on PCI, so a search of the network finds no further board. */
void BoardProvider_ethBroadcastSearch__SWIG_1(BoardProvider *self, const char *ip, const char *mask)
{
  unsigned value;
  if (parse_ip(ip, &value)) parse_ip(mask, &value);
}

BoardInfoVector *BoardProvider_getAllControllerBoardInfos(BoardProvider *self)
{
  BoardInfoVector *vector = malloc(sizeof *vector + sizeof(BoardInfo));
  vector->size = self->type == emulator.type;
  vector->items[0] = emulator;
  return vector;
}

unsigned BoardInfoVector_size(BoardInfoVector *self) { return self->size; }

BoardInfo *BoardInfoVector_getitemcopy(BoardInfoVector *self, int index)
{
  if (index < 0 || (unsigned)index >= self->size) { raise_error(INVALID_INPUT, "Index %d out of range", index); return NULL; }
  BoardInfo *info = malloc(sizeof *info);
  *info = self->items[index];
  return info;
}

void delete_BoardInfoVector(BoardInfoVector *self) { free(self); }
int BoardInfo_Type_get(BoardInfo *self) { return self->type; }
int BoardInfo_Connection_get(BoardInfo *self) { return self->connection; }
unsigned BoardInfo_SerialNumber_get(BoardInfo *self) { return self->serial_number; }
unsigned BoardInfo_IpAddress_get(BoardInfo *self) { return self->ip_address; }
void delete_BoardInfo(BoardInfo *self) { free(self); }

/* The uint holds the address bytes in network order, as System.Net.IPAddress(long) reads them. */
unsigned BoardProvider_convertStringToIpAddress(const char *text)
{
  unsigned ip = 0;
  parse_ip(text, &ip);
  return ip;
}

/* Device access: a new IRTC on the board, or NULL when the provider has no such board. */

static IRTC *access_board(BoardProvider *self, int found)
{
  if (!found || self->type != emulator.type) return NULL;
  IRTC *rtc = malloc(sizeof *rtc);
  rtc->board = &emulator;
  return rtc;
}

IRTC *BoardProvider_getDevAccessOfFirst(BoardProvider *self) { return access_board(self, 1); }
IRTC *BoardProvider_getDevAccessBySerialNumber(BoardProvider *self, unsigned serial_number) { return access_board(self, serial_number == emulator.serial_number); }
/* The emulated board also answers at the loopback address, as a board on the network answers at its own. */
IRTC *BoardProvider_getDevAccessByIpAddress(BoardProvider *self, unsigned ip) { return access_board(self, ip == htonl(INADDR_LOOPBACK) || (emulator.connection == IP_ADDRESS && ip == emulator.ip_address)); }
void delete_IRTC(IRTC *self) { free(self); }

/* IRTC */

double IRTC_ResetEdgeLevel_get(void) { return RESET_EDGE_LEVEL; }

double IRTC_getCalibrationFactor20Bit(IRTC *self)
{
  if (!self) { raise_error(RTC_DLL_CALL, "getCalibrationFactor20Bit: no device access"); return 0; }
  return CALIBRATION_FACTOR;
}

void IRTC_configList(IRTC *self, unsigned mem1, unsigned mem2)
{
  if ((unsigned long)mem1 + mem2 > LIST_MEMORY) { raise_error(INVALID_INPUT, "configList: %u + %u exceeds the list memory of %u", mem1, mem2, LIST_MEMORY); return; }
  COMMAND(self, "configList", mem1, mem2);
  list_size[0] = mem1;
  list_size[1] = mem2;
}

void IRTC_setStartList(IRTC *self, int list)
{
  if ((list != LIST_1 && list != LIST_2) || list_size[list - 1] == 0) { raise_error(INVALID_INPUT, "setStartList: list %d has no memory", list); return; }
  COMMAND(self, "setStartList", list);
}

void IRTC_setInputPointer(IRTC *self, unsigned pos)
{
  if (pos >= list_size[0] + list_size[1]) { raise_error(INVALID_INPUT, "setInputPointer: %u is beyond the list memory of %u", pos, list_size[0] + list_size[1]); return; }
  COMMAND(self, "setInputPointer", pos);
}

void IRTC_loadSub(IRTC *self, unsigned index) { COMMAND(self, "loadSub", index); }
void IRTC_executeAtPointer(IRTC *self, unsigned pos) { COMMAND(self, "executeAtPointer", pos); start_stop_info = INTERNAL_LIST_EXECUTION_STARTED; }
void IRTC_stopExecution(IRTC *self) { COMMAND(self, "stopExecution"); start_stop_info |= INTERNAL_LIST_STOP_HAPPENED; }

int IRTC_getStartstopInfo(IRTC *self)
{
  if (!self) { raise_error(RTC_DLL_CALL, "getStartstopInfo: no device access"); return 0; }
  return start_stop_info;
}

unsigned IRTC_getSerialNumber(IRTC *self)
{
  if (!self) { raise_error(RTC_DLL_CALL, "getSerialNumber: no device access"); return 0; }
  return self->board->serial_number;
}

/* The head's field transformation: head number, matrix (M11, M12, M21, M22) or offset (mm), then the apply mode. */
void IRTC_setMatrix(IRTC *self, int head, double m11, double m12, double m21, double m22, int mode) { COMMAND(self, "setMatrix", head, m11, m12, m21, m22, mode); }
void IRTC_setOffset(IRTC *self, int head, double x, double y, int mode) { COMMAND(self, "setOffset", head, x, y, mode); }

/* The emulated board executes a list at once, so it is idle whenever asked. */
void IRTC_waitForRTCIdle(IRTC *self)
{
  if (!self) raise_error(RTC_DLL_CALL, "waitForRTCIdle: no device access");
}
void IRTC_setLaserControl(IRTC *self, int ctrl) { COMMAND(self, "setLaserControl", ctrl); }
void IRTC_enableLaser(IRTC *self) { COMMAND(self, "enableLaser"); }
void IRTC_disableLaser(IRTC *self) { COMMAND(self, "disableLaser"); }
/* The board takes the correction table from the file; the table number and dimension are logged. */
void IRTC_loadCorrectionFile(IRTC *self, const char *file, unsigned no, unsigned dim)
{
  struct stat st;
  if (self && stat(file, &st) != 0) { raise_error(INVALID_INPUT, "Correction file %s not found", file); return; }
  COMMAND(self, "loadCorrectionFile", no, dim);
}

void IRTC_setLaserPinOut__SWIG_1(IRTC *self, unsigned pins) { COMMAND(self, "setLaserPinOut", pins); }
void IRTC_writeIOPortMask(IRTC *self, unsigned value, unsigned mask)
{
  COMMAND(self, "writeIOPortMask", value, mask);
  ext1_out = ((ext1_out & ~mask) | (value & mask)) & 0xFFFF;
}

unsigned IRTC_readIOPort(IRTC *self)
{
  if (!self) { raise_error(RTC_DLL_CALL, "readIOPort: no device access"); return 0; }
  return ext1_out;
}

void IRTC_write8bitPort(IRTC *self, unsigned value) { COMMAND(self, "write8bitPort", value); }
void IRTC_listSetLaserPulses(IRTC *self, double half_period, double pulse_length) { COMMAND(self, "listSetLaserPulses", half_period, pulse_length); }
void IRTC_listSetLaserDelays(IRTC *self, double on_delay, double off_delay) { COMMAND(self, "listSetLaserDelays", on_delay, off_delay); }
void IRTC_listSetScannerDelays(IRTC *self, double jump, double mark, double polygon) { COMMAND(self, "listSetScannerDelays", jump, mark, polygon); }
void IRTC_listSetJumpSpeed(IRTC *self, double speed) { COMMAND(self, "listSetJumpSpeed", speed); }
void IRTC_listSetMarkSpeed(IRTC *self, double speed) { COMMAND(self, "listSetMarkSpeed", speed); }
void IRTC_listJumpAbs3d(IRTC *self, double x, double y, double z) { COMMAND(self, "listJumpAbs3d", x, y, z); }
void IRTC_listMarkAbs3d(IRTC *self, double x, double y, double z) { COMMAND(self, "listMarkAbs3d", x, y, z); }
void IRTC_listMarkEllipseAbs(IRTC *self, double x, double y, double alpha) { COMMAND(self, "listMarkEllipseAbs", x, y, alpha); }
void IRTC_listSetEllipse(IRTC *self, double a, double b, double phi0, double phi) { COMMAND(self, "listSetEllipse", a, b, phi0, phi); }
void IRTC_listArcAbs(IRTC *self, double x, double y, double angle) { COMMAND(self, "listArcAbs", x, y, angle); }
void IRTC_listSetSkyWritingLimit(IRTC *self, double limit) { COMMAND(self, "listSetSkyWritingLimit", limit); }
void IRTC_listSetSkyWritingMode(IRTC *self, int mode) { COMMAND(self, "listSetSkyWritingMode", mode); }
void IRTC_listSetSkyWritingPara(IRTC *self, double timelag, double laser_on_shift, double nprev, double npost) { COMMAND(self, "listSetSkyWritingPara", timelag, laser_on_shift, nprev, npost); }
void IRTC_listMgmtReturn(IRTC *self) { COMMAND(self, "listMgmtReturn"); }
void IRTC_listMgmtSetEndOfList(IRTC *self) { COMMAND(self, "listMgmtSetEndOfList"); }
void IRTC_listMgmtSubCall(IRTC *self, unsigned index) { COMMAND(self, "listMgmtSubCall", index); }
void IRTC_listWriteDA1(IRTC *self, double value) { COMMAND(self, "listWriteDA1", value); }
void IRTC_listSetDefocus(IRTC *self, double shift) { COMMAND(self, "listSetDefocus", shift); }
