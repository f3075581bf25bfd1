// Stand-in for the SDK's native core (ImageSdkCBindingsForCs): shared declarations.
// It implements only the functions that the C# binding in src/CInterface/CFunctions.cs calls,
// each computing its answer from its input. It is not the SDK's engine.
#pragma once
#include <cstddef>
#include <cstdint>
#include <cstring>
#include <map>
#include <string>
#include <vector>

#define API extern "C" __attribute__((visibility("default")))

const uint32_t kBoundary = 0xFACEC0DEu;
enum { kOk = 0, kFailed = 1, kInvalidParameter = 4, kTagNotFound = 14, kNoSuchData = 20 };

struct Handle { void* mHandle; uint32_t boundaryCheck; };

struct Allocator
{
    void* (*allocate)(uint32_t);
    void* mBufferPtr;
    uint8_t mUsesNativeMemory;
    void* mNativeReference[4];
    int64_t mNativeMemSize[4];
    uint32_t boundaryCheck;
};

struct Rect { int32_t x, y; uint32_t width, height, boundaryCheck; };

struct BitmapFormatRep
{
    int32_t typeCode, bitDepth, pixelLayout;
    uint8_t bAlignment;
    int32_t channel[5];
    uint32_t boundaryCheck;
};

struct BitmapImageRep
{
    int32_t Width, Height;
    uint16_t BitsPerSample, SamplesPerPixel;
    int64_t ByteSize;
    int32_t Stride;
    BitmapFormatRep Format;
    uint32_t ColorSpace;
    Rect SourceCrop;
    uint32_t boundaryCheck;
};

struct GeometricCorrection
{
    double xp, yp, k1, k2, k3, p1, p2, b1, b2, c, h;
    int32_t orientation;
    uint32_t boundaryCheck;
};

// A one-dimensional array as the C# hands it over (CFunctions.SafeArrayField): a malloc'd block
// holding this descriptor followed by the elements.
struct SafeArray
{
    uint16_t cDims, fFeatures;
    uint32_t cbElements, cLocks;
    void* pvData;
    uint32_t cElements;
    int32_t lLbound;
};
// A new malloc'd array block of count elements copied from data (zeros when data is NULL).
SafeArray* newSafeArray(uint32_t elementSize, uint32_t count, const void* data);

// CFunctions.CsC_ConvertingFlags (664 bytes).
struct ConvertingFlags
{
    int32_t version;
    int32_t canvasClip;
    uint8_t crop;
    int32_t x;
    int32_t y;
    int32_t width;
    int32_t height;
    uint8_t scale;
    double scaleFactor;
    int32_t destWidth;
    int32_t destHeight;
    BitmapFormatRep outputFormat;
    int32_t outputColorSpace;
    uint8_t exposureWarningMaskEnabled;
    float exposureWarningThresholdOver;
    float exposureWarningThresholdUnder;
    uint8_t clipWarningMaskEnabled;
    int32_t clipWarningCount;
    uint8_t noiseModelEnabled;
    float noiseModelP1;
    float noiseModelP2;
    uint8_t contrastEnabled;
    float contrast;
    uint8_t brightnessEnabled;
    float brightness;
    uint8_t saturationEnabled;
    float saturation;
    uint8_t exposureEnabled;
    float exposure;
    uint8_t gainEnabled;
    float gain;
    uint8_t blackLevelEnabled;
    float blackLevelRed;
    float blackLevelGreen;
    float blackLevelBlue;
    uint8_t midtoneLevelEnabled;
    float midtoneLevelRed;
    float midtoneLevelGreen;
    float midtoneLevelBlue;
    uint8_t whiteLevelEnabled;
    float whiteLevelRed;
    float whiteLevelGreen;
    float whiteLevelBlue;
    uint8_t colorBalanceShadowEnabled;
    float colorBalanceShadowRed;
    float colorBalanceShadowGreen;
    float colorBalanceShadowBlue;
    uint8_t colorBalanceMidtoneEnabled;
    float colorBalanceMidtoneRed;
    float colorBalanceMidtoneGreen;
    float colorBalanceMidtoneBlue;
    uint8_t colorBalanceHighlightEnabled;
    float colorBalanceHighlightRed;
    float colorBalanceHighlightGreen;
    float colorBalanceHighlightBlue;
    uint8_t blackLevelTargetEnabled;
    float blackLevelTargetRed;
    float blackLevelTargetGreen;
    float blackLevelTargetBlue;
    uint8_t whiteLevelTargetEnabled;
    float whiteLevelTargetRed;
    float whiteLevelTargetGreen;
    float whiteLevelTargetBlue;
    uint8_t sharpeningEnabled;
    float sharpeningAmount;
    float sharpeningRadius;
    float sharpeningThreshold;
    float haloSuppressionAmount;
    uint8_t noiseReductionEnabled;
    float luminanceNoiseReductionAmount;
    float colorNoiseReductionAmount;
    uint8_t noiseReductionSinglePixelEnabled;
    uint8_t noiseReductionPerformanceOptimized;
    uint8_t clarityEnabled;
    int32_t clarityMethod;
    float clarityFactor;
    uint8_t shadowRecoveryEnabled;
    float shadowRecovery;
    uint8_t highlightRecoveryEnabled;
    float highlightRecovery;
    uint8_t enableLinearPath;
    int32_t linearPathType;
    uint8_t skipAfterDebayering;
    int32_t polynomialTransformStage;
    uint8_t polynomialTransformNormalized;
    float polynomial_ax;
    float polynomial_bx;
    float polynomial_cx;
    float polynomial_ay;
    float polynomial_by;
    float polynomial_cy;
    uint8_t aerialDehazingEnabled;
    int32_t aerialDehazingAdaptivity;
    float aerialDehazingBlendingFactor;
    float aerialDehazingAmount;
    int32_t orientationMode;
    uint8_t whiteBalanceGainEnabled;
    float whiteBalanceGainRed;
    float whiteBalanceGainGreen;
    float whiteBalanceGainBlue;
    int32_t whiteBalanceMode;
    int32_t whiteBalanceTemperature;
    float whiteBalanceTint;
    uint8_t geometricCorrectionCompensationEnabled;
    float geometricCompensationPressure;
    uint8_t geometricCorrectionEnabled;
    int32_t geometricCorrectionMethod;
    GeometricCorrection geometricCorrection;
    uint8_t lightFalloffCorrectionEnabled;
    uint8_t chromaticAberrationCorrectionEnabled;
    float purpleFringingSuppressionAmount;
    uint8_t purpleFringingSuppressionEnabled;
    uint8_t colorAntiAliasingEnabled;
    uint8_t autoExposureEnabled;
    uint8_t doRawBlackSubtract;
    uint8_t doBlackClamp;
    int32_t dualExposureOutput;
    SafeArray* redCurve;
    SafeArray* greenCurve;
    SafeArray* blueCurve;
    SafeArray* lumaCurve;
    SafeArray* rgbCurve;
    SafeArray* filmCurveFileName;
    SafeArray* iccProfileFileName;
    SafeArray* gainMaskFileName;
    SafeArray* offsetMaskFileName;
    uint32_t boundaryCheck;
};
static_assert(sizeof(ConvertingFlags) == 664, "ConvertingFlags layout");
static_assert(offsetof(ConvertingFlags, outputFormat) == 48, "outputFormat");
static_assert(offsetof(ConvertingFlags, geometricCorrection) == 464, "geometricCorrection");
static_assert(offsetof(ConvertingFlags, redCurve) == 584, "redCurve");
static_assert(offsetof(ConvertingFlags, boundaryCheck) == 656, "boundaryCheck");

// Records (code, message) as the thread's latest error, sends the message to the printer at
// ERROR level and returns code.
int fail(int code, const std::string& message);
// Sends a message to the registered printer (1 error, 2 warning, 4 info, 5 verbose).
void logMessage(int level, const std::string& message);

// Hands out an output buffer of n bytes through the C# allocator: buffer index slot when the
// allocator uses native memory, otherwise the managed allocate callback.
void* allocOutput(Allocator* allocator, size_t n, int slot = 0);
// Writes text as UTF-16LE without a NUL through the allocator.
void writeText(Allocator* allocator, const std::string& text);

std::string fromUtf16(const char16_t* text);
std::u16string toUtf16(const std::string& text);

// Runs body(first, last) over [0, n) split into ranges, one per thread of the thread pool
// setting (SetThreadPoolThreadCount).
#include <functional>
void parallelFor(int n, const std::function<void(int, int)>& body);

// Ok, or a recorded failure when n more bytes of processing would pass the memory limit
// (SetProcessingMemoryUsage) over the stand-in's buffers in use.
int checkMemory(size_t n);

// The stand-in's own buffers, counted for memory tracking.
void* trackedAlloc(size_t n);
void trackedFree(void* p);

// The format of a BitmapFormat type code (1 Rgb24 ... 11 Float32); typeCode 0 when unknown.
BitmapFormatRep formatFromCode(int code);
// The fixed format of a type code, or the format as given when it is customized.
BitmapFormatRep resolvedFormat(const BitmapFormatRep& format);
// The value of full scale of a bit depth (1 for the float depths).
double maxOfDepth(int bitDepth);
// Storage bytes of one sample and the number of channels of a format.
int bytesPerSample(const BitmapFormatRep& format);
int channelCount(const BitmapFormatRep& format);
// Describes a tightly packed w x h bitmap of that format (ByteSize = Stride * h).
void describeBitmap(BitmapImageRep* rep, int w, int h, const BitmapFormatRep& format);

// One TIFF entry: its type, count and payload in host byte order.
struct TiffTag
{
    uint16_t type;
    uint32_t count;
    std::vector<uint8_t> data;
};
typedef std::map<uint16_t, TiffTag> Ifd;

// The stand-in's raw file, read (see rawfile.cpp for its format). The IFD maps hold the tags
// as stored, less the strip and IFD pointer tags, which the writer makes anew.
struct RawImage
{
    Ifd main, sensor, exif, gps, capture;
    int previewWidth = 0, previewHeight = 0;
    std::vector<uint8_t> preview;
    int sensorWidth = 0, sensorHeight = 0;
    std::vector<uint16_t> sensorData;
    Rect active = {};
    std::vector<int32_t> rawHistogram;
    // Processing state of the later calls.
    std::map<int, int> histogramRequests;
    std::map<int, std::vector<int32_t>> histograms;
    std::map<int, int> histogramChannels;
    int roundCornerRadius = 0;
    std::vector<float> gainMask[3], offsetMask[3];
    int gainMaskWidth = 0, gainMaskHeight = 0, offsetMaskWidth = 0, offsetMaskHeight = 0;
};

// The image behind a handle, or NULL after recording an invalid-parameter error.
RawImage* imageOf(Handle* handle);
int typeSize(uint16_t type);
// Element i of a numeric tag as a double (rationals divided).
double tagNumber(const TiffTag& tag, size_t i = 0);
const TiffTag* findTag(const Ifd& ifd, uint16_t id);
// Reads a raw file; false with a message when it is not one the stand-in reads.
bool parseRawFile(const uint8_t* data, size_t size, RawImage& image, std::string& error);
std::string xmpOf(const RawImage& image);

// The image's black level: the sensor IFD's BlackLevel tag, else 0.
int blackLevel(const RawImage& image);
// Applies the gain and offset masks to full-sensor values that still hold black (masking.cpp):
// the gain scales value - black. A mask file named in the flags takes the place of the one
// attached to the image; a named file that cannot be read is a recorded failure.
int applyMasks(const RawImage& image, const ConvertingFlags* flags, int black, std::vector<uint16_t>& sensor);
// Writes w x h RGB floats (0..1) as a bitmap of the format, through the allocator's slot.
int writeBitmap(const std::vector<float>& rgb, int w, int h, const BitmapFormatRep& format, uint32_t colorSpace,
    Allocator* allocator, int slot, BitmapImageRep* rep);
// One sample of a bit depth (1 U8 ... 6 Float64), as stored.
double readSample(const uint8_t* p, int bitDepth);
void writeSample(uint8_t* p, int bitDepth, double v);
// The byte offset of sample c of pixel (x, y): planes one after another when the format is
// planar, else interleaved rows of the rep's stride.
size_t sampleOffset(const BitmapImageRep* rep, const BitmapFormatRep& format, int x, int y, int c);
// Reads a bitmap of any format the writer makes into RGB floats (0..1); false when it cannot.
bool readBitmap(const BitmapImageRep* rep, const uint8_t* data, std::vector<float>& rgb);
// The RGB image of the active area after the decode, as convert renders it with these flags
// (NULL: no orientation, sRGB, nothing else enabled).
int renderImage(RawImage& image, const ConvertingFlags* flags, std::vector<float>& rgb, int& w, int& h);

// Deletes the object behind a handle; NULL handles and repeated releases are fine.
template <typename T> int releaseHandle(Handle* handle)
{
    if (handle)
    {
        delete (T*)handle->mHandle;
        handle->mHandle = nullptr;
    }
    return kOk;
}

// The metadata database (metadata.cpp): lists of entries by colon-separated path.
struct MetaNode
{
    std::string name;
    bool isList = false;
    TiffTag value = {};
    bool writable = true, disabled = false, readOnly = false;
    std::vector<MetaNode*> children;
    ~MetaNode();
};
struct MetaDb
{
    MetaNode root;
    std::map<std::string, std::string> namespaces;
};
// Tags the writers make from the pixels and the file's layout: read-only in the database and
// never copied from the metadata.
bool isStructural(uint16_t tag);
// The entries of a tag list as an IFD, disabled ones left out.
Ifd ifdOf(const MetaDb& db, const std::string& list);
// The XMP packet made from the xmp list, disabled entries left out.
std::string xmpOf(const MetaDb& db);
// Reads the simple elements of an XMP packet as (prefix, name, value), with the namespaces.
void parseXmp(const std::string& xmp, std::vector<std::vector<std::string>>& elements, std::map<std::string, std::string>& namespaces);
// An XMP packet of those elements.
std::string makeXmp(const std::vector<std::vector<std::string>>& elements, const std::map<std::string, std::string>& namespaces);

// Builds a little-endian TIFF: blobs and IFDs appended in turn, IFD0's offset set last.
struct TiffBuilder
{
    std::vector<uint8_t> out{'I', 'I', 42, 0, 0, 0, 0, 0};
    uint32_t blob(const void* data, size_t size);
    uint32_t ifd(const Ifd& ifd);
    void first(uint32_t offset) { memcpy(&out[4], &offset, 4); }
};
TiffTag tiffTag(uint16_t type, uint32_t count, const void* data);
TiffTag longTag(const std::vector<uint32_t>& values);
TiffTag shortTag(const std::vector<uint16_t>& values);
// The stand-in's raw file of an image, with the given tag lists and XMP packet.
std::vector<uint8_t> writeRawFile(const RawImage& image, const Ifd& main, const Ifd& exif, const Ifd& gps, const Ifd& capture, const std::string& xmp);
