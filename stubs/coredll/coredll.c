/*
 * Stand-in for the device's coredll, built with gcc into libcoredll.so beside bzv.exe.
 * It is not the device library: it does the few calls that bzv and GalleBex import, on this
 * machine's file system.
 *
 * Registry: one folder per hive under $COREDLL_REGISTRY (default $HOME/.coredll/registry),
 * one folder per key below it, one file per value. The default value ("") is the file "@".
 * A value file holds its type number on the first line, then the data: REG_SZ as UTF-8 text,
 * REG_DWORD as a decimal number, other types as raw bytes.
 *
 * Files: GetFileAttributes maps a name starting with "." to HIDDEN, a file whose owner may not
 * write to READONLY, an immutable file (chattr +i) to INROM and a folder that is the mount
 * point of another file system than its parent's to TEMPORARY (a storage card).
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/sysmacros.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234

#define REG_SZ 1
#define REG_DWORD 4

#define FILE_ATTRIBUTE_READONLY 0x1
#define FILE_ATTRIBUTE_HIDDEN 0x2
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_INROM 0x40
#define FILE_ATTRIBUTE_TEMPORARY 0x100
#define INVALID_FILE_ATTRIBUTES 0xFFFFFFFFu

#define MAX_KEYS 256

static char *open_keys[MAX_KEYS];

/* "\" to "/", so that device paths and this machine's paths both work */
static void to_slashes(char *s)
{
	for (; *s; s++)
		if (*s == '\\')
			*s = '/';
}

static const char *hive_name(uint32_t hive)
{
	switch (hive) {
	case 0x80000000u: return "HKEY_CLASSES_ROOT";
	case 0x80000001u: return "HKEY_CURRENT_USER";
	case 0x80000002u: return "HKEY_LOCAL_MACHINE";
	case 0x80000003u: return "HKEY_USERS";
	}
	return NULL;
}

/* folder of hKey (a hive or an open key) joined with subKey; 0 when hKey is unknown */
static int key_path(uint32_t hKey, const char *subKey, char *out)
{
	const char *base;
	char root[PATH_MAX];

	if (hive_name(hKey) != NULL) {
		const char *dir = getenv("COREDLL_REGISTRY");
		if (dir != NULL && *dir)
			snprintf(root, sizeof root, "%s/%s", dir, hive_name(hKey));
		else
			snprintf(root, sizeof root, "%s/.coredll/registry/%s", getenv("HOME") ? getenv("HOME") : ".", hive_name(hKey));
		base = root;
	} else if (hKey >= 1 && hKey <= MAX_KEYS && open_keys[hKey - 1] != NULL) {
		base = open_keys[hKey - 1];
	} else {
		return 0;
	}
	if (subKey == NULL)
		subKey = "";
	while (*subKey == '\\' || *subKey == '/')
		subKey++;
	snprintf(out, PATH_MAX, "%s/%s", base, subKey);
	to_slashes(out + strlen(base));
	return 1;
}

static uint32_t new_handle(const char *path)
{
	for (int i = 0; i < MAX_KEYS; i++) {
		if (open_keys[i] == NULL) {
			open_keys[i] = strdup(path);
			return (uint32_t)i + 1;
		}
	}
	return 0;
}

static int is_dir(const char *path)
{
	struct stat st;
	return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int mkdirs(char *path)
{
	for (char *p = path + 1; *p; p++) {
		if (*p == '/') {
			*p = '\0';
			mkdir(path, 0755);
			*p = '/';
		}
	}
	return mkdir(path, 0755) == 0 || errno == EEXIST;
}

int RegOpenKeyEx(uint32_t hKey, const char *subKey, int options, int sam, uint32_t *result)
{
	char path[PATH_MAX];
	(void)options; (void)sam;

	if (!key_path(hKey, subKey, path))
		return ERROR_INVALID_PARAMETER;
	if (!is_dir(path))
		return ERROR_FILE_NOT_FOUND;
	*result = new_handle(path);
	return ERROR_SUCCESS;
}

int RegCreateKeyEx(uint32_t hKey, const char *subKey, int reserved, const char *cls, int options,
	int sam, void *security, uint32_t *result, uint32_t *disposition)
{
	char path[PATH_MAX];
	(void)reserved; (void)cls; (void)options; (void)sam; (void)security;

	if (!key_path(hKey, subKey, path))
		return ERROR_INVALID_PARAMETER;
	*disposition = is_dir(path) ? 2 : 1;	/* REG_OPENED_EXISTING_KEY : REG_CREATED_NEW_KEY */
	if (!mkdirs(path))
		return ERROR_FILE_NOT_FOUND;
	*result = new_handle(path);
	return ERROR_SUCCESS;
}

int RegCloseKey(uint32_t hKey)
{
	if (hKey < 1 || hKey > MAX_KEYS || open_keys[hKey - 1] == NULL)
		return ERROR_INVALID_PARAMETER;
	free(open_keys[hKey - 1]);
	open_keys[hKey - 1] = NULL;
	return ERROR_SUCCESS;
}

static int value_path(uint32_t hKey, const char *name, char *out)
{
	if (hKey < 1 || hKey > MAX_KEYS || open_keys[hKey - 1] == NULL)
		return 0;
	snprintf(out, PATH_MAX, "%s/%s", open_keys[hKey - 1], (name == NULL || *name == '\0') ? "@" : name);
	return 1;
}

/* converts between UTF-16LE and UTF-8; returns the length written, or -1 */
static long convert(const char *to, const char *from, const char *in, size_t inLen, char *out, size_t outLen)
{
	iconv_t cd = iconv_open(to, from);
	char *pin = (char *)in, *pout = out;
	size_t left = outLen;

	if (cd == (iconv_t)-1)
		return -1;
	size_t r = iconv(cd, &pin, &inLen, &pout, &left);
	iconv_close(cd);
	return r == (size_t)-1 ? -1 : (long)(outLen - left);
}

int RegQueryValueEx(uint32_t hKey, const char *name, int reserved, int *type, unsigned char *data, int *cbData)
{
	char path[PATH_MAX];
	unsigned char raw[65537], value[2 * 65536 + 2];
	long len;
	int t;
	FILE *f;
	(void)reserved;

	if (!value_path(hKey, name, path) || (f = fopen(path, "rb")) == NULL) {
		*cbData = 0;
		return ERROR_FILE_NOT_FOUND;
	}
	if (fscanf(f, "%d", &t) != 1 || fgetc(f) != '\n')
		t = -1;
	len = (long)fread(raw, 1, sizeof raw - 1, f);
	fclose(f);
	if (t < 0) {
		*cbData = 0;
		return ERROR_FILE_NOT_FOUND;
	}

	if (t == REG_SZ) {
		len = convert("UTF-16LE", "UTF-8", (char *)raw, (size_t)len, (char *)value, sizeof value - 2);
		if (len < 0)
			len = 0;
		value[len++] = 0;
		value[len++] = 0;
	} else if (t == REG_DWORD) {
		raw[len] = '\0';
		int32_t d = (int32_t)strtol((char *)raw, NULL, 10);
		memcpy(value, &d, 4);
		len = 4;
	} else {
		memcpy(value, raw, (size_t)len);
	}

	if (type != NULL)
		*type = t;
	if (data == NULL) {
		*cbData = (int)len;
		return ERROR_SUCCESS;
	}
	if (*cbData < len) {
		*cbData = (int)len;
		return ERROR_MORE_DATA;
	}
	memcpy(data, value, (size_t)len);
	*cbData = (int)len;
	return ERROR_SUCCESS;
}

int RegSetValueExW(uint32_t hKey, const char *name, int reserved, int type, const unsigned char *data, int cbData)
{
	char path[PATH_MAX], text[3 * 65536];
	FILE *f;
	(void)reserved;

	if (!value_path(hKey, name, path) || cbData < 0)
		return ERROR_INVALID_PARAMETER;
	if ((f = fopen(path, "wb")) == NULL)
		return ERROR_FILE_NOT_FOUND;
	fprintf(f, "%d\n", type);
	if (type == REG_SZ) {
		/* the data ends with a NUL character, which is not kept */
		int n = cbData;
		while (n >= 2 && data[n - 1] == 0 && data[n - 2] == 0)
			n -= 2;
		long len = convert("UTF-8", "UTF-16LE", (const char *)data, (size_t)n, text, sizeof text);
		if (len > 0)
			fwrite(text, 1, (size_t)len, f);
	} else if (type == REG_DWORD && cbData == 4) {
		int32_t d;
		memcpy(&d, data, 4);
		fprintf(f, "%d", d);
	} else {
		fwrite(data, 1, (size_t)cbData, f);
	}
	fclose(f);
	return ERROR_SUCCESS;
}

uint32_t GetFileAttributes(const char *fileName)
{
	char path[PATH_MAX], parent[PATH_MAX + 3];
	struct statx stx;
	struct stat up;
	uint32_t attributes = 0;

	snprintf(path, sizeof path, "%s", fileName);
	to_slashes(path);
	if (statx(AT_FDCWD, path, 0, STATX_BASIC_STATS, &stx) != 0)
		return INVALID_FILE_ATTRIBUTES;

	const char *name = strrchr(path, '/');
	name = name ? name + 1 : path;
	if (name[0] == '.' && name[1] != '\0' && strcmp(name, "..") != 0)
		attributes |= FILE_ATTRIBUTE_HIDDEN;
	if (!(stx.stx_mode & S_IWUSR))
		attributes |= FILE_ATTRIBUTE_READONLY;
	if (stx.stx_attributes & stx.stx_attributes_mask & STATX_ATTR_IMMUTABLE)
		attributes |= FILE_ATTRIBUTE_INROM;
	if (S_ISDIR(stx.stx_mode)) {
		attributes |= FILE_ATTRIBUTE_DIRECTORY;
		snprintf(parent, sizeof parent, "%s/..", path);
		if (stat(parent, &up) == 0 && makedev(stx.stx_dev_major, stx.stx_dev_minor) != up.st_dev)
			attributes |= FILE_ATTRIBUTE_TEMPORARY;
	}
	return attributes;
}

int GetDiskFreeSpaceEx(const char *directoryName, uint64_t *freeToCaller, uint64_t *total, uint64_t *totalFree)
{
	char path[PATH_MAX];
	struct statvfs vfs;

	snprintf(path, sizeof path, "%s", directoryName);
	to_slashes(path);
	if (statvfs(path, &vfs) != 0)
		return 0;
	if (freeToCaller != NULL)
		*freeToCaller = (uint64_t)vfs.f_bavail * vfs.f_frsize;
	if (total != NULL)
		*total = (uint64_t)vfs.f_blocks * vfs.f_frsize;
	if (totalFree != NULL)
		*totalFree = (uint64_t)vfs.f_bfree * vfs.f_frsize;
	return 1;
}
