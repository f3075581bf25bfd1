// Stand-in for the SDK's native core: a plain stitcher of two side-by-side bitmaps. It is not the
// SDK's stitcher: it finds the horizontal overlap (and a small vertical shift) where the right
// edge of the left bitmap best matches the left edge of the right one, then blends the two
// linearly across that overlap.
#include "standin.h"
#include <algorithm>
#include <cmath>

namespace {
enum { kNoResult, kSuccess, kInvalidParameterResult, kAborted, kInvalidCalibration, kNotEnoughTiePoints };
const float kTiePointThreshold = 0.02f;

struct Stitcher
{
    int lastResult = kNoResult;
    std::vector<uint8_t> fineCalibration;
};

struct Metrics
{
    int32_t interestPoints, acceptedTiePoints, rejectedTiePoints;
    double xRms, yRms, lenRms;
    uint32_t boundaryCheck;
};

float lumaAt(const std::vector<float>& rgb, int w, int x, int y)
{
    const float* p = &rgb[3 * ((size_t)y * w + x)];
    return 0.2126f * p[0] + 0.7152f * p[1] + 0.0722f * p[2];
}

// The mean luma (0..255) of a strip a quarter of the image wide, at its right or left edge, of
// the image as the stand-in converts it with those flags.
int stripLuma(RawImage& image, const ConvertingFlags* flags, bool rightEdge, double& luma)
{
    std::vector<float> rgb;
    int w, h;
    int status = renderImage(image, flags, rgb, w, h);
    if (status != kOk) return status;
    int strip = std::max(1, w / 4), x0 = rightEdge ? w - strip : 0;
    double sum = 0;
    for (int y = 0; y < h; ++y)
        for (int x = x0; x < x0 + strip; ++x)
            sum += lumaAt(rgb, w, x, y);
    luma = 255 * sum / ((double)strip * h);
    return kOk;
}

// Gains that bring the two overlap means to their average.
int overlapGains(RawImage& left, const ConvertingFlags* leftFlags, RawImage& right, const ConvertingFlags* rightFlags, double& leftGain, double& rightGain)
{
    double l, r;
    int status = stripLuma(left, leftFlags, true, l);
    if (status == kOk) status = stripLuma(right, rightFlags, false, r);
    if (status != kOk) return status;
    if (l <= 0 || r <= 0) return fail(kInvalidParameter, "an overlap strip is black");
    leftGain = (l + r) / 2 / l;
    rightGain = (l + r) / 2 / r;
    return kOk;
}

double focalOf(const RawImage& image)
{
    const TiffTag* tag = findTag(image.exif, 37386);
    return tag ? tagNumber(*tag) : 0;
}

int stitch(Stitcher* s, Handle* leftHandle, const BitmapImageRep* leftRep, const uint8_t* leftData,
    const ConvertingFlags* leftFlags, Handle* rightHandle, const BitmapImageRep* rightRep, const uint8_t* rightData,
    const ConvertingFlags* rightFlags, bool compensate, int meanFocalPlane, Allocator* allocator, BitmapImageRep* outRep,
    Metrics* metrics, double* focalLength)
{
    RawImage *left = imageOf(leftHandle), *right = imageOf(rightHandle);
    if (!s || !left || !right) return fail(kInvalidParameter, "no stitcher or no image");
    s->lastResult = kInvalidParameterResult;
    std::vector<float> l, r;
    if (leftRep->Height != rightRep->Height || leftRep->Format.typeCode != rightRep->Format.typeCode ||
        leftRep->Format.bitDepth != rightRep->Format.bitDepth || !readBitmap(leftRep, leftData, l) || !readBitmap(rightRep, rightData, r))
    {
        return fail(kInvalidParameter, "the bitmaps to stitch must have the same height and format");
    }
    if (compensate)
    {
        double lg, rg;
        int status = overlapGains(*left, leftFlags, *right, rightFlags, lg, rg);
        if (status != kOk) return status;
        for (float& v : l) v = (float)(v * lg);
        for (float& v : r) v = (float)(v * rg);
    }
    int lw = leftRep->Width, rw = rightRep->Width, h = leftRep->Height;
    // The offset of the right bitmap: the overlap of at least a quarter of the narrower bitmap (and
    // 4 pixels) with the least mean luma difference, over shifts of up to 2 rows.
    int minOverlap = std::max(4, std::min(lw, rw) / 4), bestDx = -1, bestDy = 0;
    double best = 1e9;
    for (int dx = std::max(0, lw - std::min(lw, rw)); dx <= lw - minOverlap; ++dx)
    {
        for (int dy = -2; dy <= 2; ++dy)
        {
            double sum = 0;
            int n = 0;
            for (int y = std::max(0, dy); y < std::min(h, h + dy); ++y)
                for (int x = dx; x < lw; ++x, ++n)
                    sum += std::fabs(lumaAt(l, lw, x, y) - lumaAt(r, rw, x - dx, y - dy));
            if (n && sum / n < best - 1e-9)
            {
                best = sum / n;
                bestDx = dx;
                bestDy = dy;
            }
        }
    }
    // Tie points: each overlap pixel, its residual the shift of up to one pixel whose patch matches
    // best; accepted when that match is within the threshold.
    Metrics m = {0, 0, 0, 0, 0, 0, kBoundary};
    double sx = 0, sy = 0;
    for (int y = std::max(0, bestDy); bestDx >= 0 && y < std::min(h, h + bestDy); ++y)
    {
        for (int x = bestDx; x < lw; ++x)
        {
            float diff = 1e9f;
            int rx = 0, ry = 0;
            for (int oy = -1; oy <= 1; ++oy)
                for (int ox = -1; ox <= 1; ++ox)
                {
                    // The mean difference of the 3 x 3 patches around the two points.
                    float d = 0;
                    int n = 0;
                    for (int j = -1; j <= 1; ++j)
                        for (int i = -1; i <= 1; ++i)
                        {
                            int lx = x + i, ly = y + j, px = x - bestDx + ox + i, py = y - bestDy + oy + j;
                            if (lx < 0 || lx >= lw || ly < 0 || ly >= h || px < 0 || px >= rw || py < 0 || py >= h) continue;
                            d += std::fabs(lumaAt(l, lw, lx, ly) - lumaAt(r, rw, px, py));
                            ++n;
                        }
                    d = n ? d / n : 1e9f;
                    if (d < diff - 1e-6f || (d <= diff + 1e-6f && std::abs(ox) + std::abs(oy) < std::abs(rx) + std::abs(ry))) { diff = d; rx = ox; ry = oy; }
                }
            ++m.interestPoints;
            if (diff > kTiePointThreshold) { ++m.rejectedTiePoints; continue; }
            ++m.acceptedTiePoints;
            sx += rx * rx;
            sy += ry * ry;
        }
    }
    if (m.acceptedTiePoints)
    {
        m.xRms = std::sqrt(sx / m.acceptedTiePoints);
        m.yRms = std::sqrt(sy / m.acceptedTiePoints);
        m.lenRms = std::sqrt((sx + sy) / m.acceptedTiePoints);
    }
    *metrics = m;
    if (bestDx < 0 || m.acceptedTiePoints * 2 < m.interestPoints)
    {
        s->lastResult = kNotEnoughTiePoints;
        return fail(kFailed, "no acceptable overlap: " + std::to_string(m.acceptedTiePoints) + " of " + std::to_string(m.interestPoints) + " tie points match");
    }
    int ow = bestDx + rw;
    std::vector<float> out((size_t)ow * h * 3, 0);
    for (int y = 0; y < h; ++y)
    {
        for (int x = 0; x < ow; ++x)
        {
            bool hasL = x < lw, hasR = x >= bestDx && y - bestDy >= 0 && y - bestDy < h;
            float w = hasL && hasR ? (float)(x - bestDx + 1) / (lw - bestDx + 1) : hasR ? 1.0f : 0.0f;
            for (int c = 0; c < 3; ++c)
            {
                float lv = hasL ? l[3 * ((size_t)y * lw + x) + c] : 0, rv = hasR ? r[3 * ((size_t)(y - bestDy) * rw + x - bestDx) + c] : 0;
                out[3 * ((size_t)y * ow + x) + c] = (1 - w) * lv + w * rv;
            }
        }
    }
    int status = writeBitmap(out, ow, h, leftRep->Format, 1, allocator, 0, outRep);
    if (status != kOk) return status;
    *focalLength = meanFocalPlane ? (focalOf(*left) + focalOf(*right)) / 2 : focalOf(*left);
    s->lastResult = kSuccess;
    return kOk;
}
}

API void* CsC_CreateStitcher()
{
    return new Stitcher();
}

API int32_t CsC_DeleteStitcher(void* stitcher)
{
    delete (Stitcher*)stitcher;
    return kOk;
}

API int CsC_CalculateAverageLumaForOverlap(void* stitcher, Handle* image, int32_t* luma)
{
    RawImage* raw = imageOf(image);
    if (!stitcher || !raw) return fail(kInvalidParameter, "no stitcher or no image");
    double l;
    int status = stripLuma(*raw, nullptr, true, l);
    if (status == kOk) *luma = (int32_t)std::lround(l);
    return status;
}

API int CsC_CalculateGainForPas280Overlap(void* stitcher, Handle* left, Handle* right, double* leftGain, double* rightGain)
{
    RawImage *l = imageOf(left), *r = imageOf(right);
    if (!stitcher || !l || !r) return fail(kInvalidParameter, "no stitcher or no image");
    return overlapGains(*l, nullptr, *r, nullptr, *leftGain, *rightGain);
}

API int CsC_Stitching(void* s, Handle* left, const BitmapImageRep* leftRep, const uint8_t* leftData, Handle* right,
    const BitmapImageRep* rightRep, const uint8_t* rightData, Allocator* allocator, BitmapImageRep* out, Metrics* metrics, double* focal)
{
    return stitch((Stitcher*)s, left, leftRep, leftData, nullptr, right, rightRep, rightData, nullptr, false, 0, allocator, out, metrics, focal);
}

API int CsC_Stitching_CompensationControl(void* s, Handle* left, const BitmapImageRep* leftRep, const uint8_t* leftData, const ConvertingFlags* leftFlags,
    Handle* right, const BitmapImageRep* rightRep, const uint8_t* rightData, const ConvertingFlags* rightFlags, Allocator* allocator,
    BitmapImageRep* out, Metrics* metrics, double* focal)
{
    return stitch((Stitcher*)s, left, leftRep, leftData, leftFlags, right, rightRep, rightData, rightFlags, true, 0, allocator, out, metrics, focal);
}

API int CsC_PasPanaStitching_CompensationControl(void* s, Handle* left, const BitmapImageRep* leftRep, const uint8_t* leftData, const ConvertingFlags* leftFlags,
    Handle* right, const BitmapImageRep* rightRep, const uint8_t* rightData, const ConvertingFlags* rightFlags, int useMeanFocalPlane,
    Allocator* allocator, BitmapImageRep* out, Metrics* metrics, double* focal)
{
    return stitch((Stitcher*)s, left, leftRep, leftData, leftFlags, right, rightRep, rightData, rightFlags, true, useMeanFocalPlane, allocator, out, metrics, focal);
}

API int CsC_StitchingSetFineCalibration(void* s, SafeArray** slot)
{
    if (!s || !slot || !*slot || (*slot)->cbElements != 1) return fail(kInvalidParameter, "the fine calibration is an array of bytes");
    ((Stitcher*)s)->fineCalibration.assign((uint8_t*)(*slot)->pvData, (uint8_t*)(*slot)->pvData + (*slot)->cElements);
    return kOk;
}

API int CsC_StitchingGetFineCalibration(void* s, SafeArray** slot)
{
    if (!s || !slot) return fail(kInvalidParameter, "no stitcher");
    const std::vector<uint8_t>& bytes = ((Stitcher*)s)->fineCalibration;
    // A new block in the slot, owned by the C# object the copy back makes (see SafeArrayField).
    *slot = newSafeArray(1, (uint32_t)bytes.size(), bytes.data());
    return kOk;
}

API int CsC_StitchingGetLastResult(void* s)
{
    return s ? ((Stitcher*)s)->lastResult : kNoResult;
}
