/*
 * kernel32.c: a stand-in for the Windows kernel32 timer functions on Linux.
 *
 * StopWatch (src/source/external/raldara_library/utilities/diagnostic/stopwatch.cs)
 * calls QueryPerformanceCounter / QueryPerformanceFrequency from kernel32.dll, and every
 * comm object reaches it (CommInterface -> CommTimer -> TimerList -> StopWatch). Under Mono
 * the program's config file maps kernel32.dll to the libkernel32.so built from this file
 * (src/LogRetrieval.csproj, target BuildKernel32Stub; src/App.config, dllmap).
 * The counter is the monotonic clock in nanoseconds.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *ticks)
{
	struct timespec now;

	if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
		return 0;
	*ticks = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(int64_t *count)
{
	*count = 1000000000;
	return 1;
}
