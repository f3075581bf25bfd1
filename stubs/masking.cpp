// Stand-in for the SDK's native core: gain and offset masks attached to an image.
#include "standin.h"
#include <algorithm>
#include <cmath>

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

void applyMasks(const RawImage& image, std::vector<uint16_t>& sensor)
{
    bool gain = !image.gainMask[0].empty(), offset = !image.offsetMask[0].empty();
    if (!gain && !offset)
    {
        return;
    }
    int sw = image.sensorWidth, sh = image.sensorHeight;
    for (int y = 0; y < sh; ++y)
    {
        for (int x = 0; x < sw; ++x)
        {
            int c = (y & 1) + (x & 1);
            double v = sensor[(size_t)y * sw + x];
            if (gain) v *= sampleMask(image.gainMask, image.gainMaskWidth, image.gainMaskHeight, sw, sh, x, y, c);
            if (offset) v += sampleMask(image.offsetMask, image.offsetMaskWidth, image.offsetMaskHeight, sw, sh, x, y, c);
            sensor[(size_t)y * sw + x] = (uint16_t)std::clamp(std::lround(v), 0L, 65535L);
        }
    }
}
