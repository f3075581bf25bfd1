// Stand-in for the SDK's native core (ImageSdkCBindingsForCs): shared declarations.
// It implements only the functions that the C# binding in src/CInterface/CFunctions.cs calls,
// each computing its answer from its input. It is not the SDK's engine.
#pragma once
#include <cstdint>
#include <cstring>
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

// The stand-in's own buffers, counted for memory tracking.
void* trackedAlloc(size_t n);
void trackedFree(void* p);
