/* Stand-in for the Windows DLLs whose functions Program calls: msvcrt's strncpy_s, kernel32's
   Sleep and GetTickCount, and gdi32's SetROP2. Program.dll.config maps each import here. */
#include <errno.h>
#include <string.h>
#include <time.h>

/* The sizes are unsigned int, as Program declares them; a count of (unsigned int)-1 asks to
   truncate: copy what fits and terminate. Returns 0, or STRUNCATE (80) when truncated, or
   EINVAL (22) or ERANGE (34) with an empty destination. */
int strncpy_s(char *destination, unsigned int destinationSize, const char *source, unsigned int count)
{
	unsigned int length = 0;
	int result = 0;
	if (destination == NULL || destinationSize == 0)
		return 22;
	if (source == NULL) {
		destination[0] = 0;
		return 22;
	}
	while (length < count && source[length] != 0)
		length++;
	if (length >= destinationSize) {
		if (count != (unsigned int)-1) {
			destination[0] = 0;
			return 34;
		}
		length = destinationSize - 1;
		result = 80;
	}
	memcpy(destination, source, length);
	destination[length] = 0;
	return result;
}

void Sleep(unsigned int milliseconds)
{
	struct timespec delay = { milliseconds / 1000, (long)(milliseconds % 1000) * 1000000L };
	/* The runtime's signals cut a sleep short; sleep on for what is left. */
	while (nanosleep(&delay, &delay) == -1 && errno == EINTR)
		;
}

unsigned int GetTickCount(void)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (unsigned int)(now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

/* A stand-in device context is an int that holds its current mix mode. */
int SetROP2(int *deviceContext, int mode)
{
	int previous = *deviceContext;
	*deviceContext = mode;
	return previous;
}
