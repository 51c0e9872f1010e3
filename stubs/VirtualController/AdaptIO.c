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
