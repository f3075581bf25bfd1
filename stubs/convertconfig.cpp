// Stand-in for the SDK's native core: ConvertConfig's value ranges, curve sampling, and the
// serialization, storage and comparison of CsC_ConvertingFlags.
// The serialized form is text that can sit inside an XMP packet: a first line
// "ConvertConfig <version>", then one "name=value" line a field. Arrays are comma-separated
// element lists (curves as x,y pairs; file names as UTF-16 code units).
#include "standin.h"
#include <algorithm>
#include <cerrno>
#include <cmath>
#include <cstdio>
#include <cstdlib>
#include <fstream>
#include <iomanip>
#include <map>
#include <sstream>

namespace {
const int kConvertConfigVersion = 1;

enum Kind { kInt, kByte, kFloat, kDouble, kDoubles, kShorts };
struct Field { const char* name; size_t offset; Kind kind; };

const Field kFields[] = {
    {"version", offsetof(ConvertingFlags, version), kInt},
    {"canvasClip", offsetof(ConvertingFlags, canvasClip), kInt},
    {"crop", offsetof(ConvertingFlags, crop), kByte},
    {"x", offsetof(ConvertingFlags, x), kInt},
    {"y", offsetof(ConvertingFlags, y), kInt},
    {"width", offsetof(ConvertingFlags, width), kInt},
    {"height", offsetof(ConvertingFlags, height), kInt},
    {"scale", offsetof(ConvertingFlags, scale), kByte},
    {"scaleFactor", offsetof(ConvertingFlags, scaleFactor), kDouble},
    {"destWidth", offsetof(ConvertingFlags, destWidth), kInt},
    {"destHeight", offsetof(ConvertingFlags, destHeight), kInt},
    {"outputFormat.typeCode", offsetof(ConvertingFlags, outputFormat) + 0, kInt},
    {"outputFormat.bitDepth", offsetof(ConvertingFlags, outputFormat) + 4, kInt},
    {"outputFormat.pixelLayout", offsetof(ConvertingFlags, outputFormat) + 8, kInt},
    {"outputFormat.bAlignment", offsetof(ConvertingFlags, outputFormat) + 12, kByte},
    {"outputFormat.channel[0]", offsetof(ConvertingFlags, outputFormat) + 16, kInt},
    {"outputFormat.channel[1]", offsetof(ConvertingFlags, outputFormat) + 20, kInt},
    {"outputFormat.channel[2]", offsetof(ConvertingFlags, outputFormat) + 24, kInt},
    {"outputFormat.channel[3]", offsetof(ConvertingFlags, outputFormat) + 28, kInt},
    {"outputFormat.channel[4]", offsetof(ConvertingFlags, outputFormat) + 32, kInt},
    {"outputColorSpace", offsetof(ConvertingFlags, outputColorSpace), kInt},
    {"exposureWarningMaskEnabled", offsetof(ConvertingFlags, exposureWarningMaskEnabled), kByte},
    {"exposureWarningThresholdOver", offsetof(ConvertingFlags, exposureWarningThresholdOver), kFloat},
    {"exposureWarningThresholdUnder", offsetof(ConvertingFlags, exposureWarningThresholdUnder), kFloat},
    {"clipWarningMaskEnabled", offsetof(ConvertingFlags, clipWarningMaskEnabled), kByte},
    {"clipWarningCount", offsetof(ConvertingFlags, clipWarningCount), kInt},
    {"noiseModelEnabled", offsetof(ConvertingFlags, noiseModelEnabled), kByte},
    {"noiseModelP1", offsetof(ConvertingFlags, noiseModelP1), kFloat},
    {"noiseModelP2", offsetof(ConvertingFlags, noiseModelP2), kFloat},
    {"contrastEnabled", offsetof(ConvertingFlags, contrastEnabled), kByte},
    {"contrast", offsetof(ConvertingFlags, contrast), kFloat},
    {"brightnessEnabled", offsetof(ConvertingFlags, brightnessEnabled), kByte},
    {"brightness", offsetof(ConvertingFlags, brightness), kFloat},
    {"saturationEnabled", offsetof(ConvertingFlags, saturationEnabled), kByte},
    {"saturation", offsetof(ConvertingFlags, saturation), kFloat},
    {"exposureEnabled", offsetof(ConvertingFlags, exposureEnabled), kByte},
    {"exposure", offsetof(ConvertingFlags, exposure), kFloat},
    {"gainEnabled", offsetof(ConvertingFlags, gainEnabled), kByte},
    {"gain", offsetof(ConvertingFlags, gain), kFloat},
    {"blackLevelEnabled", offsetof(ConvertingFlags, blackLevelEnabled), kByte},
    {"blackLevelRed", offsetof(ConvertingFlags, blackLevelRed), kFloat},
    {"blackLevelGreen", offsetof(ConvertingFlags, blackLevelGreen), kFloat},
    {"blackLevelBlue", offsetof(ConvertingFlags, blackLevelBlue), kFloat},
    {"midtoneLevelEnabled", offsetof(ConvertingFlags, midtoneLevelEnabled), kByte},
    {"midtoneLevelRed", offsetof(ConvertingFlags, midtoneLevelRed), kFloat},
    {"midtoneLevelGreen", offsetof(ConvertingFlags, midtoneLevelGreen), kFloat},
    {"midtoneLevelBlue", offsetof(ConvertingFlags, midtoneLevelBlue), kFloat},
    {"whiteLevelEnabled", offsetof(ConvertingFlags, whiteLevelEnabled), kByte},
    {"whiteLevelRed", offsetof(ConvertingFlags, whiteLevelRed), kFloat},
    {"whiteLevelGreen", offsetof(ConvertingFlags, whiteLevelGreen), kFloat},
    {"whiteLevelBlue", offsetof(ConvertingFlags, whiteLevelBlue), kFloat},
    {"colorBalanceShadowEnabled", offsetof(ConvertingFlags, colorBalanceShadowEnabled), kByte},
    {"colorBalanceShadowRed", offsetof(ConvertingFlags, colorBalanceShadowRed), kFloat},
    {"colorBalanceShadowGreen", offsetof(ConvertingFlags, colorBalanceShadowGreen), kFloat},
    {"colorBalanceShadowBlue", offsetof(ConvertingFlags, colorBalanceShadowBlue), kFloat},
    {"colorBalanceMidtoneEnabled", offsetof(ConvertingFlags, colorBalanceMidtoneEnabled), kByte},
    {"colorBalanceMidtoneRed", offsetof(ConvertingFlags, colorBalanceMidtoneRed), kFloat},
    {"colorBalanceMidtoneGreen", offsetof(ConvertingFlags, colorBalanceMidtoneGreen), kFloat},
    {"colorBalanceMidtoneBlue", offsetof(ConvertingFlags, colorBalanceMidtoneBlue), kFloat},
    {"colorBalanceHighlightEnabled", offsetof(ConvertingFlags, colorBalanceHighlightEnabled), kByte},
    {"colorBalanceHighlightRed", offsetof(ConvertingFlags, colorBalanceHighlightRed), kFloat},
    {"colorBalanceHighlightGreen", offsetof(ConvertingFlags, colorBalanceHighlightGreen), kFloat},
    {"colorBalanceHighlightBlue", offsetof(ConvertingFlags, colorBalanceHighlightBlue), kFloat},
    {"blackLevelTargetEnabled", offsetof(ConvertingFlags, blackLevelTargetEnabled), kByte},
    {"blackLevelTargetRed", offsetof(ConvertingFlags, blackLevelTargetRed), kFloat},
    {"blackLevelTargetGreen", offsetof(ConvertingFlags, blackLevelTargetGreen), kFloat},
    {"blackLevelTargetBlue", offsetof(ConvertingFlags, blackLevelTargetBlue), kFloat},
    {"whiteLevelTargetEnabled", offsetof(ConvertingFlags, whiteLevelTargetEnabled), kByte},
    {"whiteLevelTargetRed", offsetof(ConvertingFlags, whiteLevelTargetRed), kFloat},
    {"whiteLevelTargetGreen", offsetof(ConvertingFlags, whiteLevelTargetGreen), kFloat},
    {"whiteLevelTargetBlue", offsetof(ConvertingFlags, whiteLevelTargetBlue), kFloat},
    {"sharpeningEnabled", offsetof(ConvertingFlags, sharpeningEnabled), kByte},
    {"sharpeningAmount", offsetof(ConvertingFlags, sharpeningAmount), kFloat},
    {"sharpeningRadius", offsetof(ConvertingFlags, sharpeningRadius), kFloat},
    {"sharpeningThreshold", offsetof(ConvertingFlags, sharpeningThreshold), kFloat},
    {"haloSuppressionAmount", offsetof(ConvertingFlags, haloSuppressionAmount), kFloat},
    {"noiseReductionEnabled", offsetof(ConvertingFlags, noiseReductionEnabled), kByte},
    {"luminanceNoiseReductionAmount", offsetof(ConvertingFlags, luminanceNoiseReductionAmount), kFloat},
    {"colorNoiseReductionAmount", offsetof(ConvertingFlags, colorNoiseReductionAmount), kFloat},
    {"noiseReductionSinglePixelEnabled", offsetof(ConvertingFlags, noiseReductionSinglePixelEnabled), kByte},
    {"noiseReductionPerformanceOptimized", offsetof(ConvertingFlags, noiseReductionPerformanceOptimized), kByte},
    {"clarityEnabled", offsetof(ConvertingFlags, clarityEnabled), kByte},
    {"clarityMethod", offsetof(ConvertingFlags, clarityMethod), kInt},
    {"clarityFactor", offsetof(ConvertingFlags, clarityFactor), kFloat},
    {"shadowRecoveryEnabled", offsetof(ConvertingFlags, shadowRecoveryEnabled), kByte},
    {"shadowRecovery", offsetof(ConvertingFlags, shadowRecovery), kFloat},
    {"highlightRecoveryEnabled", offsetof(ConvertingFlags, highlightRecoveryEnabled), kByte},
    {"highlightRecovery", offsetof(ConvertingFlags, highlightRecovery), kFloat},
    {"enableLinearPath", offsetof(ConvertingFlags, enableLinearPath), kByte},
    {"linearPathType", offsetof(ConvertingFlags, linearPathType), kInt},
    {"skipAfterDebayering", offsetof(ConvertingFlags, skipAfterDebayering), kByte},
    {"polynomialTransformStage", offsetof(ConvertingFlags, polynomialTransformStage), kInt},
    {"polynomialTransformNormalized", offsetof(ConvertingFlags, polynomialTransformNormalized), kByte},
    {"polynomial_ax", offsetof(ConvertingFlags, polynomial_ax), kFloat},
    {"polynomial_bx", offsetof(ConvertingFlags, polynomial_bx), kFloat},
    {"polynomial_cx", offsetof(ConvertingFlags, polynomial_cx), kFloat},
    {"polynomial_ay", offsetof(ConvertingFlags, polynomial_ay), kFloat},
    {"polynomial_by", offsetof(ConvertingFlags, polynomial_by), kFloat},
    {"polynomial_cy", offsetof(ConvertingFlags, polynomial_cy), kFloat},
    {"aerialDehazingEnabled", offsetof(ConvertingFlags, aerialDehazingEnabled), kByte},
    {"aerialDehazingAdaptivity", offsetof(ConvertingFlags, aerialDehazingAdaptivity), kInt},
    {"aerialDehazingBlendingFactor", offsetof(ConvertingFlags, aerialDehazingBlendingFactor), kFloat},
    {"aerialDehazingAmount", offsetof(ConvertingFlags, aerialDehazingAmount), kFloat},
    {"orientationMode", offsetof(ConvertingFlags, orientationMode), kInt},
    {"whiteBalanceGainEnabled", offsetof(ConvertingFlags, whiteBalanceGainEnabled), kByte},
    {"whiteBalanceGainRed", offsetof(ConvertingFlags, whiteBalanceGainRed), kFloat},
    {"whiteBalanceGainGreen", offsetof(ConvertingFlags, whiteBalanceGainGreen), kFloat},
    {"whiteBalanceGainBlue", offsetof(ConvertingFlags, whiteBalanceGainBlue), kFloat},
    {"whiteBalanceMode", offsetof(ConvertingFlags, whiteBalanceMode), kInt},
    {"whiteBalanceTemperature", offsetof(ConvertingFlags, whiteBalanceTemperature), kInt},
    {"whiteBalanceTint", offsetof(ConvertingFlags, whiteBalanceTint), kFloat},
    {"geometricCorrectionCompensationEnabled", offsetof(ConvertingFlags, geometricCorrectionCompensationEnabled), kByte},
    {"geometricCompensationPressure", offsetof(ConvertingFlags, geometricCompensationPressure), kFloat},
    {"geometricCorrectionEnabled", offsetof(ConvertingFlags, geometricCorrectionEnabled), kByte},
    {"geometricCorrectionMethod", offsetof(ConvertingFlags, geometricCorrectionMethod), kInt},
    {"geometricCorrection.xp", offsetof(ConvertingFlags, geometricCorrection) + 0, kDouble},
    {"geometricCorrection.yp", offsetof(ConvertingFlags, geometricCorrection) + 8, kDouble},
    {"geometricCorrection.k1", offsetof(ConvertingFlags, geometricCorrection) + 16, kDouble},
    {"geometricCorrection.k2", offsetof(ConvertingFlags, geometricCorrection) + 24, kDouble},
    {"geometricCorrection.k3", offsetof(ConvertingFlags, geometricCorrection) + 32, kDouble},
    {"geometricCorrection.p1", offsetof(ConvertingFlags, geometricCorrection) + 40, kDouble},
    {"geometricCorrection.p2", offsetof(ConvertingFlags, geometricCorrection) + 48, kDouble},
    {"geometricCorrection.b1", offsetof(ConvertingFlags, geometricCorrection) + 56, kDouble},
    {"geometricCorrection.b2", offsetof(ConvertingFlags, geometricCorrection) + 64, kDouble},
    {"geometricCorrection.c", offsetof(ConvertingFlags, geometricCorrection) + 72, kDouble},
    {"geometricCorrection.h", offsetof(ConvertingFlags, geometricCorrection) + 80, kDouble},
    {"geometricCorrection.orientation", offsetof(ConvertingFlags, geometricCorrection) + 88, kInt},
    {"lightFalloffCorrectionEnabled", offsetof(ConvertingFlags, lightFalloffCorrectionEnabled), kByte},
    {"chromaticAberrationCorrectionEnabled", offsetof(ConvertingFlags, chromaticAberrationCorrectionEnabled), kByte},
    {"purpleFringingSuppressionAmount", offsetof(ConvertingFlags, purpleFringingSuppressionAmount), kFloat},
    {"purpleFringingSuppressionEnabled", offsetof(ConvertingFlags, purpleFringingSuppressionEnabled), kByte},
    {"colorAntiAliasingEnabled", offsetof(ConvertingFlags, colorAntiAliasingEnabled), kByte},
    {"autoExposureEnabled", offsetof(ConvertingFlags, autoExposureEnabled), kByte},
    {"doRawBlackSubtract", offsetof(ConvertingFlags, doRawBlackSubtract), kByte},
    {"doBlackClamp", offsetof(ConvertingFlags, doBlackClamp), kByte},
    {"dualExposureOutput", offsetof(ConvertingFlags, dualExposureOutput), kInt},
    {"redCurve", offsetof(ConvertingFlags, redCurve), kDoubles},
    {"greenCurve", offsetof(ConvertingFlags, greenCurve), kDoubles},
    {"blueCurve", offsetof(ConvertingFlags, blueCurve), kDoubles},
    {"lumaCurve", offsetof(ConvertingFlags, lumaCurve), kDoubles},
    {"rgbCurve", offsetof(ConvertingFlags, rgbCurve), kDoubles},
    {"filmCurveFileName", offsetof(ConvertingFlags, filmCurveFileName), kShorts},
    {"iccProfileFileName", offsetof(ConvertingFlags, iccProfileFileName), kShorts},
    {"gainMaskFileName", offsetof(ConvertingFlags, gainMaskFileName), kShorts},
    {"offsetMaskFileName", offsetof(ConvertingFlags, offsetMaskFileName), kShorts},
};

struct Range { double min, max, def; };
struct RangeInt { int32_t min, max, def; };
// CFunctions.CsC_ConvertingFlagesValueRange, in declaration order.
struct ValueRanges
{
    Range exposure, contrast, brightness, saturation, shadowRecovery, highlightRecovery, blackLevel,
        whiteLevel, midtoneLevel, curveInOut;
    RangeInt clarityMethod;
    Range clarityFactor, sharpeningAmount, sharpeningRadius, sharpeningThreshold, haloSuppressionAmount;
    RangeInt aerialDehazingAdaptivity;
    Range aerialDehazingAmount, aerialDehazingBlendingFactor, luminanceNoiseReduction,
        colorNoiseReduction, whiteBalanceGain, geometricFocalLength, geometricPixelPitch,
        geometricShift, geometricPolynom, geometricAffinity, purpleFringingSuppressionAmount;
};
static_assert(sizeof(ValueRanges) == 656, "ValueRanges layout");

const ValueRanges kRanges = {
    {-4, 4, 0}, {-1, 1, 0}, {-1, 1, 0}, {-1, 1, 0}, {0, 1, 0}, {0, 1, 0}, {0, 1, 0},
    {0, 1, 1}, {0, 1, 0.5}, {0, 1, 0},
    {0, 3, 0},
    {-1, 1, 0}, {0, 5, 0}, {0.1, 5, 0.8}, {0, 1, 0}, {0, 1, 0},
    {0, 10, 5},
    {0, 1, 0}, {0, 1, 1}, {0, 1, 0},
    {0, 1, 0}, {0.1, 10, 1}, {1, 1000, 50}, {0.0005, 0.1, 0.005},
    {-50, 50, 0}, {-1, 1, 0}, {-1, 1, 0}, {0, 1, 0},
};

template <typename T> T& at(ConvertingFlags* flags, size_t offset)
{
    return *reinterpret_cast<T*>(reinterpret_cast<char*>(flags) + offset);
}

std::string serialize(ConvertingFlags* flags)
{
    std::ostringstream out;
    out.precision(17);
    out << "ConvertConfig " << kConvertConfigVersion << "\n";
    for (const Field& f : kFields)
    {
        out << f.name << "=";
        switch (f.kind)
        {
        case kInt: out << at<int32_t>(flags, f.offset); break;
        case kByte: out << (int)at<uint8_t>(flags, f.offset); break;
        case kFloat: out << std::setprecision(9) << at<float>(flags, f.offset) << std::setprecision(17); break;
        case kDouble: out << at<double>(flags, f.offset); break;
        default:
            if (SafeArray* a = at<SafeArray*>(flags, f.offset))
            {
                for (uint32_t i = 0; i < a->cElements; ++i)
                {
                    out << (i ? "," : "");
                    if (f.kind == kDoubles) out << ((double*)a->pvData)[i];
                    else out << ((int16_t*)a->pvData)[i];
                }
            }
        }
        out << "\n";
    }
    return out.str();
}

bool parseNumber(const std::string& text, double& value)
{
    char* end = nullptr;
    errno = 0;
    value = strtod(text.c_str(), &end);
    return !text.empty() && end && *end == 0 && errno == 0;
}

int deserialize(const std::string& text, ConvertingFlags* flags)
{
    std::istringstream in(text);
    std::string line;
    int version = 0;
    if (!std::getline(in, line) || sscanf(line.c_str(), "ConvertConfig %d", &version) != 1)
    {
        return fail(kInvalidParameter, "not a serialized ConvertConfig: the first line must be \"ConvertConfig <version>\"");
    }
    if (version > kConvertConfigVersion)
    {
        return fail(kInvalidParameter, "ConvertConfig version " + std::to_string(version) + " is newer than " + std::to_string(kConvertConfigVersion));
    }
    std::map<std::string, const Field*> byName;
    for (const Field& f : kFields)
    {
        byName[f.name] = &f;
    }
    // Parsed into a copy first, so that malformed text leaves the flags as they were.
    ConvertingFlags parsed = *flags;
    std::map<const Field*, std::vector<double>> arrays;
    for (int number = 2; std::getline(in, line); ++number)
    {
        if (line.empty())
        {
            continue;
        }
        size_t eq = line.find('=');
        auto field = eq == std::string::npos ? byName.end() : byName.find(line.substr(0, eq));
        if (field == byName.end())
        {
            return fail(kInvalidParameter, "ConvertConfig line " + std::to_string(number) + ": unknown or malformed entry \"" + line + "\"");
        }
        const Field& f = *field->second;
        std::string value = line.substr(eq + 1);
        std::vector<double> values;
        std::istringstream items(value);
        for (std::string item; std::getline(items, item, ',');)
        {
            double v;
            if (!parseNumber(item, v))
            {
                return fail(kInvalidParameter, "ConvertConfig line " + std::to_string(number) + ": \"" + item + "\" is not a number");
            }
            values.push_back(v);
        }
        bool isArray = f.kind == kDoubles || f.kind == kShorts;
        if (!isArray && values.size() != 1)
        {
            return fail(kInvalidParameter, "ConvertConfig line " + std::to_string(number) + ": " + f.name + " takes one value");
        }
        switch (f.kind)
        {
        case kInt: at<int32_t>(&parsed, f.offset) = (int32_t)values[0]; break;
        case kByte: at<uint8_t>(&parsed, f.offset) = (uint8_t)values[0]; break;
        case kFloat: at<float>(&parsed, f.offset) = (float)values[0]; break;
        case kDouble: at<double>(&parsed, f.offset) = values[0]; break;
        default: arrays[&f] = values;
        }
    }
    for (auto& entry : arrays)
    {
        const Field& f = *entry.first;
        uint32_t size = f.kind == kDoubles ? 8 : 2;
        SafeArray* a = newSafeArray(size, (uint32_t)entry.second.size(), nullptr);
        for (size_t i = 0; i < entry.second.size(); ++i)
        {
            if (f.kind == kDoubles) ((double*)a->pvData)[i] = entry.second[i];
            else ((int16_t*)a->pvData)[i] = (int16_t)entry.second[i];
        }
        // The slot holds this call's copy (see renewArrays), which the new block replaces.
        free(at<SafeArray*>(&parsed, f.offset));
        at<SafeArray*>(&parsed, f.offset) = a;
    }
    *flags = parsed;
    return kOk;
}

// The C# copy back of an [In, Out] call gives every array slot a new owner while the old owner
// keeps its block, so calls that fill the flags first put a copy of each array in its slot,
// whether they then succeed or fail.
void renewArrays(ConvertingFlags* flags)
{
    for (const Field& f : kFields)
    {
        SafeArray*& a = at<SafeArray*>(flags, f.offset);
        if ((f.kind == kDoubles || f.kind == kShorts) && a)
        {
            a = newSafeArray(a->cbElements, a->cElements, a->pvData);
        }
    }
}

bool readFile(const std::string& path, std::string& text)
{
    std::ifstream in(path, std::ios::binary);
    std::stringstream buffer;
    buffer << in.rdbuf();
    text = buffer.str();
    return (bool)in;
}
}

SafeArray* newSafeArray(uint32_t elementSize, uint32_t count, const void* data)
{
    SafeArray* a = (SafeArray*)calloc(1, sizeof(SafeArray) + (size_t)elementSize * count);
    a->cDims = 1;
    a->cbElements = elementSize;
    a->pvData = a + 1;
    a->cElements = count;
    if (data && count)
    {
        memcpy(a->pvData, data, (size_t)elementSize * count);
    }
    return a;
}

API int CsC_GetConvertConfigVersion()
{
    return kConvertConfigVersion;
}

API int CsC_LoadConvertConfigValueRanges(ValueRanges* ranges)
{
    *ranges = kRanges;
    return kOk;
}

API int CsC_DiscretizeCurve2(const double* points, int numPoints, float* out, int numDiscretizedPoints)
{
    if (numPoints < 1 || numDiscretizedPoints < 1 || !points || !out)
    {
        return fail(kInvalidParameter, "a curve needs at least one point and one sample");
    }
    std::vector<std::pair<double, double>> curve;
    for (int i = 0; i < numPoints; ++i)
    {
        curve.emplace_back(points[2 * i], points[2 * i + 1]);
    }
    std::sort(curve.begin(), curve.end());
    // Samples evenly over the input range, linearly between the points, flat beyond the ends.
    const Range& range = kRanges.curveInOut;
    for (int i = 0; i < numDiscretizedPoints; ++i)
    {
        double x = numDiscretizedPoints == 1 ? range.min : range.min + (range.max - range.min) * i / (numDiscretizedPoints - 1);
        size_t k = 0;
        while (k < curve.size() && curve[k].first < x)
        {
            ++k;
        }
        double y;
        if (k == 0) y = curve.front().second;
        else if (k == curve.size()) y = curve.back().second;
        else
        {
            auto& a = curve[k - 1];
            auto& b = curve[k];
            y = a.second + (b.second - a.second) * (x - a.first) / (b.first - a.first);
        }
        out[2 * i] = (float)x;
        out[2 * i + 1] = (float)y;
    }
    return kOk;
}

API int CsC_SerializeConvertConfig(char* buffer, int64_t length, ConvertingFlags* flags)
{
    std::string text = serialize(flags);
    if ((int64_t)text.size() + 1 > length)
    {
        return fail(kInvalidParameter, "the serialized ConvertConfig needs " + std::to_string(text.size() + 1) + " bytes");
    }
    memcpy(buffer, text.c_str(), text.size() + 1);
    return kOk;
}

API int CsC_DeserializeConvertConfig(const char* text, ConvertingFlags* flags)
{
    renewArrays(flags);
    return deserialize(text ? text : "", flags);
}

API int CsC_SaveConvertConfigToFile(const char16_t* path, ConvertingFlags* flags)
{
    std::string file = fromUtf16(path);
    std::ofstream out(file, std::ios::binary);
    out << serialize(flags);
    if (!out)
    {
        return fail(kFailed, "cannot write the ConvertConfig file " + file);
    }
    return kOk;
}

API int CsC_LoadConvertConfigFromFile(const char16_t* path, ConvertingFlags* flags)
{
    std::string file = fromUtf16(path), text;
    renewArrays(flags);
    if (!readFile(file, text))
    {
        return fail(kFailed, "cannot read the ConvertConfig file " + file);
    }
    return deserialize(text, flags);
}

API int CsC_CompareConvertConfig(ConvertingFlags* left, ConvertingFlags* right, int32_t* isEqual)
{
    *isEqual = serialize(left) == serialize(right);
    return kOk;
}
