/* Stand-in for the scanCONTROL 2750 native driver DLL and the scanner it talks to.
 * Only the 18 entry points that src/Sensors/Scanners/MicroEpsilonSC2750/scanCONTROL.cs calls.
 * A handle is an index into a small device table (0 = no device). Features are a register file:
 * SetFeature stores the word, GetFeature returns it. The scanner measures the scene file named by
 * SCANCONTROL_PROFILE (one "x z" pair in mm a line), read again for every profile; points past the
 * file's end, or all points without the variable, read as no reflection (x = z = 0).
 * Profile encoding of this stand-in: per point a little-endian int16 X and uint16 Z in 1/100 mm,
 * then 16 bytes: uint32 profile counter and zeros. Every connect, disconnect, transfer start/stop
 * and laser power change is written as one line to standard error. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <stdarg.h>

#define MAX_DEVICES 16
#define MAX_REGISTERS 32
#define CONVERT_X 0x00000800
#define CONVERT_Z 0x00001000
#define FEATURE_LASERPOWER 0xF0F00824u
#define TYPE_27XX_100 1001

typedef struct {
	int used, type, connected, transferring;
	uint32_t address, resolution, profiles;
	int nreg;
	uint32_t reg[MAX_REGISTERS][2];
} Device;

static Device devices[MAX_DEVICES];

static Device *dev(uint32_t h)
{
	return (h >= 1 && h <= MAX_DEVICES && devices[h - 1].used) ? &devices[h - 1] : NULL;
}

static Device *connected(uint32_t h)
{
	Device *d = dev(h);
	return d && d->connected ? d : NULL;
}

static uint32_t *reg(Device *d, uint32_t function)
{
	int i;
	for (i = 0; i < d->nreg; i++)
		if (d->reg[i][0] == function)
			return &d->reg[i][1];
	if (d->nreg == MAX_REGISTERS)
		return NULL;
	d->reg[d->nreg][0] = function;
	d->reg[d->nreg][1] = 0;
	return &d->reg[d->nreg++][1];
}

static void say(uint32_t h, const char *format, ...)
{
	va_list args;
	va_start(args, format);
	fprintf(stderr, "scanCONTROL stand-in: handle %u ", h);
	vfprintf(stderr, format, args);
	fputc('\n', stderr);
	va_end(args);
}

uint32_t s_CreateLLTDevice(int interfaceType)
{
	int i;
	for (i = 0; i < MAX_DEVICES; i++)
		if (!devices[i].used) {
			memset(&devices[i], 0, sizeof(Device));
			devices[i].used = 1;
			devices[i].type = interfaceType;
			devices[i].resolution = 640;
			return i + 1;
		}
	return 0;
}

int s_DelDevice(uint32_t h)
{
	Device *d = dev(h);
	if (!d)
		return -1;
	d->used = 0;
	return 1;
}

int s_SetDeviceInterface(uint32_t h, uint32_t nInterface, int nAdditional)
{
	Device *d = dev(h);
	if (!d)
		return -1;
	d->address = nInterface;
	return 1;
}

int s_Connect(uint32_t h)
{
	Device *d = dev(h);
	if (!d)
		return -1;
	d->connected = 1;
	say(h, "connected to %u.%u.%u.%u", d->address >> 24, (d->address >> 16) & 0xFF, (d->address >> 8) & 0xFF, d->address & 0xFF);
	return 1;
}

int s_Disconnect(uint32_t h)
{
	Device *d = connected(h);
	if (!d)
		return -1;
	d->connected = d->transferring = 0;
	say(h, "disconnected");
	return 1;
}

int s_IsTransferingProfiles(uint32_t h)
{
	Device *d = dev(h);
	return d ? d->transferring : 0;
}

/* The addresses this process's connected devices of the same interface type were told. */
int s_GetDeviceInterfaces(uint32_t h, uint32_t *pInterfaces, int nSize)
{
	int i, n = 0;
	Device *d = dev(h);
	if (!d)
		return -1;
	for (i = 0; i < MAX_DEVICES && n < nSize; i++)
		if (devices[i].used && devices[i].connected && devices[i].type == d->type)
			pInterfaces[n++] = devices[i].address;
	return n;
}

int s_GetInterfaceType(uint32_t h)
{
	Device *d = dev(h);
	return d ? d->type : 0;
}

int s_GetDeviceName(uint32_t h, char *pDevName, int nDevNameSize, char *pVendName, int nVenNameSize)
{
	if (!connected(h))
		return -1;
	if (pDevName)
		snprintf(pDevName, nDevNameSize, "scanCONTROL 2750-100 stand-in");
	if (pVendName)
		snprintf(pVendName, nVenNameSize, "stand-in");
	return 1;
}

int s_GetLLTType(uint32_t h, int *pScannerType)
{
	if (!connected(h))
		return -1;
	*pScannerType = TYPE_27XX_100;
	return 1;
}

int s_GetLLTVersions(uint32_t h, uint32_t *pDSP, uint32_t *pFPGA1, uint32_t *pFPGA2)
{
	if (!connected(h))
		return -1;
	*pDSP = *pFPGA1 = *pFPGA2 = 1;
	return 1;
}

int s_GetResolution(uint32_t h, uint32_t *pValue)
{
	Device *d = dev(h);
	if (!d)
		return -1;
	*pValue = d->resolution;
	return 1;
}

int s_SetResolution(uint32_t h, uint32_t value)
{
	Device *d = dev(h);
	if (!d)
		return -1;
	d->resolution = value;
	return 1;
}

int s_GetFeature(uint32_t h, uint32_t function, uint32_t *pValue)
{
	Device *d = connected(h);
	uint32_t *r = d ? reg(d, function) : NULL;
	if (!r)
		return -1;
	*pValue = *r;
	return 1;
}

int s_SetFeature(uint32_t h, uint32_t function, uint32_t value)
{
	Device *d = connected(h);
	uint32_t *r = d ? reg(d, function) : NULL;
	if (!r)
		return -1;
	if (function == FEATURE_LASERPOWER && *r != value)
		say(h, "laser power %u", value);
	*r = value;
	return 1;
}

int s_TransferProfiles(uint32_t h, int transferProfileType, int nEnable)
{
	Device *d = connected(h);
	if (!d)
		return -1;
	d->transferring = nEnable != 0;
	say(h, d->transferring ? "transfer started" : "transfer stopped");
	return 1;
}

int s_GetActualProfile(uint32_t h, uint8_t *pBuffer, uint32_t nBuffersize, int profileConfig, uint32_t *pLostProfiles)
{
	Device *d = connected(h);
	const char *name = getenv("SCANCONTROL_PROFILE");
	FILE *f;
	uint32_t i;
	double x, z;
	if (!d || !d->transferring || nBuffersize != d->resolution * 4 + 16)
		return -1;
	f = name ? fopen(name, "r") : NULL;
	memset(pBuffer, 0, nBuffersize);
	for (i = 0; i < d->resolution && f && fscanf(f, "%lf %lf", &x, &z) == 2; i++) {
		int16_t px = (int16_t)(x * 100 + (x < 0 ? -0.5 : 0.5));
		uint16_t pz = (uint16_t)(z * 100 + 0.5);
		memcpy(pBuffer + i * 4, &px, 2);
		memcpy(pBuffer + i * 4 + 2, &pz, 2);
	}
	if (f)
		fclose(f);
	d->profiles++;
	memcpy(pBuffer + d->resolution * 4, &d->profiles, 4);
	*pLostProfiles = 0;
	return (int)nBuffersize;
}

int s_ConvertProfile2Values(uint32_t h, const uint8_t *pProfile, uint32_t nResolution, int profileConfig,
	int scannerType, uint32_t nReflection, int nConvertToMM, uint16_t *pWidth, uint16_t *pMaximum,
	uint16_t *pThreshold, double *pX, double *pZ, uint32_t *pM0, uint32_t *pM1)
{
	uint32_t i;
	int flags = 0;
	for (i = 0; i < nResolution; i++) {
		int16_t px;
		uint16_t pz;
		memcpy(&px, pProfile + i * 4, 2);
		memcpy(&pz, pProfile + i * 4 + 2, 2);
		if (pX)
			pX[i] = px / 100.0;
		if (pZ)
			pZ[i] = pz / 100.0;
	}
	if (pX)
		flags |= CONVERT_X;
	if (pZ)
		flags |= CONVERT_Z;
	return flags;
}
