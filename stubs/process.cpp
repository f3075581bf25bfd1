// Stand-in for the SDK's native core: decode to a Bayer buffer and a plain conversion to RGB,
// with canvas size, histograms by stage, white-balance pick, sharpness and exposure level.
// It is not the SDK's image engine: the conversion takes the active area, demosaics the RGGB
// data cell by cell, applies white-balance gains, exposure and gain when enabled, renders
// orientation, crop and scale, then the colour space and gamma (unless the linear path is on)
// and rounded corners. Sharpening, noise reduction, clarity, dehazing, curves, levels and lens
// or geometric corrections are the engine's: the image passes through them unchanged.
#include "standin.h"
#include <algorithm>
#include <cmath>

namespace {
enum { kHistogramRGBL = 2, kHistogramBayer = 3 };

struct Geometry
{
    int orientation, srcW, srcH, cropX, cropY, cropW, cropH, outW, outH;
};

int orientationOf(const RawImage& image, const ConvertingFlags* f)
{
    int mode = f ? f->orientationMode : -2;
    if (mode == -2)
    {
        const TiffTag* tag = findTag(image.capture, 256);
        mode = tag ? (int)tagNumber(*tag) : 0;
    }
    return mode >= 0 && mode <= 3 ? mode : 0;
}

// Orientation, then crop in the oriented image, then scale to the output size.
Geometry geometryOf(const RawImage& image, const ConvertingFlags* f)
{
    Geometry g;
    g.orientation = orientationOf(image, f);
    g.srcW = (int)image.active.width;
    g.srcH = (int)image.active.height;
    bool turned = g.orientation == 1 || g.orientation == 2;
    int w = turned ? g.srcH : g.srcW, h = turned ? g.srcW : g.srcH;
    g.cropX = 0; g.cropY = 0; g.cropW = w; g.cropH = h;
    if (f && f->crop && f->width > 0 && f->height > 0)
    {
        g.cropX = std::clamp(f->x, 0, w - 1);
        g.cropY = std::clamp(f->y, 0, h - 1);
        g.cropW = std::min(f->width, w - g.cropX);
        g.cropH = std::min(f->height, h - g.cropY);
    }
    g.outW = g.cropW;
    g.outH = g.cropH;
    if (f && f->scale)
    {
        if (f->scaleFactor > 0) { g.outW = (int)lround(g.cropW * f->scaleFactor); g.outH = (int)lround(g.cropH * f->scaleFactor); }
        else if (f->destWidth > 0) { g.outW = f->destWidth; g.outH = (int)lround((double)g.cropH * f->destWidth / g.cropW); }
        else if (f->destHeight > 0) { g.outH = f->destHeight; g.outW = (int)lround((double)g.cropW * f->destHeight / g.cropH); }
        g.outW = std::max(g.outW, 1);
        g.outH = std::max(g.outH, 1);
    }
    return g;
}

// The active-area position that output pixel (ox, oy) shows (pixel centres).
void toSource(const Geometry& g, double ox, double oy, double& x, double& y)
{
    double u = g.cropX + (ox + 0.5) * g.cropW / g.outW - 0.5, v = g.cropY + (oy + 0.5) * g.cropH / g.outH - 0.5;
    switch (g.orientation)
    {
    case 1: x = v; y = g.srcH - 1 - u; break;        // turned 90 degrees clockwise
    case 3: x = g.srcW - 1 - u; y = g.srcH - 1 - v; break;
    case 2: x = g.srcW - 1 - v; y = u; break;        // turned 90 degrees counterclockwise
    default: x = u; y = v;
    }
}

// Full-sensor values as the decode flags ask: clamped up to the black level, or with it taken off;
// then the masks.
int decodeSensor(const RawImage& image, const ConvertingFlags* flags, bool clamp, bool subtract, std::vector<uint16_t>& s)
{
    s = image.sensorData;
    int black = blackLevel(image);
    for (uint16_t& v : s)
    {
        v = subtract ? (uint16_t)std::max(0, v - black) : clamp ? (uint16_t)std::max<int>(v, black) : v;
    }
    return applyMasks(image, flags, subtract ? 0 : black, s);
}

float luma(const float* p)
{
    return 0.2126f * p[0] + 0.7152f * p[1] + 0.0722f * p[2];
}

// Counts a histogram of the active area's Bayer values, or of RGB plus luma (values 0..1).
void countHistogram(RawImage& image, int stage, const uint16_t* sensor, const float* rgb, int n)
{
    auto request = image.histogramRequests.find(stage);
    if (request == image.histogramRequests.end())
    {
        return;
    }
    int bins = request->second;
    std::vector<int32_t>& h = image.histograms[stage];
    if (sensor)
    {
        h.assign(bins, 0);
        const Rect& a = image.active;
        for (uint32_t y = a.y; y < a.y + a.height; ++y)
            for (uint32_t x = a.x; x < a.x + a.width; ++x)
                ++h[(size_t)sensor[(size_t)y * image.sensorWidth + x] * bins / 65536];
        image.histogramChannels[stage] = 1;
        return;
    }
    h.assign(4 * bins, 0);
    auto bin = [bins](float v) { return std::clamp((int)(v * bins), 0, bins - 1); };
    for (int i = 0; i < n; ++i)
    {
        for (int c = 0; c < 3; ++c)
            ++h[c * bins + bin(rgb[3 * i + c])];
        ++h[3 * bins + bin(luma(&rgb[3 * i]))];
    }
    image.histogramChannels[stage] = 4;
}

void countStages(RawImage& image, int from, int to, const float* rgb, int n)
{
    for (int stage = from; stage <= to; ++stage)
        countHistogram(image, stage, nullptr, rgb, n);
}

float srgbGamma(float v)
{
    return v <= 0.0031308f ? 12.92f * v : 1.055f * std::pow(v, 1 / 2.4f) - 0.055f;
}

// Converts full-sensor values to the output image; fills the bitmap and mask reps.
int convert(RawImage& image, std::vector<uint16_t> sensor, const ConvertingFlags* f, Allocator* allocator,
    BitmapImageRep* rep, BitmapImageRep* maskRep, double* focalLength)
{
    countHistogram(image, 1, sensor.data(), nullptr, 0);
    int black = blackLevel(image);
    for (uint16_t& v : sensor)
    {
        int value = f->doBlackClamp ? std::max<int>(v, black) : v;
        v = (uint16_t)(f->doRawBlackSubtract ? std::max(0, value - black) : value);
    }
    countHistogram(image, 2, sensor.data(), nullptr, 0);

    // Demosaic, one RGGB cell a pixel, of the active area.
    const Rect& a = image.active;
    int w = (int)a.width, h = (int)a.height, sw = image.sensorWidth;
    float white = 65535.0f - black;
    std::vector<float> linear((size_t)w * h * 3);
    for (int y = 0; y < h; ++y)
    {
        for (int x = 0; x < w; ++x)
        {
            int cx = std::min((a.x + x) & ~1, sw - 2), cy = std::min((a.y + y) & ~1, image.sensorHeight - 2);
            const uint16_t* p = &sensor[(size_t)cy * sw + cx];
            float* o = &linear[3 * ((size_t)y * w + x)];
            o[0] = p[0] / white;
            o[1] = (p[1] + p[sw]) / 2.0f / white;
            o[2] = p[sw + 1] / white;
        }
    }
    countStages(image, 3, 3, linear.data(), w * h);
    float gains[3] = {1, 1, 1};
    if (f->whiteBalanceGainEnabled)
    {
        gains[0] = f->whiteBalanceGainRed; gains[1] = f->whiteBalanceGainGreen; gains[2] = f->whiteBalanceGainBlue;
    }
    float scale = (f->exposureEnabled ? std::pow(2.0f, f->exposure) : 1.0f) * (f->gainEnabled ? f->gain : 1.0f);
    for (size_t i = 0; i < linear.size(); ++i)
        linear[i] *= gains[i % 3] * scale;
    countStages(image, 4, 15, linear.data(), w * h);

    Geometry g = geometryOf(image, f);
    if (checkMemory((size_t)g.outW * g.outH * (4 + (maskRep ? 1 : 0)) * std::max(1, bytesPerSample(f->outputFormat))) != kOk)
    {
        return kFailed;
    }

    // Geometry: each output pixel samples the active area bilinearly, rows shared among the
    // thread pool's threads.
    std::vector<float> out((size_t)g.outW * g.outH * 3);
    parallelFor(g.outH, [&](int first, int last) {
        for (int oy = first; oy < last; ++oy)
        {
            for (int ox = 0; ox < g.outW; ++ox)
            {
                double sx, sy;
                toSource(g, ox, oy, sx, sy);
                sx = std::clamp(sx, 0.0, w - 1.0);
                sy = std::clamp(sy, 0.0, h - 1.0);
                int x0 = (int)sx, y0 = (int)sy, x1 = std::min(x0 + 1, w - 1), y1 = std::min(y0 + 1, h - 1);
                float fx = (float)(sx - x0), fy = (float)(sy - y0);
                for (int c = 0; c < 3; ++c)
                {
                    auto at = [&](int x, int y) { return linear[3 * ((size_t)y * w + x) + c]; };
                    out[3 * ((size_t)oy * g.outW + ox) + c] = (at(x0, y0) * (1 - fx) + at(x1, y0) * fx) * (1 - fy) + (at(x0, y1) * (1 - fx) + at(x1, y1) * fx) * fy;
                }
            }
        }
    });

    // Colour space and gamma.
    bool adobe = f->outputColorSpace == 2;
    bool gamma = !f->enableLinearPath || f->linearPathType == 1;
    for (size_t i = 0; i < out.size(); i += 3)
    {
        float* p = &out[i];
        if (adobe)
        {
            float r = 0.7152f * p[0] + 0.2848f * p[1], gr = p[1], b = 0.0412f * p[1] + 0.9588f * p[2];
            p[0] = r; p[1] = gr; p[2] = b;
        }
        for (int c = 0; gamma && c < 3; ++c)
            p[c] = p[c] <= 0 ? 0 : adobe ? std::pow(p[c], 256 / 563.0f) : srgbGamma(p[c]);
    }
    countStages(image, 16, 21, out.data(), g.outW * g.outH);

    // The mask marks exposure warnings (luma outside the thresholds) and clipped channels.
    std::vector<float> mask((size_t)g.outW * g.outH * 3, 0);
    int radius = image.roundCornerRadius;
    for (int y = 0; y < g.outH; ++y)
    {
        for (int x = 0; x < g.outW; ++x)
        {
            size_t i = (size_t)y * g.outW + x;
            float* p = &out[3 * i];
            float l = luma(p);
            int clipped = (p[0] >= 1) + (p[1] >= 1) + (p[2] >= 1);
            bool marked = (f->exposureWarningMaskEnabled && (l > f->exposureWarningThresholdOver || l < f->exposureWarningThresholdUnder)) ||
                (f->clipWarningMaskEnabled && clipped >= std::max(1, f->clipWarningCount));
            std::fill(&mask[3 * i], &mask[3 * i] + 3, marked ? 1.0f : 0.0f);
            int dx = std::max({radius - x, x - (g.outW - 1 - radius), 0}), dy = std::max({radius - y, y - (g.outH - 1 - radius), 0});
            if (radius > 0 && dx > 0 && dy > 0 && dx * dx + dy * dy > radius * radius)
                std::fill(p, p + 3, 0.0f);
        }
    }

    rep->ColorSpace = adobe ? 2 : 1;
    int status = writeBitmap(out, g.outW, g.outH, f->outputFormat, rep->ColorSpace, allocator, 0, rep);
    if (status == kOk && maskRep)
    {
        status = writeBitmap(mask, g.outW, g.outH, formatFromCode(5), 1, allocator, 1, maskRep);
    }
    const TiffTag* focal = findTag(image.exif, 37386);
    *focalLength = focal ? tagNumber(*focal) : 0;
    return status;
}

double exposureValue(const RawImage& image)
{
    const TiffTag *n = findTag(image.exif, 33437), *t = findTag(image.exif, 33434), *iso = findTag(image.exif, 34855);
    if (!n || !t || tagNumber(*t) <= 0 || tagNumber(*n) <= 0)
    {
        return NAN;
    }
    return std::log2(tagNumber(*n) * tagNumber(*n) / tagNumber(*t)) + (iso && tagNumber(*iso) > 0 ? std::log2(100 / tagNumber(*iso)) : 0);
}
}

int blackLevel(const RawImage& image)
{
    const TiffTag* tag = findTag(image.sensor, 50714);
    return tag ? (int)tagNumber(*tag) : 0;
}

int renderImage(RawImage& image, const ConvertingFlags* flags, std::vector<float>& rgb, int& w, int& h)
{
    ConvertingFlags f = {};
    f.orientationMode = 0;
    f.outputColorSpace = 1;
    if (flags) f = *flags;
    f.outputFormat = formatFromCode(11);
    f.doRawBlackSubtract = 1;
    f.doBlackClamp = 0;
    Allocator native = {};
    native.mUsesNativeMemory = 1;
    BitmapImageRep rep = {};
    double focal;
    auto saved = image.histogramRequests;
    image.histogramRequests.clear();
    std::vector<uint16_t> sensor;
    int status = decodeSensor(image, &f, true, false, sensor);
    if (status == kOk) status = convert(image, sensor, &f, &native, &rep, nullptr, &focal);
    image.histogramRequests = saved;
    if (status == kOk)
    {
        w = rep.Width;
        h = rep.Height;
        rgb.assign((float*)native.mNativeReference[0], (float*)native.mNativeReference[0] + (size_t)w * h * 3);
    }
    trackedFree(native.mNativeReference[0]);
    return status;
}

API int CsC_DecodeToBuffer(Handle* handle, const uint8_t* decodeFlags, const ConvertingFlags* flags, Allocator* allocator, BitmapImageRep* rep)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    std::vector<uint16_t> s;
    int status = decodeSensor(*image, flags, decodeFlags[0] == 1, decodeFlags[1] == 1, s);
    if (status != kOk) return status;
    describeBitmap(rep, image->sensorWidth, image->sensorHeight, formatFromCode(10));
    if (checkMemory(s.size() * 2) != kOk) return kFailed;
    memcpy(allocOutput(allocator, s.size() * 2), s.data(), s.size() * 2);
    return kOk;
}

API int CsC_ProcessFromFileToRGB(Handle* handle, const uint8_t* decodeFlags, const ConvertingFlags* flags, Allocator* allocator,
    BitmapImageRep* rep, BitmapImageRep* maskRep, double* focalLength, int32_t)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    std::vector<uint16_t> s;
    int status = decodeSensor(*image, flags, decodeFlags[0] == 1, decodeFlags[1] == 1, s);
    return status == kOk ? convert(*image, s, flags, allocator, rep, maskRep, focalLength) : status;
}

API int CsC_ProcessFromBuffer(Handle* handle, const BitmapImageRep* bayerRep, const uint16_t* bayerData, int64_t byteSize,
    const ConvertingFlags* flags, Allocator* allocator, BitmapImageRep* rep, BitmapImageRep* maskRep, double* focalLength, int32_t)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    size_t n = (size_t)image->sensorWidth * image->sensorHeight;
    if (bayerRep->Width != image->sensorWidth || bayerRep->Height != image->sensorHeight || byteSize < (int64_t)n * 2)
    {
        return fail(kInvalidParameter, "the Bayer buffer must hold the whole sensor of this image");
    }
    return convert(*image, std::vector<uint16_t>(bayerData, bayerData + n), flags, allocator, rep, maskRep, focalLength);
}

API int CsC_GetCanvasSize(Handle* handle, const ConvertingFlags* flags, int32_t* width, int32_t* height)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    Geometry g = geometryOf(*image, flags);
    *width = g.outW;
    *height = g.outH;
    return kOk;
}

API int32_t CsC_RequestHistogram(Handle* handle, int stage, int bins)
{
    RawImage* image = imageOf(handle);
    if (!image || stage < 1 || stage > 21 || bins < 1 || image->histogramRequests.count(stage)) return 0;
    image->histogramRequests[stage] = bins;
    return 1;
}

API int32_t CsC_RemoveHistogram(Handle* handle, int stage)
{
    RawImage* image = imageOf(handle);
    if (!image) return 0;
    image->histograms.erase(stage);
    return image->histogramRequests.erase(stage) > 0;
}

API int32_t CsC_GetHistogramInfo(Handle* handle, int stage, int32_t* type, int32_t* bins, int32_t* channels)
{
    RawImage* image = imageOf(handle);
    if (!image || !image->histograms.count(stage)) return 0;
    *channels = image->histogramChannels[stage];
    *type = *channels == 1 ? kHistogramBayer : kHistogramRGBL;
    *bins = (int32_t)image->histograms[stage].size() / *channels;
    return 1;
}

API int32_t CsC_GetHistogramData(Handle* handle, int stage, int32_t* data, int dataSize, int32_t cumulative)
{
    RawImage* image = imageOf(handle);
    if (!image || !image->histograms.count(stage)) return 0;
    const std::vector<int32_t>& h = image->histograms[stage];
    int bins = (int)h.size() / image->histogramChannels[stage];
    size_t n = std::min(h.size(), (size_t)std::max(dataSize, 0) / 4);
    for (size_t i = 0; i < n; ++i)
        data[i] = h[i] + (cumulative && i % bins ? data[i - 1] : 0);
    return 1;
}

API int CsC_PickWhiteBalanceGain(Handle* handle, const ConvertingFlags* flags, const double* point, int radius, double* color)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    // The mean of the linear image around the point, before white balance and exposure.
    ConvertingFlags f = *flags;
    f.whiteBalanceGainEnabled = 0;
    f.exposureEnabled = 0;
    f.gainEnabled = 0;
    f.enableLinearPath = 1;
    f.linearPathType = 0;
    f.outputColorSpace = 1;
    std::vector<float> rgb;
    int w, h;
    int status = renderImage(*image, &f, rgb, w, h);
    if (status != kOk) return status;
    double sum[3] = {0, 0, 0};
    int n = 0;
    for (int y = std::max(0, (int)point[1] - radius); y <= std::min(h - 1, (int)point[1] + radius); ++y)
        for (int x = std::max(0, (int)point[0] - radius); x <= std::min(w - 1, (int)point[0] + radius); ++x, ++n)
            for (int c = 0; c < 3; ++c)
                sum[c] += rgb[3 * ((size_t)y * w + x) + c];
    if (n == 0 || sum[0] <= 0 || sum[2] <= 0)
    {
        return fail(kInvalidParameter, "no usable pixels around the picked point");
    }
    color[0] = sum[1] / sum[0];
    color[1] = 1;
    color[2] = sum[1] / sum[2];
    color[3] = 1;
    return kOk;
}

API int CsC_ComputeSharpnessOnRegion(Handle* handle, Allocator* allocator, BitmapImageRep* heatMap, const uint8_t* param, float* output)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    Rect roi;
    memcpy(&roi, param + 4, sizeof roi);
    // The luma of the active area, tiles of 8 x 8 pixels over the region; the measure is the mean
    // absolute difference to the right and lower neighbours.
    std::vector<float> rgb;
    int w, h;
    int status = renderImage(*image, nullptr, rgb, w, h);
    if (status != kOk) return status;
    int x0 = std::max(roi.x, 0), y0 = std::max(roi.y, 0);
    int x1 = std::min<int>(roi.x + (int)roi.width, w - 1), y1 = std::min<int>(roi.y + (int)roi.height, h - 1);
    if (x1 <= x0 || y1 <= y0)
    {
        return fail(kInvalidParameter, "the region lies outside the image");
    }
    const int tile = 8;
    int tw = (x1 - x0 + tile - 1) / tile, th = (y1 - y0 + tile - 1) / tile;
    std::vector<double> sums((size_t)tw * th, 0), counts((size_t)tw * th, 0);
    double total = 0;
    for (int y = y0; y < y1; ++y)
    {
        for (int x = x0; x < x1; ++x)
        {
            float l = luma(&rgb[3 * ((size_t)y * w + x)]);
            double g = std::fabs(luma(&rgb[3 * ((size_t)y * w + x + 1)]) - l) + std::fabs(luma(&rgb[3 * ((size_t)(y + 1) * w + x)]) - l);
            size_t t = (size_t)((y - y0) / tile) * tw + (x - x0) / tile;
            sums[t] += g;
            counts[t] += 1;
            total += g;
        }
    }
    // The score of a mean gradient: 0 for a flat region, towards 100 for a sharp one (50 at 0.05).
    auto score = [](double g) { return (float)(100 * g / (g + 0.05)); };
    std::vector<float> tiles(sums.size());
    for (size_t t = 0; t < tiles.size(); ++t)
        tiles[t] = score(sums[t] / counts[t]);
    std::vector<float> sorted = tiles;
    std::nth_element(sorted.begin(), sorted.begin() + sorted.size() / 2, sorted.end());
    output[0] = sorted[sorted.size() / 2];
    output[1] = score(total / ((double)(x1 - x0) * (y1 - y0)));
    if (param[0] == 1 && heatMap)
    {
        // A tile a pixel, in five levels from black (fully sharp) to red (fully not sharp).
        std::vector<float> rgb(tiles.size() * 3, 0);
        for (size_t t = 0; t < tiles.size(); ++t)
            rgb[3 * t] = std::round((100 - tiles[t]) / 25) / 4;
        return writeBitmap(rgb, tw, th, formatFromCode(1), 1, allocator, 0, heatMap);
    }
    return kOk;
}

API int CsC_SetRoundCornerRadius(Handle* handle, int radius)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    if (radius < 0)
    {
        return fail(kInvalidParameter, "the corner radius must not be negative");
    }
    image->roundCornerRadius = radius;
    return kOk;
}

API int CsC_GetExposureLevelAsInFirmware(Handle* handle, double* value, int inFstops)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    // The exposure value at ISO 100 from FNumber, ExposureTime and ISO; as a linear level, the
    // light it lets in relative to EV 0.
    double ev = exposureValue(*image);
    if (std::isnan(ev))
    {
        return fail(kNoSuchData, "the image has no FNumber and ExposureTime");
    }
    *value = inFstops ? ev : std::pow(2.0, -ev);
    return kOk;
}
