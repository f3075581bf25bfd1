// Stand-in for the SDK's native core: bitmap formats and bitmap descriptions.
#include "standin.h"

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

API int CsC_CreateBitmapImageRep(int width, int height, BitmapFormatRep* format, BitmapImageRep* rep)
{
    if (width <= 0 || height <= 0 || bytesPerSample(*format) == 0 || channelCount(*format) == 0)
    {
        return fail(kInvalidParameter, "a bitmap needs a positive size, a bit depth and components");
    }
    describeBitmap(rep, width, height, *format);
    return kOk;
}
