/*
 * Stand-in for Windows' advapi32.dll, which this machine lacks: the calls that RegistryUtils
 * makes, built into libadvapi32.so, which Mono loads for "advapi32.dll". Hives are "loaded" as
 * keys of Mono's registry, which keeps each key as a folder of its machine store
 * (MONO_REGISTRY_PATH when set, else Mono's default), and root holds every privilege.
 */
#define _XOPEN_SOURCE 500
#include <ctype.h>
#include <errno.h>
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define HKEY_LOCAL_MACHINE ((intptr_t)(int32_t)0x80000002)
#define HKEY_USERS ((intptr_t)(int32_t)0x80000003)
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define ERROR_NO_SUCH_PRIVILEGE 1313

/* The folder of a key under a root key, with Mono's lower-case names; 0 for an unknown root */
static int key_folder(intptr_t root, const char *subkey, char *folder, size_t size)
{
	const char *store = getenv("MONO_REGISTRY_PATH");
	const char *hive = root == HKEY_USERS ? "Users" : root == HKEY_LOCAL_MACHINE ? "LocalMachine" : NULL;
	size_t start;
	if (hive == NULL)
		return 0;
	snprintf(folder, size, "%s/%s", store ? store : "/etc/mono/registry", hive);
	start = strlen(folder);
	snprintf(folder + start, size - start, "/%s", subkey ? subkey : "");
	for (char *p = folder + start; *p; p++)
		*p = *p == '\\' ? '/' : tolower((unsigned char)*p);
	return 1;
}

static int exists(const char *path)
{
	struct stat st;
	return stat(path, &st) == 0;
}

int RegLoadKey(intptr_t root, const char *subkey, const char *file)
{
	char folder[4096], path[4096];
	snprintf(path, sizeof path, "%s", file);
	for (char *p = path; *p; p++)
		if (*p == '\\')
			*p = '/';
	if (!key_folder(root, subkey, folder, sizeof folder))
		return ERROR_INVALID_HANDLE;
	if (!exists(path))
		return ERROR_FILE_NOT_FOUND;
	if (exists(folder))
		return ERROR_ALREADY_EXISTS;
	*strrchr(folder, '/') = '\0';
	mkdir(folder, 0755);
	folder[strlen(folder)] = '/';
	return mkdir(folder, 0755) == 0 ? ERROR_SUCCESS : ERROR_INVALID_PARAMETER;
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
	return remove(path);
}

int RegUnLoadKey(intptr_t root, const char *subkey)
{
	char folder[4096];
	if (!key_folder(root, subkey, folder, sizeof folder))
		return ERROR_INVALID_HANDLE;
	if (subkey == NULL || *subkey == '\0' || !exists(folder))
		return ERROR_INVALID_PARAMETER;
	return nftw(folder, remove_entry, 16, FTW_DEPTH | FTW_PHYS) == 0 ? ERROR_SUCCESS : ERROR_INVALID_PARAMETER;
}

int RegOpenKeyEx(intptr_t root, const char *subkey, uint32_t options, uint32_t access, intptr_t *result)
{
	static intptr_t opened = 0;
	char folder[4096];
	if (!key_folder(root, subkey, folder, sizeof folder))
		return ERROR_INVALID_HANDLE;
	if (!exists(folder))
		return ERROR_FILE_NOT_FOUND;
	*result = 0x1000 + 4 * ++opened;
	return ERROR_SUCCESS;
}

int OpenProcessToken(intptr_t process, uint32_t access, intptr_t *token)
{
	*token = 0x10;
	return 1;
}

int LookupPrivilegeValue(const char *system, const char *name, int64_t *luid)
{
	if (strcmp(name, "SeBackupPrivilege") == 0)
		*luid = 17;
	else if (strcmp(name, "SeRestorePrivilege") == 0)
		*luid = 18;
	else
	{
		errno = ERROR_NO_SUCH_PRIVILEGE;
		return 0;
	}
	return 1;
}

int AdjustTokenPrivileges(intptr_t token, int disableAll, void *newState, uint32_t length, void *previous, void *returned)
{
	errno = 0;
	return 1;
}
