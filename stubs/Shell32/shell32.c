/*
 * STAND-IN for the Windows shell32.dll and User32.dll functions that the storage control
 * (Lansara.Windows.Forms.ColdStorage) calls, for Linux under Mono. The build places it beside the
 * assembly as libshell32.so and libUser32.so, where Mono's DllImport finds it.
 * - SHGetFileInfo hands out a blank icon (16x16 with SHGFI_SMALLICON, else 32x32) made with
 *   libgdiplus, whose handle Icon.FromHandle accepts; DestroyIcon frees it.
 * - SHBrowseForFolder answers with the folder that the environment variable
 *   LANSARA_BROWSE_FOLDER names, or cancels (NULL) when it is unset; SHGetPathFromIDList gives
 *   that folder's path.
 */
#include <stdlib.h>
#include <string.h>

typedef void *GpImage;
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, GpImage *bitmap);
extern int GdipCreateHICONFromBitmap(GpImage bitmap, void **icon);
extern int GdipDisposeImage(GpImage image);

#define SHGFI_SMALLICON 0x1
#define PixelFormat32bppARGB 0x26200A
#define PATH_BUFFER 256

typedef struct
{
	void *hIcon;
	int iIcon;
	unsigned int dwAttributes;
	char szDisplayName[260];
	char szTypeName[80];
} SHFILEINFO;

typedef struct
{
	void *hwndOwner;
	void *pidlRoot;
	char *pszDisplayName;
	const char *lpszTitle;
	unsigned int ulFlags;
	void *lpfn;
	void *lParam;
	int iImage;
} BROWSEINFO;

void *SHGetFileInfo(const char *path, unsigned int attributes, SHFILEINFO *info, unsigned int size, unsigned int flags)
{
	int side = (flags & SHGFI_SMALLICON) ? 16 : 32;
	GpImage bitmap = NULL;

	info->hIcon = NULL;
	if (GdipCreateBitmapFromScan0(side, side, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return NULL;
	GdipCreateHICONFromBitmap(bitmap, &info->hIcon);
	GdipDisposeImage(bitmap);
	return (void *)1;
}

int DestroyIcon(void *icon)
{
	return GdipDisposeImage(icon) == 0;
}

void *SHBrowseForFolder(BROWSEINFO *info)
{
	const char *folder = getenv("LANSARA_BROWSE_FOLDER");
	const char *name;

	if (folder == NULL || *folder == '\0')
		return NULL;
	if (info->pszDisplayName != NULL)
	{
		name = strrchr(folder, '/');
		strncpy(info->pszDisplayName, name != NULL && name[1] != '\0' ? name + 1 : folder, PATH_BUFFER - 1);
		info->pszDisplayName[PATH_BUFFER - 1] = '\0';
	}
	return strdup(folder);
}

int SHGetPathFromIDList(void *pidl, char *path)
{
	strncpy(path, (const char *)pidl, PATH_BUFFER - 1);
	path[PATH_BUFFER - 1] = '\0';
	return 1;
}
