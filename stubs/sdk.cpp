// Stand-in for the SDK's native core: error protocol, SDK set-up, logging, memory tracking.
#include "standin.h"
#include <cstdio>
#include <cstdlib>
#include <algorithm>
#include <map>
#include <mutex>
#include <thread>
#include <sys/stat.h>

#ifndef STANDIN_BUILD_HASH
#define STANDIN_BUILD_HASH "unknown"
#endif

namespace {
thread_local int gLastCode = kOk;
thread_local std::string gLastMessage;

typedef void (*Printer)(int, const char16_t*);
Printer gPrinter = nullptr;
std::recursive_mutex gPrinterMutex;  // recursive: a handler may call back into the stand-in

std::mutex gMemoryMutex;
bool gTracking = false;
std::map<void*, size_t> gBuffers;
size_t gAllocations = 0, gReleases = 0, gInUse = 0, gPeak = 0;
uint64_t gMemoryLimit = 0;

unsigned gThreads = std::thread::hardware_concurrency();
int gArchitecture = 0;

std::string memoryReport()
{
    std::lock_guard<std::mutex> lock(gMemoryMutex);
    if (!gTracking)
    {
        return "memory tracking is disabled";
    }
    return "memory: " + std::to_string(gAllocations) + " allocations, " + std::to_string(gReleases) +
        " releases, " + std::to_string(gInUse) + " bytes in use, peak " + std::to_string(gPeak) + " bytes";
}
}

int fail(int code, const std::string& message)
{
    gLastCode = code;
    gLastMessage = message;
    logMessage(1, message);
    return code;
}

void logMessage(int level, const std::string& message)
{
    std::lock_guard<std::recursive_mutex> lock(gPrinterMutex);
    if (gPrinter)
    {
        gPrinter(level, toUtf16(message).c_str());
    }
}

void* allocOutput(Allocator* allocator, size_t n, int slot)
{
    if (allocator->mUsesNativeMemory)
    {
        void* p = trackedAlloc(n);
        allocator->mNativeReference[slot] = p;
        allocator->mNativeMemSize[slot] = (int64_t)n;
        return p;
    }
    return allocator->allocate((uint32_t)n);
}

void writeText(Allocator* allocator, const std::string& text)
{
    std::u16string u = toUtf16(text);
    void* p = allocOutput(allocator, u.size() * 2);
    if (!u.empty())
    {
        memcpy(p, u.data(), u.size() * 2);
    }
}

std::string fromUtf16(const char16_t* text)
{
    std::string out;
    for (; text && *text; ++text)
    {
        uint32_t c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        }
        if (c < 0x80) { out += (char)c; }
        else if (c < 0x800) { out += (char)(0xC0 | c >> 6); out += (char)(0x80 | (c & 63)); }
        else if (c < 0x10000) { out += (char)(0xE0 | c >> 12); out += (char)(0x80 | (c >> 6 & 63)); out += (char)(0x80 | (c & 63)); }
        else { out += (char)(0xF0 | c >> 18); out += (char)(0x80 | (c >> 12 & 63)); out += (char)(0x80 | (c >> 6 & 63)); out += (char)(0x80 | (c & 63)); }
    }
    return out;
}

std::u16string toUtf16(const std::string& text)
{
    std::u16string out;
    for (size_t i = 0; i < text.size();)
    {
        uint32_t c = (unsigned char)text[i];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= extra == 3 ? 7 : extra == 2 ? 15 : extra == 1 ? 31 : 127;
        for (++i; extra-- > 0 && i < text.size(); ++i)
        {
            c = c << 6 | (text[i] & 63);
        }
        if (c >= 0x10000)
        {
            out += (char16_t)(0xD800 + ((c - 0x10000) >> 10));
            out += (char16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
        }
        else
        {
            out += (char16_t)c;
        }
    }
    return out;
}

void parallelFor(int n, const std::function<void(int, int)>& body)
{
    int threads = std::max(1, std::min<int>((int)gThreads, n));
    std::vector<std::thread> pool;
    for (int t = 1; t < threads; ++t)
        pool.emplace_back(body, (int)((long long)n * t / threads), (int)((long long)n * (t + 1) / threads));
    body(0, (int)((long long)n / threads));
    for (std::thread& thread : pool)
        thread.join();
}

int checkMemory(size_t n)
{
    std::string message;
    {
        std::lock_guard<std::mutex> lock(gMemoryMutex);
        if (!gMemoryLimit || gInUse + n <= gMemoryLimit)
        {
            return kOk;
        }
        message = "processing needs " + std::to_string(n) + " bytes more than the memory limit of " + std::to_string(gMemoryLimit) + " bytes allows";
    }
    return fail(kFailed, message);
}

// The buffers in use are always counted, for the memory limit; allocations, releases and the
// peak only while tracking is on, each sent to the printer (verbose) once the lock is let go, as
// a handler may call back into the stand-in.
void* trackedAlloc(size_t n)
{
    std::string message;
    void* p = malloc(n ? n : 1);
    {
        std::lock_guard<std::mutex> lock(gMemoryMutex);
        gBuffers[p] = n;
        gInUse += n;
        if (gTracking)
        {
            ++gAllocations;
            message = "memory: allocated " + std::to_string(n) + " bytes";
            if (gInUse > gPeak)
            {
                gPeak = gInUse;
                message += "; new peak " + std::to_string(gPeak) + " bytes";
            }
        }
    }
    if (!message.empty()) logMessage(5, message);
    return p;
}

void trackedFree(void* p)
{
    if (!p)
    {
        return;
    }
    std::string message;
    {
        std::lock_guard<std::mutex> lock(gMemoryMutex);
        auto it = gBuffers.find(p);
        if (it != gBuffers.end())
        {
            gInUse -= it->second;
            if (gTracking)
            {
                ++gReleases;
                message = "memory: released " + std::to_string(it->second) + " bytes";
            }
            gBuffers.erase(it);
        }
    }
    free(p);
    if (!message.empty()) logMessage(5, message);
}

API int CsC_GetLatestErrorDescription(Allocator* allocator)
{
    writeText(allocator, gLastMessage);
    return kOk;
}

API int CsC_GetLatestErrorCode(int32_t* code)
{
    *code = gLastCode;
    return kOk;
}

API void CsC_SetMessagePrinter(Printer printer)
{
    std::lock_guard<std::recursive_mutex> lock(gPrinterMutex);
    gPrinter = printer;
}

API int CsC_FreeNativeMemory(void* pointer)
{
    trackedFree(pointer);
    return kOk;
}

API int CsC_GetSdkVersion(uint32_t* version)
{
    version[0] = 1;
    version[1] = 0;
    version[2] = 0;
    return kOk;
}

API int CsC_GetSdkBuildDate(Allocator* allocator)
{
    // __DATE__ is "Mmm dd yyyy": written as ISO 8601 so that DateTime.Parse reads it anywhere.
    const char* months = "JanFebMarAprMayJunJulAugSepOctNovDec";
    char date[] = __DATE__;
    int month = (int)(strstr(months, std::string(date, 3).c_str()) - months) / 3 + 1;
    char text[32];
    snprintf(text, sizeof text, "%s-%02d-%02dT%s", date + 7, month, atoi(date + 4), __TIME__);
    writeText(allocator, text);
    return kOk;
}

API int CsC_GetSdkBuildHash(Allocator* allocator)
{
    writeText(allocator, STANDIN_BUILD_HASH);
    return kOk;
}

API int CsC_GetSdkBuildCompiler(Allocator* allocator)
{
    writeText(allocator, "g++ " __VERSION__);
    return kOk;
}

API int CsC_SetThreadPoolThreadCount(uint32_t count)
{
    gThreads = count ? count : std::thread::hardware_concurrency();
    logMessage(5, "thread pool: " + std::to_string(gThreads) + " threads");
    return kOk;
}

API int CsC_SetProcessingMemoryUsage(uint64_t maxBytes)
{
    gMemoryLimit = maxBytes;
    return kOk;
}

API int CsC_SetArchitecture(int arch)
{
    if (arch == 1)
    {
        return fail(kFailed, "CUDA architecture unavailable: this machine has no CUDA device");
    }
    if (arch != 0)
    {
        return fail(kInvalidParameter, "unknown architecture " + std::to_string(arch));
    }
    gArchitecture = arch;
    return kOk;
}

API int CsC_GetArchitecture(int32_t* arch)
{
    *arch = gArchitecture;
    return kOk;
}

API int CsC_SetSensorProfilesLocation(const char16_t* path)
{
    std::string location = fromUtf16(path);
    struct stat info;
    if (stat(location.c_str(), &info) != 0 || !S_ISDIR(info.st_mode))
    {
        return fail(kInvalidParameter, "sensor profiles location is not a folder: " + location);
    }
    return kOk;
}

API int CsC_InitializeSdk()
{
    // The stand-in holds no start-up state: initializing (again) always succeeds.
    return kOk;
}

API int CsC_DisposeSdk()
{
    return kOk;
}

API int CsC_IsCudaSupported(int32_t* isSupported, char* text, int32_t length)
{
    *isSupported = 0;
    snprintf(text, length, "no CUDA device on this machine");
    return kOk;
}

API int CsC_GetNumberOfCudaDevices(int32_t* count)
{
    *count = 0;
    return kOk;
}

API int CsC_GetDeviceName(int32_t id, char*, int32_t)
{
    return fail(kInvalidParameter, "no CUDA device " + std::to_string(id) + ": this machine has none");
}

API int CsC_SetCudaDevice(int32_t id)
{
    return fail(kInvalidParameter, "no CUDA device " + std::to_string(id) + ": this machine has none");
}

API int CsC_GetCudaDevice(int32_t*)
{
    return fail(kFailed, "no CUDA device is selected: this machine has none");
}

API int CsC_EnableMemoryTracking(int32_t enable)
{
    std::lock_guard<std::mutex> lock(gMemoryMutex);
    gTracking = enable != 0;
    return kOk;
}

API int CsC_PrintMemoryLog()
{
    logMessage(4, memoryReport());
    return kOk;
}

API int CsC_PrintMemoryLogToFile(const char16_t* path)
{
    std::string file = fromUtf16(path);
    FILE* f = fopen(file.c_str(), "w");
    if (!f)
    {
        return fail(kFailed, "cannot write the memory log to " + file);
    }
    fprintf(f, "%s\n", memoryReport().c_str());
    fclose(f);
    return kOk;
}
