// Stand-in for the SDK's native core: Bayer-buffer gain, offset and polynomial operations, gain
// masks (generation, files, attaching them to an image) and downsampling.
//
// The stand-in's mask file: the text line "GainMask 1 <gridType> <width> <height> <planes>\n"
// (gridType 0 center, 1 corner; planes 1 for one gain for every colour, 3 for R, G, B), then the
// planes, each width * height little-endian float32 values in rows.
#include "standin.h"
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <fstream>

namespace {
// The mask value for sensor position (x, y) of colour plane c, bilinear over the mask grid.
float sampleMask(const std::vector<float>* planes, int mw, int mh, int sw, int sh, int x, int y, int c)
{
    const std::vector<float>& plane = planes[c].empty() ? planes[0] : planes[c];
    double gx = std::clamp((x + 0.5) * mw / sw - 0.5, 0.0, mw - 1.0), gy = std::clamp((y + 0.5) * mh / sh - 0.5, 0.0, mh - 1.0);
    int x0 = (int)gx, y0 = (int)gy, x1 = std::min(x0 + 1, mw - 1), y1 = std::min(y0 + 1, mh - 1);
    double fx = gx - x0, fy = gy - y0;
    auto at = [&](int px, int py) { return plane[(size_t)py * mw + px]; };
    return (float)((at(x0, y0) * (1 - fx) + at(x1, y0) * fx) * (1 - fy) + (at(x0, y1) * (1 - fx) + at(x1, y1) * fx) * fy);
}
}


namespace {
struct Mask
{
    int gridType = 0, width = 0, height = 0;
    std::vector<float> planes[3];
};

struct GainMaskGenerator
{
    int maskType = 0;
    float scale = 1;
    bool dustFix = false;
};

struct GainAndOffsetOutput
{
    int type, width, height;
    int gainWidth = 0, gainHeight = 0, offsetWidth = 0, offsetHeight = 0;
    std::vector<float> gain[3], offset[3];
};

bool readMask(const std::string& path, Mask& mask, std::string& error)
{
    std::ifstream in(path, std::ios::binary);
    std::string header;
    int planes = 0;
    if (!std::getline(in, header) || sscanf(header.c_str(), "GainMask 1 %d %d %d %d", &mask.gridType, &mask.width, &mask.height, &planes) != 4 ||
        (planes != 1 && planes != 3) || mask.width <= 0 || mask.height <= 0)
    {
        error = "not a gain mask file: " + path;
        return false;
    }
    for (int c = 0; c < planes; ++c)
    {
        mask.planes[c].resize((size_t)mask.width * mask.height);
        in.read((char*)mask.planes[c].data(), mask.planes[c].size() * 4);
    }
    if (!in)
    {
        error = "the gain mask file is cut short: " + path;
        return false;
    }
    return true;
}

// Fills the bayer buffer's sites with black + (value - black) * gain + offset; each mask has one
// value a sensor site (full size) or a coarse grid that is interpolated bilinearly.
void gainAndOffset(const BitmapImageRep* rep, uint16_t* data, const std::vector<float>* gain, int gw, int gh,
    const std::vector<float>* offset, int ow, int oh, int black = 0)
{
    int sw = rep->Width, sh = rep->Height;
    for (int y = 0; y < sh; ++y)
    {
        for (int x = 0; x < sw; ++x)
        {
            int c = (y & 1) + (x & 1);
            double v = data[(size_t)y * sw + x];
            if (gain && !gain[0].empty()) v = black + (v - black) * sampleMask(gain, gw, gh, sw, sh, x, y, c);
            if (offset && !offset[0].empty()) v += sampleMask(offset, ow, oh, sw, sh, x, y, c);
            data[(size_t)y * sw + x] = (uint16_t)std::clamp(std::lround(v), 0L, 65535L);
        }
    }
}

// The planes of a float bitmap: one a channel, in the pixel's channel order.
void planesOf(const BitmapImageRep* rep, const float* data, std::vector<float>* planes)
{
    int n = rep->Width * rep->Height, channels = std::max<int>(rep->SamplesPerPixel, 1);
    for (int c = 0; c < std::min(channels, 3); ++c)
    {
        planes[c].resize(n);
        for (int i = 0; i < n; ++i)
            planes[c][i] = data[(size_t)i * channels + c];
    }
}

bool isBayer16(const BitmapImageRep* rep)
{
    return rep->Width >= 2 && rep->Height >= 2 && rep->BitsPerSample == 16 && rep->SamplesPerPixel == 1;
}

}

int applyMasks(const RawImage& image, const ConvertingFlags* flags, int black, std::vector<uint16_t>& sensor)
{
    // The masks attached to the image, each unless the flags name a file in its place.
    const std::vector<float>* planes[2] = {image.gainMask, image.offsetMask};
    int sizes[2][2] = {{image.gainMaskWidth, image.gainMaskHeight}, {image.offsetMaskWidth, image.offsetMaskHeight}};
    Mask named[2];
    const SafeArray* names[2] = {flags ? flags->gainMaskFileName : nullptr, flags ? flags->offsetMaskFileName : nullptr};
    for (int k = 0; k < 2; ++k)
    {
        // The file name as ConvertConfig stores it: UTF-16 code units, no terminator.
        std::u16string name;
        for (uint32_t i = 0; names[k] && i < names[k]->cElements; ++i)
            name += ((const char16_t*)names[k]->pvData)[i];
        if (name.empty())
            continue;
        std::string error;
        if (!readMask(fromUtf16(name.c_str()), named[k], error))
        {
            return fail(kInvalidParameter, error);
        }
        planes[k] = named[k].planes;
        sizes[k][0] = named[k].width;
        sizes[k][1] = named[k].height;
    }
    BitmapImageRep rep = {};
    rep.Width = image.sensorWidth;
    rep.Height = image.sensorHeight;
    gainAndOffset(&rep, sensor.data(), planes[0], sizes[0][0], sizes[0][1], planes[1], sizes[1][0], sizes[1][1], black);
    return kOk;
}

API int CsC_BayerGainAndOffset(const BitmapImageRep* bayerRep, uint16_t* bayer, const BitmapImageRep* gainRep, const float* gain,
    const BitmapImageRep* offsetRep, const float* offset)
{
    if (!isBayer16(bayerRep))
    {
        return fail(kInvalidParameter, "the buffer is not 16-bit Bayer data");
    }
    std::vector<float> gains[3], offsets[3];
    planesOf(gainRep, gain, gains);
    planesOf(offsetRep, offset, offsets);
    gainAndOffset(bayerRep, bayer, gains, gainRep->Width, gainRep->Height, offsets, offsetRep->Width, offsetRep->Height);
    return kOk;
}

API int CsC_BayerTransform2(const BitmapImageRep* rep, uint16_t* bayer, float ax, float bx, float cx, float ay, float by, float cy);

// Multiplies each Bayer site by a*t^2 + b*t + c, t being the site's position along the axis
// (0 x, 1 y) normalized to 0..1 over the sensor, as ConvertConfig's normalized polynomial
// transform; so a = b = 0, c = 1 is the identity.
API int CsC_BayerTransform(const BitmapImageRep* rep, uint16_t* bayer, float a, float b, float c, int axis)
{
    if (axis != 0 && axis != 1)
    {
        return fail(kInvalidParameter, "the axis is 0 (x) or 1 (y)");
    }
    return axis == 0 ? CsC_BayerTransform2(rep, bayer, a, b, c, 0, 0, 1) : CsC_BayerTransform2(rep, bayer, 0, 0, 1, a, b, c);
}

// Multiplies each Bayer site by (ax*x^2 + bx*x + cx) * (ay*y^2 + by*y + cy), x and y normalized
// to 0..1 over the sensor.
API int CsC_BayerTransform2(const BitmapImageRep* rep, uint16_t* bayer, float ax, float bx, float cx, float ay, float by, float cy)
{
    if (!isBayer16(rep))
    {
        return fail(kInvalidParameter, "the buffer is not 16-bit Bayer data");
    }
    for (int y = 0; y < rep->Height; ++y)
    {
        double ty = (double)y / (rep->Height - 1), fy = ay * ty * ty + by * ty + cy;
        for (int x = 0; x < rep->Width; ++x)
        {
            double tx = (double)x / (rep->Width - 1);
            uint16_t& v = bayer[(size_t)y * rep->Width + x];
            v = (uint16_t)std::clamp(std::lround(v * fy * (ax * tx * tx + bx * tx + cx)), 0L, 65535L);
        }
    }
    return kOk;
}

API int CsC_GainAndOffsetBayerOutput_Allocate(Handle* handle, int type, int width, int height)
{
    if ((type != 0 && type != 1) || width < 2 || height < 2)
    {
        return fail(kInvalidParameter, "the type is Coarse or FullSize, over a sensor of at least 2 x 2");
    }
    handle->mHandle = new GainAndOffsetOutput{type, width, height};
    return kOk;
}

API int CsC_GainAndOffsetBayerOutput_Deallocate(Handle* handle)
{
    return releaseHandle<GainAndOffsetOutput>(handle);
}

static int setPlanes(Handle* handle, const BitmapImageRep* rep, const float* data, int channel, bool isGain)
{
    GainAndOffsetOutput* out = handle ? (GainAndOffsetOutput*)handle->mHandle : nullptr;
    if (!out || channel < 0 || channel > 3 || rep->SamplesPerPixel != 1)
    {
        return fail(kInvalidParameter, "a one-channel mask for channel 0 (red), 1 (green), 2 (blue) or 3 (RGB)");
    }
    if (out->type == 1 && (rep->Width != out->width || rep->Height != out->height))
    {
        return fail(kInvalidParameter, "a FullSize mask must have the sensor's size");
    }
    std::vector<float>* planes = isGain ? out->gain : out->offset;
    (isGain ? out->gainWidth : out->offsetWidth) = rep->Width;
    (isGain ? out->gainHeight : out->offsetHeight) = rep->Height;
    for (int c = 0; c < 3; ++c)
    {
        if (channel == 3 || channel == c)
            planes[c].assign(data, data + (size_t)rep->Width * rep->Height);
        else if (planes[c].size() != (size_t)rep->Width * rep->Height)
            planes[c].assign((size_t)rep->Width * rep->Height, isGain ? 1.0f : 0.0f);
    }
    return kOk;
}

API int CsC_GainAndOffsetBayerOutput_SetGainBitmap(Handle* handle, const BitmapImageRep* rep, const float* data, int channel)
{
    return setPlanes(handle, rep, data, channel, true);
}

API int CsC_GainAndOffsetBayerOutput_SetOffsetBitmap(Handle* handle, const BitmapImageRep* rep, const float* data, int channel)
{
    return setPlanes(handle, rep, data, channel, false);
}

API int CsC_GainAndOffsetBayerOutput_Apply(Handle* handle, const BitmapImageRep* rep, uint16_t* bayer, int interpolation)
{
    GainAndOffsetOutput* out = handle ? (GainAndOffsetOutput*)handle->mHandle : nullptr;
    if (!out || !isBayer16(rep) || rep->Width != out->width || rep->Height != out->height || interpolation != 1)
    {
        return fail(kInvalidParameter, "the buffer must have the allocated sensor size, with bilinear interpolation");
    }
    gainAndOffset(rep, bayer, out->gain, out->gainWidth, out->gainHeight, out->offset, out->offsetWidth, out->offsetHeight);
    return kOk;
}

API int CsC_GainAndOffsetBayerOutput_GetType(Handle* handle, int32_t* type)
{
    GainAndOffsetOutput* out = handle ? (GainAndOffsetOutput*)handle->mHandle : nullptr;
    if (!out) return fail(kInvalidParameter, "the gain and offset output is not allocated");
    *type = out->type;
    return kOk;
}

API int CsC_GainMaskGen_Create(void** handle)
{
    *handle = new GainMaskGenerator();
    return kOk;
}

API int CsC_GainMaskGen_Dealloc(void* handle)
{
    delete (GainMaskGenerator*)handle;
    return kOk;
}

API int CsC_GainMaskGen_SetMaskType(void* handle, int type)
{
    if (type != 0 && type != 1) return fail(kInvalidParameter, "the masking type is Luma (0) or Separate_RGB (1)");
    ((GainMaskGenerator*)handle)->maskType = type;
    return kOk;
}

API int CsC_GainMaskGen_GetMaskType(void* handle, int32_t* type)
{
    *type = ((GainMaskGenerator*)handle)->maskType;
    return kOk;
}

API int CsC_GainMaskGen_SetScaleFactor(void* handle, float scale)
{
    if (!(scale > 0)) return fail(kInvalidParameter, "the scale factor must be positive");
    ((GainMaskGenerator*)handle)->scale = scale;
    return kOk;
}

API int CsC_GainMaskGen_GetScaleFactor(void* handle, float* scale)
{
    *scale = ((GainMaskGenerator*)handle)->scale;
    return kOk;
}

API int CsC_GainMaskGen_SetEnableDustFix(void* handle, int32_t enable)
{
    ((GainMaskGenerator*)handle)->dustFix = enable != 0;
    return kOk;
}

API int CsC_GainMaskGen_GetEnableDustFix(void* handle, int32_t* enable)
{
    *enable = ((GainMaskGenerator*)handle)->dustFix;
    return kOk;
}

// Writes the gains that flatten the image's brightness: the sensor (black level off) in cells
// of 2 x 2 Bayer cells, each cell's gain the plane's mean over the cell's mean, times the scale
// factor; the dust fix replaces a gain more than 10% outside the range of its 3 x 3 neighbours
// by their median.
API int CsC_GainMaskGen_Compute(Handle* imageHandle, void* handle, const char* path)
{
    RawImage* image = imageOf(imageHandle);
    if (!image) return kInvalidParameter;
    const GainMaskGenerator& gen = *(GainMaskGenerator*)handle;
    const int cell = 4;
    int sw = image->sensorWidth, sh = image->sensorHeight, mw = std::max(sw / cell, 1), mh = std::max(sh / cell, 1), planes = gen.maskType == 1 ? 3 : 1;
    int black = blackLevel(*image);
    std::vector<double> sums[3], counts[3];
    double total[3] = {0, 0, 0}, totalCount[3] = {0, 0, 0};
    for (int c = 0; c < planes; ++c)
    {
        sums[c].assign((size_t)mw * mh, 0);
        counts[c].assign((size_t)mw * mh, 0);
    }
    for (int y = 0; y < sh; ++y)
    {
        for (int x = 0; x < sw; ++x)
        {
            int c = planes == 3 ? (y & 1) + (x & 1) : 0;
            double v = std::max(0, image->sensorData[(size_t)y * sw + x] - black);
            size_t i = (size_t)std::min(y / cell, mh - 1) * mw + std::min(x / cell, mw - 1);
            sums[c][i] += v;
            counts[c][i] += 1;
            total[c] += v;
            totalCount[c] += 1;
        }
    }
    Mask mask;
    mask.width = mw;
    mask.height = mh;
    for (int c = 0; c < planes; ++c)
    {
        double mean = total[c] / totalCount[c];
        mask.planes[c].resize((size_t)mw * mh);
        for (size_t i = 0; i < mask.planes[c].size(); ++i)
            mask.planes[c][i] = (float)(sums[c][i] > 0 ? gen.scale * mean * counts[c][i] / sums[c][i] : gen.scale);
        if (gen.dustFix)
        {
            std::vector<float> fixed = mask.planes[c];
            for (int y = 0; y < mh; ++y)
            {
                for (int x = 0; x < mw; ++x)
                {
                    std::vector<float> around;
                    for (int dy = -1; dy <= 1; ++dy)
                        for (int dx = -1; dx <= 1; ++dx)
                            if ((dx || dy) && x + dx >= 0 && x + dx < mw && y + dy >= 0 && y + dy < mh)
                                around.push_back(mask.planes[c][(size_t)(y + dy) * mw + x + dx]);
                    if (around.empty())
                        continue;
                    std::sort(around.begin(), around.end());
                    float median = around[around.size() / 2], margin = 0.1f * median;
                    float& v = fixed[(size_t)y * mw + x];
                    if (v < around.front() - margin || v > around.back() + margin) v = median;
                }
            }
            mask.planes[c] = fixed;
        }
    }
    std::ofstream out(path, std::ios::binary);
    out << "GainMask 1 " << mask.gridType << " " << mw << " " << mh << " " << planes << "\n";
    for (int c = 0; c < planes; ++c)
        out.write((const char*)mask.planes[c].data(), mask.planes[c].size() * 4);
    if (!out)
    {
        return fail(kFailed, std::string("cannot write the gain mask file ") + path);
    }
    return kOk;
}

API int CsC_MaskingCreateFromFile(const char* path, Handle* handle)
{
    Mask* mask = new Mask();
    std::string error;
    if (!readMask(path, *mask, error))
    {
        delete mask;
        return fail(kInvalidParameter, error);
    }
    handle->mHandle = mask;
    return kOk;
}

API int CsC_MaskingDealloc(Handle* handle)
{
    return releaseHandle<Mask>(handle);
}

static int attachMask(Handle* imageHandle, Handle* maskHandle, bool isGain)
{
    RawImage* image = imageOf(imageHandle);
    if (!image) return kInvalidParameter;
    const Mask* mask = maskHandle ? (const Mask*)maskHandle->mHandle : nullptr;
    if (!mask) return fail(kInvalidParameter, "the mask is empty");
    for (int c = 0; c < 3; ++c)
        (isGain ? image->gainMask : image->offsetMask)[c] = mask->planes[c];
    (isGain ? image->gainMaskWidth : image->offsetMaskWidth) = mask->width;
    (isGain ? image->gainMaskHeight : image->offsetMaskHeight) = mask->height;
    return kOk;
}

API int CsC_RawImage_SetGainMask(Handle* image, Handle* mask)
{
    return attachMask(image, mask, true);
}

API int CsC_RawImage_SetOffsetMask(Handle* image, Handle* mask)
{
    return attachMask(image, mask, false);
}

API int CsC_BitmapLoadFromFile(const char* path, Allocator* allocator, BitmapImageRep* red, BitmapImageRep* green, BitmapImageRep* blue, int32_t* gridType)
{
    Mask mask;
    std::string error;
    if (!readMask(path, mask, error))
    {
        return fail(kInvalidParameter, error);
    }
    BitmapFormatRep format = {9999, 5, 1, 0, {999, 0, 0, 0, 0}, kBoundary};
    BitmapImageRep* reps[3] = {red, green, blue};
    for (int c = 0; c < 3; ++c)
    {
        const std::vector<float>& plane = mask.planes[c].empty() ? mask.planes[0] : mask.planes[c];
        describeBitmap(reps[c], mask.width, mask.height, format);
        memcpy(allocOutput(allocator, plane.size() * 4), plane.data(), plane.size() * 4);
    }
    *gridType = mask.gridType;
    return kOk;
}

// Averages blocks of k x k pixels, sample by sample, k the smallest whole factor that brings the
// longer side within maxDimension; the output keeps the input's format.
API int CsC_DownsampleBitmap(const BitmapImageRep* input, const uint8_t* data, int32_t maxDimension, BitmapImageRep* output, Allocator* allocator)
{
    int bytes = bytesPerSample(input->Format), channels = input->SamplesPerPixel, w = input->Width, h = input->Height;
    if (!data || maxDimension < 1 || bytes == 0 || channels == 0 || w < 1 || h < 1)
    {
        return fail(kInvalidParameter, "downsampling needs a bitmap and a positive maximum dimension");
    }
    int k = (std::max(w, h) + maxDimension - 1) / maxDimension, ow = std::max(w / k, 1), oh = std::max(h / k, 1);
    *output = *input;
    output->Width = ow;
    output->Height = oh;
    output->Stride = ow * channels * bytes;
    output->ByteSize = (int64_t)output->Stride * oh;
    output->SourceCrop = Rect{0, 0, (uint32_t)ow, (uint32_t)oh, kBoundary};
    output->Format.boundaryCheck = kBoundary;
    output->boundaryCheck = kBoundary;
    uint8_t* out = (uint8_t*)allocOutput(allocator, (size_t)output->ByteSize);
    for (int y = 0; y < oh; ++y)
        for (int x = 0; x < ow; ++x)
            for (int c = 0; c < channels; ++c)
            {
                double sum = 0;
                int n = 0;
                for (int by = y * k; by < std::min(h, (y + 1) * k); ++by)
                    for (int bx = x * k; bx < std::min(w, (x + 1) * k); ++bx, ++n)
                        sum += readSample(data + sampleOffset(input, input->Format, bx, by, c), input->Format.bitDepth);
                writeSample(out + sampleOffset(output, output->Format, x, y, c), input->Format.bitDepth, sum / n);
            }
    return kOk;
}
