// Stand-in for the SDK's native core: writing a bitmap as TIFF, JPEG (Debian's libjpeg),
// JPEG 2000 (libopenjp2) or PGM, and the raw file again (IIQ), with the metadata asked for.
#include "standin.h"
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <fstream>
#include <unordered_map>
#include <jpeglib.h>
#include <openjpeg.h>

namespace {
struct CommonConfig
{
    int32_t includeExif, includeGps, includeXmp, includeIptc, generateNewPreview, includePreview, includeMetricCalibration, includeDistortionParameters;
    int32_t xmpSize;
    const uint8_t* iccProfileData;
    int32_t iccProfileSize;
    const uint8_t* geoTiffFieldList;
    uint32_t geoTiffFieldCount, outputBitDepth;
    double overWriteOutputFocalLength;
    int32_t rotateBitmapImage;
    uint32_t boundaryCheck;
};
static_assert(sizeof(CommonConfig) == 88, "CsC_ImageExportCommonConfig layout");
struct TiffConfig { CommonConfig common; int32_t writeMetaDataForMultiHeadImage, tileSize, compression; uint32_t boundaryCheck; };
struct JpegConfig { CommonConfig common; int32_t colorSpace, quality; uint32_t boundaryCheck; };
struct Jp2Config { CommonConfig common; int32_t quality; uint32_t boundaryCheck; };
struct GeoTiffField { int32_t key, valueType; uint16_t value; const void* data; int32_t count; };
static_assert(sizeof(GeoTiffField) == 32, "CsC_GeoTiffField layout");

// A bitmap as the writers take it: grey, RGB or RGBA samples interleaved, 8 or 16 bits or float.
struct Pixels
{
    int w = 0, h = 0, channels = 0, bits = 0;
    bool isFloat = false;
    std::vector<uint8_t> data;
};

struct Metadata
{
    Ifd tiff, exif, gps;
    std::string xmp;
};

int pixelsOf(const BitmapImageRep* rep, const uint8_t* data, uint32_t outputBitDepth, int rotate, Pixels& px)
{
    BitmapFormatRep format = resolvedFormat(rep->Format);
    int bytes = bytesPerSample(format), channels = channelCount(format), w = rep->Width, h = rep->Height;
    if (!data || bytes == 0 || channels == 0 || w <= 0 || h <= 0)
    {
        return fail(kInvalidParameter, "the bitmap has no size, bit depth or components");
    }
    // Where each output sample comes from: R, G, B then alpha, or the one grey channel.
    std::vector<int> from;
    for (int component : {1, 2, 3, 6})
        for (int c = 0; c < channels; ++c)
            if (format.channel[c] == component) from.push_back(c);
    if (from.size() < 3) from = {0};
    int depth = outputBitDepth == 1 ? 1 : outputBitDepth == 3 ? 3 : format.bitDepth == 5 ? 5 : format.bitDepth == 1 ? 1 : 3;
    px.channels = (int)from.size();
    px.bits = depth == 1 ? 8 : depth == 3 ? 16 : 32;
    px.isFloat = depth == 5;
    bool turned = rotate == 1 || rotate == 2;
    px.w = turned ? h : w;
    px.h = turned ? w : h;
    px.data.assign((size_t)px.w * px.h * px.channels * px.bits / 8, 0);
    for (int y = 0; y < px.h; ++y)
    {
        for (int x = 0; x < px.w; ++x)
        {
            // The source pixel of output (x, y) when the bitmap is turned clockwise by 90 (1),
            // 180 (3) or 270 (2) degrees.
            int sx = rotate == 1 ? y : rotate == 3 ? w - 1 - x : rotate == 2 ? w - 1 - y : x;
            int sy = rotate == 1 ? h - 1 - x : rotate == 3 ? h - 1 - y : rotate == 2 ? x : y;
            for (int c = 0; c < px.channels; ++c)
            {
                double v = readSample(data + sampleOffset(rep, format, sx, sy, from[c]), format.bitDepth) / maxOfDepth(format.bitDepth);
                uint8_t* o = &px.data[((size_t)y * px.w + x) * px.channels * px.bits / 8 + (size_t)c * px.bits / 8];
                if (px.isFloat) { float s = (float)v; memcpy(o, &s, 4); }
                else if (px.bits == 8) *o = (uint8_t)std::lround(std::clamp(v, 0.0, 1.0) * 255);
                else { uint16_t s = (uint16_t)std::lround(std::clamp(v, 0.0, 1.0) * 65535); memcpy(o, &s, 2); }
            }
        }
    }
    return kOk;
}

// The metadata to write: the database's lists when one is given, else the image's own.
Metadata metadataOf(RawImage* image, Handle* dbHandle, const CommonConfig& config)
{
    Metadata m;
    MetaDb* db = dbHandle ? (MetaDb*)dbHandle->mHandle : nullptr;
    if (db)
    {
        m.tiff = ifdOf(*db, "tiff");
        m.exif = ifdOf(*db, "exif");
        m.gps = ifdOf(*db, "gps");
        m.xmp = xmpOf(*db);
    }
    else
    {
        m.tiff = image->main;
        m.exif = image->exif;
        m.gps = image->gps;
        m.xmp = xmpOf(*image);
    }
    for (auto it = m.tiff.begin(); it != m.tiff.end();)
        it = isStructural(it->first) ? m.tiff.erase(it) : std::next(it);
    if (!config.includeExif) m.exif.clear();
    if (!config.includeGps) m.gps.clear();
    if (!config.includeXmp) m.xmp.clear();
    if (config.overWriteOutputFocalLength > 0)
    {
        uint32_t focal[2] = {(uint32_t)std::lround(config.overWriteOutputFocalLength * 1000), 1000};
        m.exif[37386] = tiffTag(5, 1, focal);
    }
    return m;
}

// The TIFF LZW code of data: 9 to 12 bit codes, MSB first, the width growing as the decoder
// expects it (once the table reaches 512, 1024 and 2048 entries), a clear code at 4094.
std::vector<uint8_t> lzw(const uint8_t* data, size_t n)
{
    std::vector<uint8_t> out;
    uint64_t acc = 0;
    int bits = 0, width = 9, next = 258, prefix = -1;
    std::unordered_map<uint32_t, int> table;
    auto emit = [&](int code) {
        acc = acc << width | (uint64_t)code;
        for (bits += width; bits >= 8; bits -= 8)
            out.push_back((uint8_t)(acc >> (bits - 8)));
    };
    emit(256);
    for (size_t i = 0; i < n; ++i)
    {
        if (prefix < 0) { prefix = data[i]; continue; }
        uint32_t key = (uint32_t)prefix << 8 | data[i];
        auto it = table.find(key);
        if (it != table.end()) { prefix = it->second; continue; }
        emit(prefix);
        table[key] = next++;
        prefix = data[i];
        if (next == 4094) { emit(256); table.clear(); next = 258; width = 9; }
        else if (next == 1 << width) ++width;
    }
    if (prefix >= 0) emit(prefix);
    if (++next == 4094) { emit(256); width = 9; }
    else if (next == 1 << width) ++width;
    emit(257);
    if (bits > 0) out.push_back((uint8_t)(acc << (8 - bits)));
    return out;
}

void addGeoTiff(Ifd& ifd, const CommonConfig& config)
{
    std::vector<uint16_t> keys = {1, 1, 0, 0}, extra;
    std::vector<double> doubles;
    std::string ascii;
    const GeoTiffField* fields = (const GeoTiffField*)config.geoTiffFieldList;
    for (uint32_t i = 0; fields && i < config.geoTiffFieldCount; ++i)
    {
        const GeoTiffField& f = fields[i];
        if (f.key >= 32768)
        {
            ifd[(uint16_t)f.key] = tiffTag(12, f.count, f.data);
            continue;
        }
        if (f.valueType == 1) { keys.insert(keys.end(), {(uint16_t)f.key, 34736, (uint16_t)f.count, (uint16_t)doubles.size()}); doubles.insert(doubles.end(), (const double*)f.data, (const double*)f.data + f.count); }
        else if (f.valueType == 2) { keys.insert(keys.end(), {(uint16_t)f.key, 34737, (uint16_t)(f.count + 1), (uint16_t)ascii.size()}); ascii += std::string((const char*)f.data, f.count) + "|"; }
        else if (f.data && f.count > 1) { keys.insert(keys.end(), {(uint16_t)f.key, 34735, (uint16_t)f.count, (uint16_t)extra.size()}); extra.insert(extra.end(), (const uint16_t*)f.data, (const uint16_t*)f.data + f.count); }
        else keys.insert(keys.end(), {(uint16_t)f.key, 0, 1, f.data ? *(const uint16_t*)f.data : f.value});
        ++keys[3];
    }
    if (keys[3] == 0) return;
    for (size_t k = 4; k < keys.size(); k += 4)
        if (keys[k + 1] == 34735) keys[k + 3] += (uint16_t)keys.size();
    keys.insert(keys.end(), extra.begin(), extra.end());
    ifd[34735] = shortTag(keys);
    if (!doubles.empty()) ifd[34736] = tiffTag(12, (uint32_t)doubles.size(), doubles.data());
    if (!ascii.empty()) ifd[34737] = tiffTag(2, (uint32_t)ascii.size() + 1, ascii.c_str());
}

// IFD0 with the Exif and GPS IFDs written before it; the pixels' own tags are added by the caller.
void addMetadataIfds(TiffBuilder& file, Ifd& ifd0, const Metadata& m)
{
    for (const auto& [tag, value] : m.tiff) ifd0[tag] = value;
    if (!m.exif.empty()) ifd0[34665] = longTag({file.ifd(m.exif)});
    if (!m.gps.empty()) ifd0[34853] = longTag({file.ifd(m.gps)});
    if (!m.xmp.empty()) ifd0[700] = tiffTag(1, (uint32_t)m.xmp.size(), m.xmp.data());
}

int writeFile(const char16_t* path, const std::vector<uint8_t>& bytes)
{
    std::string file = fromUtf16(path);
    std::ofstream out(file, std::ios::binary);
    out.write((const char*)bytes.data(), bytes.size());
    return out ? kOk : fail(kFailed, "cannot write " + file);
}

// A JPEG 2000 box of that type and payload.
std::vector<uint8_t> box(const char* type, const std::vector<uint8_t>& payload)
{
    uint32_t size = (uint32_t)payload.size() + 8;
    std::vector<uint8_t> b(size);
    for (int i = 0; i < 4; ++i)
    {
        b[i] = (uint8_t)(size >> (24 - 8 * i));
        b[4 + i] = (uint8_t)type[i];
    }
    std::copy(payload.begin(), payload.end(), b.begin() + 8);
    return b;
}

// The JP2 file with the colour box of its header replaced by one that carries the ICC profile
// (method 2, the profile's bytes): libopenjp2 2.5.0 cannot write a profile it is handed.
std::vector<uint8_t> withIccProfile(const std::vector<uint8_t>& file, const uint8_t* icc, size_t n)
{
    auto boxSize = [](const std::vector<uint8_t>& b, size_t at) {
        uint32_t size = (uint32_t)b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
        return size == 0 ? b.size() - at : (size_t)size;
    };
    std::vector<uint8_t> out, colr = {2, 0, 0};
    colr.insert(colr.end(), icc, icc + n);
    for (size_t at = 0; at + 8 <= file.size();)
    {
        size_t size = std::min(boxSize(file, at), file.size() - at);
        std::vector<uint8_t> b(file.begin() + at, file.begin() + at + size);
        if (size >= 8 && memcmp(&b[4], "jp2h", 4) == 0)
        {
            std::vector<uint8_t> header;
            for (size_t c = 8; c + 8 <= b.size(); c += std::max<size_t>(boxSize(b, c), 8))
            {
                std::vector<uint8_t> child = memcmp(&b[c + 4], "colr", 4) == 0 ? box("colr", colr)
                    : std::vector<uint8_t>(b.begin() + c, b.begin() + std::min(b.size(), c + boxSize(b, c)));
                header.insert(header.end(), child.begin(), child.end());
            }
            b = box("jp2h", header);
        }
        out.insert(out.end(), b.begin(), b.end());
        at += std::max<size_t>(size, 8);
    }
    return out;
}

// The Exif block of JPEG's APP1 and JPEG 2000's Exif box: a TIFF holding the tags.
std::vector<uint8_t> exifTiff(const Metadata& m)
{
    TiffBuilder file;
    Ifd ifd0;
    Metadata tags = m;
    tags.xmp.clear();
    addMetadataIfds(file, ifd0, tags);
    file.first(file.ifd(ifd0));
    return file.out;
}
}

API int CsC_TiffWriter(const char16_t* path, Handle* imageHandle, const BitmapImageRep* rep, const uint8_t* data, Handle* db, const TiffConfig* config)
{
    RawImage* image = imageOf(imageHandle);
    if (!image) return kInvalidParameter;
    Pixels px;
    int status = pixelsOf(rep, data, config->common.outputBitDepth, config->common.rotateBitmapImage, px);
    if (status != kOk) return status;
    TiffBuilder file;
    Ifd ifd0;
    addMetadataIfds(file, ifd0, metadataOf(image, db, config->common));
    addGeoTiff(ifd0, config->common);
    if (config->common.iccProfileSize > 0) ifd0[34675] = tiffTag(7, config->common.iccProfileSize, config->common.iccProfileData);
    ifd0[256] = longTag({(uint32_t)px.w});
    ifd0[257] = longTag({(uint32_t)px.h});
    ifd0[258] = shortTag(std::vector<uint16_t>(px.channels, (uint16_t)px.bits));
    ifd0[259] = shortTag({(uint16_t)(config->compression == 1 ? 5 : 1)});
    ifd0[262] = shortTag({(uint16_t)(px.channels >= 3 ? 2 : 1)});
    ifd0[277] = shortTag({(uint16_t)px.channels});
    ifd0[284] = shortTag({1});
    if (px.channels == 4) ifd0[338] = shortTag({2});
    if (px.isFloat) ifd0[339] = shortTag(std::vector<uint16_t>(px.channels, 3));
    size_t pixelBytes = (size_t)px.channels * px.bits / 8;
    auto encode = [&](const std::vector<uint8_t>& raw) { return config->compression == 1 ? lzw(raw.data(), raw.size()) : raw; };
    std::vector<uint32_t> offsets, counts;
    if (config->tileSize >= 1 && config->tileSize <= 4)
    {
        // Tiles of 256 to 2048 pixels a side, padded at the right and bottom edges.
        uint32_t t = 128u << config->tileSize;
        for (int ty = 0; ty < px.h; ty += t)
            for (int tx = 0; tx < px.w; tx += t)
            {
                std::vector<uint8_t> tile((size_t)t * t * pixelBytes, 0);
                for (uint32_t y = 0; y < t && ty + y < (uint32_t)px.h; ++y)
                    memcpy(&tile[y * t * pixelBytes], &px.data[((size_t)(ty + y) * px.w + tx) * pixelBytes], std::min<size_t>(t, px.w - tx) * pixelBytes);
                std::vector<uint8_t> coded = encode(tile);
                offsets.push_back(file.blob(coded.data(), coded.size()));
                counts.push_back((uint32_t)coded.size());
            }
        ifd0[322] = longTag({t});
        ifd0[323] = longTag({t});
        ifd0[324] = longTag(offsets);
        ifd0[325] = longTag(counts);
    }
    else
    {
        std::vector<uint8_t> coded = encode(px.data);
        ifd0[273] = longTag({file.blob(coded.data(), coded.size())});
        ifd0[278] = longTag({(uint32_t)px.h});
        ifd0[279] = longTag({(uint32_t)coded.size()});
    }
    file.first(file.ifd(ifd0));
    return writeFile(path, file.out);
}

API int CsC_JpegWriter(const char16_t* path, Handle* imageHandle, const BitmapImageRep* rep, const uint8_t* data, Handle* db, const JpegConfig* config)
{
    RawImage* image = imageOf(imageHandle);
    if (!image) return kInvalidParameter;
    Pixels px;
    int status = pixelsOf(rep, data, 1, config->common.rotateBitmapImage, px);
    if (status != kOk) return status;
    Metadata m = metadataOf(image, db, config->common);
    if (config->colorSpace == 1 || config->colorSpace == 2)
    {
        // Exif ColorSpace: 1 sRGB, 0xFFFF uncalibrated (Adobe RGB).
        m.exif[40961] = shortTag({(uint16_t)(config->colorSpace == 1 ? 1 : 0xFFFF)});
    }
    std::string file = fromUtf16(path);
    FILE* out = fopen(file.c_str(), "wb");
    if (!out) return fail(kFailed, "cannot write " + file);
    jpeg_compress_struct cinfo;
    jpeg_error_mgr jerr;
    cinfo.err = jpeg_std_error(&jerr);
    jpeg_create_compress(&cinfo);
    jpeg_stdio_dest(&cinfo, out);
    cinfo.image_width = px.w;
    cinfo.image_height = px.h;
    cinfo.input_components = px.channels == 1 ? 1 : 3;
    cinfo.in_color_space = px.channels == 1 ? JCS_GRAYSCALE : JCS_RGB;
    jpeg_set_defaults(&cinfo);
    jpeg_set_quality(&cinfo, std::clamp((int)config->quality, 1, 100), TRUE);
    jpeg_start_compress(&cinfo, TRUE);
    std::vector<uint8_t> exif = {'E', 'x', 'i', 'f', 0, 0};
    std::vector<uint8_t> tiff = exifTiff(m);
    exif.insert(exif.end(), tiff.begin(), tiff.end());
    jpeg_write_marker(&cinfo, JPEG_APP0 + 1, exif.data(), (unsigned)exif.size());
    if (!m.xmp.empty())
    {
        std::string xmp = std::string("http://ns.adobe.com/xap/1.0/") + '\0' + m.xmp;
        jpeg_write_marker(&cinfo, JPEG_APP0 + 1, (const JOCTET*)xmp.data(), (unsigned)xmp.size());
    }
    if (config->common.iccProfileSize > 0)
    {
        jpeg_write_icc_profile(&cinfo, config->common.iccProfileData, config->common.iccProfileSize);
    }
    std::vector<uint8_t> row((size_t)px.w * cinfo.input_components);
    while (cinfo.next_scanline < cinfo.image_height)
    {
        for (int x = 0; x < px.w; ++x)
            for (int c = 0; c < cinfo.input_components; ++c)
                row[(size_t)x * cinfo.input_components + c] = px.data[((size_t)cinfo.next_scanline * px.w + x) * px.channels + c];
        JSAMPROW rows[1] = {row.data()};
        jpeg_write_scanlines(&cinfo, rows, 1);
    }
    jpeg_finish_compress(&cinfo);
    jpeg_destroy_compress(&cinfo);
    return fclose(out) == 0 ? kOk : fail(kFailed, "cannot write " + file);
}

API int CsC_Jp2Writer(const char16_t* path, Handle* imageHandle, const BitmapImageRep* rep, const uint8_t* data, Handle* db, const Jp2Config* config)
{
    RawImage* image = imageOf(imageHandle);
    if (!image) return kInvalidParameter;
    Pixels px;
    uint32_t depth = config->common.outputBitDepth == 1 ? 1 : 3;
    int status = pixelsOf(rep, data, rep->BitsPerSample == 8 && config->common.outputBitDepth != 3 ? 1 : depth, config->common.rotateBitmapImage, px);
    if (status != kOk) return status;
    std::vector<opj_image_cmptparm_t> params(px.channels);
    for (auto& p : params)
    {
        memset(&p, 0, sizeof p);
        p.dx = p.dy = 1;
        p.w = px.w;
        p.h = px.h;
        p.prec = px.bits;
    }
    opj_image_t* img = opj_image_create(px.channels, params.data(), px.channels >= 3 ? OPJ_CLRSPC_SRGB : OPJ_CLRSPC_GRAY);
    img->x1 = px.w;
    img->y1 = px.h;
    for (int c = 0; c < px.channels; ++c)
        for (size_t i = 0; i < (size_t)px.w * px.h; ++i)
            img->comps[c].data[i] = px.bits == 8 ? px.data[i * px.channels + c] : ((const uint16_t*)px.data.data())[i * px.channels + c];
    if (px.channels == 4) img->comps[3].alpha = 1;
    opj_cparameters_t p;
    opj_set_default_encoder_parameters(&p);
    while (p.numresolution > 1 && (1 << (p.numresolution - 1)) > std::min(px.w, px.h))
        --p.numresolution;
    // Lossless is the reversible transform; High, Medium and Low compress 10, 20 and 40 times.
    static const float kRates[] = {0, 10, 20, 40};
    if (config->quality >= 1 && config->quality <= 3)
    {
        p.irreversible = 1;
        p.tcp_numlayers = 1;
        p.tcp_rates[0] = kRates[config->quality];
        p.cp_disto_alloc = 1;
    }
    std::string file = fromUtf16(path);
    opj_codec_t* codec = opj_create_compress(OPJ_CODEC_JP2);
    opj_stream_t* stream = opj_stream_create_default_file_stream(file.c_str(), OPJ_FALSE);
    bool ok = stream && opj_setup_encoder(codec, &p, img) && opj_start_compress(codec, img, stream) && opj_encode(codec, stream) && opj_end_compress(codec, stream);
    if (stream) opj_stream_destroy(stream);
    opj_destroy_codec(codec);
    opj_image_destroy(img);
    if (!ok) return fail(kFailed, "cannot write the JPEG 2000 file " + file);
    // The metadata follows the codestream in uuid boxes: Exif, then XMP.
    Metadata m = metadataOf(image, db, config->common);
    static const uint8_t kExifUuid[] = {'J', 'p', 'g', 'T', 'i', 'f', 'f', 'E', 'x', 'i', 'f', '-', '>', 'J', 'P', '2'};
    static const uint8_t kXmpUuid[] = {0xBE, 0x7A, 0xCF, 0xCB, 0x97, 0xA9, 0x42, 0xE8, 0x9C, 0x71, 0x99, 0x94, 0x91, 0xE3, 0xAF, 0xAC};
    std::vector<uint8_t> exif(kExifUuid, kExifUuid + 16), tiff = exifTiff(m), xmp(kXmpUuid, kXmpUuid + 16);
    exif.insert(exif.end(), tiff.begin(), tiff.end());
    xmp.insert(xmp.end(), m.xmp.begin(), m.xmp.end());
    std::vector<uint8_t> bytes;
    {
        std::ifstream in(file, std::ios::binary);
        bytes.assign(std::istreambuf_iterator<char>(in), std::istreambuf_iterator<char>());
    }
    if (config->common.iccProfileSize > 0)
        bytes = withIccProfile(bytes, config->common.iccProfileData, config->common.iccProfileSize);
    for (const auto& b : {box("uuid", exif), m.xmp.empty() ? std::vector<uint8_t>() : box("uuid", xmp)})
        bytes.insert(bytes.end(), b.begin(), b.end());
    return writeFile(path, bytes);
}

API int CsC_PgmWriter(const char16_t* path, Handle* imageHandle, const BitmapImageRep* rep, const uint8_t* data)
{
    RawImage* image = imageOf(imageHandle);
    if (!image) return kInvalidParameter;
    if (rep->SamplesPerPixel != 1 || (rep->BitsPerSample != 8 && rep->BitsPerSample != 16))
    {
        return fail(kInvalidParameter, "PGM takes a one-channel bitmap of 8 or 16 bits");
    }
    int bytes = rep->BitsPerSample / 8;
    size_t stride = rep->Stride > 0 ? (size_t)rep->Stride : (size_t)rep->Width * bytes;
    std::string header = "P5\n" + std::to_string(rep->Width) + " " + std::to_string(rep->Height) + "\n" + (bytes == 1 ? "255" : "65535") + "\n";
    std::vector<uint8_t> out(header.begin(), header.end());
    for (int y = 0; y < rep->Height; ++y)
        for (int x = 0; x < rep->Width; ++x)
        {
            const uint8_t* p = data + y * stride + (size_t)x * bytes;
            if (bytes == 2) out.insert(out.end(), {p[1], p[0]});
            else out.push_back(*p);
        }
    return writeFile(path, out);
}

API int CsC_IiqWriter(const char16_t* path, Handle* imageHandle, Handle* dbHandle)
{
    RawImage* image = imageOf(imageHandle);
    if (!image) return kInvalidParameter;
    MetaDb* db = dbHandle ? (MetaDb*)dbHandle->mHandle : nullptr;
    std::vector<uint8_t> bytes = db
        ? writeRawFile(*image, ifdOf(*db, "tiff"), ifdOf(*db, "exif"), ifdOf(*db, "gps"), ifdOf(*db, "capture"), xmpOf(*db))
        : writeRawFile(*image, image->main, image->exif, image->gps, image->capture, xmpOf(*image));
    return writeFile(path, bytes);
}
