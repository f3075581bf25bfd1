// Stand-in for the SDK's native core: bitmap formats and bitmap descriptions.
#include "standin.h"
#include <algorithm>
#include <cmath>

BitmapFormatRep formatFromCode(int code)
{
    enum { U8 = 1, U16 = 3, F32 = 5, R = 1, G = 2, B = 3, Grey = 5, A = 6, Bayer = 7 };
    struct Entry { int code, depth, c0, c1, c2, c3; };
    static const Entry kEntries[] = {
        {1, U8, R, G, B, 0}, {2, U16, R, G, B, 0}, {3, U8, B, G, R, 0}, {4, U8, A, R, G, B},
        {5, U8, Grey, 0, 0, 0}, {6, U16, Grey, 0, 0, 0}, {7, U16, A, R, G, B},
        {10, U16, Bayer, 0, 0, 0}, {11, F32, R, G, B, 0},
    };
    BitmapFormatRep f = {};
    f.boundaryCheck = kBoundary;
    for (const Entry& e : kEntries)
    {
        if (e.code == code)
        {
            f.typeCode = code;
            f.bitDepth = e.depth;
            f.pixelLayout = 1;
            f.channel[0] = e.c0;
            f.channel[1] = e.c1;
            f.channel[2] = e.c2;
            f.channel[3] = e.c3;
        }
    }
    return f;
}

static int bitsOfDepth(int bitDepth)
{
    static const int kBits[] = {0, 8, 12, 16, 32, 32, 64};
    return bitDepth >= 1 && bitDepth <= 6 ? kBits[bitDepth] : 0;
}

int bytesPerSample(const BitmapFormatRep& format)
{
    return (bitsOfDepth(format.bitDepth) + 7) / 8;
}

int channelCount(const BitmapFormatRep& format)
{
    int n = 0;
    for (int c : format.channel)
    {
        n += c != 0;
    }
    return n;
}

void describeBitmap(BitmapImageRep* rep, int w, int h, const BitmapFormatRep& format)
{
    rep->Width = w;
    rep->Height = h;
    rep->BitsPerSample = (uint16_t)(8 * bytesPerSample(format));
    rep->SamplesPerPixel = (uint16_t)channelCount(format);
    rep->Stride = w * rep->SamplesPerPixel * bytesPerSample(format);
    rep->ByteSize = (int64_t)rep->Stride * h;
    rep->Format = format;
    rep->Format.boundaryCheck = kBoundary;
    rep->ColorSpace = rep->ColorSpace ? rep->ColorSpace : 1;
    rep->SourceCrop = Rect{0, 0, (uint32_t)w, (uint32_t)h, kBoundary};
    rep->boundaryCheck = kBoundary;
}

API int CsC_CreateBitmapFormatWithCode(BitmapFormatRep* format, int code)
{
    *format = formatFromCode(code);
    if (format->typeCode == 0 && code != 0)
    {
        format->typeCode = code;
        return fail(kInvalidParameter, "no fixed format for type code " + std::to_string(code));
    }
    return kOk;
}

API int CsC_GetBitsPerSample(int bitDepth, int32_t* bits)
{
    *bits = bitsOfDepth(bitDepth);
    return *bits ? kOk : fail(kInvalidParameter, "unknown bit depth " + std::to_string(bitDepth));
}

API int CsC_CreateBitmapImageRep(int width, int height, BitmapFormatRep format, BitmapImageRep* rep)
{
    if (width <= 0 || height <= 0 || bytesPerSample(format) == 0 || channelCount(format) == 0)
    {
        return fail(kInvalidParameter, "a bitmap needs a positive size, a bit depth and components");
    }
    describeBitmap(rep, width, height, format);
    return kOk;
}

BitmapFormatRep resolvedFormat(const BitmapFormatRep& format)
{
    return format.typeCode == 9999 || format.typeCode == 0 ? format : formatFromCode(format.typeCode);
}

double maxOfDepth(int bitDepth)
{
    static const double kMax[] = {0, 255, 4095, 65535, 4294967295.0, 1, 1};
    return kMax[bitDepth];
}

namespace {

float componentOf(int component, const float* p, int x, int y)
{
    switch (component)
    {
    case 1: return p[0];
    case 2: return p[1];
    case 3: return p[2];
    case 6: return 1;
    case 7: return p[(y & 1) + (x & 1)];
    default: return 0.2126f * p[0] + 0.7152f * p[1] + 0.0722f * p[2];
    }
}
}

double readSample(const uint8_t* p, int bitDepth)
{
    switch (bitDepth)
    {
    case 1: return *p;
    case 2: case 3: { uint16_t v; memcpy(&v, p, 2); return v; }
    case 4: { uint32_t v; memcpy(&v, p, 4); return v; }
    case 5: { float v; memcpy(&v, p, 4); return v; }
    default: { double v; memcpy(&v, p, 8); return v; }
    }
}

void writeSample(uint8_t* p, int bitDepth, double v)
{
    switch (bitDepth)
    {
    case 1: *p = (uint8_t)std::lround(v); break;
    case 2: case 3: { uint16_t s = (uint16_t)std::lround(v); memcpy(p, &s, 2); break; }
    case 4: { uint32_t s = (uint32_t)std::llround(v); memcpy(p, &s, 4); break; }
    case 5: { float s = (float)v; memcpy(p, &s, 4); break; }
    default: memcpy(p, &v, 8);
    }
}

int writeBitmap(const std::vector<float>& rgb, int w, int h, const BitmapFormatRep& requested, uint32_t colorSpace,
    Allocator* allocator, int slot, BitmapImageRep* rep)
{
    BitmapFormatRep format = resolvedFormat(requested);
    int bytes = bytesPerSample(format), channels = channelCount(format);
    if (bytes == 0 || channels == 0)
    {
        return fail(kInvalidParameter, "the output format has no bit depth or no components");
    }
    rep->ColorSpace = colorSpace;
    describeBitmap(rep, w, h, format);
    uint8_t* out = (uint8_t*)allocOutput(allocator, (size_t)rep->ByteSize, slot);
    double top = maxOfDepth(format.bitDepth);
    for (int y = 0; y < h; ++y)
    {
        for (int x = 0; x < w; ++x)
        {
            size_t i = (size_t)y * w + x;
            for (int c = 0; c < channels; ++c)
            {
                double v = componentOf(format.channel[c], &rgb[3 * i], x, y);
                uint8_t* p = out + sampleOffset(rep, format, x, y, c);
                writeSample(p, format.bitDepth, format.bitDepth >= 5 ? std::max(v, 0.0) : std::min(std::max(v, 0.0), 1.0) * top);
            }
        }
    }
    return kOk;
}

size_t sampleOffset(const BitmapImageRep* rep, const BitmapFormatRep& format, int x, int y, int c)
{
    size_t bytes = bytesPerSample(format), channels = channelCount(format), w = rep->Width;
    if (format.pixelLayout == 2)
    {
        return bytes * ((size_t)c * w * rep->Height + (size_t)y * w + x);
    }
    size_t stride = rep->Stride > 0 ? (size_t)rep->Stride : w * channels * bytes;
    return y * stride + bytes * (x * channels + c);
}

bool readBitmap(const BitmapImageRep* rep, const uint8_t* data, std::vector<float>& rgb)
{
    BitmapFormatRep format = resolvedFormat(rep->Format);
    int bytes = bytesPerSample(format), channels = channelCount(format), w = rep->Width, h = rep->Height;
    if (!data || bytes == 0 || channels == 0 || w <= 0 || h <= 0)
    {
        return false;
    }
    double top = maxOfDepth(format.bitDepth);
    rgb.assign((size_t)w * h * 3, 0);
    for (int y = 0; y < h; ++y)
    {
        for (int x = 0; x < w; ++x)
        {
            float* o = &rgb[3 * ((size_t)y * w + x)];
            for (int c = 0; c < channels; ++c)
            {
                double v = readSample(data + sampleOffset(rep, format, x, y, c), format.bitDepth) / top;
                int component = format.channel[c];
                if (component >= 1 && component <= 3) o[component - 1] = (float)v;
                else if (component != 6) o[0] = o[1] = o[2] = (float)v;
            }
        }
    }
    return true;
}
