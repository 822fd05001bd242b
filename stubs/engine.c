/* Stand-in for the vendor's native recognition engine (ElneRex_OCR.dll), which can't be had here.
 * Built as libElneRex_OCR.so by stubs/engine.targets. It reads the text of the BMP file with
 * Tesseract and reports the ISO 6346 container codes in it, laid out as Mono marshals the
 * structs of src/Data/Structure.cs. Only the two entry points that src/ calls are written. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <leptonica/allheaders.h>
#include <tesseract/capi.h>

typedef struct { int left, top, right, bottom; } Rect;
typedef struct {
	int nLetNum;
	char szLicense[20];
	float pfDist;
	int nTrust, aveH, bCheckSum;
	unsigned char Type, bBkColor;
	Rect rtPlate, blob[20];
	unsigned char bCarColor, bCarColDp;
} License;
typedef struct {
	int nPlate;
	License pPlate[10];
	int nProcTime;
	char msgLicense[100];
} ContainerCodeData;

/* ISO 6346 values: a character's index here, so letters skip 11, 22 and 33. */
static const char *values = "0123456789A_BCDEFGHIJK_LMNOPQRSTU_VWXYZ";

static int check_digit(const char *code)
{
	long sum = 0;
	for (int i = 0; i < 10; i++)
		sum += (long)(strchr(values, code[i]) - values) << i;
	return sum % 11 % 10;
}

/* Matches four capitals and seven digits at s, with spaces allowed after the owner code and
 * before the check digit; returns the characters consumed, or 0. */
static int match_code(const char *s, char *code)
{
	const char *p = s;
	int n = 0;
	for (; *p && n < 11; p++) {
		if (*p == ' ' && (n == 4 || n == 10))
			continue;
		if (!(n < 4 ? isupper((unsigned char)*p) : isdigit((unsigned char)*p)))
			return 0;
		code[n++] = *p;
	}
	return n == 11 ? (int)(p - s) : 0;
}

static int recognize(const uint8_t *bmp, ContainerCodeData *data)
{
	struct timespec start, end;
	clock_gettime(CLOCK_MONOTONIC, &start);
	int bits = bmp[28] | bmp[29] << 8;
	if (bits != 8 && bits != 24)
		return -9;
	uint32_t size = bmp[2] | bmp[3] << 8 | bmp[4] << 16 | (uint32_t)bmp[5] << 24;

	TessBaseAPI *api = TessBaseAPICreate();
	if (TessBaseAPIInit3(api, NULL, "eng") != 0) {
		snprintf(data->msgLicense, sizeof data->msgLicense,
			"Tesseract could not load language eng from %s", TessBaseAPIGetDatapath(api));
		TessBaseAPIDelete(api);
		return -1;
	}
	PIX *pix = pixReadMemBmp(bmp, size);
	TessBaseAPISetImage2(api, pix);
	int found_text = 0, count = 0;
	TessResultIterator *it = TessBaseAPIRecognize(api, NULL) == 0 ? TessBaseAPIGetIterator(api) : NULL;
	if (it) do {
		char *line = TessResultIteratorGetUTF8Text(it, RIL_TEXTLINE);
		for (char *s = line; s && *s && count < 10; s++) {
			char code[12] = { 0 };
			int used = match_code(s, code);
			found_text |= !isspace((unsigned char)*s);
			if (!used)
				continue;
			License *plate = &data->pPlate[count++];
			memcpy(plate->szLicense, code, 12);
			plate->nLetNum = 11;
			plate->bCheckSum = check_digit(code) == code[10] - '0';
			plate->nTrust = (int)TessResultIteratorConfidence(it, RIL_TEXTLINE);
			TessPageIteratorBoundingBox(TessResultIteratorGetPageIterator(it), RIL_TEXTLINE,
				&plate->rtPlate.left, &plate->rtPlate.top, &plate->rtPlate.right, &plate->rtPlate.bottom);
			s += used - 1;
		}
		TessDeleteText(line);
	} while (TessResultIteratorNext(it, RIL_TEXTLINE));
	TessResultIteratorDelete(it);
	pixDestroy(&pix);
	TessBaseAPIEnd(api);
	TessBaseAPIDelete(api);
	if (!found_text)
		return -8;
	if (!count)
		return -7;
	data->nPlate = count;
	clock_gettime(CLOCK_MONOTONIC, &end);
	data->nProcTime = (int)((end.tv_sec - start.tv_sec) * 1000 + (end.tv_nsec - start.tv_nsec) / 1000000);
	return 0;
}

int RecogFromBMP(const uint8_t *pImage, void *iniSet, ContainerCodeData *refData)
{
	return recognize(pImage, refData);
}

/* The same result as JSON, in a malloc'ed UTF-16 string: Mono frees it. */
uint16_t *RecogFromBMPToJSON(const uint8_t *pImage)
{
	ContainerCodeData data = { 0 };
	char text[4096];
	int result = recognize(pImage, &data);
	int n = snprintf(text, sizeof text, "{\"result\":%d,\"msgLicense\":\"%s\",\"nPlate\":%d,\"nProcTime\":%d,\"pPlate\":[",
		result, data.msgLicense, data.nPlate, data.nProcTime);
	for (int i = 0; i < data.nPlate; i++) {
		License *p = &data.pPlate[i];
		n += snprintf(text + n, sizeof text - n,
			"%s{\"szLicense\":\"%s\",\"nLetNum\":%d,\"bCheckSum\":%s,\"nTrust\":%d,\"rtPlate\":{\"left\":%d,\"top\":%d,\"right\":%d,\"bottom\":%d}}",
			i ? "," : "", p->szLicense, p->nLetNum, p->bCheckSum ? "true" : "false", p->nTrust,
			p->rtPlate.left, p->rtPlate.top, p->rtPlate.right, p->rtPlate.bottom);
	}
	n += snprintf(text + n, sizeof text - n, "]}");
	uint16_t *json = malloc((n + 1) * sizeof *json);
	for (int i = 0; i <= n; i++)
		json[i] = (unsigned char)text[i];
	return json;
}
