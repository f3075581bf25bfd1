// Stand-in for the SDK's native core: opening the stand-in's raw file and reading what it carries.
//
// The stand-in's raw file is a little-endian TIFF:
// - IFD0: the preview, 8-bit RGB (256 width, 257 height, 258 bits 8,8,8, 259 compression 1,
//   262 photometric 2, 273/279 strips, 277 samples 3), the TIFF tags of the camera (271 Make,
//   272 Model, ...), 700 XMP as BYTE, and the pointers 330 (SubIFD), 34665 (Exif IFD),
//   34853 (GPS IFD) and 65000 (CaptureTagIFD, the stand-in's own).
// - SubIFD: the sensor data, 16-bit CFA in an RGGB pattern (258 16, 262 32803, 277 1,
//   33421 2,2, 33422 0,1,1,2), with 50829 ActiveArea (top, left, bottom, right) and
//   50714 BlackLevel where present.
// - Exif and GPS IFDs as TIFF and Exif define them; the CaptureTagIFD holds the capture tags
//   (TagType.CaptureTag) as ordinary entries.
#include "standin.h"
#include <cmath>
#include <cstdio>
#include <cstdlib>
#include <fstream>
#include <regex>
#include <sstream>

namespace {
const uint16_t kSubIfd = 330, kExifIfd = 34665, kGpsIfd = 34853, kCaptureIfd = 65000;

struct Reader
{
    const uint8_t* data;
    size_t size;
    bool ok = true;
    uint32_t u32(size_t at) { if (at + 4 > size) { ok = false; return 0; } uint32_t v; memcpy(&v, data + at, 4); return v; }
    uint16_t u16(size_t at) { if (at + 2 > size) { ok = false; return 0; } uint16_t v; memcpy(&v, data + at, 2); return v; }
};

bool readIfd(Reader& r, uint32_t offset, Ifd& ifd)
{
    uint16_t n = r.u16(offset);
    for (uint32_t i = 0; r.ok && i < n; ++i)
    {
        size_t at = offset + 2 + 12 * i;
        TiffTag tag;
        tag.type = r.u16(at + 2);
        tag.count = r.u32(at + 4);
        size_t bytes = (size_t)typeSize(tag.type) * tag.count;
        size_t from = bytes <= 4 ? at + 8 : r.u32(at + 8);
        if (typeSize(tag.type) == 0 || from + bytes > r.size || from + bytes < from)
        {
            return false;
        }
        tag.data.assign(r.data + from, r.data + from + bytes);
        ifd[r.u16(at)] = tag;
    }
    return r.ok;
}

uint32_t take(Ifd& ifd, uint16_t id)
{
    auto it = ifd.find(id);
    uint32_t v = it == ifd.end() ? 0 : (uint32_t)tagNumber(it->second);
    ifd.erase(id);
    return v;
}

// The strips of an IFD, joined; the strip tags are taken out of the IFD.
bool readStrips(Reader& r, Ifd& ifd, std::vector<uint8_t>& out)
{
    auto offsets = ifd.find(273), counts = ifd.find(279);
    if (offsets == ifd.end() || counts == ifd.end() || offsets->second.count != counts->second.count)
    {
        return false;
    }
    for (uint32_t i = 0; i < offsets->second.count; ++i)
    {
        size_t at = (size_t)tagNumber(offsets->second, i), n = (size_t)tagNumber(counts->second, i);
        if (at + n > r.size)
        {
            return false;
        }
        out.insert(out.end(), r.data + at, r.data + at + n);
    }
    ifd.erase(273);
    ifd.erase(279);
    return true;
}

int describeTag(const Ifd& ifd, uint16_t id, uint16_t* type, uint32_t* count, uint32_t* value, uint32_t* bytes)
{
    const TiffTag* tag = findTag(ifd, id);
    if (!tag)
    {
        // A zero count is how the C# tells a missing tag (TagNotFoundException, TagExists false).
        *type = 0; *count = 0; *value = 0; *bytes = 0;
        return kOk;
    }
    *type = tag->type;
    *count = tag->count;
    *bytes = (uint32_t)tag->data.size();
    // The first value: integers widened (signed ones sign-extended), FLOAT and DOUBLE as the
    // bits of a float, rationals as their numerator, ASCII and UNDEFINED as the first byte.
    uint32_t v = 0;
    if (!tag->data.empty())
    {
        switch (tag->type)
        {
        case 6: v = (uint32_t)(int32_t)(int8_t)tag->data[0]; break;
        case 8: v = (uint32_t)(int32_t)(int16_t)(tag->data[0] | tag->data[1] << 8); break;
        case 3: v = tag->data[0] | tag->data[1] << 8; break;
        case 4: case 5: case 9: case 10: case 11: memcpy(&v, tag->data.data(), 4); break;
        case 12: { float f = (float)tagNumber(*tag); memcpy(&v, &f, 4); break; }
        default: v = tag->data[0];
        }
    }
    *value = v;
    return kOk;
}

int copyTag(const Ifd& ifd, uint16_t id, void* buffer, uint32_t size)
{
    const TiffTag* tag = findTag(ifd, id);
    if (!tag)
    {
        return fail(kTagNotFound, "tag " + std::to_string(id) + " not found");
    }
    memcpy(buffer, tag->data.data(), std::min<size_t>(size, tag->data.size()));
    return kOk;
}

const Ifd& tiffIfdOf(const RawImage& image, uint16_t id)
{
    return findTag(image.main, id) || !findTag(image.exif, id) ? image.main : image.exif;
}

int openImage(const uint8_t* data, size_t size, Handle* handle)
{
    RawImage* image = new RawImage();
    std::string error;
    if (!parseRawFile(data, size, *image, error))
    {
        delete image;
        return fail(kInvalidParameter, "not a raw file the stand-in reads: " + error);
    }
    handle->mHandle = image;
    return kOk;
}

// The content of the first element matching name in the XMP packet; false when absent.
bool xmpElement(const RawImage& image, const std::string& name, std::string& value)
{
    std::smatch m;
    std::string xmp = xmpOf(image);
    if (!std::regex_search(xmp, m, std::regex("<" + name + ">([^<]*)</" + name + ">")))
    {
        return false;
    }
    value = m[1];
    return true;
}

bool xmpRational(const RawImage& image, const std::string& name, int32_t* rational)
{
    std::string text;
    long long num;
    unsigned long long den;
    if (!xmpElement(image, name, text) || sscanf(text.c_str(), "%lld/%llu", &num, &den) != 2)
    {
        return false;
    }
    rational[0] = (int32_t)num;
    rational[1] = (int32_t)(uint32_t)den;
    rational[2] = (int32_t)kBoundary;
    return true;
}
}

int typeSize(uint16_t type)
{
    static const int kSizes[] = {0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8, 4};
    return type < 14 ? kSizes[type] : 0;
}

double tagNumber(const TiffTag& tag, size_t i)
{
    const uint8_t* p = tag.data.data() + i * typeSize(tag.type);
    if ((i + 1) * typeSize(tag.type) > tag.data.size())
    {
        return 0;
    }
    switch (tag.type)
    {
    case 1: case 2: case 7: return *p;
    case 6: return (int8_t)*p;
    case 3: { uint16_t v; memcpy(&v, p, 2); return v; }
    case 8: { int16_t v; memcpy(&v, p, 2); return v; }
    case 4: case 13: { uint32_t v; memcpy(&v, p, 4); return v; }
    case 9: { int32_t v; memcpy(&v, p, 4); return v; }
    case 5: { uint32_t v[2]; memcpy(v, p, 8); return v[1] ? (double)v[0] / v[1] : 0; }
    case 10: { int32_t v[2]; memcpy(v, p, 8); return v[1] ? (double)v[0] / v[1] : 0; }
    case 11: { float v; memcpy(&v, p, 4); return v; }
    case 12: { double v; memcpy(&v, p, 8); return v; }
    }
    return 0;
}

const TiffTag* findTag(const Ifd& ifd, uint16_t id)
{
    auto it = ifd.find(id);
    return it == ifd.end() ? nullptr : &it->second;
}

std::string xmpOf(const RawImage& image)
{
    const TiffTag* tag = findTag(image.main, 700);
    return tag ? std::string(tag->data.begin(), tag->data.end()) : std::string();
}

bool parseRawFile(const uint8_t* data, size_t size, RawImage& image, std::string& error)
{
    Reader r{data, size};
    if (size < 8 || memcmp(data, "II*\0", 4) != 0)
    {
        error = "no little-endian TIFF header";
        return false;
    }
    if (!readIfd(r, r.u32(4), image.main))
    {
        error = "IFD0 is damaged";
        return false;
    }
    uint32_t sub = take(image.main, kSubIfd), exif = take(image.main, kExifIfd), gps = take(image.main, kGpsIfd), capture = take(image.main, kCaptureIfd);
    if (!sub || !readIfd(r, sub, image.sensor))
    {
        error = "no sensor SubIFD";
        return false;
    }
    if ((exif && !readIfd(r, exif, image.exif)) || (gps && !readIfd(r, gps, image.gps)) || (capture && !readIfd(r, capture, image.capture)))
    {
        error = "an Exif, GPS or capture IFD is damaged";
        return false;
    }
    image.previewWidth = (int)tagNumber(image.main[256]);
    image.previewHeight = (int)tagNumber(image.main[257]);
    image.sensorWidth = (int)tagNumber(image.sensor[256]);
    image.sensorHeight = (int)tagNumber(image.sensor[257]);
    std::vector<uint8_t> sensorBytes;
    if (!readStrips(r, image.main, image.preview) || (size_t)image.previewWidth * image.previewHeight * 3 != image.preview.size() ||
        !readStrips(r, image.sensor, sensorBytes) || (size_t)image.sensorWidth * image.sensorHeight * 2 != sensorBytes.size() ||
        tagNumber(image.sensor[258]) != 16 || tagNumber(image.sensor[262]) != 32803 || image.sensorWidth < 2 || image.sensorHeight < 2)
    {
        error = "the preview must be 8-bit RGB and the sensor data 16-bit CFA, each in its strips";
        return false;
    }
    image.sensorData.resize(sensorBytes.size() / 2);
    memcpy(image.sensorData.data(), sensorBytes.data(), sensorBytes.size());
    image.active = Rect{0, 0, (uint32_t)image.sensorWidth, (uint32_t)image.sensorHeight, kBoundary};
    if (const TiffTag* area = findTag(image.sensor, 50829))
    {
        int top = (int)tagNumber(*area, 0), left = (int)tagNumber(*area, 1), bottom = (int)tagNumber(*area, 2), right = (int)tagNumber(*area, 3);
        if (top < 0 || left < 0 || bottom > image.sensorHeight || right > image.sensorWidth || bottom <= top || right <= left)
        {
            error = "the active area lies outside the sensor";
            return false;
        }
        image.active = Rect{left, top, (uint32_t)(right - left), (uint32_t)(bottom - top), kBoundary};
    }
    return true;
}

RawImage* imageOf(Handle* handle)
{
    if (!handle || !handle->mHandle)
    {
        fail(kInvalidParameter, "no image: the handle is empty");
        return nullptr;
    }
    return (RawImage*)handle->mHandle;
}

API int CsC_CreateImageFromFile(const char16_t* path, Handle* handle)
{
    std::string file = fromUtf16(path);
    std::ifstream in(file, std::ios::binary);
    std::vector<uint8_t> data((std::istreambuf_iterator<char>(in)), std::istreambuf_iterator<char>());
    if (!in.good() && !in.eof())
    {
        return fail(kFailed, "cannot read " + file);
    }
    return openImage(data.data(), data.size(), handle);
}

API int CsC_CreateImageFromBuffer(const uint8_t* buffer, int byteSize, Handle* handle)
{
    if (!buffer || byteSize <= 0)
    {
        return fail(kInvalidParameter, "the buffer is empty");
    }
    return openImage(buffer, (size_t)byteSize, handle);
}

API int CsC_ReleaseImage(Handle* handle)
{
    return releaseHandle<RawImage>(handle);
}

API int CsC_GetDimensions(Handle* handle, int32_t* width, int32_t* height)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    *width = (int32_t)image->active.width;
    *height = (int32_t)image->active.height;
    return kOk;
}

API int CsC_GetRawSensorDimensions(Handle* handle, uint32_t* width, uint32_t* height)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    *width = (uint32_t)image->sensorWidth;
    *height = (uint32_t)image->sensorHeight;
    return kOk;
}

API int CsC_GetExposedOffsets(Handle* handle, int32_t* x, int32_t* y)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    *x = image->active.x;
    *y = image->active.y;
    return kOk;
}

API int CsC_GetTiffTag(Handle* handle, uint16_t id, uint16_t* type, uint32_t* count, uint32_t* value, uint32_t* bytes)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    return describeTag(tiffIfdOf(*image, id), id, type, count, value, bytes);
}

API int CsC_GetTiffTagData(Handle* handle, uint16_t id, void* buffer, uint32_t size)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    return copyTag(tiffIfdOf(*image, id), id, buffer, size);
}

API int CsC_GetCaptureTag(Handle* handle, uint16_t id, uint16_t* type, uint32_t* count, uint32_t* value, uint32_t* bytes)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    return describeTag(image->capture, id, type, count, value, bytes);
}

API int CsC_GetCaptureTagData(Handle* handle, uint16_t id, void* buffer, uint32_t size)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    return copyTag(image->capture, id, buffer, size);
}

API int CsC_GetPreview(Handle* handle, Allocator* allocator, BitmapImageRep* rep)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    describeBitmap(rep, image->previewWidth, image->previewHeight, formatFromCode(1));
    memcpy(allocOutput(allocator, image->preview.size()), image->preview.data(), image->preview.size());
    return kOk;
}

API int CsC_GetXmpPacket(Handle* handle, Allocator* allocator)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    std::string xmp = xmpOf(*image);
    memcpy(allocOutput(allocator, xmp.size()), xmp.data(), xmp.size());
    return kOk;
}

API int CsC_GetGpsData(Handle* handle, uint8_t* out)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    const TiffTag *lat = findTag(image->gps, 2), *lon = findTag(image->gps, 4);
    if (!lat || !lon || lat->count < 3 || lon->count < 3)
    {
        return fail(kNoSuchData, "the image has no GPS position");
    }
    auto sign = [&](uint16_t id, char negative) {
        const TiffTag* ref = findTag(image->gps, id);
        return ref && !ref->data.empty() && ref->data[0] == negative ? -1 : 1;
    };
    memset(out, 0, 88);
    auto put = [&](size_t at, auto v) { memcpy(out + at, &v, sizeof v); };
    if (const TiffTag* date = findTag(image->gps, 29))
    {
        unsigned y, m, d;
        std::string text(date->data.begin(), date->data.end());
        if (sscanf(text.c_str(), "%u:%u:%u", &y, &m, &d) == 3)
        {
            out[0] = 1;
            put(4, (uint32_t)y); put(8, (uint32_t)m); put(12, (uint32_t)d);
        }
    }
    if (const TiffTag* time = findTag(image->gps, 7))
    {
        put(16, (int32_t)tagNumber(*time, 0)); put(20, (int32_t)tagNumber(*time, 1)); put(24, tagNumber(*time, 2));
    }
    // IsGpsTime (@32) stays 0: the GPS IFD's time stamp is UTC, as Exif defines it.
    put(36, kBoundary);
    put(40, (int32_t)tagNumber(*lat, 0)); put(48, tagNumber(*lat, 1) + tagNumber(*lat, 2) / 60); put(56, (int32_t)sign(1, 'S'));
    put(60, (int32_t)tagNumber(*lon, 0)); put(64, tagNumber(*lon, 1) + tagNumber(*lon, 2) / 60); put(72, (int32_t)sign(3, 'W'));
    int32_t altitude[3] = {0, 1, (int32_t)kBoundary};
    if (const TiffTag* alt = findTag(image->gps, 6))
    {
        memcpy(altitude, alt->data.data(), 8);
        const TiffTag* ref = findTag(image->gps, 5);
        altitude[0] *= ref && !ref->data.empty() && ref->data[0] == 1 ? -1 : 1;
    }
    memcpy(out + 76, altitude, 12);
    put(88, kBoundary);
    return kOk;
}

API int CsC_GetGpsEventId(Handle* handle, int32_t* id)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    std::string text;
    if (!xmpElement(*image, "aerialgps:GPSEventID", text) || text.empty())
    {
        return fail(kNoSuchData, "the image has no GPS event id");
    }
    *id = (int32_t)strtoll(text.c_str(), nullptr, 10);
    return kOk;
}

API int CsC_GetImuData(Handle* handle, int32_t* out)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    if (!xmpRational(*image, "aerialgps:GPSIMUPitch", out) || !xmpRational(*image, "aerialgps:GPSIMURoll", out + 3) ||
        !xmpRational(*image, "aerialgps:GPSIMUYaw", out + 6))
    {
        return fail(kNoSuchData, "the image has no IMU data");
    }
    std::string yawRef;
    out[9] = xmpElement(*image, "aerialgps:GPSIMUYawRef", yawRef) && yawRef == "T" ? 1 : 0;
    out[10] = (int32_t)kBoundary;
    return kOk;
}

API int CsC_GetRawHistogramData(Handle* handle, void** out, Allocator*)
{
    RawImage* image = imageOf(handle);
    if (!image) return kInvalidParameter;
    // 512 bins for each of R, G, B and all pixels, over the active area's sensor values.
    image->rawHistogram.assign(2048, 0);
    const Rect& a = image->active;
    for (uint32_t y = a.y; y < a.y + a.height; ++y)
    {
        for (uint32_t x = a.x; x < a.x + a.width; ++x)
        {
            int bin = image->sensorData[(size_t)y * image->sensorWidth + x] >> 7;
            int colour = (y & 1) + (x & 1);  // 0 red, 1 green, 2 blue in RGGB
            ++image->rawHistogram[colour * 512 + bin];
            ++image->rawHistogram[3 * 512 + bin];
        }
    }
    *out = image->rawHistogram.data();
    return kOk;
}

uint32_t TiffBuilder::blob(const void* data, size_t size)
{
    if (out.size() & 1) out.push_back(0);
    uint32_t at = (uint32_t)out.size();
    out.insert(out.end(), (const uint8_t*)data, (const uint8_t*)data + size);
    return at;
}

uint32_t TiffBuilder::ifd(const Ifd& ifd)
{
    std::map<uint16_t, uint32_t> offsets;
    for (const auto& [id, tag] : ifd)
        if (tag.data.size() > 4) offsets[id] = blob(tag.data.data(), tag.data.size());
    std::vector<uint8_t> entries(2 + 12 * ifd.size() + 4, 0);
    uint16_t n = (uint16_t)ifd.size();
    memcpy(&entries[0], &n, 2);
    size_t at = 2;
    for (const auto& [id, tag] : ifd)
    {
        memcpy(&entries[at], &id, 2);
        memcpy(&entries[at + 2], &tag.type, 2);
        memcpy(&entries[at + 4], &tag.count, 4);
        if (offsets.count(id)) memcpy(&entries[at + 8], &offsets[id], 4);
        else if (!tag.data.empty()) memcpy(&entries[at + 8], tag.data.data(), tag.data.size());
        at += 12;
    }
    return blob(entries.data(), entries.size());
}

TiffTag tiffTag(uint16_t type, uint32_t count, const void* data)
{
    const uint8_t* p = (const uint8_t*)data;
    return TiffTag{type, count, std::vector<uint8_t>(p, p + (size_t)typeSize(type) * count)};
}

TiffTag longTag(const std::vector<uint32_t>& values)
{
    return tiffTag(4, (uint32_t)values.size(), values.data());
}

TiffTag shortTag(const std::vector<uint16_t>& values)
{
    return tiffTag(3, (uint32_t)values.size(), values.data());
}

std::vector<uint8_t> writeRawFile(const RawImage& image, const Ifd& main, const Ifd& exif, const Ifd& gps, const Ifd& capture, const std::string& xmp)
{
    TiffBuilder file;
    Ifd sensor = image.sensor, ifd0;
    // The metadata's tags, less the structural ones, which are the image's own (as the writers do).
    for (const auto& [tag, value] : main)
        if (!isStructural(tag)) ifd0[tag] = value;
    for (const auto& [tag, value] : image.main)
        if (isStructural(tag)) ifd0[tag] = value;
    sensor[273] = longTag({file.blob(image.sensorData.data(), image.sensorData.size() * 2)});
    sensor[279] = longTag({(uint32_t)image.sensorData.size() * 2});
    ifd0[330] = longTag({file.ifd(sensor)});
    const std::pair<uint16_t, const Ifd*> pointers[] = {{kExifIfd, &exif}, {kGpsIfd, &gps}, {kCaptureIfd, &capture}};
    for (const auto& [tag, ifd] : pointers)
        if (!ifd->empty()) ifd0[tag] = longTag({file.ifd(*ifd)});
    ifd0.erase(700);
    if (!xmp.empty()) ifd0[700] = tiffTag(1, (uint32_t)xmp.size(), xmp.data());
    ifd0[273] = longTag({file.blob(image.preview.data(), image.preview.size())});
    ifd0[279] = longTag({(uint32_t)image.preview.size()});
    file.first(file.ifd(ifd0));
    return file.out;
}
