/**
 * @addtogroup ImageSdkCs
 * @{
 * @file
 * @brief Handles the Sdk.
 * @}
 */

using System;
using System.Runtime.InteropServices;
using System.Text;
using GARTARO.ImageSdk.CInterface;


namespace GARTARO.ImageSdk
{
    /**
     * @addtogroup ImageSdkCs
     * @{
     */

    /// <summary>
    /// This class has the C# interface to operator the image Sdk.
    /// </summary>
    /// <threadsafety>not thread safe</threadsafety>
    public static class Sdk
    {
        /// <summary>
        /// The int value of each member is what is passed to and read back from the native layer,
        /// so reordering members changes the meaning.
        /// </summary>
        public enum Architecture
        {
            Cpu,
            Cuda,
        };

        /// <summary>
        /// These ordinals are the raw level ints received from the native printer callback; the
        /// order must match the native numbering for the mapping below to hold.
        /// </summary>
        private enum CMessageLevel
        {
            OFF,
            ERROR,
            WARNING,
            INFO_HIGHLIGHT,
            INFO,
            VERBOSE,
            DEBUG,
            MAX,
        };
        /// <summary>
        /// The native side passes the message as a UTF-16 wide string.
        /// </summary>
        private delegate void C_PrinterDelegate(int level, [MarshalAs(UnmanagedType.LPWStr)] string message);

        private static LogHandlerFunction mPrinter = null;
        /// <summary>
        /// The delegate is kept in a static field so the garbage collector cannot collect it while
        /// the native layer still holds its function pointer.
        /// </summary>
        private static C_PrinterDelegate mCPrinter = null;
        private static IntPtr mCPrinterFuncPtr = IntPtr.Zero;

        public delegate void LogHandlerFunction(LogMessageLevel level, string message);

        /// <summary>
        /// The levels of the log messages passed to the logging handler.
        /// </summary>
        public enum LogMessageLevel
        {
            ERROR,
            WARNING,
            INFO,
            VERBOSE,
        };

        /// <summary>
        /// Sets the number of threads in the thread pool, used during processing. Too high value can results
        /// in setting up the thread pool might be slow, and too many threads can slowdown processing.
        /// If noOfThread is 0, the number of cores on the computer is used.
        /// </summary>
        /// <param name="noOfThreads"> The amount of threads in the pool.</param>
        public static void SetThreadPoolThreadCount(uint noOfThreads)
        {
            ThrowIfError(CFunctions.CsC_SetThreadPoolThreadCount(noOfThreads));
        }

        /// <summary>
        /// Enable memory tracking.
        /// Prints logging when new buffers are allocated, buffers are released,
        /// and when the maximum observed memory consumption increases.
        /// </summary>
        /// <param name="enable"> True, enable memory logging, false disables logging.</param>
        public static void EnableMemoryTracking(bool enable)
        {
            ThrowIfError(CFunctions.CsC_EnableMemoryTracking(enable));
        }

        /// <summary>
        /// Prints a formatted summary about memory allocation. It shows allocations per tag, maximum peak usage per tag, and summaries.
        /// The printing is in the LogMessageLevel.INFO level.
        /// </summary>
        public static void PrintMemoryLog()
        {
            ThrowIfError(CFunctions.CsC_PrintMemoryLog());
        }

        /// <summary>
        /// Writes a formatted summary about memory allocation. It shows allocations per tag, maximum peak usage per tag, and summaries.
        /// </summary>
        /// <param name="filePath">The path to where the file should be outputted. The file will be overwritten, if it already exists.</param>
        public static void PrintMemoryLogToFile(string filePath)
        {
            ThrowIfError(CFunctions.CsC_PrintMemoryLogToFile(filePath));
        }

        /// <summary>
        /// During processing the library will try to detect how it can stay within the memory limit. The larger the limit, it is assumed, the more RAM can be used
        /// to speed up processing.
        /// If this functions is never called, the SDK will try to work with 75% of the installed RAM.
        /// The memory SDK can and will allocated more memory that this if it need to process large single pixel run-length.
        /// This is an advanced function - it the unlikely that the SDK will allocate more than a few GB of ram, on very large panoramas.
        /// </summary>
        /// <param name="maxMemorySizeInBytes">The requested amount of memory that SDK should try to stay within. </param>
        public static void SetProcessingMemoryUsage(ulong maxMemorySizeInBytes)
        {
            ThrowIfError(CFunctions.CsC_SetProcessingMemoryUsage(maxMemorySizeInBytes));
        }

        /// <summary>
        /// Sets the processing architecture for all the tasks around. The default is the CPU architecture.
        /// The processing architecture can be changed afterwards at any time.
        /// </summary>
        /// <param name="arch">The processing architecture to use.</param>
        public static void SetArchitecture(Architecture arch)
        {
            ThrowIfError(CFunctions.CsC_SetArchitecture((int)arch));
        }

        /// <summary>
        /// Gets the current processing architecture.
        /// </summary>
        /// <returns>The processing architecture to used for new jobs.</returns>
        public static Architecture GetArchitecture()
        {
            int arch;
            ThrowIfError(CFunctions.CsC_GetArchitecture(out arch));
            // The cast does not validate; a native value outside this enum comes back as an
            // undefined Architecture value.
            return (Architecture)arch;
        }

        /// <summary>
        /// Sets the sensor profiles location namely the location of the folder "sensors where the different sensor profiles are located.
        /// Is not needed when the location is as default, but if the middle tier is using another location, than this needs to be called.
        /// </summary>
        /// <param name="pathToLocation"> Path to the sensors profiles. </param>
        public static void SetSensorProfilesLocation(string pathToLocation)
        {
            ThrowIfError(CFunctions.CsC_SetSensorProfilesLocation(pathToLocation));
        }

        /// <summary>
        /// Initalize the Sdk.
        /// </summary>
        public static void Initalize()
        {
            ThrowIfError(CFunctions.CsC_InitializeSdk());
        }

        /// <summary>
        /// Tells CSdk to clean up resources. (Statically initialized variables).
        /// </summary>
        public static void Dispose()
        {
            ThrowIfError(CFunctions.CsC_DisposeSdk());
        }

        /// <summary>
        /// Gets the version of the image SDK.
        /// </summary>
        /// <returns> The version string of the image SDK.</returns>
        public static Version GetVersion()
        {
            CFunctions.CsC_Version cVersion = new CFunctions.CsC_Version();
            // A sentinel is written before the call and checked afterwards. A changed value means
            // the native and managed struct layouts disagree.
            cVersion.boundaryCheck = 0xFACEC0DE;
            var status = CFunctions.CsC_GetSdkVersion(cVersion);

            // This check comes before the status check, so a layout mismatch is reported as
            // MarshalDirectiveException even when the call also failed.
            if (cVersion.boundaryCheck != 0xFACEC0DE)
            {
                throw new MarshalDirectiveException("C layer returned an inconsistent data type!");
            }

            ThrowIfError(status);

            return new Version((int)cVersion.major, (int)cVersion.minor, (int)cVersion.build);
        }

        /// <summary>
        /// Gets the build date of the SDK.
        /// </summary>
        /// <returns>The build date of the SDK.</returns>
        public static DateTime GetBuildDate()
        {
            // The using block releases the native buffer even when ThrowIfError throws.
            using (var buffer = new CFunctions.CsC_Allocator())
            {
                ThrowIfError(CFunctions.CsC_GetSdkBuildDate(buffer));
                // The buffer holds UTF-16 bytes. DateTime.Parse uses the current culture and
                // throws FormatException if the text cannot be parsed.
                var buildDate = System.Text.Encoding.Unicode.GetString(CFunctions.CsC_Allocator.GetAndReleaseBufferFor(buffer));
                return DateTime.Parse(buildDate);
            }
        }

        /// <summary>
        /// Gets the build hash.
        /// </summary>
        /// <returns>The build hash of the SDK.</returns>
        public static string GetBuildHash()
        {
            using (var buffer = new CFunctions.CsC_Allocator())
            {
                ThrowIfError(CFunctions.CsC_GetSdkBuildHash(buffer));
                return System.Text.Encoding.Unicode.GetString(CFunctions.CsC_Allocator.GetAndReleaseBufferFor(buffer));
            }
        }

        /// <summary>
        /// Gets the build compiler identifying the machine the SDK was built.
        /// </summary>
        /// <returns>The build machine of the SDK.</returns>
        public static string GetBuildCompiler()
        {
            using (var buffer = new CFunctions.CsC_Allocator())
            {
                ThrowIfError(CFunctions.CsC_GetSdkBuildCompiler(buffer));
                return System.Text.Encoding.Unicode.GetString(CFunctions.CsC_Allocator.GetAndReleaseBufferFor(buffer));
            }
        }

        /// <summary>
        /// Sets a log message handler to handle log messages from the ImageSDK. The user should set the handler
        /// once first, and the handler function should handle all messages. The log handler is a global handler, for the entire library.
        /// </summary>
        /// <param name="printer">The logging handler that will handle the log messages from the imagesdk.</param>
        public static void SetLoggingHandler(LogHandlerFunction printer)
        {
            mPrinter = printer;
            // The managed handler is stored before the native registration, so a callback arriving
            // right after registration finds it set.
            mCPrinter = new C_PrinterDelegate(InternCMessagePrinter);
            mCPrinterFuncPtr = Marshal.GetFunctionPointerForDelegate(mCPrinter);
            CFunctions.CsC_SetMessagePrinter(mCPrinterFuncPtr);
        }

        /// <summary>
        /// Clears the logging handler. After this call will the image sdk not log. It can also be used to clear memory usage.
        /// </summary>
        public static void ClearLoggingHandler()
        {
            // The native pointer is cleared first, before the delegate references are dropped, so
            // the native layer never calls a delegate that may already be collected.
            CFunctions.CsC_SetMessagePrinter(IntPtr.Zero);
            mCPrinterFuncPtr = IntPtr.Zero;
            mCPrinter = null;
            mPrinter = null;
        }

        /// <summary>
        /// Throws an SdkException by marshalling the latest error set from C. 
        /// This is done by retriving the last exception message and error code from the Sdk.
        /// </summary>
        /// <param name="status"> The error code set in C#. </param>
        /// <param name="earlyExitCleanup"> Releases any unmanaged classes allocated using CFunctions before throwing the exception. </param>
        internal static void ThrowIfError(int status, Action earlyExitCleanup = null)
        {
            // Only non-Ok statuses reach the native error state; an Ok status returns without
            // touching it.
            if (status != (int)Status.Ok)
            {
                using (var buffer = new CFunctions.CsC_Allocator())
                {
                    // The description is read first and the code second. A code that differs from
                    // status shows the shared native error state was overwritten in between.
                    CFunctions.CsC_GetLatestErrorDescription(buffer);
                    string errorStr = System.Text.Encoding.Unicode.GetString(CFunctions.CsC_Allocator.GetAndReleaseBufferFor(buffer));

                    //Get latest error code, to validate that no other thread as overwritten the error.
                    CFunctions.CsC_GetLatestErrorCode(out int errCode);

                    // Cleanup runs only after the error text and code are read, so native calls
                    // made during cleanup cannot replace them. It runs before either throw.
                    earlyExitCleanup?.Invoke();

                    if (errCode != status)
                    {
                        // In this case the original status and message are dropped and code 15 is
                        // reported instead.
                        throw new SdkException(15, "Error when getting SDK latest C level error. Seems another thread throwed the error!");
                    }

                    throw new SdkException(status, errorStr);
                }
            }
        }

        /// <summary>
        /// This is invoked from native code for every log message and maps native levels onto the
        /// smaller public LogMessageLevel set.
        /// </summary>
        private static void InternCMessagePrinter(int level, string str)
        {
            switch ((CMessageLevel)level)
            {
                case CMessageLevel.OFF:
                // OFF, DEBUG and MAX messages are dropped without reaching the handler.
                case CMessageLevel.DEBUG: // Never used by the SDK
                case CMessageLevel.MAX: // Never used by the SDK
                    break;
                case CMessageLevel.VERBOSE:
                    mPrinter(LogMessageLevel.VERBOSE, str);
                    break;
                // INFO_HIGHLIGHT is reported as plain INFO; the highlight distinction is lost.
                case CMessageLevel.INFO_HIGHLIGHT:
                case CMessageLevel.INFO:
                    mPrinter(LogMessageLevel.INFO, str);
                    break;
                case CMessageLevel.WARNING:
                    mPrinter(LogMessageLevel.WARNING, str);
                    break;
                case CMessageLevel.ERROR:
                    mPrinter(LogMessageLevel.ERROR, str);
                    break;
                default:
                    // An unknown level is reported as a warning naming the number, and the
                    // original message text is not passed on.
                    mPrinter(LogMessageLevel.WARNING, string.Format("C# SDK got unsupported log message level: {0}", level));
                    break;
            }
        }

        /// <summary>
        /// Checks if Cuda is supported in the current installation. Outputs a message, if something is wrong.
        /// </summary>
        /// <param name="message"> Information about what is wrong, if Cuda is not supported.</param>
        /// <returns>True if cuda is supported, otherwise false.</returns>
        public static bool IsCudaSupported(out string message)
        {
            bool isSupported = false;
            // The 200 given to the native call must match the builder capacity, since the builder
            // is marshalled as a buffer of that size.
            StringBuilder builder = new StringBuilder(200);
            ThrowIfError(CFunctions.CsC_IsCudaSupported(out isSupported, builder, 200));
            message = builder.ToString();
            return isSupported;
        }

        /// <summary>
        /// Gets the number of CUDA devices to call \ref SetCudaDevice with.
        /// Calling this function will initialize CUDA.
        /// </summary>
        /// <returns> Number of available CUDA devices. </returns>
        public static int GetNumberOfCudaDevice()
        {
            int numDevice;
            ThrowIfError(CFunctions.CsC_GetNumberOfCudaDevices(out numDevice));
            return numDevice;
        }

        /// <summary>
        /// Gets he device name for device given by id.
        /// </summary>
        /// <param name="id"> Id of the device to get the name for index start counting at zero.</param>
        /// <returns> Device name for the device with id <code>id</code>.</returns>
        public static string GetDeviceName(int id)
        {
            // The 200 given to the native call must match the builder capacity, since the builder
            // is marshalled as a buffer of that size.
            StringBuilder builder = new StringBuilder(200);
            ThrowIfError(CFunctions.CsC_GetDeviceName(id, builder, 200));
            return builder.ToString();
        }

        /// <summary>
        /// Sets current Cuda device.
        /// </summary>
        /// <param name="id"> Set device id to use. Id starts at zero.</param>
        public static void SetCudaDevice(int id)
        {
            ThrowIfError(CFunctions.CsC_SetCudaDevice(id));
        }

        /// <summary>
        /// Gets the current Cuda device.
        /// </summary>
        /// <returns> Id of the current Cuda device.</returns>
        public static int GetCudaDevice()
        {
            int deviceId;
            ThrowIfError(CFunctions.CsC_GetCudaDevice(out deviceId));
            return deviceId;
        }



    }

    /** @} */
}
