/* Stand-in for the MSR reader's native driver, not the real driver: the
   "port" is a text file and each line of it is one swipe (raw track text
   with its sentinels). Lines appended while a program runs are read too. */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#define MSR_SUCCESS 0
#define MSR_ERR_SIZE 0x20000006
#define MSR_ERR_TIMEOUT 0x20000009
#define MSR_ERR_OPENFAILURE 0x20000017

typedef struct
{
	FILE *file;
	long position; /* where the next swipe starts */
} Port;

int MSR_Open(const char *portName, Port **handle)
{
	FILE *file = fopen(portName, "r");
	if (file == NULL)
		return MSR_ERR_OPENFAILURE;

	*handle = malloc(sizeof(Port));
	(*handle)->file = file;
	(*handle)->position = 0;
	return MSR_SUCCESS;
}

/* the next whole line, waiting up to timeout milliseconds for one */
int MSR_Read(Port *handle, char *buffer, int size, int timeout, int *length)
{
	struct timespec pause = { 0, 10000000 };
	for (int waited = 0; ; waited += 10)
	{
		int c, n = 0;
		fseek(handle->file, handle->position, SEEK_SET);
		while ((c = getc(handle->file)) != EOF && c != '\n')
			if (n < size)
				buffer[n++] = (char)c;
			else
				n = size + 1;

		if (c == '\n')
		{
			handle->position = ftell(handle->file);
			if (n > size)
				return MSR_ERR_SIZE;
			*length = n;
			return MSR_SUCCESS;
		}
		if (waited >= timeout)
			return MSR_ERR_TIMEOUT;
		nanosleep(&pause, NULL);
	}
}

int MSR_Close(Port *handle)
{
	fclose(handle->file);
	free(handle);
	return MSR_SUCCESS;
}
