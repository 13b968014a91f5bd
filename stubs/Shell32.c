/*
 * Stand-in for the Windows shell's Shell32.dll, for running Dock under Mono on Linux.
 * Mono loads it for [DllImport("Shell32.dll")] as libShell32.so (found on LD_LIBRARY_PATH).
 * Only SHGetFileInfo is here: it hands back, as hIcon, a plain coloured square made with
 * libgdiplus (the image pointer that Mono's Icon.FromHandle takes), 32x32, or 16x16 when
 * SHGFI_SMALLICON is asked for. It does not look at the file.
 * Build: gcc -shared -fPIC -o libShell32.so Shell32.c -l:libgdiplus.so.0
 */
#include <stdint.h>

#define SHGFI_SMALLICON 0x1
#define PIXEL_FORMAT_32BPP_ARGB 0x26200A
#define ICON_COLOUR 0xFF3C8CDC

/* Native layout: MAX_PATH (260) and 80 character buffers, ANSI as Mono marshals them. */
typedef struct {
    void *hIcon;
    int iIcon;
    uint32_t dwAttributes;
    char szDisplayName[260];
    char szTypeName[80];
} SHFILEINFO;

int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipGetImageGraphicsContext(void *image, void **graphics);
int GdipGraphicsClear(void *graphics, uint32_t colour);
int GdipDeleteGraphics(void *graphics);

void *SHGetFileInfo(const char *pszPath, uint32_t dwFileAttributes, SHFILEINFO *psfi, int cbFileInfo, uint32_t uFlags)
{
    int size = (uFlags & SHGFI_SMALLICON) ? 16 : 32;
    void *bitmap = 0;
    void *graphics = 0;

    if (GdipCreateBitmapFromScan0(size, size, 0, PIXEL_FORMAT_32BPP_ARGB, 0, &bitmap) != 0)
        return 0;
    if (GdipGetImageGraphicsContext(bitmap, &graphics) == 0) {
        GdipGraphicsClear(graphics, ICON_COLOUR);
        GdipDeleteGraphics(graphics);
    }
    psfi->hIcon = bitmap;
    return (void *)1;
}
