/*
 * Stand-in for the logging functions of rcppnet.dll, the native library's C interface.
 * It keeps the settings it is given and writes no log: the native logging is not rebuilt.
 */
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static char *loggingDirectory;
static char *loggingFilter;
static int loggingRetentionDays;

static void keep(char **slot, const char *value)
{
	free(*slot);
	*slot = strdup(value);
}

int rcpSystemSetLoggingDirectory(const char *path)
{
	struct stat st;
	if (path == NULL || stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
		return -1;
	keep(&loggingDirectory, path);
	return 0;
}

int rcpSystemSetLoggingRetentionTime(int days)
{
	if (days < 0)
		return -1;
	loggingRetentionDays = days;
	return 0;
}

int rcpSystemSetLoggingFilter(const char *filter)
{
	keep(&loggingFilter, filter == NULL ? "" : filter);
	return 0;
}

void rcpSystemTerminate(void)
{
	free(loggingDirectory);
	free(loggingFilter);
	loggingDirectory = loggingFilter = NULL;
	loggingRetentionDays = 0;
}
