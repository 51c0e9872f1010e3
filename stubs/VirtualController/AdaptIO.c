/*
 * Stand-in for the controller's native AdaptIO.dll (see README.md). It exports the functions
 * that src/AdaptIO.cs declares and forwards each to the virtual controller, which hands it a
 * table of function pointers when it starts (AdaptIO_SetHost) and takes it back when it stops.
 * With no controller, Connect fails and GetLastErrorInfoGeneral says why.
 */
#include <stdint.h>
#include <stdlib.h>

/* No controller runs at the URL */
#define E_NO_CONTROLLER ((int32_t)0xC004FFFE)

typedef uint16_t utf16;

typedef struct
{
	int32_t (*Connect)(const utf16 *url, uint32_t clientID, int32_t *client);
	void (*Disconnect)(int32_t client);
	int32_t (*GetLastErrorInfo)(int32_t client, utf16 **text);
	int32_t (*GetLastErrorInfoGeneral)(utf16 **text);
	void (*FreeString)(utf16 *text);
	int32_t (*SearchBuses)(int32_t client, int32_t method, const utf16 *name, const utf16 *type,
		int32_t stopped, int32_t invert, void **data, uint32_t *count, int32_t *size);
	int32_t (*SearchUnits)(int32_t client, int32_t method, const utf16 *name, const utf16 *type,
		const utf16 *bus, int32_t disabled, int32_t invert, void **data, uint32_t *count, int32_t *size);
	int32_t (*SearchSignals)(int32_t client, const void *properties, const utf16 *name, const utf16 *unit,
		const utf16 *bus, const utf16 *category, int32_t includeData, void **data, uint32_t *count, int32_t *size);
	int32_t (*SearchSignals2)(int32_t client, const void *properties1, const utf16 *name1, const utf16 *unit1,
		const utf16 *bus1, const utf16 *category1, const void *properties2, const utf16 *name2,
		const utf16 *unit2, const utf16 *bus2, const utf16 *category2, int32_t includeData,
		void **data, uint32_t *count, int32_t *size);
	void (*FreeBuses)(void *data, uint32_t count);
	void (*FreeUnits)(void *data, uint32_t count);
	void (*FreeSignals)(void *data, uint32_t count);
} Host;

static Host host;
static volatile int hosted = 0;

void AdaptIO_SetHost(const Host *table)
{
	hosted = 0;
	if (table != NULL)
	{
		host = *table;
		hosted = 1;
	}
}

int32_t Connect(const utf16 *url, uint32_t clientID, int32_t *client)
{
	if (!hosted)
		return E_NO_CONTROLLER;
	return host.Connect(url, clientID, client);
}

void Disconnect(int32_t client)
{
	if (hosted)
		host.Disconnect(client);
}

int32_t GetLastErrorInfoGeneral(utf16 **text)
{
	static const char none[] = "No virtual controller is running";
	size_t i;

	if (hosted)
		return host.GetLastErrorInfoGeneral(text);
	*text = malloc(sizeof none * sizeof(utf16));
	if (*text == NULL)
		return E_NO_CONTROLLER;
	for (i = 0; i < sizeof none; i++)
		(*text)[i] = (utf16)none[i];
	return 0;
}

int32_t GetLastErrorInfo(int32_t client, utf16 **text)
{
	if (!hosted)
		return GetLastErrorInfoGeneral(text);
	return host.GetLastErrorInfo(client, text);
}

void FreeString(utf16 *text)
{
	if (hosted)
		host.FreeString(text);
	else
		free(text);
}

/*
 * Searches: the controller filters its objects and hands back a block of count records,
 * size bytes apart, laid out as the private structs of AdaptIO.cs.
 */
int32_t SearchBuses(int32_t client, int32_t method, const utf16 *name, const utf16 *type,
	int32_t stopped, int32_t invert, void **data, uint32_t *count, int32_t *size)
{
	if (!hosted)
		return E_NO_CONTROLLER;
	return host.SearchBuses(client, method, name, type, stopped, invert, data, count, size);
}

int32_t SearchUnits(int32_t client, int32_t method, const utf16 *name, const utf16 *type,
	const utf16 *bus, int32_t disabled, int32_t invert, void **data, uint32_t *count, int32_t *size)
{
	if (!hosted)
		return E_NO_CONTROLLER;
	return host.SearchUnits(client, method, name, type, bus, disabled, invert, data, count, size);
}

int32_t SearchSignals(int32_t client, const void *properties, const utf16 *name, const utf16 *unit,
	const utf16 *bus, const utf16 *category, int32_t includeData, void **data, uint32_t *count, int32_t *size)
{
	if (!hosted)
		return E_NO_CONTROLLER;
	return host.SearchSignals(client, properties, name, unit, bus, category, includeData, data, count, size);
}

int32_t SearchSignals2(int32_t client, const void *properties1, const utf16 *name1, const utf16 *unit1,
	const utf16 *bus1, const utf16 *category1, const void *properties2, const utf16 *name2,
	const utf16 *unit2, const utf16 *bus2, const utf16 *category2, int32_t includeData,
	void **data, uint32_t *count, int32_t *size)
{
	if (!hosted)
		return E_NO_CONTROLLER;
	return host.SearchSignals2(client, properties1, name1, unit1, bus1, category1, properties2,
		name2, unit2, bus2, category2, includeData, data, count, size);
}

void FreeBuses(void *data, uint32_t count)
{
	if (hosted)
		host.FreeBuses(data, count);
}

void FreeUnits(void *data, uint32_t count)
{
	if (hosted)
		host.FreeUnits(data, count);
}

void FreeSignals(void *data, uint32_t count)
{
	if (hosted)
		host.FreeSignals(data, count);
}
