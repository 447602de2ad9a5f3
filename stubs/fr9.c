/* Plain stand-in for the fr9 OCR engine: no text is recognised. ProcOCR writes the output file
 * the caller names, by its extension: a PDF of the page images (.pdf), or an RTF or text
 * document (.rtf, .txt) with one paragraph per page naming the page and the language. A Windows
 * output path is taken with '\' as '/'. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

int write_pdf(const char *list, const char *pdf_path, void *cb);
char *unix_path(const char *path);

static const char *LANGUAGES = "English|German|French|Spanish|Italian|Chinese Simplified|Chinese Traditional|Japanese|Korean|";

void GetName(char *szName) { strcpy(szName, "OCR stand-in"); }

int LangList(char *szLang)
{
    if (szLang) strcpy(szLang, LANGUAGES);
    return (int)strlen(LANGUAGES) + 1;
}

void OutFilter(uint16_t *wFilter) { *wFilter = 0x0002 | 0x0008 | 0x0020; /* RTF, TXT, PDF */ }

int ProcOCR(const char *szLang, const char *szFileList, const char *szOCRFile)
{
    const char *ext = strrchr(szOCRFile, '.');
    if (ext && strcasecmp(ext, ".pdf") == 0) return write_pdf(szFileList, szOCRFile, NULL);
    int rtf = ext && strcasecmp(ext, ".rtf") == 0, page = 0;
    char *out = unix_path(szOCRFile);
    FILE *f = fopen(out, "w");
    free(out);
    if (!f) return 0;
    if (rtf) fprintf(f, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\n");
    char *files = strdup(szFileList), *save = NULL;
    for (char *p = strtok_r(files, "|", &save); p; p = strtok_r(NULL, "|", &save)) {
        if (!*p) continue;
        const char *name = strrchr(p, '/') ? strrchr(p, '/') + 1 : strrchr(p, '\\') ? strrchr(p, '\\') + 1 : p;
        fprintf(f, rtf ? "Page %d: %s (%s)\\par\n" : "Page %d: %s (%s)\n", ++page, name, szLang);
    }
    if (rtf) fprintf(f, "}\n");
    fclose(f);
    free(files);
    return page > 0;
}
