/* Small working replacement for the MstPDF library: MakePDF writes a real PDF with one page per
 * image (JPEG, BMP, PNG, or each page of a TIFF). JPEG files are embedded as they are; the others
 * are decoded and re-encoded as JPEG. Each page is sized from the image's pixels and resolution.
 * The callers' Windows paths are taken with '\' as '/'; with no readable page no file is written. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <jpeglib.h>
#include <tiffio.h>
#include <png.h>

typedef void (*PFCALLBACK)(int32_t nStatus, int32_t nTotal);

typedef struct {
    unsigned char *data;  /* JPEG bytes */
    unsigned long size;
    int width, height, components, dpi;
} PAGE_IMAGE;

static unsigned char *read_file(const char *path, unsigned long *size)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *data = malloc(n > 0 ? (size_t)n : 1);
    *size = fread(data, 1, (size_t)n, f);
    fclose(f);
    return data;
}

/* Reads the size, colour components and resolution of a JPEG without decoding it. */
static int jpeg_info(PAGE_IMAGE *img)
{
    struct jpeg_decompress_struct d;
    struct jpeg_error_mgr err;
    d.err = jpeg_std_error(&err);
    jpeg_create_decompress(&d);
    jpeg_mem_src(&d, img->data, img->size);
    int ok = jpeg_read_header(&d, TRUE) == JPEG_HEADER_OK;
    img->width = (int)d.image_width;
    img->height = (int)d.image_height;
    img->components = d.num_components;
    img->dpi = d.density_unit == 1 && d.X_density > 0 ? d.X_density : d.density_unit == 2 && d.X_density > 0 ? (int)(d.X_density * 2.54) : 0;
    jpeg_destroy_decompress(&d);
    return ok;
}

/* Encodes RGB pixels (top row first) as the page's JPEG. */
static void encode_rgb(PAGE_IMAGE *img, unsigned char *rgb, int w, int h, int dpi)
{
    struct jpeg_compress_struct c;
    struct jpeg_error_mgr err;
    c.err = jpeg_std_error(&err);
    jpeg_create_compress(&c);
    img->data = NULL;
    img->size = 0;
    jpeg_mem_dest(&c, &img->data, &img->size);
    c.image_width = (JDIMENSION)w;
    c.image_height = (JDIMENSION)h;
    c.input_components = 3;
    c.in_color_space = JCS_RGB;
    jpeg_set_defaults(&c);
    jpeg_set_quality(&c, 90, TRUE);
    jpeg_start_compress(&c, TRUE);
    for (int y = 0; y < h; y++) {
        JSAMPROW row = rgb + (size_t)y * w * 3;
        jpeg_write_scanlines(&c, &row, 1);
    }
    jpeg_finish_compress(&c);
    jpeg_destroy_compress(&c);
    img->width = w;
    img->height = h;
    img->components = 3;
    img->dpi = dpi;
}

/* The callers build Windows paths: each '\' becomes '/'. */
char *unix_path(const char *path)
{
    char *p = strdup(path ? path : "");
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    return p;
}

static uint32_t be32(const unsigned char *p) { return (uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }
static uint32_t le32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

/* Uncompressed BMP of 1, 8, 24 or 32 bits per pixel. */
static int load_bmp(PAGE_IMAGE *img, unsigned char *file, unsigned long size)
{
    if (size < 54 || file[0] != 'B' || file[1] != 'M') return 0;
    int w = (int)le32(file + 18), h = (int)le32(file + 22), bpp = file[28] | file[29] << 8;
    int bottom_up = h > 0, palette_at = 14 + (int)le32(file + 14);
    uint32_t offset = le32(file + 10), ppm = le32(file + 38);
    if (h < 0) h = -h;
    if (w <= 0 || (bpp != 1 && bpp != 8 && bpp != 24 && bpp != 32)) return 0;
    size_t stride = (((size_t)w * bpp + 31) / 32) * 4;
    if (offset + stride * h > size) return 0;
    unsigned char *rgb = malloc((size_t)w * h * 3);
    for (int y = 0; y < h; y++) {
        const unsigned char *row = file + offset + stride * (bottom_up ? h - 1 - y : y);
        for (int x = 0; x < w; x++) {
            unsigned char *out = rgb + ((size_t)y * w + x) * 3;
            if (bpp >= 24) { out[0] = row[x * bpp / 8 + 2]; out[1] = row[x * bpp / 8 + 1]; out[2] = row[x * bpp / 8]; }
            else {
                int index = bpp == 8 ? row[x] : (row[x / 8] >> (7 - x % 8)) & 1;
                const unsigned char *entry = file + palette_at + index * 4;
                out[0] = entry[2]; out[1] = entry[1]; out[2] = entry[0];
            }
        }
    }
    encode_rgb(img, rgb, w, h, (int)(ppm * 254 / 10000 + 0.5));
    free(rgb);
    return 1;
}

/* A PNG through libpng, transparent parts on white; the resolution from its pHYs chunk. */
static int load_png(PAGE_IMAGE *img, unsigned char *file, unsigned long size)
{
    png_image png;
    memset(&png, 0, sizeof png);
    png.version = PNG_IMAGE_VERSION;
    if (!png_image_begin_read_from_memory(&png, file, size)) return 0;
    png.format = PNG_FORMAT_RGB;
    unsigned char *rgb = malloc(PNG_IMAGE_SIZE(png));
    memset(rgb, 255, PNG_IMAGE_SIZE(png));
    int ok = png_image_finish_read(&png, NULL, rgb, 0, NULL), dpi = 0;
    for (unsigned long at = 8; at + 12 <= size; at += 12 + be32(file + at))
        if (memcmp(file + at + 4, "pHYs", 4) == 0 && at + 17 <= size && file[at + 16] == 1)
            dpi = (int)(be32(file + at + 8) * 254 / 10000.0 + 0.5);
    if (ok) encode_rgb(img, rgb, (int)png.width, (int)png.height, dpi);
    free(rgb);
    return ok;
}

/* Page number 'page' (0 first) of a TIFF, through libtiff. */
static int load_tiff(PAGE_IMAGE *img, const char *path, int page)
{
    TIFF *tif = TIFFOpen(path, "r");
    if (!tif) return 0;
    if (!TIFFSetDirectory(tif, (tdir_t)page)) { TIFFClose(tif); return 0; }
    uint32_t w = 0, h = 0;
    float xres = 0;
    TIFFGetField(tif, TIFFTAG_IMAGEWIDTH, &w);
    TIFFGetField(tif, TIFFTAG_IMAGELENGTH, &h);
    TIFFGetField(tif, TIFFTAG_XRESOLUTION, &xres);
    uint32_t *raster = _TIFFmalloc((tmsize_t)w * h * sizeof(uint32_t));
    int ok = raster && TIFFReadRGBAImageOriented(tif, w, h, raster, ORIENTATION_TOPLEFT, 0);
    if (ok) {
        unsigned char *rgb = malloc((size_t)w * h * 3);
        for (size_t i = 0; i < (size_t)w * h; i++) {
            rgb[i * 3] = (unsigned char)TIFFGetR(raster[i]);
            rgb[i * 3 + 1] = (unsigned char)TIFFGetG(raster[i]);
            rgb[i * 3 + 2] = (unsigned char)TIFFGetB(raster[i]);
        }
        encode_rgb(img, rgb, (int)w, (int)h, (int)xres);
        free(rgb);
    }
    _TIFFfree(raster);
    TIFFClose(tif);
    return ok;
}

/* Page number 'page' (0 first) of an image file; only a TIFF has more than one. */
static int load_page(PAGE_IMAGE *img, const char *path, int page)
{
    unsigned long size = 0;
    unsigned char *file = read_file(path, &size);
    int ok = 0;
    memset(img, 0, sizeof *img);
    if (!file) return 0;
    if (size > 2 && file[0] == 0xFF && file[1] == 0xD8 && page == 0) {
        img->data = file;
        img->size = size;
        return jpeg_info(img);
    }
    if (size > 8 && memcmp(file, "\x89PNG", 4) == 0) ok = page == 0 && load_png(img, file, size);
    else if (size > 2 && file[0] == 'B' && file[1] == 'M') ok = page == 0 && load_bmp(img, file, size);
    else ok = load_tiff(img, path, page);
    free(file);
    return ok;
}

/* Writes the pages of a '|'-separated file list into one PDF; cb gets each page's index. */
int write_pdf(const char *list, const char *pdf_path, PFCALLBACK cb)
{
    char *files = unix_path(list), *out = unix_path(pdf_path), *save = NULL;
    char *names[4096];
    int total = 0, pages = 0, room = 0;
    for (char *p = strtok_r(files, "|", &save); p && total < 4096; p = strtok_r(NULL, "|", &save))
        if (*p) names[total++] = p;
    FILE *f = NULL;
    long *offsets = NULL;
    PAGE_IMAGE img;
    /* Objects: 1 catalog, 2 page tree, then for page i: 3+3i page, 4+3i image, 5+3i content. */
    for (int i = 0; i < total; i++) for (int k = 0; load_page(&img, names[i], k); k++) {
        if (!f && !(f = fopen(out, "wb"))) { free(img.data); i = total; break; }
        if (!pages) fprintf(f, "%%PDF-1.4\n");
        if (3 + pages * 3 + 3 > room) offsets = realloc(offsets, (size_t)(room = 2 * room + 32) * sizeof(long));
        int dpi = img.dpi > 0 ? img.dpi : 200, obj = 3 + pages * 3;
        double pw = img.width * 72.0 / dpi, ph = img.height * 72.0 / dpi;
        char content[128];
        int clen = snprintf(content, sizeof content, "q %.2f 0 0 %.2f 0 0 cm /Im0 Do Q\n", pw, ph);
        offsets[obj] = ftell(f);
        fprintf(f, "%d 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 %.2f %.2f] /Resources << /XObject << /Im0 %d 0 R >> >> /Contents %d 0 R >>\nendobj\n",
                obj, pw, ph, obj + 1, obj + 2);
        offsets[obj + 1] = ftell(f);
        fprintf(f, "%d 0 obj\n<< /Type /XObject /Subtype /Image /Width %d /Height %d /ColorSpace /%s /BitsPerComponent 8 /Filter /DCTDecode /Length %lu >>\nstream\n",
                obj + 1, img.width, img.height, img.components == 1 ? "DeviceGray" : img.components == 4 ? "DeviceCMYK" : "DeviceRGB", img.size);
        fwrite(img.data, 1, img.size, f);
        fprintf(f, "\nendstream\nendobj\n");
        offsets[obj + 2] = ftell(f);
        fprintf(f, "%d 0 obj\n<< /Length %d >>\nstream\n%sendstream\nendobj\n", obj + 2, clen, content);
        free(img.data);
        pages++;
        if (cb) cb(i, total);
    }
    if (!f) { free(out); free(files); return 0; }
    offsets[1] = ftell(f);
    fprintf(f, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
    offsets[2] = ftell(f);
    fprintf(f, "2 0 obj\n<< /Type /Pages /Count %d /Kids [", pages);
    for (int i = 0; i < pages; i++) fprintf(f, " %d 0 R", 3 + i * 3);
    fprintf(f, " ] >>\nendobj\n");
    long xref = ftell(f);
    int count = 3 + pages * 3;
    fprintf(f, "xref\n0 %d\n0000000000 65535 f \n", count);
    for (int i = 1; i < count; i++) fprintf(f, "%010ld 00000 n \n", offsets[i]);
    fprintf(f, "trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%ld\n%%%%EOF\n", count, xref);
    fclose(f);
    free(offsets);
    free(out);
    free(files);
    return pages > 0;
}

int MakePDF(const char *szSelectedFiles, const char *szPDFPath, PFCALLBACK pCallBack)
{
    return write_pdf(szSelectedFiles, szPDFPath, pCallBack);
}
