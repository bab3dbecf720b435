/*
 * Stand-in for the vendor's native image-filter library AutoWB.dll (not available on this host).
 * Mono resolves DllImport("AutoWB.dll") to libAutoWB.so. Only the entry points the code calls,
 * cdecl, each working on 32-bit BGRA frames (width, height and row stride in bytes as the callers
 * pass them). Filters read src and write every pixel of dest; src and dest may be the same frame.
 */
#include <math.h>
#include <stdlib.h>
#include <string.h>

static unsigned char gammaLut[256];
static unsigned char contrastLut[256];

/* Copies count bytes from src to dest and returns dest (the live preview's frame copy). */
void *optimized_memcpy(void *dest, const void *src, int count)
{
    return memcpy(dest, src, (size_t)count);
}

static unsigned char clampByte(double v)
{
    return v <= 0 ? 0 : v >= 255 ? 255 : (unsigned char)(v + 0.5);
}

/* Runs lut over the B, G and R bytes of every pixel; alpha is copied. */
static void applyLut(unsigned char *dest, const unsigned char *src, int width, int height, int stride, const unsigned char *lut)
{
    for (int y = 0; y < height; y++)
    {
        const unsigned char *s = src + (size_t)y * stride;
        unsigned char *d = dest + (size_t)y * stride;
        for (int x = 0; x < width * 4; x += 4)
        {
            d[x] = lut[s[x]];
            d[x + 1] = lut[s[x + 1]];
            d[x + 2] = lut[s[x + 2]];
            d[x + 3] = s[x + 3];
        }
    }
}

/* Brightness as a gamma curve: out = 255 * (in / 255) ^ (1 / gamma); gamma above 1 brightens. */
void UpdateGammaLookUpTable(float gamma)
{
    for (int i = 0; i < 256; i++)
        gammaLut[i] = clampByte(255.0 * pow(i / 255.0, 1.0 / gamma));
}

/* Applies the table of UpdateGammaLookUpTable; value is unused (the callers pass 0). */
void GammaFilter(void *dest, void *src, int width, int height, int stride, int value)
{
    applyLut(dest, src, width, height, stride, gammaLut);
}

/*
 * Contrast -1..1 around mid grey: the slope is tan((contrast + 1) * pi / 4), so 0 keeps the frame,
 * -1 gives flat grey and 1 a hard threshold.
 */
void UpdateContrastLookUpTable(float contrast)
{
    double slope = tan((contrast + 1.0) * M_PI / 4.0);
    for (int i = 0; i < 256; i++)
        contrastLut[i] = clampByte((i - 127.5) * slope + 127.5);
}

/* Applies the table of UpdateContrastLookUpTable; value is unused (the callers pass 0). */
void ContrastFilter(void *dest, void *src, int width, int height, int stride, int value)
{
    applyLut(dest, src, width, height, stride, contrastLut);
}

static int luma(const unsigned char *p)
{
    return (p[0] * 114 + p[1] * 587 + p[2] * 299 + 500) / 1000;
}

/* First level whose cumulative count exceeds count (from the top when fromTop). */
static int percentile(const int *hist, long count, int fromTop)
{
    long sum = 0;
    for (int i = 0; i < 256; i++)
    {
        sum += hist[fromTop ? 255 - i : i];
        if (sum > count)
            return fromTop ? 255 - i : i;
    }
    return fromTop ? 0 : 255;
}

static int lumaHistogram(const unsigned char *src, int width, int height, int stride, int *hist)
{
    memset(hist, 0, 256 * sizeof(int));
    for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++)
            hist[luma(src + (size_t)y * stride + x * 4)]++;
    return width * height;
}

static double autoLow = -1, autoHigh;

/*
 * Automatic contrast: stretches the frame's own luminance range to 0..255, the same mapping on
 * B, G and R. value (-100..100) sets the share of pixels clipped at each end, 0% at -100, 1% at 0
 * and 2% at 100. Over live frames the range follows the frame with a time constant of half a
 * second at fps frames per second, so the picture does not flicker; the first frame sets it.
 */
void contrastFilter2(void *dest, void *src, int width, int height, int stride, int value, int fps)
{
    int hist[256];
    unsigned char lut[256];
    long n = lumaHistogram(src, width, height, stride, hist);
    long clip = (long)(n * (value + 100) / 20000.0);
    int low = percentile(hist, clip, 0), high = percentile(hist, clip, 1);
    double w = fps > 0 ? 1.0 - exp(-2.0 / fps) : 1.0;
    if (autoLow < 0)
        w = 1.0;
    autoLow += w * (low - autoLow);
    autoHigh += w * (high - autoHigh);
    double range = autoHigh - autoLow < 1 ? 1 : autoHigh - autoLow;
    for (int i = 0; i < 256; i++)
        lut[i] = clampByte((i - autoLow) * 255.0 / range);
    applyLut(dest, src, width, height, stride, lut);
}

/*
 * Sharpening: out = src + amount * (src - blurred) with amount 1 and a 5x5 box blur (the box cut
 * at the frame's edges), on B, G and R; alpha is copied.
 */
void unsharpmaskfilter(void *dest, void *src, int width, int height, int stride)
{
    const unsigned char *s = src;
    unsigned char *d = dest;
    size_t w1 = (size_t)width + 1;
    unsigned int *sum = calloc(w1 * (height + 1) * 3, sizeof(unsigned int));
    for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++)
            for (int c = 0; c < 3; c++)
                sum[((y + 1) * w1 + x + 1) * 3 + c] = s[(size_t)y * stride + x * 4 + c] + sum[(y * w1 + x + 1) * 3 + c]
                    + sum[((y + 1) * w1 + x) * 3 + c] - sum[(y * w1 + x) * 3 + c];
    for (int y = 0; y < height; y++)
        for (int x = 0; x < width; x++)
        {
            int xa = x < 2 ? 0 : x - 2, xb = x + 3 > width ? width : x + 3;
            int ya = y < 2 ? 0 : y - 2, yb = y + 3 > height ? height : y + 3;
            const unsigned char *p = s + (size_t)y * stride + x * 4;
            unsigned char *q = d + (size_t)y * stride + x * 4;
            unsigned int area = (xb - xa) * (yb - ya);
            for (int c = 0; c < 3; c++)
            {
                unsigned int box = sum[(yb * w1 + xb) * 3 + c] - sum[(ya * w1 + xb) * 3 + c] - sum[(yb * w1 + xa) * 3 + c] + sum[(ya * w1 + xa) * 3 + c];
                int v = 2 * p[c] - (int)((box + area / 2) / area);
                q[c] = v < 0 ? 0 : v > 255 ? 255 : v;
            }
            q[3] = p[3];
        }
    free(sum);
}

/* Gray: B, G and R all set to the pixel's luminance (0.299 R + 0.587 G + 0.114 B). */
void monochromFilter(void *dest, void *src, int width, int height, int stride)
{
    for (int y = 0; y < height; y++)
    {
        const unsigned char *s = (const unsigned char *)src + (size_t)y * stride;
        unsigned char *d = (unsigned char *)dest + (size_t)y * stride;
        for (int x = 0; x < width * 4; x += 4)
        {
            unsigned char l = (unsigned char)luma(s + x);
            d[x + 3] = s[x + 3];
            d[x] = d[x + 1] = d[x + 2] = l;
        }
    }
}

static double hueToRgb(double p, double q, double h)
{
    h = h < 0 ? h + 360 : h >= 360 ? h - 360 : h;
    if (h < 60)
        return p + (q - p) * h / 60;
    if (h < 180)
        return q;
    if (h < 240)
        return p + (q - p) * (240 - h) / 60;
    return p;
}

/*
 * Colour correction by the frame's histogram: each pixel goes into the work buffer as hue
 * (0..359), lightness and saturation (0..255), three shorts per pixel, rows hlsStride bytes apart.
 * Lightness is then stretched so that 0.5% of the pixels end at each end, saturation so that its
 * 99.5th percentile reaches 255 (at most doubled), and the pixels go back to BGR.
 */
void histogramAdjustment(void *dest, void *src, void *hlsBuffer, int hlsStride, int width, int height, int stride)
{
    int histL[256] = { 0 }, histS[256] = { 0 };
    long clip = (long)width * height / 200;
    for (int y = 0; y < height; y++)
    {
        const unsigned char *s = (const unsigned char *)src + (size_t)y * stride;
        short *hls = (short *)((char *)hlsBuffer + (size_t)y * hlsStride);
        for (int x = 0; x < width; x++, s += 4, hls += 3)
        {
            int b = s[0], g = s[1], r = s[2];
            int max = r > g ? (r > b ? r : b) : (g > b ? g : b);
            int min = r < g ? (r < b ? r : b) : (g < b ? g : b);
            double l = (max + min) / 2.0, delta = max - min, h = 0, sat = 0;
            if (delta > 0)
            {
                sat = 255.0 * delta / (l < 127.5 ? max + min : 510 - max - min);
                h = max == r ? 60 * (g - b) / delta : max == g ? 120 + 60 * (b - r) / delta : 240 + 60 * (r - g) / delta;
                h = h < 0 ? h + 360 : h;
            }
            hls[0] = (short)h;
            hls[1] = clampByte(l);
            hls[2] = clampByte(sat);
            histL[hls[1]]++;
            histS[hls[2]]++;
        }
    }
    int low = percentile(histL, clip, 0), high = percentile(histL, clip, 1), topS = percentile(histS, clip, 1);
    double scaleL = high > low ? 255.0 / (high - low) : 1.0;
    double scaleS = topS > 127 ? 255.0 / topS : 2.0;
    for (int y = 0; y < height; y++)
    {
        const unsigned char *s = (const unsigned char *)src + (size_t)y * stride;
        unsigned char *d = (unsigned char *)dest + (size_t)y * stride;
        const short *hls = (const short *)((const char *)hlsBuffer + (size_t)y * hlsStride);
        for (int x = 0; x < width; x++, s += 4, d += 4, hls += 3)
        {
            double l = (hls[1] - low) * scaleL, sat = hls[2] * scaleS;
            l = (l < 0 ? 0 : l > 255 ? 255 : l) / 255;
            sat = (sat > 255 ? 255 : sat) / 255;
            double q = l < 0.5 ? l * (1 + sat) : l + sat - l * sat, p = 2 * l - q;
            d[3] = s[3];
            d[2] = clampByte(255 * hueToRgb(p, q, hls[0] + 120));
            d[1] = clampByte(255 * hueToRgb(p, q, hls[0]));
            d[0] = clampByte(255 * hueToRgb(p, q, hls[0] - 120));
        }
    }
}

/*
 * Finds the document page, a light area on a darker background: the frame is split into light
 * and dark by Otsu's threshold on luminance, the largest connected light area is taken, and its
 * corners are the extreme points along the diagonals of the picture, whose rows the frame holds
 * bottom row first (a device-independent bitmap): 0 top left, 1 top right, 2 bottom right,
 * 3 bottom left, given in the frame's own rows. False (corners untouched) when the two classes
 * differ by less than 40 levels or the quadrilateral covers less than 5% of the frame. dest
 * receives a copy of src.
 */
int findCorners(void *dest, void *src, int width, int height, int stride, int *x0, int *y0, int *x1, int *y1, int *x2, int *y2, int *x3, int *y3)
{
    int hist[256];
    long n = lumaHistogram(src, width, height, stride, hist), sumAll = 0, sumDark = 0, countDark = 0;
    double best = -1, meanDark = 0, meanLight = 0;
    int threshold = 0, found = 0;
    for (int i = 0; i < 256; i++)
        sumAll += (long)i * hist[i];
    for (int t = 0; t < 255; t++)
    {
        countDark += hist[t];
        sumDark += (long)t * hist[t];
        if (countDark == 0 || countDark == n)
            continue;
        double m0 = (double)sumDark / countDark, m1 = (double)(sumAll - sumDark) / (n - countDark);
        double between = (double)countDark * (n - countDark) * (m1 - m0) * (m1 - m0);
        if (between > best)
        {
            best = between;
            threshold = t;
            meanDark = m0;
            meanLight = m1;
        }
    }
    int *label = calloc((size_t)width * height, sizeof(int));
    int *stack = malloc((size_t)width * height * sizeof(int));
    int bestLabel = 0, bestSize = 0, labels = 0;
    for (int start = 0; start < width * height && meanLight - meanDark >= 40; start++)
    {
        if (label[start] || luma((const unsigned char *)src + (size_t)(start / width) * stride + (start % width) * 4) <= threshold)
            continue;
        int top = 0, size = 0;
        label[start] = ++labels;
        stack[top++] = start;
        while (top > 0)
        {
            int i = stack[--top], px = i % width, py = i / width;
            size++;
            int next[4] = { px > 0 ? i - 1 : -1, px < width - 1 ? i + 1 : -1, py > 0 ? i - width : -1, py < height - 1 ? i + width : -1 };
            for (int k = 0; k < 4; k++)
                if (next[k] >= 0 && !label[next[k]] && luma((const unsigned char *)src + (size_t)(next[k] / width) * stride + (next[k] % width) * 4) > threshold)
                {
                    label[next[k]] = labels;
                    stack[top++] = next[k];
                }
        }
        if (size > bestSize)
        {
            bestSize = size;
            bestLabel = labels;
        }
    }
    if (bestLabel)
    {
        int c[4][2] = { { 0, 0 }, { 0, 0 }, { 0, 0 }, { 0, 0 } };
        int v[4] = { 0x7fffffff, -0x7fffffff, -0x7fffffff, 0x7fffffff };
        for (int i = 0; i < width * height; i++)
        {
            if (label[i] != bestLabel)
                continue;
            int px = i % width, row = i / width, py = height - 1 - row;
            int keys[4] = { px + py, px - py, px + py, px - py };
            for (int k = 0; k < 4; k++)
                if ((k == 0 || k == 3) ? keys[k] < v[k] : keys[k] > v[k])
                {
                    v[k] = keys[k];
                    c[k][0] = px;
                    c[k][1] = row;
                }
        }
        double area = 0;
        for (int k = 0; k < 4; k++)
            area += (double)c[k][0] * c[(k + 1) % 4][1] - (double)c[(k + 1) % 4][0] * c[k][1];
        if (fabs(area) / 2 >= 0.05 * width * height)
        {
            *x0 = c[0][0]; *y0 = c[0][1];
            *x1 = c[1][0]; *y1 = c[1][1];
            *x2 = c[2][0]; *y2 = c[2][1];
            *x3 = c[3][0]; *y3 = c[3][1];
            found = 1;
        }
    }
    free(label);
    free(stack);
    if (dest != src)
        for (int y = 0; y < height; y++)
            memcpy((char *)dest + (size_t)y * stride, (const char *)src + (size_t)y * stride, (size_t)width * 4);
    return found;
}

/*
 * Maps the quadrilateral (x0,y0) top left, (x1,y1) top right, (x2,y2) bottom right, (x3,y3) bottom
 * left of src onto the whole of dst (dstwidth x dstheight), corner 0 to corner 1 along dst's first
 * row in memory, sampling src bilinearly; points that fall outside src come out black.
 */
void warpPerspective(void *src, int width, int height, int stride, void *dst, int dstwidth, int dstheight, int dststride, int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3)
{
    /* Projective map of the unit square onto the quadrilateral (square to quad). */
    double sx = x0 - x1 + x2 - x3, sy = y0 - y1 + y2 - y3;
    double dx1 = x1 - x2, dx2 = x3 - x2, dy1 = y1 - y2, dy2 = y3 - y2;
    double den = dx1 * dy2 - dx2 * dy1;
    double g = den != 0 ? (sx * dy2 - dx2 * sy) / den : 0, h = den != 0 ? (dx1 * sy - sx * dy1) / den : 0;
    double a = x1 - x0 + g * x1, b = x3 - x0 + h * x3, d = y1 - y0 + g * y1, e = y3 - y0 + h * y3;
    for (int y = 0; y < dstheight; y++)
    {
        unsigned char *q = (unsigned char *)dst + (size_t)y * dststride;
        double v = dstheight > 1 ? (double)y / (dstheight - 1) : 0;
        for (int x = 0; x < dstwidth; x++, q += 4)
        {
            double u = dstwidth > 1 ? (double)x / (dstwidth - 1) : 0;
            double w = g * u + h * v + 1;
            double fx = (a * u + b * v + x0) / w, fy = (d * u + e * v + y0) / w;
            int ix = (int)floor(fx), iy = (int)floor(fy);
            if (ix < 0 || iy < 0 || ix > width - 1 || iy > height - 1)
            {
                q[0] = q[1] = q[2] = 0;
                q[3] = 255;
                continue;
            }
            int ix1 = ix + 1 < width ? ix + 1 : ix, iy1 = iy + 1 < height ? iy + 1 : iy;
            double tx = fx - ix, ty = fy - iy;
            const unsigned char *p00 = (const unsigned char *)src + (size_t)iy * stride + ix * 4;
            const unsigned char *p10 = (const unsigned char *)src + (size_t)iy * stride + ix1 * 4;
            const unsigned char *p01 = (const unsigned char *)src + (size_t)iy1 * stride + ix * 4;
            const unsigned char *p11 = (const unsigned char *)src + (size_t)iy1 * stride + ix1 * 4;
            for (int c = 0; c < 4; c++)
                q[c] = clampByte((p00[c] * (1 - tx) + p10[c] * tx) * (1 - ty) + (p01[c] * (1 - tx) + p11[c] * tx) * ty);
        }
    }
}

/* Counts per channel of a 32-bit BGRA image into r, g and b (256 entries each, cleared first). */
void GetHistogram(unsigned char *src, int width, int height, int stride, int *r, int *g, int *b)
{
    memset(r, 0, 256 * sizeof(int));
    memset(g, 0, 256 * sizeof(int));
    memset(b, 0, 256 * sizeof(int));
    for (int y = 0; y < height; y++)
    {
        const unsigned char *p = src + (size_t)y * stride;
        for (int x = 0; x < width; x++, p += 4)
        {
            b[p[0]]++;
            g[p[1]]++;
            r[p[2]]++;
        }
    }
}
