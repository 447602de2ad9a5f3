/* Plain stand-in for the document scanner's ADFSpi library: no device is driven. Each "scan"
 * writes pages of a generated document (white paper with dark lines of "text") into the folder
 * given to ADF_SetParameters, so that the programs' scanning paths run under Linux.
 * ADFSPI_SHEETS: how many sheets the feeder holds (default 1; 0 means no paper).
 * ADFSPI_KEY: the device button GetKeyStatus reports pressed, once, on its second poll
 * (default 0, none). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <jpeglib.h>

typedef struct {
    int32_t nScanMode;        /* 0 black and white, 1 gray, 2 colour */
    int32_t nScanDPI;
    int32_t nScanSource;      /* 0 flatbed, 4 feeder simplex, 5 duplex; +16 or +32 size offsets */
    int32_t nScanArea_x1, nScanArea_y1, nScanArea_x2, nScanArea_y2;
    int32_t nBrightness, nContrast;
    int32_t bAutoBrightnessContrast, bUltrasonicDetect, bStopScanOverlap, bBlankPageRemoval, bPreviewScan;
    int32_t nFileFormat;      /* 0 JPEG, 1 BMP */
} ADF_SETPARAMETERS;

typedef int (*PFSCANNINGCALLBACK)(int nStatus, const char *strFile);

static ADF_SETPARAMETERS g_param;
static char g_path[4096], g_name[1024];
static volatile int g_stop;

static void from_utf16(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        unsigned c = *in;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        if (out[n - 1] == '\\') out[n - 1] = '/';
    }
    out[n] = 0;
}

int ADF_Open(void) { return 1; }
int ADF_Close(void) { return 1; }
int ADF_SetGamma(void *table) { return table != NULL; }
int EjectPaper(void) { return 1; }
int ADF_StopScan(void) { g_stop = 1; return 1; }

/* The button in ADFSPI_KEY (decimal or 0x hex: 0x10 Scan, 0x04 PDF, 0x01 panel) is reported
 * once, as one press on the second poll (a poller takes the first status as its starting
 * state), and 0 on every other. */
int GetKeyStatus(unsigned char *key)
{
    static int polls;
    const char *env = getenv("ADFSPI_KEY");
    *key = (unsigned char)(env && ++polls == 2 ? strtol(env, NULL, 0) : 0);
    return 1;
}

int ADF_SetParameters(const uint16_t *path, const uint16_t *name, ADF_SETPARAMETERS param)
{
    from_utf16(path, g_path, sizeof g_path);
    from_utf16(name, g_name, sizeof g_name);
    g_param = param;
    return 1;
}

/* Gray level of the page at (x, y): white paper with a margin and dark lines of "text". */
static unsigned char page_pixel(int x, int y, int w, int h, int page)
{
    int margin = w / 10, line = h / 40 + 1;
    if (x < margin || x > w - margin || y < margin || y > h - margin) return 250;
    if ((y / line) % 2 == 0 && (y / line) % 7 != (page % 7)) return 30;
    return 250;
}

static int write_jpeg(const char *file, int w, int h, int color, int page)
{
    FILE *f = fopen(file, "wb");
    if (!f) return 0;
    struct jpeg_compress_struct c;
    struct jpeg_error_mgr err;
    c.err = jpeg_std_error(&err);
    jpeg_create_compress(&c);
    jpeg_stdio_dest(&c, f);
    c.image_width = (JDIMENSION)w;
    c.image_height = (JDIMENSION)h;
    c.input_components = color ? 3 : 1;
    c.in_color_space = color ? JCS_RGB : JCS_GRAYSCALE;
    jpeg_set_defaults(&c);
    jpeg_set_quality(&c, 90, TRUE);
    c.density_unit = 1;
    c.X_density = c.Y_density = (UINT16)g_param.nScanDPI;
    jpeg_start_compress(&c, TRUE);
    unsigned char *row = malloc((size_t)w * 3);
    for (int y = 0; y < h; y++) {
        for (int x = 0; x < w; x++) {
            unsigned char v = page_pixel(x, y, w, h, page);
            if (color) { row[x * 3] = v; row[x * 3 + 1] = v; row[x * 3 + 2] = (unsigned char)(v > 128 ? v - 20 : v); }
            else row[x] = v;
        }
        jpeg_write_scanlines(&c, &row, 1);
    }
    free(row);
    jpeg_finish_compress(&c);
    jpeg_destroy_compress(&c);
    fclose(f);
    return 1;
}

static void put32(FILE *f, uint32_t v) { fwrite(&v, 4, 1, f); }
static void put16(FILE *f, uint16_t v) { fwrite(&v, 2, 1, f); }

/* 24-bit colour, or 8-bit gray with a gray palette, bottom-up as BMP files are. */
static int write_bmp(const char *file, int w, int h, int color, int page)
{
    FILE *f = fopen(file, "wb");
    if (!f) return 0;
    int bpp = color ? 24 : 8, stride = (w * bpp / 8 + 3) & ~3, palette = color ? 0 : 1024;
    uint32_t offset = 54 + palette, ppm = (uint32_t)(g_param.nScanDPI * 10000 / 254);
    fputc('B', f); fputc('M', f);
    put32(f, offset + (uint32_t)stride * h); put32(f, 0); put32(f, offset);
    put32(f, 40); put32(f, (uint32_t)w); put32(f, (uint32_t)h); put16(f, 1); put16(f, (uint16_t)bpp);
    put32(f, 0); put32(f, (uint32_t)stride * h); put32(f, ppm); put32(f, ppm); put32(f, color ? 0 : 256); put32(f, 0);
    for (int i = 0; i < (color ? 0 : 256); i++) put32(f, (uint32_t)(i | i << 8 | i << 16));
    unsigned char *row = calloc((size_t)stride, 1);
    for (int y = h - 1; y >= 0; y--) {
        for (int x = 0; x < w; x++) {
            unsigned char v = page_pixel(x, y, w, h, page);
            if (color) { row[x * 3] = (unsigned char)(v > 128 ? v - 20 : v); row[x * 3 + 1] = v; row[x * 3 + 2] = v; }
            else row[x] = v;
        }
        fwrite(row, 1, (size_t)stride, f);
    }
    free(row);
    fclose(f);
    return 1;
}

/* Blocks until every page is written; calls back 1 for each page but the last and 0 for the
 * last, or 3 when the feeder is empty. */
int ADF_StartScan(PFSCANNINGCALLBACK callback)
{
    int source = g_param.nScanSource & 15, dpi = g_param.nScanDPI > 0 ? g_param.nScanDPI : 200;
    int w = g_param.nScanArea_x2 - g_param.nScanArea_x1, h = g_param.nScanArea_y2 - g_param.nScanArea_y1;
    const char *env = getenv("ADFSPI_SHEETS");
    int sheets = env ? atoi(env) : 1;
    int pages = source == 0 ? 1 : sheets * (source == 5 ? 2 : 1);
    g_stop = 0;
    if (w <= 0 || h <= 0) { w = dpi * 827 / 100 / 8 * 8; h = dpi * 1169 / 100; }
    if (pages <= 0) { if (callback) callback(3, ""); return 1; }
    for (int page = 1; page <= pages; page++) {
        char file[8192];
        const char *ext = g_param.nFileFormat == 1 ? "bmp" : "jpg";
        size_t n = strlen(g_path);
        const char *sep = n && g_path[n - 1] != '/' ? "/" : "";
        if (g_param.bPreviewScan)   /* the preview goes to the very name the caller reads back */
            snprintf(file, sizeof file, "%s%s%s%s%s", g_path, sep, g_name, strchr(g_name, '.') ? "" : ".", strchr(g_name, '.') ? "" : ext);
        else
            snprintf(file, sizeof file, "%s%s%s_%04d.%s", g_path, sep, g_name, page, ext);
        int color = g_param.nScanMode == 2;
        int ok = g_param.nFileFormat == 1 ? write_bmp(file, w, h, color, page) : write_jpeg(file, w, h, color, page);
        if (!ok) { if (callback) callback(8, ""); return 6; }
        int last = page == pages || g_stop;
        const char *base = strrchr(file, '/');   /* the callers take the bare file name */
        if (callback) callback(last ? 0 : 1, base ? base + 1 : file);
        if (last) break;
    }
    return 1;
}
